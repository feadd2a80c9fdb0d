using System;
using System.Data;
using System.Linq;
using Bodega.LogicaNegocios;
using Xunit;
using static Bodega.Tests.TraspasosTests;

namespace Bodega.Tests
{
    /// <summary>Work for pickers: picking lists, next transfers and other work, the cut lists and their configuration.</summary>
    public class AsignacionTests
    {
        public AsignacionTests()
        {
            Datos.Bodega.Ejecutar(Borrar("TRASPASOCAB,TRASPASODET,UBICACION,tbl_localidad,ZONA,ARTICULO,PL_PAR_AmbienteEmpresa,[pl].[tbl_BodegaPasillo_Det],PEDIDOSHORADET," +
                "[pl].[tbl_ordenconsumoCab],[pl].[tbl_ordenconsumoDet],PEDIDO_CAB,PEDIDO_DET,CLIENTE,DIR_CLI,[pl].[tbl_TraspasosPedidosCertificadoM],[pl].[tbl_OrdenamientoTraspasosArchivo]," +
                "[pl].[tbl_ParametrizacionClientesEspeciales],[pl].[tbl_PrioridadPorPasilloImpresion],EASY.VelvaVan.dbo.tbl_articulos,EASY.VelvaVan.dbo.tbl_UbicacionesCortes,EASY.VelvaVan.abst.tbl_TraspasoControlado"))
                .Ejecutar(Filas("ZONA", "ID_ZONA, Z_DESC, z_operativo", "1, 'NORTE', 'OP1'", "2, 'SUR', 'OP2'"))
                .Ejecutar(Filas("ARTICULO", "PR_COD, PR_NOMBRE", "'P1', 'PARACETAMOL'", "'P2', 'IBUPROFENO'", "'P3', 'AMOXICILINA'"))
                .Ejecutar(Filas("UBICACION", "UB_ID, PR_COD, UB_DETAL, UB_CAJA", "1, 'P1', 'A-01-01', 'C1'", "2, 'P2', 'A-02-01', 'C2'", "3, 'P3', 'A-05-01', 'C3'"))
                // Localities: by transport and before its picking hour, by transport and past it, without transport.
                .Ejecutar(Filas("tbl_localidad", "id, nombre, hora_picking, hora_transporte, loc_orden_picking", "1, 'QUITO', '23:59', '18:00', 2", "2, 'AMBATO', '00:00', '17:00', 1", "3, 'TENA', '10:00', NULL, 3"))
                .Ejecutar(Filas("PL_PAR_AmbienteEmpresa", "parm_tipo_movimiento, parm_movimiento, parm_estado, parm_tipo_origen", "'TF', 'TRASPASOS', 'A', 'PL'", "'TX', 'TRASPASOS', 'A', 'PF'"))
                .Ejecutar(Filas("PEDIDOSHORADET", "ID_ZONA, HORADESPACHO", "1, '18:00'", "2, '16:00'"))
                // A1-A3 for pickers; A4 punctual (PP); A5 of a PF type; A6 too old (30 days); A7 printed.
                .Ejecutar(Filas("TRASPASOCAB", "TR_FOL, TR_TIPOMOV, TR_FECEM, TR_ESTADO, TR_TIPOORG, TR_IDLOCALIDAD, TR_PRIORIDAD, ID_ZONA", "'A1', 'TF', GETDATE()-1, 'A', 'PL', 1, 2, 1",
                    "'A2', 'TF', GETDATE()-1, 'A', 'PL', 2, 2, 1", "'A3', 'TF', GETDATE()-1, 'A', 'PL', 3, 0, 2", "'A4', 'TF', GETDATE()-1, 'A', 'PP', 1, 1, 1",
                    "'A5', 'TX', GETDATE()-1, 'A', 'PL', 1, 2, 1", "'A6', 'TF', GETDATE()-30, 'A', 'PL', 1, 2, 1", "'A7', 'TA', GETDATE()-2, 'C', 'PL', 1, 2, 1"))
                .Ejecutar("UPDATE TRASPASOCAB SET TR_ESTCONF = 'N', TR_REGIONUBICACION = 'A', ID_BODEGA = 'B' + SUBSTRING(TR_FOL, 2, 1)",
                    "UPDATE TRASPASOCAB SET TR_ES_PEDIDO_FACTURADO = 'S' WHERE TR_FOL IN ('A2', 'A7')")
                .Ejecutar(Filas("TRASPASODET", "TR_FOL, TR_TIPOMOV, PR_COD, UB_ID, TRD_CAND, od_cantidad_facturado", "'A1', 'TF', 'P1', 1, 10, 0", "'A1', 'TF', 'P2', 2, 5, 0",
                    "'A2', 'TF', 'P1', 1, 3, 0", "'A3', 'TF', 'P2', 2, 7, 0", "'A4', 'TF', 'P1', 1, 2, 0", "'A5', 'TX', 'P1', 1, 1, 0", "'A6', 'TF', 'P1', 1, 1, 0", "'A7', 'TA', 'P1', 1, 4, 4", "'A7', 'TA', 'P3', 3, 1, 0"))
                .Ejecutar(Filas("[pl].[tbl_ordenconsumoCab]", "oco_NUMERO_ORDEN, oco_TIPO_ORDEN, oco_FECHA_INGRESO, oco_IMPRESO, oco_ESTADO, oco_regionubicacion, oco_zona, oco_localidad, oco_prioridad, oco_nombre_oficina",
                    "'OC1', 'OCI', GETDATE()-1, 'A', 'N', 'A', 1, 1, 0, 'OFICINA 1'", "'OC2', 'OCI', GETDATE()-1, 'A', 'N', 'A', 2, 2, 1, NULL"))
                .Ejecutar(Filas("[pl].[tbl_ordenconsumoDet]", "ocd_NUMERO_ORDEN, ocd_TIPO_ORDEN, ocd_SECUENCIAL, ocd_CODIGO_PRODUCTO, ocd_UB_ID, ocd_CANTIDAD_ENVIADA, ocd_valor_pos",
                    "'OC1', 'OCI', 1, 'P1', 1, 20, 10", "'OC1', 'OCI', 2, 'P2', 2, 30, 10", "'OC2', 'OCI', 1, 'P3', 3, 12, 1"))
                .Ejecutar(Filas("PEDIDO_CAB", "PC_COD, PC_FECELAB, ESTADO, ESTADOCONF, COD_CLI, PC_DIRCOD, P_REGIONUBICACION, P_IDLOCALIDAD, P_PRIORIDAD, pc_prioridad_pedido", "'PE1', GETDATE()-1, 'A', 'N', 'C1', 1, 'A', 2, 0, 0"))
                .Ejecutar(Filas("PEDIDO_DET", "PC_COD, PD_COD, P_CANT", "'PE1', 1, 6", "'PE1', 2, 2"))
                .Ejecutar("INSERT INTO CLIENTE (COD_CLI, CLI_NOMBFAN) VALUES ('C1', 'CLIENTE 1')", "INSERT INTO DIR_CLI (COD_CLI, ID_DIR, ID_ZONA) VALUES ('C1', 1, 1)",
                    "INSERT INTO [pl].[tbl_BodegaPasillo_Det] (bp_id_bodega_alterna, bp_pasillos) VALUES (7, 'A')", "INSERT INTO [pl].[tbl_OrdenamientoTraspasosArchivo] VALUES ('A7', 1)",
                    "INSERT INTO [pl].[tbl_TraspasosPedidosCertificadoM] (tpu_codigo_movimiento, tpu_tipo_movimiento, tpu_estado) VALUES ('A2', 'TA', 'A')",
                    "INSERT INTO [pl].[tbl_ParametrizacionClientesEspeciales] (pce_codigo, pce_codigo_cliente, pce_parametrizacion) VALUES (1, 'B1', 'LOTE UNICO')",
                    "INSERT INTO EASY.VelvaVan.dbo.tbl_UbicacionesCortes (pasillo, imprimir) VALUES ('B', 'N')", "INSERT INTO EASY.VelvaVan.abst.tbl_TraspasoControlado VALUES ('A2', '3')")
                .Ejecutar(Filas("EASY.VelvaVan.dbo.tbl_articulos", "codigo, status", "'P1', 'V'", "'P2', 'V'"));
            Datos.Easy.Ejecutar(Borrar("tbl_articulos,tbl_UbicacionesCortes,[abst].[tbl_TraspasoControlado],PL_PAR_UbicacionesCortesPedidos"))
                .Ejecutar(Filas("tbl_articulos", "codigo, status", "'P1', 'E'", "'P2', 'E'", "'P3', 'E'"))
                .Ejecutar(Filas("tbl_UbicacionesCortes", "pasillo, estanteini, estantefin, estado, imprimir", "'A ', '01', '02 ', 'ACTIVO', 'S'", "'B', '01', '05', 'ACTIVO', 'N'", "'C', '01', '05', 'INACTIVO', 'S'"))
                .Ejecutar("INSERT INTO [abst].[tbl_TraspasoControlado] VALUES ('A1', '5')")
                .Ejecutar(Filas("PL_PAR_UbicacionesCortesPedidos", "ucp_id, ucp_estado, pasillo, estanteini, estantefin, estado, imprimir", "1, 'ACTIVO', 'A', '01', '03', 'ACTIVO', 'S'", "2, 'INACTIVO', 'B', '01', '02', 'INACTIVO', 'N'"));
        }

