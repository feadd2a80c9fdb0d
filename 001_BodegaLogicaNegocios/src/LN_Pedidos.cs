/*
 * Business-layer class for orders (pedidos) behind the iLN_Pedidos interface. Each method passes
 * its arguments unchanged to one LD_Pedidos object and returns that object's result. Only
 * GuardarPedido adds its own step: before delegating, it loads the whole contadores table and
 * gives it a composite key. This layer does no validation, so callers must format filters, counts
 * and dates the way the data layer expects. The data-layer object is created with the class
 * instance, and all of its methods share it.
 */
using System;
using System.Data;
using Bodega.LogicaDatos;

namespace Bodega.LogicaNegocios
{
    public class LN_Pedidos : iLN_Pedidos
    {
        /// <summary>
        /// Created when LN_Pedidos is constructed, so each LN_Pedidos instance has its own
        /// data-layer object, shared by every method below. The two constructor strings are passed
        /// through as given.
        /// </summary>
        private LD_Pedidos objPED = new LD_Pedidos("PLBODEGA", "BODCONPL");

        /// <summary>
        /// TOP and Where reach LD_Pedidos as raw text. Nothing here trims, checks or escapes them,
        /// so an empty or null value behaves however the data layer treats it. The detail and
        /// control queries below follow the same pattern.
        /// </summary>
        public DataTable ObtenerPedidosCabecera(string TOP, string Where) 
        {
            return objPED.ObtenerPedidosCabecera(TOP, Where);
        }

        public DataTable ObtenerPedidosDetalle(string TOP, string Where) 
        {
            return objPED.ObtenerPedidosDetalle(TOP, Where);
        }

        public DataTable ObtenerControlPedido(string TOP, string Where) 
        {
            return objPED.ObtenerControlPedido(TOP, Where);
        }

        /// <summary>
        /// Five-table update. The six-table overload at the end of the class also passes
        /// dtIncentivosPicking. Both return the data layer's string without looking at it.
        /// </summary>
        public String ModificarPedido(DataTable dtTraspasoCab, DataTable dtTraspasoDet, DataTable dtControlTraspaso, DataTable dtOrdenPedido, DataTable dtOrdenPedidoDetalle) 
        {
            return objPED.ModificarPedido(dtTraspasoCab, dtTraspasoDet, dtControlTraspaso, dtOrdenPedido, dtOrdenPedidoDetalle);
        }

        /// <summary>
        /// Saves an order by adding a freshly read contadores table to the twelve tables the caller
        /// supplies. The counters are re-read on every call, so each save works from the current
        /// database rows rather than from a cached copy.
        /// </summary>
        public String GuardarPedido(DataTable dtPedidoCab, DataTable dtPedidoDet, DataTable dtUsuario,
            DataTable dtArticulos, DataTable dtUbicacion, DataTable dtCodigoBarra, DataTable dtInventario, 
            DataTable dtControlPedido, DataTable dtOrdenPedido, DataTable dtOrdenPedidoDet, 
            DataTable dtClientes, DataTable dtDirecciones)
        {
            DataTable dtContadores = null;
            // Reads every row of contadores through LN_GENERAL. If the query fails or returns
            // null, the next line throws before anything reaches the data layer.
            dtContadores = new LN_GENERAL().EjecutarConsulta("select * from contadores ");
            // Makes the pair (nombretabla, tipo) the primary key, so rows can be found with
            // Rows.Find by both values. If two rows share the same pair, ADO.NET rejects the key
            // with an exception, and nothing is saved.
            dtContadores.PrimaryKey = new DataColumn[] { dtContadores.Columns["nombretabla"], dtContadores.Columns["tipo"] };

            // Arguments are positional. dtContadores is placed between dtInventario and
            // dtControlPedido, and this order must match the LD_Pedidos signature exactly.
            return objPED.GuardarPedido(dtPedidoCab, dtPedidoDet, dtUsuario,
                                        dtArticulos, dtUbicacion, dtCodigoBarra, dtInventario, dtContadores,
                                        dtControlPedido, dtOrdenPedido, dtOrdenPedidoDet, dtClientes, dtDirecciones);
        }

