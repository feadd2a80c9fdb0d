/*
 * Checks customer orders end to end through LN_Pedidos: queries, saving, closing, picking
 * assignment, unprinted cut lists and printing. It also covers the picking state, mobile
 * certification and express certification done through LN_Articulos and LN_Traspasos. Before each
 * test the constructor empties the tables involved and seeds four orders with set roles. P1 and P2
 * are open and recent, P3 is closed and P4 is old, and the dates are relative to the current time
 * so the time windows hold. T and Con build tables the way callers pass them, with their names,
 * keys and Added or Modified rows. V, Col and Unir flatten the stored results for comparison.
 */
using System;
using System.Data;
using System.Linq;
using Bodega.LogicaNegocios;
using Xunit;

namespace Bodega.Tests
{
    /// <summary>Customer orders through LN_Pedidos (issue 6) and the picking and certification jobs (issue 9).</summary>
    public class PedidosTests
    {
        /// <summary>
        /// Short aliases for the warehouse and EASY databases used all through the class.
        /// </summary>
        private static readonly Datos B = Datos.Bodega, E = Datos.Easy;
        /// <summary>
        /// These are computed once, when the class is first used, from the clock. They fall inside
        /// the windows the listing methods use, while P4's fixed old date falls outside.
        /// </summary>
        private static readonly string Ayer = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss");
        private static readonly string Antier = DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd HH:mm:ss");
        /// <summary>
        /// Date-only bounds for the picking range filters: from a week ago to today.
        /// </summary>
        private static readonly string Semana = DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd"), Hoy = DateTime.Now.ToString("yyyy-MM-dd");

        public PedidosTests()
        {
            // Column-list prefixes, so each seed row below needs only its values.
            const string cab = "INSERT INTO PEDIDO_CAB (PC_COD, COD_CLI, PC_DIRCOD, PC_FECELAB, ESTADO, ESTADOCONF, P_REGIONUBICACION, P_PRIORIDAD, pc_prioridad_pedido, P_IDLOCALIDAD, P_ZONA, PC_USUD) VALUES ";
            const string det = "INSERT INTO PEDIDO_DET (PC_COD, PD_COD, PR_COD, PR_CODBARRA, UB_ID, P_CANT) VALUES ";
            const string ub = "INSERT INTO UBICACION (UB_ID, PR_COD, UB_DETAL) VALUES ";
            const string art = "INSERT INTO ARTICULO (PR_COD, PR_NOMBRE) VALUES ";
            const string loc = "INSERT INTO tbl_localidad (id, nombre, hora_picking, hora_transporte, loc_orden_picking) VALUES ";
            // CONTADORES and USUARIO are emptied whole, so only the counter and user seeded below
            // exist.
            B.Ejecutar(new[] { "PEDIDO_CAB", "PEDIDO_DET", "CONTROL_PED", "PICKING", "CLIENTE", "DIR_CLI", "ZONA", "ARTICULO", "UBICACION", "tbl_localidad",
                "PEDIDOSHORADET", "[pl].[tbl_BodegaPasillo_Det]", "[pl].[tbl_TraspasosPedidosCertificadoM]", "USUARIO", "CONTADORES", "PL_IncentivosPicking",
                "TRASPASOCAB", "TRASPASODET", "PL_PAR_AmbienteEmpresa", "PL_Lote_Ub", "[pl].[tbl_ContenedorArticulosCertificadoMovil]",
                "PL_MovimientosCertificadoExpress", "[pl].[tbl_ordenconsumoCab]", "[pl].[tbl_ordenconsumoDet]" }.Select(t => "DELETE FROM " + t).ToArray());
            // P1 is yesterday's, with two lines and 8 units in zone 1. P2 is from two days ago
            // with priority 0 in zone 2. P3 is closed as 'C', in aisle B. P4 carries an old fixed
            // date and region C. The location counter starts at 100, and the picker covers aisle
            // A, shelves 01 to 05.
            B.Ejecutar("INSERT INTO ZONA (ID_ZONA, Z_DESC, z_operativo) VALUES (1, 'NORTE', 'OP1')", "INSERT INTO ZONA (ID_ZONA, Z_DESC, z_operativo) VALUES (2, 'SUR', 'OP2')",
                "INSERT INTO CLIENTE (COD_CLI, CLI_NOMBFAN) VALUES ('C1', 'FARMA UNO')", "INSERT INTO CLIENTE (COD_CLI, CLI_NOMBFAN) VALUES ('C2', 'BOTICA DOS')",
                "INSERT INTO DIR_CLI (COD_CLI, ID_DIR, DIR_DETALL, ID_ZONA) VALUES ('C1', 1, 'AV. UNO 1', 1)", "INSERT INTO DIR_CLI (COD_CLI, ID_DIR, DIR_DETALL, ID_ZONA) VALUES ('C2', 1, 'CALLE DOS', 2)",
                loc + "(1, 'QUITO', '23:59', '23:59', 2)", loc + "(2, 'GUAYAQUIL', NULL, NULL, 1)", "INSERT INTO PEDIDOSHORADET (ID_ZONA, HORADESPACHO) VALUES (1, '18:00')", art + "('A1', 'PARACETAMOL')", art + "('A2', 'IBUPROFENO')", art + "('A3', 'VITAMINA C')",
                ub + "(10, 'A1', 'A-01-01')", ub + "(11, 'A2', 'A-05-02')", ub + "(12, 'A3', 'B-02-01')",
                cab + "('P1', 'C1', 1, '" + Ayer + "', 'A', 'N', 'A', 2, 0, 1, 1, 'disp')", cab + "('P2', 'C2', 1, '" + Antier + "', 'A', 'N', 'A', 0, 0, 2, 2, 'disp')",
                cab + "('P3', 'C1', 1, '" + Ayer + "', 'C', 'N', 'B', 1, 0, 1, 1, 'disp')", cab + "('P4', 'C1', 1, '2020-01-01', 'A', 'N', 'C', 1, 0, 1, 1, 'disp')",
                det + "('P1', 1, 'A1', '7861', 10, 5)", det + "('P1', 2, 'A2', '7862', 11, 3)", det + "('P2', 1, 'A1', '7861', 10, 1)", det + "('P3', 1, 'A3', '7863', 12, 4)",
                det + "('P4', 1, 'A1', '7861', 10, 2)", "INSERT INTO CONTADORES (NombreTabla, Tipo, Contador) VALUES ('UBICACION', 'UBICACION', 100)",
                "INSERT INTO USUARIO (US_LOGIN, pasillo_despacho, estanteini, estantefin, us_certificador_express, us_usuario_movil) VALUES ('ana', 'A', '01', '05', 'N', 'S')",
                "INSERT INTO PICKING (P_FOL, P_TIPO, US_LOGIN, P_FECHAINI) VALUES ('P1', 'P', 'ana', '" + Ayer + "')",
                "INSERT INTO PICKING (P_FOL, P_TIPO, US_LOGIN, P_FECHAINI) VALUES ('P3', 'P', 'ana', '" + Antier + "')");
            // EASY holds P1 and P3 in state 'DP' and marks aisle C as not printed.
            E.Ejecutar("DELETE FROM com_orden_pedidos", "DELETE FROM com_detalle_ordenpedido", "DELETE FROM tbl_UbicacionesCortes",
                "INSERT INTO com_orden_pedidos (numero_ordenpedido, estado_pedido, usuario_digitador) VALUES ('P1', 'DP', 'dig')",
                "INSERT INTO com_orden_pedidos (numero_ordenpedido, estado_pedido, usuario_digitador) VALUES ('P3', 'DP', 'dig')",
                "INSERT INTO tbl_UbicacionesCortes (pasillo, imprimir) VALUES ('C', 'N')");
        }

