using System;
using System.Data;
using System.Linq;
using Bodega.LogicaNegocios;
using Bodega.Stubs.Servicios;
using Xunit;

namespace Bodega.Tests
{
    /// <summary>LN_Articulos: article lookups, layout ranges and replenishment (abastecimiento).</summary>
    public class ArticulosTests
    {
        private static readonly string ipRemota = Servidores.WsBodega("PLBODEGA", "BODCONEASYREMOTA");

        /// <summary>
        /// Articles P1, P2 with their locations, BAP bins 1 and 2 (B-07) of P1 (120 and 24 units, balances in the
        /// kardex), one order and one transfer, the counters, and in EASY the head office with 3000 of P1 (box of 12, POS 6).
        /// </summary>
        public static void Llenar()
        {
            Datos.Bodega.Ejecutar("DELETE FROM ARTICULO", "DELETE FROM PL_BODEGA", "DELETE FROM UBICACION_BAP", "DELETE FROM ARTCODB", "DELETE FROM UBICACION",
                "DELETE FROM INVENTARIO", "DELETE FROM PEDIDO_CAB", "DELETE FROM PEDIDO_DET", "DELETE FROM TRASPASOCAB", "DELETE FROM TRASPASODET",
                "DELETE FROM ABASTESIMIENTO_UBICACION", "DELETE FROM ABASTESIMIENTO_UBICACION_CAB", "DELETE FROM PL_Lote_Ub", "DELETE FROM PL_PerchadoMovil",
                "DELETE FROM ABASTECIMIENTO_CAB", "DELETE FROM ABASTECIMIENTO_DET",
                "DELETE FROM CONTADORES WHERE NombreTabla IN ('ABASTESIMIENTO_UBICACION', 'ABASTECIMIENTO_CAB', '[pl].[tbl_abastecimientoUbicacion_Saldos]')",
                "INSERT INTO CONTADORES VALUES ('ABASTESIMIENTO_UBICACION', 'ABASTESIMIENTO_UBICACION', 41), ('ABASTECIMIENTO_CAB', 'ABASTECIMIENTO_CAB', 9), " +
                "('[pl].[tbl_abastecimientoUbicacion_Saldos]', 'SALDOS', 7)",
                "INSERT INTO ARTICULO (PR_COD, PR_NOMBRE, PR_PRESEN) VALUES ('P1', 'PARACETAMOL 500', 'CAJA'), ('P2', 'IBUPROFENO 400', 'CAJA')",
                "INSERT INTO UBICACION_BAP (UB_ID, NOMBRE, ESTADO) VALUES (1, 'A-01', 'ACTIVO'), (2, 'B-07', 'ACTIVO')",
                "INSERT INTO PL_BODEGA (PR_COD, UB_ID, STOCK, stock_proveedor, VALOR_POS, VALOR_PROVEEDOR) VALUES ('P1', 1, 120, 10, 1, 12), ('P1', 2, 24, 2, 1, 12)",
                "INSERT INTO ARTCODB (AC_COD, PR_COD, PR_CODB) VALUES (1, 'P1', '7861234')",
                "INSERT INTO UBICACION (UB_ID, PR_COD, UB_DETAL, MIN, MAX, STOCKDET, stockpulmon, STOCKCAJA) VALUES (10, 'P1', 'A-01-01-001', 5, 50, 4, 0, 0), " +
                "(11, 'P2', 'A-03-02-010', 5, 30, 4, 0, 0), (12, 'P2', 'B-02-01-004', 5, 50, 4, 0, 0)",
                "INSERT INTO INVENTARIO (INV_COD, PR_COD, UB_ID, INV_CANT) VALUES (1, 'P1', 10, 40)",
                "INSERT INTO PEDIDO_CAB (PC_COD, PC_FECELAB, PC_FECCONF) VALUES ('PE1', '2024-03-04', '2024-03-05 10:00:00'), ('PE2', '2024-04-10', '2024-04-10')",
                "INSERT INTO PEDIDO_DET (PC_COD, PD_COD, PR_COD, UB_ID, P_CANFACTUR) VALUES ('PE1', 1, 'P1', 10, 60), ('PE2', 1, 'P1', 10, 15)",
                "INSERT INTO TRASPASOCAB (TR_FOL, TR_TIPOMOV, TR_FECEM) VALUES ('T1', 'TF', '2024-03-06 09:00:00')",
                "INSERT INTO TRASPASODET (TR_FOL, TR_TIPOMOV, PR_COD, UB_ID, TRD_CANF, TRD_CANFF) VALUES ('T1', 'TF', 'P2', 11, 80, 0)",
                "INSERT INTO ABASTESIMIENTO_UBICACION (id_movimiento, item, codigo, stock, ub_id, tipo, abu_saldo) VALUES (30, 1, 'P1', 120, 1, 'ENTRADA', 120), " +
                "(31, 1, 'P1', 24, 2, 'ENTRADA', 24)",
                "INSERT INTO PL_PerchadoMovil (pm_registro, pm_codigo) VALUES (120, 'P0')");
            Datos.Easy.Ejecutar("DELETE FROM tbl_UbicacionesCortes", "DELETE FROM GE_PAR_Empresas", "DELETE FROM GE_PAR_EmpresasIpServicios",
                "DELETE FROM PV_IPSERVIDOR", "DELETE FROM tbl_articulos", "DELETE FROM tbl_bodegaproducto",
                "INSERT INTO tbl_UbicacionesCortes (pasillo, estanteini, estantefin, estado) VALUES ('A', '01', '02', 'ACTIVO')",
                "INSERT INTO GE_PAR_Empresas (pem_codigo, pem_nombre, pem_estado) VALUES ('01', 'Matriz', 'ACTIVO')",
                "INSERT INTO GE_PAR_EmpresasIpServicios (pem_codigo, pes_nombre, pes_ip_url) VALUES ('01', 'ws_bodega', '127.0.0.1')",
                "INSERT INTO PV_IPSERVIDOR (pem_codigo) VALUES ('01')",
                "INSERT INTO tbl_articulos (codigo, descripcion, valor_POS, valor_proveedor) VALUES ('P1', 'PARACETAMOL 500', 6, 12), ('P2', 'IBUPROFENO 400', 1, 10)",
                "INSERT INTO tbl_bodegaproducto (oficina, sucursal, idbodega, codigo, existencias) VALUES ('001', '01', '001', 'P1', 3000), ('001', '01', '001', 'P2', 40)");
        }

