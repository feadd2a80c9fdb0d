// Stand-in for IngresoKardex.Kardex (outside library IngresoKardex), written from its callers
// LN_Articulos.obtenerTablasKardex / ingresarjardex1 (LN_Articulos.cs) and, through KardexProxy, the
// twin methods of LD_Articulos.KardexTransferencias.cs. The callers fill the header (tbl_maestromovinvent) and detail
// (tbl_movinvent) tables built here, take movement sequences from SacarSecuenciaMovInvent and ask
// TablasKardex for the four tables they save in the EASY database, in this order:
// [0] tbl_maestromovinvent, [1] tbl_movinvent, [2] tbl_articulos, [3] tbl_bodegaproducto
// (they patch [3]["reservados"] by [3]["codigo"], merge origin and destination, and check that no
// table is empty). The real library reads the ERP; this one works without a database.
using System;
using System.Collections.Generic;
using System.Data;

namespace IngresoKardex
{
    public class Kardex
    {
        // Last movement sequence handed out, per compania|sucursal|oficina|idbodega. The real
        // library reads it from the ERP; this stand-in keeps it in memory, starting at 1.
        private static readonly Dictionary<string, long> secuencias = new Dictionary<string, long>();
        private static readonly object bloqueo = new object();

        private readonly string App;
        private readonly string wsPuntoVenta;

        /// <param name="App">Aplicación de configuración (los llamadores pasan "PLBODEGA").</param>
        /// <param name="wsPuntoVenta">Servicio del punto de venta; no se usa en este sustituto.</param>
        public Kardex(string App, string wsPuntoVenta)
        {
            this.App = App;
            this.wsPuntoVenta = wsPuntoVenta;
        }

        /// <summary>Tabla vacía de cabecera del movimiento de inventario (tbl_maestromovinvent).</summary>
        public DataTable crearCabeceraK()
        {
            DataTable tabla = new DataTable("tbl_maestromovinvent");
            agregarColumnas(tabla, typeof(string), "compania", "sucursal", "oficina", "tipo_mov", "num_mov");
            agregarColumnas(tabla, typeof(DateTime), "fecha_mov");
            agregarColumnas(tabla, typeof(string), "tx_referencia", "tipo_idcliente", "numero_idcliente", "tipo_documento", "num_documento");
            agregarColumnas(tabla, typeof(decimal), "monto");
            agregarColumnas(tabla, typeof(string), "idbodega", "contabilizado");
            agregarColumnas(tabla, typeof(DateTime), "fechacontabilizacion");
            agregarColumnas(tabla, typeof(string), "tipocomprobante", "numerocomprobante");
            agregarColumnas(tabla, typeof(int), "estacionid");
            agregarColumnas(tabla, typeof(string), "userid");
            agregarColumnas(tabla, typeof(DateTime), "fecharegistro", "fecha_ingreso_aduana");
            agregarColumnas(tabla, typeof(string), "dui", "orden_compra", "factura_exterior", "numero_referencia");
            agregarColumnas(tabla, typeof(DateTime), "fecha_vencimiento_pago", "fecha_pago");
            agregarColumnas(tabla, typeof(string), "idbodegadestino", "tipo_mov_prod", "num_mov_prod");
            agregarColumnas(tabla, typeof(decimal), "excedente");
            agregarColumnas(tabla, typeof(string), "tipo_mov_exc", "num_mov_exc", "ctcosto", "cuenta_motivo", "estado",
                "seriefactura", "noautorizacionsri", "tipo_doc_inv", "numero_doc_inv", "tipo_doc_exterior", "serie_factura",
                "tipo_causa", "sucursalasiento", "oficinaasiento", "ctcostoasiento", "observaciones");
            return tabla;
        }

        /// <summary>Tabla vacía de detalle del movimiento de inventario (tbl_movinvent).</summary>
        public DataTable crearDetalleK()
        {
            DataTable tabla = new DataTable("tbl_movinvent");
            agregarColumnas(tabla, typeof(string), "compania", "sucursal", "oficina", "tipo_mov", "num_mov", "codigo_producto");
            agregarColumnas(tabla, typeof(int), "secuencial");
            agregarColumnas(tabla, typeof(DateTime), "fecha_mov");
            agregarColumnas(tabla, typeof(long), "cantidad");
            agregarColumnas(tabla, typeof(decimal), "precio");
            agregarColumnas(tabla, typeof(string), "tx_referencia", "moneda", "idbodega");
            agregarColumnas(tabla, typeof(int), "estacionid");
            agregarColumnas(tabla, typeof(string), "userid");
            agregarColumnas(tabla, typeof(DateTime), "fechaingreso");
            agregarColumnas(tabla, typeof(decimal), "fob", "flete", "otros_costos_importacion", "costo_importacion_unitario");
            agregarColumnas(tabla, typeof(string), "idbodegadestino");
            agregarColumnas(tabla, typeof(decimal), "saldoexistencias", "costopromedio", "otros_gastos_nacionalizacion");
            agregarColumnas(tabla, typeof(long), "numerosecuencialmovimiento");
            agregarColumnas(tabla, typeof(decimal), "iva_unitario");
            agregarColumnas(tabla, typeof(int), "tbl_movinvent");
            agregarColumnas(tabla, typeof(long), "cantidad_total");
            agregarColumnas(tabla, typeof(string), "estado");
            agregarColumnas(tabla, typeof(decimal), "ice_unitario");
            agregarColumnas(tabla, typeof(string), "serie_factura", "tipo_causa");
            agregarColumnas(tabla, typeof(long), "entero", "fraccion");
            agregarColumnas(tabla, typeof(decimal), "costo_inv", "costo_total", "costo_unitario");
            return tabla;
        }

