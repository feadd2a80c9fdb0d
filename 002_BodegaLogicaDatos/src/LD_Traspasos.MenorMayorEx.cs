/*
 * Reads the next batch of pending warehouse transfers for one picker's aisle and shelf range into
 * a DataTable. The main method normalises its text inputs, splices them into one SQL Server
 * statement, builds the command through the base class and fills the table with Recuperar.
 * NumeroSql turns the count thresholds into invariant-culture numeric literals, or throws before
 * any query runs. A batch size that is not positive skips the search and returns an empty table
 * with the same columns.
 */
using EasySoft.LogicaDatos;
using LogicaNegociosRecepcionProxy;
using System;
using System.Data;
using System.Globalization;

namespace Bodega.LogicaDatos
{
    public partial class LD_Traspasos : ADGenerico
    {

        /// <summary>
        /// All inputs are strings: numeropedidos caps the rows returned, pasillo lists aisle
        /// letters separated by "|", and a transfer qualifies only if its summed quantity exceeds
        /// nArticulos and its line count exceeds nItems.
        /// </summary>
        public DataTable TraspasosSiguientesUsuarioMenorMayorEx(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems)
        {
            string query;
            // Convert.ToInt32 throws FormatException on non-integer text and returns 0 for null,
            // so null, zero or negative counts take the else branch, whose TOP 0 select gives no
            // rows but the same eight column names.
            if (Convert.ToInt32(numeropedidos) > 0)
            {
                // Escaping happens before the "|" split, so the quote characters inserted on the
                // next line are left as written.
                pasillo = EscaparTextoSql(pasillo);
                // Turns the list into separate literals inside the IN clause: "A|C" becomes A','C,
                // which the query wraps as IN ('A','C'); a single aisle stays one literal.
                if (pasillo.Contains("|"))
                    pasillo = pasillo.Replace("|", "','");
                // The shelf bounds are compared as text with characters 3 and 4 of UB_DETAL, so a
                // bound of '5' instead of '05' excludes shelf '07', because '0' sorts before '5'.
                estanteini = EscaparTextoSql(estanteini);
                estantefin = EscaparTextoSql(estantefin);
                // Every HAVING clause uses strict greater-than, so thresholds of "0" keep any
                // transfer with at least one line and a positive total quantity.
                nArticulos = NumeroSql(nArticulos);
                nItems = NumeroSql(nItems);

                // Every branch keeps active, unconfirmed transfers from the last 15 days whose
                // UB_DETAL has the aisle at position 1 and a shelf within the bounds at positions
                // 3-4. Branches one and two need LG_entrega_transporte = 1 and split on picking
                // hour at or after versus at or before now, built as zero-padded text (9:05 gives
                // '09:05'); branch three needs it to be 0 and quadruples orden; branch four takes
                // priority 0 or 1. UNION pairs columns by position: branch four puts the summed
                // quantity under TR_PRIORIDAD and 0 under CantidadItems, so its rows precede
                // positive quantities.
                query = @"WITH siguientestraspasos AS
                ( select * from (select  top " + numeropedidos + @" tc.TR_FOL,td.TR_TIPOMOV, ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO, isnull(hd.loc_orden_picking,99999) as orden,TR_PRIORIDAD  ,sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems
                FROM dbo.TRASPASOCAB tc WITH(NOLOCK)
			    INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV
			    INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod
			    LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id
			    WHERE tc.TR_ESTADO = 'A'
			    AND tc.TR_ESTCONF = 'N'  and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1')
			    AND tc.TR_FECEM>= GETDATE()-15
                AND (
                    hd.hora_picking >= 
                    CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE())) ELSE CONVERT(VARCHAR,datepart(hour,GETDATE())) END 
                    +':'+ 
                    CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(minute,GETDATE())) ELSE CONVERT(VARCHAR,datepart(minute,GETDATE())) END
                    ) 
       			    AND SUBSTRING(ub.UB_DETAL,1,1) in ('" + pasillo + @"') 
			    AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + "'" + @"
			    AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + @"'  
			    and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1')
                and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF')                
	            AND dbo.LG_entrega_transporte(hd.id) = 1
			    group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,TR_PRIORIDAD,hd.loc_orden_picking
			    having sum(td.trd_cand)>" + nArticulos + " and count(td.PR_COD)>" + nItems + @" 
			    order BY CantidadItems asc) t1  

			    UNION
                
                select * from (select  top " + numeropedidos + @" tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking, '23:59') AS HORAPEDIDO, hd.hora_transporte as HORADESPACHO,
                 
			    isnull(dbo.FN_PL_ObtenerPrioridadPicking(hd.id), 99999) as orden, TR_PRIORIDAD ,sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems

                FROM dbo.TRASPASOCAB tc WITH(NOLOCK)
  				        
			    INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV
			    INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id = ub.ub_id AND td.pr_cod = ub.pr_cod
			    LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id
			    WHERE tc.TR_ESTADO = 'A'
			    AND tc.TR_ESTCONF = 'N' and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1')
			    AND tc.TR_FECEM >= GETDATE() - 15
		        AND SUBSTRING(ub.UB_DETAL, 1, 1) in ('" + pasillo + @"')
		        AND SUBSTRING(ub.UB_DETAL, 3, 2)>= '" + estanteini + "'" + @" 
			    AND SUBSTRING(ub.UB_DETAL, 3, 2) <= '" + estantefin + @"'

