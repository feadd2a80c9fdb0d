/*
 * Business-layer class for transport data: routes, drivers, vehicles, incidents (novedades), bags
 * (valijas) and route sheets. Most methods forward their arguments to a single LD_Transporte
 * object. Three lookups, getSolucion_Factura_Cliente, getSolucion_Devolucion_Farmacia and
 * getSolucion_Datos_Factura, instead build their SQL text here, quote user values with EscaparSql,
 * and run the text through a new LN_EASY. For these, the query text lives in this file rather than
 * in the data layer.
 */
using System;
using System.Data;
using Bodega.LogicaDatos;

namespace Bodega.LogicaNegocios
{
    public class LN_Transporte : iLN_Transporte
    {
        /// <summary>
        /// Data-layer object created with each LN_Transporte instance and shared by all the
        /// forwarding methods. The getSolucion_ lookups that build SQL here do not use it.
        /// </summary>
        private LD_Transporte objTrans = new LD_Transporte("PLBODEGA", "BODCONPL");

        /// <summary>
        /// Doubles each single quote so the value can sit inside a single-quoted SQL literal. For
        /// example, O'Neil becomes O''Neil. A null value returns null.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            if (valor == null)
                return null;
            return valor.Replace("'", "''");
        }

        public DataTable Novedades_cabecera(string top, string where)
        {
            return objTrans.Novedades_cabecera(top, where);
        }

        public DataTable Novedades_detalle(string top, string where)
        {
            return objTrans.Novedades_detalle(top, where);
        }

        public string Grabar_Novedades(DataTable tblnovedadcab, DataTable tblnovedaddet)
        {
            return objTrans.Grabar_Novedades(tblnovedadcab, tblnovedaddet);
        }

        /// <summary>
        /// Four-table overload. It adds dtDevFarmaciaRuta and dtdDevCambiarEstado to the incident
        /// header and detail tables.
        /// </summary>
        public string Grabar_Novedades(DataTable tblnovedadcab, DataTable tblnovedaddet, DataTable dtDevFarmaciaRuta, DataTable dtdDevCambiarEstado)
        {
            return objTrans.Grabar_Novedades(tblnovedadcab, tblnovedaddet, dtDevFarmaciaRuta, dtdDevCambiarEstado);
        }

        public DataTable getVehiculo(string top, string where)
        {
            return objTrans.getVehiculo(top, where);
        }

        public DataTable getChofer(string top, string where)
        {
            return objTrans.getChofer(top, where);
        }

        public DataTable getPropietario(string top, string where)
        {
            return objTrans.getPropietario(top, where);
        }

        public DataTable getDatosSolucion(string idpropietario, string idchofer)
        {
            return objTrans.getDatosSolucion(idpropietario, idchofer);
        }

        public DataTable getEstadosValijas()
        {
            return objTrans.getEstadosValijas();
        }

        /// <summary>
        /// Looks up return-type ('D') invoices whose Serie_Factura contains
        /// serie_factura_devolucion. The NombreTransporte IN list comes either from a subquery on
        /// the order number or from a single series.
        /// </summary>
        public DataTable getSolucion_Factura_Cliente(string serie_factura_devolucion, string serie_factura, string pedido)
        {
            // Subquery template. It is used only when pedido is non-empty, and pedido is escaped
            // before it is embedded.
            string sqlPlantilla = "select serie_factura from tbl_maestrofact WITH(NOLOCK) where numeropedido = '" + EscaparSql(pedido) + "' ";
            // '@seriefactura' is a text token in the string, not a parameter, and is replaced
            // before the query runs. The LIKE pattern wraps the escaped text in %, so an empty
            // value matches every series.
            string ssql = "SELECT totalfactura,Serie_Factura FROM dbo.tbl_maestrofact WITH(NOLOCK) WHERE NombreTransporte in ('@seriefactura') AND Serie_Factura like '%" + EscaparSql(serie_factura_devolucion) + "%' AND tipo_documento = 'D'";
            // pedido must not be null, since Equals is called on it. With pedido 123, the quoted
            // token is swapped, quotes included, giving IN (select serie_factura ... numeropedido
            // = '123' ). With pedido empty, only the bare token is replaced, giving IN ('F1') for
            // series F1. If serie_factura is null, Replace removes the token and leaves IN ('').
            if (!pedido.Equals(""))
                ssql = ssql.Replace("'@seriefactura'", sqlPlantilla);
            else
                ssql = ssql.Replace("@seriefactura", EscaparSql(serie_factura));
            
            // A new LN_EASY runs the finished text, and its table is returned as is.
            LN_EASY ln = new LN_EASY();
            return ln.EjecutarSQL(ssql);
        }

