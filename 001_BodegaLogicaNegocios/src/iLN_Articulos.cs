/*
 * Contract for article, location, inventory, return and guide queries. Most members return a
 * DataTable and take their filters as raw strings such as TOP and Where rather than typed
 * criteria.
 */
using System;
using System.Data;

namespace Bodega.LogicaNegocios
{
    public interface iLN_Articulos
    {
        DataTable ObtenerArticulosBap(string Where);
        DataTable ObtenerArticulosUbicacionBap(string Where);
        DataTable ObtenerPasillosUbicacionBap();
        DataTable ObtenerArticulos(string TOP, string Where);
        DataTable ObtenerCodigoBarra(string TOP, string Where);
        DataTable ObtenerUbicacion(string TOP, string Where);
        DataTable ObtenerInventario(string TOP, string Where);
        DataTable ObtnerArticulosDevolucion(string Where);
        DataTable ObtenerDevolucionCab(string TOP, string Where);
        DataTable ObtenerDevolucionDet(string TOP, string Where);
        /// <summary>
        /// The date bounds are strings, so callers and implementation must agree on their text
        /// format.
        /// </summary>
        DataTable ObtenerDatosArticulosMasRotados(string FechaDesde, string FechaHasta, string TOP);
        DataTable ObtenerRangoUbicacion();
        DataTable ObtenerPasillosUbicacion();
        DataTable ObtenerEstanteUbicacion();
        /// <summary>
        /// This is the only member that takes a DataTable and returns a string; the table carries
        /// the articles to process.
        /// </summary>
        String CambioConvertivilidaProveedor(DataTable tblarticulos);
        DataTable ObtenerUbicacionProducto(String ubicacion, String articulo);
        DataTable ObtenerAsignacionDespachoUsuario();
        DataTable ObtenerVentasArticulo(string pr_cod, string fechadesde, string fechahasta);
        /// <summary>
        /// These two members return counts for a single movement as an int rather than a table.
        /// </summary>
        int NoItemsDevolucion(string Movimiento);
        int NoArticulosDevolucion(string Movimiento);
        DataTable BuscarDevolucion(string fechadesde, string fechahasta, string nodevolucion);
        DataTable getGuia(string movimiento, string tipo);
        DataTable GuiaCab(string top, string guia);
        DataTable GuiaDet(string top, string guia);
        DataTable GuiaDatosRuta(string top, string where);
    }
}