				and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from[dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF')
 
				and (
				hd.hora_picking <=
					CASE WHEN LEN(CONVERT(VARCHAR, datepart(hour, GETDATE())))=1 THEN '0'+CONVERT(VARCHAR, datepart(hour, GETDATE())) 
					ELSE CONVERT(VARCHAR, datepart(hour, GETDATE())) END +':'+
					CASE WHEN LEN(CONVERT(VARCHAR, datepart(minute, GETDATE())))=1 THEN 
					'0'+CONVERT(VARCHAR, datepart(minute, GETDATE())) ELSE CONVERT(VARCHAR, datepart(minute, GETDATE())) END 
					)

	            AND dbo.LG_entrega_transporte(hd.id) = 1
			    group by tc.TR_FOL, td.TR_TIPOMOV, hd.hora_picking, hd.hora_transporte, hd.id, TR_PRIORIDAD
			    
	            having sum(td.trd_cand)>" + nArticulos + " and count(td.PR_COD)>" + nItems + @" 
			    order BY CantidadItems asc) t2
			    
			    UNION

			    select * from (select  top " + numeropedidos + @" tc.TR_FOL, td.TR_TIPOMOV, ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO, hd.hora_transporte as HORADESPACHO,
			    
			    isnull(dbo.FN_PL_ObtenerPrioridadPicking(hd.id)*4,99999) as orden, TR_PRIORIDAD, sum(td.trd_cand) as CantidadItems, count(td.PR_COD) as numItems
  				        
			    FROM dbo.TRASPASOCAB tc WITH(NOLOCK)
			    INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV
			    INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod
			    LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id
			    WHERE tc.TR_ESTADO = 'A'
			    AND tc.TR_ESTCONF = 'N'  and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1')
			    AND tc.TR_FECEM>= GETDATE()-15
			    AND SUBSTRING(ub.UB_DETAL,1,1) in ('" + pasillo + @"')
			    AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + "'" + @"
			    AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + @"'
                
                and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from[dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF')

	            AND dbo.LG_entrega_transporte(hd.id) = 0
			    group by tc.TR_FOL, td.TR_TIPOMOV, hd.hora_picking, hd.hora_transporte, hd.id, TR_PRIORIDAD
			    
	            having sum(td.trd_cand)>" + nArticulos + " and count(td.PR_COD)>" + nItems + @" 
			    order BY CantidadItems asc) t3
			    
			    UNION

			    select * from (select  top " + numeropedidos + @" tc.TR_FOL, td.TR_TIPOMOV, ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO, hd.hora_transporte as HORADESPACHO, 
			    0 as orden, sum(td.trd_cand) as TR_PRIORIDAD,0 as CantidadItems, count(td.PR_COD) as numItems
			    FROM dbo.TRASPASOCAB tc WITH(NOLOCK)
			    INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV
			    INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod
			    LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id
			    WHERE tc.TR_ESTADO = 'A'
			    AND tc.TR_ESTCONF = 'N' and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1')
			    AND tc.TR_FECEM>= GETDATE()-15
			    AND SUBSTRING(ub.UB_DETAL,1,1) in ('" + pasillo + @"')
			    AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + "'" + @"
			    AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + @"' 
                and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from[dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF')                
			    AND TR_PRIORIDAD IN (0,1)
			    group by tc.TR_FOL, td.TR_TIPOMOV, hd.hora_picking,hd.hora_transporte, TR_PRIORIDAD
			    having sum(td.trd_cand)>" + nArticulos + " and count(td.PR_COD)>" + nItems + @" order BY TR_PRIORIDAD asc) t4
			    )
                SELECT DISTINCT top " + numeropedidos + @" * FROM siguientestraspasos WITH(NOLOCK)
ORDER BY CantidadItems asc,TR_PRIORIDAD asc";
            }
            else
                query = @"select Top 0 tc.TR_FOL,TR_TIPOMOV, '' AS HORAPEDIDO,'' as HORADESPACHO, 1 as orden,TR_PRIORIDAD  ,0 as CantidadItems,0 as numItems
			    FROM dbo.TRASPASOCAB tc WITH(NOLOCK)";

            // Each branch takes its own TOP n before the outer DISTINCT TOP n, so up to four times
            // n rows are merged and at most n come back; UNION and DISTINCT drop only fully
            // identical rows, so a transfer reached by two branches with different orden can
            // appear twice.
            this.ComandoSelect = CrearComando(query, CommandType.Text);

            DataTable TRASPASOUSUARIO = new DataTable("TRASPASOUSUARIO");
            // Recuperar is passed only the target table, after the query has been set on
            // ComandoSelect; the table may come back empty.
            Recuperar(TRASPASOUSUARIO);
            return TRASPASOUSUARIO;
        }

        /// <summary>
        /// Parses with NumberStyles.Number in invariant culture, which accepts surrounding spaces,
        /// a leading sign, a decimal point and comma group separators, so " 1,000.50 " becomes
        /// "1000.50". Null, empty or non-numeric text throws ArgumentException and aborts the
        /// lookup before any SQL runs.
        /// </summary>
        private static string NumeroSql(string valor)
        {
            decimal numero;
            if (!decimal.TryParse(valor, NumberStyles.Number, CultureInfo.InvariantCulture, out numero))
                throw new ArgumentException("Valor numérico no válido: " + valor);
            // The parsed decimal is written back rather than the input, so only a sign, digits and
            // a dot reach the HAVING text; decimal keeps trailing zeros, so "2.0" stays "2.0".
            return numero.ToString(CultureInfo.InvariantCulture);
        }
    }
}