        /// <summary>A table as callers pass it: named, keyed, with its columns (from the database when it has the table) and one Added row (column, value, ...).</summary>
        private static DataTable T(Datos bd, string tabla, string clave, params object[] fila)
        {
            // "NO_EXISTE" yields a table with no columns, which EASY cannot write. Any other name
            // copies the real columns through a query that returns no rows.
            DataTable t = tabla == "NO_EXISTE" ? new DataTable() : bd.Consulta("SELECT * FROM " + tabla + " WHERE 1 = 0");
            // With no values the row is null, so the table is only named and keyed.
            return Con(t, tabla, clave, fila.Length == 0 ? null : t.NewRow(), fila);
        }

        /// <summary>Names and keys a table and sets the values on the row (added when new).</summary>
        private static DataTable Con(DataTable t, string tabla, string clave, DataRow r, params object[] valores)
        {
            t.TableName = tabla;
            // Key columns the table lacks are added as text. That is how the "NO_EXISTE" table
            // gets its column x.
            t.PrimaryKey = clave.Split(',').Select(c => t.Columns[c] ?? t.Columns.Add(c)).ToArray();
            // Values come in name, value pairs. On a row read from the database this changes it in
            // place, so it turns Modified.
            for (int i = 0; i < valores.Length; i += 2) r[(string)valores[i]] = valores[i + 1];
            // Only a new detached row is added, which makes it Added. A row already in the table
            // is not added twice.
            if (r != null && r.RowState == DataRowState.Detached) t.Rows.Add(r);
            return t;
        }

        private static string V(string sql, Datos bd = null)
        {
            // Returns the first column of the first row as text, with DBNull giving an empty
            // string. It reads the warehouse unless EASY is passed.
            return Convert.ToString((bd ?? B).Consulta(sql).Rows[0][0]);
        }

        private static string Col(DataTable t, string columna = "PC_COD")
        {
            return string.Join(",", t.Rows.Cast<DataRow>().Select(r => r[columna]));
        }

        private static string Unir(DataRow fila, params string[] columnas)
        {
            return string.Join("|", columnas.Select(c => Convert.ToString(fila[c])));
        }

        [Fact(DisplayName = "PED-QUERY")]
        public void PED_QUERY()
        {
            var ln = new LN_Pedidos();
            // The first argument is a TOP clause and the second a WHERE condition, both as SQL
            // text. P1, P2 and P4 are active, so TOP 2 returns two rows.
            Assert.Equal(2, ln.ObtenerPedidosCabecera("TOP 2", "ESTADO = 'A'").Rows.Count);
            Assert.Equal("A1,A2", Col(ln.ObtenerPedidosDetalle("", "PC_COD = 'P1'"), "PR_COD"));
            B.Ejecutar("INSERT INTO CONTROL_PED (PC_COD, US_LOGIN) VALUES ('P3', 'eva')");
            Assert.Equal("eva", Col(ln.ObtenerControlPedido("", "PC_COD = 'P3'"), "US_LOGIN"));
            Assert.Equal("AV. UNO 1", Col(ln.getDireccion("C1", "1"), "DIR_DETALL"));
            // P1 has two detail lines, and its units sum 5 + 3 = 8.
            Assert.Equal(2, ln.NoItems("P1"));
            Assert.Equal(8, ln.NoArticulos("P1"));
            // Takes a quoted list of codes. The rows are sorted before comparing because their
            // order is not checked.
            Assert.Equal("P1|2|8,P2|1|1", string.Join(",", ln.Obtener_NoItems_NoArticulos("'P1','P2'").Rows.Cast<DataRow>().Select(r => Unir(r, "pc_cod", "noitems", "noarticulos")).OrderBy(x => x)));
        }