        /// <summary>
        /// Returns the data layer's int count for a single movement number. NoArticulos below works
        /// the same way.
        /// </summary>
        public int NoItems(string Movimiento)
        {
            return objPED.NoItems(Movimiento);
        }

        public int NoArticulos(string Movimiento)
        {
            return objPED.NoArticulos(Movimiento);
        }

        public DataTable getDireccion(string numero_idcliente, string id_direccion)
        {
            return objPED.getDireccion(numero_idcliente, id_direccion);
        }

        public DataTable getPedidosImpresion(string cantidadpedidos)
        {
            return objPED.getPedidosImpresion(cantidadpedidos);
        }

        /// <summary>
        /// Five-argument form. The shelf range is given as estanteini and estantefin, and the count
        /// is passed as a string.
        /// </summary>
        public DataTable PedidosSiguientesUsuario(string numeropedidos, string pasillo, string estanteini, string estantefin, string bodega)
        {
            return objPED.PedidosSiguientesUsuario(numeropedidos, pasillo, estanteini, estantefin, bodega);
        }

        /// <summary>
        /// Seven-argument overload. It adds nArticulos and nItems, both as strings, ahead of
        /// bodega.
        /// </summary>
        public DataTable PedidosSiguientesUsuario(string numeropedidos, string pasillo, string estanteini, string estantefin, 
            string nArticulos, string nItems, string bodega)
        {
            return objPED.PedidosSiguientesUsuario(numeropedidos, pasillo, estanteini, estantefin, nArticulos, nItems, bodega);
        }

        /// <summary>
        /// The Express variant takes no bodega argument, unlike the other PedidosSiguientesUsuario
        /// forms.
        /// </summary>
        public DataTable PedidosSiguientesUsuarioExpress(string numeropedidos, string pasillo, string estanteini, string estantefin)
        {
            return objPED.PedidosSiguientesUsuarioExpress(numeropedidos, pasillo, estanteini, estantefin);
        }

        public DataTable getPedidosImpresion_movimientos(string inmovimientos, string tipo)
        {
            return objPED.getPedidosImpresion_movimientos(inmovimientos, tipo);
        }
        public string GuardarMovimientoLote(DataTable dtMovimientosDet)
        {
            return objPED.GuardarMovimientoLote(dtMovimientosDet);
        }

        public DataTable ObtenerPicking(string TOP, string Where)
        {
            return objPED.ObtenerPicking(TOP, Where);
        }

        public DataTable Obtener_NoItems_NoArticulos(string inmovimientos)
        {
            return objPED.Obtener_NoItems_NoArticulos(inmovimientos);
        }

        public DataTable Picking_Pendientes(string usuario, string fechadesde, string fechahasta, string pasillo, string estanteini, string estantefin)
        {
            return objPED.Picking_Pendientes(usuario, fechadesde, fechahasta, pasillo, estanteini, estantefin);
        }

        public DataTable ObtenerUltimosPicking(string usuario)
        {
            return objPED.ObtenerUltimosPicking(usuario);
        }

        /// <summary>
        /// Pending-print lookups. This first form filters by movimiento and bodega, while the _Z,
        /// _May_Men and _Men_May variants below take region instead. All of them pass zona as an
        /// int and the rest as strings.
        /// </summary>
        public DataTable Pedidos_sinimprimir(string movimiento, string bodega,string operativo,int zona,string prioridad) {
            return objPED.Pedidos_sinimprimir(movimiento, bodega, operativo, zona, prioridad);
        }
        
        public DataTable Pedidos_sinimprimir_Z(string region, string operativo, int zona, string prioridad)
        {
            return objPED.Pedidos_sinimprimir_Z(region, operativo, zona, prioridad);
        }

        public DataTable Pedidos_sinimprimir_May_Men(string region, string operativo, int zona, string prioridad)
        {
            return objPED.Pedidos_sinimprimir_May_Men(region, operativo, zona, prioridad);
        }

