/*
 * Exercises inter-warehouse transfers kept in DEVOLUCION_CAB/DET through LN_Articulos: reading and
 * searching headers and lines, article and stock lookups, saving with or without kardex, moving
 * stock and rolling it back, and the warehouse and user lookups used for notifications. The
 * constructor reseeds the warehouse database and both EASY databases before every test, so each
 * test starts with devolution 100 in state P, the DEVOLUCIONES counter at 500 and known stock and
 * prices. Results are checked as pipe-joined strings read back from the databases. The remote
 * variants take the address in ipRemota, and their effects are checked in Datos.EasyRemota.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Bodega.LogicaNegocios;
using Bodega.Stubs.Servicios;
using Xunit;
using static Bodega.Tests.TraspasosTests;

namespace Bodega.Tests
{
    /// <summary>Inter-warehouse transfers (DEVOLUCION_CAB/DET): query, articles, save, kardex, move, notify;
    /// EASY locally and another company's EASY through the ws_bodega stand-in.</summary>
    public class TransferenciasTests
    {
        /// <summary>
        /// Address passed to every remote overload (_Remoto, _Easy); static, so all tests share it.
        /// </summary>
        private static readonly string ipRemota = Servidores.WsBodega("PLBODEGA", "BODCONEASYREMOTA");
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own LN_Articulos after
        /// the constructor has reseeded the data.
        /// </summary>
        private readonly LN_Articulos art = new LN_Articulos();

        public TransferenciasTests()
        {
            // The counter starts at 500, so the first folio saved in any test is 501; devolution
            // 100 has A1 with 4 units plus 2 fractions and A2 with 3 units.
            Datos.Bodega.Ejecutar(Borrar("DEVOLUCION_CAB,DEVOLUCION_DET,CONTADORES,ARTICULO,UBICACION,ARTCODB,PICKING,PL_PAR_BodegaFraccion,PL_PAR_BodegasCorreo"))
                .Ejecutar("DELETE FROM USUARIO WHERE US_LOGIN = 'jperez'", "INSERT INTO USUARIO (US_LOGIN, US_NOMBRE, US_APELLIDO) VALUES ('jperez', 'Juan', 'Perez')",
                    "INSERT INTO CONTADORES VALUES ('DEVOLUCIONES', 'DEVOLUCIONES', 500)", "INSERT INTO PL_PAR_BodegaFraccion VALUES ('003', 'FRACCIONES')",
                    "INSERT INTO PL_PAR_BodegasCorreo VALUES ('001', '001', '004', 'viejo')")
                .Ejecutar(Filas("ARTICULO", "PR_COD, PR_NOMBRE, PR_CANTUMORIG", "'A1', 'ASPIRINA', 10", "'A2', 'BETADINE', 6"))
                .Ejecutar(Filas("UBICACION", "UB_ID, PR_COD, UB_DETAL, UB_CAJA", "1, 'A1', 'D-01', 'C-01'", "2, 'A2', 'D-02', 'C-02'"))
                .Ejecutar(Filas("ARTCODB", "AC_COD, PR_COD, PR_CODB", "1, 'A1', '7861001'", "2, 'A2', '7861002'"))
                .Ejecutar(Filas("DEVOLUCION_CAB", "DVC_COD, GR_ID, DVC_FEC, DVC_ESTADO, DVC_bodega_origen, dvc_tipo_empresa", "100, 1, '2024-05-02 09:00:00', 'P', '001', '01'"))
                .Ejecutar(Filas("DEVOLUCION_DET", "DVD_ITEM, DVC_COD, GR_ID, PR_COD, UB_ID, CANTIDAD, CANTIDADFRAC", "1, 100, 1, 'A1', 1, 4, 2", "2, 100, 1, 'A2', 2, 3, 0"));
            // Both EASY databases get the same prices, valor_POS 10 for A1 and 6 for A2, which the
            // unit-to-quantity arithmetic in the tests relies on.
            foreach (var easy in new[] { Datos.Easy, Datos.EasyRemota })
                easy.Ejecutar(Borrar("tbl_articulos,tbl_bodegaproducto,PL_PAR_TransferenciasBodegas,Oficina,tbl_maestromovinvent,tbl_movinvent"))
                    .Ejecutar(Filas("tbl_articulos", "codigo, valor_POS", "'A1', 10", "'A2', 6"))
                    .Ejecutar("INSERT INTO PL_PAR_TransferenciasBodegas VALUES ('001', '001', 'A')");
            // Local stock: A1 100 and A2 20, nothing reserved, all in warehouse 001 of office 001.
            Datos.Easy.Ejecutar(Filas("tbl_bodegaproducto", "oficina, sucursal, idbodega, codigo, existencias, reservados", "'001', '004', '001', 'A1', 100, 0", "'001', '004', '001', 'A2', 20, 0"))
                .Ejecutar(Borrar("tbl_bodegas,VTA_PL_AmbienteEmpresa,EasySeguridad.dbo.Usuarios"))
                .Ejecutar("INSERT INTO tbl_bodegas (idbodega, nombre, Sucursal, oficina) VALUES ('001', 'BODEGA CENTRAL', '004', '001')",
                    "INSERT INTO VTA_PL_AmbienteEmpresa (parm_compania, parm_nombre_empresa) VALUES ('01', 'FARMACIAS LOCALES')",
                    "INSERT INTO EasySeguridad.dbo.Usuarios VALUES ('jperez', 'jperez@distribuidora.example')");
            // Remote A1 has 50 with 5 reserved, so 45 available; A2 sits under office 009, which
            // the Oficina row marks as MATRIZ.
            Datos.EasyRemota.Ejecutar(Filas("tbl_bodegaproducto", "oficina, sucursal, idbodega, codigo, existencias, reservados", "'001', '004', '001', 'A1', 50, 5", "'009', '004', '001', 'A2', 7, 0"))
                .Ejecutar("INSERT INTO Oficina (Oficina, ofi_tipo_facturacion) VALUES ('009', 'MATRIZ')");
        }

        // Headers carry relative codes (1, 2, ...) that the save adds to the DEVOLUCIONES counter.
        private static DataTable Cab(params long[] codigos)
        {
            // Every header goes from warehouse 001 to 002 in state P with the same reviewer; the
            // counts start at zero for the save to fill in.
            return Datos.Tabla("DEVOLUCION_CAB", "DVC_COD GR_ID DVC_FEC DVC_ESTADO DVC_bodega_origen DVC_bodega_destino DVC_NOART DVC_NOART_FRAC dvc_usuario_revision",
                codigos.Select(c => F(c, 1, new DateTime(2024, 5, 3), "P", "001", "002", 0m, 0m, "jperez")).ToArray());
        }

        private static DataTable Det(params object[][] filas)  // DVC_COD, PR_COD, CANTIDAD, CANTIDADFRAC
        {
            // DVD_ITEM is numbered from 1 in row order; GR_ID and UB_ID are fixed at 1.
            return Datos.Tabla("DEVOLUCION_DET", "DVD_ITEM DVC_COD GR_ID PR_COD UB_ID CANTIDAD CANTIDADFRAC",
                filas.Select((f, i) => F(i + 1, Convert.ToInt64(f[0]), 1, f[1], 1, f[2], f[3])).ToArray());
        }

        private static DataTable Parametros()
        {
            // Origin warehouse 001 and destination 002 match the headers built by Cab.
            return Datos.Tabla("PARAMETROS", "compania Usuario fecha_mov oficinaOrigen sucursalOrigen idBodegaOrigen centroCostoOrigen oficinaDestino sucursalDestino idBodegaDestino centroCostoDestino",
                F("01", "jperez", "2024-05-03 10:00:00", "001", "004", "001", "CC1", "001", "004", "002", "CC2"));
        }

        private static DataTable ValorPos()
        {
            return Datos.Tabla("VALORPOS", "codigo VALOR_POS PPP", F("A1", 10, 12.5m), F("A2", 6, 3m));
        }

        /// <summary>
        /// Ordering puts the STRASPASOS rows (origin) before TRASPASOS (destination), and by
        /// product within each type.
        /// </summary>
        private const string Kardex = "select tipo_mov, num_mov, idbodega, codigo_producto, cantidad from tbl_movinvent order by tipo_mov, codigo_producto";
        /// <summary>
        /// Expected kardex for devolution 100: A1 is 4 x 10 + 2 = 42 and A2 is 3 x 6 + 0 = 18,
        /// leaving 001 and entering 002.
        /// </summary>
        private const string Movido = "STRASPASOS|100|001|A1|42|STRASPASOS|100|001|A2|18|TRASPASOS|100|002|A1|42|TRASPASOS|100|002|A2|18";

        [Fact(DisplayName = "TRF-QUERY")]
        public void TRF_QUERY()
        {
            Assert.Equal("100", art.ObtenerDevolucionCab("TOP 1", "DVC_ESTADO = 'P'").Rows[0]["DVC_COD"].ToString());
            Assert.Equal(2, art.ObtenerDevolucionDet("", "DVC_COD = 100").Rows.Count);
            // The range covers header 100 and the code filter is empty; its company code 01
            // resolves to the name in VTA_PL_AmbienteEmpresa.
            DataTable encontradas = art.BuscarDevolucion("2024-05-01", "2024-05-02", "");
            Assert.Equal("FARMACIAS LOCALES", encontradas.Rows.Cast<DataRow>().Single()["nombreEmpresa"]);
            // A range that misses header 100 returns nothing even when its code is given.
            Assert.Empty(art.BuscarDevolucion("2024-05-03", "2024-05-04", "100").Rows);
            Assert.Equal("A1|ASPIRINA|D-01|C-01|4|1|1|A2|BETADINE|D-02|C-02|3|1|2",
                string.Join("|", art.getDevolucionDetalle("100").Rows.Cast<DataRow>().SelectMany(r => r.ItemArray)));
            Assert.Equal("2|0", string.Join("|", art.getDevolucionDetalleTransferencias("100").Rows.Cast<DataRow>().Select(r => r["FRACCION"])));
            Assert.Equal(2, art.NoItemsDevolucion("100"));
            // 7 is 4 + 3 whole units; the 2 fractions of A1 are not added.
            Assert.Equal(7, art.NoArticulosDevolucion("100"));
        }

        [Fact(DisplayName = "TRF-ARTICLES")]
        public void TRF_ARTICLES()
        {
            Assert.Equal("7861001", art.ObtnerArticulosDevolucion("art.pr_cod = 'A1'").Rows[0]["pr_codb"]);
            Assert.Equal(2, art.obtenerArticuloTransferir("art.pr_cod IN ('A1', 'A2')").Rows.Count);
            Assert.Equal(6L, Convert.ToInt64(art.obtenerArticuloTransferir_Codigo("art.pr_cod = 'A2'").Rows[0]["PR_CANTUMORIG"]));
            Assert.Equal("FRACCIONES", art.obtenerBodegasFraccion().Rows[0]["pbf_nombre"]);
            Assert.Equal("7861002", art.obtenerCodigoBarra("A2"));
            // An article without a barcode gives the text SIN CODIGO rather than an empty value.
            Assert.Equal("SIN CODIGO", art.obtenerCodigoBarra("ZZ"));
            // Stock in the local EASY (existencias - reservados for an active warehouse), and in a remote one.
            Func<DataTable, string> stock = t => string.Join("|", t.Select("", "PR_COD").Select(r => r["PR_COD"] + "=" + r["stock"] + ":" + r["codBarra"]));
            Assert.Equal("A1=100:7861001|A2=20:7861002", stock(art.obtenerArticulosTransferenciasMasivas("001", "'A1','A2'")));
            // Remote A1 is 50 - 5 = 45; A2 is still counted although it is stored under office
            // 009.
            Assert.Equal("A1=45:7861001|A2=7:7861002", stock(art.obtenerArticulosTransferenciasMasivas_Remoto("001", "'A1','A2'", ipRemota)));
        }

        [Fact(DisplayName = "TRF-SAVE")]
        public void TRF_SAVE()
        {
            // Locally: folio from the counter, 2 units x valor_POS 10 + 3 fractions reserved in EASY.
            DataTable det = Det(F(1, "A1", 2, 3));
            // Folio is counter 500 + relative code 1 = 501, and A1 gets 2 x 10 + 3 = 23 reserved
            // in the local EASY.
            Assert.Equal("OK|501|501|1", art.guardarTransferenciaSinKardex(Cab(1), det));
            Assert.Equal("501|P|501|23", Sql(Datos.Bodega, "select c.DVC_COD, DVC_ESTADO, (select Contador from CONTADORES) from DEVOLUCION_CAB c where DVC_COD = 501") + "|"
                + Sql(Datos.Easy, "select reservados from tbl_bodegaproducto where idbodega = '001' and codigo = 'A1'"));
            // Cancel: the reservation goes back and the transfer is marked R.
            DataTable cab = art.ObtenerDevolucionCab("", "DVC_COD = 501");
            // The header is reread so it carries folio 501 instead of the relative code 1.
            Assert.Equal("OK", art.quitarReservados(cab, det));
            Assert.Equal("R|0", Sql(Datos.Bodega, "select DVC_ESTADO from DEVOLUCION_CAB where DVC_COD = 501") + "|"
                + Sql(Datos.Easy, "select reservados from tbl_bodegaproducto where idbodega = '001' and codigo = 'A1'"));
            // Through ws_bodega: reserved in the remote company's EASY, saved in the PL.
            Assert.Equal("OK|502|502|1", art.guardarTransferenciaSinKardex_Easy(Cab(1), Det(F(1, "A1", 1, 1)), ipRemota));
            Assert.Equal("0|16", Sql(Datos.Easy, "select reservados from tbl_bodegaproducto where codigo = 'A1'") + "|"
                + Sql(Datos.EasyRemota, "select reservados from tbl_bodegaproducto where codigo = 'A1'"));
            // Only fractions are asked, so 0 x 6 + 4 = 4 units end up reserved.
            Assert.Equal("OK", new LN_EASY().reservarArticulos_Easy(Det(F(1, "A2", 0, 4)), "001"));
            Assert.Equal("4", Sql(Datos.Easy, "select reservados from tbl_bodegaproducto where codigo = 'A2'"));
        }

        [Fact(DisplayName = "TRF-KARDEX")]
        public void TRF_KARDEX()
        {
            // A2 asks 5 x 6 = 30 units with 20 in stock: its line and its header (2) are left out.
            string r = art.guardarTransferenciaKardex(Cab(1, 2), Det(F(1, "A1", 2, 3), F(2, "A2", 5, 0)), Parametros(), ValorPos());
            // The result holds the saved folio 501 and the quoted list of articles left out.
            Assert.Equal("OK|501|'A2'|501|1", r);
            // Only folio 501 is stored, in state K, with 2 units and 3 fractions.
            Assert.Equal("501|K|2|3", Sql(Datos.Bodega, "select DVC_COD, DVC_ESTADO, DVC_NOART, DVC_NOART_FRAC from DEVOLUCION_CAB where DVC_COD > 500"));
            // Both sides of the kardex carry 2 x 10 + 3 = 23 units of A1.
            Assert.Equal("STRASPASOS|501|001|A1|23|TRASPASOS|501|002|A1|23", Sql(Datos.Easy, Kardex));
            Assert.Equal("01STRASPASOS0040010000501|501|001", Sql(Datos.Easy, "select Serie_Factura, numero_doc_inv, idbodega from tbl_maestromovinvent where tipo_mov = 'STRASPASOS'"));
            // Through ws_bodega: stock and valor_POS of the remote company; the kardex goes there.
            r = art.guardarTransferenciaKardex_Easy(Cab(1), Det(F(1, "A1", 4, 0)), Parametros(), ValorPos(), ipRemota, "127.0.0.1:9");
            // 4 x 10 = 40 fits the remote stock, so no article is left out and that part of the
            // result is empty.
            Assert.Equal("OK|502|SN||502|1", r);
            Assert.Equal("STRASPASOS|502|001|A1|40|TRASPASOS|502|002|A1|40", Sql(Datos.EasyRemota, Kardex));
        }

        [Fact(DisplayName = "TRF-MOVE")]
        public void TRF_MOVE()
        {
            // Local reservations become A1 98 and A2 18 so the release after the move can be seen.
            Datos.Easy.Ejecutar("UPDATE tbl_bodegaproducto SET reservados = existencias - 2");
            // Remote A1 reserves exactly the 42 units the move will release.
            Datos.EasyRemota.Ejecutar("UPDATE tbl_bodegaproducto SET reservados = 42 WHERE codigo = 'A1'");
            // Locally, with PICKING: state T, 4 x 10 + 2 and 3 x 6 units picked, kardex posted, both reservations released.
            DataTable cab = art.ObtenerDevolucionCab("", "DVC_COD = 100"), det = art.ObtenerDevolucionDet("", "DVC_COD = 100");
            // Set before moving because the reviewer is stored along with state T.
            cab.Rows[0]["dvc_usuario_revision"] = "jperez";
            Assert.Equal("OK", art.moverKardex(cab, det, Parametros(), ValorPos(), true));
            // The PICKING row for folio 100 holds 2 items and 42 + 18 = 60 units.
            Assert.Equal("T|jperez|2|60|DV", Sql(Datos.Bodega, "select DVC_ESTADO, dvc_usuario_revision, P_NOITEMS, P_NOART, P_TIPO from DEVOLUCION_CAB, PICKING where P_FOL = '100'"));
            Assert.Equal(Movido, Sql(Datos.Easy, Kardex));
            // Reservations drop by the moved amounts: 98 - 42 = 56 and 18 - 18 = 0.
            Assert.Equal("56|0", Sql(Datos.Easy, "select reservados from tbl_bodegaproducto order by codigo"));
            // Roll back to P, dropping the PICKING row.
            Assert.Equal("OK", art.cambiar_estadoTransferencias(cab, det, Parametros(), ValorPos(), true));
            Assert.Equal("P|0", Sql(Datos.Bodega, "select DVC_ESTADO, (select count(*) from PICKING) from DEVOLUCION_CAB"));
            // Remotely: state T in the PL, kardex and released reservation in the remote company.
            Assert.Equal("OK", art.moverKardex_Remoto(cab, det, Parametros(), ValorPos(), ipRemota, "127.0.0.1:9"));
            Assert.Equal("T", Sql(Datos.Bodega, "select DVC_ESTADO from DEVOLUCION_CAB"));
            Assert.Equal(Movido, Sql(Datos.EasyRemota, Kardex));
            // Remote A1 reservation drops from 42 to 0.
            Assert.Equal("0", Sql(Datos.EasyRemota, "select reservados from tbl_bodegaproducto where codigo = 'A1'"));
        }

        [Fact]
        public void Mover_remoto_que_falla_en_el_kardex_devuelve_el_estado_P()
        {
            // Only the A1 line is moved, so each posting writes two kardex rows.
            DataTable cab = art.ObtenerDevolucionCab("", "DVC_COD = 100"), det = art.ObtenerDevolucionDet("", "DVC_COD = 100 AND PR_COD = 'A1'");
            // This overload also takes the picking flag, so a PICKING row is added with state T.
            Assert.Equal("OK", art.moverKardex_Remoto(cab, det, Parametros(), ValorPos(), true, ipRemota, "127.0.0.1:9"));
            Assert.Equal("T|1", Sql(Datos.Bodega, "select DVC_ESTADO, (select count(*) from PICKING) from DEVOLUCION_CAB"));
            // The same movement posted again clashes with the kardex already in the remote EASY.
            string r = art.moverKardex_Remoto(cab, det, Parametros(), ValorPos(), ipRemota, "127.0.0.1:9");
            Assert.NotEqual("OK", r);
            // The header goes back to P, but the PICKING row from the first call stays and the
            // remote EASY keeps only the first posting's two rows.
            Assert.Equal("P|1|2", Sql(Datos.Bodega, "select DVC_ESTADO, (select count(*) from PICKING) from DEVOLUCION_CAB") + "|"
                + Sql(Datos.EasyRemota, "select count(*) from tbl_movinvent"));
        }

        [Fact]
        public void Kardex_sin_lineas_avisa_por_correo_y_sin_contador_no_guarda()
        {
            string carpeta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "correo-pruebas");
            // The folder is emptied first so Single sees only the mail written by this test.
            if (Directory.Exists(carpeta)) Directory.Delete(carpeta, true);
            // With no lines no kardex rows are built and the save stops with a message.
            string r = new LN_Articulos().guardarTransferenciaKardex(Cab(1), Det(), Parametros(), ValorPos());
            Assert.Equal("No existen registros en tablas Orígen.tbl_movinvent", r);
            string correo = File.ReadAllText(Directory.GetFiles(carpeta).Single());
            // The subject shows folio 501 even though nothing was saved.
            Assert.Contains("Subject: Transferencia [501]", correo);
            // The failed save leaves the counter at 500.
            Assert.Equal("0|500", Sql(Datos.Easy, "select count(*) from tbl_movinvent") + "|" + Sql(Datos.Bodega, "select Contador from CONTADORES"));
            Datos.Bodega.Ejecutar("DELETE FROM CONTADORES");
            // Without the counter row no folio can be assigned, so the save fails.
            Assert.Equal("No se ha encontrado el contador para la tabla DEVOLUCIONES", art.guardarTransferenciaSinKardex(Cab(1), Det(F(1, "A1", 1, 0))));
            // The failed save reserved nothing for A1.
            Assert.Equal("0", Sql(Datos.Easy, "select reservados from tbl_bodegaproducto where codigo = 'A1'"));
        }

        [Fact(DisplayName = "TRF-NOTIFY")]
        public void TRF_NOTIFY()
        {
            Assert.Equal("BODEGA CENTRAL", art.transf_obtenerNombreBodega("001", "004", "001"));
            // An unknown warehouse gives an empty string rather than null.
            Assert.Equal("", art.transf_obtenerNombreBodega("001", "004", "999"));
            Assert.Equal("jperez@distribuidora.example", art.transf_obtenerEmail("jperez"));
            // First and last names are joined with two spaces.
            Assert.Equal("Juan  Perez", art.transf_nombreUsuario("jperez"));
            DataTable correos = Datos.Tabla("BodegasCorreo", "pbc_id_bodega pbc_codigo_oficina pbc_codigo_sucursal pbc_nombre_corto", F("001", "001", "004", "jperez"), F("001", "001", "004", "ana"));
            // Saving replaces the seeded row for the same warehouse, so only the two new short
            // names remain.
            Assert.Equal("OK", art.guardarBodegasCorreo(correos));
            Assert.Equal("ana|jperez", Sql(Datos.Bodega, "select pbc_nombre_corto from PL_PAR_BodegasCorreo order by 1"));
        }
    }
}
