/*
 * Checks manual dispatch guides, special clients and the BAP replenishment formula against two
 * seeded databases, the warehouse one (Datos.Bodega) and EASY (Datos.Easy). xUnit builds a new
 * instance for every test, so the constructor wipes and reseeds the tables this class reads before
 * each one. The counters are seeded so that generated codes can be predicted. Each test calls
 * LN_Articulos, LN_EASY or LN_Zona and flattens what comes back with Lista. Fila reads the stored
 * result back with raw SQL, so both the returned value and the written rows are checked.
 */
using System;
using System.Data;
using System.Linq;
using Bodega.LogicaNegocios;
using Xunit;

namespace Bodega.Tests
{
    /// <summary>Manual dispatch guides, special clients and the BAP replenishment formula (LN_Articulos, LN_EASY, LN_Zona).</summary>
    public class GuiasClientesTests
    {
        public GuiasClientesTests()
        {
            // The shared ArticulosTests seed loads first, and this class's rows are laid over it.
            ArticulosTests.Llenar();
            // The seed gives each row a role. Solicitudes are numbered from 57, formulas from 3
            // and calculation history from 20. Office 104 is not special, 200 is special and 300
            // has no locality. C1 has an address and C2 is already special. Guide 50 sits on route
            // sheet 900, and val1 is the only validator.
            Datos.Bodega.Ejecutar("DELETE FROM ASIGNACION_ZONA_TRASPASOS", "DELETE FROM ZONA", "DELETE FROM tbl_localidad", "DELETE FROM CLIENTE",
                "DELETE FROM DIR_CLI", "DELETE FROM PL_SolicitudDespacho", "DELETE FROM TRST_GUIADET", "DELETE FROM PL_PAR_ArticulosGuiaManual",
                "DELETE FROM PL_HIS_ClienteEspecial", "DELETE FROM [pl].[tbl_ParametrizacionClientesEspeciales]", "DELETE FROM [pl].[tbl_DescripcionParametrizacionCE]",
                "DELETE FROM PL_TraspasosPedidosValidados", "DELETE FROM [pl].[tbl_TraspasosPedidosAuditados]", "DELETE FROM USUARIO WHERE US_LOGIN IN ('val1', 'val2')",
                "DELETE FROM PL_PAR_ReposicionBapFormula", "DELETE FROM PL_PAR_PasillosEstantes", "DELETE FROM PL_PAR_MesesSeleccionados",
                "DELETE FROM PL_HIS_CalculoFormulaReposicion",
                "DELETE FROM CONTADORES WHERE NombreTabla IN ('PL_SolicitudDespacho', 'PL_PAR_ReposicionBapFormula', 'PL_HIS_CalculoFormulaReposicion')",
                "INSERT INTO CONTADORES VALUES ('PL_SolicitudDespacho', 'PL_SolicitudDespacho', 57), ('PL_PAR_ReposicionBapFormula', 'Reposicion', 3), " +
                "('PL_HIS_CalculoFormulaReposicion', 'Calculo reposicion', 20)",
                "INSERT INTO ASIGNACION_ZONA_TRASPASOS (AZT_OFICINA, AZT_NOMBRE, AZT_ZONA, id_localidad, azt_es_especial) VALUES ('104', 'FARMACIA NORTE', 5, 7, NULL), " +
                "('200', 'FARMACIA CENTRO', 5, 7, 'S'), ('300', 'FARMACIA SUR', 5, NULL, NULL)",
                "INSERT INTO ZONA (ID_ZONA, Z_DESC, Z_TRANSPORTE) VALUES (5, 'NORTE', 'CAMION')",
                "INSERT INTO tbl_localidad (id, nombre) VALUES (7, 'QUITO')",
                "INSERT INTO CLIENTE (COD_CLI, CLI_RUC, CLI_RAZON, CLI_NOMBFAN, cli_es_especial) VALUES ('C1', '1790011', 'FARMA SA', 'FARMACIA CENTRAL', NULL), " +
                "('C2', '1790022', 'SALUD CIA', 'BOTICA', 'S')",
                "INSERT INTO DIR_CLI (COD_CLI, ID_DIR, DIR_DETALL, ID_ZONA, id_localidad) VALUES ('C1', 1, 'AV. AMAZONAS', 5, 7)",
                "INSERT INTO TRST_GUIADET (G_COD, TRST_MOV, TRST_TRANSACCION) VALUES (900, '50', 'GM')",
                "INSERT INTO PL_SolicitudDespacho (psd_codigo, psd_tipo_documento, psd_estado) VALUES ('50', 'GM', 'T')",
                "INSERT INTO PL_PAR_ArticulosGuiaManual (pag_codigo_articulo, pag_nombre_articulo, pag_estado) VALUES (1, 'SUMINISTROS', 'A'), (2, 'DOCUMENTOS', 'I')",
                "INSERT INTO USUARIO (US_LOGIN, US_NOMBRE, US_ESTADO, us_clave_usuario_validador) VALUES ('val1', 'Vera', 'N', 'S'), ('val2', 'Ruth', 'N', 'N')");
            // On the EASY side, office 104 has both phones and 200 has a NULL second phone. Only
            // 200 is marked migrated. Office 104 has one active cost centre and one inactive one.
            Datos.Easy.Ejecutar("DELETE FROM Oficina", "DELETE FROM tbl_ciudad", "DELETE FROM Sucursal", "DELETE FROM [bdgeneral].dbo.OFICINA_IP_SERVER",
                "DELETE FROM [bdgeneral].dbo.OFICINAS", "DELETE FROM EasyContabilidad.dbo.CTCOSTO",
                "INSERT INTO Oficina (Oficina, Telefono1, Telefono2, canton) VALUES ('104', '022', '15', 'UIO'), ('200', '023', NULL, 'UIO')",
                "INSERT INTO tbl_ciudad (ciudad, descripcion) VALUES ('UIO', 'QUITO')",
                "INSERT INTO Sucursal (Sucursal, nombre) VALUES ('01', 'MATRIZ')",
                "INSERT INTO [bdgeneral].dbo.OFICINA_IP_SERVER (oficina, migrada) VALUES ('200', 1), ('300', 0)",
                "INSERT INTO [bdgeneral].dbo.OFICINAS (CODIGO_OFICINA, CODIGO_SUCURSAL, NOMBRE) VALUES ('200', '01', 'CENTRO'), ('300', '01', 'SUR')",
                "INSERT INTO EasyContabilidad.dbo.CTCOSTO (ctcosto, oficina, descripcion, estado) VALUES ('CC1', '104', 'VENTAS NORTE', 'A'), ('CC2', '104', 'ANTIGUO', 'I')");
        }

