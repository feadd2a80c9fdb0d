/*
 * Exercises LN_Traspasos, LN_GENERAL and LN_Articulos against two databases, Datos.Bodega and
 * Datos.Easy. Before every fact the constructor wipes them and seeds the same data: four transfer
 * headers with their lines, one consumption order and one customer order. Inputs are built in
 * memory with Tabla and F, and Cambiada turns them into edits. They are handed to the save, close,
 * print and void methods, and Sql reads the outcome back as one '|'-joined string. Borrar and
 * Filas only build SQL text for Datos.Ejecutar.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Bodega.LogicaNegocios;
using Xunit;

namespace Bodega.Tests
{
    /// <summary>Transfers and consumption orders: query, save, close, print one, void.</summary>
    public class TraspasosTests
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so this reset runs before every one. Rows a
        /// fact adds, such as picking or counters, last only until the next fact.
        /// </summary>
        public TraspasosTests()
        {
            // Every table these facts touch is wiped, log and copy tables included, so counts such
            // as the four headers stay exact. Seeded headers: T1 is unconfirmed (N) in aisle A, T2
            // is estado C in aisle B, T3 is listed in CONTROL_TRST, and T5 is already confirmed
            // (D) with a control row.
            Datos.Bodega.Ejecutar(Borrar("TRASPASOCAB,TRASPASODET,CONTROL_TRA,ZONA,ARTICULO,UBICACION,ARTCODB,INVENTARIO,CONTADORES,PICKING,PL_IncentivosPicking," +
                "PL_ArticulosImpulsacion,PL_OrdenCompra_CAB,PL_OrdenCompra_DET,[pl].[tbl_ordenconsumoCab],[pl].[tbl_ordenconsumoDet],[pl].[tbl_controlOrden]," +
                "[pl].[tbl_ordenconsumo],[pl].[tbl_ordenconsumo_detalle],[pl].[tbl_TrazabilidadClientesEspecialesP],PEDIDO_CAB,PEDIDO_DET,CONTROL_TRST,tbl_movimientos_anulados"))
                .Ejecutar("DELETE FROM USUARIO WHERE US_LOGIN = 'nuevo'", "INSERT INTO ZONA (ID_ZONA, Z_DESC) VALUES (1, 'NORTE')")
                .Ejecutar(Filas("ARTICULO", "PR_COD, PR_NOMBRE", "'P1', 'PARACETAMOL'", "'P2', 'IBUPROFENO'"))
                .Ejecutar(Filas("TRASPASOCAB", "TR_FOL, TR_TIPOMOV, TR_FECDES, TR_NOMBODH, TR_ESTADO, TR_ESTCONF, TR_REGIONUBICACION, ID_ZONA",
                    "'T1', 'TF', '2024-03-10', 'FARMACIA 1', 'A', 'N', 'A', 1", "'T2', 'TF', '2024-03-12', 'FARMACIA 2', 'C', 'N', 'B', 1",
                    "'T3', 'TF', '2024-03-12', 'FARMACIA 3', 'A', 'N', 'A', 1", "'T5', 'TF', '2024-03-01', 'FARMACIA 5', 'C', 'D', 'A', 1"))
                .Ejecutar(Filas("TRASPASODET", "TR_FOL, TR_TIPOMOV, PR_COD, TRD_CAND, TRD_CANF, TRD_CANFF, PVP, TRD_LOTE", "'T1', 'TF', 'P1', 10, 10, 0, 1.5, 'X1'",
                    "'T1', 'TF', 'P2', 5, 5, 0, 2, 'X2'", "'T2', 'TF', 'P1', 3, 3, 0, 1.5, 'X3'", "'T5', 'TF', 'P1', 10, 8, 0, 1.5, 'X5'", "'T5', 'TF', 'P2', 2, 2, 0, 2, 'X6'"))
                .Ejecutar(Filas("[pl].[tbl_TrazabilidadClientesEspecialesP]", "tce_pedido, tce_tipo_movimiento, tce_codigo_articulo, tce_lote, tce_cantidad",
                    "'T1', 'TA', 'P1', 'L1', 4", "'T1', 'TA', 'P1', 'L2', 6", "'T5', 'TA', 'P1', 'L9', 8"))
                .Ejecutar("INSERT INTO CONTROL_TRA (TR_FOL, TR_TIPOMOV, US_LOGIN) VALUES ('T5', 'TF', 'ana')", "INSERT INTO CONTROL_TRST (TRST_MOV, TRST_TRANSACCION) VALUES ('T3', 'TA')",
                    "INSERT INTO [pl].[tbl_ordenconsumoCab] (oco_NUMERO_ORDEN, oco_TIPO_ORDEN, oco_USUARIO_INGRESO, oco_ESTADO) VALUES ('OC1', 'OCI', 'eva', 'N')",
                    "INSERT INTO [pl].[tbl_ordenconsumoDet] (ocd_NUMERO_ORDEN, ocd_TIPO_ORDEN, ocd_SECUENCIAL, ocd_CODIGO_PRODUCTO) VALUES ('OC1', 'OCI', 1, 'P1')",
                    "INSERT INTO [pl].[tbl_controlOrden] (co_numero_orden, co_usuario) VALUES ('OC1', 'eva')",
                    "INSERT INTO PEDIDO_CAB (PC_COD, PC_FECELAB, ESTADO, ESTADOCONF, P_REGIONUBICACION) VALUES ('PE1', '2024-03-11', 'A', 'N', 'A')")
                .Ejecutar(Filas("PEDIDO_DET", "PC_COD, PD_COD, P_CANT", "'PE1', 1, 7", "'PE1', 2, 1"));
            // Datos.Easy holds the source documents that the save and void paths change: purchase
            // order T1 (already PROCESADO), purchase order T9 (AUTORIZADO), consumption order OC1
            // and customer order PE1.
            Datos.Easy.Ejecutar(Borrar("tbl_ordencompra,tbl_ordencompra_detalle,tbl_ordenconsumo,com_orden_pedidos"))
                .Ejecutar(Filas("tbl_ordencompra", "compania, idbodega_org, numero_orden_compra, oficina_org, tipo, estado", "'01', 'B1', 'T1', 'O1', 'TF', 'PROCESADO'", "'01', 'B1', 'T9', 'O1', 'TF', 'AUTORIZADO'"))
                .Ejecutar("INSERT INTO tbl_ordenconsumo (numero_orden, estado) VALUES ('OC1', 'AUTORIZADO')", "INSERT INTO com_orden_pedidos (numero_ordenpedido, estado_pedido) VALUES ('PE1', 'DP')");
        }

        /// <summary>
        /// Splits on every comma, so a table name that contains a comma cannot be passed; bracketed
        /// schema names work because they have none.
        /// </summary>
        internal static string[] Borrar(string tablas)
        {
            return tablas.Split(',').Select(t => "DELETE FROM " + t).ToArray();
        }

        /// <summary>
        /// Each string in filas is pasted verbatim into VALUES, so it must already hold quoted SQL
        /// literals in the order of columnas; no rows yields an empty array.
        /// </summary>
        internal static string[] Filas(string tabla, string columnas, params string[] filas)
        {
            return filas.Select(f => "INSERT INTO " + tabla + " (" + columnas + ") VALUES (" + f + ")").ToArray();
        }

        /// <summary>Every value of every row, joined by '|'.</summary>
        internal static string Sql(Datos bd, string sql)
        {
            // Flattens row by row and column by column, so two rows of two columns give "a|b|c|d".
            // DBNull prints as empty text, which is why some expected strings have empty slots
            // between bars.
            return string.Join("|", bd.Consulta(sql).Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));
        }

        /// <summary>
        /// Lets a row be written inline as F(...) inside the params object[][] of Tabla.
        /// </summary>
        internal static object[] F(params object[] valores) { return valores; }

        /// <summary>A table as a caller builds it: columns typed by the first row, the first <paramref name="clave"/> the key, rows Added.</summary>
        internal static DataTable Tabla(string nombre, int clave, string columnas, params object[][] filas)
        {
            var t = new DataTable(nombre);
            string[] nombres = columnas.Split(',');
            // Column types come from the first row's values, so a DateTime value gives a DateTime
            // column and 4 gives an int column. With no rows every column is string, and later
            // rows must match the first row's types.
            for (int i = 0; i < nombres.Length; i++)
                t.Columns.Add(nombres[i], filas.Length > 0 ? filas[0][i].GetType() : typeof(string));
            // clave 0 gives an empty key, which is how the keyless positional copy tables of
            // CLOSE-TRA-ORD are built.
            t.PrimaryKey = t.Columns.Cast<DataColumn>().Take(clave).ToArray();
            // The key is set before rows are added, so duplicate keys in filas throw here rather
            // than in the database; Rows.Add leaves each row Added, so a save treats it as an
            // insert.
            foreach (var fila in filas) t.Rows.Add(fila);
            return t;
        }

        /// <summary>Rows read, then changed (Modified), as a screen hands them back.</summary>
        private static DataTable Cambiada(DataTable t, string columna, object valor)
        {
            // Rows must be Unchanged before the edit; otherwise they stay Added and a save would
            // insert them instead of updating.
            t.AcceptChanges();
            // Every row gets the same value, so with two lines both become Modified with, for
            // example, TRD_CANF 4.
            foreach (DataRow r in t.Rows) r[columna] = valor;
            return t;
        }

        [Fact(DisplayName = "TRA-QUERY")]
        public void TRA_QUERY()
        {
            var ln = new LN_Traspasos();
            // The first argument is a TOP clause and the second a WHERE filter; empty strings
            // return all four seeded headers.
            Assert.Single(ln.ObtenerTraspasosCabecera("TOP 1", "TR_ESTCONF = 'N'").Rows);
            Assert.Equal(4, ln.ObtenerTraspasosCabecera("", "").Rows.Count);
            // Lines with special-client lots carry those lots, run together (FOR XML PATH + STUFF), for their own.
            var det = ln.ObtenerTraspasosDetalle("", "tr_fol = 'T1'");
            // P1 has two special-client lots, so its lot text becomes " L1, L2" with a leading
            // space. P2 has none and keeps its own lot X2.
            Assert.Equal(new[] { " L1, L2", "X2" }, det.Rows.Cast<DataRow>().OrderBy(r => r["PR_COD"]).Select(r => (string)r["TRD_LOTE"]));
            Assert.Equal("X3", ln.ObtenerTraspasosDetalle("", "tr_fol = 'T2'").Rows[0]["TRD_LOTE"]);
            Assert.Equal("ana", ln.ObtenerControlTraspasos("", "TR_FOL = 'T5'").Rows[0]["US_LOGIN"]);
            Assert.Equal("eva", ln.ObtenerOrdenCabecera("TOP 5", "oco_ESTADO = 'N'").Rows[0]["oco_USUARIO_INGRESO"]);
            Assert.Single(ln.ObtenerOrdenDetalle("", "ocd_NUMERO_ORDEN = 'OC1'").Rows);
            Assert.Single(ln.ObtenerControlOrdenes("", "").Rows);
            // T1 has two lines of 10 and 5 units, so NoItems gives 2 and NoArticulos gives 15.
            Assert.Equal("2|15", ln.NoItems("T1", "TF") + "|" + ln.NoArticulos("T1", "TF"));
            // Folios and types are passed as ready-quoted lists; T2 adds one line of 3 units, so
            // the joined counts read 2|15|1|3.
            var cuentas = ln.Obtener_NoItems_NoArticulos("'T1','T2'", "'TF'").Rows.Cast<DataRow>().OrderBy(r => r["tr_fol"]);
            Assert.Equal("2|15|1|3", string.Join("|", cuentas.SelectMany(r => new[] { r["noitems"], r["noarticulos"] })));
            Assert.ThrowsAny<Exception>(() => ln.NoArticulos("NO", "TF"));   // no line, no sum
        }

        /// <summary>A transfer downloaded from EASY, with a new user, article, location, barcode and inventory row.</summary>
        private static string GuardarT9(string tablaOrdenCompra)
        {
            // The five leading columns form the key. The estado edit marks the order row Modified,
            // so the save updates it in Datos.Easy rather than inserting it.
            var oc = Cambiada(Tabla(tablaOrdenCompra, 5, "compania,idbodega_org,numero_orden_compra,oficina_org,tipo,estado", F("01", "B1", "T9", "O1", "TF", "AUTORIZADO")), "estado", "PROCESADO");
            // The id columns sent as 0 (UB_ID, AC_COD, INV_COD) receive new ids from CONTADORES;
            // the P3 line's UB_ID 0 is replaced by the new location id.
            return new LN_Traspasos().GuardarTraspaso(
                Tabla("TRASPASOCAB", 2, "TR_FOL,TR_TIPOMOV,TR_FECEM,TR_ESTADO", F("T9", "TF", new DateTime(2024, 3, 20, 8, 30, 0), "A")),
                Tabla("TRASPASODET", 3, "TR_FOL,TR_TIPOMOV,PR_COD,TRD_CAND,UB_ID", F("T9", "TF", "P1", 4, 0), F("T9", "TF", "P3", 2, 0)),
                Tabla("USUARIO", 1, "US_LOGIN,US_NOMBRE", F("nuevo", "Nuevo")), Tabla("ARTICULO", 1, "PR_COD,PR_NOMBRE", F("P3", "AMOXICILINA")),
                Tabla("UBICACION", 2, "UB_ID,PR_COD,UB_DETAL", F(0, "P3", "TEMP")), Tabla("ARTCODB", 1, "AC_COD,PR_COD,PR_CODB", F(0, "P3", "7861")),
                Tabla("INVENTARIO", 1, "INV_COD,PR_COD,UB_ID", F(0, "P3", 0)), Tabla("CONTROL_TRA", 2, "TR_FOL,TR_TIPOMOV,US_LOGIN", F("T9", "TF", "nuevo")),
                oc, Tabla("tbl_ordencompra_detalle", 1, "codigo_producto"));
        }

        private static void Contadores()
        {
            // Seeds the three counters the transfer save reads; without them GuardarTraspaso
            // returns the counter error that the next fact checks.
            Datos.Bodega.Ejecutar(Filas("CONTADORES", "NombreTabla, Tipo, Contador", "'UBICACION', 'UBICACION', 100", "'ARTCODB', 'ARTCODB', 20", "'INVENTARIO', 'INVENTARIO', 7"));
        }

        [Fact(DisplayName = "TRA-SAVE")]
        public void TRA_SAVE()
        {
            // With counters 100, 20 and 7, the new location, barcode and inventory ids are 101, 21
            // and 8. CONTADORES sorted by name descending reads UBICACION, INVENTARIO, ARTCODB,
            // hence the tail 101|8|21.
            Contadores();
            Assert.Equal("OK", GuardarT9("tbl_ordencompra"));
            // New ids come from the counters (saved back); the new location reaches the line and the inventory row.
            Assert.Equal("101|21|8|101|101|8|21", Sql(Datos.Bodega, "SELECT d.UB_ID, a.AC_COD, i.INV_COD, i.UB_ID FROM TRASPASODET d, ARTCODB a, INVENTARIO i WHERE d.PR_COD = 'P3'") + "|" +
                Sql(Datos.Bodega, "SELECT Contador FROM CONTADORES ORDER BY NombreTabla DESC"));
            // convert style 120 prints the stored emission value as yyyy-mm-dd hh:mi:ss, showing
            // the time part survived. The count of 1 shows the new user row was added once.
            Assert.Equal("2024-03-20 08:30:00|nuevo|1", Sql(Datos.Bodega, "SELECT convert(varchar, TR_FECEM, 120), (SELECT US_LOGIN FROM CONTROL_TRA WHERE TR_FOL = 'T9'), " +
                "(SELECT count(*) FROM USUARIO WHERE US_LOGIN = 'nuevo') FROM TRASPASOCAB WHERE TR_FOL = 'T9'"));
            Assert.Equal("PROCESADO", Sql(Datos.Easy, "SELECT estado FROM tbl_ordencompra WHERE numero_orden_compra = 'T9'"));

            // A consumption order: header and lines here, the EASY order changed.
            var cab = Tabla("[pl].[tbl_ordenconsumoCab]", 2, "oco_NUMERO_ORDEN,oco_TIPO_ORDEN,oco_ESTADO", F("OC2", "OCI", "N"));
            // The three-column key covers order number, order type and sequence.
            var det = Tabla("[pl].[tbl_ordenconsumoDet]", 3, "ocd_NUMERO_ORDEN,ocd_TIPO_ORDEN,ocd_SECUENCIAL,ocd_CODIGO_PRODUCTO", F("OC2", "OCI", 1, "P2"));
            // OC1 starts AUTORIZADO in Datos.Easy, and the Modified row turns it PROCESADO.
            var oc = Cambiada(Tabla("tbl_ordenconsumo", 1, "numero_orden,estado", F("OC1", "AUTORIZADO")), "estado", "PROCESADO");
            // The empty detail table passes no lines for tbl_ordenconsumo_detalle.
            Assert.Equal("OK", new LN_Traspasos().GuardarOrden(cab, det, oc, Tabla("tbl_ordenconsumo_detalle", 1, "numero_orden")));
            Assert.Equal("P2|PROCESADO", Sql(Datos.Bodega, "SELECT ocd_CODIGO_PRODUCTO FROM [pl].[tbl_ordenconsumoDet] WHERE ocd_NUMERO_ORDEN = 'OC2'") + "|" + Sql(Datos.Easy, "SELECT estado FROM tbl_ordenconsumo"));
        }

        [Fact]
        public void GuardarTraspasoSinContadorOConEasyFallidoNoGuardaNada()
        {
            // CONTADORES is empty at this point, so the save stops at the location counter and
            // returns that message instead of OK.
            Assert.Equal("Error al recuperar el contador de las ubicaciones", GuardarT9("tbl_ordencompra"));
            Contadores();
            // EASY refuses its part: the warehouse transaction is rolled back too.
            Assert.NotEqual("OK", GuardarT9("tbl_no_existe"));
            // Zero T9 headers, zero locations and a counter still at 100 show that neither failed
            // call left anything in Datos.Bodega.
            Assert.Equal("0|0|100", Sql(Datos.Bodega, "SELECT (SELECT count(*) FROM TRASPASOCAB WHERE TR_FOL = 'T9'), (SELECT count(*) FROM UBICACION), Contador FROM CONTADORES WHERE NombreTabla = 'UBICACION'"));
        }

        [Fact(DisplayName = "CLOSE-TRA-ORD")]
        public void CLOSE_TRA_ORD()
        {
            // The PICKING rows supply the picker and start time that a newly added incentive row
            // takes on; the seeded incentive row for P1 is the one updated later.
            Datos.Bodega.Ejecutar(Filas("PICKING", "P_FOL, US_LOGIN, P_TIPO, P_FECHAINI", "'T1', 'luis', 'TF', '2024-03-10 09:00:00'", "'OC1', 'luis', 'OCI', '2024-03-10 09:00:00'"))
                .Ejecutar("INSERT INTO PL_IncentivosPicking (pip_numero_movimiento, pip_tipo_movimiento, pip_codigo_articulo, pip_codigo_barra_articulo) VALUES ('T1', 'TF', 'P1', '111')");
            var ln = new LN_Traspasos();
            // Built by factories so each ModificarTraspaso call receives new tables whose rows are
            // freshly Modified.
            Func<DataTable> cab = () => Cambiada(Tabla("TRASPASOCAB", 2, "TR_FOL,TR_TIPOMOV,TR_USUD,TR_ESTCONF", F("T1", "TF", "ana", "N")), "TR_ESTCONF", "D");
            // Both lines become TRD_CANF 4, so the P2 line read back shows 4 instead of its seeded
            // 5.
            Func<DataTable> det = () => Cambiada(Tabla("TRASPASODET", 3, "TR_FOL,TR_TIPOMOV,PR_COD,TRD_CANF,TRD_CANFF", F("T1", "TF", "P1", 10, 0), F("T1", "TF", "P2", 5, 0)), "TRD_CANF", 4);
            Func<DataTable> control = () => Tabla("CONTROL_TRA", 2, "TR_FOL,TR_TIPOMOV,US_LOGIN", F("T1", "TF", "ana"));
            // The purchase-order copy, by position: its lines in the fourth table, its header in the fifth.
            Func<DataTable> lineas = () => Tabla("l", 0, "a,b,c,d,e,f,g,h", F("T1", "01", 1, "P1", "TF", "O1", "B1", 4), F("T1", "01", 2, "P2", "TF", "O1", "B1", 4));
            Func<DataTable> encabezado = () => Tabla("c", 0, "a,b,c,d,e", F("T1", "TF", "O1", "B1", "D"));
            Assert.Equal("OK", ln.ModificarTraspaso(cab(), det(), control(), lineas(), encabezado()));
            // One purchase-order header and two detail rows come out of the five-column and
            // eight-column positional tables.
            Assert.Equal("D|4|1|2", Sql(Datos.Bodega, "SELECT c.TR_ESTCONF, d.TRD_CANF, (SELECT count(*) FROM PL_OrdenCompra_CAB), (SELECT count(*) FROM PL_OrdenCompra_DET) " +
                "FROM TRASPASOCAB c JOIN TRASPASODET d ON d.TR_FOL = c.TR_FOL WHERE c.TR_FOL = 'T1' AND d.PR_COD = 'P2'"));

            // With picking incentives: the picking is closed from this machine's address; incentive rows are updated
            // (Accion A) or added with the picker and picking date; impulse articles are added; each step is logged.
            Datos.Bodega.Ejecutar(Borrar("CONTROL_TRA,PL_OrdenCompra_CAB,PL_OrdenCompra_DET"));
            // Accion is decided per row: A updates the seeded P1 row, keeping its empty picker and
            // picking date, and N inserts the P2 row.
            var incentivos = Tabla("i", 0, "pip_numero_movimiento,pip_tipo_movimiento,pip_codigo_articulo,pip_codigo_barra_articulo,pip_usuario_picking,pip_usuario_certificado," +
                "pip_fecha_picking,pip_fecha_certificado,pip_error_articulos_mas,pip_error_no_articulos,pip_total_errores,Accion",
                F("T1", "TF", "P1", "111", "", "eva", "", "2024-03-10 10:00:00", 1, 0, 1, "A"), F("T1", "TF", "P2", "222", "", "eva", "", "2024-03-10 10:00:00", 0, 2, 2, "N"));
            // One impulse row of 3 articles, read back as the final 3 of the incentive check.
            var impulso = Tabla("m", 0, "imp_movimiento,imp_tipo_movimiento,imp_codigo_articulo,imp_usuario_certificador,imp_cantidad_articulos,imp_usuario_Autorizador", F("T1", "TF", "P2", "eva", 3, "ana"));
            Assert.Equal("OK", ln.ModificarTraspaso(cab(), det(), control(), lineas(), encabezado(), incentivos, impulso));
            // pkg_estado_apertura becomes C and the opening user is the transfer's TR_USUD. The
            // machine column only has to parse as an IP address, since its value depends on the
            // host.
            var picking = Datos.Bodega.Consulta("SELECT pkg_estado_apertura, pkg_usuario_apertura, pkg_ip_maquina FROM PICKING WHERE P_FOL = 'T1'").Rows[0];
            System.Net.IPAddress ip;
            Assert.True(picking[0] + "|" + picking[1] == "C|ana" && System.Net.IPAddress.TryParse((string)picking[2], out ip));
            // The picking date goes as text under SET LANGUAGE english: read month first.
            Assert.Equal("|eva|1||luis|eva|2|2024-03-10 09:00:00|3", Sql(Datos.Bodega, "SELECT pip_usuario_picking, pip_usuario_certificado, pip_total_errores, " +
                "convert(varchar, pip_fecha_picking, 120) FROM PL_IncentivosPicking ORDER BY pip_codigo_articulo") + "|" + Sql(Datos.Bodega, "SELECT imp_cantidad_articulos FROM PL_ArticulosImpulsacion"));
            // The business layer writes its trace to this file beside the test binaries; the two
            // markers show that the state change and the impulse insert were logged.
            string log = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Bodega-pruebas.log"));
            Assert.True(log.Contains("Antes de Cambiar el Estado") && log.Contains("INSERT INTO dbo.PL_ArticulosImpulsacion"));

            // A consumption order: header, lines and control here, the order copy ([pl].[tbl_ordenconsumo]) by position.
            var ocCab = Cambiada(Tabla("[pl].[tbl_ordenconsumoCab]", 2, "oco_NUMERO_ORDEN,oco_TIPO_ORDEN,oco_USUARIO_INGRESO,oco_ESTADO", F("OC1", "OCI", "eva", "N")), "oco_ESTADO", "D");
            // ocd_CANTIDAD_DESPACHADA goes from 0 to 9 on the single line.
            var ocDet = Cambiada(Tabla("[pl].[tbl_ordenconsumoDet]", 3, "ocd_NUMERO_ORDEN,ocd_TIPO_ORDEN,ocd_SECUENCIAL,ocd_CODIGO_PRODUCTO,ocd_CANTIDAD_DESPACHADA", F("OC1", "OCI", 1, "P1", 0)), "ocd_CANTIDAD_DESPACHADA", 9);
            // The changed co_usuario proves the control row is updated, not only inserted.
            var ocControl = Cambiada(Tabla("[pl].[tbl_controlOrden]", 1, "co_numero_orden,co_usuario", F("OC1", "eva")), "co_usuario", "luis");
            // The positional copy here has five line columns and three header columns; the empty
            // incentives table means no incentive rows are written.
            Assert.Equal("OK", ln.ModificarOrden(ocCab, ocDet, ocControl, Tabla("l", 0, "a,b,c,d,e", F("OC1", "01", 1, "P1", 9)), Tabla("c", 0, "a,b,c", F("OC1", "OCI", "DESPACHADA")),
                Tabla("PL_IncentivosPicking", 0, "pip_numero_movimiento")));
            // The join of single-row tables yields one row: local header D, 9 dispatched, the new
            // controller, the copy header DESPACHADA with 9 dispatched, and the OC1 picking closed
            // (C).
            Assert.Equal("D|9|luis|DESPACHADA|9|C", Sql(Datos.Bodega, "SELECT c.oco_ESTADO, d.ocd_CANTIDAD_DESPACHADA, o.co_usuario, x.oco_ESTADO, y.ocd_CANTIDAD_DESPACHADA, p.pkg_estado_apertura " +
                "FROM [pl].[tbl_ordenconsumoCab] c, [pl].[tbl_ordenconsumoDet] d, [pl].[tbl_controlOrden] o, [pl].[tbl_ordenconsumo] x, [pl].[tbl_ordenconsumo_detalle] y, PICKING p WHERE p.P_FOL = 'OC1'"));
        }

        [Fact(DisplayName = "TRA-LOTS-BULK")]
        public void TRA_LOTS_BULK()
        {
            // It speaks to SQL Server itself (ServidorSqlBodega, 127.0.0.1 here): with none there, its own "FALSE".
            var lotes = Tabla("lotes", 0, "numero_orden_compra,codigo_producto,TRD_LOTE,TRD_FECHA_CAD,TRD_REG_SANITARIO,TRD_FECHA_ELAB", F("T1", "P1", "L7", "2026-01-01", "RS1", "2024-01-01"));
            // With no server reachable, the method returns FALSE instead of throwing.
            Assert.Equal("FALSE", new LN_Traspasos().setGuardarTablasMasivamente(lotes));
            // Lot L7 from the bulk table was not written, so T1's P1 line still has X1.
            Assert.Equal("X1", Sql(Datos.Bodega, "SELECT TRD_LOTE FROM TRASPASODET WHERE TR_FOL = 'T1' AND PR_COD = 'P1'"));
        }

        [Fact(DisplayName = "TRA-PRINT-ONE")]
        public void TRA_PRINT_ONE()
        {
            var ln = new LN_Traspasos();
            // T5 is confirmed (D), so its header comes back with the zone name reached through
            // ID_ZONA and the destination warehouse name.
            var cab = ln.ObtenerTraspasoCabImpresion("T5", "TF");
            Assert.Equal("NORTE|D|FARMACIA 5", cab.Rows[0]["Zona"] + "|" + cab.Rows[0]["estado"] + "|" + cab.Rows[0]["bodegaDes"]);
            Assert.Empty(ln.ObtenerTraspasoCabImpresion("T1", "TF").Rows);   // not confirmed
            // The special-client lot and quantity stand for the line's own; the total is the invoiced quantity at PVP.
            var det = ln.ObtenerTraspasoDetImpresion("T5", "TF").Rows.Cast<DataRow>().OrderBy(r => r["codigoarticulo"]);
            // P1 has 8 invoiced units at PVP 1.5, giving 12, with lot L9 from the special-client
            // table. P2 has no special-client lot, so it keeps X6 and totals 2 × 2 = 4.
            Assert.Equal("P1|PARACETAMOL|8|L9|12|P2|IBUPROFENO|2|X6|4", string.Join("|", det.SelectMany(r => new[] { r["codigoarticulo"], r["nombrearticulo"], r["cantidadfacturada"], r["lote_bap"], Convert.ToDecimal(r["Total"]).ToString("0.##") })));
        }

        [Fact(DisplayName = "MOV-VOID")]
        public void MOV_VOID()
        {
            var gen = new LN_GENERAL();
            // Unconfirmed transfers of the dates and aisles, not on a route sheet, with their lines and units.
            var traspasos = gen.ObtenerTraspasos("2024/03/01", "2024/03/31", "ana", "'A','B'");
            // T1 (aisle A, estado A) shows ESPERA and T2 (aisle B, estado C) shows IMPRESO. T3 is
            // dropped because CONTROL_TRST lists it, and T5 because it is already confirmed.
            // USUARIO_MOD echoes the user argument.
            Assert.Equal("T1|ESPERA|2|15|ana|T2|IMPRESO|1|3|ana", string.Join("|", traspasos.Rows.Cast<DataRow>().SelectMany(r => new[] { r["MOV"], r["ESTADO"], r["ITEMS"], r["ARTICULOS"], r["USUARIO_MOD"] })));
            // Starting after T1's date leaves only T3 in aisle A, and CONTROL_TRST excludes it.
            Assert.Empty(gen.ObtenerTraspasos("2024/03/11", "2024/03/31", "ana", "'A'").Rows);
            var pedidos = gen.ObtenerPedidos("2024/03/01", "2024/03/31", "ana", "'A'");
            // PE1 has two lines of 7 and 1 units, so ITEMS is 2 and ARTICULOS is 8; TIPO_MOV reads
            // P.
            Assert.Equal("PE1|P|2|8", string.Join("|", pedidos.Rows[0]["MOV"], pedidos.Rows[0]["TIPO_MOV"], pedidos.Rows[0]["ITEMS"], pedidos.Rows[0]["ARTICULOS"]));

            // The chosen rows go into the log table; the movement is voided here, then its source document in EASY.
            var anulados = gen.ObtenerEstructura_tbl_movimientos_anulados();
            // Rows.Add with an ItemArray fills columns by position, so this relies on both tables
            // listing their columns in the same order.
            anulados.Rows.Add(traspasos.Rows[0].ItemArray);
            // The second argument selects which kind of movement is voided.
            Assert.Equal("OK", gen.GuardarTraspasoPedidoAnulado(anulados, "TRASPASO"));
            // TR_ESTCONF goes from N to A, the log row keeps movement, user and the 15 articles,
            // and purchase order T1 in Datos.Easy becomes ANULADO.
            Assert.Equal("A|T1|ana|15|ANULADO", Sql(Datos.Bodega, "SELECT TR_ESTCONF FROM TRASPASOCAB WHERE TR_FOL = 'T1'") + "|" + Sql(Datos.Bodega, "SELECT MOV, USUARIO_MOD, ARTICULOS FROM tbl_movimientos_anulados") +
                "|" + Sql(Datos.Easy, "SELECT estado FROM tbl_ordencompra WHERE numero_orden_compra = 'T1'"));
            anulados = gen.ObtenerEstructura_tbl_movimientos_anulados();
            anulados.Rows.Add(pedidos.Rows[0].ItemArray);
            Assert.Equal("OK", gen.GuardarTraspasoPedidoAnulado(anulados, "PEDIDO"));
            // For a customer order, the local ESTADOCONF becomes A and the Datos.Easy order state
            // goes from DP to N.
            Assert.Equal("A|N", Sql(Datos.Bodega, "SELECT ESTADOCONF FROM PEDIDO_CAB") + "|" + Sql(Datos.Easy, "SELECT estado_pedido FROM com_orden_pedidos"));

            // Only the EASY document, by type; an unknown type does nothing.
            var art = new LN_Articulos();
            // OCI changes tbl_ordenconsumo and TF changes tbl_ordencompra; the unknown type XX
            // still returns OK.
            Assert.Equal("OK|OK|OK", art.expr_actualizarEstadoTraspasoPedido("OC1", "OCI") + "|" + art.expr_actualizarEstadoTraspasoPedido("T9", "TF") + "|" + art.expr_actualizarEstadoTraspasoPedido("T9", "XX"));
            Assert.Equal("ANULADO|ANULADO", Sql(Datos.Easy, "SELECT estado FROM tbl_ordenconsumo") + "|" + Sql(Datos.Easy, "SELECT estado FROM tbl_ordencompra WHERE numero_orden_compra = 'T9'"));
        }
    }
}