        public ArticulosTests()
        {
            Llenar();
            Datos.Bodega.Ejecutar("DELETE FROM [pl].[tbl_abastecimientoUbicacion_Saldos]", "DELETE FROM [pl].[tbl_abastecimientoUbicacionSaldos_Cab]",
                "DELETE FROM [pl].[tbl_plbodega_saldos]", "DELETE FROM [pl].[tbl_plLoteUb_Saldos]", "DELETE FROM [pl].[tbl_plPerchadoMovilSaldos]",
                "INSERT INTO PL_Lote_Ub (lu_codigo, lu_fecha_cad, lu_ubicacion_bap, lu_lote_bap, lu_stock) VALUES ('P1', '2026-01-31', 'A-01', 'L1', 5)",
                "INSERT INTO [pl].[tbl_plbodega_saldos] (PR_COD, UB_ID, STOCK, stock_proveedor) VALUES ('P1', 1, 50, 5)");
            Datos.EasyRemota.Ejecutar("DELETE FROM tbl_articulos", "DELETE FROM tbl_bodegaproducto",
                "INSERT INTO tbl_articulos (codigo, descripcion, valor_POS, valor_proveedor) VALUES ('P1', 'PARACETAMOL 500', 6, 12)",
                "INSERT INTO tbl_bodegaproducto (oficina, sucursal, idbodega, codigo, existencias) VALUES ('002', '01', '001', 'P1', 600)");
        }

        /// <summary>A table of the given columns (types from the first row's values) and rows.</summary>
        public static DataTable Tabla(string nombre, string columnas, params object[] valores)
        {
            var t = new DataTable(nombre);
            var cols = columnas.Split(' ');
            for (int i = 0; i < cols.Length; i++)
                t.Columns.Add(cols[i], valores[i].GetType());
            for (int i = 0; i < valores.Length; i += cols.Length)
                t.Rows.Add(valores.Skip(i).Take(cols.Length).ToArray());
            return t;
        }

        /// <summary>The first row of a query on the warehouse database, its values joined by '|'.</summary>
        public static string Fila(string sql) { return string.Join("|", Datos.Bodega.Consulta(sql).Rows[0].ItemArray); }

        /// <summary>The rows of a table, each as the format filled with the columns' values, joined by ','.</summary>
        public static string Lista(DataTable t, string formato, params string[] columnas)
        {
            return string.Join(",", t.Rows.Cast<DataRow>().Select(r => string.Format(formato, columnas.Select(c => r[c]).ToArray())));
        }