        /// <summary>The values of the columns, row after row, joined by '|'.</summary>
        private static string Col(DataTable t, params string[] columnas)
        {
            return string.Join("|", t.Rows.Cast<DataRow>().SelectMany(r => columnas.Select(c => r[c])));
        }

        private static string C4(Func<string, string, string, string, DataTable> f, string col) { return Col(f("10", "A", "01", "02"), "TR_FOL", col); }
        private static string C6(Func<string, string, string, string, string, string, DataTable> f, string col) { return Col(f("10", "A", "01", "02", "2", "0"), "TR_FOL", col); }
        private static string Corte(Func<string, string, int, string, DataTable> f) { return Col(f("A", "", 0, ""), "articulos"); }

        [Fact(DisplayName = "PRINT-PICKLIST")]
        public void PRINT_PICKLIST()
        {
            var ln = new LN_Traspasos();
            // The next N pending transfers of priority 0/1, then N others, by line and priority; with the special-client
            // note and the controlled quantity of the second company (VelvaVan), or of EASY.
            Assert.Equal("A3|||A4|||A1|LOTE UNICO||A1|LOTE UNICO||A2||3", Col(ln.getTraspasoImpresion("2"), "TR_FOL", "CLIENTE_E", "PROGRAMADO"));
            Assert.Equal("A3||A4||A1|5|A1|5|A2|", Col(ln.getOrdenesImpresion("2"), "TR_FOL", "PROGRAMADO"));
            // Aisles whose cut is not printed are left out, but for punctual (PP) transfers.
            Datos.Bodega.Ejecutar("UPDATE EASY.VelvaVan.dbo.tbl_UbicacionesCortes SET pasillo = 'A'");
            Assert.Equal("A4", Col(ln.getTraspasoImpresion("2"), "TR_FOL"));
            // A list of printed transfers, of the types, or of type TA in the file's order.
            Assert.Equal("A7|*Traspaso con Productos Facturados*|*F*|P1|A7|*Traspaso con Productos Facturados*||P3", Col(ln.getTraspasoImpresion_movimientos("A7,A1", "TA"), "TR_FOL", "TR_NOMBODD", "TR_DIRBODD", "PR_COD"));
            Assert.Equal("P1|P3|", Col(ln.getTraspasoImpresion_movimientos("'A7'", "orden"), "PR_COD") + "|" + Col(ln.getTraspasoImpresion_movimientos("A7", "TF"), "PR_COD"));
            // Consumption orders ([pl].[pa_ImprimirOrdenesConsumoRpt]): the lines of the first N of the list.
            Assert.Equal("OC1|P1|2|OC1|P2|3", Col(ln.getOrdenImpresion_movimientos("1", "'OC1','OC2'", "'OCI'"), "oco_NUMERO_ORDEN", "ocd_CODIGO_PRODUCTO", "cantidad"));
            Assert.Equal(3, ln.getOrdenImpresion_movimientos("5", "OC1,OC2", "OCI").Rows.Count);
        }

