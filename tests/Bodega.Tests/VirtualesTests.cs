/*
 * Drives LN_EASY's virtual, head-office (TA) and pharmacy (TF) transfer saves and its
 * remission-guide helpers against Datos.Easy and Datos.Bodega. The Sap class records each order it
 * receives in Sap.Recibidos, and setting a Sap.Stock entry below a line's quantity makes that
 * order be refused. Tabla builds empty tables from the live schema and Filas fills them from
 * name/value pairs. Cabecera, Lineas, Original, Movinvent and Gen assemble the header, lines,
 * kardex and pending-return rows each save needs. The eje_ejecucion flag, switched between EASY
 * and SAP inside the facts, selects which path a save takes.
 */
using System;
using System.Data;
using System.Linq;
using Bodega.LogicaDatos.IntegracionSAPTraspasos;
using Bodega.LogicaNegocios;
using Bodega.Stubs.Servicios;
using Xunit;

namespace Bodega.Tests
{
    /// <summary>Virtual, head-office and pharmacy transfers in EASY, with the SAP and guide-writer stand-ins.</summary>
    public class VirtualesTests
    {
        /// <summary>
        /// ADO rowset XML shell; {0} takes z:row elements whose attributes are the column values.
        /// </summary>
        private const string Rs = "<xml xmlns:rs='urn:schemas-microsoft-com:rowset' xmlns:z='#RowsetSchema'><rs:data>{0}</rs:data></xml>";
        /// <summary>
        /// Two guide detail rows, A1 with 5 and A2 with 3, matching Lineas.
        /// </summary>
        private static readonly string Detalle = string.Format(Rs, "<z:row codigo_producto='A1' cantidad='5'/><z:row codigo_producto='A2' cantidad='3'/>");
        // server|sql user|sql password|user|database|branch|interface...|motive|COM server
        private const string DatosGuia = "127.0.0.1|sa|clave|bodega|EasyGestionEmpresarial|004|N||N|INV|S|TA|127.0.0.1";
        // The pharmacy transfer reads slots 2 and 3 as establishment and emission point of the guide number.
        private const string DatosGuiaFarmacia = "127.0.0.1|sa|001|4|EasyGestionEmpresarial|004|N||N|INV|S|TF|127.0.0.1";

        /// <summary>
        /// Runs once for the class, before any instance is built.
        /// </summary>
        static VirtualesTests() { Servidores.Sap(); }

        public VirtualesTests()
        {
            // Sap.Stock and Sap.Recibidos are static, so they are cleared per fact; otherwise a
            // refusal or a received order from one fact would carry into the next.
            Sap.Stock.Clear();
            Sap.Recibidos.Clear();
            var e = Datos.Easy;
            // Each listed table is passed to Llenar with no rows, leaving it empty so counts see
            // only what the fact writes.
            foreach (var t in new[] { "VIRT_TRASPASOCAB", "VIRT_TRASPASODET", "GEN_MovTraspasosDevoluciones_Det", "tbl_maestroguiaremision", "tbl_detalleguiaremision",
                "tbl_movinvent", "tbl_movinvent_tmp", "tbl_maestromovinvent", "sap.tbl_LogSeguimientoSAP", "sap.tbl_LogSeguimientoTraspasosSAP", "inv.tbl_TransferenciaBC_cab" })
                e.Llenar(t, "");
            // The flag starts at EASY, so saves take the non-SAP path until a fact updates it.
            // Oficina 120 maps to the centre F120, valor_POS 10 and 6 multiply the ordered units,
            // A1 and A2 start at 500 and 90 in stock, and purchase orders 301 to 306 start with
            // id_convenio 0.
            e.Llenar("par.tbl_par_EjecucionEasyGestionEmpresarialSAP", "eje_sistema, eje_ejecucion", "('FACTURACIONMATRIZ', 'EASY')")
                .Llenar("Oficina", "Oficina, ofi_codigo_auxiliar", "('120', 'F120')").Llenar("tbl_articulos", "codigo, valor_POS", "('A1', 10)", "('A2', 6)")
                .Llenar("tbl_bodegaproducto", "oficina, sucursal, idbodega, codigo, existencias", "('001', '004', '001', 'A1', 500)", "('001', '004', '001', 'A2', 90)")
                .Llenar("tbl_bodegas", "idbodega, id_almacen_sap", "('001', 'A001')")
                .Llenar("Secuencia", "Oficina, tipo_doc, estado_autorizacion, estado_secuencia, digitos_secuencia_SRI", "('001', 'M', 'Activa', 'Activa', 9)")
                .Llenar("RM_RecibirDetalleFacturaLote", "rfl_codigo, rfl_lote, rfl_fecha_registro", "('A1', 'L7', '2024-01-01')")
                .Llenar("GEN_MovTraspasosDevoluciones_Cab", "mtc_numero_tras_dev, mtc_tipo_movimiento, mtc_oficina, mtc_sucursal, mtc_destino, mtc_estado", "(40, 'DV', '120', '002', '001', 'PENDIENTE')")
                .Llenar("tbl_ordencompra", "compania, idbodega_org, numero_orden_compra, oficina_org, tipo, id_convenio",
                    Enumerable.Range(301, 6).Select(n => "('01', '001', '" + n + "', '001', 'TA', 0)").ToArray());
            // The TF counter at 700 gives the number of the first pharmacy transfer.
            Datos.Bodega.Llenar("TRASPASOCAB", "").Llenar("TRASPASODET", "").Llenar("CONTADORES", "NombreTabla, Tipo, Contador", "('TRASPASOCAB', 'TF', 700)");
        }

