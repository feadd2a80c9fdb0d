/*
 * Builds the next-transfer picking lists for one aisle and shelf range, as four variants. Each
 * list method builds a T-SQL statement, stores it in ComandoSelect, fills a DataTable named
 * TRASPASOUSUARIO through Recuperar and returns it. Every list unions four branches over open
 * transfers emitted in the last 15 days: picking time still ahead, picking time already passed,
 * locality without transport delivery, and stored priority 0 or 1. Each branch is capped at the
 * requested count, and the union is then cut to that count again in the list's order. The
 * smaller-first methods concatenate EscaparTextoSql output into inline SQL, while the larger-first
 * ones share a parameterised template.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

using Bodega.LogicaDatos;

using EasySoft.LogicaDatos;
using System.Net;

namespace Bodega.LogicaDatos
{
    public partial class LD_Traspasos : ADGenerico
    {

        /// <summary>
        /// Smaller-first list with the emission date. Branches t1–t3 keep their top N by orden and
        /// then cantidad, and the merged list is sorted by TR_PRIORIDAD, orden and cantidad, all
        /// ascending. TR_FECEM comes back as yymmdd text through CONVERT style 12.
        /// </summary>
        public DataTable TraspasosSiguientesUsuarioMenorMayorZ(string numeropedidos, string pasillo, string estanteini, string estantefin)
        {
            // Only the aisle and the shelf bounds go through EscaparTextoSql. numeropedidos is
            // placed into every TOP clause as the caller's text once the check below has passed.
            pasillo = EscaparTextoSql(pasillo);
            estanteini = EscaparTextoSql(estanteini);
            estantefin = EscaparTextoSql(estantefin);

            // Convert.ToInt32 returns 0 for null, so a null count takes the empty branch.
            // Non-numeric text throws FormatException before any SQL is built.
            if (Convert.ToInt32(numeropedidos) > 0)
            {
                // The CASE expressions zero-pad the server hour and minute so the text compare
                // with hora_picking lines up. At 9:05 they build '09:05': a hora_picking of
                // '10:30' goes to t1, '08:00' goes to t2, and '09:05' satisfies both. A null
                // hora_picking fails both compares, so it reaches the list only through t3 or t4.
                // In t3, orden is four times the picking priority, or 99999 when that is null. The
                // shelf test compares characters 3–4 of UB_DETAL as text, so a bound of '5'
                // excludes '05' and bounds need two digits.
                ComandoSelect = CrearComando("WITH " +
"siguientestraspasos AS ( " +
"select * from (select DISTINCT top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV, ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO," +
"hd.loc_orden_picking as orden,TR_PRIORIDAD , dbo.FN_PL_NoArticulosTotalTraspaso(tc.TR_FOL,tc.TR_TIPOMOV) AS cantidad,convert(nvarchar(8),tc.TR_FECEM,12) TR_FECEM " +
"FROM dbo.TRASPASOCAB tc WITH(NOLOCK) " +
"INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) " +
"ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV " +
"INNER JOIN dbo.UBICACION ub WITH(NOLOCK) " +
"ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod " +
"LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id " +
"WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N'  and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') AND tc.TR_FECEM>= GETDATE()-15 " +
"AND (      " +
"hd.hora_picking >=        " +
"CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE())) ELSE CONVERT(VARCHAR,datepart(hour,GETDATE())) END      " +
"+':'+       CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(minute,GETDATE())) ELSE CONVERT(VARCHAR,datepart(minute,GETDATE())) END " +
") " +
"AND SUBSTRING(ub.UB_DETAL, 1, 1) = '" + pasillo + "' AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + "' AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + "' " +
"  and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p " +
"with(nolock)where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF')"+
"AND dbo.LG_entrega_transporte(hd.id) = 1 " +
"group by td.TRD_CAND,tc.TR_FOL,td.TR_TIPOMOV,hd.loc_orden_picking,hd.hora_picking,hd.hora_transporte,TR_PRIORIDAD,tc.TR_FOL,tc.TR_TIPOMOV, TR_FECEM ORDER BY hd.loc_orden_picking asc,cantidad asc ) t1 " +
"UNION " +
"select * from (select DISTINCT top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO, dbo.FN_PL_ObtenerPrioridadPicking(hd.id) as orden, TR_PRIORIDAD  " +
", dbo.FN_PL_NoArticulosTotalTraspaso(tc.TR_FOL,tc.TR_TIPOMOV) AS cantidad,convert(nvarchar(8),tc.TR_FECEM,12) TR_FECEM  " +
"FROM dbo.TRASPASOCAB tc WITH(NOLOCK) " +
"INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) " +
"ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV " +
"INNER JOIN dbo.UBICACION ub WITH(NOLOCK) " +
"ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod " +
"LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id " +
"WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N'  and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') AND tc.TR_FECEM>= GETDATE()-15 " +
"AND SUBSTRING(ub.UB_DETAL, 1, 1) = '" + pasillo + "' AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + "' AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + "' " +
"  and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)where p.parm_movimiento='TRASPASOS' " +
"and parm_estado='A'AND parm_tipo_origen='PF') and   " +
"(hd.hora_picking <= " +
"CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE())) ELSE  CONVERT(VARCHAR,datepart(hour,GETDATE())) END  " +
"+':'+ " +
"CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(minute,GETDATE()))  ELSE CONVERT(VARCHAR,datepart(minute,GETDATE())) END " +
")  " +
"AND dbo.LG_entrega_transporte(hd.id) = 1 " +
"group by td.TRD_CAND,tc.TR_FOL,td.TR_TIPOMOV,hd.loc_orden_picking,hd.hora_picking,hd.hora_transporte,TR_PRIORIDAD,hd.id,tc.TR_FOL,tc.TR_TIPOMOV,TR_FECEM ORDER BY orden asc,cantidad asc ) t2 " +
" UNION " +
" select * from ( " +
"select DISTINCT top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO,  isnull(dbo.FN_PL_ObtenerPr" +
"ioridadPicking(hd.id)*4,99999)  as orden, TR_PRIORIDAD  , dbo.FN_PL_NoArticulosTotalTraspaso(tc.TR_FOL,tc.TR_TIPOMOV) AS cantidad,convert(nvarchar(8),tc.TR_FECEM,12) TR_FECEM   " +
"FROM dbo.TRASPASOCAB tc WITH(NOLOCK) INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV  INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON " +
"td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id  " +
"WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N'  and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') AND  tc.TR_FECEM>= GETDATE()-15 " +
"AND SUBSTRING(ub.UB_DETAL, 1, 1) = '" + pasillo + "' AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + "' AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + "' " +
"   and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_t" +
"ipo_origen='PF') and\t dbo.LG_entrega_transporte(hd.id) = 0 group by td.TRD_CAND,tc.TR_FOL,td.TR_TIPOMOV,hd.loc_orden_picking,hd.hora_picking,hd.hora_transporte,TR_PRIORIDAD,hd.id,tc.TR_FOL,tc" +
".TR_TIPOMOV,TR_FECEM ORDER BY orden asc,cantidad asc ) t3 " +
" UNION " +
"select * from (select DISTINCT top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking, '23:59') AS HORAPEDIDO, hd.hora_transporte as HORADESPACHO, hd.loc_orden_picking as orden,TR_PRIORIDAD" +
",dbo.FN_PL_NoArticulosTotalTraspaso(tc.TR_FOL,tc.TR_TIPOMOV) AS cantidad,convert(nvarchar(8),tc.TR_FECEM,12) TR_FECEM " +
"FROM dbo.TRASPASOCAB tc WITH(NOLOCK) INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id = ub.ub_id AND td.pr_cod = ub.pr_cod LEFT JOIN dbo.tbl_localidad hd WITH" +
"(NOLOCK) on tc.tr_idlocalidad = hd.id WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N' and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') AND tc.TR_FECEM >= GETDATE() - 15  AND SUBSTRING(ub.UB_DETAL, 1, 1) = '" + pasillo + "' AND SUBSTRING(ub.UB_DETAL, 3, 2)>= '" + estanteini + "' AND SUBSTRING(ub.UB_DETAL, 3, 2) <= '" + estantefin + "' " +
"  and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from[dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF') AND TR_PRIORIDAD IN (0,1) " +
"ORDER BY  TR_PRIORIDAD,orden asc, cantidad asc) t4 " +
") " +
"SELECT DISTINCT top " + numeropedidos + " * FROM siguientestraspasos WITH(NOLOCK) ORDER BY TR_PRIORIDAD,orden asc, cantidad asc", System.Data.CommandType.Text);
            }
            else
            {
                // With no rows requested, TOP 0 returns only a column layout: TR_FOL, TR_TIPOMOV,
                // empty HORAPEDIDO and HORADESPACHO, orden 1 and TR_PRIORIDAD. It lacks the
                // cantidad and TR_FECEM columns that the full query adds.
                ComandoSelect = CrearComando("select top 0  TR_FOL,TR_TIPOMOV, '' AS HORAPEDIDO,'' as HORADESPACHO, 1 as orden,TR_PRIORIDAD from TRASPASOCAB(nolock)", System.Data.CommandType.Text);
            }

            DataTable dt = new DataTable("TRASPASOUSUARIO");
            // Recuperar runs whatever ComandoSelect holds at this point, which is why each branch
            // above must assign it first.
            Recuperar(dt);
            return dt;
        }

        /// <summary>
        /// Smaller-first list without the date. Branches t1–t3 keep their top N by article count
        /// alone. The final order is cantidad and then TR_PRIORIDAD, both ascending, so urgent rows
        /// from t4 (cantidad 0) come first.
        /// </summary>
        public DataTable TraspasosSiguientesUsuarioMenorMayor(string numeropedidos, string pasillo, string estanteini, string estantefin)
        {
            pasillo = EscaparTextoSql(pasillo);
            estanteini = EscaparTextoSql(estanteini);
            estantefin = EscaparTextoSql(estantefin);

            if (Convert.ToInt32(numeropedidos) > 0)
            {
                // UNION matches columns by position, so in t4 the article count lands in the
                // TR_PRIORIDAD column and orden is 0. Its WHERE still filters on the stored
                // TR_PRIORIDAD, because WHERE reads table columns, not select aliases. For
                // example, an urgent transfer of 40 articles comes back as orden 0, TR_PRIORIDAD
                // 40, cantidad 0, ahead of a normal transfer with cantidad 3. Branches t1–t3 use
                // the same filters as the Z list.
                ComandoSelect = CrearComando("WITH " +
"siguientestraspasos AS ( " +
"select * from (select DISTINCT top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV, ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO," +
"hd.loc_orden_picking as orden,TR_PRIORIDAD , dbo.FN_PL_NoArticulosTotalTraspaso(tc.TR_FOL,tc.TR_TIPOMOV) AS cantidad " +
"FROM dbo.TRASPASOCAB tc WITH(NOLOCK) " +
"INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) " +
"ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV " +
"INNER JOIN dbo.UBICACION ub WITH(NOLOCK) " +
"ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod " +
"LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id " +
"WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N'  and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') AND tc.TR_FECEM>= GETDATE()-15 " +
"AND (      " +
"hd.hora_picking >=        " +
"CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE())) ELSE CONVERT(VARCHAR,datepart(hour,GETDATE())) END      " +
"+':'+       CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(minute,GETDATE())) ELSE CONVERT(VARCHAR,datepart(minute,GETDATE())) END " +
") " +
"AND SUBSTRING(ub.UB_DETAL, 1, 1) = '" + pasillo + "' AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + "' AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + "' " +
"  and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p " +
"with(nolock)where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF')"+
"AND dbo.LG_entrega_transporte(hd.id) = 1 " +
"group by td.TRD_CAND,tc.TR_FOL,td.TR_TIPOMOV,hd.loc_orden_picking,hd.hora_picking,hd.hora_transporte,TR_PRIORIDAD,tc.TR_FOL,tc.TR_TIPOMOV " +
"ORDER BY cantidad asc ) t1 " +
"UNION " +
"select * from (select DISTINCT top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO, dbo.FN_PL_ObtenerPrioridadPicking(hd.id) as orden, TR_PRIORIDAD  " +
", dbo.FN_PL_NoArticulosTotalTraspaso(tc.TR_FOL,tc.TR_TIPOMOV) AS cantidad " +
"FROM dbo.TRASPASOCAB tc WITH(NOLOCK) " +
"INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) " +
"ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV " +
"INNER JOIN dbo.UBICACION ub WITH(NOLOCK) " +
"ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod " +
"LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id " +
"WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N'  and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') AND tc.TR_FECEM>= GETDATE()-15 " +
"AND SUBSTRING(ub.UB_DETAL, 1, 1) = '" + pasillo + "' AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + "' AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + "' " +
"  and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)where p.parm_movimiento='TRASPASOS' " +
"and parm_estado='A'AND parm_tipo_origen='PF') and   " +
"(hd.hora_picking <= " +
"CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE())) ELSE  CONVERT(VARCHAR,datepart(hour,GETDATE())) END  " +
"+':'+ " +
"CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(minute,GETDATE()))  ELSE CONVERT(VARCHAR,datepart(minute,GETDATE())) END " +
")  " +
"AND dbo.LG_entrega_transporte(hd.id) = 1" +
"group by td.TRD_CAND,tc.TR_FOL,td.TR_TIPOMOV,hd.loc_orden_picking,hd.hora_picking,hd.hora_transporte,TR_PRIORIDAD,hd.id,tc.TR_FOL,tc.TR_TIPOMOV " +
"ORDER BY cantidad asc ) t2 " +
" UNION " +
" select * from ( " +
"select DISTINCT top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking, '23:59') AS HORAPEDIDO, hd.hora_transporte as HORADESPACHO,  isnull(dbo.FN_PL_ObtenerPrioridadPicking(hd.id) * 4, 99999) as orden, TR_PRIORIDAD  , dbo.FN_PL_NoArticulosTotalTraspaso(tc.TR_FOL, tc.TR_TIPOMOV) AS cantidad " +
" " +
"FROM dbo.TRASPASOCAB tc WITH(NOLOCK) INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV  INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON " +
"td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id  " +
"WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N'  and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') AND  tc.TR_FECEM>= GETDATE()-15 " +
"AND SUBSTRING(ub.UB_DETAL, 1, 1) = '" + pasillo + "' AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + "' AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + "' " +
"   and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_t" +
"ipo_origen='PF') and   dbo.LG_entrega_transporte(hd.id) = 0 group by td.TRD_CAND, tc.TR_FOL, td.TR_TIPOMOV, hd.loc_orden_picking, hd.hora_picking, hd.hora_transporte, TR_PRIORIDAD, hd.id, tc.TR_FOL, tc.TR_TIPOMOV " +
"ORDER BY cantidad asc ) t3 " +
" UNION " +
"select * from (select DISTINCT top " + numeropedidos + " tc.TR_FOL, td.TR_TIPOMOV, ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO, hd.hora_transporte as HORADESPACHO, 0 as orden, dbo.FN_PL_NoArticulosTotalTraspaso(tc.TR_FOL, tc.TR_TIPOMOV) TR_PRIORIDAD" +
",0 AS cantidad " +
"FROM dbo.TRASPASOCAB tc WITH(NOLOCK) INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod LEFT JOIN dbo.tbl_localidad hd WITH" +
"(NOLOCK) on tc.tr_idlocalidad = hd.id WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N' and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') AND tc.TR_FECEM>= GETDATE()-15 AND SUBSTRING(ub.UB_DETAL, 1, 1) = '" + pasillo + "' AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + "' AND SUBSTRING(ub.UB" +
"_DETAL,3,2) <= '" + estantefin + "' " +
"  and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF') AND TR_PRIORIDAD IN (0,1) " +
"ORDER BY TR_PRIORIDAD) t4 " +
") " +
"" +
"SELECT DISTINCT top " + numeropedidos + " * FROM siguientestraspasos WITH(NOLOCK) ORDER BY cantidad asc,TR_PRIORIDAD asc", System.Data.CommandType.Text);
            }
            else
            {
                // Same empty layout as the Z list for a count of zero or less.
                ComandoSelect = CrearComando("select top 0  TR_FOL,TR_TIPOMOV, '' AS HORAPEDIDO,'' as HORADESPACHO, 1 as orden,TR_PRIORIDAD from TRASPASOCAB(nolock)", System.Data.CommandType.Text);
            }

            DataTable dt = new DataTable("TRASPASOUSUARIO");
            Recuperar(dt);
            return dt;
        }
        
        /// <summary>
        /// Larger-first list with the emission date. Urgent rows keep their stored priority and
        /// their locality order. Both the branch order and the final order are TR_PRIORIDAD
        /// ascending, then orden and cantidad descending, so lower priority values always lead.
        /// </summary>
        public DataTable TraspasosSiguientesUsuarioMayorMenorZ(string numeropedidos, string pasillo, string estanteini, string estantefin)
        {
            return TraspasosSiguientesMayorMenor(numeropedidos, pasillo, estanteini, estantefin, ",convert(nvarchar(8),tc.TR_FECEM,12) TR_FECEM",
                "hd.loc_orden_picking as orden,TR_PRIORIDAD,dbo.FN_PL_NoArticulosTotalTraspaso(tc.TR_FOL,tc.TR_TIPOMOV) AS cantidad", "TR_PRIORIDAD,orden desc,cantidad desc");
        }

        /// <summary>
        /// Larger-first list without the date, so fecha is empty. The urgent branch emits orden 0,
        /// puts the article count in the TR_PRIORIDAD column and fixes cantidad at 10000. Under
        /// 'cantidad desc' an urgent transfer therefore outranks one counted at 250, unless that
        /// other count exceeds 10000.
        /// </summary>
        public DataTable TraspasosSiguientesUsuarioMayorMenor(string numeropedidos, string pasillo, string estanteini, string estantefin)
        {
            return TraspasosSiguientesMayorMenor(numeropedidos, pasillo, estanteini, estantefin, "",
                "0 as orden,dbo.FN_PL_NoArticulosTotalTraspaso(tc.TR_FOL,tc.TR_TIPOMOV) TR_PRIORIDAD,10000 AS cantidad", "cantidad desc,TR_PRIORIDAD desc");
        }

        /// <summary>
        /// The "larger first" lists: the four branches of their "smaller first" twins, each taking its own top N in the
        /// list's order. Urgent transfers (priority 0 and 1) come first: the plain list gives them quantity 10000, as
        /// TraspasosSiguientesUsuarioMayorMenorEx does, and the Z list sorts by priority before locality and quantity.
        /// </summary>
        private DataTable TraspasosSiguientesMayorMenor(string numeropedidos, string pasillo, string estanteini, string estantefin, string fecha, string urgentes, string orden)
        {
            // As in the inline lists, null becomes 0 and non-numeric text throws. Only a positive
            // count builds the query.
            if (Convert.ToInt32(numeropedidos) > 0)
            {
                // Produces the server time as zero-padded hh:mm text, e.g. 8:03 gives '08:03' and
                // 14:07 gives '14:07'. It is compared as text with hora_picking in the first two
                // branches.
                string hora = "CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE())) ELSE CONVERT(VARCHAR,datepart(hour,GETDATE())) END " +
                    "+':'+ CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(minute,GETDATE())) ELSE CONVERT(VARCHAR,datepart(minute,GETDATE())) END";
                // Branch template: {0} is the select list after HORADESPACHO, {1} the extra WHERE
                // condition and {2} the digit of the t1–t4 alias. fecha and orden are concatenated
                // in before string.Format runs, so they must contain no braces; the values passed
                // in have none. Each branch applies the list's own ORDER BY to its TOP, so it
                // keeps its own best N rows in that order.
                string rama = "select * from (select DISTINCT top (@numero) tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO,{0}" + fecha + " " +
                    "FROM dbo.TRASPASOCAB tc WITH(NOLOCK) INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV " +
                    "INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id " +
                    "WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N' and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') AND tc.TR_FECEM>= GETDATE()-15 " +
                    "AND SUBSTRING(ub.UB_DETAL,1,1) = @pasillo AND SUBSTRING(ub.UB_DETAL,3,2) >= @estanteini AND SUBSTRING(ub.UB_DETAL,3,2) <= @estantefin " +
                    "and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A' AND parm_tipo_origen='PF') " +
                    "AND {1} ORDER BY " + orden + ") t{2}";
                // Shared tail of the first three select lists: stored priority and the article
                // count. The caller's urgentes list replaces the whole select list in t4, so it
                // must give orden, TR_PRIORIDAD and cantidad in that order for the UNION to line
                // up.
                string cantidad = "TR_PRIORIDAD,dbo.FN_PL_NoArticulosTotalTraspaso(tc.TR_FOL,tc.TR_TIPOMOV) AS cantidad";
                // Branches in union order: t1 has picking time at or after now with delivery,
                // orden from loc_orden_picking; t2 has picking time at or before now with
                // delivery, orden from FN_PL_ObtenerPrioridadPicking; t3 has no delivery, orden
                // four times that or 99999; t4 has priority 0 or 1 with no time or delivery test.
                // The outer SELECT takes @numero again, so with 5 requested up to 20 candidates
                // compete for 5 places.
                ComandoSelect = CrearComando("WITH siguientestraspasos AS ( " +
                    string.Format(rama, "hd.loc_orden_picking as orden," + cantidad, "(hd.hora_picking >= " + hora + ") AND dbo.LG_entrega_transporte(hd.id) = 1", 1) + " UNION " +
                    string.Format(rama, "dbo.FN_PL_ObtenerPrioridadPicking(hd.id) as orden," + cantidad, "(hd.hora_picking <= " + hora + ") AND dbo.LG_entrega_transporte(hd.id) = 1", 2) + " UNION " +
                    string.Format(rama, "isnull(dbo.FN_PL_ObtenerPrioridadPicking(hd.id)*4,99999) as orden," + cantidad, "dbo.LG_entrega_transporte(hd.id) = 0", 3) + " UNION " +
                    string.Format(rama, urgentes, "TR_PRIORIDAD IN (0,1)", 4) +
                    ") SELECT DISTINCT top (@numero) * FROM siguientestraspasos WITH(NOLOCK) ORDER BY " + orden, System.Data.CommandType.Text);
                // @numero is bound as an int, which TOP (@numero) accepts in every branch and in
                // the outer query. The aisle and shelf values are passed as strings, so the shelf
                // bounds still compare as two-character text.
                AgregarParametro(ComandoSelect, "@numero", Convert.ToInt32(numeropedidos));
                AgregarParametro(ComandoSelect, "@pasillo", pasillo);
                AgregarParametro(ComandoSelect, "@estanteini", estanteini);
                AgregarParametro(ComandoSelect, "@estantefin", estantefin);
            }
            else
            {
                // Same empty layout as the inline lists when the count is zero or less.
                ComandoSelect = CrearComando("select top 0  TR_FOL,TR_TIPOMOV, '' AS HORAPEDIDO,'' as HORADESPACHO, 1 as orden,TR_PRIORIDAD from TRASPASOCAB(nolock)", System.Data.CommandType.Text);
            }

            DataTable dt = new DataTable("TRASPASOUSUARIO");
            Recuperar(dt);
            return dt;
        }

        /// <summary>
        /// Resolves the machine name through DNS and returns the first address as text, or an empty
        /// string when that text trims to nothing. The first entry is read without a length check,
        /// so a lookup that returns no addresses raises an exception.
        /// </summary>
        public string ipLocalMachine()
        {
            IPHostEntry host;
            host = Dns.GetHostByName(Environment.MachineName);
            if (host.AddressList[0].ToString().Trim().Equals("")) return (""); else return host.AddressList[0].ToString();
        }


    }




}
