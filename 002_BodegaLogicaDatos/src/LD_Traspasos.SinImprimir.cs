/*
 * Builds SQL Server SELECT statements over transfer, client-order and consumption-order header
 * tables and loads each result into a new DataTable named TRASPASOS. Rows must have fixed status
 * codes and a date within the last 60 days. Every public method joins fixed SQL text with the
 * caller's filters and passes text values through EscaparSql first; zona is written as digits.
 * Each method then sets the inherited ComandoSelect and calls Recuperar, in that order. The
 * methods differ in which sources they read (one table, or three combined by UNION ALL) and in
 * their ORDER BY.
 */
using System;
using System.Data;

namespace Bodega.LogicaDatos
{
    public partial class LD_Traspasos : EasySoft.LogicaDatos.ADGenerico
    {
        /// <summary>
        /// Recuepra los pedidos sin confirmar pendientes de imprimir. 
        /// </summary>
        public DataTable Ordenes_sinimprimir_Mayor_Menor_Z(string region, string operativo, int zona, string prioridad)        {
            // Reads only the consumption-order header. cliente falls back to 'S/N' when
            // oco_nombre_oficina is NULL. estado and selected are constants, so every row starts
            // as 'ESPERA' with selected false. GETDATE()-60 subtracts 60 days from the current
            // date and time: at 10:00 today, an order entered 60 days ago at 09:59 is dropped and
            // one entered at 10:01 is kept. The INNER JOIN drops orders whose oco_zona has no ZONA
            // row. The LEFT JOIN keeps orders with no matching localidad. The region is escaped
            // and quoted; a null region concatenates as nothing, giving the literal ''.
            string strSQL = @"SELECT oco_NUMERO_ORDEN AS movimiento, oco_TIPO_ORDEN AS tipo, isnull(tc.oco_nombre_oficina, 'S/N') AS cliente, 
        z.ID_ZONA,z_operativo,z.Z_DESC as zona, 'ESPERA' AS estado,  
								convert(bit,0) as selected,tc.oco_regionubicacion as region, 
							 [pl].[fn_noItemsTotal_OC](oco_NUMERO_ORDEN) AS items, [pl].[fn_pl_NoArticulosTotalOrdenC](oco_NUMERO_ORDEN) AS articulos 
	                 FROM [pl].[tbl_ordenconsumoCab] tc WITH(nolock)  
								 INNER JOIN dbo.ZONA z WITH(nolock) ON tc.oco_zona = z.ID_ZONA 
							 LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON tc.oco_localidad = loc.id 
					WHERE oco_IMPRESO = 'A' AND oco_ESTADO = 'N' AND oco_FECHA_INGRESO >= GETDATE()-60 
								and tc.oco_regionubicacion = '" + EscaparSql(region) + "' ";
            // Every optional filter starts with " and" and ends with a space, so the filters chain
            // in any combination after the region literal. An empty operativo adds no z_operativo
            // filter. A null operativo throws NullReferenceException here, because Equals is
            // called on it.
            if (!operativo.Equals(""))
                strSQL = strSQL + " and z_operativo = '" + EscaparSql(operativo) + "' ";
            // Both 0 and 1000 mean no zone filter. Any other value, for example 7, appends " and
            // z.id_zona = 7 ". The value is an int written with ToString, so it is not quoted or
            // escaped.
            if (!zona.Equals(0) && !zona.Equals(1000))
                strSQL = strSQL + " and z.id_zona = " + zona.ToString() + " ";
            // Only the exact, case-sensitive string "S" restricts to oco_prioridad = 0. "s", "N"
            // or an empty string leave priority unfiltered, and a null prioridad throws.
            if (prioridad.Equals("S"))
                strSQL += " and oco_prioridad = 0 ";

            // Sorts by picking order ascending, then by the articulos alias descending; ORDER BY
            // may use a select-list alias. Orders without a localidad have a NULL
            // loc_orden_picking, which SQL Server sorts first in ascending order. Example: picking
            // orders NULL, 2, 2 with articulos 1, 5, 9 come back as the NULL row, then 9, then 5.
            strSQL += "  order by loc.loc_orden_picking asc,articulos desc   ";
            // ComandoSelect is an inherited member that every method here overwrites with its own
            // command. It is assigned before Recuperar is called with a freshly created table. The
            // table name TRASPASOS is the same in every method, whatever source the rows come
            // from.
            ComandoSelect = CrearComando(strSQL, CommandType.Text);
            DataTable Objeto = new DataTable("TRASPASOS");
            Recuperar(Objeto);
            return Objeto;
        }