        /// <summary>
        /// Siguiente secuencia de movimiento de inventario de la bodega. The callers number their
        /// detail rows from it upwards; TablasKardex moves the counter past the numbers they used.
        /// </summary>
        public long SacarSecuenciaMovInvent(string compania, string sucursal, string oficina, string idbodega)
        {
            string clave = claveSecuencia(compania, sucursal, oficina, idbodega);
            lock (bloqueo)
            {
                long ultima;
                secuencias.TryGetValue(clave, out ultima);
                ultima++;
                secuencias[clave] = ultima;
                return ultima;
            }
        }

        /// <summary>
        /// Tablas del kardex a grabar: [0] cabecera (tbl_maestromovinvent) y [1] detalle (tbl_movinvent),
        /// copias de las recibidas; [2] tbl_articulos y [3] tbl_bodegaproducto, una fila por producto
        /// movido. indicador1 and indicador2 (the callers pass false, true) are not used here.
        /// </summary>
        public object[] TablasKardex(DataTable cabecera, DataTable detalle, bool indicador1, string oficina, string idbodega,
                                     string compania, string sucursal, bool indicador2)
        {
            DataTable dtCabecera = cabecera.Copy();
            dtCabecera.TableName = "tbl_maestromovinvent";
            DataTable dtDetalle = detalle.Copy();
            dtDetalle.TableName = "tbl_movinvent";

            DataTable dtArticulos = new DataTable("tbl_articulos");
            agregarColumnas(dtArticulos, typeof(string), "codigo");
            HashSet<string> codigosArticulos = new HashSet<string>();

            DataTable dtBodegaProducto = new DataTable("tbl_bodegaproducto");
            agregarColumnas(dtBodegaProducto, typeof(string), "compania", "sucursal", "oficina", "idbodega", "codigo");
            agregarColumnas(dtBodegaProducto, typeof(long), "cantidad_movimiento", "reservados");
            dtBodegaProducto.PrimaryKey = new DataColumn[] { dtBodegaProducto.Columns["sucursal"], dtBodegaProducto.Columns["oficina"],
                                                             dtBodegaProducto.Columns["idbodega"], dtBodegaProducto.Columns["codigo"] };

            long ultimaSecuencia = 0;
            foreach (DataRow fila in dtDetalle.Rows)
            {
                if (fila.RowState == DataRowState.Deleted)
                    continue;
                string codigo = fila["codigo_producto"].ToString();
                long cantidad = fila["cantidad"] == DBNull.Value ? 0 : Convert.ToInt64(fila["cantidad"]);
                if (fila["numerosecuencialmovimiento"] != DBNull.Value)
                    ultimaSecuencia = Math.Max(ultimaSecuencia, Convert.ToInt64(fila["numerosecuencialmovimiento"]));

                if (codigosArticulos.Add(codigo))
                    dtArticulos.Rows.Add(codigo);

                DataRow stock = dtBodegaProducto.Rows.Find(new object[] { sucursal, oficina, idbodega, codigo });
                if (stock == null)
                    dtBodegaProducto.Rows.Add(compania, sucursal, oficina, idbodega, codigo, cantidad, DBNull.Value);
                else
                    stock["cantidad_movimiento"] = (long)stock["cantidad_movimiento"] + cantidad;
            }

            // The real library returns the ERP's article and stock rows already updated. Without a
            // database these rows go back Unchanged, the stock rows carrying the moved quantity in
            // cantidad_movimiento (not a column of tbl_bodegaproducto), so Grabar writes nothing for them
            // unless the caller edits a row, as the callers do with reservados (then Grabar updates that
            // row by its key). tbl_articulos has no primary key so that merging origin and destination
            // appends rows instead of marking equal codes Modified.
            dtArticulos.AcceptChanges();
            dtBodegaProducto.AcceptChanges();

            if (ultimaSecuencia > 0)
            {
                string clave = claveSecuencia(compania, sucursal, oficina, idbodega);
                lock (bloqueo)
                {
                    long ultima;
                    secuencias.TryGetValue(clave, out ultima);
                    if (ultimaSecuencia > ultima)
                        secuencias[clave] = ultimaSecuencia;
                }
            }

            return new object[] { dtCabecera, dtDetalle, dtArticulos, dtBodegaProducto };
        }

        private static string claveSecuencia(string compania, string sucursal, string oficina, string idbodega)
        {
            return compania + "|" + sucursal + "|" + oficina + "|" + idbodega;
        }

        private static void agregarColumnas(DataTable tabla, Type tipo, params string[] nombres)
        {
            foreach (string nombre in nombres)
                tabla.Columns.Add(nombre, tipo);
        }
    }
}
