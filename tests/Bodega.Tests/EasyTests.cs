/*
 * Seeds the local EASY database, company 02's remote EASY database and the PLBODEGA warehouse
 * database before each test, then checks LN_EASY's answers against numbers worked out by hand from
 * those rows. Calls that take an environment code resolve it through VTA_PL_AmbienteEmpresa. TL
 * reads the local rows. TR goes to company 02's ws_bodega address, so it reads the remote rows.
 * The warehouse database lists the documents already imported, and the pending lists leave those
 * out. A few LN_Articulos and configuration reads are checked as well.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Bodega.LogicaNegocios;
using Bodega.Stubs.Servicios;
using Xunit;

namespace Bodega.Tests
{
    /// <summary>LN_EASY on the EASY database, and on another company's one through the ws_bodega stand-in.</summary>
    public class EasyTests
    {
        /// <summary>
        /// Address stored in company 02's ws_bodega rows and the TR environment row. The remote
        /// calls below either pass it or reach it through TR, and the 'remoto' descriptions and
        /// quantities show they read BODCONEASYREMOTA.
        /// </summary>
        private static readonly string ipRemota = Servidores.WsBodega("PLBODEGA", "BODCONEASYREMOTA");

        /// <summary>
        /// Returns one column's values in row order as an object array, so Assert.Equal can compare
        /// them item by item with an object[] literal. Callers run numbers through Convert first,
        /// so the boxed types match.
        /// </summary>
        private static object[] Columna(DataTable t, string columna)
        {
            return t.Rows.Cast<DataRow>().Select(r => r[columna]).ToArray();
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so this seeding runs before every test.
        /// Llenar empties each table before inserting, so rows written by one test, such as the B
        /// and R articles, are gone when the next test starts.
        /// </summary>
        public EasyTests()
        {
            Datos e = Datos.Easy, r = Datos.EasyRemota;
            // TL is company 01 at 127.0.0.1. TR is company 02, whose ws_bodega address is
            // ipRemota. The REPORTES row holds the reporting connection that ENV-CONFIG reads.
            const string Amb = "parm_compania, parm_tipo_movimiento, parm_estado, parm_ip_server, pes_nombre, pes_ip_url, pes_usuario, pes_clave";
            e.Llenar("VTA_PL_AmbienteEmpresa", Amb, "('01', 'TL', 'A', '127.0.0.1', 'ws_bodega', '', '', '')", "('02', 'TR', 'A', 'remota', 'ws_bodega', '" + ipRemota + "', '', '')",
                "('01', 'TL', 'A', '127.0.0.1', 'REPORTES', '127.0.0.1', 'rep', 'clave')");
            const string Emp = "pem_codigo, pem_nombre, pem_estado, pem_logo", Ips = "pem_codigo, pes_nombre, pes_ip_url, pes_estado";
            e.Llenar("GE_PAR_Empresas", Emp, "('01', 'Farmacias Locales', 'ACTIVO', 'logo01.png')", "('02', 'Bodega Remota', 'ACTIVO', 'logo02.png')", "('03', 'Cerrada', 'INACTIVO', '')");
            // Company 02 has two service rows. obtenerEmpresasIps is expected to merge them into
            // one row, with ws_bodega in pes_ip_url and ws_puntoventa in pes_ip_url1.
            e.Llenar("GE_PAR_EmpresasIpServicios", Ips, "('01', 'ws_bodega', '127.0.0.1', 'ACTIVO')", "('02', 'ws_bodega', '" + ipRemota + "', 'ACTIVO')", "('02', 'ws_puntoventa', '127.0.0.1:9', 'ACTIVO')");
            r.Llenar("GE_PAR_Empresas", Emp, "('02', 'Bodega Remota', 'ACTIVO', 'logo02.png')");
            e.Llenar("PV_IPSERVIDOR", "pem_codigo", "('01')");
            r.Llenar("PV_IPSERVIDOR", "pem_codigo", "('02')");
            // With "N", obtenerNombreEmpresa returns these tbl_ambiente names: the local one for
            // TL and the remote one for TR.
            e.Llenar("tbl_ambiente", "nombre_compania", "('Farmacias Locales S.A.')");
            r.Llenar("tbl_ambiente", "nombre_compania", "('Bodega Remota S.A.')");
            e.Llenar("Oficina", "Oficina, Nombre, Direccion1, Sucursal, ofi_tipo_facturacion", "('001', 'Matriz', 'Av. Uno', '004', 'MATRIZ')", "('120', 'Farmacia Sur', 'Calle Sur', '002', 'FARMACIA')");
            e.Llenar("tbl_articulos", "codigo, descripcion, valor_POS", "('A1', 'local', 10)", "('A2', 'local 2', 6)");
            r.Llenar("tbl_articulos", "codigo, descripcion, valor_POS", "('A1', 'remoto', 12)");
            const string Bp = "oficina, sucursal, idbodega, codigo, existencias, reservados";
            // Warehouse 001 holds 100 units of A1 with 30 reserved, and warehouse 002 holds 50
            // with 20 reserved. Remotely, warehouse 001 holds 70 with 5 reserved.
            e.Llenar("tbl_bodegaproducto", Bp, "('001', '004', '001', 'A1', 100, 30)", "('001', '004', '002', 'A1', 50, 20)", "('001', '004', '001', 'A2', 8, 0)");
            r.Llenar("tbl_bodegaproducto", Bp, "('001', '004', '001', 'A1', 70, 5)");
            // The flag is 'A' for warehouse 001 and 'I' for 002 in both databases. Reserved units
            // are therefore subtracted for 001 only: 100 - 30 = 70 locally, 50 for warehouse 002,
            // and 70 - 5 = 65 remotely.
            foreach (var db in new[] { e, r })
                db.Llenar("PL_PAR_TransferenciasBodegas", "ptb_id_oficina, ptb_id_bodega, pbt_estado", "('001', '001', 'A')", "('001', '002', 'I')");
            // L3 was registered on 2024-05-01, after ObtenerLote's 2024-03-31 cut-off, so only L1
            // and L2 come back.
            e.Llenar("RM_RecibirDetalleFacturaLote", "rfl_codigo, rfl_lote, rfl_fecha_cad, rfl_fecha_registro",
                "('A1', 'L1', '2025-01-01', '2024-01-10')", "('A1', 'L2', '2026-06-01', '2024-02-10')", "('A1', 'L3', '2027-01-01', '2024-05-01')");

            const string Oc = "compania, idbodega_org, numero_orden_compra, oficina_org, tipo, estado, fecha, oficina", Ocd = "compania, idbodega_org, numero_orden_compra, oficina_org, tipo, codigo_producto, cantidad_despachada";
            // Only order 101 is pending. 102 is already in TRASPASOCAB, 103 is ANULADO and 104
            // comes from warehouse 002.
            e.Llenar("tbl_ordencompra", Oc, "('01', '001', '101', '001', 'TA', 'PROCESADO', '2024-03-05', '120')", "('01', '001', '102', '001', 'TA', 'PROCESADO', '2024-03-06', '120')",
                "('01', '001', '103', '001', 'TA', 'ANULADO', '2024-03-06', '120')", "('01', '002', '104', '001', 'TA', 'PROCESADO', '2024-03-06', '120')");
            r.Llenar("tbl_ordencompra", Oc, "('02', '001', '901', '001', 'TA', 'PROCESADO', '2024-03-05', '120')");
            // Historic order 55, whose destination office is 001. ObtenerDatosGuiaRemision reads
            // it alongside the current orders.
            e.Llenar("easygestionhistorico.dbo.tbl_ordencompra_1", Oc, "('01', '001', '55', '001', 'TA', 'PROCESADO', '2023-01-05', '001')");
            e.Llenar("tbl_ordencompra_detalle", Ocd, "('01', '001', '101', '001', 'TA', 'A1', 4)", "('01', '001', '102', '001', 'TA', 'A1', 2)");
            r.Llenar("tbl_ordencompra_detalle", Ocd, "('02', '001', '901', '001', 'TA', 'A1', 9)");
            // Order 501 has two lines, 3 of A1 and 5 of A2, which gives NoItems 2 and NoArticulos
            // 8. Order 502 already sits in pl.tbl_ordenconsumoCab.
            e.Llenar("tbl_ordenconsumo", "numero_orden, estado, centro_gestion, fecha, bodega", "('501', 'DESPACHADO', 'CC1', '2024-03-07', '001')", "('502', 'DESPACHADO', 'CC1', '2024-03-07', '001')");
            e.Llenar("tbl_ordenconsumo_detalle", "numero_orden, secuencial, codigo_producto, cantidad_despachada", "('501', 1, 'A1', 3)", "('501', 2, 'A2', 5)", "('502', 1, 'A1', 1)");
            // Cost centre CC1 maps to office 120. getOrdenConsumo uses that office for the
            // destination name and address.
            e.Llenar("EasyContabilidad.dbo.CTCOSTO", "ctcosto, oficina, sucursal, estado", "('CC1', '120', '002', 'A')");
            // Order 9002 is already in PEDIDO_CAB, and only 9001 gets an invoice row in
            // tbl_maestrofact.
            e.Llenar("com_orden_pedidos", "numero_ordenpedido, estado_pedido, fecha_pedido, numero_idcliente, tipo_movimiento", "('9001', 'A', '2024-03-08', '0991', 'PV')", "('9002', 'A', '2024-03-08', '0992', 'PV')");
            e.Llenar("com_detalle_ordenpedido", "numero_ordenpedido, codigo_producto, cantidad_despachada", "('9001', 'A1', 6)", "('9002', 'A2', 1)");
            e.Llenar("tbl_clientes", "numero_idcliente, tipo_idcliente, nombre_razon", "('0991', 'R', 'Farmacia Norte')", "('0992', 'R', 'Botica Sur')");
            e.Llenar("tbl_direcciones", "id_direccion, numero_idcliente, direccion, pais, provincia, ciudad", "(1, '0991', 'Calle 1', 'EC', 'P1', 'C1')");
            e.Llenar("tbl_pais", "IdPais, Descripcion", "('EC', 'Ecuador')");
            e.Llenar("tbl_zona", "zona, descripcion", "('P1', 'Pichincha')");
            e.Llenar("tbl_ciudad", "ciudad, descripcion", "('C1', 'Quito')");
            e.Llenar("tbl_maestrofact", "Serie_Factura, tipo_documento, numeropedido", "('001-004-0000077', 'F', '9001')");
            // In the warehouse database, 102, 502 and 9002 count as already imported, and TL and
            // TR are the movement types that obtenerTiposMovimientos lists.
            Datos.Bodega.Llenar("TRASPASOCAB", "TR_FOL, TR_TIPOMOV", "('102', 'TA')").Llenar("pl.tbl_ordenconsumoCab", "oco_NUMERO_ORDEN, oco_TIPO_ORDEN", "('502', 'OCI')")
                .Llenar("PEDIDO_CAB", "PC_COD", "('9002')").Llenar("PL_PAR_AmbienteEmpresa", "parm_tipo_movimiento, parm_movimiento, parm_estado, parm_tipo_origen, parm_ip_server",
                    "('TL', 'TRASPASOS', 'A', 'PF', '127.0.0.1')", "('TR', 'TRASPASOS', 'A', 'PF', 'remota')");
        }

        /// <summary>
        /// Builds one Added row in a tbl_articulos table keyed on codigo, the shape the save
        /// methods take. Codes starting with B are written locally and codes starting with R
        /// remotely.
        /// </summary>
        private static DataTable Articulo(string codigo, int pos)
        {
            var t = new DataTable("tbl_articulos");
            t.Columns.Add("codigo");
            t.Columns.Add("valor_POS", typeof(int));
            t.PrimaryKey = new[] { t.Columns[0] };
            t.Rows.Add(codigo, pos);
            return t;
        }

        [Fact(DisplayName = "EASY-IMPORT")]
        public void EASY_IMPORT()
        {
            var ln = new LN_EASY();
            // Pending: not cancelled, of the origin warehouse, in the dates, and not yet in the warehouse database.
            Assert.Equal(new object[] { "101" }, Columna(ln.TraspasosCabecera("2024-03-01", "2024-03-31", "001"), "numero_orden_compra"));
            // The last two numbers bound the order number. 100 to 200 takes 101's single line of 4
            // units. 102 to 200 skips 101, and 102 is already imported, so nothing is left.
            Assert.Equal(new object[] { 4 }, Columna(ln.TraspasosDetalle("2024-03-01", "2024-03-31", "001", 100, 200), "cantidad_despachada").Select(Convert.ToInt32).Cast<object>());
            Assert.Empty(ln.TraspasosDetalle("2024-03-01", "2024-03-31", "001", 102, 200).Rows);
            // Order 502 is already in the warehouse database, so only 501 is listed. Its two
            // detail lines give the count of 2 in the range 500 to 510.
            Assert.Equal(new object[] { "501" }, Columna(ln.OrdenCabecera("2024-03-01", "2024-03-31", "001"), "numero_orden"));
            Assert.Equal(2, ln.OrdenDetalle("2024-03-01", "2024-03-31", "001", 500, 510).Rows.Count);
            // Order 9002 is already in PEDIDO_CAB, which leaves 9001 and its A1 line. April holds
            // no orders.
            Assert.Equal(new object[] { "9001" }, Columna(ln.PedidosCabecera("2024-03-01", "2024-03-31"), "numero_ordenpedido"));
            Assert.Equal(new object[] { "A1" }, Columna(ln.PedidosDetalle("2024-03-01", "2024-03-31", 9000, 9999), "codigo_producto"));
            Assert.Empty(ln.PedidosCabecera("2024-04-01", "2024-04-30").Rows);
        }

        [Fact(DisplayName = "EASY-DOCS")]
        public void EASY_DOCS()
        {
            var ln = new LN_EASY();
            // The arguments are a TOP clause, a filter and an environment code. An empty code or
            // TL reads the 4 local orders, and TR reads order 901 remotely. The code works quoted
            // or unquoted.
            Assert.Single(ln.ObtenerOrdenCompra("TOP 1", "tipo = 'TA'", "").Rows);
            Assert.Equal(4, ln.ObtenerOrdenCompra("", "", "TL").Rows.Count);
            Assert.Equal(new object[] { "901" }, Columna(ln.ObtenerOrdenCompra("", "tipo = 'TA'", "'TR'"), "numero_orden_compra"));
            var remoto = ln.ObtenerOrdenCompraDetalle("TOP 5", "numero_orden_compra = '901'", "TR");
            // The remote result keeps the name tbl_ordencompra_detalle and carries order 901's 9
            // units.
            Assert.Equal("tbl_ordencompra_detalle", remoto.TableName);
            Assert.Equal(9, Convert.ToInt32(remoto.Rows[0]["cantidad_despachada"]));
            Assert.Equal(2, ln.ObtenerOrdenCompraDetalle("", "codigo_producto = 'A1'", "").Rows.Count);

            // Current and historic orders, with the origin branch and the destination office's address.
            var guia = ln.ObtenerDatosGuiaRemision("where oc.numero_orden_compra in ('101', '55')");
            // Order 101 goes to office 120 (Calle Sur) and historic order 55 to office 001 (Av.
            // Uno). Both leave from office 001, whose branch 004 fills sucursal_org.
            Assert.Equal(new[] { "Av. Uno|004|55", "Calle Sur|004|101" }, guia.Rows.Cast<DataRow>()
                .Select(r => r["direccionOficina"] + "|" + r["sucursal_org"] + "|" + r["numero_orden_compra"]).OrderBy(x => x));

            Assert.Equal(2, ln.ObtenerOrdenConsumo("", "estado = 'DESPACHADO'").Rows.Count);
            Assert.Single(ln.ObtenerOrdenConsumoDetalle("TOP 1", "numero_orden = '501'").Rows);
            // CC1 leads to office 120, which gives Farmacia Sur at Calle Sur.
            var orden = ln.getOrdenConsumo("501");
            Assert.Equal("Farmacia Sur|Calle Sur", orden.Rows[0]["Nombre"] + "|" + orden.Rows[0]["direccion"]);
            Assert.Equal(2, ln.NoItems("501"));
            Assert.Equal(8, ln.NoArticulos("501"));
        }

        [Fact(DisplayName = "EASY-PED")]
        public void EASY_PED()
        {
            var ln = new LN_EASY();
            var cab = ln.ObtenerOrdenPedido("", "numero_ordenpedido = '9001'");
            var det = ln.ObtenerOrdenPedidoDetalle("TOP 10", "numero_ordenpedido = '9001'");
            Assert.Equal(2, ln.ObtenerPedido("'9001','9002'").Rows.Count);
            // Keys are set on the fetched tables before editing, like the keyed tables GrabarTabla
            // takes in GEN-SQL. The new state and quantity then show up in later reads.
            cab.PrimaryKey = new[] { cab.Columns["numero_ordenpedido"] };
            det.PrimaryKey = new[] { det.Columns["numero_ordenpedido"], det.Columns["codigo_producto"] };
            cab.Rows[0]["estado_pedido"] = "P";
            det.Rows[0]["cantidad_despachada"] = 5;
            Assert.Equal("OK", ln.ModificarOrdenPedido(cab, det));
            Assert.Equal("P", ln.ObtenerOrdenPedido("", "numero_ordenpedido = '9001'").Rows[0]["estado_pedido"]);
            Assert.Equal(5, Convert.ToInt32(ln.ObtenerOrdenPedidoDetalle("", "numero_ordenpedido = '9001'").Rows[0]["cantidad_despachada"]));

            Assert.Equal("Farmacia Norte", ln.ObtenerClientes("numero_idcliente = '0991'").Rows[0]["nombre_razon"]);
            var dir = ln.ObtenerDirecciones("d.numero_idcliente = '0991'").Rows[0];
            // Country, region and city names come from the codes EC, P1 and C1 through tbl_pais,
            // tbl_zona and tbl_ciudad.
            Assert.Equal("Ecuador|Pichincha|Quito|777", dir["pais"] + "|" + dir["region"] + "|" + dir["ciudad"] + "|" + dir["id_zona"]);

            // UnificarPedidos runs the given statement and reports the outcome as a bool. An
            // unknown column gives false rather than an exception.
            Assert.True(ln.UnificarPedidos("update com_orden_pedidos set estado_pedido = 'U' where numero_ordenpedido in ('9001', '9002')"));
            Assert.Equal(2, ln.ObtenerOrdenPedido("", "estado_pedido = 'U'").Rows.Count);
            Assert.False(ln.UnificarPedidos("update com_orden_pedidos set columna_que_no_existe = 1"));

            // Movement type PV and the text Norte narrow the report to 9001 and its invoice. With
            // no filters both orders come back, including 9002, which has no invoice.
            var rep = ln.ObtenerPedidosFacturas("2024-03-01", "2024-03-31", "PV", "", "", "Norte");
            Assert.Equal("9001|001-004-0000077", rep.Rows.Cast<DataRow>().Select(r => r["numero_ordenpedido"] + "|" + r["Serie_Factura"]).Single());
            Assert.Equal(2, ln.ObtenerPedidosFacturas("2024-03-01", "2024-03-31", "", "", "", "").Rows.Count);
        }

        [Fact(DisplayName = "EASY-STOCK")]
        public void EASY_STOCK()
        {
            var ln = new LN_EASY();
            // Stock is existencias - reservados where the warehouse's transfer flag is 'A', else existencias.
            Assert.Equal(70, ln.stockProducto("A1", "001", "004", "001"));
            // Warehouse 002 has flag 'I', so all 50 units count. A product with no row gives 0.
            Assert.Equal(50, ln.stockProducto("A1", "001", "004", "002"));
            Assert.Equal(0, ln.stockProducto("ZZ", "001", "004", "001"));
            // In warehouse 001, A1 gives 100 - 30 = 70 and A2 gives 8 - 0 = 8.
            Assert.Equal(new object[] { 70L, 8L }, Columna(ln.stockProductos("'A1','A2'", "001", "004", "001"), "existencias").Select(Convert.ToInt64).Cast<object>());
            Assert.Equal(10, ln.valor_Pos_Articulo("A1"));
            Assert.Equal(2, ln.valor_Pos_Articulos("'A1','A2'").Rows.Count);
            Assert.Single(ln.ObtenerArticulos("TOP 1", "").Rows);
            // An empty environment code reads the local description.
            Assert.Equal("local", ln.ObtenerArticulos_Remoto("", "codigo = 'A1'", "").Rows[0]["descripcion"]);

            // The same through the ws_bodega of the other company.
            Assert.Equal(65, ln.stockProductoRemoto("A1", "001", "004", "001", ipRemota));
            // The result is -1 when the product has no remote row and -999 when the address cannot
            // be reached. The 65 above is 70 - 5 under flag 'A'.
            Assert.Equal(-1, ln.stockProductoRemoto("A2", "001", "004", "001", ipRemota));
            Assert.Equal(-999, ln.stockProductoRemoto("A1", "001", "004", "001", "127.0.0.1:1"));
            // Only A1 exists remotely, so only one row comes back.
            Assert.Single(ln.stockProductos_Remoto("'A1','A2'", "001", "004", "001", ipRemota).Rows);
            Assert.Equal(12, ln.valor_Pos_ArticuloRemoto("A1", ipRemota));
            Assert.Equal("remoto", ln.ObtenerArticulos_Remoto("TOP 1", "codigo = 'A1'", "'TR'").Rows[0]["descripcion"]);

            // The lots received up to the day, latest expiry first.
            Assert.Equal(new object[] { "L2", "L1" }, Columna(ln.ObtenerLote("A1", "2024-03-31"), "lote"));
        }

        [Fact(DisplayName = "EASY-SQL")]
        public void EASY_SQL()
        {
            var ln = new LN_EASY();
            // EjecutarSQL reads locally. ejecutarSQLRemoto reads locally with an empty code or TL
            // and remotely with TR. ejecutarSQLWebService takes the address directly.
            Assert.Equal("local", ln.EjecutarSQL("select descripcion from tbl_articulos with(nolock) where codigo = 'A1'").Rows[0][0]);
            Assert.Equal("local", ln.ejecutarSQLRemoto("select descripcion from tbl_articulos where codigo = 'A1'", "").Rows[0][0]);
            Assert.Equal("local", ln.ejecutarSQLRemoto("select descripcion from tbl_articulos where codigo = 'A1'", "'TL'").Rows[0][0]);
            Assert.Equal("remoto", ln.ejecutarSQLRemoto("select descripcion from tbl_articulos where codigo = 'A1'", "'TR'").Rows[0][0]);
            Assert.Equal("remoto", ln.ejecutarSQLWebService("select top 1 descripcion from tbl_articulos (nolock)", ipRemota).Rows[0][0]);

            // B1, B2 and B3 join A1 and A2 locally, which makes 5 rows. R1 and R2 go to the remote
            // database, which held only A1.
            Assert.Equal("OK", ln.GrabarTabla(Articulo("B1", 5)));
            Assert.Equal("OK", ln.GrabarTablas(new object[] { Articulo("B2", 6) }));
            Assert.Equal("OK", ln.GrabarTablasRemoto(new object[] { Articulo("B3", 7) }, "'TL'"));
            Assert.Equal("OK", ln.GrabarTablasRemoto(new object[] { Articulo("R1", 8) }, "'TR'"));
            Assert.Equal("OK", ln.guardarTablasWebService(new object[] { Articulo("R2", 9) }, ipRemota));
            Assert.Equal(5, Datos.Easy.Consulta("select * from tbl_articulos").Rows.Count);
            Assert.Equal(new object[] { 8, 9 }, Columna(Datos.EasyRemota.Consulta("select valor_POS from tbl_articulos where codigo like 'R%' order by codigo"), "valor_POS"));
        }

        [Fact]
        public void GrabarTablasDeshaceTodoSiUnaFalla()
        {
            var ln = new LN_EASY();
            var malo = new DataTable("tabla_que_no_existe");
            malo.Columns.Add("x");
            malo.Rows.Add("1");
            // A batch that includes a nonexistent table fails as a whole. B9 and R9 are not kept,
            // even though their own table exists.
            Assert.NotEqual("OK", ln.GrabarTablas(new object[] { Articulo("B9", 5), malo }));
            Assert.NotEqual("OK", ln.GrabarTablasRemoto(new object[] { Articulo("R9", 5), malo.Copy() }, "TR"));
            Assert.Empty(Datos.Easy.Consulta("select * from tbl_articulos where codigo = 'B9'").Rows);
            Assert.Empty(Datos.EasyRemota.Consulta("select * from tbl_articulos where codigo = 'R9'").Rows);
            // An unknown environment code gives this message when saving and an empty table when
            // querying.
            Assert.Equal("No existe ambiente de empresas", ln.GrabarTablasRemoto(new object[] { Articulo("B8", 5) }, "XX"));
            Assert.Empty(ln.ejecutarSQLRemoto("select 1", "XX").Rows);
        }

        [Fact(DisplayName = "ENV-CONFIG")]
        public void ENV_CONFIG()
        {
            var ln = new LN_EASY();
            // Company 03 is INACTIVO, so ACTIVO gives 2 companies and an empty filter gives all 3.
            Assert.Equal(2, ln.ObtenerEmpresas("ACTIVO").Rows.Count);
            Assert.Equal(3, ln.ObtenerEmpresas("").Rows.Count);
            var tipos = ln.obtenerTipoEmpresas();
            Assert.Equal(new[] { "01 PRINCIPAL", "02 SECUNDARIO" }, tipos.Rows.Cast<DataRow>().Select(r => r["pem_codigo"] + " " + r["tipoEmpresa"]).OrderBy(x => x));
            var ips = ln.obtenerEmpresasIps();
            // The first row is a placeholder, ahead of the company rows.
            Assert.Equal("[Seleccionar]", ips.Rows[0]["pem_nombre"]);
            Assert.Contains(ips.Rows.Cast<DataRow>(), r => (string)r["pem_codigo"] == "02" && (string)r["pes_ip_url"] == ipRemota && (string)r["pes_ip_url1"] == "127.0.0.1:9");

            // With "N" the result is the tbl_ambiente name from the environment's database. With
            // "T" it is the company code. An unknown code gives this message.
            Assert.Equal("Farmacias Locales S.A.", ln.obtenerNombreEmpresa("'TL'", "N"));
            Assert.Equal("Bodega Remota S.A.", ln.obtenerNombreEmpresa("TR", "N"));
            Assert.Equal("02", ln.obtenerNombreEmpresa("TR", "T"));
            Assert.Equal("NO HAY CONFIGURACION DE EMPRESAS", ln.obtenerNombreEmpresa("XX", "N"));
            // The logo comes back under the column logo for TL and ubicacion for TR.
            Assert.Equal("logo01.png", ln.obtenerLogoEmpresa("TL").Rows[0]["logo"]);
            Assert.Equal("logo02.png", ln.obtenerLogoEmpresa("TR").Rows[0]["ubicacion"]);
            // The dictionary is built from the REPORTES environment row: server, database name,
            // user and password.
            Assert.Equal(new Dictionary<string, string> { { "server", "127.0.0.1" }, { "database", "REPORTES" }, { "username", "rep" }, { "password", "clave" } },
                ln.obtenerConexionBaseReportes("REPORTES"));
            Assert.Equal(new object[] { "001" }, Columna(ln.ObtenerOficinasPelraro(), "Oficina"));

            var art = new LN_Articulos();
            // Built from PL_PAR_AmbienteEmpresa in the warehouse database. T gives both codes, FL
            // the local one and FR the remote one, each quoted and comma-joined.
            Assert.Equal("'TL','TR'", art.obtenerTiposMovimientos("T", ""));
            Assert.Equal("'TL'", art.obtenerTiposMovimientos("FL", ""));
            Assert.Equal("'TR'", art.obtenerTiposMovimientos("FR", ""));
        }
    }
}