        [Fact(DisplayName = "ASSIGN-TRA")]
        public void ASSIGN_TRA()
        {
            var ln = new LN_Traspasos();
            // Aisle A, shelves 01-02, last 15 days, not punctual nor of a PF type. Priority 0/1 first (orden 0), then transport
            // localities before their picking hour by picking order, those past it by priority, the others (x4).
            Assert.Equal("A3|0|A2|1|A1|2", Col(ln.TraspasosSiguientesUsuario("3", "A", "01", "02"), "TR_FOL", "orden"));
            Assert.Equal("A3|0|A1|2|A3|12", Col(ln.TraspasosSiguientesUsuario("10", "A", "02", "02"), "TR_FOL", "orden"));
            // More than 3 units and 0 lines; at most 10 units and 1 line (express).
            Assert.Equal("A3|0|A1|2|A3|12", Col(ln.TraspasosSiguientesUsuario("10", "A|B", "01", "02", "3", "0"), "TR_FOL", "orden"));
            Assert.Equal("A3|0|A2|1|A3|3", Col(ln.TraspasosSiguientesUsuarioExpress("10", "A", "01", "02", "10", "1"), "TR_FOL", "orden"));
            // By units down and up, and by priority and locality (Z).
            // Larger first: the urgent transfers (priority 0/1) still come first, also when fewer are asked than the list holds.
            Assert.Equal("A3|10000|A1|15|A3|7|A2|3", C4(ln.TraspasosSiguientesUsuarioMayorMenor, "cantidad"));
            Assert.Equal("A3|A1", Col(ln.TraspasosSiguientesUsuarioMayorMenor("2", "A", "01", "02"), "TR_FOL"));
            Assert.Equal("A3|12|A3|3|A1|2", Col(ln.TraspasosSiguientesUsuarioMayorMenorZ("3", "A", "01", "02"), "TR_FOL", "orden"));
            Assert.Equal("A3|0|A2|3|A3|7|A1|15", C4(ln.TraspasosSiguientesUsuarioMenorMayor, "cantidad"));
            Assert.Equal("A3|3|A3|12|A2|1|A1|2", C4(ln.TraspasosSiguientesUsuarioMenorMayorZ, "orden"));
            Assert.Equal("A3|10000|A1|15|A3|7|A2|3", C6(ln.TraspasosSiguientesUsuarioMayorMenorEx, "CantidadItems"));
            Assert.Equal("A3|0|A2|3|A3|7|A1|15", C6(ln.TraspasosSiguientesUsuarioMenorMayorEx, "CantidadItems"));
            Assert.Equal("A1|2|A2|1|A3|12|A3|3", C6(ln.TraspasosSiguientesUsuarioMayorMenorZEx, "orden"));
            Assert.Equal("A3|3|A3|12|A2|1|A1|2", C6(ln.TraspasosSiguientesUsuarioMenorMayorZEx, "orden"));
            var ninguno = ln.TraspasosSiguientesUsuario("0", "A", "01", "02", "0", "0");   // none asked: the columns, no rows
            Assert.Equal("0|8", ninguno.Rows.Count + "|" + ninguno.Columns.Count);
        }