        [Fact(DisplayName = "ART-QUERY")]
        public void ART_QUERY()
        {
            var ln = new LN_Articulos();
            Assert.Single(ln.ObtenerArticulos("TOP 1", "").Rows);
            Assert.Equal("IBUPROFENO 400", ln.ObtenerArticulos("", "PR_COD = 'P2'").Rows[0]["PR_NOMBRE"]);
            Assert.Equal("P1", ln.ObtenerCodigoBarra("", "PR_CODB = '7861234'").Rows[0]["PR_COD"]);
            Assert.Equal(2, ln.ObtenerUbicacion("", "PR_COD = 'P2'").Rows.Count);
            Assert.Equal(40, ln.ObtenerInventario("top 5", "").Rows[0]["INV_CANT"]);
            Assert.Equal("A-03-02-010", ln.ObtenerUbicacionProducto("A", "IBU").Rows[0]["UB_DETAL"]);

            // BAP stock: the two bins of P1 add up; an article without stock gets zeros.
            Assert.Equal("P1:144:12:12,P2::0:0", Lista(ln.ObtenerArticulosBap(""), "{0}:{1}:{2}:{3}", "PR_COD", "stock", "stock_proveedor", "VALOR_PROVEEDOR"));
            Assert.Single(ln.ObtenerArticulosBap("SUM(STOCK) > 100").Rows);
            Assert.Equal("B-07", ln.ObtenerArticulosUbicacionBap("pb.ub_id = 2").Rows[0]["nombre"]);

            // Most moved (more than 50 units) in orders and transfers of the range, and the sales of one article.
            Assert.Equal("P2:80,P1:60", Lista(ln.ObtenerDatosArticulosMasRotados("'2024/03/01'", "'2024/03/31'", ""), "{0}:{1}", "PR_COD", "cantidad"));
            Assert.Empty(ln.ObtenerDatosArticulosMasRotados("'2024/05/01'", "'2024/05/31'", "TOP 5").Rows);
            // TOP takes the largest transfer groups too, not the first ones.
            Datos.Bodega.Ejecutar("INSERT INTO TRASPASODET (TR_FOL, TR_TIPOMOV, PR_COD, UB_ID, TRD_CANF, TRD_CANFF) VALUES ('T1', 'TF', 'P1', 10, 55, 0)");
            Assert.Equal("P2:80,P1:60", Lista(ln.ObtenerDatosArticulosMasRotados("'2024/03/01'", "'2024/03/31'", "TOP 1"), "{0}:{1}", "PR_COD", "cantidad"));
            // The range sits in the LEFT JOIN's ON, so every order line of the article counts (60 + 15).
            Assert.Equal(75L, ln.ObtenerVentasArticulo("P1", "'2024-03-01'", "'2024-03-31'").Rows[0]["cantidad"]);
        }

        [Fact(DisplayName = "LOC-RANGES")]
        public void LOC_RANGES()
        {
            var ln = new LN_Articulos();
            Assert.Equal("A:01:1:1,A:03:2:10,B:02:1:4", Lista(ln.ObtenerRangoUbicacion(), "{0}:{1}:{2}:{3}", "PASILLO", "estante", "fila", "columna"));
            Assert.Equal("A,B", Lista(ln.ObtenerPasillosUbicacion(), "{0}", "PASILLO"));
            Assert.Equal("A01,A03,B02", Lista(ln.ObtenerEstanteUbicacion(), "{0}{1}", "PASILLO", "ESTANTE"));
            Assert.Equal("A,B", Lista(ln.ObtenerPasillosUbicacionBap(), "{0}", "pasillo"));

            // The cut A 01-02 from EASY, per aisle the shelves after its cuts (A: 03-03) or all (B: 02-02), the VARIOS rows.
            Assert.Equal("A:01-02,A:03-03,B:02-02,VARIOS:00-99,VARIOS1:00-99", Lista(ln.ObtenerAsignacionDespachoUsuario(), "{0}:{1}", "pasillo", "rangoestante"));
            // An aisle whose cuts reach its last shelf has nothing left ('-1') and is left out.
            Datos.Easy.Ejecutar("INSERT INTO tbl_UbicacionesCortes (pasillo, estanteini, estantefin, estado) VALUES ('B', '01', '02', 'ACTIVO')");
            Assert.Equal("A:01-02,B:01-02,A:03-03,VARIOS:00-99,VARIOS1:00-99", Lista(ln.ObtenerAsignacionDespachoUsuario(), "{0}:{1}", "pasillo", "rangoestante"));
        }