        /// <summary>
        /// Callers pass the values row after row, one value per column name, so two rows of three
        /// columns take six values.
        /// </summary>
        private static DataTable Tabla(string nombre, string columnas, params object[] valores) { return ArticulosTests.Tabla(nombre, columnas, valores); }

        /// <summary>
        /// When the query selects several columns, they come back joined by '|', as the
        /// parametrization check expects.
        /// </summary>
        private static string Fila(string sql) { return ArticulosTests.Fila(sql); }

        /// <summary>
        /// Builds a format with one placeholder per column, so three columns give "{0}:{1}:{2}".
        /// Each row renders as colon-separated values and the rows are joined by commas.
        /// </summary>
        private static string Lista(DataTable t, params string[] columnas) { return ArticulosTests.Lista(t, string.Join(":", columnas.Select((c, i) => "{" + i + "}")), columnas); }

        [Fact(DisplayName = "MAN-GUIDE-QUERY")]
        public void MAN_GUIDE_QUERY()
        {
            var ln = new LN_Articulos();
            // Office (zone, locality, EASY city and phones; a missing phone gives NULL), offices of a list, client addresses.
            Assert.Equal("FARMACIA NORTE:NORTE:QUITO:QUITO:022 ext:15,FARMACIA CENTRO:NORTE:QUITO:QUITO:", Lista(ln.guiasm_DatosOficina("104"), "AZT_NOMBRE", "Z_DESC", "nombre", "descripcion", "telefono")
                + "," + Lista(ln.guiasm_DatosOficina("200"), "AZT_NOMBRE", "Z_DESC", "nombre", "descripcion", "telefono"));
            // The list mixes quoted and unquoted codes. Office 300 is seeded without a locality
            // and is not returned.
            Assert.Equal("104,200", Lista(ln.guiasm_ObtenerOficinasPL("104,'200',300"), "AZT_OFICINA"));
            // The second argument looks a client up by code and joins the address, the zone's
            // transport and the locality name.
            Assert.Equal("FARMACIA CENTRAL:AV. AMAZONAS:CAMION:QUITO", Lista(ln.guiasm_ObtenerCliente("", "C1", ""), "nombre_comercial", "direccion", "Z_TRANSPORTE", "nombre"));
            // The third argument matches part of the trade name, so "CENTRAL" finds C1.
            Assert.Equal("C1", Lista(ln.guiasm_ObtenerCliente("", "", "CENTRAL"), "numero_idcliente"));
            // Guides: printed ones (T) by code, or in the state given.
            Assert.Equal("50:1", Lista(ln.guiasm_obtenerGuiasManuales("50"), "NUMERO_ORDEN") + ":" + ln.guiasm_obtenerGuiasManuales("50", "T").Rows.Count);

            // The first query lists active types only, since DOCUMENTOS is seeded 'I'. The second
            // counts every type whatever its state.
            Assert.Equal("SUMINISTROS:2", Lista(ln.guiasm_ObtenerTiposArticulos(), "pag_nombre_articulo") + ":" + ln.guiasm_TiposArticulos().Rows.Count);
            // Reuses code 2 to rename and reactivate it, carrying the modifying user and a
            // DateTime.
            var tipo = Tabla("PL_PAR_ArticulosGuiaManual", "pag_codigo_articulo pag_nombre_articulo pag_estado pag_usuario_modifica pag_fecha_modifica",
                2, "DOCUMENTOS Y SOBRES", "A", "ana", new DateTime(2024, 3, 5, 10, 0, 0));
            Assert.Equal("OK", ln.guiasm_UpdateTiposArticulos(tipo));
            // Both types are now active and come back ordered by name.
            Assert.Equal("DOCUMENTOS Y SOBRES,SUMINISTROS", Lista(ln.guiasm_ObtenerTiposArticulos(), "pag_nombre_articulo"));
            // The modify date is stored as a date and reads back equal to the DateTime passed.
            Assert.Equal(new DateTime(2024, 3, 5, 10, 0, 0), Datos.Bodega.Consulta("select pag_fecha_modifica from PL_PAR_ArticulosGuiaManual where pag_codigo_articulo = 2").Rows[0][0]);

            // From EASY: migrated offices of bdgeneral (linked server COMISIONES), branches and active cost centres.
            var easy = new LN_EASY();
            // Only office 200 has migrada = 1. Office 300 is listed in OFICINAS but is not
            // migrated.
            Assert.Equal("CENTRO", Lista(easy.guiasm_ObtenerOficinas(), "NOMBRE"));
            // Branch codes are passed already quoted, ready for an IN list.
            Assert.Equal("MATRIZ", Lista(easy.guiasm_ObtenerSucursales("'01'"), "nombre"));
            // CC2 belongs to the same office but has state 'I', so it is left out.
            Assert.Equal("CC1", Lista(easy.guiasm_ObtenerCentroCostos("'104'"), "ctcosto"));
        }