        [Fact(DisplayName = "ASSIGN-OTHER")]
        public void ASSIGN_OTHER()
        {
            var ln = new LN_Traspasos();
            // Punctual (PP) transfers of warehouse 7's aisles ([pl].[pa_ImprimirTraspasosVarios], and inline).
            Assert.Equal("A4|2|1", Col(ln.TraspasosPuntualSiguientesUsuario("10", "7", "PP"), "TR_FOL", "orden", "TR_PRIORIDAD"));
            Assert.Equal("A4|0|A4|2|", Col(ln.TraspasosPuntualSiguientesUsuario("10", "A", "01", "02", "0", "0", "7"), "TR_FOL", "orden") + "|" +
                Col(ln.TraspasosPuntualSiguientesUsuario("10", "A", "01", "02", "0", "0", "8"), "TR_FOL"));
            Assert.Equal("A4|0|A4|2", Col(ln.TraspasosPuntualSiguientesUsuarioExpress("10", "A", "01", "02", "10", "5"), "TR_FOL", "orden"));
            // With invoiced products ([pl].[pa_ImprimirFacturados]); consumption orders with lines on the shelves.
            Assert.Equal("A2", Col(ln.FacturadosUsuario(10, "7"), "TR_FOL"));
            Assert.Equal("OC1|0|OC2|1|OC2", Col(ln.OrdenConsumoUsuario(10, "A", "01", "05", "7", "OCI"), "oco_NUMERO_ORDEN", "oco_prioridad") + "|" + Col(ln.OrdenConsumoUsuario(10, "A", "05", "05", "", ""), "oco_NUMERO_ORDEN"));
            Assert.Equal("0|6", ln.FacturadosUsuario(0, "7").Rows.Count + "|" + ln.OrdenConsumoUsuario(0, "A", "01", "05", "7", "OCI").Columns.Count);
        }