        private static DataTable Tabla(Datos db, string nombre, params string[] clave)
        {
            // WHERE 1 = 0 returns the table's schema with no rows, so every real column exists
            // with its stored type.
            var t = db.Consulta("SELECT * FROM " + nombre + " WHERE 1 = 0");
            t.TableName = nombre;
            // With no key names the table is keyless, as Movinvent and Gen need.
            t.PrimaryKey = clave.Select(c => t.Columns[c]).ToArray();
            return t;
        }

        private static DataTable Filas(DataTable t, params object[][] filas)
        {
            foreach (var valores in filas)
            {
                var fila = t.NewRow();
                // valores alternates column name and value, so an odd count fails on the last i +
                // 1; columns not named stay DBNull.
                for (int i = 0; i < valores.Length; i += 2)
                    fila[(string)valores[i]] = valores[i + 1];
                // Rows are left Added, so the saves insert them.
                t.Rows.Add(fila);
            }
            return t;
        }

        private static DataTable Cabecera(int fol, string tipo)
        {
            // Destination warehouse 120, origin 001, and tr_es_pedido_facturado N.
            return Filas(Tabla(Datos.Easy, "VIRT_TRASPASOCAB", "TR_FOL", "TR_TIPOMOV"), new object[] { "TR_FOL", fol, "TR_TIPOMOV", tipo, "ID_BODEGA", "120", "ID_BODEGA_ORG", "001",
                "TR_FECEM", new DateTime(2024, 3, 10), "TR_FECDES", new DateTime(2024, 3, 10), "tr_es_pedido_facturado", "N" });
        }

        private static DataTable Lineas(int fol, string tipo)
        {
            // A1 has 5 units with lot L2. A2 has 3 units, TRD_CANFF 1 and an empty lot, which
            // shows as an empty Lote in the orders sent to Sap.
            return Filas(Tabla(Datos.Easy, "VIRT_TRASPASODET", "TR_FOL", "TR_TIPOMOV", "TRD_CODL", "ID_BODEGA_ORG"),
                new object[] { "TR_FOL", fol, "TR_TIPOMOV", tipo, "TRD_CODL", 1, "ID_BODEGA_ORG", "001", "PR_COD", "A1", "TRD_CAND", 5, "TRD_CANF", 5, "TRD_CANFF", 0, "TRD_LOTE", "L2", "od_cantidad_facturado", 0 },
                new object[] { "TR_FOL", fol, "TR_TIPOMOV", tipo, "TRD_CODL", 2, "ID_BODEGA_ORG", "001", "PR_COD", "A2", "TRD_CAND", 3, "TRD_CANF", 3, "TRD_CANFF", 1, "TRD_LOTE", "", "od_cantidad_facturado", 0 });
        }

        private static DataTable Original(int fol, string tipo)
        {
            // The folio is text in Datos.Bodega, while the virtual tables use the int.
            return Filas(Tabla(Datos.Bodega, "TRASPASOCAB", "TR_FOL", "TR_TIPOMOV"), new object[] { "TR_FOL", fol.ToString(), "TR_TIPOMOV", tipo, "TR_ESTADO", "F" });
        }

        private static DataTable Movinvent(string movimiento)
        {
            // One keyless kardex line of 50 units of A1; num_mov ties it to its transfer.
            return Filas(Tabla(Datos.Easy, "tbl_movinvent"), new object[] { "compania", "01", "sucursal", "004", "oficina", "001", "tipo_mov", "STRASPASOS", "num_mov", movimiento, "secuencial", 1, "codigo_producto", "A1", "cantidad", 50 });
        }