        public DataTable getSolucion_Devolucion_Farmacia(string no_devolucion, string oficina)
        {
            // Pharmacy-return lookup. It joins inventory movements to the return header on the
            // document number, filters by office and return id, and excludes returns in state
            // CREADO. DISTINCT removes rows that the join repeats.
            string ssql = "SELECT DISTINCT mv.Serie_Factura,df.NOMBRE_OFICINA,FECHA_DEVOLUCION,fecha_mov FROM dbo.tbl_maestromovinvent mv WITH(NOLOCK) INNER JOIN dbo.PV_CAB_DEVFARMACIAS df WITH(NOLOCK) ON mv.numero_doc_inv = df.NUMERO_FACTURA WHERE  df.IDBODEGA = '"+ EscaparSql(oficina) +"' AND IDDEVOLUCIONES = '" + EscaparSql(no_devolucion) + "' AND df.estado <> 'CREADO'" ;
            LN_EASY ln = new LN_EASY();
            return ln.EjecutarSQL(ssql);
        }

        /// <summary>
        /// Same two-way IN construction as getSolucion_Factura_Cliente, again requiring a non-null
        /// pedido. Here the list filters serie_factura itself, with no document-type filter.
        /// </summary>
        public DataTable getSolucion_Datos_Factura(string serie_factura, string pedido)
        {
            string sqlPlantilla = "select serie_factura from tbl_maestrofact WITH(NOLOCK) where numeropedido = '" + EscaparSql(pedido) + "' ";
            // The office literal is fixed in the text, so this lookup never returns invoices of
            // any other office.
            string ssql = "select totalfactura,serie_factura from tbl_maestrofact with(nolock) where serie_factura in ('@seriefactura') and oficina  = '001'";

            if(!pedido.Equals(""))
                ssql = ssql.Replace("'@seriefactura'", sqlPlantilla);
            else
                ssql = ssql.Replace("@seriefactura", EscaparSql(serie_factura));

            LN_EASY ln = new LN_EASY();
            return ln.EjecutarSQL(ssql);
        }

        /// <summary>
        /// Report filters are forwarded as strings, with dates included as text, so their format is
        /// left to LD_Transporte.
        /// </summary>
        public DataTable getReporteRutaTransporte(string idpropietario, string fechadesde, string fechahasta, string codigo_cliente)
        {
            return objTrans.getReporteRutaTransporte(idpropietario, fechadesde, fechahasta, codigo_cliente);
        }


        public DataTable getLocalidad(string top, string where)
        {
            return objTrans.getLocalidad(top, where);
        }

        public DataTable getdatoslocalida(string localidad, string zona, string estado)
        {
            return objTrans.getdatoslocalida(localidad, zona, estado);
        }
        public DataTable getTipoTransporte(string top, string where)
        {
            return objTrans.getTipoTransporte(top, where);
        }

        public DataTable getSecuenciasOperadorLogistico(string numeroMovimiento, string tipoMovimiento, string tipoConsulta)
        {
            return objTrans.getSecuenciasOperadorLogistico(numeroMovimiento, tipoMovimiento, tipoConsulta);
        }

        public string AnularSecuenciasOperadorLogisitico(string hojaRuta, string secuencia)
        {
            return objTrans.AnularSecuenciasOperadorLogisitico(hojaRuta, secuencia);
        }

        public DataTable getMovimientosTransporte(string tipomov, string nummov)
        {
            return objTrans.getMovimientosTransporte(tipomov, nummov);
        }

        public DataTable getRecuperar_GuiaDet(string tipomov, string nummov)
        {
            return objTrans.getRecuperar_GuiaDet(tipomov, nummov);
        }



        public DataTable getRecuperar_ControlTrst(string tipomov, string nummov)
        {
            return objTrans.getRecuperar_ControlTrst(tipomov, nummov);
        }

        /// <summary>
        /// Takes the guide code as an int and returns the data layer's string result unchanged.
        /// getEliminar_MovimientosPack does the same with a pack number.
        /// </summary>
        public String getEliminar_GuiaDet(int gcod, string nummov, string tipomov)
        {
            return objTrans.getEliminar_GuiaDet(gcod, nummov, tipomov);
        }

        public String getEliminar_MovimientosPack(int gpack, string nummov, string tipomov)
        {
            return objTrans.getEliminar_MovimientosPack(gpack, nummov, tipomov);
        }


        public DataTable getGuiaCero(string zona)
        {
            return objTrans.getGuiaCero(zona);
        }

        public DataTable getMovimientosValijas(string idValija, string tipovalija, string oficina)
        {
            return objTrans.getMovimientosValijas(idValija, tipovalija, oficina);
        }

        /// <summary>
        /// Single-argument form. Note the lowercase trst, which distinguishes it from
        /// getRecuperar_ControlTrst, the type-and-number form above.
        /// </summary>
        public DataTable getRecuperar_Controltrst(string mov)
        {
            return objTrans.getRecuperar_Controltrst(mov);
        }
    }
}