        [Fact(DisplayName = "CUT-LIST")]
        public void CUT_LIST()
        {
            var ln = new LN_Traspasos();
            // Pending in the last 60 days in warehouse 7's aisles, with lines and units; by number, operator, zone, priority.
            Assert.Equal("A1|2|15|A2|1|3|A3|1|7|A4|1|2|A5|1|1|A6|1|1", Col(ln.Traspasos_sinimprimir("", "7", "", 0, ""), "movimiento", "items", "articulos"));
            Assert.Equal("A1|A3|A3|A3", Col(ln.Traspasos_sinimprimir("A1", "", "", 1000, ""), "movimiento") + "|" + Col(ln.Traspasos_sinimprimir("", "", "OP2", 0, ""), "movimiento") + "|" +
                Col(ln.Traspasos_sinimprimir("", "", "", 2, ""), "movimiento") + "|" + Col(ln.Traspasos_sinimprimir("", "", "", 0, "S"), "movimiento"));
            Assert.Equal("OC1|2|5|OC2|1|12", Col(ln.Ordenes_sinimprimir("", "7", "", 0, ""), "movimiento", "items", "articulos"));
            // Of a region: by locality (Z), by units down or up, and both.
            var z = ln.Traspasos_sinimprimir_Z("A", "", 0, "").Rows;
            Assert.Equal("A2|A3|OC2|OC1", z[0]["movimiento"] + "|" + z[5]["movimiento"] + "|" + Col(ln.Ordens_sinimprimir_Z("A", "", 0, ""), "movimiento"));
            Assert.Equal("15|7|3|2|1|1/12|5", Corte(ln.Traspasos_sinimprimir_Mayor_Menor) + "/" + Corte(ln.Ordenes_sinimprimir_Mayor_Menor));
            Assert.Equal("1|1|2|3|7|15/5|12", Corte(ln.Traspasos_sinimprimir_Menor_Mayor) + "/" + Corte(ln.Ordenes_sinimprimir_Menor_Mayor));
            Assert.Equal("3|15|2|1|1|7/12|5", Corte(ln.Traspasos_sinimprimir_Mayor_Menor_Z) + "/" + Corte(ln.Ordenes_sinimprimir_Mayor_Menor_Z));
            Assert.Equal("3|1|1|2|15|7/12|5", Corte(ln.Traspasos_sinimprimir_Menor_Mayor_Z) + "/" + Corte(ln.Ordenes_sinimprimir_Menor_Mayor_Z));
            // Transfers, customer orders and consumption orders together, without those in mobile certification (A2).
            Assert.Equal("A1|A3|A4|A5|A6|PE1|OC1|OC2", Col(ln.Traspasos_Pedidos_sinimprimir("7"), "movimiento"));
            Assert.Equal("1|1|2|2|2|2|2|3", Col(ln.Traspasos_Pedidos_sinimprimir_Z("A", "", 0, ""), "loc_orden_picking"));
            Assert.Equal("PE1|OC1|A3|OC2|A3", Col(ln.Traspasos_Pedidos_sinimprimir_Z("A", "", 0, "S"), "movimiento") + "|" + Col(ln.Traspasos_Pedidos_sinimprimir_Mayor_Menor_Z("A", "OP2", 0, ""), "movimiento"));
            Assert.Equal("15|12|8|7|5|2|1|1/1|1|2|5|7|8|12|15", Corte(ln.Traspasos_Pedidos_sinimprimir_Mayor_Menor) + "/" + Corte(ln.Traspasos_Pedidos_sinimprimir_Menor_Mayor));
            Assert.Equal("12|8|15|5|2|1|1|7/8|12|1|1|2|5|15|7", Corte(ln.Traspasos_Pedidos_sinimprimir_Mayor_Menor_Z) + "/" + Corte(ln.Traspasos_Pedidos_sinimprimir_Menor_Mayor_Z));
        }

