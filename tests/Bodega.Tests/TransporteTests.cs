/*
 * Checks the transport classes (LN_Zona, LN_Transporte, LN_Articulos, LN_GENERAL) against a small,
 * fixed set of rows, and shows the exact values their tables and "OK" or error strings must hold.
 * xUnit builds a new instance for each test, so the constructor wipes and reseeds the Bodega and
 * Easy databases before every test; counters, states and sheets changed by one test never reach
 * another. Each test then calls the business classes and reads the results back as strings through
 * Valor, Campos and Lista. Many assertions depend on the seeded counter values and states, so
 * changing the seed means recomputing those numbers.
 */
using System;
using System.Data;
using System.Linq;
using Bodega.LogicaNegocios;
using Xunit;

namespace Bodega.Tests
{
    /// <summary>
    /// Zones, deliveries, tracking, route sheets and their reports, localities (issue 10); transport masters, novelties,
    /// pouches, packs and carrier labels (issue 11). Route sheet 100 (open, owner 1, driver CH1) carries an order, a
    /// transfer, a consumption order, a manual guide and a pouch.
    /// </summary>
    public class TransporteTests
    {
        /// <summary>
        /// Deletes before inserting, so rows left by other test classes on shared tables
        /// (TRASPASOCAB, ZONA, tbl_localidad and others also seeded elsewhere) cannot change counts
        /// here.
        /// </summary>
        public TransporteTests()
        {
            // The table list is split on single spaces into one DELETE each, so a table name must
            // not contain a space; bracketed and three-part names work because they have none.
            Datos.Bodega.Ejecutar(("ZONA ETIQUETAS_GUIAS_ZONAS tbl_localidad trst_tipos ASIGNACION_ZONA_TRASPASOS CLIENTE DIR_CLI TRST_PROPIETARIOS " +
                "TRST_VEHICULOS TRST_CHOFERES TRST_GUIA TRST_GUIADET TRST_DATOSRUTA TRST_INGRESO_PDTR TRST_PAR_EstadoValijas PEDIDO_CAB TRASPASOCAB " +
                "CONTROL_TRST CONTROL_PED PICKING PL_PAR_AmbienteEmpresa PL_SolicitudDespacho CONTADORES tbl_novedades_cab tbl_novedades_det " +
                "PL_DevolucionFarmaciaRuta PL_GuiasEtiquetasImpresas PL_PAR_SecuencialEmpresaEnvio PL_Destino PL_Agencia PL_LocalidadDestino " +
                "[pl].[tbl_AdministracionPacksCab] [pl].[tbl_AdministracionPacksDet] [pl].[tbl_AdministracionContenedores] [pl].[tbl_AsignacionMovimientosPack] " +
                "[pl].[tbl_ControlDespachoPacks] farmaControlValijas.dbo.tbl_valija farmaControlValijas.dbo.tbl_envio_valija").Split(' ').Select(t => "DELETE FROM " + t).ToArray());
            // Each builder's statements run in list order on the Bodega connection. Sheet 100 is
            // open (state E) and carries five lines. CONTROL_TRST holds TF2 in transit (T) on no
            // sheet and pouch movement 900 still pointing at sheet 100. CONTADORES starts at 5,
            // 10, 500 and 41, and carrier 1's label range runs from 1000 to 2000 with its counter
            // at 1200. Later assertions derive their expected numbers from these values.
            foreach (var filas in new[] {
                TraspasosTests.Filas("ZONA", "ID_ZONA, Z_DESC", "1, 'NORTE'", "2, 'SUR'"), TraspasosTests.Filas("ETIQUETAS_GUIAS_ZONAS", "id_zona, estado", "1, 'ACTIVO'"),
                TraspasosTests.Filas("trst_tipos", "nombre, color", "'CAMION', 'ROJO'"),
                TraspasosTests.Filas("tbl_localidad", "id, nombre, id_zona, estado, hora_picking, des_codigo, t_lunes", "10, 'QUITO', 1, 'ACTIVO', '08:00', 5, 'CAMION'",
                    "11, 'IBARRA', 1, 'ACTIVO', '09:30', NULL, NULL", "12, 'TULCAN', 1, 'ACTIVO', '08:00', NULL, NULL", "13, 'LOJA', 2, 'INACTIVO', '07:00', NULL, NULL",
                    "14, 'CUENCA', 2, 'ACTIVO', '10:00', NULL, NULL"),
                TraspasosTests.Filas("ASIGNACION_ZONA_TRASPASOS", "AZT_OFICINA, AZT_NOMBRE, AZT_ZONA, AZT_DIRECCION1, ofi_empresa, id_localidad",
                    "'F01', 'FARMACIA CENTRO', 1, 'AV AMAZONAS', 'FAR', 10", "'F02', 'FARMACIA SUR', 2, 'AV LOJA', 'FAR', 13"),
                TraspasosTests.Filas("CLIENTE", "COD_CLI, CLI_RAZON, CLI_NOMBFAN", "'C1', 'CLIENTE UNO', 'FANTASIA UNO'"),
                TraspasosTests.Filas("DIR_CLI", "COD_CLI, ID_DIR, DIR_DETALL, DIR_CIUDAD, DIR_TELFCTO, ID_ZONA", "'C1', 1, 'CALLE 1', 'QUITO', '022222', 1"),
                TraspasosTests.Filas("TRST_PROPIETARIOS", "p_cod, p_nombre, estado, pro_imprime_etiqueta", "1, 'TRANSANDES', 'ACTIVO', 'S'", "2, 'OTRO', 'INACTIVO', 'N'"),
                TraspasosTests.Filas("TRST_VEHICULOS", "v_cod, v_placa, p_cod", "7, 'PBA-123', 1"), TraspasosTests.Filas("TRST_CHOFERES", "chf_cod, p_cod, chf_nombre", "'CH1', 1, 'JUAN PEREZ'"),
                TraspasosTests.Filas("TRST_GUIA", "G_COD, G_FECHA, V_COD, CHF_COD, G_ESTADO, tg_fecha_apertura_cierre", "100, '2024-03-05 10:00:00', 7, 'CH1', 'E', '2024-03-05 11:00:00'"),
                TraspasosTests.Filas("TRST_GUIADET", "G_COD, TRST_MOV, TRST_TRANSACCION, impreso", "100, 'P1', 'P', 'S'", "100, 'TF1', 'TA', NULL", "100, 'OC1', 'OC', NULL",
                    "100, 'EM1', 'EM', NULL", "100, '900', 'VF', NULL"),
                TraspasosTests.Filas("PEDIDO_CAB", "PC_COD, PC_FECELAB, COD_CLI, PC_DIRCOD, P_ZONA, P_IDLOCALIDAD", "'P1', '2024-03-04 09:00:00', 'C1', 1, 1, 10"),
                TraspasosTests.Filas("TRASPASOCAB", "TR_FOL, TR_TIPOMOV, TR_FECEM, ID_BODEGA, TR_NOMBODH, TR_DIRBODH, TR_CIUDAD, ID_ZONA, TR_IDLOCALIDAD",
                    "'TF1', 'TA', '2024-03-04 08:00:00', 'F01', 'FARMACIA CENTRO', 'AV AMAZONAS', 'QUITO', 1, 10", "'TF2', 'TA', NULL, 'F01', NULL, NULL, NULL, 1, NULL"),
                TraspasosTests.Filas("CONTROL_TRST", "TRST_MOV, TRST_TRANSACCION, TRST_ESTADO, TRST_FECHA, TRST_OBS, TRST_HOJA_RUTA", "'P1', 'P', 'T', '2024-03-05 10:30:00', NULL, NULL",
                    "'TF1', 'TA', 'T', GETDATE(), NULL, NULL", "'TF2', 'TA', 'T', GETDATE() - 1, NULL, NULL", "'P2', 'P', 'E', GETDATE(), NULL, NULL", "'900', 'VF', 'E', GETDATE(), 'VF55', 100"),
                TraspasosTests.Filas("CONTROL_PED", "PC_COD, FEC_INI", "'P1', '2024-03-04 12:00:00'"), TraspasosTests.Filas("PICKING", "P_FOL, US_LOGIN, P_FECHAINI, P_TIPO", "'P1', 'ana', '2024-03-04 10:00:00', 'P'"),
                TraspasosTests.Filas("PL_PAR_AmbienteEmpresa", "parm_tipo_movimiento, parm_movimiento, parm_estado, parm_tipo_origen", "'TA', 'TRASPASOS', 'A', 'PA'", "'P', 'PEDIDOS', 'A', 'P'"),
                TraspasosTests.Filas("PL_SolicitudDespacho", "psd_codigo, psd_tipo_documento, psd_tipo_solicitud, psd_codigo_destino, psd_nombre_destino", "'EM1', 'EM', 'O', 'X9', 'DESTINO MANUAL'"),
                TraspasosTests.Filas("TRST_DATOSRUTA", "codigo, numero_guia, tipo, fecha_hora, propietario, chofer, cliente, estado", "1, 100, 'SALIDA', '2024-03-05 12:00:00', 1, 'CH1', 'C1', 'ACTIVO'",
                    "2, 100, 'LLEGADA', '2024-03-05 15:00:00', 1, 'CH1', 'C1', 'ACTIVO'"),
                TraspasosTests.Filas("TRST_INGRESO_PDTR", "movimiento, tipo", "'P1', 'P'"),
                TraspasosTests.Filas("TRST_PAR_EstadoValijas", "ev_codigoEstadoV, ev_nombreEstadoV, ev_estadoV", "1, 'ENVIADA', 'ACTIVO'", "2, 'PERDIDA', 'INACTIVO'"),
                TraspasosTests.Filas("CONTADORES", "NombreTabla, Tipo, Contador", "'TRST_DATOSRUTA', 'TRST_DATOSRUTA', 5", "'tblnovedades', 'NOVEDADES', 10",
                    "'PL_GuiasEtiquetasImpresas', 'IMPRIMIR_GUIAS', 500", "'PL_PAR_SecuencialEmpresaEnvio', 'Secuencial', 41"),
                TraspasosTests.Filas("PL_DevolucionFarmaciaRuta", "pdf_id_devolucion_farmacia, pdf_id_devolucion, pdf_id_oficina, pdf_id_sucursal, pdf_id_bodega, pdf_id_causa, pdf_id_tipo_movimiento, " +
                    "pdf_estado_transporte, pdf_num_guia", "1, 7, 'F01', '001', 'B1', 'CA', 'DF', 'CREADO', 0", "2, 8, 'F01', '001', 'B1', 'CA', 'DF', 'IMPRESO', 100"),
                TraspasosTests.Filas("PL_GuiasEtiquetasImpresas", "gim_codigo, gim_secuencial, p_cod, G_COD, gim_numero_movimiento, gim_tipo_movimiento, gim_id_cliente, gim_usuario_modifica, gim_id_localidad",
                    "499, 1100, 1, 100, '900', 'VF', 'F01', 'VF552024', 10"),
                TraspasosTests.Filas("PL_PAR_SecuencialEmpresaEnvio", "sec_codigo, p_cod, sec_fecha_inicio, sec_fecha_fin, sec_rango_inicial, sec_rango_final, sec_contador, sec_numero_etiquetas, " +
                    "sec_centro_costo_externo, sec_estado", "1, 1, '2024-01-01', '2024-12-31', 1000, 2000, 1200, 2, 'CC-EXT', 'A'"),
                TraspasosTests.Filas("PL_Agencia", "ag_codigo, ag_nombre", "3, 'AGENCIA QUITO'"), TraspasosTests.Filas("PL_Destino", "des_codigo, des_nombre, ag_codigo", "5, 'DESTINO NORTE', 3"),
                TraspasosTests.Filas("PL_LocalidadDestino", "ld_id_localidad, ld_id_destino, ld_id_propietario, ld_nombre_corto", "10, 5, 1, 'UIO'"),
                TraspasosTests.Filas("[pl].[tbl_AdministracionContenedores]", "tac_id, tac_codigo_contenedor, tac_estado_contenedor", "3, 'C-1', 'D'"),
                TraspasosTests.Filas("farmaControlValijas.dbo.tbl_valija", "id_valija, id_farmacia", "55, 'F01'"), TraspasosTests.Filas("farmaControlValijas.dbo.tbl_envio_valija", "id_envio_valija, id_valija", "900, 55") })
                Datos.Bodega.Ejecutar(filas);
            // The Easy side holds the data that the transport queries join across databases:
            // consumption orders, offices, cost centres, invoices and pharmacy returns.
            Datos.Easy.Ejecutar("DELETE FROM tbl_ordenconsumo", "DELETE FROM Oficina", "DELETE FROM EasyContabilidad.dbo.CTCOSTO", "DELETE FROM tbl_maestrofact",
                "DELETE FROM tbl_maestromovinvent", "DELETE FROM PV_CAB_DEVFARMACIAS");
            // OC1's cost centre CC1 maps to office F01 in CTCOSTO, which is how the office lookups
            // reach the consumption order. The credit note stores its invoice series in
            // NombreTransporte, and return 7 points to document DV7, whose inventory movement
            // carries series 001-003-4.
            foreach (var filas in new[] {
                TraspasosTests.Filas("tbl_ordenconsumo", "numero_orden, estado, centro_gestion, cajas, fundas, pacas, zona, ciudad, nombre_oficina", "'OC1', 'DESPACHADO', 'CC1', 1, 2, 0, 1, 'QUITO', 'FARMACIA CENTRO'"),
                TraspasosTests.Filas("Oficina", "Oficina, Direccion1, Telefono1, Telefono2", "'F01', 'AV AMAZONAS', '099', '12'"),
                TraspasosTests.Filas("EasyContabilidad.dbo.CTCOSTO", "ctcosto, oficina, descripcion", "'CC1', 'F01', 'CENTRO F01'"),
                TraspasosTests.Filas("tbl_maestrofact", "Serie_Factura, tipo_documento, oficina, numeropedido, NombreTransporte, totalfactura", "'001-001-1', 'F', '001', 'PED1', NULL, 50",
                    "'001-002-9', 'D', '001', NULL, '001-001-1', 20"),
                TraspasosTests.Filas("tbl_maestromovinvent", "numero_doc_inv, Serie_Factura, fecha_mov", "'DV7', '001-003-4', '2024-03-06'"),
                TraspasosTests.Filas("PV_CAB_DEVFARMACIAS", "IDDEVOLUCIONES, IDBODEGA, NOMBRE_OFICINA, NUMERO_FACTURA, FECHA_DEVOLUCION, estado", "7, 'F01', 'FARMACIA CENTRO', 'DV7', '2024-03-05', 'RETIRADO'") })
                Datos.Easy.Ejecutar(filas);
        }

