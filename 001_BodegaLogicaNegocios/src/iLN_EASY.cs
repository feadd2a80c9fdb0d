/*
 * Contract for transfer, order and pharmacy-client operations. Header queries filter by a date
 * range and origin, and detail queries add an Int64 OrdenMin to OrdenMax range. Saves take
 * DataTables or object arrays of them and report their outcome as strings. NoItems and NoArticulos
 * return plain int counts.
 */
using System;
using System.Data;


namespace Bodega.LogicaNegocios
{
    public interface iLN_EASY
    {
        DataTable TraspasosCabecera(string FechaDesde, string FechaHasta, string BodegaOrigen);
        DataTable OrdenCabecera(string FechaDesde, string FechaHasta, string BodegaOrigen);
        /// <summary>
        /// This query takes the header filters plus an Int64 order range, which narrows the detail
        /// rows to a span of order numbers.
        /// </summary>
        DataTable TraspasosDetalle(string FechaDesde, string FechaHasta, string BodegaOrigen, Int64 OrdenMin, Int64 OrdenMax);
        DataTable OrdenDetalle(string FechaDesde, string FechaHasta, string BodegaOrigen, Int64 OrdenMin, Int64 OrdenMax);
        DataTable PedidosCabecera(string FechaDesde, string FechaHasta);
        DataTable PedidosDetalle(string FechaDesde, string FechaHasta, Int64 OrdenMin, Int64 OrdenMax);

        String GrabarTabla(DataTable dtTable);

        /// <summary>
        /// GrabarTraspasoVirtual has four overloads: the two tables alone, or the tables plus
        /// kardex passed as object, as Object[], or as object with guide data and two XML strings.
        /// An Object[] argument binds to the Object[] overload, because that overload is more
        /// specific than object.
        /// </summary>
        String GrabarTraspasoVirtual(DataTable TrasCab, DataTable TrasDet, DataTable TraspasoOrg, object tblKardek, string DatosGuia,
                                string xml_rsUNO, string xml_rsDOS);
        String GrabarTraspasoVirtual(DataTable TrasCab, DataTable TrasDet);

        DataTable ObtenerTraspasosCabeceraVirtual(String TOP, String Where);
        DataTable ObtenerTraspasosDetalleVirtual(String TOP, String Where);
        DataTable ObtenerArticulos(String TOP, String Where);
        String GrabarTraspasoVirtual(DataTable TrasCab, DataTable TrasDet, Object[] kardex);
        string GrabarTraspasoVirtual(DataTable TrasCab, DataTable TrasDet, object tblKardek);
        /// <summary>
        /// Takes both the virtual and the regular transfer table pairs in one call, together with
        /// kardex, guide text and two XML strings; esSap is a string, not a bool.
        /// </summary>
        string GrabarTraspasoFarmacia(DataTable TrasVirCab, DataTable TrasVirDet, DataTable TrasCab, DataTable TrasDet,
                          object tblKardek, string DatosGuia, string xml_rsUNO, string xml_rsDOS, string esSap);


        //Ordenes de pedido
        DataTable ObtenerOrdenPedido(String TOP, String Where);
        DataTable ObtenerOrdenPedidoDetalle(String TOP, String Where);
        string ModificarOrdenPedido(DataTable dtOrdenPedido, DataTable dtOrdenPedidoaDet);
        /// <summary>
        /// Accepts a complete SQL string and returns its result as a table.
        /// </summary>
        DataTable EjecutarSQL(String sql);

        //Clientes Farmacia
        DataTable ObtenerClientes(String Where);
        DataTable ObtenerDirecciones(String Where);
        DataTable ObtenerDatosGuiaRemision(String Where);
        String GrabarTablas(Object[] dtTables);
        DataTable ObtenerPedidosFacturas(String fechadesde, String fechahasta, String movimiento, String seriefactura,
                        String idproveedor, String nombreproveeedor);

        DataTable ObtenerUbicacionCorte();
        DataTable UbicacionCorte_Procesadas();
        DataTable UbicacionCortePedidos_Procesadas();
        DataTable getOrdenConsumo(string orden);

        int NoItems(String Movimiento);
        int NoArticulos(String Movimiento);

        DataTable cortesPedidosDistribucion();
        string maxCortesPedidosDistribucion();
        DataTable ObtenerOficinasPelraro();

    }
}