        /// <summary>
        /// Recuepra los traspasos sin confirmar pendientes de imprimir. 
        /// </summary>
        public DataTable Traspasos_sinimprimir_Menor_Mayor_Z(string region, string operativo, int zona, string prioridad)
        {
            // Same column shape as the order query, but read from TRASPASOCAB. movimiento and tipo
            // come from the folio and the movement type, and cliente is TR_NOMBODH with no NULL
            // fallback. The items and articulos functions take folio and type together as the key.
            // The date window applies to tr_fecem, and the status filters are TR_ESTADO and
            // TR_ESTCONF.
            string strSQL = @"SELECT tr_fol AS movimiento,
                                     tr_tipomov AS tipo,
                                     tc.TR_NOMBODH AS cliente ,
                                     z.ID_ZONA,
                                     z_operativo,
                                     z.Z_DESC as zona, 
                                     'ESPERA' AS estado,   
                                     convert(bit,0) as selected,
                                     tc.tr_regionubicacion as region,
                                     dbo.NoItemsTotal_TRA(TR_FOL,TR_TIPOMOV) AS items,
                                     dbo.FN_PL_NoArticulosTotalTraspaso(TR_FOL,TR_TIPOMOV) AS articulos
                              FROM dbo.TRASPASOCAB tc WITH(nolock)  
                              INNER JOIN dbo.ZONA z WITH(nolock) ON tc.ID_ZONA = z.ID_ZONA
                                     LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK) ON tc.TR_IDLOCALIDAD = loc.id 
                              WHERE TR_ESTADO = 'A'
                              AND TR_ESTCONF = 'N' 
                              AND tr_fecem >= GETDATE() - 60 
                              and tc.TR_REGIONUBICACION = '" + EscaparSql(region) + "'  ";
            if (!operativo.Equals(""))
                strSQL = strSQL + " and z_operativo = '" + EscaparSql(operativo) + "' ";
            if (!zona.Equals(0) && !zona.Equals(1000))
                strSQL = strSQL + " and z.id_zona = " + zona.ToString() + " ";
            // Same "S"-only rule as the order queries, applied here to TR_PRIORIDAD.
            if (prioridad.Equals("S"))
                strSQL += " and TR_PRIORIDAD = 0 ";

            // Within each picking order, fewer articles come first: articulos 3 sorts before 8
            // when both rows share a loc_orden_picking.
            strSQL += "  order by loc.loc_orden_picking asc,articulos asc     ";
            ComandoSelect = CrearComando(strSQL, CommandType.Text);
            DataTable Objeto = new DataTable("TRASPASOS");
            Recuperar(Objeto);
            return Objeto;
        }
        /// <summary>
        /// Runs the same query and filters as Ordenes_sinimprimir_Mayor_Menor_Z; only the direction
        /// of the articulos tie-break differs.
        /// </summary>
        public DataTable Ordenes_sinimprimir_Menor_Mayor_Z(string region, string operativo, int zona, string prioridad)
        {
            string strSQL = @"SELECT oco_NUMERO_ORDEN AS movimiento,
                                     oco_TIPO_ORDEN AS tipo,
                                     isnull(tc.oco_nombre_oficina, 'S/N') AS cliente, 
                                     z.ID_ZONA,
                                     z_operativo,
                                     z.Z_DESC as zona, 
                                     'ESPERA' AS estado,  
                                     convert(bit,0) as selected,
                                     tc.oco_regionubicacion as region, 
                                     [pl].[fn_noItemsTotal_OC](oco_NUMERO_ORDEN) AS items,
                                     [pl].[fn_pl_NoArticulosTotalOrdenC](oco_NUMERO_ORDEN) AS articulos 
                              FROM [pl].[tbl_ordenconsumoCab] tc WITH(nolock)  
                              INNER JOIN dbo.ZONA z WITH(nolock) ON tc.oco_zona = z.ID_ZONA 
                                     LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON tc.oco_localidad = loc.id 
                              WHERE oco_IMPRESO = 'A' 
                              AND oco_ESTADO = 'N' 
                              AND oco_FECHA_INGRESO >= GETDATE()-60 
                              and tc.oco_regionubicacion = '" + EscaparSql(region) + "'  ";
            if (!operativo.Equals(""))
                strSQL = strSQL + " and z_operativo = '" + EscaparSql(operativo) + "' ";
            if (!zona.Equals(0) && !zona.Equals(1000))
                strSQL = strSQL + " and z.id_zona = " + zona.ToString() + " ";
            if (prioridad.Equals("S"))
                strSQL += " and oco_prioridad = 0 ";

            // Ascending on both keys. A NULL picking order still sorts first, then rows with equal
            // picking order run from fewest to most articles.
            strSQL += "  order by loc.loc_orden_picking asc,articulos asc     ";
            ComandoSelect = CrearComando(strSQL, CommandType.Text);
            DataTable Objeto = new DataTable("TRASPASOS");
            Recuperar(Objeto);
            return Objeto;
        }

