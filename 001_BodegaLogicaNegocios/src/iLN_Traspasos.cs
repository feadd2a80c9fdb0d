using System;
using System.Data;
using Bodega.LogicaNegocios.ws_bodega;

namespace Bodega.LogicaNegocios
{
    /// <summary>
    /// Transfer queries take TOP and Where as plain strings, so the caller forms row limits and
    /// filters.
    /// </summary>
    public interface iLN_Traspasos
    {
        DataTable ObtenerTraspasosCabecera(string TOP, string Where);
        DataTable ObtenerTraspasosDetalle(string TOP, string Where);
        DataTable ObtenerControlTraspasos(string TOP, string Where);

        /// <summary>
        /// Ten DataTables are passed by position, and swapping any two still compiles.
        /// </summary>
        String GuardarTraspaso(DataTable dtTraspasoCab, DataTable dtTraspasoDet, DataTable dtUsuario,
                               DataTable dtArticulos, DataTable dtUbicacion, DataTable dtCodigoBarra, DataTable dtInventario,
                               DataTable dtControlTraspaso, DataTable dtOrdenCompra, DataTable dtOrdenCompraDetalle);

        /// <summary>
        /// Takes five of the tables GuardarTraspaso needs, in a different order.
        /// </summary>
        String ModificarTraspaso(DataTable dtTraspasoCab, DataTable dtTraspasoDet, DataTable dtControlTraspaso, DataTable dtOrdenCompra, DataTable dtOrdenCompraDetalle);
        DataTable ObtenerTraspasoDetImpresion(string NoTraspaso, string TipoMov);
        DataTable ObtenerTraspasoCabImpresion(string NoTraspaso, string TipoMov);

        /// <summary>
        /// Unlike the order counts in iLN_Pedidos, these need a movement type as well as the
        /// number.
        /// </summary>
        int NoItems(string Movimiento, string TipoMovimiento);
        int NoArticulos(string Movimiento, string TipoMovimiento);
        /// <summary>
        /// The quantity of transfers is passed as a string.
        /// </summary>
        DataTable getTraspasoImpresion(string cantidadtraspasos);
        //CANTIDAD DE TRASPASOS DE UN USUSARIO
        DataTable TraspasosSiguientesUsuario(string numeropedidos, string pasillo, string estanteini, string estantefin);
        //CANTIDAD DE TRASPASOS DE UN USUSARIO PARA TIPO TRASPASOS PUNTUALES 
        DataTable TraspasosPuntualSiguientesUsuario(string numeropedidos, string bodega, string tipo);
        //CANTIDAD DE TRASPASOS DE UN USUSARIO, SE ADJUNTA PARAMETRO DE NUMERO DE ARTICULOS Y ITEMS
        DataTable TraspasosSiguientesUsuario(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems);
        //CANTIDAD DE TRASPASOS DE UN USUSARIO PARA TIPO TRASPASOS PUNTUALES , SE ADJUNTA PARAMETRO DE NUMERO DE ARTICULOS Y ITEMS
        DataTable TraspasosPuntualSiguientesUsuario(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems, string bodega);
        //CANTIDAD DE TRASPASOS DE UN USUSARIO, SE ADJUNTA PARAMETRO DE NUMERO DE ARTICULOS Y ITEMS
        DataTable TraspasosSiguientesUsuarioExpress(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems);
        //CANTIDAD DE TRASPASOS DE UN USUSARIO PARA TIPO TRASPASOS PUNTUALES , SE ADJUNTA PARAMETRO DE NUMERO DE ARTICULOS Y ITEMS
        DataTable TraspasosPuntualSiguientesUsuarioExpress(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems);

        /// <summary>
        /// This method and the next take the same pair of string arguments, so one set of values
        /// yields both the print data and the counts.
        /// </summary>
        DataTable getTraspasoImpresion_movimientos(string inmovimientos, string intipos);
        DataTable Obtener_NoItems_NoArticulos(string inmovimientos, string intipos);

        //Picking
        DataTable Picking_Pendientes(string usuario, string fechadesde, string fechahasta, string pasillo, string estanteini, string estantefin);

        //Corte de pedidos
        DataTable Traspasos_sinimprimir(string movimiento,string bodega, string operativo, int zona, string prioridad);
    }
}
