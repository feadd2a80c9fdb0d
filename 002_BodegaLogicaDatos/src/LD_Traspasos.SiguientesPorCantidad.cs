/*
 * Picks the next transfer orders a picker should work on, by reading TRASPASOCAB headers joined to
 * their TRASPASODET lines, their UBICACION slots and their tbl_localidad row. The file holds three
 * variants of the same query. Each method turns its numeric inputs into plain number text and
 * concatenates a query whose CTE unions four TOP-n branches. The branches are split by picking
 * hour against the server clock, by the LG_entrega_transporte result and by TR_PRIORIDAD 0 or 1.
 * The outer SELECT then keeps the first n distinct rows by orden. A count of zero or less switches
 * to a TOP 0 query with the same columns. Every method sets the inherited ComandoSelect through
 * CrearComando before calling Recuperar on a new TRASPASOUSUARIO table, so that order must hold.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using EasySoft.LogicaDatos;
using System.Data.SqlTypes;

namespace Bodega.LogicaDatos
{
    public partial class LD_Traspasos : ADGenerico
    {
        /// <summary>
        /// Returns up to numeropedidos transfers whose lines sit in the given aisles and shelf
        /// range, and whose totals are above nArticulos (sum of trd_cand) and above nItems (count
        /// of PR_COD). The aisle is the first character of UB_DETAL, and the shelf is characters 3
        /// and 4, compared as text between estanteini and estantefin. Only headers with TR_ESTADO
        /// 'A' and TR_ESTCONF 'N' qualify. They must also be issued in the last 15 days, have an
        /// origin other than PP and a region other than VARIOS or VARIOS1. Their movement type must
        /// not be listed as an active PF TRASPASOS movement in PL_PAR_AmbienteEmpresa.
        /// </summary>
        public DataTable TraspasosSiguientesUsuario(String numeropedidos, String pasillo, String estanteini, String estantefin, String nArticulos, String nItems)
        {
            // Both branches below overwrite this, so the empty text is never sent.
            String sqlServer = "";

            // Convert.ToInt32 gives 0 for a null string, which leads to the empty-result branch.
            // Non-numeric text throws FormatException before any SQL is built. For example, "0" or
            // "-3" both take the TOP 0 path.
            if (Convert.ToInt32(numeropedidos) > 0)
            {
                // Writes the count back as plain integer text, so "007" becomes "7" before it is
                // placed after each TOP.
                numeropedidos = Convert.ToInt32(numeropedidos).ToString();
                // The aisle and shelf texts pass through EscaparTexto before being placed inside
                // quotes. The pipe replacement below runs afterwards, so the quotes it adds are
                // not changed by EscaparTexto.
                pasillo = EscaparTexto(pasillo);
                estanteini = EscaparTexto(estanteini);
                estantefin = EscaparTexto(estantefin);
                // Parsing and printing with the invariant culture keeps a dot as the decimal mark
                // whatever the server culture is. For example, "2.5" stays "2.5" in the HAVING
                // clause instead of turning into "2,5".
                nArticulos = Convert.ToDecimal(nArticulos, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                nItems = Convert.ToDecimal(nItems, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

                // A pipe-separated aisle list becomes several quoted values: "A|B|C" turns into
                // A','B','C, so the query reads IN ('A','B','C').
                if (pasillo.Contains("|"))
                    pasillo = pasillo.Replace("|", "','");



                // Branch t1 takes rows picked at or after the current time where
                // LG_entrega_transporte is 1, with orden taken from loc_orden_picking or 99999.
                // Branch t2 takes rows picked at or before now with the same flag, with orden from
                // FN_PL_ObtenerPrioridadPicking or 99999. Branch t3 takes rows where the flag is
                // 0, with that function times 4 as orden. Branch t4 takes TR_PRIORIDAD 0 or 1 with
                // orden 0 and the function value as TR_PRIORIDAD, so these rows sort first in the
                // outer ORDER BY orden, TR_PRIORIDAD.
                sqlServer = @"WITH siguientestraspasos AS "
         + @"( select * from (select  top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV, ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,"
         + @"hd.hora_transporte as HORADESPACHO, isnull(hd.loc_orden_picking,99999) as orden,TR_PRIORIDAD "
         + @"  ,sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems	"
         + @"FROM dbo.TRASPASOCAB tc WITH(NOLOCK) INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) "
         + @"ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV "
          + @"INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod "
         + @"LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id "
         + @"WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N'  and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') "
        + @"AND tc.TR_FECEM>= GETDATE()-15 "
       + @"AND ( "
       + @"     hd.hora_picking >= "
       + @"       CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE())) ELSE CONVERT(VARCHAR,datepart(hour,GETDATE())) END "
       + @"     +':' "
       + @"      + "
       + @"      CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(minute,GETDATE())) ELSE CONVERT(VARCHAR,datepart(minute,GETDATE())) END "
       + @"      )"
   + @"AND SUBSTRING(ub.UB_DETAL,1,1) in ('" + pasillo + "') "
       + @"AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + "' AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + "'   " +
         @"and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') " +
         @"and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)" +
         @"where p.parm_movimiento='TRASPASOS' and parm_estado='A'" +
         @"AND parm_tipo_origen='PF') " +
         @"AND dbo.LG_entrega_transporte(hd.id) = 1 " +
         @"group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,TR_PRIORIDAD,hd.loc_orden_picking " +
         @"having sum(td.trd_cand)>" + nArticulos + " and count(td.PR_COD)> " + nItems + @"ORDER BY hd.loc_orden_picking) t1
         UNION		
select * from (select  top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO,  isnull(dbo.FN_PL_ObtenerPrioridadPicking(hd.id),99999) as orden, TR_PRIORIDAD "
        + @",sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems "
        + @" FROM dbo.TRASPASOCAB tc WITH(NOLOCK) INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV "
        + @"INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod "
        + @"LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id "
        + @"WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N'  and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') "
        + @"AND tc.TR_FECEM>= GETDATE()-15 "
        + @"AND SUBSTRING(ub.UB_DETAL,1,1) in ('" + pasillo + "') "
        + @"AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + "' AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + "'   " +
         @"and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)" +
         @"where p.parm_movimiento='TRASPASOS' and parm_estado='A'" +
         @"AND parm_tipo_origen='PF') " +
        @"and ( " +
        @"hd.hora_picking <=	"
+ @"CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE())) " +
" ELSE CONVERT(VARCHAR,datepart(hour,GETDATE())) END "
+ @"+':'+ "
 + @"CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 THEN  '0'+CONVERT(VARCHAR,datepart(minute,GETDATE())) "
+ @"ELSE CONVERT(VARCHAR,datepart(minute,GETDATE())) END "
+ @" )  AND dbo.LG_entrega_transporte(hd.id) = 1 "
+ @"group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,hd.id,TR_PRIORIDAD "
+ @"having sum(td.trd_cand)>" + nArticulos + " and count(td.PR_COD)>" + nItems + @"ORDER BY Orden) t2
		UNION
		select * from (select  top " + numeropedidos + @" tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO, 
		isnull(dbo.FN_PL_ObtenerPrioridadPicking(hd.id)*4,99999) as orden, TR_PRIORIDAD 
		,sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems "
+ @"FROM dbo.TRASPASOCAB tc WITH(NOLOCK) INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV "
        + @"INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod "
        + @"LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id "
        + @"WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N'  and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') "
        + @"AND tc.TR_FECEM>= GETDATE()-15 "
        + @"AND SUBSTRING(ub.UB_DETAL,1,1) in ('" + pasillo + "') "
        + @"AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + "' AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + "'   " +
         @"and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)" +
         @"where p.parm_movimiento='TRASPASOS' and parm_estado='A'" +
         @"AND parm_tipo_origen='PF') " +
        @"AND dbo.LG_entrega_transporte(hd.id) = 0 "
+ @"group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,hd.id,TR_PRIORIDAD "
+ @"having sum(td.trd_cand)>" + nArticulos + " and count(td.PR_COD)>" + nItems + @"ORDER BY orden) t3
		UNION
		select * from (select  top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO, "
+ @"0 as orden,dbo.FN_PL_ObtenerPrioridadPicking(hd.id) TR_PRIORIDAD "
+ @",sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems "
+ @"FROM dbo.TRASPASOCAB tc WITH(NOLOCK) INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV "
        + @"INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod "
        + @"LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id "
        + @"WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N' and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1')"
        + @" AND tc.TR_FECEM>= GETDATE()-15 "
        + @"AND SUBSTRING(ub.UB_DETAL,1,1) in ('" + pasillo + "') "
        + @"AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + "' AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + "'   " +
         @"and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)" +
         @"where p.parm_movimiento='TRASPASOS' and parm_estado='A'" +
         @"AND parm_tipo_origen='PF') " +
         @"AND TR_PRIORIDAD IN (0,1) "
         + @"group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.id,hd.hora_transporte,TR_PRIORIDAD "+
"having sum(td.trd_cand)>" + nArticulos + " and count(td.PR_COD)>" + nItems + "ORDER BY TR_PRIORIDAD) t4 ) "+
"SELECT DISTINCT top " + numeropedidos + " * FROM siguientestraspasos WITH(NOLOCK) ORDER BY orden,TR_PRIORIDAD";
            }
            else
            {
                // TOP 0 returns no rows but the same column names and order as the main query.
                // Callers that read columns therefore get the same schema when the count is zero
                // or less.
                sqlServer = @"select Top 0 tc.TR_FOL,TR_TIPOMOV, '' AS HORAPEDIDO,'' as HORADESPACHO, 1 as orden,TR_PRIORIDAD  ,0 as CantidadItems,0 as numItems	FROM dbo.TRASPASOCAB tc WITH(NOLOCK)";
            }


            // ComandoSelect is shared state on the inherited base. It must hold this command
            // before Recuperar runs, and it is replaced on every call.
            ComandoSelect = CrearComando(sqlServer, CommandType.Text);

            // All three methods name their result table TRASPASOUSUARIO, so callers see the same
            // table name whichever variant runs.
            DataTable dtTraspaso = new DataTable("TRASPASOUSUARIO");

            // Recuperar is given the new table, and this same instance is what the method returns.
            Recuperar(dtTraspaso);

            return dtTraspaso;
        }


        /// <summary>
        /// Variant for PP-origin transfers of one bodega. Instead of aisle and shelf filters on
        /// UBICACION, it keeps headers whose TR_REGIONUBICACION appears in bp_pasillos of
        /// tbl_BodegaPasillo_Det for bp_id_bodega_alterna equal to bodega. The branch split, the
        /// thresholds with strict greater-than, and the outer ordering match
        /// TraspasosSiguientesUsuario.
        /// </summary>
        public DataTable TraspasosPuntualSiguientesUsuario(String numeropedidos, String pasillo, String estanteini, String estantefin, String nArticulos, String nItems, String bodega)
        {
            String sqlServer = "";

            // Same guard as above: a null count gives 0 and takes the TOP 0 path, while
            // non-numeric text throws.
            if (Convert.ToInt32(numeropedidos) > 0)
            {
                numeropedidos = Convert.ToInt32(numeropedidos).ToString();
                nArticulos = Convert.ToDecimal(nArticulos, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                nItems = Convert.ToDecimal(nItems, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                // Converting through Int64 leaves only digit text in the bodega subselect. For
                // example, "0042" is written as 42, and non-numeric text throws before the query
                // is built.
                bodega = Convert.ToInt64(bodega).ToString();

                if (pasillo.Contains("|"))
                    pasillo = pasillo.Replace("|", "','");



                // The four branches follow the t1 to t4 split of the first method. In every
                // branch, TR_TIPOORG in ('PP') and the bodega region subselect replace the PP
                // exclusion, the VARIOS exclusion and the UB_DETAL aisle and shelf conditions.
                sqlServer = @"WITH siguientestraspasos AS "
         + @"( select * from (select  top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV, ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,"
         + @"hd.hora_transporte as HORADESPACHO, isnull(hd.loc_orden_picking,99999) as orden,TR_PRIORIDAD "
         + @"  ,sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems	"
         + @"FROM dbo.TRASPASOCAB tc WITH(NOLOCK) INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) "
         + @"ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV "
          + @"INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod "
         + @"LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id "
         + @"WHERE tc.TR_REGIONUBICACION in (select bp_pasillos from [pl].[tbl_BodegaPasillo_Det] where [bp_id_bodega_alterna] = " + bodega + " ) and tc.TR_ESTADO = 'A' " +
         @"AND tc.TR_ESTCONF = 'N'  and TR_TIPOORG in ('PP') " +
         @" AND tc.TR_FECEM>= GETDATE()-15 " +
         @"AND ( "
       + @"     hd.hora_picking >= "
       + @"       CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE())) ELSE CONVERT(VARCHAR,datepart(hour,GETDATE())) END "
       + @"     +':' "
       + @"      + "
       + @"      CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(minute,GETDATE())) ELSE CONVERT(VARCHAR,datepart(minute,GETDATE())) END "
       + @"      )" +
         @"and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)" +
         @"where p.parm_movimiento='TRASPASOS' and parm_estado='A'" +
         @"AND parm_tipo_origen='PF') " +
         @"AND dbo.LG_entrega_transporte(hd.id) = 1 " +
         @"group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,TR_PRIORIDAD,hd.loc_orden_picking " +
         @"having sum(td.trd_cand)>" + nArticulos + " and count(td.PR_COD)> " + nItems + @"ORDER BY hd.loc_orden_picking) t1
         UNION		
select * from (select  top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO,  isnull(dbo.FN_PL_ObtenerPrioridadPicking(hd.id),99999) as orden, TR_PRIORIDAD "
        + @",sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems "
        + @" FROM dbo.TRASPASOCAB tc WITH(NOLOCK) INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV "
        + @"INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod "
        + @"LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id "
        + @"WHERE tc.TR_REGIONUBICACION in (select bp_pasillos from [pl].[tbl_BodegaPasillo_Det] where [bp_id_bodega_alterna] = " + bodega + " ) and tc.TR_ESTADO = 'A' " +
         @"AND tc.TR_ESTCONF = 'N'  and TR_TIPOORG in ('PP') " +
         @"AND tc.TR_FECEM>= GETDATE()-15 "+
         @"and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)" +
         @"where p.parm_movimiento='TRASPASOS' and parm_estado='A'" +
         @"AND parm_tipo_origen='PF') " +
        @"and ( " +
        @"hd.hora_picking <=	"
+ @"CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE())) " +
" ELSE CONVERT(VARCHAR,datepart(hour,GETDATE())) END "
+ @"+':'+ "
 + @"CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 THEN  '0'+CONVERT(VARCHAR,datepart(minute,GETDATE())) "
+ @"ELSE CONVERT(VARCHAR,datepart(minute,GETDATE())) END "
+ @" )  AND dbo.LG_entrega_transporte(hd.id) = 1 "
+ @"group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,hd.id,TR_PRIORIDAD "
+ @"having sum(td.trd_cand)>" + nArticulos + " and count(td.PR_COD)>" + nItems + @"ORDER BY Orden) t2
		UNION
		select * from (select  top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO, "
+ @"isnull(dbo.FN_PL_ObtenerPrioridadPicking(hd.id)*4,99999) as orden, TR_PRIORIDAD "
		+",sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems  "
+ @"FROM dbo.TRASPASOCAB tc WITH(NOLOCK) INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV "
        + @"INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod "
        + @"LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id "
        + @"WHERE tc.TR_REGIONUBICACION in (select bp_pasillos from [pl].[tbl_BodegaPasillo_Det] where [bp_id_bodega_alterna] = " + bodega + " ) and tc.TR_ESTADO = 'A' " +
         @"AND tc.TR_ESTCONF = 'N'  and TR_TIPOORG in ('PP') " +
         @"AND tc.TR_FECEM>= GETDATE()-15 " +
         @"and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)" +
         @"where p.parm_movimiento='TRASPASOS' and parm_estado='A'" +
         @"AND parm_tipo_origen='PF') " +
        @"AND dbo.LG_entrega_transporte(hd.id) = 0 "
+ @"group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,hd.id,TR_PRIORIDAD "
+ @"having sum(td.trd_cand)>" + nArticulos + " and count(td.PR_COD)>" + nItems + @"ORDER BY orden) t3
		UNION
		select * from (select  top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO, "
+ @"0 as orden,dbo.FN_PL_ObtenerPrioridadPicking(hd.id) TR_PRIORIDAD "
+ @",sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems "
+ @"FROM dbo.TRASPASOCAB tc WITH(NOLOCK) INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV "
        + @"INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod "
        + @"LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id "
        + @"WHERE tc.TR_REGIONUBICACION in (select bp_pasillos from [pl].[tbl_BodegaPasillo_Det] where [bp_id_bodega_alterna] = " + bodega + " ) and tc.TR_ESTADO = 'A' " +
         @"AND tc.TR_ESTCONF = 'N' and TR_TIPOORG in ('PP') " +
         @"AND tc.TR_FECEM>= GETDATE()-15 " +
         @"and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)" +
         @"where p.parm_movimiento='TRASPASOS' and parm_estado='A'" +
         @"AND parm_tipo_origen='PF') " +
         @"AND TR_PRIORIDAD IN (0,1) "
         + @"group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,hd.id,TR_PRIORIDAD " +
"having sum(td.trd_cand)>" + nArticulos + " and count(td.PR_COD)>" + nItems + "ORDER BY TR_PRIORIDAD) t4 ) " +
"SELECT DISTINCT top " + numeropedidos + " * FROM siguientestraspasos WITH(NOLOCK) ORDER BY orden,TR_PRIORIDAD";
            }
            else
            {
                // Same empty-result query as the other variants, so the column layout does not
                // depend on which method was called.
                sqlServer = @"select Top 0 tc.TR_FOL,TR_TIPOMOV, '' AS HORAPEDIDO,'' as HORADESPACHO, 1 as orden,TR_PRIORIDAD  ,0 as CantidadItems,0 as numItems	FROM dbo.TRASPASOCAB tc WITH(NOLOCK)";
            }


            // As in the other methods, ComandoSelect must be set here before Recuperar fills the
            // table.
            ComandoSelect = CrearComando(sqlServer, CommandType.Text);

            DataTable dtTraspaso = new DataTable("TRASPASOUSUARIO");

            Recuperar(dtTraspaso);

            return dtTraspaso;
        }

        /// <summary>
        /// Variant for small transfers. Its HAVING keeps groups with sum(trd_cand) at most
        /// nArticulos and count(PR_COD) at most nItems, where the first method uses strict
        /// greater-than. The only location filter is the aisle, the first character of UB_DETAL.
        /// The outer query orders by orden alone.
        /// </summary>
        public DataTable TraspasosSiguientesUsuarioExpress(String numeropedidos, String pasillo, String estanteini, String estantefin, String nArticulos, String nItems)
        {
            String sqlServer = "";

            if (Convert.ToInt32(numeropedidos) > 0)
            {
                numeropedidos = Convert.ToInt32(numeropedidos).ToString();
                // The aisle text passes through EscaparTexto before the pipe replacement, as in
                // the first method.
                pasillo = EscaparTexto(pasillo);
                // With the limits as upper bounds, nArticulos "10" and nItems "3" keep a transfer
                // of 8 units on 3 lines, but not one of 11 units or 4 lines.
                nArticulos = Convert.ToDecimal(nArticulos, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                nItems = Convert.ToDecimal(nItems, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

                if (pasillo.Contains("|"))
                    pasillo = pasillo.Replace("|", "','");



                // These branches differ from the first method in three places. Branch t1 uses
                // loc_orden_picking as orden without the 99999 default. Branch t3 uses the plain
                // function value, not times 4. Branch t4 keeps the row's own TR_PRIORIDAD, with
                // orden 0.
                sqlServer = @"WITH siguientestraspasos AS "
         + @"( select * from (select  top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV, ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,"
         + @"hd.hora_transporte as HORADESPACHO, hd.loc_orden_picking as orden,TR_PRIORIDAD "
         + @"  ,sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems	"
         + @"FROM dbo.TRASPASOCAB tc WITH(NOLOCK) INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) "
         + @"ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV "
          + @"INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod "
         + @"LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id "
         + @"WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N'  and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') "
        + @"AND tc.TR_FECEM>= GETDATE()-15 "
       + @"AND ( "
       + @"     hd.hora_picking >= "
       + @"       CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE())) ELSE CONVERT(VARCHAR,datepart(hour,GETDATE())) END "
       + @"     +':' "
       + @"      + "
       + @"      CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(minute,GETDATE())) ELSE CONVERT(VARCHAR,datepart(minute,GETDATE())) END "
       + @"      )"
   + @"AND SUBSTRING(ub.UB_DETAL,1,1) in ('" + pasillo + "') " +
         @"and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') " +
         @"and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)" +
         @"where p.parm_movimiento='TRASPASOS' and parm_estado='A'" +
         @"AND parm_tipo_origen='PF') " +
         @"AND dbo.LG_entrega_transporte(hd.id) = 1 " +
         @"group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,TR_PRIORIDAD,hd.loc_orden_picking " +
         @" having sum(td.trd_cand)<=" + nArticulos + " and count(td.PR_COD)<=" + nItems + @"ORDER BY hd.loc_orden_picking) t1 
         UNION		
select * from (select  top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO, "
+ @"  isnull(dbo.FN_PL_ObtenerPrioridadPicking(hd.id),99999) as orden, TR_PRIORIDAD "
+ @",sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems "
+ @" FROM dbo.TRASPASOCAB tc WITH(NOLOCK) INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV "
        + @"INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod "
        + @"LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id "
        + @"WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N'  and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') "
        + @"AND tc.TR_FECEM>= GETDATE()-15 "
        + @"AND SUBSTRING(ub.UB_DETAL,1,1) in ('" + pasillo + "') " +
         @"and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)" +
         @"where p.parm_movimiento='TRASPASOS' and parm_estado='A'" +
         @"AND parm_tipo_origen='PF') " +
        @"and	(hd.hora_picking <=	"
+ @"CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE())) " +
" ELSE CONVERT(VARCHAR,datepart(hour,GETDATE())) END "
+ @"+':'+ "
 + @"CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 " +
 @" THEN '0'+CONVERT(VARCHAR,datepart(minute,GETDATE())) "
+ @"ELSE CONVERT(VARCHAR,datepart(minute,GETDATE())) END "
+ @" ) and dbo.LG_entrega_transporte(hd.id) = 1 "
+ @"group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,hd.id,TR_PRIORIDAD "
+ @" having sum(td.trd_cand)<=" + nArticulos + " and count(td.PR_COD)<=" + nItems + @"ORDER BY orden) t2
		UNION
		select * from (select  top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO, "
+ @"  isnull(dbo.FN_PL_ObtenerPrioridadPicking(hd.id),99999) as orden, TR_PRIORIDAD "
+ @",sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems "
+ @"FROM dbo.TRASPASOCAB tc WITH(NOLOCK) INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV "
        + @"INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod "
        + @"LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id "
        + @"WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N'  and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') "
        + @"AND tc.TR_FECEM>= GETDATE()-15 "
        + @"AND SUBSTRING(ub.UB_DETAL,1,1) in ('" + pasillo + "') " +
         @"and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)" +
         @"where p.parm_movimiento='TRASPASOS' and parm_estado='A'" +
         @"AND parm_tipo_origen='PF') " +
        @"AND dbo.LG_entrega_transporte(hd.id) = 0 "
+ @"group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,hd.id,TR_PRIORIDAD "
+ @" having sum(td.trd_cand)<=" + nArticulos + " and count(td.PR_COD)<=" + nItems + @"ORDER BY orden) t3
		UNION
		select * from (select  top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO, "
+ @"0 as orden,TR_PRIORIDAD "
+ @",sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems "
+ @"FROM dbo.TRASPASOCAB tc WITH(NOLOCK) INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV "
        + @"INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod "
        + @"LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id "
        + @"WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N' and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1')"
        + @" AND tc.TR_FECEM>= GETDATE()-15 "
        + @"AND SUBSTRING(ub.UB_DETAL,1,1) in ('" + pasillo + "') " +
         @"and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)" +
         @"where p.parm_movimiento='TRASPASOS' and parm_estado='A'" +
         @"AND parm_tipo_origen='PF') " +
         @"AND TR_PRIORIDAD IN (0,1) "
         + @"group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,TR_PRIORIDAD " +
"having sum(td.trd_cand)<=" + nArticulos + " and count(td.PR_COD)<=" + nItems + "ORDER BY TR_PRIORIDAD) t4 ) " +
"SELECT DISTINCT top " + numeropedidos + " * FROM siguientestraspasos WITH(NOLOCK) ORDER BY orden";
            }
            else
            {
                // Same empty-result shape, with TR_TIPOMOV qualified by the tc alias.
                sqlServer = @"select Top 0 tc.TR_FOL,tc.TR_TIPOMOV, '' AS HORAPEDIDO,'' as HORADESPACHO, 1 as orden,TR_PRIORIDAD  ,0 as CantidadItems,0 as numItems	FROM dbo.TRASPASOCAB tc WITH(NOLOCK)";
            }


            // ComandoSelect is assigned before Recuperar, the same order as in the other two
            // methods.
            ComandoSelect = CrearComando(sqlServer, CommandType.Text);

            DataTable dtTraspaso = new DataTable("TRASPASOUSUARIO");

            Recuperar(dtTraspaso);

            return dtTraspaso;
        }
    }
}
