/*
 * Checks the LN_GENERAL methods the handhelds call, which return JSON strings for lookups, entry
 * and exit saves and extraordinary requests. Before each test the constructor seeds BAP locations,
 * per-location lots in PL_Lote_Ub, aisle ETL flags, two extraordinary requests and one
 * provisioning. On the EASY side it seeds barcodes, assigned lots and invoice lots with unified
 * barcodes. Campos flattens a returned JSON array for comparison. Movimiento builds the
 * seven-table array that the save methods take, and Fila reads the stored result back. Errors come
 * back as a one-element array with respuesta, proceso and mensaje.
 */
using System;
using System.Data;
using System.Linq;
using Bodega.LogicaNegocios;
using EntidadesPL.MODELO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Bodega.Tests
{
    /// <summary>LN_GENERAL for the handhelds (BAP): JSON lookups, entry/exit saves and extraordinary requests.</summary>
    public class HandheldTests
    {
        public HandheldTests()
        {
            // The shared ArticulosTests seed loads first. The expected ids show that it holds
            // locations A-01 (1) and B-07 (2).
            ArticulosTests.Llenar();
            // P1 has lot L1 at A-01 with 10 units, L2 at B-07 with 4, and an empty L1 row at B-07.
            // Aisle A is read by ETL and B is not. Request S1 is today's and S0 yesterday's.
            // Provisioning 15 is pending with quantity 0, and operator bap1 has 3 assigned.
            Datos.Bodega.Ejecutar("DELETE FROM PL_PAR_PasillosBodegasBap", "DELETE FROM [pl].[tbl_BodegaPasillo_Cab]", "DELETE FROM PL_SolicitudExtraordinaria",
                "DELETE FROM PL_AprovisionamientoPicking", "DELETE FROM PL_AsignaListaSalida_tmp", "DELETE FROM PL_PAR_operadoresAsignacionBodega",
                "INSERT INTO UBICACION_BAP (UB_ID, NOMBRE, ESTADO) VALUES (3, 'C-01', 'INACTIVO')",
                "INSERT INTO PL_Lote_Ub (lu_codigo, lu_fecha_cad, lu_ubicacion_bap, lu_lote_bap, lu_stock, lu_fecha_elab) VALUES ('P1', '2026-01-31', 'A-01', 'L1', 10, '2024-01-31'), " +
                "('P1', '2026-06-30', 'B-07', 'L2', 4, '2024-06-30'), ('P1', '2026-01-31', 'B-07', 'L1', 0, '2024-01-31')",
                "INSERT INTO PL_PAR_PasillosBodegasBap (pbb_pasillo, pbb_etl) VALUES ('A', 'true'), ('B', 'false')",
                "INSERT INTO [pl].[tbl_BodegaPasillo_Cab] (bp_id_bodega_alterna, bp_descripcion_bodega) VALUES ('001', 'BODEGA MATRIZ')",
                "INSERT INTO PL_SolicitudExtraordinaria (se_solicitud, se_codigo, se_descripcion, se_cajas, se_convertibilidad, se_usuario_bap, se_estado, se_fecha_pedido) " +
                "VALUES ('S1', 'P1', 'PARACETAMOL 500', 12, 12, 'bap1', 'A', getdate()), ('S0', 'P1', 'PARACETAMOL 500', 3, 12, 'bap1', 'A', getdate() - 1)",
                "INSERT INTO PL_AprovisionamientoPicking (ap_mov_cab, ap_codigo, ap_estado_abast) VALUES ('15', 'P1', 'pendiente')",
                "INSERT INTO ABASTECIMIENTO_DET (ID, ITEM, PR_COD, CANTIDAD) VALUES (15, 1, 'P1', 0)",
                "INSERT INTO PL_AsignaListaSalida_tmp (asl_codigo, asl_ubicacion, asl_cantidad, asl_estado) VALUES ('P1', 'A-01', 2, 'saving'), ('P2', 'A-03', 5, 'saving')",
                "INSERT INTO PL_PAR_operadoresAsignacionBodega (oab_usuario, oab_asignados) VALUES ('bap1', 3)");
            // EASY gives P1 its main EAN, three assigned lots (one with lot '0') and invoice lots
            // that carry the unified barcodes U-P1-L1 and U-P1-L2.
            Datos.Easy.Ejecutar("DELETE FROM tbl_articulos_codigosbarra", "DELETE FROM RM_lotesAsignadosProducto", "DELETE FROM RM_RecibirDetalleFacturaLote",
                "INSERT INTO tbl_articulos_codigosbarra (codigo, codigo_barra, estado, es_principal) VALUES ('P1', '7861234', 'A', 'S')",
                "INSERT INTO RM_lotesAsignadosProducto (lap_codigo, lap_lote, lap_asignacion, lap_cantidad, lap_estado) VALUES ('P1', 'LT-9', 'L1', 30, 'A'), ('P1', 'LT-10', 'L2', 20, 'A'), ('P1', '0', 'L0', 5, 'A')",
                "INSERT INTO RM_RecibirDetalleFacturaLote (rfl_codigo, rfl_identificador_lote, rfl_lote, rfl_fecha_cad, rfl_fecha_elaboracion, rfl_codigo_barras_unificado) " +
                "VALUES ('P1', 'L1', 'LT-9', '2026-01-31', '2024-01-31', 'U-P1-L1'), ('P1', 'L2', 'LT-10', '2026-06-30', '2024-06-30', 'U-P1-L2')");
        }

        private static string Campos(string json, params string[] campos)
        {
            // A missing token casts to a null string, which string.Join writes as empty, so absent
            // fields leave empty slots between the colons.
            return string.Join(",", JArray.Parse(json).Select(o => string.Join(":", campos.Select(c => (string)o.SelectToken(c)))));
        }

        [Fact(DisplayName = "BAP-LOOKUP")]
        public void BAP_LOOKUP()
        {
            var ln = new LN_GENERAL();
            // Location C-01 is seeded 'INACTIVO' and is not listed.
            Assert.Equal("1:A-01,2:B-07", Campos(ln.obtenerUbicacionesBap(), "UB_ID", "NOMBRE"));
            // The list opens with a -1 placeholder entry ahead of the real warehouses.
            Assert.Equal("-1:--Seleccione--,001:BODEGA MATRIZ", Campos(ln.obtenerBodegas(), "idbodega", "bodega"));

            // The lots with stock of the product of a unified barcode, its <product>SA code or its EAN; aisle A is read by ETL.
            Assert.Equal("A-01:L1:10:True:LT-9:12,B-07:L2:4:False:LT-9:12", Campos(ln.obtenerUbicacionBapCodigo(new ModeloGeneral { codigoUnificadoBarra = "U-P1-L1" }),
                "ubicacion", "N_Etiq", "stock", "lectura", "lote", "upa"));
            // As with the unified barcode, the empty L1 row at B-07 is left out. The code that was
            // read comes back as unificadoBarra, with lot 0.
            Assert.Equal("0:P1SA,0:P1SA", Campos(ln.obtenerUbicacionBapCodigo(new ModeloGeneral { codigoUnificadoBarra = "P1SA" }), "lote", "unificadoBarra"));
            Assert.Equal("7861234,7861234", Campos(ln.obtenerUbicacionBapCodigo(new ModeloGeneral { codigoUnificadoBarra = "7861234" }), "unificadoBarra"));
            // An unknown code gives a single error object in place of lots.
            Assert.Equal("error:No se encontraron resultados del código leído.", Campos(ln.obtenerUbicacionBapCodigo(new ModeloGeneral { codigoUnificadoBarra = "X9" }), "respuesta", "mensaje"));

            // Location A-01 lies in aisle A, whose ETL flag is 'true', so lectura is True.
            Assert.Equal("A-01:True", Campos(ln.lecturaUbicacionUnificacion(new ModeloGeneral { ubicacionBap = "A-01" }), "ubicacion", "lectura"));
            // Errors come as [{respuesta, proceso, mensaje}] (the data layer keeps adding them to one table, so fresh instances).
            Assert.Equal("Revisar, No existe la ubicación ingresada.", Campos(ln.lecturaUbicacionUnificacionList("Z-99"), "mensaje"));
            // A location that exists in neither form gives a different message from a well-formed
            // one that is missing.
            Assert.Equal("Error, revisar la ubicación leida.", Campos(new LN_GENERAL().lecturaUbicacionUnificacionList("1-01"), "mensaje"));

            // Merging B-07 into A-01: the product with the lots it has at the origin.
            var unificar = new ModeloGeneral { codigoUnificadoBarra = "U-P1-L1", ubOrigen = "B-07", ubDestino = "A-01" };
            var json = JArray.Parse(ln.lecturaArticuloUnificacion(unificar));
            Assert.Equal("P1:7861234:12:B-07:A-01", string.Join(":", new[] { "codigo", "ean", "valor_proveedor", "ubOrigen", "ubDestino" }.Select(c => (string)json[0][c])));
            // Only the origin's lots are detailed: L2 with its 4 units, offered in full as the
            // quantity to move.
            Assert.Equal("L2:2026-06-30:4:4", Campos(json[0]["UnificacionDetalles"].ToString(), "lote_asignado", "fecha_caducidad", "stock", "cantidad"));
            // C-01 has no lot rows, so the merge is refused with the no-stock message.
            unificar.ubOrigen = "C-01";
            Assert.StartsWith("La ubicación de origen no tiene stock", Campos(new LN_GENERAL().lecturaArticuloUnificacion(unificar), "mensaje"));

            // Entry to a BAP location: one item per lot of the EAN's product.
            Assert.Equal("P1:L0:0:5,P1:L1:LT-9:30,P1:L2:LT-10:20", Campos(ln.lecturaArticuloEntradaBap(new ModeloGeneral { codigoUnificadoBarra = "7861234", ubOrigen = "A-01" }),
                "articuloBap", "loteasignado", "lote", "cantidad"));
            // With no origin location the entry is refused.
            Assert.StartsWith("No puede perchar", Campos(new LN_GENERAL().lecturaArticuloEntradaBap(new ModeloGeneral { codigoUnificadoBarra = "7861234", ubOrigen = "" }), "mensaje"));
            // Shows the exact JSON shape that every error message in these methods uses.
            Assert.Equal("[{\"respuesta\":\"ok\",\"proceso\":\"p\",\"mensaje\":\"m\"}]", ln.generarMensajeJson("ok", "p", "m"));
        }

        /// <summary>The seven tables of a BAP entry/exit of P1 at bin ub: kardex line, new PL_BODEGA, article stock, -, header, shelving, lot.</summary>
        private static object[] Movimiento(string tipo, int ub, int stock, int stockBin, string ubicacion, string lote, int stockLote)
        {
            // A fixed timestamp keeps the stored dates predictable.
            var fecha = new DateTime(2024, 3, 15, 10, 0, 0);
            // Movement id 0 is replaced by the counter on save. stock_proveedor is stockBin / 12
            // in integer division, so 144 gives 12 and 20 gives 1. Slot 3 is passed as null.
            return new object[] {
                ArticulosTests.Tabla("ABASTESIMIENTO_UBICACION", "id_movimiento item codigo stock ub_id tipo abu_saldo abu_numero_documento usuario fecha", 0, 1, "P1", stock, ub, tipo, 0, "-1", "bap1", fecha),
                ArticulosTests.Tabla("PL_BODEGA", "PR_COD UB_ID STOCK stock_proveedor", "P1", ub, stockBin, stockBin / 12),
                ArticulosTests.Tabla("UBICACION", "UB_ID PR_COD STOCKDET MAX stockpulmon STOCKCAJA", 10, "P1", 4, 50, 0, 0), null,
                ArticulosTests.Tabla("cab", "id_movimiento usuario fecha estado tipo abu_numero_documento", 0, "bap1", fecha, "ACTIVO", tipo, "-1"),
                ArticulosTests.Tabla("PL_PerchadoMovil", "pm_registro pm_codigo pm_ubicacion pm_cantidad pm_lote_asignado pm_fecha pm_fecha_caducidad", 130, "P1", ubicacion, stock, lote, fecha, "2026-01-31"),
                ArticulosTests.Tabla("PL_Lote_Ub", "lu_codigo lu_fecha_cad lu_ubicacion_bap lu_lote_bap lu_stock lu_fecha_elab", "P1", lote == "L2" ? "2026-06-30" : "2026-01-31", ubicacion, lote, stockLote, "2024-01-31") };
        }

        [Fact(DisplayName = "BAP-SAVE")]
        public void BAP_SAVE()
        {
            var ln = new LN_GENERAL();
            // Entry of 24 to bin 1: movement 42, balance 120 + 24, article buffer 24 + 144 and pulmon 3000 / 6 - 168; the
            // caller's bin stock and lot go in (the lot is new, the bin row is updated).
            Assert.Equal("OK", ln.GuardarEntradaSwitch(Movimiento("ENTRADA", 1, 24, 144, "A-01", "L3", 24)));
            // Each subselect yields one part, and the parts are joined by '|'. The lot table is
            // checked for the new L3 row.
            Assert.Equal("42:144|144:12|168:332|24", Fila("select (select id_movimiento || ':' || abu_saldo from ABASTESIMIENTO_UBICACION where id_movimiento = 42), " +
                "(select STOCK || ':' || stock_proveedor from PL_BODEGA where UB_ID = 1), (select STOCKCAJA || ':' || stockpulmon from UBICACION where UB_ID = 10), " +
                "(select lu_stock from PL_Lote_Ub where lu_lote_bap = 'L3')"));
            // Merge: entry of 4 to bin 1 (movement 43) and exit of 4 from bin 2 (45: the exit takes the counter + 2), lot L2 moved.
            Assert.Equal("OK", ln.GuardarEntradaSalidaSwitch(Movimiento("SALIDA", 2, 4, 20, "B-07", "L2", 0), Movimiento("ENTRADA", 1, 4, 148, "A-01", "L2", 4)));
            // The entry is numbered before the exit even though the exit table is passed first.
            // The entry balance is the caller's 148 and the exit balance the caller's 20.
            Assert.Equal("43:ENTRADA:148|45:SALIDA:20", Fila("select group_concat(id_movimiento || ':' || tipo || ':' || abu_saldo, '|') from ABASTESIMIENTO_UBICACION where id_movimiento > 42"));
            // L2 is emptied at B-07 and created at A-01 with the 4 moved units, and the counter is
            // left at 45.
            Assert.Equal("0|4|45", Fila("select (select lu_stock from PL_Lote_Ub where lu_lote_bap = 'L2' and lu_ubicacion_bap = 'B-07'), " +
                "(select lu_stock from PL_Lote_Ub where lu_lote_bap = 'L2' and lu_ubicacion_bap = 'A-01'), (select Contador from CONTADORES where NombreTabla = 'ABASTESIMIENTO_UBICACION')"));
            // An article EASY does not know cannot be computed: nothing is saved.
            var desconocido = Movimiento("ENTRADA", 1, 1, 1, "A-01", "L9", 1);
            ((DataTable)desconocido[0]).Rows[0]["codigo"] = "P9";
            // Article P9 has no EASY data, so the whole save is refused.
            Assert.Equal("Error, revisar que la información este completa.", ln.GuardarEntradaSwitch(desconocido));
            // The counter is unchanged, so the refused save used up no movement number.
            Assert.Equal("45", Fila("select Contador from CONTADORES where NombreTabla = 'ABASTESIMIENTO_UBICACION'"));
        }

        private static string Fila(string sql) { return ArticulosTests.Fila(sql); }

        [Fact(DisplayName = "EXTRA-REQ")]
        public void EXTRA_REQ()
        {
            var ln = new LN_GENERAL();
            // Today's request S1 of 12 boxes of P1 takes the BAP lots by expiry: 10 from L1 at A-01, then 2 from L2 at B-07.
            var json = JArray.Parse(ln.solicitudExtraordinariaP(new ModeloGeneral { usuario = "bap1" }));
            // Single() confirms that only one request comes back; yesterday's S0 is not listed.
            Assert.Equal("bap1:S1:P1:12", string.Join(":", new[] { "usuario", "solicitud", "producto", "cantidad" }.Select(c => (string)json.Single()[c])));
            Assert.Equal("L1:10:10:A-01:A-01-01-001:U-P1-L1:LT-9:7861234:12,L2:2:4:B-07:A-01-01-001:U-P1-L2:LT-10:7861234:12",
                Campos(json[0]["SolicitudDetalles"].ToString(), "lote", "cantidad", "stock", "ub_bap", "ub_picking", "codunif", "lote_producto", "ean", "valor_proveedor"));
            // A user with no requests today gets the error object.
            Assert.Equal("Revisar, no existe información de solicitudes extraordinarias.", Campos(ln.solicitudExtraordinariaP(new ModeloGeneral { usuario = "otro" }), "mensaje"));

            // Supplying S1 (exit BAP of 12 from bin 1) for provisioning 15: EASY lot, detail, provisioning, request line and
            // the operator's pending count are updated with the kardex.
            var tablas = Movimiento("SALIDA BAP", 1, 12, 108, "A-01", "L1", 0).Concat(new object[] {
                ArticulosTests.Tabla("lap", "lap_codigo lap_lote lap_asignacion lap_cantidad", "P1", "LT-9", "L1", 18),
                ArticulosTests.Tabla("det", "codigo actual cantidad valor_proveedor", "P1", 0, 12, 12),
                ArticulosTests.Tabla("asl", "asl_codigo asl_estado", "P1", "") }).ToArray();
            // The movement tables are followed by the EASY lot, the provisioning detail and the
            // pending line. The last two arguments name the user and provisioning 15.
            Assert.Equal("OK", ln.GuardarProcesoAbastecimientoSwitch(tablas, "s1", "15"));
            // The kardex balance is the caller's 108, provisioning 15 is marked 'guardado',
            // request S1 is closed as 'C', and the operator's count drops from 3 to 2.
            Assert.Equal("42:108|24:2:PROCESADO|guardado|C|2", Fila("select (select id_movimiento || ':' || abu_saldo from ABASTESIMIENTO_UBICACION where id_movimiento = 42), " +
                "(select CANTIDAD || ':' || CANTIDAD_CAJA || ':' || ESTADO from ABASTECIMIENTO_DET where ID = 15), (select ap_estado_abast from PL_AprovisionamientoPicking), " +
                "(select se_estado from PL_SolicitudExtraordinaria where se_solicitud = 'S1'), (select oab_asignados from PL_PAR_operadoresAsignacionBodega)"));
            // The EASY lot takes the caller's 18, which is the seeded 30 less the 12 boxes.
            Assert.Equal("18", Fila("select lap_cantidad from [EasyGestionEmpresarial].[RM_lotesAsignadosProducto] where lap_asignacion = 'L1'"));

            // Releasing yesterday's request reports ok and sets its state to 'N'.
            Assert.Equal("ok", Campos(ln.LiberarSolicitudesExtraordinarias("S0"), "respuesta"));
            Assert.Equal("N", Fila("select se_estado from PL_SolicitudExtraordinaria where se_solicitud = 'S0'"));
        }
    }
}