        [Fact(DisplayName = "MAN-GUIDE-SAVE")]
        public void MAN_GUIDE_SAVE()
        {
            var ln = new LN_Articulos();
            // Returns a fresh one-row table on each call. Its code is 0, so the save assigns the
            // code from the counter.
            Func<DataTable> guia = () => Tabla("guia", "psd_codigo psd_tipo_documento psd_codigo_destino psd_cajas psd_estado", 0L, "GM", "104", 3, "P");
            // The code taken from the counter (57) comes back after "OK|".
            Assert.Equal("OK|57", ln.guiasm_GuardarDespacho(guia()));
            var masivo = guia();
            masivo.Rows.Add(0L, "GM", "200", 1, "P");
            // Each row of a bulk save takes the next code, 58 and then 59.
            Assert.Equal("58,59", Lista(ln.guiasm_GuardarDespachoMasivo(masivo), "psd_codigo"));
            // The counter holds the next free code, so 60 follows the three saves.
            Assert.Equal("60", Fila("select Contador from CONTADORES where NombreTabla = 'PL_SolicitudDespacho'"));

            // Printed (T) with user and date, or the state given.
            Assert.Equal("OK", ln.guiasm_actualizarSolicitud("57", "ana", "3/5/2024 10:00:00 AM", null));
            // The fifth argument sets the state in place of the printed 'T'. The date text is read
            // month first.
            Assert.Equal("OK", ln.guiasm_actualizarSolicitud("58", "eva", "6/17/2026 8:00:00 AM", null, "R"));
            // Reading with state R finds the row, and its date is stored as a DateTime.
            Assert.Equal(new DateTime(2026, 6, 17, 8, 0, 0), ln.guiasm_obtenerGuiasManuales("58", "R").Rows[0]["psd_fecha_modifica"]);
            // Both updates set the print flag to 'S' and record the user. Guide 57, given no
            // state, becomes 'T'.
            Assert.Equal("57:T:S:ana|58:R:S:eva", Fila("select group_concat(psd_codigo || ':' || psd_estado || ':' || psd_estado_impresion || ':' || psd_usuario_modifica, '|') from PL_SolicitudDespacho where psd_codigo in ('57', '58')"));
            // Inserts a new type 3 straight from the table.
            Assert.Equal("OK", ln.guiasm_GuardarTabla(Tabla("PL_PAR_ArticulosGuiaManual", "pag_codigo_articulo pag_nombre_articulo pag_estado", 3, "INSUMOS", "A")));
            // Counts types in every state, so the inactive-then-reactivated type 2 is included.
            Assert.Equal(3, ln.guiasm_TiposArticulos().Rows.Count);

            // Voiding: refused while the guide is on a route sheet.
            var zona = new LN_Zona();
            // Guide 57 is on no route sheet, so voiding succeeds.
            Assert.Equal("OK", zona.AnularGuiaManual("57", "GM"));
            // A voided guide is left with state 'A'.
            Assert.Equal("A", Fila("select psd_estado from PL_SolicitudDespacho where psd_codigo = '57'"));
            // Guide 50 appears in TRST_GUIADET under G_COD 900, and the message names that sheet.
            Assert.Equal("El movimiento se encuentra ingresada en la hoja de ruta No [900]", zona.AnularGuiaManual("50", "GM"));
            // No solicitud 99 exists, so the generic state-change error comes back.
            Assert.Equal("Error al intentar cambiar de estado a la guía manual...", zona.AnularGuiaManual("99", "GM"));
        }

