/*
 * Builds one SQL query that picks the next open transfer orders in a given aisle and shelf range,
 * runs it, and returns the rows as a DataTable named TRASPASOUSUARIO. The string inputs are first
 * normalised and quote-escaped. Four TOP N subqueries, joined by UNION, form a CTE, and a final
 * SELECT DISTINCT TOP N orders the pool by priority, order value and quantity. The command is
 * stored in the inherited ComandoSelect, which Recuperar then executes, so CrearComando must run
 * before Recuperar. When the requested count is not positive, a TOP 0 query is run instead and the
 * table comes back with no rows.
 */
using System;
using System.Linq;
using System.Data;
using System.Globalization;
using EasySoft.LogicaDatos;
using System.Data.SqlClient;

namespace Bodega.LogicaDatos
{
    public partial class LD_Traspasos : ADGenerico
    {
        /// <summary>
        /// numeropedidos caps the number of rows in each branch and in the final result. pasillo
        /// holds one or more aisle letters separated by "|" and must not be null. estanteini and
        /// estantefin are compared as text against characters 3 and 4 of UB_DETAL. nArticulos and
        /// nItems are strict lower bounds on the total quantity and on the number of detail lines.
        /// </summary>
        public DataTable TraspasosSiguientesUsuarioMayorMenorZEx(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems)
        {

            // Convert.ToInt32 is applied to the raw string. A null count converts to 0 and takes
            // the TOP 0 branch. Non-numeric text throws FormatException before any SQL is built.
            if (Convert.ToInt32(numeropedidos) > 0) { 
                // Round-tripping through int normalises the text placed after TOP, so " 05"
                // becomes "5" and only digits reach the SQL.
                numeropedidos = Convert.ToInt32(numeropedidos).ToString(CultureInfo.InvariantCulture);
                // Each single quote is doubled so the aisle text stays inside the quoted IN list.
                // This runs before the "|" replacement below, so the quotes added there are not
                // doubled.
                pasillo = pasillo.Replace("'", "''");
                // A null shelf bound is left as null and concatenates as empty text inside the
                // quotes of the range comparison.
                if (estanteini != null) estanteini = estanteini.Replace("'", "''");
                if (estantefin != null) estantefin = estantefin.Replace("'", "''");
                decimal valorNumerico;
                // Both thresholds are reparsed as decimals using the invariant culture, so the
                // value in HAVING uses a dot as the decimal separator. For example, "12.5" stays
                // "12.5", "1,000" becomes "1000", and null or "abc" becomes "0", which keeps any
                // group with at least one unit.
                nArticulos = decimal.TryParse(nArticulos, NumberStyles.Number, CultureInfo.InvariantCulture, out valorNumerico) ? valorNumerico.ToString(CultureInfo.InvariantCulture) : "0";
                nItems = decimal.TryParse(nItems, NumberStyles.Number, CultureInfo.InvariantCulture, out valorNumerico) ? valorNumerico.ToString(CultureInfo.InvariantCulture) : "0";

                // "A|B" becomes A','B, which inside in ('...') gives in ('A','B'), so several
                // aisles are matched in one query.
                if (pasillo.Contains("|")== true) pasillo = pasillo.Replace("|", "','"); 


                // Opens the CTE with branches b1 to b3, each wrapped in select * from (...) so
                // that its own TOP and ORDER BY are applied. Current time is built as zero-padded
                // HH:MM, so 9:05 gives '09:05' and compares correctly as text with hora_picking.
                // b1 keeps picking times at or after now with LG_entrega_transporte = 1, and orden
                // comes from loc_orden_picking, or 99999 when that is null. b2 keeps times at or
                // before now, and orden comes from FN_PL_ObtenerPrioridadPicking. b3 has no time
                // filter, requires LG_entrega_transporte = 0, and multiplies that priority by 4.
                // The string ends with UNION, which Comando2 completes.
                string Comando = "WITH siguientestraspasos AS "+
                "( "+
                "select * from (select  top " + numeropedidos +
                    " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO,"+"isnull(hd.loc_orden_picking,99999) as orden,TR_PRIORIDAD  " +
                    " ,sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems,convert(nvarchar(8),tc.TR_FECEM,12) TR_FECEM "+
                    " FROM dbo.TRASPASOCAB tc WITH(NOLOCK) "+
                    " INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV " +
                    " INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod "+
                    " LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id " +
                    " WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N' " +
                    " and TR_TIPOORG not in ('PP') "+
                    " and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') "+
                    " AND tc.TR_FECEM>= GETDATE()-15 " +
                    " AND ( "+
                    "  hd.hora_picking >=   "+
                    "    CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE())) ELSE CONVERT(VARCHAR,datepart(hour,GETDATE())) END "+
                    "  +':' +   CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(minute,GETDATE())) ELSE CONVERT(VARCHAR,datepart(minute,GETDATE())) END "+
                    " ) " +
                //Separe por pasillo y estante
                    " AND SUBSTRING(ub.UB_DETAL,1,1) in ('" + pasillo + "') " +
                    " AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + "'" +
                    " AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + "' " +

                    " and TR_TIPOORG not in ('PP') "+
                    " and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') " +
                    " and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF') "+
                    " AND dbo.LG_entrega_transporte(hd.id) = 1 " +

                    " group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,TR_PRIORIDAD,hd.loc_orden_picking,TR_FECEM "+
                    " having sum(td.trd_cand)>" + nArticulos + " and count(td.PR_COD)>" + nItems + " " +
                    " order BY hd.loc_orden_picking, CantidadItems desc ) b1 " +
            "UNION "
            +"select * from (select  top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO,"
            + "  isnull(dbo.FN_PL_ObtenerPrioridadPicking(hd.id),99999) as orden, TR_PRIORIDAD " +
                    " ,sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems,convert(nvarchar(8),tc.TR_FECEM,12) TR_FECEM  "+
                    " FROM dbo.TRASPASOCAB tc WITH(NOLOCK) "+
                    " INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV " +
                    " INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod "+

                    " LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id " +
                    " WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N' " +
                    " and TR_TIPOORG not in ('PP') "+
                    " and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') "+
                    " AND tc.TR_FECEM>= GETDATE()-15 " +
                //Separe por pasillo y estante
                    " AND SUBSTRING(ub.UB_DETAL,1,1) in ('" + pasillo + "') " +
                    " AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + "'" +
                    " AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + "' " +

                    " and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF') " +
                    " and ( " +
                    "  hd.hora_picking <=" +
                    "CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE())) " +
                    " ELSE CONVERT(VARCHAR,datepart(hour,GETDATE())) END " +
                    "+':'+ " +
                    "CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(minute,GETDATE())) " +
                    "   ELSE CONVERT(VARCHAR,datepart(minute,GETDATE())) END " +
                    " ) " +
                    " AND dbo.LG_entrega_transporte(hd.id) = 1  " +
                    " group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,hd.id,TR_PRIORIDAD,TR_FECEM "+
                    " having sum(td.trd_cand)>" + nArticulos + " and count(td.PR_COD)>" + nItems + " " +
                    " order BY Orden, CantidadItems desc ) b2 " +
                "UNION "
                + "select * from (select  top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO,"
                + "  isnull(dbo.FN_PL_ObtenerPrioridadPicking(hd.id)*4,99999) as orden, TR_PRIORIDAD " +
                        " ,sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems,convert(nvarchar(8),tc.TR_FECEM,12) TR_FECEM  "+
                        " FROM dbo.TRASPASOCAB tc WITH(NOLOCK) "+
                        " INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV " +
                        " INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod "+

                        " LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id " +
                        " WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N' " +
                        " and TR_TIPOORG not in ('PP') "+
                        " and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') "+
                        " AND tc.TR_FECEM>= GETDATE()-15 " +
                //Separe por pasillo y estante
                        " AND SUBSTRING(ub.UB_DETAL,1,1) in ('" + pasillo + "') " +
                        " AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + "'" +
                        " AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + "' " +


                        " and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF') " +
                        " AND dbo.LG_entrega_transporte(hd.id) = 0  " +
                        " group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,hd.id,TR_PRIORIDAD,TR_FECEM "+
                        " having sum(td.trd_cand)>" + nArticulos + " and count(td.PR_COD)>" + nItems + " " +
                        " order BY orden, CantidadItems desc ) b3 " +
                     " UNION ";                
                 




            // Branch b4 keeps only TR_PRIORIDAD 0 or 1 with picking times at or after now, without
            // the transport check. It then closes the CTE. Each branch returns at most N rows, so
            // with N = 5 the pool holds up to 20 rows. UNION and DISTINCT drop identical rows, and
            // the final TOP cuts the result back to 5, ordered by priority, then orden, then
            // quantity, all descending. Every branch shares the same base filters: state 'A',
            // unconfirmed, issued in the last 15 days, origin not 'PP', region not VARIOS, and
            // movement types configured for origin 'PF' excluded.
            string Comando2 = "select * from (select  top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV, " +
                " ISNULL(hd.hora_picking, '23:59') AS HORAPEDIDO, hd.hora_transporte as HORADESPACHO, " +
                "  hd.loc_orden_picking as orden,TR_PRIORIDAD  ,sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems,convert(nvarchar(8),tc.TR_FECEM,12) TR_FECEM FROM dbo.TRASPASOCAB tc WITH(NOLOCK) " +
                " INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV " +
                " INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id = ub.ub_id " +
                " AND td.pr_cod = ub.pr_cod " +
                " LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id " +
                " WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N' " +
                " and TR_TIPOORG not in ('PP') "+
                " and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') "+
                " AND tc.TR_FECEM >= GETDATE() - 15 " +
                " AND ( "
                +"  hd.hora_picking >=   "
                +"    CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE())) ELSE CONVERT(VARCHAR,datepart(hour,GETDATE())) END "
                +"  +':' +   CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(minute,GETDATE())) ELSE CONVERT(VARCHAR,datepart(minute,GETDATE())) END"
                +" ) "
                
                +"AND SUBSTRING(ub.UB_DETAL, 1, 1) in ('" + pasillo + "') " +
                " AND SUBSTRING(ub.UB_DETAL, 3, 2)>= '" + estanteini + "'" +
                " AND SUBSTRING(ub.UB_DETAL, 3, 2) <= '" + estantefin + "' " +

                " and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from[dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF')"+
                " AND TR_PRIORIDAD IN (0,1)" +
                " group by tc.TR_FOL, td.TR_TIPOMOV, hd.hora_picking, hd.hora_transporte, TR_PRIORIDAD,hd.loc_orden_picking,TR_FECEM" +
                " having sum(td.trd_cand)>" + nArticulos + " and count(td.PR_COD)>" + nItems + " " +
                " order BY TR_PRIORIDAD desc,orden desc, CantidadItems desc) b4" +
                ") SELECT DISTINCT top " + numeropedidos + " * FROM siguientestraspasos WITH(NOLOCK) ORDER BY TR_PRIORIDAD desc,orden desc,CantidadItems desc";

                // Comando must come first, because it opens the CTE and ends with UNION, while
                // Comando2 supplies the last branch and the closing parenthesis.
                ComandoSelect = CrearComando(Comando + Comando2, CommandType.Text);
            }
            else
                 ComandoSelect = CrearComando("select Top 0 tc.TR_FOL,TR_TIPOMOV, '' AS HORAPEDIDO,'' as HORADESPACHO, 1 as orden,TR_PRIORIDAD  ,0 as CantidadItems,0 as numItems" +
                "\tFROM dbo.TRASPASOCAB tc WITH(NOLOCK)", CommandType.Text);   

            // The table name is set here. Its columns come from whichever SELECT was prepared
            // above, so the TOP 0 branch yields no TR_FECEM column.
            DataTable dtTraspasos = new DataTable("TRASPASOUSUARIO");
            // Recuperar executes the command held in ComandoSelect and fills the table, so it
            // depends on the assignment in one of the branches above.
            Recuperar(dtTraspasos);
            // The table is returned even when empty, so callers test its row count rather than
            // null.
            return dtTraspasos;
        }
    }
}