        private static DataTable Gen(string tabla, int numero, params object[] mas)
        {
            // Extra name/value pairs are appended to the fixed return fields, so Gen(...,
            // "mtc_estado", "PROCESADO") also sets the state.
            return Filas(Tabla(Datos.Easy, tabla), new object[] { "mtc_numero_tras_dev", numero, "mtc_tipo_movimiento", "DV", "mtc_oficina", "120", "mtc_sucursal", "002", "mtc_destino", "001" }.Concat(mas).ToArray());
        }

        private static string Guia(string movimiento, string motivo)
        {
            // serie_factura is built as "001-004-" followed by the movement number.
            return string.Format(Rs, "<z:row num_mov='" + movimiento + "' Motivo='" + motivo + "' serie_factura='001-004-" + movimiento + "' mtg_estado_sri='P' mtg_estado_envio='001P'/>");
        }

        private static DataTable Consulta(string sql) { return Datos.Easy.Consulta(sql); }

        [Fact(DisplayName = "VIRT-BASIC")]
        public void VIRT_BASIC()
        {
            var ln = new LN_EASY();
            // The kardex argument can be omitted, given as an array with a null entry, or given as
            // a single table.
            Assert.Equal("OK", ln.GrabarTraspasoVirtual(Cabecera(201, "TV"), Lineas(201, "TV")));
            // The cast to object stops a params parameter from spreading the array, so it arrives
            // as a single value.
            Assert.Equal("OK", ln.GrabarTraspasoVirtual(Cabecera(202, "TV"), Lineas(202, "TV"), (object)new object[] { Movinvent("202"), null }));
            Assert.Equal("OK", ln.GrabarTraspasoVirtual(Cabecera(203, "TV"), Lineas(203, "TV"), new object[] { Movinvent("203") }));
            Assert.Equal(3, ln.ObtenerTraspasosCabeceraVirtual("", "TR_TIPOMOV = 'TV'").Rows.Count);
            Assert.Single(ln.ObtenerTraspasosCabeceraVirtual("TOP 1", "").Rows);
            Assert.Equal(2, ln.ObtenerTraspasosDetalleVirtual("", "TR_FOL = 202").Rows.Count);
            // Only 202 and 203 carried a kardex line, hence two rows.
            Assert.Equal(2, Consulta("SELECT * FROM tbl_movinvent").Rows.Count);

            // The pending returns, and the save that marks them processed.
            var pendientes = ln.obtenerTraspasoPendienteCab("TOP 5 ", "mtc_estado = 'PENDIENTE'");
            // Only return 40 is PENDIENTE.
            Assert.Single(pendientes.Rows);
            // The pending header read above is passed back with a return line of 2 units of A1,
            // and after the save its state is PROCESADO.
            Assert.Equal("OK", ln.GrabarTraspasoVirtual(Cabecera(204, "TV"), Lineas(204, "TV"), pendientes, new object[] { Gen("GEN_MovTraspasosDevoluciones_Det", 40, "mtd_codigo", "A1", "mtd_cantidad", 2) }));
            Assert.Equal("PROCESADO", ln.obtenerTraspasoPendienteCab("", "mtc_numero_tras_dev = 40").Rows[0]["mtc_estado"]);
            Assert.Single(ln.obtenerTraspasoPendienteDet("", "mtd_codigo = 'A1'").Rows);
        }

        [Fact]
        public void GrabarTraspasoVirtualEsUnaTransaccion()
        {
            var ln = new LN_EASY();
            // The second kardex line repeats the first one's key: nothing of the transfer stays.
            var kardex = Movinvent("205");
            // Clearing the key lets ImportRow copy the row into its own table, giving two
            // identical kardex lines.
            kardex.PrimaryKey = null;
            kardex.ImportRow(kardex.Rows[0]);
            // The database rejects the duplicate line, and the header and lines written before it
            // are undone as well.
            Assert.NotEqual("OK", ln.GrabarTraspasoVirtual(Cabecera(205, "TV"), Lineas(205, "TV"), new object[] { kardex }));
            Assert.Empty(Consulta("SELECT * FROM VIRT_TRASPASOCAB").Rows);
            Assert.Empty(Consulta("SELECT * FROM tbl_movinvent").Rows);
        }