        [Fact(DisplayName = "PED-SAVE")]
        public void PED_SAVE()
        {
            var ln = new LN_Pedidos();
            var orden = E.Consulta("SELECT * FROM com_orden_pedidos WHERE numero_ordenpedido = 'P1'");
            // Arguments in order: header, lines, null, articles, locations, two nulls, control,
            // the EASY order, the EASY detail, client and client address. The new location passes
            // UB_ID 0 so that an id is assigned.
            Assert.Equal("OK", ln.GuardarPedido(T(B, "PEDIDO_CAB", "PC_COD", "PC_COD", "P9", "COD_CLI", "C9", "ESTADO", "A"),
                T(B, "PEDIDO_DET", "PC_COD,PD_COD", "PC_COD", "P9", "PD_COD", 1, "PR_COD", "A9", "P_CANT", 6), null,
                T(B, "ARTICULO", "PR_COD", "PR_COD", "A9", "PR_NOMBRE", "JARABE"), T(B, "UBICACION", "UB_ID,PR_COD", "UB_ID", 0, "PR_COD", "A9", "UB_DETAL", "C-01-01"),
                null, null, T(B, "CONTROL_PED", "PC_COD", "PC_COD", "P9", "US_LOGIN", "ana"),
                Con(orden, "com_orden_pedidos", "numero_ordenpedido", orden.Rows[0], "estado_pedido", "PL"), T(E, "com_detalle_ordenpedido", "numero_ordenpedido"),
                T(B, "CLIENTE", "COD_CLI", "COD_CLI", "C9", "CLI_NOMBFAN", "NUEVA"), T(B, "DIR_CLI", "COD_CLI,ID_DIR", "COD_CLI", "C9", "ID_DIR", 1, "ID_ZONA", 2)));
            // The new location takes its id from the counter, and the order line the new location.
            Assert.Equal("101|C-01-01|101", V("SELECT d.UB_ID || '|' || u.UB_DETAL || '|' || c.Contador FROM PEDIDO_DET d JOIN UBICACION u ON u.UB_ID = d.UB_ID, CONTADORES c WHERE d.PC_COD = 'P9'"));
            Assert.Equal("ana|NUEVA|2|JARABE", V("SELECT p.US_LOGIN || '|' || c.CLI_NOMBFAN || '|' || d.ID_ZONA || '|' || a.PR_NOMBRE FROM CONTROL_PED p, CLIENTE c, DIR_CLI d, ARTICULO a " +
                "WHERE p.PC_COD = 'P9' AND c.COD_CLI = 'C9' AND d.COD_CLI = 'C9' AND a.PR_COD = 'A9'"));
            // The existing EASY row, changed in place by Con, is saved as 'PL'.
            Assert.Equal("PL", V("SELECT estado_pedido FROM com_orden_pedidos WHERE numero_ordenpedido = 'P1'", E));

            // The lot table is keyed on code, expiry, location and lot, and the new row is
            // inserted with stock 12.
            Assert.Equal("OK", ln.GuardarMovimientoLote(T(B, "PL_Lote_Ub", "lu_codigo,lu_fecha_cad,lu_ubicacion_bap,lu_lote_bap",
                "lu_codigo", "A1", "lu_fecha_cad", "2026-01-01", "lu_ubicacion_bap", "A-01-01", "lu_lote_bap", "L7", "lu_stock", 12)));
            Assert.Equal("12", V("SELECT lu_stock FROM PL_Lote_Ub WHERE lu_lote_bap = 'L7'"));
        }

        /// <summary>
        /// A failure either before or during the EASY write must leave no order in the warehouse.
        /// </summary>
        [Fact]
        public void GuardarPedidoSinContadorOConErrorEnEasyNoGrabaNada()
        {
            var ln = new LN_Pedidos();
            Func<DataTable> cab = () => T(B, "PEDIDO_CAB", "PC_COD", "PC_COD", "P9", "ESTADO", "A");
            var lineas = T(B, "PEDIDO_DET", "PC_COD,PD_COD", "PC_COD", "P9", "PD_COD", 1, "PR_COD", "A9");
            // TOP 0 with an empty condition gives the control table's columns with no rows.
            var control = ln.ObtenerControlPedido("TOP 0", "");
            var ordenDet = T(E, "com_detalle_ordenpedido", "numero_ordenpedido");
            // Without the location counter the new location cannot be numbered, and the exact
            // message comes back.
            B.Ejecutar("DELETE FROM CONTADORES");
            Assert.Equal("Error al recuperar el contador de las ubicaciones", ln.GuardarPedido(cab(), lineas, null, null,
                T(B, "UBICACION", "UB_ID,PR_COD", "UB_ID", 0, "PR_COD", "A9"), null, null, control, ordenDet, ordenDet, null, null));
            // EASY refuses a table it does not have: the order is not saved in the warehouse either.
            Assert.NotEqual("OK", ln.GuardarPedido(cab(), lineas, null, null, null, null, null, control, T(E, "NO_EXISTE", "x", "x", "1"), ordenDet, null, null));
            // Neither failed call left header P9 behind.
            Assert.Equal("0", V("SELECT count(*) FROM PEDIDO_CAB WHERE PC_COD = 'P9'"));
        }