        /// <summary>
        /// Returns the first column of the first row as text. A query with no rows throws on
        /// Rows[0], and a NULL comes back as "" because Convert.ToString turns DBNull into an empty
        /// string.
        /// </summary>
        private static string Valor(string sql)
        {
            return Convert.ToString(Datos.Bodega.Consulta(sql).Rows[0][0]);
        }

        /// <summary>
        /// Splits the column list on spaces and joins the values with '|'; for example "movimiento
        /// v_placa selected" on order P1's row gives "P1|PBA-123|0". NULL cells become empty
        /// fields.
        /// </summary>
        private static string Campos(DataRow fila, string columnas)
        {
            return string.Join("|", columnas.Split(' ').Select(c => Convert.ToString(fila[c])));
        }

        /// <summary>The rows' values of the columns ("a|b"), sorted, joined by commas.</summary>
        private static string Lista(DataTable t, string columnas)
        {
            return string.Join(",", t.Rows.Cast<DataRow>().Select(r => Campos(r, columnas)).OrderBy(x => x, StringComparer.Ordinal));
        }

        [Fact(DisplayName = "ZONE")]
        public void ZONE()
        {
            // The ObtenerZona and ObtenerZonasOficinas calls take a TOP clause and a filter as raw
            // SQL fragments, and "" means neither.
            var z = new LN_Zona();
            Assert.Single(z.ObtenerZona("TOP 1", "").Rows);
            Assert.Equal("SUR", z.ObtenerZona("", "ID_ZONA = 2").Rows[0]["Z_DESC"]);
            Assert.Equal("F02", z.ObtenerZonasOficinas("", "AZT_ZONA = 2").Rows[0]["AZT_OFICINA"]);
            // A zone is selected for label guides while it has an active ETIQUETAS_GUIAS_ZONAS row.
            Assert.Equal(new[] { true, false }, z.ObtenerZonaGuias_etiquetas("").Rows.Cast<DataRow>().OrderBy(r => r["ID_ZONA"]).Select(r => Convert.ToBoolean(r["selected"])));
            // Lowercase "centro" is expected to find office F01, named FARMACIA CENTRO; the third
            // argument, "2", instead selects by zone and finds F02.
            Assert.Equal("F01", Lista(z.ObtenerOficinas("", "centro", ""), "AZT_OFICINA"));
            Assert.Equal("F02", Lista(z.ObtenerOficinas("", "", "2"), "AZT_OFICINA"));
            // NOMBRE comes from CLI_RAZON, not from the fantasy name.
            Assert.Equal("CLIENTE UNO|CALLE 1", Lista(z.ObtenerClientes("C", "", "1"), "NOMBRE DIRECCION"));
        }