        /// <summary>
        /// Recuepra los pedidos sin confirmar pendientes de imprimir. 
        /// </summary>
        public DataTable Traspasos_Pedidos_sinimprimir(string bodega)
        {
            // Combines three sources with UNION ALL: transfers, client orders and consumption
            // orders. UNION ALL matches columns by position and takes column names from the first
            // branch, so every branch must list the same number of columns in the same order.
            // Duplicate rows are kept. The transfer and client-order branches exclude region 'L'.
            // They also exclude codes already present in tbl_TraspasosPedidosCertificadoM with
            // tpu_estado 'A' and type 'TA' or 'P' respectively; the three-part name places that
            // table in the tranporte database. The consumption-order branch filters only on status
            // and date. There is no ORDER BY, so row order is not guaranteed.
            string strSQL = @"SELECT tr_fol AS movimiento
								, tr_tipomov AS tipo
								, tc.TR_NOMBODH AS cliente 
        , z.ID_ZONA,z_operativo,z.Z_DESC as zona, 'ESPERA' AS estado,  
								convert(bit,0) as selected,tc.tr_regionubicacion as region, dbo.NoItemsTotal_TRA(TR_FOL,TR_TIPOMOV) AS items,
							 dbo.FN_PL_NoArticulosTotalTraspaso(TR_FOL,TR_TIPOMOV) AS articulos
	                 FROM dbo.TRASPASOCAB tc WITH(nolock)  
								 INNER JOIN dbo.ZONA z WITH(nolock) ON tc.ID_ZONA = z.ID_ZONA 
					WHERE TR_ESTADO = 'A' AND TR_ESTCONF = 'N' and tc.tr_regionubicacion not in('L') 
					AND tr_fecem >= GETDATE()-60 
					 and tr_fol not in (SELECT tpu_codigo_movimiento 
					 FROM [tranporte].[pl].[tbl_TraspasosPedidosCertificadoM] WITH(nolock) where tpu_estado = 'A' and tpu_tipo_movimiento = 'TA')UNION ALL 
							SELECT pc.PC_COD AS movimiento,'P' AS tipo, c.CLI_NOMBFAN AS cliente 
        ,z.ID_ZONA,z_operativo,z.Z_DESC as zona, 'ESPERA' AS estado, convert(bit,0) as selected,pc.p_regionubicacion as region, dbo.NoItemsTotal_PED(pc_cod) AS items, dbo.FN_PL_NoArticulosTotalPedidos(PC_COD) AS articulos
					 FROM dbo.PEDIDO_CAB pc WITH(NOLOCK)  
								 INNER JOIN dbo.CLIENTE c WITH(NOLOCK) ON pc.COD_CLI = c.COD_CLI 
								 INNER JOIN dbo.DIR_CLI dc WITH(NOLOCK) ON c.COD_CLI = dc.COD_CLI 
								 AND pc.PC_DIRCOD = dc.ID_DIR 
								 INNER JOIN dbo.ZONA z WITH(NOLOCK) ON dc.ID_ZONA = z.ID_ZONA
					WHERE pc.ESTADO = 'A' AND pc.ESTADOCONF = 'N' and pc.p_regionubicacion not in('L') 
					 AND PC_FECELAB >= GETDATE() - 60 
					 and pc.PC_COD not in (SELECT tpu_codigo_movimiento 
					 FROM [tranporte].[pl].[tbl_TraspasosPedidosCertificadoM] WITH(nolock) where tpu_estado = 'A' and tpu_tipo_movimiento = 'P')
					 UNION ALL 
SELECT oco_NUMERO_ORDEN AS movimiento, oco_TIPO_ORDEN AS tipo, isnull(tc.oco_nombre_oficina, 'S/N') AS cliente, 
        z.ID_ZONA,z_operativo,z.Z_DESC as zona, 'ESPERA' AS estado,  
								convert(bit,0) as selected,tc.oco_regionubicacion as region, 
							 [pl].[fn_noItemsTotal_OC](oco_NUMERO_ORDEN) AS items, [pl].[fn_pl_NoArticulosTotalOrdenC](oco_NUMERO_ORDEN) AS articulos 
	                 FROM [pl].[tbl_ordenconsumoCab] tc WITH(nolock)  
								 INNER JOIN dbo.ZONA z WITH(nolock) ON tc.oco_zona = z.ID_ZONA 
					WHERE oco_IMPRESO = 'A' AND oco_ESTADO = 'N' AND oco_FECHA_INGRESO >= GETDATE()-60 ";

            // The query text depends on no argument, so every call runs the identical statement.
            ComandoSelect = CrearComando(strSQL, CommandType.Text);
            DataTable Objeto = new DataTable("TRASPASOS");
            Recuperar(Objeto);
            return Objeto;
        }