        [Fact(DisplayName = "VIRT-MATRIZ")]
        public void VIRT_MATRIZ()
        {
            var ln = new LN_EASY();
            // Without SAP: the kardex lines go through tbl_movinvent_tmp into tbl_movinvent (PA_PL_CopiadoMasivoMovinvent),
            // the purchase order is marked (id_convenio 1), the guide is written and the original lands in the warehouse db.
            Assert.Equal("OK", ln.GrabarTraspasoVirtual(Cabecera(301, "TA"), Lineas(301, "TA"), Original(301, "TA"), new object[] { Movinvent("301"), null },
                DatosGuia, Guia("301", "TA"), Detalle));
            Assert.Single(Consulta("SELECT * FROM tbl_movinvent WHERE num_mov = '301'").Rows);
            Assert.Empty(Consulta("SELECT * FROM tbl_movinvent_tmp").Rows);
            // id_convenio moves from 0 to 1.
            Assert.Equal(1L, Convert.ToInt64(Consulta("SELECT id_convenio FROM tbl_ordencompra WHERE numero_orden_compra = '301'").Rows[0][0]));
            // The guide keeps motive TA and has one detail row per Detalle row, hence 2.
            Assert.Equal("TA|2", Consulta("SELECT m.Motivo || '|' || count(*) FROM tbl_maestroguiaremision m JOIN tbl_detalleguiaremision d ON d.numeroguiaremision = m.NumeroGuiaRemision WHERE m.num_mov = '301' GROUP BY m.Motivo").Rows[0][0]);
            Assert.Single(Datos.Bodega.Consulta("SELECT * FROM TRASPASOCAB WHERE TR_FOL = '301'").Rows);

            // With SAP: the purchase order asks for the units (TRD_CANF x valor_POS) at the destination's SAP centre.
            Datos.Easy.Ejecutar("UPDATE par.tbl_par_EjecucionEasyGestionEmpresarialSAP SET eje_ejecucion = 'SAP'");
            // Four columns form the key. The row is accepted and then SetModified, so the save
            // updates A1 from 500 to 450 instead of inserting.
            var bodega = Tabla(Datos.Easy, "tbl_bodegaproducto", "oficina", "sucursal", "idbodega", "codigo");
            Filas(bodega, new object[] { "oficina", "001", "sucursal", "004", "idbodega", "001", "codigo", "A1", "existencias", 450, "reservados", 0 });
            bodega.AcceptChanges();
            bodega.Rows[0].SetModified();
            Assert.Equal("OK", ln.GrabarTraspasoVirtual(Cabecera(302, "TA"), Lineas(302, "TA"), Original(302, "TA"), new object[] { bodega, Movinvent("302") },
                DatosGuia, Guia("302", "TA"), Detalle));
            // Exactly one order reached Sap, and it is of the I117Datos kind.
            var pedido = (I117Datos)Sap.Recibidos.Single();
            Assert.Equal("TA-302", pedido.Texto);
            // Quantities are TRD_CANF × valor_POS: A1 gives 5 × 10 = 50 with lot L2, A2 gives 3 ×
            // 6 = 18 with no lot, both for centre F120.
            Assert.Equal(new[] { "A1 50 F120 L2", "A2 18 F120 " }, pedido.Posicion.Select(p => p.Material + " " + p.Cantidad + " " + p.Centro + " " + p.Lote));
            Assert.Equal(450L, Convert.ToInt64(Consulta("SELECT existencias FROM tbl_bodegaproducto WHERE codigo = 'A1'").Rows[0][0]));
            // On the SAP path the kardex table is not written to tbl_movinvent.
            Assert.Empty(Consulta("SELECT * FROM tbl_movinvent WHERE num_mov = '302'").Rows);
            Assert.Single(Consulta("SELECT * FROM sap.tbl_LogSeguimientoTraspasosSAP WHERE lsp_traspaso = 302 AND lsp_estado = 'OK'").Rows);

            // The nine-argument form: SAP orders what is not invoiced yet and the stock goes down by it; without SAP
            // the kardex lines stay in tbl_movinvent_tmp. Both save the pending-return tables.
            var lineas = Lineas(303, "TA");
            // A2 now has 2 of its 3 units already invoiced.
            lineas.Rows[1]["od_cantidad_facturado"] = 2;
            // Kardex is passed as an empty array, and the two return tables come last.
            Assert.Equal("OK", ln.GrabarTraspasoVirtual(Cabecera(303, "TA"), lineas, Original(303, "TA"), new object[0], DatosGuia, Guia("303", "TA"), Detalle,
                Gen("GEN_MovTraspasosDevoluciones_Cab", 303, "mtc_estado", "PROCESADO"), Gen("GEN_MovTraspasosDevoluciones_Det", 303, "mtd_codigo", "A1", "mtd_cantidad", 5)));
            Assert.Equal(new[] { 50, 18 }, ((I117Datos)Sap.Recibidos.Last()).Posicion.Select(p => p.Cantidad));
            // Stock falls by the uninvoiced units times valor_POS: A1 450 − 5 × 10 = 400, A2 90 −
            // (3 − 2) × 6 = 84.
            Assert.Equal("A1 400|A2 84", string.Join("|", Consulta("SELECT codigo || ' ' || existencias FROM tbl_bodegaproducto ORDER BY codigo").Rows.Cast<DataRow>().Select(r => r[0])));
            Assert.Single(Consulta("SELECT * FROM GEN_MovTraspasosDevoluciones_Det WHERE mtc_numero_tras_dev = 303").Rows);
            Datos.Easy.Ejecutar("UPDATE par.tbl_par_EjecucionEasyGestionEmpresarialSAP SET eje_ejecucion = 'EASY'");
            Assert.Equal("OK", ln.GrabarTraspasoVirtual(Cabecera(304, "TA"), Lineas(304, "TA"), Original(304, "TA"), new object[] { Movinvent("304") }, DatosGuia, Guia("304", "TA"), Detalle,
                Gen("GEN_MovTraspasosDevoluciones_Cab", 304), Gen("GEN_MovTraspasosDevoluciones_Det", 304, "mtd_codigo", "A1")));
            // With the flag back at EASY, the kardex line stays in tbl_movinvent_tmp.
            Assert.Single(Consulta("SELECT * FROM tbl_movinvent_tmp WHERE num_mov = '304'").Rows);
            // Transfers 301 to 304 all reached Datos.Bodega.
            Assert.Equal(4, Datos.Bodega.Consulta("SELECT * FROM TRASPASOCAB").Rows.Count);
        }