        [Fact(DisplayName = "DLV-CONFIRM")]
        public void DLV_CONFIRM()
        {
            var z = new LN_Zona();
            // Order P1 is offered for client C1 with the sheet's plate, and selected is 0 until a
            // delivery is recorded.
            Assert.Equal("P1|PBA-123|0", Lista(z.PedidosTransporte("C1"), "movimiento v_placa selected"));
            // The office's transfers and its consumption orders (cost centre of the office in EASY).
            Assert.Equal("OC1,TF1", Lista(z.TraspasosTransporte("F01"), "movimiento"));

            var detalle = new LN_Articulos().GuiaDet("", "100");
            // Keys the detail on sheet, movement and transaction, the three columns that identify
            // a sheet line, and then stamps P1's arrival time on it before saving.
            detalle.PrimaryKey = new[] { detalle.Columns["G_COD"], detalle.Columns["TRST_MOV"], detalle.Columns["TRST_TRANSACCION"] };
            detalle.Rows.Cast<DataRow>().Single(r => (string)r["TRST_MOV"] == "P1")["fecha_hora_ingreso"] = new DateTime(2024, 3, 5, 14, 0, 0);
            // The -1 codigo is a placeholder: the saved route row is expected to take the next
            // value of the TRST_DATOSRUTA counter, 5 + 1 = 6.
            var ruta = Datos.Tabla("TRST_DATOSRUTA", "codigo numero_guia tipo fecha_hora propietario chofer cliente estado",
                new object[] { -1L, 100, "LLEGADA", "2024-03-05 14:00:00", 1, "CH1", "C1", "ACTIVO" });
            // After the save, the counter reads 6, row 6 is the new arrival, and P1 shows as
            // selected (1) for the client.
            Assert.Equal("OK", z.GrabarGuiaTransporte(detalle, ruta));
            Assert.Equal("6", Valor("select Contador from CONTADORES where NombreTabla = 'TRST_DATOSRUTA'"));
            Assert.Equal("LLEGADA", Valor("select tipo from TRST_DATOSRUTA where codigo = 6"));
            Assert.Equal("1", Lista(z.PedidosTransporte("C1"), "selected"));
        }

