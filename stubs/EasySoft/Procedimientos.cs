// Part of the SQL Server stand-in (see ADGenerico.cs): the stored procedures the jobs call, written in C# from
// their names, their parameters and what the callers read back. Each runs on the connection and transaction of
// the ADGenerico that executes the EXEC.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace EasySoft.LogicaDatos
{
    internal static class Procedimientos
    {
        private delegate DataTable Procedimiento(ADGenerico ad, List<object> args, List<IDataParameter> parametros);

        private static readonly Dictionary<string, Procedimiento> Todos = new Dictionary<string, Procedimiento>(StringComparer.OrdinalIgnoreCase)
        {
            { "LG_modificarTabla", ModificarTabla },
            // The handhelds' article reads (EASY): the active assigned lots of a product with its description, principal
            // barcode, units per supplier box (upa) and the invoice data of the lot, for a unified lot barcode, for an EAN,
            // or (code read as <product>SA) the product's unassigned lot L0.
            { "PA_RM_InformacionUnificada", (ad, a, p) => ad.Consultar(string.Format(LotesAsignados, "r.rfl_codigo_barras_unificado = @p0"), a[0]) },
            { "PA_RM_InformacioNEan", (ad, a, p) => ad.Consultar(string.Format(LotesAsignados, "ar.codigo in (select codigo from [tbl_articulos_codigosbarra] where codigo_barra = @p0)"), a[0]) },
            { "PA_RM_InformacioNoUnificada", (ad, a, p) => ad.Consultar(string.Format(LotesAsignados, "ar.codigo = @p0 and la.lap_asignacion = 'L0'"), a[0]) },
            // Extraordinary requests (warehouse): the BAP lots with stock of a product (earliest expiry first), the
            // product's picking location, and the lines of a request (active ones first).
            { "PA_PL_SolicitudExtraordinariaLotes", (ad, a, p) => ad.Consultar("select l.lu_ubicacion_bap u_bap, l.lu_lote_bap rfl_lote_asignado, l.lu_stock stock_p, " +
                "l.lu_fecha_cad rfl_fecha_cad, l.lu_fecha_elab rfl_fecha_elaboracion, u.UB_ID, l.lu_codigo pr_cod, la.lap_lote rfl_lote from [PL_Lote_Ub] l " +
                "left join [UBICACION_BAP] u on u.NOMBRE = l.lu_ubicacion_bap left join [EasyGestionEmpresarial].[RM_lotesAsignadosProducto] la " +
                "on la.lap_codigo = l.lu_codigo and la.lap_asignacion = l.lu_lote_bap where l.lu_codigo = @p0 and l.lu_stock > 0 order by l.lu_fecha_cad, l.lu_ubicacion_bap", a[0]) },
            { "PA_PL_SolicitudExtraordinaria", (ad, a, p) => ad.Consultar("select UB_DETAL ub_detal from [UBICACION] where PR_COD = @p0 order by UB_ID", a[0]) },
            { "PA_PL_SolicitudExtraordinariaMovimientos", (ad, a, p) => ad.Consultar("select se_estado, se_codigo from [PL_SolicitudExtraordinaria] where se_solicitud = @p0 " +
                "order by case when se_estado = 'A' then 0 else 1 end, se_codigo", a[0]) },
            // EASY documents not yet in the warehouse database (the rows of its TRASPASOCAB, pl.tbl_ordenconsumoCab and
            // PEDIDO_CAB): purchase orders used as transfers from an origin warehouse, consumption orders of a warehouse
            // and customer orders, dated from @FechaDesde to @FechaHasta and not cancelled; the detail procedures give
            // the lines of those numbered from @OrdenMin to @OrdenMax.
            { "OtenerTraspasosCabecera", (ad, a, p) => ad.Consultar("select oc.* " + TraspasosPendientes + " order by oc.numero_orden_compra", Dia(a[0]), Dia(a[1]), a[2]) },
            { "OtenerTraspasosDetalle", (ad, a, p) => ad.Consultar("select d.* from [tbl_ordencompra_detalle] d where exists (select 1 " + TraspasosPendientes +
                " and oc.compania = d.compania and oc.idbodega_org = d.idbodega_org and oc.numero_orden_compra = d.numero_orden_compra and oc.oficina_org = d.oficina_org and oc.tipo = d.tipo)" +
                " and cast(d.numero_orden_compra as integer) between cast(@p3 as integer) and cast(@p4 as integer) order by d.numero_orden_compra, d.codigo_producto", Dia(a[0]), Dia(a[1]), a[2], a[3], a[4]) },
            { "pa_OtenerOrdenCabecera", (ad, a, p) => ad.Consultar("select o.* " + OrdenesPendientes + " order by o.numero_orden", Dia(a[0]), Dia(a[1]), a[2]) },
            { "pa_ObtenerOrdenDetalle", (ad, a, p) => ad.Consultar("select d.* from [tbl_ordenconsumo_detalle] d where exists (select 1 " + OrdenesPendientes +
                " and o.numero_orden = d.numero_orden) and cast(d.numero_orden as integer) between cast(@p3 as integer) and cast(@p4 as integer) order by d.numero_orden, d.secuencial", Dia(a[0]), Dia(a[1]), a[2], a[3], a[4]) },
            { "ObtenerPedidosCabecera", (ad, a, p) => ad.Consultar("select c.* " + PedidosPendientes + " order by c.numero_ordenpedido", Dia(a[0]), Dia(a[1])) },
            { "ObtenerPedidosDetalle", (ad, a, p) => ad.Consultar("select d.* from [com_detalle_ordenpedido] d where exists (select 1 " + PedidosPendientes +
                " and c.numero_ordenpedido = d.numero_ordenpedido) and cast(d.numero_ordenpedido as integer) between cast(@p2 as integer) and cast(@p3 as integer) order by d.numero_ordenpedido, d.codigo_producto", Dia(a[0]), Dia(a[1]), a[2], a[3]) },
            // Customer orders against their invoices, dated from @fechadesde to @fechahasta; @movimiento (order type),
            // @seriefactura, @idproveedor (the order's party) and @nombreproveeedor (part of its name) filter when not empty.
            { "RPT_PEDIDOSFACTURAS", (ad, a, p) => ad.Consultar("select c.numero_ordenpedido, c.fecha_pedido, c.tipo_movimiento, c.estado_pedido, c.numero_idcliente, cl.nombre_razon, f.Serie_Factura, f.totalfactura " +
                "from [com_orden_pedidos] c left join [tbl_clientes] cl on cl.numero_idcliente = c.numero_idcliente left join [tbl_maestrofact] f on f.numeropedido = c.numero_ordenpedido " +
                "where date(c.fecha_pedido) between date(@p1) and date(@p2) and (@p0 = '' or c.tipo_movimiento = @p0) and (@p3 = '' or f.Serie_Factura = @p3) " +
                "and (@p4 = '' or c.numero_idcliente = @p4) and (@p5 = '' or cl.nombre_razon like '%' || @p5 || '%') order by c.numero_ordenpedido, f.Serie_Factura",
                a[0], Dia(a[1]), Dia(a[2]), a[3], a[4], a[5]) },
            { "PA_PL_CopiadoMasivoMovinvent", CopiadoMasivoMovinvent },
            // The next @p0 pending transfers for a picker, by priority and the locality's picking order, of the aisles of
            // warehouse @p1: the punctual ones (origin @p2) and those carrying invoiced products.
            { "pa_ImprimirTraspasosVarios", (ad, a, p) => ad.Consultar(string.Format(SiguientesTraspasos, "c.TR_TIPOORG = @p2"), a[0], a[1], a[2]) },
            { "pa_ImprimirFacturados", (ad, a, p) => ad.Consultar(string.Format(SiguientesTraspasos, "c.TR_ES_PEDIDO_FACTURADO = 'S'"), a[0], a[1]) },
            // The next @p0 pending consumption orders with a line in aisle @p1, shelves @p2 to @p3; warehouse @p4 (its
            // aisles) and order type @p5 filter when given.
            { "pa_ImprimirOrdenesConsumo", (ad, a, p) => ad.Consultar("select c.oco_NUMERO_ORDEN, c.oco_TIPO_ORDEN, ifnull(l.hora_picking, '23:59') HORAPEDIDO, l.hora_transporte HORADESPACHO, " +
                "ifnull(l.loc_orden_picking, 99999) orden, c.oco_prioridad from [pl.tbl_ordenconsumoCab] c left join [tbl_localidad] l on c.oco_localidad = l.id " +
                "where c.oco_IMPRESO = 'A' and c.oco_ESTADO = 'N' and (@p5 = '' or c.oco_TIPO_ORDEN = @p5) and (@p4 = '' or c.oco_regionubicacion in " +
                "(select bp_pasillos from [pl.tbl_BodegaPasillo_Det] where bp_id_bodega_alterna = @p4)) and exists (select 1 from [pl.tbl_ordenconsumoDet] d " +
                "join [UBICACION] u on u.UB_ID = d.ocd_UB_ID where d.ocd_NUMERO_ORDEN = c.oco_NUMERO_ORDEN and substr(u.UB_DETAL, 1, 1) = @p1 " +
                "and substr(u.UB_DETAL, 3, 2) between @p2 and @p3) order by c.oco_prioridad, orden, c.oco_NUMERO_ORDEN limit cast(@p0 as integer)", a[0], a[1], a[2], a[3], a[4], a[5]) },
            // The picking list of consumption orders: the lines of the first @p0 orders of the list @p1 ('OC1','OC2' or
            // OC1,OC2) of the types @p2, by order and location.
            { "pa_ImprimirOrdenesConsumoRpt", (ad, a, p) => ad.Consultar("select c.oco_NUMERO_ORDEN, c.oco_TIPO_ORDEN, c.oco_FECHA_INGRESO, c.oco_USUARIO_INGRESO, c.oco_nombre_oficina, " +
                "z.Z_DESC, d.ocd_SECUENCIAL, d.ocd_CODIGO_PRODUCTO, a.PR_NOMBRE, d.ocd_UME, ifnull(d.ocd_CANTIDAD_ENVIADA / d.ocd_valor_pos, 0) cantidad, " +
                "ifnull(u.UB_DETAL, 'UB-TEMP') UB_DETAL, ifnull(u.UB_CAJA, 'UB-TEMP') UB_CAJA from [pl.tbl_ordenconsumoCab] c " +
                "join [pl.tbl_ordenconsumoDet] d on d.ocd_NUMERO_ORDEN = c.oco_NUMERO_ORDEN and d.ocd_TIPO_ORDEN = c.oco_TIPO_ORDEN left join [ZONA] z on z.ID_ZONA = c.oco_zona " +
                "left join [ARTICULO] a on a.PR_COD = d.ocd_CODIGO_PRODUCTO left join [UBICACION] u on u.UB_ID = d.ocd_UB_ID and u.PR_COD = d.ocd_CODIGO_PRODUCTO " +
                "where c.oco_NUMERO_ORDEN in (select oco_NUMERO_ORDEN from [pl.tbl_ordenconsumoCab] where " + EnLista("oco_NUMERO_ORDEN", "@p1") + " and " + EnLista("oco_TIPO_ORDEN", "@p2") +
                " order by oco_NUMERO_ORDEN limit cast(@p0 as integer)) and " + EnLista("c.oco_TIPO_ORDEN", "@p2") + " order by c.oco_NUMERO_ORDEN, UB_DETAL", a[0], a[1], a[2]) },
        };

        private const string LotesAsignados = "select ar.codigo, ar.codigo producto, cb.codigo_barra, ar.descripcion, cast(ar.valor_proveedor as integer) upa, la.lap_lote lote, " +
            "la.lap_asignacion lote_asignado, la.lap_cantidad cantidad, r.rfl_fecha_cad caducidad, r.rfl_fecha_elaboracion elaboracion, " +
            "ifnull(r.rfl_codigo_barras_unificado, ar.codigo || 'SA') rfl_codigo_barras_unificado from [RM_lotesAsignadosProducto] la " +
            "join [tbl_articulos] ar on ar.codigo = la.lap_codigo left join [RM_RecibirDetalleFacturaLote] r on r.rfl_codigo = la.lap_codigo and r.rfl_identificador_lote = la.lap_asignacion " +
            "left join [tbl_articulos_codigosbarra] cb on cb.codigo = ar.codigo and cb.es_principal = 'S' and cb.estado = 'A' where la.lap_estado = 'A' and {0} order by la.lap_asignacion";

        public static bool EsLlamada(string sentencia)
        {
            return Regex.IsMatch(sentencia, @"^\s*EXEC(UTE)?\s", RegexOptions.IgnoreCase);
        }

        public static DataTable Ejecutar(ADGenerico ad, string sentencia, List<IDataParameter> parametros)
        {
            var m = Regex.Match(sentencia, @"^\s*EXEC(UTE)?\s+(\S+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            string nombre = m.Groups[2].Value.Split('.').Last().Trim('[', ']');
            Procedimiento proc;
            if (!Todos.TryGetValue(nombre, out proc))
                throw new InvalidOperationException("No existe el procedimiento almacenado '" + nombre + "'.");
            var args = new List<object>();
            foreach (Match a in Regex.Matches(m.Groups[3].Value, @"'((?:[^']|'')*)'|(@\w+)|(-?[\d.]+)"))
            {
                if (a.Groups[1].Success) args.Add(a.Groups[1].Value.Replace("''", "'"));
                else if (a.Groups[2].Success) args.Add(Parametro(parametros, a.Groups[2].Value));
                else args.Add(a.Groups[3].Value);
            }
            return proc(ad, args, parametros);
        }

        private static object Parametro(List<IDataParameter> parametros, string nombre)
        {
            var p = parametros.FirstOrDefault(x => string.Equals(x.ParameterName.TrimStart('@'), nombre.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
            return p == null ? null : p.Value;
        }

        private const string TraspasosPendientes = "from [tbl_ordencompra] oc where oc.idbodega_org = @p2 and date(oc.fecha) between @p0 and @p1 " +
            "and ifnull(oc.estado, '') <> 'ANULADO' and not exists (select 1 from [Tranporte].[TRASPASOCAB] t where t.TR_FOL = oc.numero_orden_compra and t.TR_TIPOMOV = oc.tipo)";
        private const string OrdenesPendientes = "from [tbl_ordenconsumo] o where o.bodega = @p2 and date(o.fecha) between @p0 and @p1 " +
            "and ifnull(o.estado, '') <> 'ANULADO' and not exists (select 1 from [Tranporte].[pl.tbl_ordenconsumoCab] t where t.oco_NUMERO_ORDEN = o.numero_orden)";
        private const string PedidosPendientes = "from [com_orden_pedidos] c where date(c.fecha_pedido) between @p0 and @p1 " +
            "and ifnull(c.estado_pedido, '') <> 'N' and not exists (select 1 from [Tranporte].[PEDIDO_CAB] t where t.PC_COD = c.numero_ordenpedido)";

        private const string SiguientesTraspasos = "select c.TR_FOL, c.TR_TIPOMOV, ifnull(l.hora_picking, '23:59') HORAPEDIDO, l.hora_transporte HORADESPACHO, " +
            "ifnull(l.loc_orden_picking, 99999) orden, c.TR_PRIORIDAD from [TRASPASOCAB] c left join [tbl_localidad] l on c.TR_IDLOCALIDAD = l.id " +
            "where c.TR_ESTADO = 'A' and c.TR_ESTCONF = 'N' and {0} and c.TR_REGIONUBICACION in (select bp_pasillos from [pl.tbl_BodegaPasillo_Det] " +
            "where bp_id_bodega_alterna = @p1) order by c.TR_PRIORIDAD, orden, c.TR_FOL limit cast(@p0 as integer)";

        /// <summary>SQL: the column's value is one of a comma list given as text (quotes and spaces ignored).</summary>
        private static string EnLista(string columna, string lista)
        {
            return "instr(',' || replace(replace(" + lista + ", '''', ''), ' ', '') || ',', ',' || " + columna + " || ',') > 0";
        }

        /// <summary>A date argument (ISO text, or a date the invariant culture reads) as the ISO day.</summary>
        private static string Dia(object valor)
        {
            return DateTime.Parse(Convert.ToString(valor), CultureInfo.InvariantCulture).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// PA_PL_CopiadoMasivoMovinvent @num_mov: moves the kardex lines of the movement that LD_EASY saved in
        /// tbl_movinvent_tmp into tbl_movinvent. Answers resultado 'OK', or why not (no lines, or the error).
        /// </summary>
        private static DataTable CopiadoMasivoMovinvent(ADGenerico ad, List<object> args, List<IDataParameter> parametros)
        {
            string movimiento = Convert.ToString(args.Count > 0 ? args[0] : Parametro(parametros, "@num_mov"));
            try
            {
                if (Convert.ToInt64(ad.Consultar("select count(*) from [tbl_movinvent_tmp] where num_mov = @p0", movimiento).Rows[0][0]) == 0)
                    return Escalar("resultado", "No existen movimientos temporales del movimiento " + movimiento);
                ad.Consultar("insert into [tbl_movinvent] select * from [tbl_movinvent_tmp] where num_mov = @p0", movimiento);
                ad.Consultar("delete from [tbl_movinvent_tmp] where num_mov = @p0", movimiento);
                return Escalar("resultado", "OK");
            }
            catch (Exception ex)
            {
                return Escalar("resultado", ex.Message);
            }
        }

        private static DataTable Escalar(string columna, object valor)
        {
            var t = new DataTable();
            t.Columns.Add(columna, valor == null ? typeof(string) : valor.GetType());
            t.Rows.Add(valor);
            return t;
        }

        /// <summary>
        /// LG_modificarTabla @xml, @tabla: applies the rows of the XML (DocumentElement/row, each with its rowstate)
        /// to the table the descriptor "Name-[TABLA]-col type ,...-[WHERE]-@tblorg.K = @tbltmp.K and ...-[SET]-C= @tbltmp.C,..."
        /// names: Added rows are inserted, Modified rows updated, Deleted rows deleted. Answers 'OK', or the error text.
        /// </summary>
        private static DataTable ModificarTabla(ADGenerico ad, List<object> args, List<IDataParameter> parametros)
        {
            string xml = Convert.ToString(args.ElementAtOrDefault(0) ?? "");
            string descriptor = Convert.ToString(args.ElementAtOrDefault(1) ?? "");
            if (xml.Trim() == "" && descriptor.Trim() == "")
                return Escalar("resultado", "OK");
            try
            {
                string[] partes = descriptor.Split(new[] { "-[TABLA]-", "-[WHERE]-", "-[SET]-" }, StringSplitOptions.None);
                string destino = TSql.NombreTabla(partes[0].Trim(), ad.BaseDatos);
                var columnas = new List<KeyValuePair<string, string>>();
                foreach (string definicion in partes[1].Split(','))
                {
                    string[] cd = definicion.Trim().Split(new[] { ' ' }, 2);
                    if (cd[0] != "" && !cd[0].Equals("rowstate", StringComparison.OrdinalIgnoreCase))
                        columnas.Add(new KeyValuePair<string, string>(cd[0], cd.Length > 1 ? cd[1].Trim().ToLowerInvariant() : "varchar(max)"));
                }
                string donde = Regex.Replace(partes[2], @"@tblorg\.(\w+)", "[$1]");
                donde = Regex.Replace(donde, @"@tbltmp\.(\w+)", "@$1");
                string asignar = partes.Length > 3 ? Regex.Replace(partes[3], @"@tbltmp\.(\w+)", "@$1") : "";
                var doc = new XmlDocument();
                doc.LoadXml(xml);
                foreach (XmlNode fila in doc.DocumentElement.ChildNodes)
                {
                    var valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    string estado = "";
                    foreach (XmlNode celda in fila.ChildNodes)
                    {
                        string nombre = XmlConvert.DecodeName(celda.Name);
                        if (nombre.Equals("rowstate", StringComparison.OrdinalIgnoreCase)) estado = celda.InnerText;
                        else valores[nombre] = celda.InnerText;
                    }
                    var orden = columnas.Select(c => c.Key).ToList();
                    object[] datos = columnas.Select(c => Tipar(valores.ContainsKey(c.Key) ? valores[c.Key] : null, c.Value)).ToArray();
                    Func<string, string> numerar = texto => Regex.Replace(texto, @"@(\w+)", x => "@p" + orden.FindIndex(c => c.Equals(x.Groups[1].Value, StringComparison.OrdinalIgnoreCase)));
                    if (estado.Equals("Added", StringComparison.OrdinalIgnoreCase))
                        ad.Consultar("INSERT INTO " + destino + " (" + string.Join(",", orden.Select(c => "[" + c + "]")) + ") VALUES (" +
                                     string.Join(",", orden.Select((c, i) => "@p" + i)) + ")", datos);
                    else if (estado.Equals("Modified", StringComparison.OrdinalIgnoreCase) && asignar.Trim() != "")
                        ad.Consultar("UPDATE " + destino + " SET " + numerar(asignar) + " WHERE " + numerar(donde), datos);
                    else if (estado.Equals("Deleted", StringComparison.OrdinalIgnoreCase))
                        ad.Consultar("DELETE FROM " + destino + " WHERE " + numerar(donde), datos);
                }
                return Escalar("resultado", "OK");
            }
            catch (Exception ex)
            {
                return Escalar("resultado", ex.Message);
            }
        }

        private static object Tipar(object valor, string tipo)
        {
            if (valor == null) return DBNull.Value;
            string texto = valor.ToString();
            if (tipo.StartsWith("datetime") || tipo == "date")
                return Funciones.Iso(DateTime.Parse(texto, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
            if (tipo == "bit") return texto.Equals("true", StringComparison.OrdinalIgnoreCase) || texto == "1";
            if (tipo.Contains("int")) return long.Parse(texto, CultureInfo.InvariantCulture);
            if (tipo.StartsWith("decimal") || tipo == "float" || tipo == "real")
                return decimal.Parse(texto, NumberStyles.Float, CultureInfo.InvariantCulture);
            return texto;
        }
    }
}