        [Fact]
        public void TraspasoMatrizRechazadoOYaRegistradoEnSap()
        {
            var ln = new LN_EASY();
            Datos.Easy.Ejecutar("UPDATE par.tbl_par_EjecucionEasyGestionEmpresarialSAP SET eje_ejecucion = 'SAP'");
            // SAP refuses: nothing is saved and the refusal is logged.
            Sap.Stock["A2"] = 10;
            Assert.Equal("Error respuesta SAP", ln.GrabarTraspasoVirtual(Cabecera(305, "TA"), Lineas(305, "TA"), Original(305, "TA"), new object[0], DatosGuia, Guia("305", "TA"), Detalle));
            Assert.Empty(Consulta("SELECT * FROM VIRT_TRASPASOCAB").Rows);
            // lsa_respuesta is empty; lsa_detalle holds the refusal text followed, after a bar, by
            // the stage text.
            Assert.Equal("|Stock no disponible en material A2|ERROR ENVIAR A SAP", Consulta("SELECT lsa_respuesta || '|' || lsa_detalle FROM sap.tbl_LogSeguimientoSAP WHERE lsa_documento = 305").Rows[0][0]);
            // An order SAP already holds ("Número de Factura Ya registrado") is posted all the same, without a new
            // log line; the guide already written for it is kept.
            Sap.Stock.Clear();
            Assert.Equal("OK", ln.GrabarTraspasoVirtual(Cabecera(306, "TA"), Lineas(306, "TA"), Original(306, "TA"), new object[0], DatosGuia, Guia("306", "TA"), Detalle));
            // Only the virtual and warehouse rows are removed; the guide and the log line remain,
            // so 306 is sent again.
            Datos.Easy.Ejecutar("DELETE FROM VIRT_TRASPASOCAB", "DELETE FROM VIRT_TRASPASODET");
            Datos.Bodega.Ejecutar("DELETE FROM TRASPASOCAB");
            Assert.Equal("OK", ln.GrabarTraspasoVirtual(Cabecera(306, "TA"), Lineas(306, "TA"), Original(306, "TA"), new object[0], DatosGuia, Guia("306", "TA"), Detalle));
            // Three orders reached Sap: the refused 305 and 306 twice.
            Assert.Equal(3, Sap.Recibidos.Count);
            Assert.Single(Consulta("SELECT * FROM sap.tbl_LogSeguimientoTraspasosSAP WHERE lsp_traspaso = 306").Rows);
            Assert.Single(Consulta("SELECT * FROM VIRT_TRASPASOCAB WHERE TR_FOL = 306").Rows);
            Assert.Single(Consulta("SELECT * FROM tbl_maestroguiaremision WHERE num_mov = '306'").Rows);
            // Without SAP, a movement with no kardex lines to copy is undone.
            Datos.Easy.Ejecutar("UPDATE par.tbl_par_EjecucionEasyGestionEmpresarialSAP SET eje_ejecucion = 'EASY'");
            // No kardex tables are passed, so the copy procedure for 301 fails and its error text
            // begins the result.
            Assert.StartsWith("Error al realizar ejecutar el procedimiento [PA_PL_CopiadoMasivoMovinvent 301]",
                ln.GrabarTraspasoVirtual(Cabecera(301, "TA"), Lineas(301, "TA"), Original(301, "TA"), new object[0], DatosGuia, Guia("301", "TA"), Detalle));
            Assert.Empty(Consulta("SELECT * FROM VIRT_TRASPASOCAB WHERE TR_FOL = 301").Rows);
        }