        [Fact(DisplayName = "CUT-CONFIG")]
        public void CUT_CONFIG()
        {
            var easy = new LN_EASY();
            // Aisle cuts (EASY): all, and the active ones trimmed; order cuts: all, active, the next id, then all deactivated.
            Assert.Equal("3|A|01|02|S|B|01|05|N", easy.ObtenerUbicacionCorte().Rows.Count + "|" + Col(easy.UbicacionCorte_Procesadas(), "pasillo", "inic1", "finc1", "impreso"));
            Assert.Equal("2|A|01|03|S|1|3", easy.ObtenerUbicacionCortePedidos().Rows.Count + "|" + Col(easy.UbicacionCortePedidos_Procesadas(), "pasillo", "inic1", "finc1", "impreso") + "|" +
                Col(easy.cortesPedidosDistribucion(), "ucp_id") + "|" + easy.maxCortesPedidosDistribucion());
            Assert.Equal("OK0", easy.inactivarCortePedidos() + easy.cortesPedidosDistribucion().Rows.Count);
            // Print priority per aisle, added then changed; a warehouse's aisles, which the cut lists follow.
            var art = new LN_Articulos();
            var prioridad = Tabla("p", 0, "ppi_id,ppi_id_bodega,ppi_pasillos,ppi_prioridad", F(1, 7, "A", 2));
            Assert.Equal("OK", art.guardarTabla(prioridad));
            prioridad.Rows[0]["ppi_prioridad"] = 1;
            Assert.Equal("OK|1", art.guardarTabla(prioridad) + "|" + Sql(Datos.Bodega, "SELECT ppi_prioridad FROM [pl].[tbl_PrioridadPorPasilloImpresion]"));
            Assert.Empty(new LN_Traspasos().Traspasos_sinimprimir("", "8", "", 0, "").Rows);
            Assert.Equal("OK", art.bodegaPasillos(Tabla("b", 0, "bp_id_bodega_principal,bp_id_bodega_alterna,bp_pasillos,bp_descripcion_bodega", F(1, 8, "A", "BODEGA 8"))));
            Assert.Equal(6, new LN_Traspasos().Traspasos_sinimprimir("", "8", "", 0, "").Rows.Count);
        }
    }
}