        private static object[] Abastecimiento(string kardex, string tipo, int stock, string saldos = "")
        {
            var ln = new LN_Articulos();
            var fecha = new DateTime(2024, 3, 5, 10, 0, 0);
            return new object[] {
                Tabla(kardex, "id_movimiento item codigo stock ub_id tipo abu_saldo abu_numero_documento fecha usuario", 0, 1, "P1", stock, 1, tipo, 0, "-1", fecha, "ana"),
                Tabla(saldos + "PL_BODEGA", "PR_COD UB_ID", "P1", 1).Clone(),
                ln.ObtenerUbicacion("", "PR_COD = 'P1'"), null,
                Tabla("cab", "id_movimiento usuario fecha estado tipo abu_numero_documento", 0, "ana", fecha, "ACTIVO", tipo, "-1"),
                Tabla("lotes", "lu_codigo lu_fecha_cad lu_ubicacion_bap lu_lote_bap lu_stock lu_fecha_elab", "P1", "2026-01-31", "A-01", "L1", stock, "2024-01-31",
                    "P1", "2026-06-30", "A-01", "L2", 7, "2024-06-30"),
                Tabla("perchado", "pm_registro pm_codigo pm_descripcion pm_ubicacion pm_stock pm_bodega pm_cantidad pm_valor_proveedor pm_lote_asignado pm_lote_producto pm_fecha_caducidad pm_fecha_elaboracion pm_perchador pm_fecha pm_tiempo pm_observacion",
                    0, "P1", "PARACETAMOL", "A-01", stock, "BAP", 2, 12, "L1", "LT-9", "2026-01-31", "2024-01-31", "ana", fecha, "00:05", "") };
        }

        [Fact(DisplayName = "ABA-SAVE")]
        public void ABA_SAVE()
        {
            var ln = new LN_Articulos();
            // A second company, whose stock comes through its ws_bodega (LN_EASY loaded from the build's folder).
            Datos.Easy.Ejecutar("INSERT INTO GE_PAR_Empresas (pem_codigo, pem_nombre, pem_estado) VALUES ('02', 'Filial', 'ACTIVO')",
                "INSERT INTO GE_PAR_EmpresasIpServicios (pem_codigo, pes_nombre, pes_ip_url) VALUES ('02', 'ws_bodega', '" + ipRemota + "')");
            string carpeta = AppDomain.CurrentDomain.BaseDirectory;
            // Entry of 24 to bin 1 of P1: movement 42, balance 120 + 24, bin stock 144 (12 boxes of 12); the article's box
            // stock is the buffer (24 + all bins 144) and the pulmon the rest of the (3000 + 600) / 6 POS units.
            Assert.Equal("OK", ln.GuardarProcesoAbastecimiento(Abastecimiento("ABASTESIMIENTO_UBICACION", "ENTRADA", 24), carpeta, "E", ""));
            Assert.Equal("42|1|P1|24|ENTRADA|144|42", Fila("select id_movimiento, item, codigo, stock, tipo, abu_saldo, abu_numero_documento from ABASTESIMIENTO_UBICACION where id_movimiento = 42"));
            Assert.Equal("42|42|42", Fila("select id_movimiento, abu_numero_documento, (select Contador from CONTADORES where NombreTabla = 'ABASTESIMIENTO_UBICACION') from ABASTESIMIENTO_UBICACION_CAB"));
            Assert.Equal("144|12|168|432", Fila("select b.STOCK, b.stock_proveedor, u.STOCKCAJA, u.stockpulmon from PL_BODEGA b, UBICACION u where b.PR_COD = 'P1' and b.UB_ID = 1 and u.UB_ID = 10"));
            // The known lot L1 takes the new stock, L2 is new; the shelving rows take register max + 1.
            Assert.Equal("24,7|121|LT-9", Fila("select (select group_concat(lu_stock) from PL_Lote_Ub), pm_registro, pm_lote_producto from PL_PerchadoMovil where pm_codigo = 'P1'"));

            // The same entry on the 'saldos' tables: no earlier balance, so the balance is the entry; stock and boxes add 10.
            Assert.Equal("OK", ln.GuardarProcesoAbastecimientoSaldos(Abastecimiento("[pl].[tbl_abastecimientoUbicacion_Saldos]", "ENTRADA", 10, "[pl].[tbl_"), carpeta, "E"));
            Assert.Equal("8|10|8|60|15|2", Fila("select k.id_movimiento, k.abu_saldo, c.id_movimiento, b.STOCK, b.stock_proveedor, p.pm_registro from [pl].[tbl_abastecimientoUbicacion_Saldos] k, " +
                "[pl].[tbl_abastecimientoUbicacionSaldos_Cab] c, [pl].[tbl_plbodega_saldos] b, [pl].[tbl_plPerchadoMovilSaldos] p"));
        }