        private static DataTable Kardex(string referencia)
        {
            // Kardex master row numbered K plus the reference; num_mov ties it to the Movinvent
            // lines of the same reference.
            return Filas(Tabla(Datos.Easy, "tbl_maestromovinvent"), new object[] { "numero_doc_inv", "K" + referencia, "compania", "01", "sucursal", "004", "oficina", "001", "tipo_mov", "STRASPASOS", "num_mov", referencia });
        }

        private static DataTable LineasPl()
        {
            // The local line of the pharmacy transfer, numbered by the save together with its
            // header.
            return Filas(Tabla(Datos.Bodega, "TRASPASODET", "TR_FOL", "TR_TIPOMOV", "PR_COD"), new object[] { "TR_FOL", "0", "TR_TIPOMOV", "TF", "PR_COD", "A1", "TRD_CAND", 5 });
        }

        private static DataTable CabeceraPl()
        {
            return Filas(Tabla(Datos.Bodega, "TRASPASOCAB", "TR_FOL", "TR_TIPOMOV"), new object[] { "TR_FOL", "0", "TR_TIPOMOV", "TF" });
        }

        [Fact(DisplayName = "VIRT-FARMACIA")]
        public void VIRT_FARMACIA()
        {
            var ln = new LN_EASY();
            // @num_mov and @Comentari2 are filled by the save with the transfer number and the
            // guide number.
            string guia = string.Format(Rs, "<z:row num_mov='@num_mov' comentario2='@Comentari2' Motivo='TF' mtg_estado_sri='P' mtg_estado_envio='001P'/>");
            // Without SAP: the next TF number of the warehouse, the guide number from it, kardex and both transfers.
            Assert.Equal("OK|700", ln.GrabarTraspasoFarmacia(Cabecera(0, "TF"), Lineas(0, "TF"), CabeceraPl(), LineasPl(), new object[] { Kardex("88"), Movinvent("88") },
                DatosGuiaFarmacia, guia, Detalle, "NO"));
            // The counter supplied 700 and was saved as 701.
            Assert.Equal(701L, Convert.ToInt64(Datos.Bodega.Consulta("SELECT Contador FROM CONTADORES").Rows[0][0]));
            // The guide number joins 001 and 004 with 700 written as nine digits; TR_FOLRE keeps
            // the kardex reference 88.
            Assert.Equal("001-004-000000700|88|P", Datos.Bodega.Consulta("SELECT NO_GUIA || '|' || TR_FOLRE || '|' || envio_pos FROM TRASPASOCAB").Rows[0][0]);
            // The kardex master is renumbered 700, with type F and a reference text naming the
            // transfer.
            Assert.Equal("700|F|REF. TRASPASO# 700", Consulta("SELECT num_documento || '|' || tipo_documento || '|' || tx_referencia FROM tbl_maestromovinvent").Rows[0][0]);
            // comentario2 receives the guide number through @Comentari2.
            Assert.Equal("001-004-000000700", Consulta("SELECT comentario2 FROM tbl_maestroguiaremision WHERE num_mov = '700'").Rows[0][0]);
            Assert.Equal(2, Consulta("SELECT * FROM VIRT_TRASPASODET WHERE TR_FOL = 700").Rows.Count);

            // With SAP (and the pending-return tables): no movinvent lines; SAP gets the units in lots of the day,
            // and its order number is kept on the virtual transfer.
            Assert.Equal("OK|701", ln.GrabarTraspasoFarmacia(Cabecera(0, "TF"), Lineas(0, "TF"), CabeceraPl(), LineasPl(), new object[] { Kardex("89"), Movinvent("89") },
                DatosGuiaFarmacia, guia, Detalle, Gen("GEN_MovTraspasosDevoluciones_Cab", 0), Gen("GEN_MovTraspasosDevoluciones_Det", 0, "mtd_codigo", "A1"), "OK"));
            // The pharmacy path sends an I52Datos order.
            var pedido = (I52Datos)Sap.Recibidos.Single();
            // The order text is the type and the number joined by a dash.
            Assert.Equal("TF-701", pedido.CentroDistribucion[0].Texto);
            // A1 takes lot L7 from RM_RecibirDetalleFacturaLote; both lines leave from A001, the
            // id_almacen_sap of warehouse 001, for centre F120.
            Assert.Equal(new[] { "A1 50 F120 A001 L7", "A2 19 F120 A001 " }, pedido.Articulos.Posicion.Select(p => p.Material + " " + p.Cantidad + " " + p.Centro + " " + p.AlmacenOrigen + " " + p.Lote));
            // The order number Sap returned is stored after the centre code and a bar.
            Assert.Equal("F120|4500000701", Consulta("SELECT vtc_numero_pedido_sap FROM VIRT_TRASPASOCAB WHERE TR_FOL = 701").Rows[0][0]);
            // On the SAP path kardex 89 is not written to tbl_movinvent.
            Assert.Empty(Consulta("SELECT * FROM tbl_movinvent WHERE num_mov = '89'").Rows);
            // The return detail is saved under the new number 701.
            Assert.Single(Consulta("SELECT * FROM GEN_MovTraspasosDevoluciones_Det WHERE mtc_numero_tras_dev = 701").Rows);
            Assert.Equal("OK|4500000701", Consulta("SELECT lsp_estado || '|' || lsp_respuesta FROM sap.tbl_LogSeguimientoTraspasosSAP WHERE lsp_traspaso = 701").Rows[0][0]);
        }

