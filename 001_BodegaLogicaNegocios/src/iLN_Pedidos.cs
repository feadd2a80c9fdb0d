/*
 * Contract for pedidos. Queries take TOP and Where strings, saves take one DataTable per affected
 * table and return a string outcome, and the picking members filter by user, date range, aisle and
 * shelf span.
 */
using System;
using System.Data;

namespace Bodega.LogicaNegocios
{
    public interface iLN_Pedidos
    {
        DataTable ObtenerPedidosCabecera(string TOP, string Where);
        DataTable ObtenerPedidosDetalle(string TOP, string Where);
        DataTable ObtenerControlPedido(string TOP, string Where);
        /// <summary>
        /// All five tables go in one call, so the implementation receives the header, detail,
        /// control and order rows together.
        /// </summary>
        String ModificarPedido(DataTable dtTraspasoCab, DataTable dtTraspasoDet, DataTable dtControlTraspaso, DataTable dtOrdenPedido, DataTable dtOrdenPedidoDetalle);
        /// <summary>
        /// Needs twelve tables in a fixed positional order; swapping two DataTable arguments still
        /// compiles, so the argument order must be checked by hand.
        /// </summary>
        String GuardarPedido(DataTable dtPedidoCab, DataTable dtPedidoDet, DataTable dtUsuario, DataTable dtArticulos, DataTable dtUbicacion, DataTable dtCodigoBarra, DataTable dtInventario, DataTable dtControlPedido, DataTable dtOrdenPedido, DataTable dtOrdenPedidoDet, DataTable dtClientes, DataTable dtDirecciones);
        int NoItems(String Movimiento);
        int NoArticulos(String Movimiento);
        DataTable getDireccion(String numero_idcliente, String id_direccion);
        DataTable getPedidosImpresion(String cantidadpedidos);

        DataTable PedidosSiguientesUsuario(string numeropedidos, string pasillo, string estanteini, string estantefin, string bodega);
        DataTable getPedidosImpresion_movimientos(string inmovimientos, string tipo);
        DataTable ObtenerPicking(string TOP, string Where);

        //Picking
        DataTable Picking_Pendientes(string usuario, string fechadesde, string fechahasta, string pasillo, string estanteini, string estantefin);

        DataTable ObtenerUltimosPicking(string usuario);
        DataTable Pedidos_sinimprimir(string movimiento,string bodega, string operativo, int zona, string prioridad);
    }
}
