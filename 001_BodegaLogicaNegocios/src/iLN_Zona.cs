/*
 * Contract for zone, office and client lookups, plus saving and annulling transport guides;
 * lookups return DataTables and both writes return strings.
 */
using System;
using System.Data;
using Bodega.LogicaNegocios.ws_bodega;


namespace Bodega.LogicaNegocios
{
    public interface iLN_Zona
    {
        DataTable ObtenerZona(string TOP, string Where);
        DataTable ObtenerZonasOficinas(string TOP, string Where);
        DataTable ObtenerZonaGuias_etiquetas(string Where);
        DataTable ObtenerOficinas(string codigo, string nombre, string zona);
        DataTable ObtenerClientes(string codigo, string nombre, string zona);
        /// <summary>
        /// Both tables go in one call, so the guide detail and the transport data are handed over
        /// together.
        /// </summary>
        String GrabarGuiaTransporte(DataTable tblguiadetalle, DataTable tbldatostransporte);
        DataTable PedidosTransporte(string idcliente);
        DataTable TraspasosTransporte(string idcliente);
        DataTable TraspasoPedido_Transporte(string tipo, string movimiento);
        string AnularGuiaManual(string numeroMovimiento, string tipoMovimiento);
    }
}