        [Fact(DisplayName = "CLI-SPECIAL")]
        public void CLI_SPECIAL()
        {
            var ln = new LN_Articulos();
            // Offices migrated in bdgeneral (linked server BDGENERAL) and the fixed list, by name.
            Assert.Equal("200:True,104:False", Lista(ln.clie_obtenerFarmacias(), "oficina", "sel"));
            // Clients by trade name (1), name (2), code (3) or RUC (4); another type lists all.
            Assert.Equal("1790022:True|1790022|1790011|1790022|1790011,1790022", string.Join("|", new[] { "BOT:1", "SALUD:2", "C1:3", "1790022:4", ":9" }
                .Select(c => Lista(ln.clie_obtenerClientes(c.Split(':')[0], c.Split(':')[1]), c.EndsWith("1") ? new[] { "CLI_RUC", "sel" } : new[] { "CLI_RUC" }))));

            // Marking a client (by RUC) and an office: the flag changes and the history takes id max + 1 (2 on an empty table).
            var historia = Tabla("h", "ceh_id_codigo ceh_codigo_cliente ceh_estado_anterior ceh_estado_actual", 0L, "1790011", "N", "S");
            // The history row finds the client by RUC 1790011 and carries the new state 'S'.
            Assert.Equal("OK", ln.clie_guardarClienteEspecial(historia));
            // C1 is the client with that RUC, and its flag now holds the history row's current
            // state.
            Assert.Equal("S", Fila("select cli_es_especial from CLIENTE where COD_CLI = 'C1'"));
            // The same history shape, keyed by office code, flags office 104.
            Assert.Equal("OK", ln.clie_guardarFarmaciaEspecial(Tabla("h", "ceh_id_codigo ceh_codigo_cliente ceh_estado_anterior ceh_estado_actual", 0L, "104", "N", "S")));
            // Office 104 is now selected as well as the already special 200.
            Assert.Equal("200:True,104:True", Lista(ln.clie_obtenerFarmacias(), "oficina", "sel"));
            // The second history row takes the previous maximum 2 plus 1.
            Assert.Equal("2:1790011|3:104", Fila("select group_concat(ceh_id_codigo || ':' || ceh_codigo_cliente, '|') from PL_HIS_ClienteEspecial"));

            Assert.Equal("OK", ln.clie_parametrizaciones(Tabla("p", "pce_codigo pce_codigo_cliente pce_parametrizacion", 1, "C1", "LOTE UNICO")));
            Assert.Equal("OK", ln.clie_desparametrizaciones(Tabla("d", "dpce_codigo dpce_descripcion dpce_estado", 1, "LOTE UNICO", "A")));
            // Each table holds one row, so the cross join gives a single line with both
            // descriptions.
            Assert.Equal("LOTE UNICO|LOTE UNICO", Fila("select p.pce_parametrizacion, d.dpce_descripcion from [pl].[tbl_ParametrizacionClientesEspeciales] p, [pl].[tbl_DescripcionParametrizacionCE] d"));

            // Validators: only active ('N') users with the flag; the flag is set per login.
            Assert.Equal("val1", Lista(ln.clie_obtenerUsuariosValidadores(), "US_LOGIN"));
            // One table updates several users, one row per login: it turns val2 on and val1 off.
            Assert.Equal("OK", ln.clie_guardarClaveValidador(Tabla("u", "US_LOGIN us_clave_usuario_validador", "val2", "S", "val1", "N")));
            Assert.Equal("val2", Lista(ln.clie_obtenerUsuariosValidadores(), "US_LOGIN"));

            // Validated and audited movements are stored per movement code and type, with the user
            // given.
            Assert.Equal("OK", ln.clie_guardarMovimientoValidado(Tabla("v", "ptp_codigo_movimiento ptp_tipo_movimiento ptp_usuario_validador", "T1", "TF", "val2")));
            Assert.Equal("OK", ln.clie_guardarMovimientoAuditado(Tabla("a", "tpa_codigo_movimiento tpa_tipo_movimiento tpa_usuario", "T1", "TF", "val2")));
            Assert.Equal("val2|val2", Fila("select v.ptp_usuario_validador, a.tpa_usuario from PL_TraspasosPedidosValidados v, [pl].[tbl_TraspasosPedidosAuditados] a"));
            // The same movement twice breaks the key: nothing is saved and the message comes back.
            Assert.NotEqual("OK", ln.clie_guardarMovimientoValidado(Tabla("v", "ptp_codigo_movimiento ptp_tipo_movimiento", "T1", "TF")));
        }