        [Fact(DisplayName = "PED-CLOSE")]
        public void PED_CLOSE()
        {
            var ln = new LN_Pedidos();
            // Reads the real P1 or P3 header and changes ESTADOCONF to 'S', so the row is
            // Modified.
            Func<string, DataTable> cab = p => { var t = ln.ObtenerPedidosCabecera("", "PC_COD = '" + p + "'"); return Con(t, "PEDIDO_CAB", "PC_COD", t.Rows[0], "ESTADOCONF", "S"); };
            Func<string, DataTable> orden = p =>
            {
                var t = E.Consulta("SELECT * FROM com_orden_pedidos WHERE numero_ordenpedido = '" + p + "'");
                // The EASY order row is read and changed to 'FA' in the same way.
                return Con(t, "com_orden_pedidos", "numero_ordenpedido", t.Rows[0], "estado_pedido", "FA");
            };
            var lineas = ln.ObtenerPedidosDetalle("", "PC_COD = 'P1'");
            Con(lineas, "PEDIDO_DET", "PC_COD,PD_COD", lineas.Rows[0], "P_CANFACTUR", 4);
            // The control row is new, so it is inserted with the closing user.
            var control = T(B, "CONTROL_PED", "PC_COD", "PC_COD", "P1", "US_LOGIN", "eva");
            var ordenDet = T(E, "com_detalle_ordenpedido", "numero_ordenpedido");
            Assert.Equal("OK", ln.ModificarPedido(cab("P1"), lineas, control, orden("P1"), ordenDet));
            Assert.Equal("S|4|eva", V("SELECT c.ESTADOCONF || '|' || d.P_CANFACTUR || '|' || p.US_LOGIN FROM PEDIDO_CAB c JOIN PEDIDO_DET d ON d.PC_COD = c.PC_COD AND d.PD_COD = 1 " +
                "JOIN CONTROL_PED p ON p.PC_COD = c.PC_COD WHERE c.PC_COD = 'P1'"));
            Assert.Equal("FA", V("SELECT estado_pedido FROM com_orden_pedidos WHERE numero_ordenpedido = 'P1'", E));

            // With picking incentives: the picking is closed by the header's user, the new error row takes the picker from PICKING.
            var incentivos = T(B, "PL_IncentivosPicking", "pip_numero_movimiento", "pip_numero_movimiento", "P3", "pip_tipo_movimiento", "P", "pip_codigo_articulo", "A3",
                "pip_codigo_barra_articulo", "7863", "pip_usuario_certificado", "eva", "pip_fecha_certificado", new DateTime(2026, 6, 17, 8, 0, 0), "pip_error_articulos_mas", 1, "pip_error_no_articulos", 0, "pip_total_errores", 1);
            // An empty Accion makes the first save insert the incentive row. Setting it to "A"
            // later makes the save update that row.
            incentivos.Columns.Add("Accion");
            // Clones keep the columns and drop the rows, so P3's close does not save P1's lines or
            // control again.
            Assert.Equal("OK", ln.ModificarPedido(cab("P3"), lineas.Clone(), control.Clone(), orden("P3"), ordenDet, incentivos));
            // The picker comes from P3's PICKING row, since the caller never set it.
            Assert.Equal("ana|1", V("SELECT pip_usuario_picking || '|' || pip_total_errores FROM PL_IncentivosPicking WHERE pip_numero_movimiento = 'P3'"));
            // Its dates are stored as dates, read month first as the caller's text gives them.
            var leido = new LN_Articulos().obtenerIncentivoPicking("P3", "P").Rows[0];
            // The picking date is P3's P_FECHAINI, seeded two days back. The certificate date is
            // the one the caller gave.
            Assert.Equal(DateTime.Parse(Antier) + "|" + new DateTime(2026, 6, 17, 8, 0, 0), leido["pip_fecha_picking"] + "|" + leido["pip_fecha_certificado"]);
            // The PICKING row is closed under the header's PC_USUD user.
            Assert.Equal("C|disp", V("SELECT pkg_estado_apertura || '|' || pkg_usuario_apertura FROM PICKING WHERE P_FOL = 'P3'"));
            Con(incentivos, "PL_IncentivosPicking", "pip_numero_movimiento", incentivos.Rows[0], "Accion", "A", "pip_total_errores", 3);
            Assert.Equal("OK", ln.ModificarPedido(cab("P3"), lineas.Clone(), control.Clone(), orden("P3"), ordenDet, incentivos));
            // The second save with Accion "A" updates the existing row to 3 errors instead of
            // adding one.
            Assert.Equal("3", V("SELECT pip_total_errores FROM PL_IncentivosPicking WHERE pip_numero_movimiento = 'P3'"));
        }

        /// <summary>
        /// The EASY write fails, and the warehouse change made before it is rolled back.
        /// </summary>
        [Fact]
        public void CerrarPedidoQueEasyRechazaDeshaceElAlmacen()
        {
            var ln = new LN_Pedidos();
            var cab = ln.ObtenerPedidosCabecera("", "PC_COD = 'P1'");
            var control = ln.ObtenerControlPedido("TOP 0", "");
            Assert.NotEqual("OK", ln.ModificarPedido(Con(cab, "PEDIDO_CAB", "PC_COD", cab.Rows[0], "ESTADOCONF", "S"), ln.ObtenerPedidosDetalle("TOP 0", ""), control,
                T(E, "NO_EXISTE", "x", "x", "1"), control));
            // The header still reads 'N', so ESTADOCONF 'S' was not kept.
            Assert.Equal("N", V("SELECT ESTADOCONF FROM PEDIDO_CAB WHERE PC_COD = 'P1'"));
        }