        /// <summary>
        /// Recuepra los pedidos sin confirmar pendientes de imprimir. 
        /// </summary>
        public DataTable Traspasos_Pedidos_sinimprimir_Z(string region, string operativo, int zona, string prioridad)
        {
            // Holds five optional filter fragments, each starting empty, so an unset filter leaves
            // its branch's WHERE clause unchanged. filtrod and filtroz are appended to all three
            // branches, which works because each branch aliases its zone table as z. Priority
            // needs one fragment per source because each source stores priority in a different
            // column.
            string filtrod = "";
            string filtroz = "";
            string filtrop = "";
            string filtropp = "";
            string filtroOS = "";
            if (!operativo.Equals(""))
                filtrod = " and z_operativo = '" + EscaparSql(operativo) + "' ";
            if (!zona.Equals(0) && !zona.Equals(1000))
                filtroz= " and z.id_zona = " + zona.ToString() + " ";
            // When prioridad is "S", all three sources are restricted at once; otherwise none is.
            // A null prioridad throws before any SQL is built.
            if (prioridad.Equals("S")) { 
                filtrop = " and TR_PRIORIDAD = 0 ";
                // Client orders pass only when both P_PRIORIDAD and pc_prioridad_pedido are 0. An
                // order with P_PRIORIDAD 0 but pc_prioridad_pedido 1 is dropped.
                filtropp = " and P_PRIORIDAD = 0 and pc_prioridad_pedido = 0";
                filtroOS = " and oco_prioridad = 0 ";
            }

            // Each branch also selects loc.loc_orden_picking. In a statement containing UNION, SQL
            // Server requires ORDER BY items to appear in the select list, so this result has one
            // more column than the non-Z union variants. The escaped region is inserted separately
            // into each branch. In client orders, the zone comes through the client's address
            // (DIR_CLI matched on client and PC_DIRCOD), not from the order header. The final
            // ORDER BY sorts the whole combined result, not just the last branch. It sorts only on
            // picking order, so rows with equal picking order come back in no guaranteed order.
            string strSQL = @"SELECT tr_fol AS movimiento,
                                     tr_tipomov AS tipo,
                                     tc.TR_NOMBODH AS cliente ,
                                     z.ID_ZONA,z_operativo,
                                     z.Z_DESC as zona, 
                                     'ESPERA' AS estado, 
                                     convert(bit,0) as selected,
                                     tc.tr_regionubicacion as region,
                                     dbo.NoItemsTotal_TRA(TR_FOL,TR_TIPOMOV) AS items, 
                                     dbo.FN_PL_NoArticulosTotalTraspaso(TR_FOL,TR_TIPOMOV) AS articulos,
                                     loc.loc_orden_picking
                              FROM dbo.TRASPASOCAB tc WITH(nolock)  
                              INNER JOIN dbo.ZONA z WITH(nolock) ON tc.ID_ZONA = z.ID_ZONA 
                              LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON tc.TR_IDLOCALIDAD = loc.id  
                              WHERE TR_ESTADO = 'A' 
                              AND TR_ESTCONF = 'N'  
                              AND tr_fecem >= GETDATE() - 60    
                              and tc.TR_REGIONUBICACION = '" + EscaparSql(region) + "'" + filtrod + filtroz + filtrop +
                              @" and tr_fol not in (SELECT tpu_codigo_movimiento 
					                                          FROM [tranporte].[pl].[tbl_TraspasosPedidosCertificadoM] WITH(nolock) where tpu_estado = 'A' and tpu_tipo_movimiento = 'TA') " +
                               " UNION ALL "+
                              @" SELECT pc.PC_COD AS movimiento,
                                        'P' AS tipo,
                                        c.CLI_NOMBFAN AS cliente ,
                                        z.ID_ZONA,
                                        z_operativo,
                                        z.Z_DESC as zona, 
                                        'ESPERA' AS estado, 
                                        convert(bit,0) as selected,
                                        pc.p_regionubicacion as region, 
                                        dbo.NoItemsTotal_PED(pc_cod) AS items, 
                                        dbo.FN_PL_NoArticulosTotalPedidos(PC_COD) AS articulos,
                                        loc.loc_orden_picking
                                 FROM dbo.PEDIDO_CAB pc WITH(NOLOCK)  
                                 INNER JOIN dbo.CLIENTE c WITH(NOLOCK) ON pc.COD_CLI = c.COD_CLI 
                                 INNER JOIN dbo.DIR_CLI dc WITH(NOLOCK) ON c.COD_CLI = dc.COD_CLI 
                                 AND pc.PC_DIRCOD = dc.ID_DIR 
                                 INNER JOIN dbo.ZONA z WITH(NOLOCK) ON dc.ID_ZONA = z.ID_ZONA 
                                 LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON pc.P_IDLOCALIDAD = loc.id 
                                 WHERE pc.ESTADO = 'A' AND pc.ESTADOCONF = 'N' 
                                 AND PC_FECELAB >= GETDATE() - 60 
                                 and pc.p_regionubicacion = '" + EscaparSql(region) + "'" + filtrod + filtroz + filtropp +
                                 @" and pc.PC_COD not in (SELECT tpu_codigo_movimiento 
                                 FROM [tranporte].[pl].[tbl_TraspasosPedidosCertificadoM] WITH(nolock) where tpu_estado = 'A' 
                                 and tpu_tipo_movimiento = 'P') 
                               UNION ALL 
                               SELECT oco_NUMERO_ORDEN AS movimiento, 
                                      oco_TIPO_ORDEN AS tipo, 
                                      isnull(tc.oco_nombre_oficina, 'S/N') AS cliente, 
                                      z.ID_ZONA,
                                      z_operativo,
                                      z.Z_DESC as zona, 
                                      'ESPERA' AS estado,  
                                      convert(bit,0) as selected,
                                      tc.oco_regionubicacion as region, 
                                      [pl].[fn_noItemsTotal_OC](oco_NUMERO_ORDEN) AS items,
                                      [pl].[fn_pl_NoArticulosTotalOrdenC](oco_NUMERO_ORDEN) AS articulos,
                                      loc.loc_orden_picking 
                               FROM [pl].[tbl_ordenconsumoCab] tc WITH(nolock)  
                               INNER JOIN dbo.ZONA z WITH(nolock) ON tc.oco_zona = z.ID_ZONA 
                               LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON tc.oco_localidad = loc.id 
			                         WHERE oco_IMPRESO = 'A' 
                               AND oco_ESTADO = 'N' 
                               AND oco_FECHA_INGRESO >= GETDATE()-60 
								                and tc.oco_regionubicacion = '" + EscaparSql(region) + "' " + filtrod + filtroz + filtroOS+
              " order by loc.loc_orden_picking asc ";
            ComandoSelect = CrearComando(strSQL, CommandType.Text);
            DataTable Objeto = new DataTable("TRASPASOS");
            Recuperar(Objeto);
            return Objeto;
        }

        /// <summary>
        /// Builds the same three-branch query as Traspasos_Pedidos_sinimprimir_Z without the
        /// loc_orden_picking column. The whole combined result is sorted only by articulos
        /// descending. For example, a 40-article transfer precedes a 12-article consumption order
        /// regardless of location, and ties come back in no guaranteed order.
        /// </summary>
        public DataTable Traspasos_Pedidos_sinimprimir_Mayor_Menor(string region, string operativo, int zona, string prioridad)
        {
            // Same filter rules as the Z variant: empty operativo, zona 0 or 1000, or any
            // prioridad other than "S" leave the matching fragment empty.
            string filtrod = "";
            string filtroz = "";
            string filtrop = "";
            string filtropp = "";
            string filtroOS = "";
            if (!operativo.Equals(""))
                filtrod = " and z_operativo = '" + EscaparSql(operativo) + "' ";
            if (!zona.Equals(0) && !zona.Equals(1000))
                filtroz= " and z.id_zona = " + zona.ToString() + " ";
            if (prioridad.Equals("S")) { 
                filtrop = " and TR_PRIORIDAD = 0 ";
                filtropp = " and P_PRIORIDAD = 0 and pc_prioridad_pedido = 0";
                filtroOS = " and oco_prioridad = 0 ";
            }

            // Each region literal closes with a quote and no space. The filter fragments supply
            // their own leading space, and the next literal adds its own " and" before the
            // certificate NOT IN check.
            string strSQL = @"SELECT tr_fol AS movimiento,
                                     tr_tipomov AS tipo,
                                     tc.TR_NOMBODH AS cliente ,
                                     z.ID_ZONA,
                                     z_operativo,
                                     z.Z_DESC as zona, 
                                     'ESPERA' AS estado,   
                                     convert(bit,0) as selected,
                                     tc.tr_regionubicacion as region, 
                                     dbo.NoItemsTotal_TRA(TR_FOL,TR_TIPOMOV) AS items,
                                     dbo.FN_PL_NoArticulosTotalTraspaso(TR_FOL,TR_TIPOMOV) AS articulos
                              FROM dbo.TRASPASOCAB tc WITH(nolock)
                              INNER JOIN dbo.ZONA z WITH(nolock) ON tc.ID_ZONA = z.ID_ZONA 
                              LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON tc.TR_IDLOCALIDAD = loc.id  
                              WHERE TR_ESTADO = 'A' 
                              AND TR_ESTCONF = 'N'  
                              AND tr_fecem >= GETDATE() - 60    
                              and tc.TR_REGIONUBICACION = '" + EscaparSql(region) + "'" + filtrod + filtroz + filtrop +
                              @" and tr_fol not in (SELECT tpu_codigo_movimiento 
					                                          FROM [tranporte].[pl].[tbl_TraspasosPedidosCertificadoM] WITH(nolock) where tpu_estado = 'A' and tpu_tipo_movimiento = 'TA') " +
                               " UNION ALL "+
                              @" SELECT pc.PC_COD AS movimiento,
                                        'P' AS tipo,
                                        c.CLI_NOMBFAN AS cliente ,
                                        z.ID_ZONA,
                                        z_operativo,
                                        z.Z_DESC as zona, 
                                        'ESPERA' AS estado, 
                                        convert(bit,0) as selected,
                                        pc.p_regionubicacion as region,
                                        dbo.NoItemsTotal_PED(pc_cod) AS items, 
                                        dbo.FN_PL_NoArticulosTotalPedidos(PC_COD) AS articulos
                                 FROM dbo.PEDIDO_CAB pc WITH(NOLOCK)  
                                 INNER JOIN dbo.CLIENTE c WITH(NOLOCK) ON pc.COD_CLI = c.COD_CLI 
                                 INNER JOIN dbo.DIR_CLI dc WITH(NOLOCK) ON c.COD_CLI = dc.COD_CLI 
                                 AND pc.PC_DIRCOD = dc.ID_DIR 
                                 INNER JOIN dbo.ZONA z WITH(NOLOCK) ON dc.ID_ZONA = z.ID_ZONA 
                                 LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON pc.P_IDLOCALIDAD = loc.id 
                                 WHERE pc.ESTADO = 'A' AND pc.ESTADOCONF = 'N' 
                                 AND PC_FECELAB >= GETDATE() - 60 
                                 and pc.p_regionubicacion = '" + EscaparSql(region) + "'" + filtrod + filtroz + filtropp +
                                 @" and pc.PC_COD not in (SELECT tpu_codigo_movimiento 
                                 FROM [tranporte].[pl].[tbl_TraspasosPedidosCertificadoM] WITH(nolock) where tpu_estado = 'A' 
                                 and tpu_tipo_movimiento = 'P') " +
                               " UNION ALL "+
                               @" SELECT oco_NUMERO_ORDEN AS movimiento, 
                                      oco_TIPO_ORDEN AS tipo, 
                                      isnull(tc.oco_nombre_oficina, 'S/N') AS cliente, 
                                      z.ID_ZONA,
                                      z_operativo,
                                      z.Z_DESC as zona, 
                                      'ESPERA' AS estado,  
                                      convert(bit,0) as selected,
                                      tc.oco_regionubicacion as region, 
                                      [pl].[fn_noItemsTotal_OC](oco_NUMERO_ORDEN) AS items,
                                      [pl].[fn_pl_NoArticulosTotalOrdenC](oco_NUMERO_ORDEN) AS articulos
                               FROM [pl].[tbl_ordenconsumoCab] tc WITH(nolock)  
                               INNER JOIN dbo.ZONA z WITH(nolock) ON tc.oco_zona = z.ID_ZONA 
                               LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON tc.oco_localidad = loc.id 
			                         WHERE oco_IMPRESO = 'A' 
                               AND oco_ESTADO = 'N' 
                               AND oco_FECHA_INGRESO >= GETDATE()-60 
								                and tc.oco_regionubicacion = '" + EscaparSql(region) + "' "+ filtrod + filtroz + filtroOS +
              " order by articulos desc ";
            // The command replaces ComandoSelect before Recuperar fills the new table.
            ComandoSelect = CrearComando(strSQL, CommandType.Text);
            DataTable Objeto = new DataTable("TRASPASOS");
            Recuperar(Objeto);
            return Objeto;
        }

        /// <summary>
        /// Builds the same query as Traspasos_Pedidos_sinimprimir_Mayor_Menor, with the direction
        /// reversed. Documents with the fewest articles come first across all three sources, for
        /// example 2, 5, then 40; ties have no guaranteed order.
        /// </summary>
        public DataTable Traspasos_Pedidos_sinimprimir_Menor_Mayor(string region, string operativo, int zona, string prioridad)
        {
            string filtrod = "";
            string filtroz = "";
            string filtrop = "";
            string filtropp = "";
            string filtroOS = "";
            if (!operativo.Equals(""))
                filtrod = " and z_operativo = '" + EscaparSql(operativo) + "' ";
            if (!zona.Equals(0) && !zona.Equals(1000))
                filtroz= " and z.id_zona = " + zona.ToString() + " ";
            if (prioridad.Equals("S")) { 
                filtrop = " and TR_PRIORIDAD = 0 ";
                filtropp = " and P_PRIORIDAD = 0 and pc_prioridad_pedido = 0";
                filtroOS = " and oco_prioridad = 0 ";
            }
            // As in the other union builders, the branch column lists must stay aligned by
            // position. Adding a column to one branch means adding it, in the same place, to the
            // other two.
            string strSQL = @"SELECT tr_fol AS movimiento,
                                     tr_tipomov AS tipo,
                                     tc.TR_NOMBODH AS cliente ,
                                     z.ID_ZONA,
                                     z_operativo,
                                     z.Z_DESC as zona, 
                                     'ESPERA' AS estado,   
                                     convert(bit,0) as selected,
                                     tc.tr_regionubicacion as region,
                                     dbo.NoItemsTotal_TRA(TR_FOL,TR_TIPOMOV) AS items, 
                                     dbo.FN_PL_NoArticulosTotalTraspaso(TR_FOL,TR_TIPOMOV) AS articulos
                              FROM dbo.TRASPASOCAB tc WITH(nolock)  
                              INNER JOIN dbo.ZONA z WITH(nolock) ON tc.ID_ZONA = z.ID_ZONA 
                              LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON tc.TR_IDLOCALIDAD = loc.id  
                              WHERE TR_ESTADO = 'A' 
                              AND TR_ESTCONF = 'N'  
                              AND tr_fecem >= GETDATE() - 60    
                              and tc.TR_REGIONUBICACION = '" + EscaparSql(region) + "'" + filtrod + filtroz + filtrop +
                              @" and tr_fol not in (SELECT tpu_codigo_movimiento 
					                                          FROM [tranporte].[pl].[tbl_TraspasosPedidosCertificadoM] WITH(nolock) where tpu_estado = 'A' and tpu_tipo_movimiento = 'TA') " +
                               " UNION ALL "+
                              @" SELECT pc.PC_COD AS movimiento,'P' AS tipo, c.CLI_NOMBFAN AS cliente,
                                        z.ID_ZONA,
                                        z_operativo,
                                        z.Z_DESC as zona,
                                        'ESPERA' AS estado,
                                        convert(bit,0) as selected,
                                        pc.p_regionubicacion as region,
                                        dbo.NoItemsTotal_PED(pc_cod) AS items,
                                        dbo.FN_PL_NoArticulosTotalPedidos(PC_COD) AS articulos
                                 FROM dbo.PEDIDO_CAB pc WITH(NOLOCK)  
                                 INNER JOIN dbo.CLIENTE c WITH(NOLOCK) ON pc.COD_CLI = c.COD_CLI 
                                 INNER JOIN dbo.DIR_CLI dc WITH(NOLOCK) ON c.COD_CLI = dc.COD_CLI 
                                 AND pc.PC_DIRCOD = dc.ID_DIR 
                                 INNER JOIN dbo.ZONA z WITH(NOLOCK) ON dc.ID_ZONA = z.ID_ZONA 
                                 LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON pc.P_IDLOCALIDAD = loc.id 
                                 WHERE pc.ESTADO = 'A' AND pc.ESTADOCONF = 'N' 
                                 AND PC_FECELAB >= GETDATE() - 60 
                                 and pc.p_regionubicacion = '" + EscaparSql(region) + "'" + filtrod + filtroz + filtropp +
                                 @" and pc.PC_COD not in (SELECT tpu_codigo_movimiento 
                                 FROM [tranporte].[pl].[tbl_TraspasosPedidosCertificadoM] WITH(nolock) where tpu_estado = 'A' 
                                 and tpu_tipo_movimiento = 'P') " +
                               " UNION ALL "+
                               @" SELECT oco_NUMERO_ORDEN AS movimiento, 
                                      oco_TIPO_ORDEN AS tipo, 
                                      isnull(tc.oco_nombre_oficina, 'S/N') AS cliente, 
                                      z.ID_ZONA,
                                      z_operativo,
                                      z.Z_DESC as zona, 
                                      'ESPERA' AS estado,  
                                      convert(bit,0) as selected,
                                      tc.oco_regionubicacion as region, 
                                      [pl].[fn_noItemsTotal_OC](oco_NUMERO_ORDEN) AS items,
                                      [pl].[fn_pl_NoArticulosTotalOrdenC](oco_NUMERO_ORDEN) AS articulos
                               FROM [pl].[tbl_ordenconsumoCab] tc WITH(nolock)  
                               INNER JOIN dbo.ZONA z WITH(nolock) ON tc.oco_zona = z.ID_ZONA 
                               LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON tc.oco_localidad = loc.id 
			                         WHERE oco_IMPRESO = 'A' 
                               AND oco_ESTADO = 'N' 
                               AND oco_FECHA_INGRESO >= GETDATE()-60 
								                and tc.oco_regionubicacion = '" + EscaparSql(region) + "' "+ filtrod + filtroz + filtroOS +
              " order by articulos asc ";
            ComandoSelect = CrearComando(strSQL, CommandType.Text);
            DataTable Objeto = new DataTable("TRASPASOS");
            Recuperar(Objeto);
            return Objeto;
        }

        /// <summary>
        /// Combines the picking-order column of the Z variant with an articles tie-break. The
        /// result is sorted by loc_orden_picking ascending (NULLs first), then articulos
        /// descending. Example: two documents at picking order 3 with 10 and 25 articles come back
        /// 25 first, then 10.
        /// </summary>
        public DataTable Traspasos_Pedidos_sinimprimir_Mayor_Menor_Z(string region, string operativo, int zona, string prioridad)
        {
            string filtrod = "";
            string filtroz = "";
            string filtrop = "";
            string filtropp = "";
            string filtroOS = "";
            if (!operativo.Equals(""))
                filtrod = " and z_operativo = '" + EscaparSql(operativo) + "' ";
            if (!zona.Equals(0) && !zona.Equals(1000))
                filtroz= " and z.id_zona = " + zona.ToString() + " ";
            if (prioridad.Equals("S")) { 
                filtrop = " and TR_PRIORIDAD = 0 ";
                filtropp = " and P_PRIORIDAD = 0 and pc_prioridad_pedido = 0";
                filtroOS = " and oco_prioridad = 0 ";
            }

            // Every branch selects loc.loc_orden_picking so that the final two-key ORDER BY can
            // name it under the UNION rule. The escaped region and the shared zone and operativo
            // filters are repeated in each branch.
            string strSQL = @"SELECT tr_fol AS movimiento,
                                     tr_tipomov AS tipo,
                                     tc.TR_NOMBODH AS cliente ,
                                     z.ID_ZONA,
                                     z_operativo,
                                     z.Z_DESC as zona, 
                                     'ESPERA' AS estado,   
                                     convert(bit,0) as selected,
                                     tc.tr_regionubicacion as region, 
                                     dbo.NoItemsTotal_TRA(TR_FOL,TR_TIPOMOV) AS items, 
                                     dbo.FN_PL_NoArticulosTotalTraspaso(TR_FOL,TR_TIPOMOV) AS articulos,
                                     loc.loc_orden_picking
                              FROM dbo.TRASPASOCAB tc WITH(nolock)  
                              INNER JOIN dbo.ZONA z WITH(nolock) ON tc.ID_ZONA = z.ID_ZONA 
                              LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON tc.TR_IDLOCALIDAD = loc.id  
                              WHERE TR_ESTADO = 'A' 
                              AND TR_ESTCONF = 'N'  
                              AND tr_fecem >= GETDATE() - 60    
                              and tc.TR_REGIONUBICACION = '" + EscaparSql(region) + "'" + filtrod + filtroz + filtrop +
                              @"and tr_fol not in (SELECT tpu_codigo_movimiento 
					                                         FROM [tranporte].[pl].[tbl_TraspasosPedidosCertificadoM] WITH(nolock) where tpu_estado = 'A' and tpu_tipo_movimiento = 'TA') " +
                                "UNION ALL "+
                               @" SELECT pc.PC_COD AS movimiento,
                                         'P' AS tipo,
                                         c.CLI_NOMBFAN AS cliente ,
                                         z.ID_ZONA,
                                         z_operativo,
                                         z.Z_DESC as zona, 
                                         'ESPERA' AS estado, 
                                         convert(bit,0) as selected,
                                         pc.p_regionubicacion as region, 
                                         dbo.NoItemsTotal_PED(pc_cod) AS items,
                                         dbo.FN_PL_NoArticulosTotalPedidos(PC_COD) AS articulos,
                                         loc.loc_orden_picking 
                                  FROM dbo.PEDIDO_CAB pc WITH(NOLOCK) 
                                  INNER JOIN dbo.CLIENTE c WITH(NOLOCK) ON pc.COD_CLI = c.COD_CLI 
                                  INNER JOIN dbo.DIR_CLI dc WITH(NOLOCK) ON c.COD_CLI = dc.COD_CLI 
                                  AND pc.PC_DIRCOD = dc.ID_DIR 
                                  INNER JOIN dbo.ZONA z WITH(NOLOCK) ON dc.ID_ZONA = z.ID_ZONA 
                                  LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON pc.P_IDLOCALIDAD = loc.id 
                                  WHERE pc.ESTADO = 'A' AND pc.ESTADOCONF = 'N' 
                                  AND PC_FECELAB >= GETDATE() - 60 
                                  and pc.p_regionubicacion = '" + EscaparSql(region) + "'" + filtrod + filtroz + filtropp +
                                 @" and pc.PC_COD not in (SELECT tpu_codigo_movimiento 
                                  FROM [tranporte].[pl].[tbl_TraspasosPedidosCertificadoM] WITH(nolock) where tpu_estado = 'A' 
                                  and tpu_tipo_movimiento = 'P') " +
                                "UNION ALL "+
                               @" SELECT oco_NUMERO_ORDEN AS movimiento, 
                                      oco_TIPO_ORDEN AS tipo, 
                                      isnull(tc.oco_nombre_oficina, 'S/N') AS cliente, 
                                      z.ID_ZONA,
                                      z_operativo,
                                      z.Z_DESC as zona, 
                                      'ESPERA' AS estado,  
                                      convert(bit,0) as selected,
                                      tc.oco_regionubicacion as region, 
                                      [pl].[fn_noItemsTotal_OC](oco_NUMERO_ORDEN) AS items,
                                      [pl].[fn_pl_NoArticulosTotalOrdenC](oco_NUMERO_ORDEN) AS articulos,
                                      loc.loc_orden_picking 
                               FROM [pl].[tbl_ordenconsumoCab] tc WITH(nolock)  
                               INNER JOIN dbo.ZONA z WITH(nolock) ON tc.oco_zona = z.ID_ZONA 
                               LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON tc.oco_localidad = loc.id 
			                         WHERE oco_IMPRESO = 'A' 
                               AND oco_ESTADO = 'N' 
                               AND oco_FECHA_INGRESO >= GETDATE()-60 
								                and tc.oco_regionubicacion = '" + EscaparSql(region) + "' "+filtrod + filtroz + filtroOS +
              " order by loc.loc_orden_picking asc, articulos desc ";
            // The returned table includes the extra loc_orden_picking column, unlike the non-Z
            // union variants.
            ComandoSelect = CrearComando(strSQL, CommandType.Text);
            DataTable Objeto = new DataTable("TRASPASOS");
            Recuperar(Objeto);
            return Objeto;
        }

        /// <summary>
        /// Doubles every single quote so a text value can sit inside a '...' SQL literal. For
        /// example, O'Brien becomes O''Brien, which SQL Server reads back as O'Brien. It is applied
        /// only to region and operativo, because zona is an int.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            // A null input returns null rather than throwing. Concatenating that null adds nothing
            // to the SQL, so a null region becomes the empty literal ''.
            return valor == null ? null : valor.Replace("'", "''");
        }
    }
}