        [Fact(DisplayName = "MOV-TRACK")]
        public void MOV_TRACK()
        {
            var z = new LN_Zona();
            var t = new LN_Transporte();
            // The type is passed already quoted ("'P'"), as the query expects it.
            Assert.Equal("100|PBA-123|TRANSANDES|JUAN PEREZ", Lista(z.TraspasoPedido_Transporte("'P'", "P1"), "G_COD v_placa p_nombre chf_nombre"));
            Assert.Equal("100", t.getMovimientosTransporte("P", "P1").Rows[0]["MOVGUIADET"]);
            // A movement with a CONTROL_TRST row but no sheet line (P2) reports "S/G" instead of a
            // sheet number.
            Assert.Equal("S/G", t.getMovimientosTransporte("P", "P2").Rows[0]["MOVGUIADET"]);
            Assert.Single(t.getRecuperar_GuiaDet("TA", "TF1").Rows);
            Assert.Equal("T", t.getRecuperar_ControlTrst("TA", "TF1").Rows[0]["TRST_ESTADO"]);
            Assert.Single(t.getRecuperar_Controltrst("P2").Rows);
            var a = new LN_Articulos();
            // OC1 belongs to sheet 100 only when asked with its own type OC; with type P no line
            // matches and the result is "".
            Assert.Equal("100", a.obtenerNumeroHojaRuta("OC1", "OC"));
            Assert.Equal("", a.obtenerNumeroHojaRuta("OC1", "P"));
            // The timeline of an order: created, picked, dispatched, in transport, on the truck.
            var fechas = z.ObtenerFechasPedidoTraspasos("P1", "'P'");
            // Five named dates come back in this fixed order for an order that has picking and
            // dispatch rows (PICKING, CONTROL_PED).
            Assert.Equal("FechaCreacion FechaPicking FechaDespacho FechaTransporte FechaCamion", string.Join(" ", fechas.Rows.Cast<DataRow>().Select(r => r[0])));
            // The truck date is the sheet's tg_fecha_apertura_cierre (11:00), not its G_FECHA
            // (10:00).
            Assert.Equal(new DateTime(2024, 3, 5, 11, 0, 0), Convert.ToDateTime(fechas.Rows[4]["fecha"]));
            // Transfer TF1 has no PICKING or CONTROL_PED rows, so only three of the five dates
            // appear.
            Assert.Equal("FechaCamion,FechaCreacion,FechaTransporte", Lista(z.ObtenerFechasPedidoTraspasos("TF1", "'TA'"), "NombreFecha"));
        }

        [Fact(DisplayName = "RUTA-QUERY")]
        public void RUTA_QUERY()
        {
            var a = new LN_Articulos();
            // anio is expected to follow the current year, whatever the order's own date is.
            Assert.Equal("P1|FANTASIA UNO|" + DateTime.Now.Year, Lista(a.getGuia("P1", "P"), "movimiento cliente anio"));
            Assert.Equal("FARMACIA CENTRO", Lista(a.getGuia("TF1", "TA"), "cliente"));
            // For a consumption order, the client and address come from the office data.
            Assert.Equal("OC|FARMACIA CENTRO|AV AMAZONAS", Lista(a.getGuia("OC1", "OC"), "tipo cliente direccion"));
            Assert.Equal("E", a.GuiaCab("", "100").Rows[0]["G_ESTADO"]);
            Assert.Equal(5, a.GuiaDet("", "100").Rows.Count);
            // P1 is left out because its line is marked impreso = 'S'; the other four lines have
            // NULL.
            Assert.Equal("900,EM1,OC1,TF1", Lista(a.obtenerMovimientosSinImprimir("100"), "TRST_MOV"));
        }

        [Fact(DisplayName = "RUTA-MANAGE")]
        public void RUTA_MANAGE()
        {
            var a = new LN_Articulos();
            // Creates a new sheet in state T; its G_COD is read back as the highest one, since the
            // call returns only "OK".
            Assert.Equal("OK", a.guardarTRST_GUIA("2024-03-06 08:00:00", "7", "CH1", "1200", "0", "RUTA NORTE", "PBA-123", "T", "C", "ana"));
            string hoja = Valor("select max(G_COD) from TRST_GUIA");
            Assert.Equal("T|PBA-123|ana", Lista(a.GuiaCab("", hoja), "G_ESTADO G_PLACA tg_usuario_apertura_cierre"));
            // Adds a TF2 line directly, so the next save can show that old lines are dropped.
            Datos.Bodega.Ejecutar("INSERT INTO TRST_GUIADET (G_COD, TRST_MOV, TRST_TRANSACCION) VALUES (" + hoja + ", 'TF2', 'TA')");
            // The sheet's lines are written anew, and only its movements go to transport state T.
            var lineas = Datos.Tabla("TRST_GUIADET", "G_COD TRST_MOV TRST_TRANSACCION", new object[] { int.Parse(hoja), "P2", "P" });
            // After the save the sheet holds only P2: the TF2 line is gone. P2's control row reads
            // T with TRST_CAMESTADO 0, while pouch 900, on sheet 100 and absent from these lines,
            // stays at E.
            Assert.Equal("OK", new LN_GENERAL().GuardarGuia(lineas));
            Assert.Equal("P2", Lista(a.GuiaDet("", hoja), "TRST_MOV"));
            Assert.Equal("T|0", Valor("select TRST_ESTADO || '|' || TRST_CAMESTADO from CONTROL_TRST where TRST_MOV = 'P2'"));
            Assert.Equal("E", Valor("select TRST_ESTADO from CONTROL_TRST where TRST_MOV = '900'"));

            // Opening sets G_ESTADO to E and records the user and the machine address.
            Assert.Equal("OK", a.abrirHojaRuta("eva", "2024-03-06 09:00:00", "10.0.0.1", hoja));
            Assert.Equal("E|eva|10.0.0.1", Lista(a.GuiaCab("", hoja), "G_ESTADO tg_usuario_apertura_cierre tg_ip_maquina_uso"));
            // Closing writes the date only when told "OK".
            Assert.Equal("OK", a.ActualizarGuia("A", "luis", "2024-03-06 18:00:00", "10.0.0.2", hoja, "NO"));
            // With "NO", the state and user are updated, but the stored date is still the opening
            // time written by abrirHojaRuta.
            Assert.Equal("A|luis|2024-03-06 09:00:00", Valor("select tg_estado_apertura || '|' || tg_usuario_apertura_cierre || '|' || tg_fecha_apertura_cierre from TRST_GUIA where G_COD = " + hoja));
            Assert.Equal("OK", a.ActualizarGuia("C", "luis", "2024-03-06 18:00:00", "10.0.0.2", hoja, "OK"));
            Assert.Equal("C|2024-03-06 18:00:00", Valor("select tg_estado_apertura || '|' || tg_fecha_apertura_cierre from TRST_GUIA where G_COD = " + hoja));
        }

