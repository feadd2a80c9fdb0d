// Stand-in for LogicaNegociosRecepcionProxy.KardexProxy (outside library LogicaNegociosRecepcionProxy),
// written from its callers LD_Articulos.obtenerTablasKardex / ingresarjardex1 (LD_Articulos.KardexTransferencias.cs).
// The callers use it exactly like IngresoKardex.Kardex (LN_Articulos.cs), except that TablasKardex
// returns a DataSet, so this proxy hands every call to the Kardex stand-in (same tables, same
// movement sequences).
using System.Data;
using IngresoKardex;

namespace LogicaNegociosRecepcionProxy
{
    public class KardexProxy
    {
        private readonly Kardex kardex;

        /// <param name="App">Aplicación de configuración (los llamadores pasan "PLBODEGA").</param>
        public KardexProxy(string App)
        {
            kardex = new Kardex(App, "");
        }

        public DataTable crearCabeceraK()
        {
            return kardex.crearCabeceraK();
        }

        public DataTable crearDetalleK()
        {
            return kardex.crearDetalleK();
        }

        public long SacarSecuenciaMovInvent(string compania, string sucursal, string oficina, string idbodega)
        {
            return kardex.SacarSecuenciaMovInvent(compania, sucursal, oficina, idbodega);
        }

        /// <summary>
        /// Las cuatro tablas del kardex en un DataSet: tbl_maestromovinvent, tbl_movinvent,
        /// tbl_articulos, tbl_bodegaproducto (ver Kardex.TablasKardex).
        /// </summary>
        public DataSet TablasKardex(DataTable cabecera, DataTable detalle, bool indicador1, string oficina, string idbodega,
                                    string compania, string sucursal, bool indicador2)
        {
            DataSet ds = new DataSet();
            foreach (object tabla in kardex.TablasKardex(cabecera, detalle, indicador1, oficina, idbodega, compania, sucursal, indicador2))
                ds.Tables.Add((DataTable)tabla);
            return ds;
        }
    }
}