        [Fact]
        public void SalidasDeAbastecimientoYSusErrores()
        {
            var ln = new LN_Articulos();
            // An exit with no earlier balance in the kardex is refused and nothing is kept.
            Assert.Contains("negativo en el kardex", ln.GuardarProcesoAbastecimientoSaldos(Abastecimiento("[pl].[tbl_abastecimientoUbicacion_Saldos]", "SALIDA", 4, "[pl].[tbl_"), "", "S"));
            Assert.Equal("7", Fila("select Contador from CONTADORES where NombreTabla = '[pl].[tbl_abastecimientoUbicacion_Saldos]'"));

            // Exit of 12 from bin 1: balance 120 - 12, bin 108 and 10 - 1 boxes, buffer 144 - 12; the shelving row goes in by
            // the positional INSERT (chk last) and the lots take the stock given.
            Assert.Equal("OK", ln.GuardarProcesoAbastecimiento(Abastecimiento("ABASTESIMIENTO_UBICACION", "SALIDA", 12), "", "S", "CHK"));
            Assert.Equal("108|108|9|132|368", Fila("select k.abu_saldo, b.STOCK, b.stock_proveedor, u.STOCKCAJA, u.stockpulmon from ABASTESIMIENTO_UBICACION k, PL_BODEGA b, UBICACION u " +
                "where k.id_movimiento = 42 and b.PR_COD = 'P1' and b.UB_ID = 1 and u.UB_ID = 10"));
            Assert.Equal("121|CHK|12", Fila("select pm_registro, pm_creador, (select lu_stock from PL_Lote_Ub where lu_lote_bap = 'L1') from PL_PerchadoMovil where pm_codigo = 'P1'"));

            // On the 'saldos' tables the exit INSERT leaves the IDENTITY column out; 'SM' saves only shelving rows.
            Assert.Equal("OK", ln.GuardarProcesoAbastecimientoSaldos(Abastecimiento("[pl].[tbl_abastecimientoUbicacion_Saldos]", "ENTRADA", 10, "[pl].[tbl_"), "", "E"));
            Assert.Equal("OK", ln.GuardarProcesoAbastecimientoSaldos(Abastecimiento("[pl].[tbl_abastecimientoUbicacion_Saldos]", "SALIDA", 4, "[pl].[tbl_"), "", "S"));
            Assert.Equal("6|56|11", Fila("select k.abu_saldo, b.STOCK, b.stock_proveedor from [pl].[tbl_abastecimientoUbicacion_Saldos] k, [pl].[tbl_plbodega_saldos] b where k.id_movimiento = 9"));
            Assert.Equal("3|P1|4", Fila("select pm_registro, pm_codigo, pm_stock from [pl].[tbl_plPerchadoMovilSaldos] where pm_creador = 'SalidaSaldosPL'"));
            long id = Convert.ToInt64(Fila("select pm_id from [pl].[tbl_plPerchadoMovilSaldos] where pm_creador = 'SalidaSaldosPL'"));
            var perchado = Tabla("[pl].[tbl_plPerchadoMovilSaldos]", "pm_id pm_codigo pm_observacion", id, "P1", "");
            perchado.AcceptChanges();
            perchado.Rows[0]["pm_observacion"] = "revisado";
            Assert.Equal("OK", ln.GuardarProcesoAbastecimientoSaldos(new object[] { perchado }, "", "SM"));
            Assert.Equal("revisado", Fila("select pm_observacion from [pl].[tbl_plPerchadoMovilSaldos] where pm_id = " + id));
        }