        [Fact(DisplayName = "RUTA-REMOVE")]
        public void RUTA_REMOVE()
        {
            var t = new LN_Transporte();
            // Movements in transit (T) of the zone in the last 60 days that no sheet carries.
            Assert.Equal("TF2", Lista(t.getGuiaCero("1"), "TRST_MOV"));
            // The movement list is accepted both quoted ("'P1'") and bare ("TF1").
            Assert.Equal("OK", t.getEliminar_GuiaDet(100, "'P1'", "P"));
            Assert.Equal("OK", t.getEliminar_GuiaDet(100, "TF1", "TA"));
            Assert.Equal("900,EM1,OC1", Lista(new LN_Articulos().GuiaDet("", "100"), "TRST_MOV"));
            // Removing a movement from the sheet returns its control state from T to E.
            Assert.Equal("E,E", Lista(Datos.Bodega.Consulta("select TRST_ESTADO from CONTROL_TRST where TRST_MOV in ('P1', 'TF1')"), "TRST_ESTADO"));
            Assert.Equal("OK", new LN_Articulos().trans_EliminarMovimiento("P1", "P"));
            // The single TRST_INGRESO_PDTR row, for P1, is expected to be gone.
            Assert.Equal("0", Valor("select count(*) from TRST_INGRESO_PDTR"));
        }

        [Fact(DisplayName = "ROUTE-REPORTS")]
        public void ROUTE_REPORTS()
        {
            var a = new LN_Articulos();
            // Sheet 100's five movements all fall in the month range, the pouch included.
            var reporte = a.obtenerReporteGuias("", "", "2024-03-01", "2024-03-31 23:59");
            Assert.Equal("900,EM1,OC1,P1,TF1", Lista(reporte, "N_Movimiento"));
            var pouch = reporte.Rows.Cast<DataRow>().Single(r => (string)r["Tipo"] == "VF");
            // The pouch row resolves its client F01 through envio 900 → pouch 55 → pharmacy. Open
            // state E is shown as ABIERTA, and the date and hour come back as separately formatted
            // strings.
            Assert.Equal("F01|NORTE|ABIERTA|2024/03/05|10:00:00", Campos(pouch, "IdentificadorCliente NombreZona estado_guia fecha_creacion Hora_creacion"));
            Assert.Equal(5, a.obtenerReporteGuias("CH1", "E", "2024-03-01", "2024-03-31").Rows.Count);
            // The sheet is in state E, so filtering by C returns nothing.
            Assert.Empty(a.obtenerReporteGuias("CH1", "C", "2024-03-01", "2024-03-31").Rows);
            // The LLEGADA and SALIDA rows of sheet 100 merge into one report row, whose
            // fecha_llegada is the 15:00 arrival.
            var llegada = new LN_Transporte().getReporteRutaTransporte("1", "2024-03-05", "2024-03-05", "C1");
            Assert.Equal("100|LLEGADA|SALIDA", Lista(llegada, "numero_guia llegada salida"));
            Assert.Equal(new DateTime(2024, 3, 5, 15, 0, 0), Convert.ToDateTime(llegada.Rows[0]["fecha_llegada"]));
            Assert.Equal(2, a.GuiaDatosRuta("", "numero_guia = 100").Rows.Count);
        }

        [Fact(DisplayName = "LOC-ORDER")]
        public void LOC_ORDER()
        {
            var t = new LN_Transporte();
            // Localities 10, 11 and 12 are in zone 1; 13 and 14 are in zone 2.
            Assert.Equal(3, t.getLocalidad("", "id_zona = 1").Rows.Count);
            Assert.Equal("ROJO", t.getTipoTransporte("TOP 1", "").Rows[0]["color"]);
            // Names are matched by prefix text. c_lunes shows ROJO because locality 10's t_lunes
            // names the CAMION type, and c_martes is empty because its column is NULL.
            Assert.Equal("NORTE|ROJO|", Lista(t.getdatoslocalida("QUI", "NOR", "ACTIVO"), "Z_DESC c_lunes c_martes"));

            // Picking order: active localities numbered by their picking hour, the same hour the same number.
            var a = new LN_Articulos();
            Func<string> orden = () => string.Join(",", Datos.Bodega.Consulta("select loc_orden_picking from tbl_localidad order by id").Rows.Cast<DataRow>().Select(r => Convert.ToString(r[0])));
            Assert.Equal("OK", a.loc_ActualizarOrdenPicking());
            // Active hours 08:00, 09:30, 08:00 and 10:00 rank densely as 1, 2, 1 and 3; inactive
            // locality 13 gets no number.
            Assert.Equal("1,2,1,,3", orden());
            // Both zone-2 localities are expected to take 07:30, so active locality 14 becomes
            // first (1), the two 08:00 localities become 2 and 09:30 becomes 3; inactive 13 keeps
            // its new hour but no number.
            Assert.Equal("OK", a.loc_ActualizarOrdenPicking("2", "07:30"));
            Assert.Equal("2,3,2,,1", orden());
            Assert.Equal("07:30", Valor("select hora_picking from tbl_localidad where id = 13"));

            Assert.Equal("OK", a.ordenGuiasHojaRuta_Clientes(Datos.Tabla("c", "ORDEN ID_DIR CODIGO ID_ZONA", new object[] { 3, 1, "C1", 1 })));
            Assert.Equal("OK", a.ordenGuiasHojaRuta_Oficinas(Datos.Tabla("o", "ORDEN CODIGO NOMBRE", new object[] { 4, "F01", "FARMACIA CENTRO" })));
            Assert.Equal("OK", a.ordenGuiasHojaRuta_Localidad(Datos.Tabla("l", "ORDEN CODIGO", new object[] { 5, 11 })));
            // Each ORDEN value lands in its own column: the client address, the office and the
            // locality.
            Assert.Equal("3|4|5", Valor("select (select dc_order_hoja_ruta from DIR_CLI) || '|' || (select azt_orden_hoja_ruta from ASIGNACION_ZONA_TRASPASOS where AZT_OFICINA = 'F01') || '|' || (select loc_orden_hoja_ruta from tbl_localidad where id = 11)"));
        }
        [Fact(DisplayName = "TRP-MASTER")]
        public void TRP_MASTER()
        {
            var t = new LN_Transporte();
            Assert.Equal("PBA-123", t.getVehiculo("", "p_cod = 1").Rows[0]["v_placa"]);
            Assert.Equal("JUAN PEREZ", t.getChofer("TOP 1", "").Rows[0]["chf_nombre"]);
            Assert.Equal("TRANSANDES", Lista(t.getPropietario("", "estado = 'ACTIVO'"), "p_nombre"));
            // The pouch states: the [TODOS] choice first, then the active ones.
            Assert.Equal("[TODOS]", t.getEstadosValijas().Rows[0]["ev_nombreEstadoV"]);
            Assert.Equal("ENVIADA,[TODOS]", Lista(t.getEstadosValijas(), "ev_nombreEstadoV"));
        }