        [Fact(DisplayName = "ASSIGN-PED")]
        public void ASSIGN_PED()
        {
            var ln = new LN_Pedidos();
            // P2 has priority 0 and goes first; P3 is printed and P4 too old.
            Assert.Equal("P2,P1", Col(ln.PedidosSiguientesUsuario("5", "A", "01", "05", "")));
            // The first argument caps the count, so 1 keeps only P2, which has priority 0.
            Assert.Equal("P2", Col(ln.PedidosSiguientesUsuario("1", "A", "01", "05", "")));
            // Shelves 01 to 04 of aisle A leave out P1's line on shelf 05.
            Assert.Equal("1,5", Col(ln.PedidosSiguientesUsuario("5", "A", "01", "04", ""), "CantidadItems"));
            // "A|B" names several aisles. The two extra "1" filters match P1's locality and zone
            // and exclude P2.
            Assert.Equal("P1", Col(ln.PedidosSiguientesUsuario("5", "A|B", "01", "05", "1", "1", "")));
            Assert.Equal("P2,P1", Col(ln.PedidosSiguientesUsuarioExpress("5", "A", "", "")));
            // Bigger orders first: P1 has 8 units and P2 has 1. The MenorMayor variants reverse
            // this.
            Assert.Equal("P1,P2", Col(ln.PedidosSiguientesUsuarioMayorMenor("5", "A", "01", "05", "")));
            Assert.Equal("P2,P1", Col(ln.PedidosSiguientesUsuarioMenorMayor("5", "A", "01", "05", "")));
            Assert.Equal("P1,P2", Col(ln.PedidosSiguientesUsuarioMayorMenorEx("5", "A", "01", "05", "0", "0", "")));
            Assert.Equal("P2,P1", Col(ln.PedidosSiguientesUsuarioMenorMayorEx("5", "A", "01", "05", "0", "0", "")));
            Assert.Equal("P1,P2", Col(ln.PedidosSiguientesUsuarioMayorMenorZ("5", "A", "01", "05", "")));
            Assert.Equal("P1,P2", Col(ln.PedidosSiguientesUsuarioMayorMenorZEx("5", "A", "01", "05", "0", "0", "")));
            Assert.Equal("P2,P1", Col(ln.PedidosSiguientesUsuarioMenorMayorZ("5", "A", "01", "05", "")));
            Assert.Equal("P2,P1", Col(ln.PedidosSiguientesUsuarioMenorMayorZEx("5", "A", "01", "05", "0", "0", "")));
            // A warehouse's aisles: warehouse 7 has aisle B only.
            B.Ejecutar("INSERT INTO [pl].[tbl_BodegaPasillo_Det] (bp_id_bodega_alterna, bp_pasillos) VALUES (7, 'B')", "INSERT INTO [pl].[tbl_BodegaPasillo_Det] (bp_id_bodega_alterna, bp_pasillos) VALUES (8, 'A')");
            // Warehouse 8 owns aisle A, so both open orders are listed.
            Assert.Equal("P2,P1", Col(ln.MasterPKUsuario(5, "8")));
            // Warehouse 7 owns only aisle B, and its one order, P3, is closed.
            Assert.Empty(ln.MasterPKUsuario(5, "7").Rows);
            var vacia = ln.MasterPKUsuario(0, "8");
            Assert.Empty(vacia.Rows);
            // A count of 0 returns no rows but keeps the columns, HORADESPACHO among them.
            Assert.True(vacia.Columns.Contains("HORADESPACHO"));
        }

        [Fact(DisplayName = "CUT-PED")]
        public void CUT_PED()
        {
            var ln = new LN_Pedidos();
            // Arguments are a movement filter, a warehouse, an operative zone, a number and an
            // 'S'/'N' flag. Both open orders come back with their item and unit counts.
            var todos = ln.Pedidos_sinimprimir("", "", "", 0, "N");
            Assert.Equal("P1|P|FARMA UNO|NORTE|2|8,P2|P|BOTICA DOS|SUR|1|1", string.Join(",", todos.Rows.Cast<DataRow>()
                .Select(r => Unir(r, "movimiento", "tipo", "cliente", "zona", "items", "articulos")).OrderBy(x => x)));
            Assert.Equal("P2", Col(ln.Pedidos_sinimprimir("", "", "", 0, "S"), "movimiento"));
            // Operative zone OP2 belongs to zone 2, so only P2 is left.
            Assert.Equal("P2", Col(ln.Pedidos_sinimprimir("", "", "OP2", 1000, "N"), "movimiento"));
            // A movement filter of P1 lists that order alone.
            Assert.Equal("P1", Col(ln.Pedidos_sinimprimir("P1", "", "", 1, "N"), "movimiento"));
            Assert.Equal("P1,P2", Col(ln.Pedidos_sinimprimir_May_Men("A", "", 0, "N"), "movimiento"));
            Assert.Equal("P2,P1", Col(ln.Pedidos_sinimprimir_Men_May("A", "", 0, "N"), "movimiento"));
            Assert.Equal("P2,P1", Col(ln.Pedidos_sinimprimir_Z("A", "", 0, "N"), "movimiento"));
            Assert.Equal("P2,P1", Col(ln.Pedidos_sinimprimir_May_Men_Z("A", "", 0, "N"), "movimiento"));
            Assert.Equal("P2,P1", Col(ln.Pedidos_sinimprimir_Men_May_Z("A", "", 0, "N"), "movimiento"));
            // An order being certified on a handheld is not listed; a warehouse lists its aisles only.
            B.Ejecutar("INSERT INTO [pl].[tbl_TraspasosPedidosCertificadoM] (tpu_codigo_movimiento, tpu_tipo_movimiento, tpu_estado) VALUES ('P1', 'P', 'A')",
                "INSERT INTO [pl].[tbl_BodegaPasillo_Det] (bp_id_bodega_alterna, bp_pasillos) VALUES (7, 'B')");
            // P1's certification row has state 'A', which hides it from the list.
            Assert.Equal("P2", Col(ln.Pedidos_sinimprimir("", "", "", 0, "N"), "movimiento"));
            // Warehouse 7 owns aisle B only, and no unprinted order lies there.
            Assert.Empty(ln.Pedidos_sinimprimir("", "7", "", 0, "N").Rows);
        }

