/*
 * Builds and runs SQL text that lists warehouse movements waiting to be picked, returning each
 * result as a DataTable. One query merges transfers, customer orders and consumption orders for a
 * region. The other picks the next N transfers for a picker's aisle and shelf range, using four
 * ranking branches. Both methods insert caller values straight into the SQL text: text values go
 * through EscaparTextoSql and numeric ones through integer conversion or ValidarEnteroSql. Each
 * then sets ComandoSelect with CrearComando before calling Recuperar with a freshly named table.
 */
using EasySoft.LogicaDatos;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Bodega.LogicaDatos
{
  public partial class LD_Traspasos:  ADGenerico
    {
        #region TRASPASOS
        /// <summary>
        /// Returns transfers, orders and consumption orders for one region that are still pending,
        /// under the state filters in each branch, and were issued in the last 60 days, as one
        /// UNION ALL result. Every row starts with estado 'ESPERA' and selected = 0, so a grid can
        /// use it as a checkbox list. Rows are sorted by the locality's picking order, then by
        /// article count ascending.
        /// </summary>
        public DataTable Traspasos_Pedidos_sinimprimir_Menor_Mayor_Z(string region, string operativo, int zona,string prioridad)
        {
            // Optional WHERE fragments; each stays empty when its filter is not requested, so it
            // adds nothing to the concatenated query.
            string sqlOpeativo = "";
            string sqlZona = "";
            string prioridadtra = "";
            string prioridadped = "";
            string prioridadOco = "";
            // Region goes inside a quoted literal in all three branches, so its quotes are doubled
            // first; a null region concatenates as an empty literal.
            region = EscaparTextoSql(region);
            // operativo
            if (!operativo.Equals(""))
                sqlOpeativo = @"  and z_operativo = '" + EscaparTextoSql(operativo) + @"' ";

            // zona
            if (!zona.Equals(0) && !zona.Equals(1000))
                sqlZona = @"  and z.id_zona = " + zona + @" ";

            // prioridad
            if (prioridad.Equals("S"))
            {
                // With prioridad "S", only priority-0 rows are kept; orders must also have
                // pc_prioridad_pedido = 0. Any other value leaves all priorities.
                prioridadtra = @"  and TR_PRIORIDAD = 0 ";
                prioridadped = @"  and P_PRIORIDAD = 0 and pc_prioridad_pedido = 0";
                prioridadOco = @"  and oco_prioridad = 0 ";
            }

            // The three selects must keep the same column count and order because UNION ALL
            // matches columns by position. The transfer and order branches skip movements that
            // already have an active row in tbl_TraspasosPedidosCertificadoM, with type 'TA' or
            // 'P' respectively. The consumption-order branch has no such exclusion, and its
            // pending test uses oco_IMPRESO = 'A' and oco_ESTADO = 'N'. The trailing ORDER BY
            // applies to the whole union, and its article column is the one computed per branch by
            // the row-count functions.
            string consulta = @"SELECT tr_fol AS movimiento, tr_tipomov AS tipo, tc.TR_NOMBODH AS cliente 
                                        , z.ID_ZONA,z_operativo,z.Z_DESC as zona
                                        , 'ESPERA' AS estado,   
                                        convert(bit,0) as selected,tc.tr_regionubicacion as region
                                        , 
                                        dbo.NoItemsTotal_TRA(TR_FOL,TR_TIPOMOV) AS items,
                                        dbo.FN_PL_NoArticulosTotalTraspaso(TR_FOL,TR_TIPOMOV) 				                        AS articulos,loc.loc_orden_picking
                                FROM dbo.TRASPASOCAB tc WITH(nolock) 
                                                    INNER JOIN dbo.ZONA z WITH(nolock) ON tc.ID_ZONA = z.ID_ZONA 
                                                    LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON tc.TR_IDLOCALIDAD = loc.id 
                        		                    WHERE TR_ESTADO = 'A' AND TR_ESTCONF = 'N' 
                                                    AND tr_fecem >= GETDATE() - 60 " +
                                                    "  and tc.TR_REGIONUBICACION = '" + region + @"' "
                                                    + sqlOpeativo + sqlZona + prioridadtra +
                                                    @" and tr_fol not in (SELECT tpu_codigo_movimiento 
                                                                                     FROM [tranporte].[pl].[tbl_TraspasosPedidosCertificadoM] WITH(nolock)
                                                                                    where tpu_estado = 'A' and tpu_tipo_movimiento = 'TA') " +
                        @" 
                        UNION ALL 
                        SELECT pc.PC_COD AS movimiento,'P' AS tipo, c.CLI_NOMBFAN AS cliente 
                                        ,z.ID_ZONA,z_operativo,z.Z_DESC as zona
                                        , 'ESPERA' AS estado, 
                                        convert(bit,0) as selected,pc.p_regionubicacion as region,
                                                                dbo.NoItemsTotal_PED(pc_cod) AS items,
                                        dbo.FN_PL_NoArticulosTotalPedidos(PC_COD)			         AS articulos,loc.loc_orden_picking
                          FROM dbo.PEDIDO_CAB pc WITH(NOLOCK) 
                            INNER JOIN dbo.CLIENTE c WITH(NOLOCK) ON pc.COD_CLI = c.COD_CLI 
                            INNER JOIN dbo.DIR_CLI dc WITH(NOLOCK) ON c.COD_CLI = dc.COD_CLI AND pc.PC_DIRCOD = dc.ID_DIR 
                            INNER JOIN dbo.ZONA z WITH(NOLOCK) ON dc.ID_ZONA = z.ID_ZONA 
                            LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON pc.P_IDLOCALIDAD = loc.id WHERE pc.ESTADO = 'A' 
                            AND pc.ESTADOCONF = 'N' 
                                                        AND PC_FECELAB >= GETDATE() - 60                                                          and pc.p_regionubicacion = '" + region +
                                                        @"' "
                                                        + sqlOpeativo + sqlZona + prioridadped +
                                                        @" and pc.PC_COD not in (SELECT tpu_codigo_movimiento 
                                                                                 FROM [tranporte].[pl].[tbl_TraspasosPedidosCertificadoM] WITH(nolock)
                                                                                    where tpu_estado = 'A' and tpu_tipo_movimiento = 'P') " +
                       @" UNION ALL 
                        SELECT oco_NUMERO_ORDEN AS movimiento, oco_TIPO_ORDEN AS tipo, isnull(tc.oco_nombre_oficina, 'S/N') AS cliente,         " +
                                        @"z.ID_ZONA,z_operativo,z.Z_DESC as zona, 'ESPERA' AS estado,  								" +
                                        @"convert(bit,0) as selected,tc.oco_regionubicacion as region, 							" +
                                        @"[pl].[fn_noItemsTotal_OC](oco_NUMERO_ORDEN) AS items, [pl].[fn_pl_NoArticulosTotalOrdenC](oco_NUMERO_ORDEN) AS articulos,loc.loc_orden_picking 	" +
                                        @"FROM [pl].[tbl_ordenconsumoCab] tc WITH(nolock)  								" +
                                        @"INNER JOIN dbo.ZONA z WITH(nolock) ON tc.oco_zona = z.ID_ZONA 						" +
                                        @"LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON tc.oco_localidad = loc.id 			" +
                                        @"WHERE oco_IMPRESO = 'A' AND oco_ESTADO = 'N' AND oco_FECHA_INGRESO >= GETDATE()-60 	" +
                                        @"and tc.oco_regionubicacion = '" + region + @"' "
                                        + sqlOpeativo + sqlZona + prioridadOco +
                        @" order by loc.loc_orden_picking asc, articulos asc ";
            // The command must be set on ComandoSelect before Recuperar runs, since Recuperar
            // receives only the table.
            ComandoSelect = CrearComando(consulta, CommandType.Text);

            // The table name "TRASPASOS" is the only thing set on the table before Recuperar is
            // called with it.
            var dt = new DataTable("TRASPASOS");
            Recuperar(dt);
            return dt;
        }

        /// <summary>
        /// Picks up to numeropedidos transfers from the last 15 days. Each must have at least one
        /// detail line in the given aisle(s), whose shelf lies between estanteini and estantefin.
        /// Its quantity sum must exceed nArticulos and its line count must exceed nItems, both
        /// strictly. Four subqueries each take their own top N. UNION merges them, and the outer
        /// select keeps the top N by CantidadItems, then TR_PRIORIDAD, both descending.
        /// </summary>
        public DataTable TraspasosSiguientesUsuarioMayorMenorEx(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems)
        {
            string query;
            // Convert.ToInt32 gives 0 for a null string, and a count of zero or less goes to the
            // empty query in the else branch. Non-numeric text throws a FormatException here,
            // before any SQL is built.
            if (Convert.ToInt32(numeropedidos) > 0)
            {
                // Round-tripping through int normalizes the count before it is spliced after TOP;
                // for example " 05" becomes "5".
                numeropedidos = Convert.ToInt32(numeropedidos).ToString();
                // Quotes are doubled here, before the '|' replacement below. The quotes that
                // replacement adds must stay undoubled to split the list.
                pasillo = EscaparTextoSql(pasillo);
                estanteini = EscaparTextoSql(estanteini);
                estantefin = EscaparTextoSql(estantefin);
                // Non-integer thresholds become "0", so the HAVING clauses then only require at
                // least one unit and one line.
                nArticulos = ValidarEnteroSql(nArticulos);
                nItems = ValidarEnteroSql(nItems);

                // si viene con | hacerle un replace
                if (pasillo.Contains("|"))
                {
                    // Turns a list such as "A|B" into A','B, so the surrounding IN ('...') becomes
                    // IN ('A','B'), one entry per aisle letter.
                    pasillo = pasillo.Replace("|", "','");
                }

                query = @"WITH siguientestraspasos AS ( 
                                               select * from (select  top "+ numeropedidos + @" tc.TR_FOL,td.TR_TIPOMOV, ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO,
                                               isnull(hd.loc_orden_picking, 99999) as orden,TR_PRIORIDAD  ,sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems 

                                               FROM dbo.TRASPASOCAB tc WITH(NOLOCK)
                                               INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV
                                               INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id = ub.ub_id AND td.pr_cod = ub.pr_cod
                                               LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N'
                                               and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') AND tc.TR_FECEM >= GETDATE() - 15 AND(hd.hora_picking >= 
                                               CASE WHEN LEN(CONVERT(VARCHAR, datepart(hour, GETDATE()))) = 1 THEN '0' + CONVERT(VARCHAR, datepart(hour, GETDATE()))
                                               ELSE CONVERT(VARCHAR, datepart(hour, GETDATE())) END + ':' + CASE WHEN LEN(CONVERT(VARCHAR, datepart(minute, GETDATE()))) = 1
                                               THEN '0' + CONVERT(VARCHAR, datepart(minute, GETDATE())) ELSE CONVERT(VARCHAR, datepart(minute, GETDATE())) END)

                                               AND SUBSTRING(ub.UB_DETAL, 1, 1) in ('" + pasillo + @"')
                                               
                                               AND SUBSTRING(ub.UB_DETAL, 3, 2)>= '" + estanteini + @"' AND SUBSTRING(ub.UB_DETAL, 3, 2) <= '" + estantefin + "'   " + @"
                                                and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') and tc.TR_TIPOMOV 
                                                not in (select parm_tipo_movimiento from
                                                [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)
                                                where p.parm_movimiento='TRASPASOS' and parm_estado='A' 
                                                AND parm_tipo_origen='PF')
                                                AND dbo.LG_entrega_transporte(hd.id) = 1

                                               group by tc.TR_FOL, td.TR_TIPOMOV, hd.hora_picking, hd.hora_transporte, TR_PRIORIDAD, hd.loc_orden_picking
                                               having sum(td.trd_cand)>"+ nArticulos + " and count(td.PR_COD)>"+nItems+ @"
                                               
                                               ORDER BY CantidadItems desc) t1 
                                               UNION 

                                                select * from (select  top "+ numeropedidos + @" tc.TR_FOL, td.TR_TIPOMOV, ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO, hd.hora_transporte as HORADESPACHO, isnull(dbo.FN_PL_ObtenerPrioridadPicking(hd.id),99999)
                                                as orden, TR_PRIORIDAD, sum(td.trd_cand) as CantidadItems, count(td.PR_COD) as numItems 

                                                FROM dbo.TRASPASOCAB tc WITH(NOLOCK)
                                                INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV
                                                INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod
                                                LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N'
                                                and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') AND tc.TR_FECEM>= GETDATE()-15 AND SUBSTRING(ub.UB_DETAL,1,1) in ('" + pasillo + @"')
                                                AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + @"' AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + "'   " + @" and tc.TR_TIPOMOV
                                                not in (select parm_tipo_movimiento from[dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)
                                                where p.parm_movimiento='TRASPASOS' and parm_estado='A' 
                                                AND parm_tipo_origen='PF')
                                                

                                                 and ( hd.hora_picking <=	
                                                    CASE WHEN LEN(CONVERT(VARCHAR, datepart(hour, GETDATE())))=1 
                                                    THEN '0'+CONVERT(VARCHAR, datepart(hour, GETDATE()))  
                                                    ELSE CONVERT(VARCHAR, datepart(hour, GETDATE())) END +':'+ CASE 
                                                    WHEN LEN(CONVERT(VARCHAR, datepart(minute, GETDATE())))=1 THEN  '0'+CONVERT(VARCHAR, datepart(minute, GETDATE()))
                                                    ELSE CONVERT(VARCHAR, datepart(minute, GETDATE())) END  ) 
                                                    AND dbo.LG_entrega_transporte(hd.id) = 1
                                                group by tc.TR_FOL, td.TR_TIPOMOV, hd.hora_picking, hd.hora_transporte, hd.id, TR_PRIORIDAD
                                                having sum(td.trd_cand)>" + nArticulos + " and count(td.PR_COD)>" + nItems + @"
                                                ORDER BY CantidadItems desc) t2 
                                               UNION 

                                    select * from (select  top " + numeropedidos + @" tc.TR_FOL, td.TR_TIPOMOV, ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO, hd.hora_transporte as HORADESPACHO, 
                                                isnull(dbo.FN_PL_ObtenerPrioridadPicking(hd.id)*4,99999) as orden, TR_PRIORIDAD, sum(td.trd_cand) as CantidadItems, count(td.PR_COD) as numItems
                                    FROM dbo.TRASPASOCAB tc WITH(NOLOCK)
                                    INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV
                                    INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod
                                    LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N'
                                    and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') AND tc.TR_FECEM>= GETDATE()-15 AND SUBSTRING(ub.UB_DETAL,1,1) in ('" + pasillo + @"')
                                    AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + @"' AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + "'   " + @" and tc.TR_TIPOMOV
                                    not in (select parm_tipo_movimiento from[dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF')
                                    AND dbo.LG_entrega_transporte(hd.id) = 0
                                    group by tc.TR_FOL, td.TR_TIPOMOV, hd.hora_picking, hd.hora_transporte, hd.id, TR_PRIORIDAD
                                    having sum(td.trd_cand)>" + nArticulos + " and count(td.PR_COD)>" + nItems + @"
                                    ORDER BY CantidadItems desc) t3           
                                                UNION
                                                select * from (select  top " + numeropedidos + @" tc.TR_FOL, td.TR_TIPOMOV, ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,
                                                hd.hora_transporte as HORADESPACHO, 0 as orden, sum(td.trd_cand) as TR_PRIORIDAD,10000 as CantidadItems, count(td.PR_COD) as numItems
                          FROM dbo.TRASPASOCAB tc WITH(NOLOCK)
                          INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV
                          INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod
                          LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N'
                          and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') AND tc.TR_FECEM>= GETDATE()-15 AND SUBSTRING(ub.UB_DETAL,1,1) in ('" + pasillo + @"')
                          AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + @"' AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + "'   " + @" and tc.TR_TIPOMOV
                          not in (select parm_tipo_movimiento from[dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF') 
                          AND TR_PRIORIDAD IN (0,1)
                          group by tc.TR_FOL, td.TR_TIPOMOV, hd.hora_picking, hd.hora_transporte, TR_PRIORIDAD
                          having sum(td.trd_cand)>" + nArticulos + " and count(td.PR_COD)>" + nItems + @" order BY TR_PRIORIDAD  desc) t4
                                                )
                                                SELECT DISTINCT top " + numeropedidos + @" * FROM siguientestraspasos WITH(NOLOCK) ORDER BY CantidadItems desc,TR_PRIORIDAD desc";
            }
            else
                query = @"select Top 0 tc.TR_FOL,TR_TIPOMOV, '' AS HORAPEDIDO,'' as HORADESPACHO, 1 as orden,TR_PRIORIDAD  ,0 as CantidadItems,0 as numItems
											FROM dbo.TRASPASOCAB tc WITH(NOLOCK)";

            // Either query text goes through the same command, fill and return path as the first
            // method.
            ComandoSelect = CrearComando(query, CommandType.Text);
            // The table is named "TRASPASOUSUARIO" before being handed to Recuperar, in contrast
            // to "TRASPASOS" in the first method.
            var dt = new DataTable("TRASPASOUSUARIO");
            Recuperar(dt);
            return dt;
        }

        /// <summary>
        /// Prepares text for a single-quoted SQL literal by doubling each apostrophe, e.g. O'Brien
        /// becomes O''Brien; null is returned unchanged.
        /// </summary>
        private static string EscaparTextoSql(string valor)
        {
            return valor == null ? valor : valor.Replace("'", "''");
        }

        /// <summary>
        /// Reduces a value to the text of a parsed int so only digits and an optional sign reach
        /// the SQL. For example, "12" stays "12", and " 7 " becomes "7" because int.TryParse allows
        /// surrounding whitespace. Null, empty text, "abc" and out-of-range numbers all become "0".
        /// </summary>
        private static string ValidarEnteroSql(string valor)
        {
            int numero;
            return int.TryParse(valor, out numero) ? numero.ToString() : "0";
        }
        #endregion
    }
}