        [Fact(DisplayName = "TRP-NOVELTY")]
        public void TRP_NOVELTY()
        {
            var t = new LN_Transporte();
            // Built through a Func so that each save receives fresh tables in the same state;
            // codigo 0 is replaced by the counter.
            Func<DataTable> cab = () => Datos.Tabla("tbl_novedades_cab", "codigo fecha cliente p_cod chf_cod", new object[] { 0L, new DateTime(2024, 3, 6), "C1", 1, "CH1" });
            Func<DataTable> det = () => Datos.Tabla("tbl_novedades_det", "codigo item novedad serie_factura", new object[] { 0L, 1, "CAJA ROTA", "001-001-1" }, new object[] { 0L, 2, "FALTANTE", "" });
            // Header and lines take the next number of the novelties counter.
            Assert.Equal("OK", t.Grabar_Novedades(cab(), det()));
            // The novelties counter goes from 10 to 11, and header and lines are stored under code
            // 11.
            Assert.Equal("11", Valor("select Contador from CONTADORES where NombreTabla = 'tblnovedades'"));
            Assert.Equal("C1", t.Novedades_cabecera("", "codigo = 11").Rows[0]["cliente"]);
            Assert.Equal(2, t.Novedades_detalle("", "codigo = 11").Rows.Count);
            // Both lines are found through owner 1 and driver CH1 of their header.
            Assert.Equal("C1|CAJA ROTA,C1|FALTANTE", Lista(t.getDatosSolucion("1", "CH1"), "cliente novedad"));

            // Pharmacy returns: a guide number marks them printed; a row that matches none undoes the whole batch.
            var a = new LN_Articulos();
            string columnas = "pdf_num_guia pdf_id_devolucion_farmacia pdf_id_devolucion pdf_id_oficina pdf_id_sucursal pdf_id_bodega pdf_id_causa pdf_id_tipo_movimiento";
            // Row 1 (return 7) takes guide 100; the row with guide 0 leaves return 8 as seeded.
            Assert.Equal("OK", a.adjuntarNumGuia(Datos.Tabla("d", columnas, new object[] { 100, 1, 7, "F01", "001", "B1", "CA", "DF" }, new object[] { 0, 2, 8, "F01", "001", "B1", "CA", "DF" })));
            // Return 9/9 matches no row, so the call reports an error and return 8's change to 300
            // is rolled back with it.
            Assert.Equal("Error al modificar registro", a.adjuntarNumGuia(Datos.Tabla("d", columnas, new object[] { 300, 2, 8, "F01", "001", "B1", "CA", "DF" }, new object[] { 300, 9, 9, "F01", "001", "B1", "CA", "DF" })));
            // Return 8 still reads IMPRESO with guide 100, so neither batch changed it.
            Assert.Equal("IMPRESO|100", Valor("select pdf_estado_transporte || '|' || pdf_num_guia from PL_DevolucionFarmaciaRuta where pdf_id_devolucion = 8"));
            // With the returns picked up on the route (RETIRADO) and those sent back (CREADO, without guide).
            var retiradas = Datos.Tabla("r", "pdf_id_devolucion pdf_id_sucursal pdf_id_bodega pdf_id_causa pdf_id_tipo_movimiento pdf_cajas_retirados pdf_pacas_retirados pdf_bultos_retirados",
                new object[] { 7, "001", "B1", "CA", "DF", 2, 1, 0 });
            // The returned rows carry no guide; after the save they are expected to be CREADO with
            // guide 0.
            var devueltas = Datos.Tabla("d", "pdf_id_devolucion pdf_id_sucursal pdf_id_bodega pdf_id_causa pdf_id_tipo_movimiento", new object[] { 8, "001", "B1", "CA", "DF" });
            // The second save moves the counter to 12 and updates both returns in the same call.
            Assert.Equal("OK", t.Grabar_Novedades(cab(), det(), retiradas, devueltas));
            Assert.Equal("12", Valor("select Contador from CONTADORES where NombreTabla = 'tblnovedades'"));
            // Return 7 keeps guide 100 from the first batch and stores 2 boxes picked up; return 8
            // goes back to CREADO with guide 0 and no box count.
            Assert.Equal("CREADO|0|,RETIRADO|100|2", Lista(Datos.Bodega.Consulta("select pdf_estado_transporte || '|' || pdf_num_guia || '|' || ifnull(pdf_cajas_retirados, '') x from PL_DevolucionFarmaciaRuta"), "x"));

            // What resolves them, in EASY: the credit notes of an order's invoices, an invoice, a pharmacy return.
            Assert.Equal("001-002-9", t.getSolucion_Factura_Cliente("002", "", "PED1").Rows[0]["Serie_Factura"]);
            Assert.Equal("001-002-9", t.getSolucion_Factura_Cliente("002", "001-001-1", "").Rows[0]["Serie_Factura"]);
            Assert.Equal(50m, Convert.ToDecimal(t.getSolucion_Datos_Factura("", "PED1").Rows[0]["totalfactura"]));
            // Return 7 leads to document DV7, and its inventory movement gives series 001-003-4.
            Assert.Equal("001-003-4|FARMACIA CENTRO", Lista(t.getSolucion_Devolucion_Farmacia("7", "F01"), "Serie_Factura NOMBRE_OFICINA"));
        }

        [Fact(DisplayName = "VALIJA")]
        public void VALIJA()
        {
            var t = new LN_Transporte();
            // Pouch 55 leads to shipment 900, whose office F01 sits in locality 10 (QUITO), zone
            // 1.
            Assert.Equal("900|F01|QUITO|NORTE|1", Lista(t.getMovimientosValijas("55", "VF", "F01"), "TRST_MOV oficina nombrelocalidad nombrezna zona"));
            Assert.Empty(t.getMovimientosValijas("56", "VF", "F01").Rows);
            Assert.Equal("OK", new LN_GENERAL().ActualizarValija(900));
            // The cleared sheet reference reads as "" because Valor turns NULL into an empty
            // string.
            Assert.Equal("", Valor("select TRST_HOJA_RUTA from CONTROL_TRST where TRST_MOV = '900'"));
        }