        [Fact(DisplayName = "REP-FORMULA")]
        public void REP_FORMULA()
        {
            var ln = new LN_Articulos();
            // Both aisle lists come from the shared ArticulosTests seed. The second leaves out
            // VARIOS and VARIOS1.
            Assert.Equal(new[] { "A", "B", "VARIOS", "VARIOS1" }, ln.rep_ObtenerPasillos());
            Assert.Equal(new[] { "A", "B" }, ln.rep_ObtenerPasillos1());
            // The aisle list mixes quoted and unquoted entries, and the shelves found across A and
            // B are 01 to 03.
            Assert.Equal(new[] { "01", "02", "03" }, ln.rep_ObtenerEstantes("A, 'B'"));

            // Formula 3 for its aisles/shelves and months; the counter moves to 4.
            var formula = Tabla("f", "ppr_codigo_formula ppr_descripcion ppr_estado", 0L, "BAP", "A");
            // Aisle and shelf rows are given formula 0 and end up under the formula's new code 3.
            var estantes = Tabla("e", "ppr_codigo_formula pes_pasillo pes_estante", 0L, "A", "01", 0L, "A", "03");
            // Months are given as a number plus a year, one row each.
            var meses = Tabla("m", "ppr_codigo_formula pme_mes_seleccionado pme_anio_seleccionado", 0L, 3, 2024, 0L, 4, 2024);
            Assert.Equal("OK", ln.rep_GuardarParametrizacion(formula, estantes, meses));
            // Two shelf rows and two month rows sit under formula 3, and the counter has moved to
            // 4.
            Assert.Equal("3|2|2|4", Fila("select f.ppr_codigo_formula, (select count(*) from PL_PAR_PasillosEstantes where ppr_codigo_formula = 3), (select count(*) from PL_PAR_MesesSeleccionados where ppr_codigo_formula = 3), (select Contador from CONTADORES where NombreTabla = 'PL_PAR_ReposicionBapFormula') from PL_PAR_ReposicionBapFormula f"));

            // Units per month (columns MAR_2024, ABR_2024) from orders and transfers at the aisles and shelves chosen.
            Assert.Equal("P1:75:60:15:50,P2:80:80:0:30", Lista(ln.rep_ObtenerVentasTotales("A,B", "01,03", "3-2024|4-2024"), "Codigo", "TotalSalidas", "MAR_2024", "ABR_2024", "CMEA"));
            // Months are given as "month-year" separated by '|'. Each one becomes a column named
            // by its month abbreviation and year, so "12-2023" gives DIC_2023.
            Assert.Equal("P2:80:0:80", Lista(ln.rep_ObtenerVentasTotales("A", "03", "12-2023|3-2024"), "Codigo", "TotalSalidas", "DIC_2023", "MAR_2024"));
            // A month that is not a number cannot be parsed, and the FormatException reaches the
            // caller.
            Assert.Throws<FormatException>(() => ln.rep_ObtenerVentasTotales("A", "01", "marzo-2024"));

            // Storing the calculation: history under id 20, the formula closed, UBICACION max/min written from Min/Max.
            var historico = Tabla("h", "ppc_id_codigo ppc_codigo_producto ppr_codigo_formula ppc_min ppc_max", 0L, "P1", 3L, 10, 40);
            // One row per product carries the limits and a decimal percentage for UBICACION.
            var actualizar = Tabla("u", "Codigo Min Max Porcentaje", "P1", 10, 40, 25m);
            Assert.Equal("OK", ln.rep_GuardarCalculo(historico, actualizar));
            // The history id is taken from counter 20, which then moves to 21, and the formula is
            // closed as 'C'.
            Assert.Equal("20|C|21", Fila("select h.ppc_id_codigo, f.ppr_estado, (select Contador from CONTADORES where NombreTabla = 'PL_HIS_CalculoFormulaReposicion') from PL_HIS_CalculoFormulaReposicion h, PL_PAR_ReposicionBapFormula f"));
            // The stored percentage, 25m, is read back cast to an int.
            Assert.Equal("10|40|25", Fila("select MAX, MIN, cast(Porcentaje as int) from UBICACION where PR_COD = 'P1'"));
            // Deleting marks the formula 'I' and keeps its row, as the next check shows.
            Assert.Equal("OK", ln.rep_EliminarFormula("3"));
            Assert.Equal("I", Fila("select ppr_estado from PL_PAR_ReposicionBapFormula"));
        }
    }
}