        [Fact]
        public void TraspasoFarmaciaSinStockEnSapDeshaceAmbasBasesYLaGuia()
        {
            // A1 needs 50 units, so 49 makes the order be refused.
            Sap.Stock["A1"] = 49;
            string guia = string.Format(Rs, "<z:row num_mov='@num_mov' comentario2='@Comentari2' Motivo='TF'/>");
            // The result carries the refusal detail after two bars.
            Assert.Equal("Error respuesta SAP||Stock no disponible en material A1", new LN_EASY().GrabarTraspasoFarmacia(Cabecera(0, "TF"), Lineas(0, "TF"), CabeceraPl(), LineasPl(),
                new object[] { Kardex("90") }, DatosGuiaFarmacia, guia, Detalle, "OK"));
            // The counter stays at 700, so the number taken inside the failed save was undone.
            Assert.Equal(700L, Convert.ToInt64(Datos.Bodega.Consulta("SELECT Contador FROM CONTADORES").Rows[0][0]));
            Assert.Empty(Datos.Bodega.Consulta("SELECT * FROM TRASPASOCAB").Rows);
            // The Datos.Easy header, the kardex master and the guide were undone as well.
            foreach (var t in new[] { "VIRT_TRASPASOCAB", "tbl_maestromovinvent", "tbl_maestroguiaremision", "tbl_detalleguiaremision" })
                Assert.Empty(Consulta("SELECT * FROM " + t).Rows);
        }