        [Fact(DisplayName = "ABA-MOVE-BAP")]
        public void ABA_MOVE_BAP()
        {
            // 2 supplier boxes (x12) from bin 1 to bin 2: exit document 42 and entry document 43 in the kardex.
            var productos = Tabla("productos", "codigo cantidad ub_id_org ub_id_des ubicacionorg ubicaciondes", "P1", 2, 1, 2, "A-01", "B-07");
            Assert.Equal("OK", new LN_Articulos().GuardarCambioUbicacionBAP(productos, "ana"));
            Assert.Equal("96|8|48|4", Fila("select o.STOCK, o.stock_proveedor, d.STOCK, d.stock_proveedor from PL_BODEGA o, PL_BODEGA d where o.UB_ID = 1 and d.UB_ID = 2"));
            Assert.Equal("42:SALIDA:1:96,43:ENTRADA:2:48|SCAMBIOUBICACION,ECAMBIOUBICACION|43", Fila("select group_concat(id_movimiento || ':' || tipo || ':' || ub_id || ':' || abu_saldo), " +
                "(select group_concat(abu_tipo_movimiento) from ABASTESIMIENTO_UBICACION_CAB), (select Contador from CONTADORES where NombreTabla = 'ABASTESIMIENTO_UBICACION') " +
                "from ABASTESIMIENTO_UBICACION where id_movimiento > 40"));
            // P2 has no balance in the kardex at its origin: refused, nothing kept.
            Datos.Bodega.Ejecutar("INSERT INTO PL_BODEGA (PR_COD, UB_ID, STOCK, stock_proveedor) VALUES ('P2', 1, 30, 3)");
            productos.Rows[0]["codigo"] = "P2";
            Assert.Contains("negativo", new LN_Articulos().GuardarCambioUbicacionBAP(productos, "ana"));
            Assert.Equal("43", Fila("select Contador from CONTADORES where NombreTabla = 'ABASTESIMIENTO_UBICACION'"));
            // Two rows of one code between the same bins: each balance goes on from the one before it in the same call.
            var dos = Tabla("productos", "codigo cantidad ub_id_org ub_id_des ubicacionorg ubicaciondes", "P1", 1, 1, 2, "A-01", "B-07", "P1", 1, 1, 2, "A-01", "B-07");
            Assert.Equal("OK", new LN_Articulos().GuardarCambioUbicacionBAP(dos, "ana"));
            Assert.Equal("1:84,1:72,2:60,2:72", Fila("select group_concat(ub_id || ':' || abu_saldo) from ABASTESIMIENTO_UBICACION where id_movimiento > 43"));
        }

        [Fact(DisplayName = "ABA-REQUEST")]
        public void ABA_REQUEST()
        {
            var cab = Tabla("ABASTECIMIENTO_CAB", "ID USUARIO ESTADO", 0L, "ana", "PENDIENTE");
            var det = Tabla("ABASTECIMIENTO_DET", "ID ITEM PR_COD CANTIDAD", 0L, 1, "P1", 24, 0L, 2, "P2", 10);
            Assert.Equal("OK|10", new LN_Articulos().GuardarAbastecimientos(cab, det));
            Assert.Equal("10|ana|2", Fila("select c.ID, c.USUARIO, count(*) from ABASTECIMIENTO_CAB c join ABASTECIMIENTO_DET d on d.ID = c.ID"));
            // Without its counter row nothing is saved.
            Datos.Bodega.Ejecutar("DELETE FROM CONTADORES WHERE NombreTabla = 'ABASTECIMIENTO_CAB'");
            Assert.Contains("contador", new LN_Articulos().GuardarAbastecimientos(cab, det));
        }

        [Fact(DisplayName = "ABA-CONV")]
        public void ABA_CONV()
        {
            // The supplier box of P1 becomes 6 units: each bin's stock is its boxes x 6, in the PL and in EASY.
            var articulo = Tabla("tbl_articulos", "codigo valor_proveedor", "P1", 12);
            articulo.PrimaryKey = new[] { articulo.Columns[0] };
            articulo.AcceptChanges();
            articulo.Rows[0]["valor_proveedor"] = 6;
            Assert.Equal("OK", new LN_Articulos().CambioConvertivilidaProveedor(articulo));
            Assert.Equal("60|6|12|6|6", Fila("select o.STOCK, o.VALOR_PROVEEDOR, d.STOCK, d.VALOR_PROVEEDOR, (select valor_proveedor from [EasyGestionEmpresarial].[tbl_articulos] " +
                "where codigo = 'P1') from PL_BODEGA o, PL_BODEGA d where o.UB_ID = 1 and d.UB_ID = 2"));
        }
    }
}