        [Fact(DisplayName = "PRINT-PICKLIST (pedidos)")]
        public void PRINT_PICKLIST_Pedidos()
        {
            var ln = new LN_Pedidos();
            // P2 has priority 0 and comes first; P4's aisle C is not printed.
            var una = ln.getPedidosImpresion("1");
            // A limit of 1 keeps the priority-0 order. The city is the locality name of P2,
            // GUAYAQUIL.
            Assert.Equal("P2|PARACETAMOL|A-01-01|BOTICA DOS|GUAYAQUIL", Unir(una.Rows.Cast<DataRow>().Single(), "PC_COD", "PR_NOMBRE", "UB_DETAL", "CLI_NOMBFAN", "CIUDAD"));
            // There is one row per order line: one for P2 and two for P1.
            Assert.Equal("P2,P1,P1", Col(ln.getPedidosImpresion("10")));
            // A limit that is not a number returns no rows.
            Assert.Empty(ln.getPedidosImpresion("x").Rows);
            // Reprint: only orders already printed.
            var otra = ln.getPedidosImpresion_movimientos("'P3','P1'", "P");
            // Of the two movements asked for, only P3 has been printed. Its dispatch hour comes
            // from zone 1's PEDIDOSHORADET row.
            Assert.Equal("P3|VITAMINA C|18:00", Unir(otra.Rows.Cast<DataRow>().Single(), "PC_COD", "PR_NOMBRE", "HORADESPACHO"));
        }

        [Fact(DisplayName = "PICK-MONITOR")]
        public void PICK_MONITOR()
        {
            var ped = new LN_Pedidos();
            // The condition text carries its own ORDER BY, since it is appended as given.
            Assert.Equal("P1,P3", Col(ped.ObtenerPicking("", "P_TIPO = 'P' ORDER BY P_FOL"), "P_FOL"));
            // P1 and P3 both have PICKING rows for the same picker.
            Assert.Equal("P1,P3", Col(ped.ObtenerUltimosPicking("ana"), "P_FOL"));
            // Picker ana (aisle A, shelves 01-05): P1 picked (2 lines, 8 units), P2 still to pick; P3 is in aisle B.
            string[] columnas = { "us_login", "faltante", "procesados", "NoItems", "NoArticulos" };
            Assert.Equal("ana|1|1|2|8", Unir(ped.Picking_Pendientes("", Semana, Hoy, "", "", "").Rows.Cast<DataRow>().Single(), columnas));
            // No order falls in that year's range, so the summary is empty.
            Assert.Empty(ped.Picking_Pendientes("", "2019-01-01", "2019-12-31", "", "", "").Rows);

            const string cab = "INSERT INTO TRASPASOCAB (TR_FOL, TR_TIPOMOV, TR_FECEM, TR_ESTADO, TR_ESTCONF, TR_REGIONUBICACION, TR_TIPOORG) VALUES ";
            // Type TF is set up with origin PF. T1 (TA, 4 units) is picked and T2 (TF, 9 units) is
            // not.
            B.Ejecutar("INSERT INTO PL_PAR_AmbienteEmpresa (parm_tipo_movimiento, parm_movimiento, parm_estado, parm_tipo_origen) VALUES ('TF', 'TRASPASOS', 'A', 'PF')", cab + "('T1', 'TA', '" + Ayer + "', 'A', 'N', 'A', 'BO')",
                cab + "('T2', 'TF', '" + Ayer + "', 'A', 'N', 'A', 'BO')", "INSERT INTO TRASPASODET (TR_FOL, TR_TIPOMOV, PR_COD, UB_ID, TRD_CAND) VALUES ('T1', 'TA', 'A1', 10, 4)",
                "INSERT INTO TRASPASODET (TR_FOL, TR_TIPOMOV, PR_COD, UB_ID, TRD_CAND) VALUES ('T2', 'TF', 'A1', 10, 9)", "INSERT INTO PICKING (P_FOL, P_TIPO, US_LOGIN) VALUES ('T1', 'TA', 'ana')");
            // Transfers of a type set up with origin PF are not counted.
            Assert.Equal("ana|0|1|1|4", Unir(new LN_Traspasos().Picking_Pendientes("", Semana, Hoy, "", "", "").Rows.Cast<DataRow>().Single(), columnas));

            var art = new LN_Articulos();
            B.Ejecutar("INSERT INTO PL_IncentivosPicking (pip_numero_movimiento, pip_tipo_movimiento, pip_codigo_articulo, pip_codigo_barra_articulo, pip_total_errores) VALUES ('P1', 'P', 'A1', '7861', 2)");
            Assert.Equal("2", Col(art.obtenerIncentivoPicking("P1", "P"), "pip_total_errores"));
            var estructura = art.obtenerIncentivoPicking("", "P");
            Assert.Empty(estructura.Rows);
            // An empty movement code still returns the 11-column structure.
            Assert.Equal(11, estructura.Columns.Count);
        }