        [Fact(DisplayName = "GUIA-REMISION")]
        public void GUIA_REMISION()
        {
            var ln = new LN_EASY();
            // A guide only for a posted purchase order (id_convenio 1) that has none yet.
            Datos.Easy.Ejecutar("UPDATE tbl_ordencompra SET id_convenio = 1 WHERE numero_orden_compra IN ('301', '302')");
            // 301 is posted (id_convenio 1) and has no guide, so one is written; the repeat finds
            // it and returns OK without adding a second.
            Assert.Equal("OK", ln.GenerarGuiaResmision(Cabecera(301, "TA"), DatosGuia, Guia("301", "TA"), Detalle));
            Assert.Equal("OK", ln.GenerarGuiaResmision(Cabecera(301, "TA"), DatosGuia, Guia("301", "TA"), Detalle));
            // 303 is not posted, so OK comes back without a guide.
            Assert.Equal("OK", ln.GenerarGuiaResmision(Cabecera(303, "TA"), DatosGuia, Guia("303", "TA"), Detalle));
            Assert.Equal(new object[] { "301" }, Consulta("SELECT num_mov FROM tbl_maestroguiaremision").Rows.Cast<DataRow>().Select(r => r[0]));
            // An empty guide XML yields an error text that starts with code 0002.
            Assert.StartsWith("0002|", ln.GenerarGuiaResmision(Cabecera(302, "TA"), DatosGuia, "", Detalle));

            // Transfer guides without carrier data, with the state of their route sheet in the warehouse db.
            Datos.Easy.Ejecutar("UPDATE tbl_maestroguiaremision SET Fecha_Emision = '2024-03-10', placa = ''",
                "INSERT INTO tbl_maestroguiaremision (NumeroGuiaRemision, num_mov, Motivo, serie_factura, Fecha_Emision, mtg_estado_sri, mtg_estado_envio, placa, comentario2) " +
                "VALUES (9, '900', 'F', '001-004-000000900', '2024-03-10', 'P', '001P', '', '000000077')",
                "DELETE FROM tbl_maestrofact", "INSERT INTO tbl_maestrofact (Serie_Factura, tipo_documento, numeropedido) VALUES ('001-000000077', 'F', 'P55')");
            // TRST_GUIA G_ESTADO A is read back as ABIERTA; the detail row ties the highest G_COD
            // to transfer 301 TA.
            Datos.Bodega.Ejecutar("INSERT INTO TRASPASOCAB (TR_FOL, TR_TIPOMOV, TR_FECEM, ID_BODEGA) VALUES ('301', 'TA', '2024-03-09', '120')",
                "DELETE FROM TRST_GUIA", "DELETE FROM TRST_GUIADET", "INSERT INTO TRST_GUIA (G_FECHA, G_ESTADO) VALUES (" + "datetime('now', '-2 days')" + ", 'A')",
                "INSERT INTO TRST_GUIADET (G_COD, TRST_MOV, TRST_TRANSACCION) SELECT max(G_COD), '301', 'TA' FROM TRST_GUIA");
            var sinTransportista = ln.getGuiasSinTransportista("2024-03-01", "2024-03-31");
            // Only 301 is listed; its IdDestino comes from the Datos.Bodega header.
            Assert.Equal("301|ABIERTA|SIN DATOS DE CHOFER|120", sinTransportista.Rows.Cast<DataRow>().Select(r => r["movimiento"] + "|" + r["estadoHojaRuta"] + "|" + r["TieneDatos"] + "|" + r["IdDestino"]).Single());
            // The range is pasted into the SQL text as quoted literals.
            Assert.Contains("between '2024-03-01'and'2024-03-31'", ln.getSqlGuiasSinTransportista("2024-03-01", "2024-03-31"));

            // Filling in the carrier: invoice guides by order, transfer guides by number and type.
            const string Transporte = "'Av. Uno' Direccion_Matriz, '' contribuyente_especial, 'R' mtg_tipo_id_transportista, '555' Telefono_Matriz, ";
            // The invoice row matches through pedido P55, which tbl_maestrofact links to guide
            // 900, whose comentario2 holds the invoice sequence.
            var pedidos = Consulta("SELECT " + Transporte + "'Cliente' NombreDestinatario2, 'Trans Uno' NombreTransporte, '0991' IdTransporte, 'PBA-1' placa, 'Trans Uno SA' razon_social, 'P55' pedido");
            // Transfer rows match by NumeroTraspaso and TipoTraspaso.
            var traspasos = Consulta("SELECT " + Transporte + "'Farmacia Sur' NombreDestinatario, '' NombreDestinatario2, '120' NumeroIdDestinatario, 'Trans Dos' NombreTransporte, " +
                "'0992' IdTransporte, 'PBB-2' placa, 'Trans Dos SA' razon_social, '301' NumeroTraspaso, 'TA' TipoTraspaso");
            Assert.Equal("OK", ln.actualizarInformacionGuias(pedidos, traspasos, "1"));
            Assert.Equal("900 Trans Uno|301 Trans Dos", string.Join("|", Consulta("SELECT num_mov || ' ' || NombreTransporte FROM tbl_maestroguiaremision ORDER BY NumeroGuiaRemision DESC").Rows.Cast<DataRow>().Select(r => r[0])));
            // With carrier data filled in, no guide is left in the list.
            Assert.Empty(ln.getGuiasSinTransportista("2024-03-01", "2024-03-31").Rows);

            // The print log of a tax document.
            Datos.Easy.Ejecutar("DELETE FROM CashManagement..CM_LOG");
            // A one-row table holding the document total and the print count.
            var log = Consulta("SELECT '25.50' TOTAL, '2' NUMIMPRESIONES");
            // Type F writes an invoice line with VALOR, type M a remission-guide line without it;
            // the 15-digit number is split as 001-004-000000123.
            Assert.Equal("LOG DE IMPRESIÓN GUARDADO CORRECTAMENTE", ln.GrabarLOG_Easy(log, "ana", "PC1", "IMPRESION", "001004000000123", "001", "004", "F", "BODEGA"));
            Assert.Equal("LOG DE IMPRESIÓN GUARDADO CORRECTAMENTE", ln.GrabarLOG_Easy(log, "ana", "PC1", "IMPRESION", "001004000000124", "001", "004", "M", "BODEGA"));
            Assert.Equal(new object[] { "IMPRIME: LA FACTURA NUMERO:001-004-000000123 VALOR:25.50 EN LA SUCURSAL:004 Y OFICINA:001 POR, 2 VEZ",
                "IMPRIME: LA GUIA REMISION NUMERO:001-004-000000124 EN LA SUCURSAL:004 Y OFICINA:001 POR, 2 VEZ" },
                Consulta("SELECT Descripcion FROM CashManagement..CM_LOG ORDER BY Id_Log").Rows.Cast<DataRow>().Select(r => r[0]));
            // A table without the expected columns makes the method return text starting with
            // ERROR: instead of throwing.
            Assert.StartsWith("ERROR:", ln.GrabarLOG_Easy(new DataTable(), "ana", "PC1", "IMPRESION", "1", "001", "004", "F", "BODEGA"));
        }
    }
}