        [Fact(DisplayName = "PACK")]
        public void PACK()
        {
            var gen = new LN_GENERAL();
            string columnas = "tac_codigo_contenedor tac_descripcion tac_serie gvIdZona";
            // Header state C; the containers' gvIdZona column gives each detail line its zone.
            var cab = Datos.Tabla("[pl].[tbl_AdministracionPacksCab]", "tap_descripcion tap_estado_pack", new object[] { "PACK NORTE", "C" });
            Assert.Equal("OK", gen.GuardarPack(cab, Datos.Tabla("c", columnas, new object[] { "C-1", "CAJA", "S1", "1" }, new object[] { "C-2", "CAJA", "S2", "2" })));
            // The call returns only "OK", so the new pack id is taken as the highest tap_id.
            int pack = int.Parse(Valor("select max(tap_id) from [pl].[tbl_AdministracionPacksCab]"));
            Assert.Equal("OK", gen.GuardarPackDetalle(pack.ToString(), Datos.Tabla("c", columnas, new object[] { "C-3", "FUNDA", "S3", "1" })));
            Func<string> detalle = () => Lista(Datos.Bodega.Consulta("select * from [pl].[tbl_AdministracionPacksDet] where tap_id = " + pack), "tapd_codigo_contenedor tapd_zona tapd_estado");
            // Containers from both calls sit under the same pack with state A: C-1 and C-3 in zone
            // 1, C-2 in zone 2.
            Assert.Equal("C-1|1|A,C-2|2|A,C-3|1|A", detalle());

            // This TF2 row is expected to disappear when the zone-1 assignments are saved again.
            Datos.Bodega.Ejecutar("INSERT INTO [pl].[tbl_AsignacionMovimientosPack] (tap_id, tam_movimiento, tam_tipo, tam_idzona) VALUES (" + pack + ", 'TF2', 'TA', 1)");
            var movimientos = Datos.Tabla("[pl].[tbl_AsignacionMovimientosPack]", "tap_id tam_movimiento tam_tipo tam_idzona", new object[] { pack, "TF1", "TA", 1 }, new object[] { pack, "P1", "P", 1 });
            Assert.Equal("OK", gen.GuardarAsignacionMov(pack, "1", movimientos));
            Assert.Equal("OK", new LN_Transporte().getEliminar_MovimientosPack(pack, "'P1'", "P"));
            // After the save and the removal of P1, only TF1 remains; the pre-existing TF2 row was
            // replaced.
            Assert.Equal("TF1", Lista(Datos.Bodega.Consulta("select tam_movimiento from [pl].[tbl_AsignacionMovimientosPack]"), "tam_movimiento"));

            Assert.Equal("OK", gen.GuardarDespacho(Datos.Tabla("[pl].[tbl_ControlDespachoPacks]", "tcd_codigo_pack tcd_semana tcd_zona", new object[] { pack, "10", 1 })));
            // Dispatching zone 1 puts its containers C-1 and C-3 in state P, leaves zone-2 C-2 at
            // A, and sets the header to D.
            Assert.Equal("OK", gen.ActualizarDespachos(pack, "1"));
            Assert.Equal("C-1|1|P,C-2|2|A,C-3|1|P", detalle());
            Assert.Equal("D", Valor("select tap_estado_pack from [pl].[tbl_AdministracionPacksCab]"));
            // Receiving zone 1 moves C-1 and C-3 to C and the header to R, returns the container
            // registered with tac_id 3 from D to A, and stamps the receive date on the dispatch
            // row.
            Assert.Equal("OK", gen.RecibirDespachos(pack, "1", "10", 3));
            Assert.Equal("C-1|1|C,C-2|2|A,C-3|1|C", detalle());
            Assert.Equal("R|A|1", Valor("select (select tap_estado_pack from [pl].[tbl_AdministracionPacksCab]) || '|' || (select tac_estado_contenedor from [pl].[tbl_AdministracionContenedores]) " +
                "|| '|' || (select count(*) from [pl].[tbl_ControlDespachoPacks] where tcd_fecha_recibePack is not null)"));
        }