        public DataTable Pedidos_sinimprimir_Men_May (string region, string operativo, int zona, string prioridad)
        {
            return objPED.Pedidos_sinimprimir_Men_May(region, operativo, zona, prioridad);
        }

        public DataTable Pedidos_sinimprimir_May_Men_Z(string region, string operativo, int zona, string prioridad)
        {
            return objPED.Pedidos_sinimprimir_May_Men_Z(region, operativo, zona, prioridad);
        }

        public DataTable Pedidos_sinimprimir_Men_May_Z(string region, string operativo, int zona, string prioridad)
        {
            return objPED.Pedidos_sinimprimir_Men_May_Z(region, operativo,zona,prioridad);
        }

        /// <summary>
        /// The MayorMenor and MenorMayor families, with or without Z and Ex, differ only in which
        /// data-layer method they call. The Ex forms add nArticulos and nItems before bodega.
        /// </summary>
        public DataTable PedidosSiguientesUsuarioMayorMenor(string numeropedidos, string pasillo, string estanteini, string estantefin, string bodega) {
            return objPED.PedidosSiguientesUsuarioMayorMenor(numeropedidos, pasillo, estanteini, estantefin, bodega);
        }

        public DataTable PedidosSiguientesUsuarioMayorMenorEx(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems, string bodega)
        {
            return objPED.PedidosSiguientesUsuarioMayorMenorEx(numeropedidos, pasillo, estanteini, estantefin, nArticulos, nItems, bodega);
        }

        public DataTable PedidosSiguientesUsuarioMenorMayor(string numeropedidos, string pasillo, string estanteini, string estantefin, string bodega) {
            return objPED.PedidosSiguientesUsuarioMenorMayor(numeropedidos, pasillo, estanteini, estantefin, bodega);
        }

        public DataTable PedidosSiguientesUsuarioMenorMayorEx(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems, string bodega)
        {
            return objPED.PedidosSiguientesUsuarioMenorMayorEx(numeropedidos, pasillo, estanteini, estantefin, nArticulos, nItems, bodega);
        }

        public DataTable PedidosSiguientesUsuarioMayorMenorZ(string numeropedidos, string pasillo, string estanteini, string estantefin, string bodega) {
            return objPED.PedidosSiguientesUsuarioMayorMenorZ(numeropedidos, pasillo, estanteini, estantefin, bodega);
        }

        public DataTable PedidosSiguientesUsuarioMayorMenorZEx(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems, string bodega)
        {
            return objPED.PedidosSiguientesUsuarioMayorMenorZEx(numeropedidos, pasillo, estanteini, estantefin, nArticulos, nItems, bodega);
        }

        public DataTable PedidosSiguientesUsuarioMenorMayorZ(string numeropedidos, string pasillo, string estanteini, string estantefin, string bodega) {
            return objPED.PedidosSiguientesUsuarioMenorMayorZ(numeropedidos, pasillo, estanteini, estantefin, bodega);
        }

        /// <summary>
        /// Takes the order count as an int, while the PedidosSiguientes methods take it as a
        /// string.
        /// </summary>
        public DataTable MasterPKUsuario(int numeropedidos, string bodega) {
            return objPED.MasterPKUsuario(numeropedidos, bodega);
        }

        public DataTable PedidosSiguientesUsuarioMenorMayorZEx(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems, string bodega)
        {
            return objPED.PedidosSiguientesUsuarioMenorMayorZEx(numeropedidos, pasillo, estanteini, estantefin, nArticulos, nItems, bodega);
        }

        /// <summary>
        /// Six-table update. It is the same as the five-table overload plus dtIncentivosPicking,
        /// passed last.
        /// </summary>
        public String ModificarPedido(DataTable dtTraspasoCab, DataTable dtTraspasoDet, DataTable dtControlTraspaso, DataTable dtOrdenPedido,
            DataTable dtOrdenPedidoDetalle, DataTable dtIncentivosPicking)
        {
            return objPED.ModificarPedido(dtTraspasoCab, dtTraspasoDet, dtControlTraspaso, dtOrdenPedido, dtOrdenPedidoDetalle, dtIncentivosPicking);
        }
    }
}
