/*
 * Business-layer facade for zones, offices, clients and transport guides. Each method hands its
 * arguments unchanged to one LD_Zona instance and returns whatever that instance returns. Queries
 * come back as DataTables, while GrabarGuiaTransporte and AnularGuiaManual return the data layer's
 * string. Nothing here validates or reshapes input, so empty or null filters reach the data layer
 * as given.
 */
using Bodega.LogicaNegocios.ws_bodega;
using System;
using System.Data;
using Bodega.LogicaDatos;
using System.Windows;
using System.Net.Mail;
using Bodega.LogicaDatos.Properties;

namespace Bodega.LogicaNegocios
{
    public class LN_Zona : iLN_Zona
    {
        /// <summary>
        /// Created once per LN_Zona with two fixed string arguments, and shared by all its methods.
        /// </summary>
        private LD_Zona objZona = new LD_Zona("PLBODEGA", "BODCONPL");

        public DataTable ObtenerZona(string TOP, string Where)
        {
            return objZona.ObtenerZona(TOP, Where);
        }

        public DataTable ObtenerZonasOficinas(string TOP, string Where)
        {
            return objZona.ObtenerZonasOficinas(TOP, Where);
        }

        public DataTable ObtenerZonaGuias_etiquetas(string Where)
        {
            return objZona.ObtenerZonaGuias_etiquetas(Where);
        }

        public DataTable ObtenerOficinas(string codigo, string nombre, string zona)
        {
            return objZona.ObtenerOficinas(codigo, nombre, zona);
        }

        public DataTable ObtenerClientes(string codigo, string nombre, string zona)
        {
            return objZona.ObtenerClientes(codigo, nombre, zona);
        }

        public String GrabarGuiaTransporte(DataTable tblguiadetalle, DataTable tbldatostransporte)
        {
            return objZona.GrabarGuiaTransporte(tblguiadetalle, tbldatostransporte);
        }

        public DataTable PedidosTransporte(string idcliente)
        {
            return objZona.PedidosTransporte(idcliente);
        }

        public DataTable TraspasosTransporte(string idcliente)
        {
            return objZona.TraspasosTransporte(idcliente);
        }

        public DataTable TraspasoPedido_Transporte(string tipo, string movimiento)
        {
            return objZona.TraspasoPedido_Transporte(tipo, movimiento);
        }

        /// <summary>
        /// iLN_Zona does not declare this method, so callers can reach it only through an LN_Zona
        /// reference.
        /// </summary>
        public DataTable ObtenerFechasPedidoTraspasos(string codigoMovimiento, string tipo)
        {
            return objZona.ObtenerFechasPedidoTraspasos(codigoMovimiento, tipo);
        }

        public string AnularGuiaManual(string numeroMovimiento, string tipoMovimiento)
        {
            return objZona.AnularGuiaManual(numeroMovimiento, tipoMovimiento);
        }
    }
}