        [Fact(DisplayName = "OPL-LABEL")]
        public void OPL_LABEL()
        {
            var a = new LN_Articulos();
            // Movements of open sheets of carriers that print labels, still without one: transfer, consumption order, order, manual guide.
            var pendientes = a.obtenerDatosAEnviar("", "TA");
            // Pouch 900 already has a label row, so only the four movements without one are
            // pending.
            Assert.Equal("EM1,OC1,P1,TF1", Lista(pendientes, "NumMov"));
            // Telefono2 is rendered with an " ext." prefix, and idLocalidad 10 comes from the
            // transfer's locality.
            Assert.Equal("F01|FARMACIA CENTRO|099| ext.12|10", Campos(pendientes.Rows.Cast<DataRow>().Single(r => (string)r["NumMov"] == "TF1"), "id_cliente nombre Telefono1 Telefono2 idLocalidad"));
            // Looks up carrier 1's configuration valid on the given date, whose external cost
            // centre is CC-EXT.
            Assert.Equal("CC-EXT", a.obtenerSecuencial("1", "03/10/2024").Rows[0]["sec_centro_costo_externo"]);

            // Labels numbered from the label counter and the carrier's range, each row's gim_secuencial an offset.
            Func<DataTable> etiquetas = () => Datos.Tabla("e", "gim_Codigo gim_secuencial p_cod G_COD gim_numero_movimiento gim_tipo_movimiento gim_codigo_remitente gim_id_localidad",
                new object[] { 0L, 1L, 1, 100, "TF1", "TA", "", 10 }, new object[] { 0L, 2L, 1, 100, "P1", "P", "", 10 });
            var movimientos = Datos.Tabla("m", "NumMov", new object[] { "TF1" }, new object[] { "P1" });
            // The two rows carry offsets 1 and 2. With the label counter at 500 and the range
            // counter at 1200, they get codes 501 and 502 and sequences 1201 and 1202, and the
            // call returns the last sequence, 1202.
            Assert.Equal("OK|1202", a.guardarEtiquetasImpresar(etiquetas(), "1", "03/10/2024", movimientos));
            Assert.Equal("502|1202", Valor("select (select Contador from CONTADORES where NombreTabla = 'PL_GuiasEtiquetasImpresas') || '|' || (select sec_contador from PL_PAR_SecuencialEmpresaEnvio)"));
            Assert.Equal("501|1201|CC-EXT", Valor("select gim_codigo || '|' || gim_secuencial || '|' || gim_codigo_remitente from PL_GuiasEtiquetasImpresas where gim_numero_movimiento = 'TF1'"));
            // TF1 and P1 now have labels, so they drop off the pending list.
            Assert.Equal("EM1,OC1", Lista(a.obtenerDatosAEnviar("", "TA"), "NumMov"));
            // The next print goes on from the counter; a number that a label already carries saves nothing.
            Assert.Equal("OK|1204", a.guardarEtiquetasImpresar(Datos.Tabla("e", "gim_Codigo gim_secuencial p_cod G_COD gim_numero_movimiento gim_tipo_movimiento gim_codigo_remitente gim_id_localidad",
                new object[] { 0L, 1L, 1, 101, "TF2", "TA", "", 10 }, new object[] { 0L, 2L, 1, 101, "P2", "P", "", 10 }), "1", "03/10/2024", movimientos));
            // Winding the range counter back makes the next print reuse 1202, which TF1's label
            // already holds.
            Datos.Bodega.Ejecutar("UPDATE PL_PAR_SecuencialEmpresaEnvio SET sec_contador = 1201");
            Assert.StartsWith("El secuencial 1202 ya existe en la Hoja de Ruta 100", a.guardarEtiquetasImpresar(etiquetas(), "1", "03/10/2024", movimientos));
            // Five labels exist: the seeded one plus two from each successful print; the refused
            // print saved none.
            Assert.Equal("5", Valor("select count(*) from PL_GuiasEtiquetasImpresas"));
            // The refused print gives its numbers back.
            Assert.Equal("504|1201", Valor("select (select Contador from CONTADORES where NombreTabla = 'PL_GuiasEtiquetasImpresas') || '|' || (select sec_contador from PL_PAR_SecuencialEmpresaEnvio)"));

            // The reprint lookup by label code 501 returns the data of TF1's label.
            Assert.Equal("TF1|F01|FARMACIA CENTRO|QUITO|099", Lista(a.obtenerDatosReImprimir("501"), "NumMov id_cliente nombre Ciudad Telefono1"));
            // A sheet's labels for a carrier; a pouch shows its number, read from its code (VF + pouch + year).
            Assert.Equal("55|F01,P1|C1,TF1|F01", Lista(a.obtenerDatosReImprimir("100", "1"), "NumMov id_cliente"));
            // Returns sec_numero_etiquetas of carrier 1's active configuration.
            Assert.Equal(2, a.numeroImpresionEtiquetas("1"));

            // Locality 10 → destination 5 → agency 3; an unknown locality gives "SN" for both
            // parts.
            Assert.Equal("DESTINO NORTE|AGENCIA QUITO", a.obtenerAgenciaOpLogistico("10"));
            Assert.Equal("SN|SN", a.obtenerAgenciaOpLogistico("99"));
            Assert.Equal("10|AGENCIA QUITO|QUITO", a.obtenerAgenciaOpLogistico("TF1", "TA"));
            Assert.Equal("10|AGENCIA QUITO|QUITO", a.obtenerAgenciaOpLogistico("OC1", "OC"));
            // An unknown movement type gives "SN" for all three parts.
            Assert.Equal("SN|SN|SN", a.obtenerAgenciaOpLogistico("TF1", "XX"));
            Assert.Equal("10|UIO", Lista(a.obtenerAgenciaOpLogisticoGuia("100"), "id ld_nombre_corto"));

            // A new range for the carrier takes the next configuration code and retires the one it replaces.
            Assert.Equal("1", Convert.ToString(a.obtenerSecuencial("1").Rows[0]["sec_codigo"]));
            // A -1 entry comes back next to carrier 1; owner 2, inactive and not printing labels,
            // is absent.
            Assert.Equal("-1,1", Lista(a.obtenerPropietarios(), "p_cod"));
            var nuevo = Datos.Tabla("s", "sec_codigo p_cod sec_fecha_inicio sec_fecha_fin sec_rango_inicial sec_rango_final sec_contador sec_numero_etiquetas sec_centro_costo_externo sec_estado",
                new object[] { 0L, 1, "2025-01-01", "2025-12-31", 3000L, 4000L, 3000L, 1, "CC-EXT", "A" });
            // The new range takes code 41, the counter's seeded value, and the replaced
            // configuration 1 goes to state I.
            Assert.Equal("OK|41", a.guardarConfiguracionSecuencial(nuevo, Datos.Tabla("s", "sec_codigo p_cod", new object[] { 1L, 1 })));
            Assert.Equal("1|I,41|A", Lista(Datos.Bodega.Consulta("select sec_codigo || '|' || sec_estado x from PL_PAR_SecuencialEmpresaEnvio"), "x"));
            var cambio = Datos.Tabla("s", "sec_codigo p_cod sec_fecha_inicio sec_fecha_fin sec_rango_inicial sec_rango_final sec_numero_caracteres sec_minimo_disponible sec_numero_etiquetas",
                new object[] { 41L, 1, new DateTime(2025, 1, 1), new DateTime(2025, 7, 1), 3000L, 3500L, 9, 50, 3 });
            // Changes the end date and the label count of configuration 41; the next two
            // assertions read back 3 labels and the new end date.
            Assert.Equal("OK", a.updateConfiguracionSecuencial(cambio));
            Assert.Equal(3, a.numeroImpresionEtiquetas("1"));
            Assert.Equal(new DateTime(2025, 7, 1), a.obtenerSecuencial("1").Rows[0]["sec_fecha_fin"]);

            // A sheet's printed sequences, by sequence, sheet or movement; voiding one, then the rest of the sheet.
            var t = new LN_Transporte();
            // Mode HR selects by sheet: the seeded label and TF1's and P1's labels, three in all;
            // sheet 101's labels are not counted.
            Assert.Equal(3, t.getSecuenciasOperadorLogistico("100", "", "HR").Rows.Count);
            Assert.Equal("TF1", t.getSecuenciasOperadorLogistico("1201", "", "S").Rows[0]["gim_numero_movimiento"]);
            Assert.Equal("1202", Lista(t.getSecuenciasOperadorLogistico("P1", "P", "M"), "gim_secuencial"));
            // An unknown mode returns a table named "Error" instead of throwing.
            Assert.Equal("Error", t.getSecuenciasOperadorLogistico("P1", "P", "X").TableName);
            Assert.Equal("OK", t.AnularSecuenciasOperadorLogisitico("100", "1201"));
            Assert.Equal(2, t.getSecuenciasOperadorLogistico("100", "", "HR").Rows.Count);
            // An empty sequence voids every remaining label of the sheet.
            Assert.Equal("OK", t.AnularSecuenciasOperadorLogisitico("100", ""));
            Assert.Empty(t.getSecuenciasOperadorLogistico("100", "", "HR").Rows);
        }
    }
}
