/*
 * Contract for transport. Novedades header and detail can be queried and saved. Vehicles, drivers,
 * owners, localities and transport types are looked up by top and where strings. Route reports are
 * filtered by owner, date range and client code.
 */
using System.Data;
using Bodega.LogicaNegocios.ws_bodega;


namespace Bodega.LogicaNegocios
{
    public interface iLN_Transporte
    {
        DataTable Novedades_cabecera(string top, string where);
        DataTable Novedades_detalle(string top,string where);
        /// <summary>
        /// Grabar_Novedades is overloaded: this form saves header and detail only, and the next
        /// form adds two more tables in the same call.
        /// </summary>
        string Grabar_Novedades(DataTable tblnovedadcab, DataTable tblnovedaddet);

        string Grabar_Novedades(DataTable tblnovedadcab, DataTable tblnovedaddet, DataTable dtDevFarmaciaRuta, DataTable dtdDevCambiarEstado);

        DataTable getVehiculo(string top, string where);
        DataTable getChofer(string top, string where);
        DataTable getPropietario(string top, string where);
        DataTable getDatosSolucion(string idpropietario,string idchofer);
        DataTable getSolucion_Factura_Cliente(string serie_factura_devolucion, string serie_factura, string pedido);
        DataTable getSolucion_Devolucion_Farmacia(string no_devolucion, string oficina);
        DataTable getReporteRutaTransporte(string idpropietario, string fechadesde, string fechahasta, string codigo_cliente);
        DataTable getLocalidad(string top, string where);
        DataTable getdatoslocalida(string localidad, string zona, string estado);
        DataTable getTipoTransporte(string top, string where);

        /// <summary>
        /// Both logistics-operator members take string keys: movement number and type here, and
        /// hojaRuta and secuencia for the annulment.
        /// </summary>
        DataTable getSecuenciasOperadorLogistico(string numeroMovimiento, string tipoMovimiento, string tipoConsulta);
        string AnularSecuenciasOperadorLogisitico(string hojaRuta, string secuencia);

    }

}