        [Fact(DisplayName = "PICK-STATE")]
        public void PICK_STATE()
        {
            var art = new LN_Articulos();
            B.Ejecutar("INSERT INTO TRASPASOCAB (TR_FOL, TR_TIPOMOV, TR_ESTADO, TR_ESTCONF) VALUES ('T1', 'TA', 'A', 'N')");
            // The state change reads a movement number and type from each row; here it closes an
            // order and a transfer.
            var movimientos = new DataTable();
            movimientos.Columns.Add("Numero");
            movimientos.Columns.Add("tipo");
            movimientos.Rows.Add("P1", "P");
            movimientos.Rows.Add("T1", "TA");
            Assert.Equal("OK", art.actualizarEstado(movimientos));
            Assert.Equal("C|C", V("SELECT c.ESTADO || '|' || t.TR_ESTADO FROM PEDIDO_CAB c, TRASPASOCAB t WHERE c.PC_COD = 'P1' AND t.TR_FOL = 'T1'"));

            // Back to pending: the picking rows go and the order is open again.
            movimientos.Columns[0].ColumnName = "P_FOL";
            movimientos.Columns[1].ColumnName = "P_TIPO";
            movimientos.Rows.RemoveAt(1);
            Assert.Equal("OK", art.cambiarEstadoPT(movimientos));
            Assert.Equal("A|0", V("SELECT ESTADO || '|' || (SELECT count(*) FROM PICKING WHERE P_FOL = 'P1') FROM PEDIDO_CAB WHERE PC_COD = 'P1'"));

            // Lock on one workstation; another sees who holds it; closing is allowed from any.
            Assert.Equal("OK", art.actualizarEstadoAperturaMovimiento("ana", "10.0.0.1", "A", "P3", "P"));
            // The holder's machine and login come back in the message, which starts with a space.
            Assert.Equal(" El movimiento ya se encuentra abierto en la máquina 10.0.0.1 del usuario ana", art.actualizarEstadoAperturaMovimiento("eva", "10.0.0.2", "A", "P3", "P"));
            // The user already holding the lock can open it again without error.
            Assert.Equal("OK", art.actualizarEstadoAperturaMovimiento("ana", "10.0.0.1", "A", "P3", "P"));
            // Closing is allowed from another machine and records the closing user.
            Assert.Equal("OK", art.actualizarEstadoAperturaMovimiento("eva", "10.0.0.2", "C", "P3", "P"));
            Assert.Equal("C|eva", V("SELECT pkg_estado_apertura || '|' || pkg_usuario_apertura FROM PICKING WHERE P_FOL = 'P3'"));
            // P2 has no PICKING row, so there is nothing to lock.
            Assert.Equal("El movimiento no existe.", art.actualizarEstadoAperturaMovimiento("eva", "10.0.0.2", "A", "P2", "P"));
        }

        [Fact(DisplayName = "CERT-MOBILE")]
        public void CERT_MOBILE()
        {
            var contenedor = new DataTable();
            foreach (string c in "tcm_codigo_movimiento,tcm_tipo_movimiento,tcm_contenedor_articulo,tcm_codigo_articulo,tcm_cantidad".Split(',')) contenedor.Columns.Add(c);
            contenedor.Rows.Add("P1", "P", "CAJA1", "A1", 5);
            // Container rows are stored per container, movement and article.
            Assert.Equal("OK", new LN_Articulos().guardarTablaContenedor(contenedor));
            Assert.Equal("5", V("SELECT tcm_cantidad FROM [pl].[tbl_ContenedorArticulosCertificadoMovil] WHERE tcm_contenedor_articulo = 'CAJA1'"));

            // A new certification is written as given; with the rows already there ("Ex") it is marked certified with its time.
            var tras = new LN_Traspasos();
            // The certificate table is keyed on movement code and type.
            var certificado = T(B, "[pl].[tbl_TraspasosPedidosCertificadoM]", "tpu_codigo_movimiento,tpu_tipo_movimiento",
                "tpu_codigo_movimiento", "P2", "tpu_tipo_movimiento", "P", "tpu_usuario", "ana", "tpu_estado", "A");
            // An empty clone as the second table means no row exists yet, so the row is inserted
            // as given.
            Assert.Equal("OK", tras.ModificarPedidoTraspasoM(certificado, certificado.Clone(), ""));
            // ifnull shows an empty time while none is recorded.
            const string estado = "SELECT tpu_estado || '|' || ifnull(tpu_tiempo_certificado, '') FROM [pl].[tbl_TraspasosPedidosCertificadoM] WHERE tpu_codigo_movimiento = 'P2'";
            Assert.Equal("A|", V(estado));
            // Passing the same table as the existing rows, with a time, closes it as 'C' and
            // stores the time.
            Assert.Equal("OK", tras.ModificarPedidoTraspasoM(certificado, certificado, "00:04:10"));
            Assert.Equal("C|00:04:10", V(estado));
        }

        [Fact(DisplayName = "EXP-LABEL")]
        public void EXP_LABEL()
        {
            var art = new LN_Articulos();
            var usuario = B.Consulta("SELECT * FROM USUARIO WHERE US_LOGIN = 'ana'");
            // The user row is changed in place to turn on express certification of type P.
            Assert.Equal("OK", art.expr_guardarConfiguracion(Con(usuario, "USUARIO", "US_LOGIN", usuario.Rows[0], "us_certificador_express", "S", "us_tipo_express", "P")));
            // The express check returns flag and type joined, "S|P" for the configured login and
            // "N|N" for an unknown one. The mobile check returns a single flag.
            Assert.Equal("S|P|N|N|S|N", string.Join("|", art.expr_VerificarUsuarioExpress("ana"), art.expr_VerificarUsuarioExpress("nadie"),
                art.expr_VerificarUsuarioMovil("ana"), art.expr_VerificarUsuarioMovil("nadie")));

            Assert.Equal("C1", Col(art.expr_ObtenerMovimiento("P1", "PEDIDO"), "COD_CLI"));
            // Only the PEDIDO kind is looked up here; any other kind gives no rows.
            Assert.Empty(art.expr_ObtenerMovimiento("P1", "OTRO").Rows);
            Func<DataTable> etiqueta = () => T(B, "PL_MovimientosCertificadoExpress", "mex_numero_movimiento,mex_tipo_movimiento",
                "mex_numero_movimiento", "P3", "mex_tipo_movimiento", "P", "mex_usuario_impresion", "ana");
            // Each call builds a new Added row for P3 of type P.
            Assert.Equal("OK", art.expr_guardarImpresionEtiqueta(etiqueta()));
            Assert.Equal("ana", Col(art.expr_ObtenerMovimientoReimprimir("P3", "P"), "mex_usuario_impresion"));
            // The reprint lookup matches the type too, so TA finds nothing.
            Assert.Empty(art.expr_ObtenerMovimientoReimprimir("P3", "TA").Rows);
            // A second print of the same movement breaks the key: the message comes back.
            Assert.NotEqual("OK", art.expr_guardarImpresionEtiqueta(etiqueta()));
        }

        [Fact(DisplayName = "EXP-CERTIFY")]
        public void EXP_CERTIFY()
        {
            const string mex = "INSERT INTO PL_MovimientosCertificadoExpress (mex_numero_movimiento, mex_tipo_movimiento, mex_usuario_impresion) VALUES ";
            // Three printed movements share one printing user: order P3, transfer T1 and
            // consumption order O1. None of them is confirmed.
            B.Ejecutar(mex + "('P3', 'P', 'ana')", mex + "('T1', 'TA', 'ana')", mex + "('O1', 'OCI', 'ana')",
                "INSERT INTO TRASPASOCAB (TR_FOL, TR_TIPOMOV, TR_FECEM, TR_ESTADO, TR_ESTCONF, TR_USUD, ID_ZONA) VALUES ('T1', 'TA', '" + Ayer + "', 'C', 'N', 'disp', 1)",
                "INSERT INTO TRASPASODET (TR_FOL, TR_TIPOMOV, PR_COD, PR_CODB, UB_ID, TRD_CAND, TRD_CODL) VALUES ('T1', 'TA', 'A1', '7861', 10, 6, 1)",
                "INSERT INTO [pl].[tbl_ordenconsumoCab] (oco_NUMERO_ORDEN, oco_TIPO_ORDEN, oco_FECHA_INGRESO, oco_USUARIO_INGRESO, oco_IMPRESO, oco_ESTADO, oco_zona) VALUES ('O1', 'OCI', '" + Ayer + "', 'eva', 'C', 'N', 2)",
                "INSERT INTO [pl].[tbl_ordenconsumoDet] (ocd_NUMERO_ORDEN, ocd_TIPO_ORDEN, ocd_SECUENCIAL, ocd_CODIGO_PRODUCTO, ocd_UB_ID, ocd_CANTIDAD_ENVIADA, ocd_valor_pos) VALUES ('O1', 'OCI', 1, 'A2', 11, 25, 12)");
            var art = new LN_Articulos();
            // Printed by ana and not confirmed, sorted by number; consumption orders count sent units in POS boxes (25 / 12).
            Assert.Equal("O1|OCI|2,P3|P|4,T1|TA|6", string.Join(",", art.expr_obtenerMovimientosCertificar("ana").Rows.Cast<DataRow>().Select(r => Unir(r, "movimiento", "tipo", "cantidad"))));
            // Only movements printed by the given user are listed.
            Assert.Empty(art.expr_obtenerMovimientosCertificar("eva").Rows);

            // The entering user comes from EASY's order row, and the zone from P3's zone 1.
            Assert.Equal("dig|VITAMINA C|7863|4|NORTE", Unir(art.expr_obtenerPedidoCertificar("P3").Rows[0], "usuariod", "articulo", "codBarra", "COriginal", "z_desc"));
            Assert.Equal("disp|A-01-01|6", Unir(art.expr_obtenerTraspasoCertificar("T1", "TA").Rows[0], "usuariod", "UB_DETAL", "COriginal"));
            // The 25 units sent at 12 per POS box count as 2.
            Assert.Equal("2|IBUPROFENO", Unir(art.expr_obtenerOrdenCertificar("O1", "OCI").Rows[0], "COriginal", "articulo"));
            // The order type must match, so OC finds nothing for an OCI order.
            Assert.Empty(art.expr_obtenerOrdenCertificar("O1", "OC").Rows);
        }
    }
}
