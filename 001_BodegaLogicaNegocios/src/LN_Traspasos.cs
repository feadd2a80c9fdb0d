/*
 * Business-layer class for warehouse transfers (traspasos) and consumption orders (ordenes) behind
 * the iLN_Traspasos interface. Apart from GuardarTraspaso, each method hands its arguments
 * unchanged to one LD_Traspasos object and returns its result. GuardarTraspaso first loads the
 * contadores table, names it and keys it, then passes it along with the caller's tables. The
 * remaining methods group into header and detail reads, saves and updates, printing queries, the
 * next batch of work per user, and lists of documents not yet printed. Each list comes in plain,
 * zone (Z), largest-first and smallest-first variants.
 */
using System;
using System.Data;
using Bodega.LogicaDatos;

namespace Bodega.LogicaNegocios
{
    public class LN_Traspasos : iLN_Traspasos
    {
        /// <summary>
        /// One data-layer object per LN_Traspasos instance, created at construction and used by
        /// every method. The constructor strings are passed through as given.
        /// </summary>
        private LD_Traspasos objTras = new LD_Traspasos("PLBODEGA", "BODCONPL");

        /// <summary>
        /// TOP and Where go to the data layer as raw text, with no checks here. The detail, order
        /// and control reads that follow use the same two-string pattern.
        /// </summary>
        public DataTable ObtenerTraspasosCabecera(string TOP, string Where) 
        {
            return objTras.ObtenerTraspasosCabecera(TOP, Where);
        }

        public DataTable ObtenerTraspasosDetalle(string TOP, string Where) 
        {
            return objTras.ObtenerTraspasosDetalle(TOP, Where);
        }

        /// <summary>
        /// Hands a single DataTable to the data layer for a bulk save and returns its string
        /// result. Which database table it targets is decided there, not here.
        /// </summary>
        public String setGuardarTablasMasivamente(DataTable tabla)
        {
            return objTras.setGuardarTablasMasivamente(tabla);
        }

        public DataTable ObtenerOrdenCabecera(string TOP, string Where)
        {
            return objTras.ObtenerOrdenCabecera(TOP, Where);
        }

        public DataTable ObtenerOrdenDetalle(string TOP, string Where) 
        {
            return objTras.ObtenerOrdenDetalle(TOP, Where);
        }

        public DataTable ObtenerControlTraspasos(string TOP, string Where) 
        {
            return objTras.ObtenerControlTraspasos(TOP, Where);
        }

        public DataTable ObtenerControlOrdenes(string TOP, string Where) 
        {
            return objTras.ObtenerControlOrdenes(TOP, Where);
        }

        /// <summary>
        /// Saves a transfer. It adds a freshly read contadores table to the caller's ten tables,
        /// and the counters are re-read on every call, so each save starts from the rows currently
        /// stored.
        /// </summary>
        public String GuardarTraspaso(DataTable dtTraspasoCab, DataTable dtTraspasoDet, DataTable dtUsuario,
            DataTable dtArticulos, DataTable dtUbicacion, DataTable dtCodigoBarra, 
            DataTable dtInventario, DataTable dtControlTraspaso, DataTable dtOrdenCompra, DataTable dtOrdenCompraDet)
        {
            DataTable dtContadores = null;
            // Reads all of contadores through LN_GENERAL. If that call fails or yields null, the
            // steps below throw and the save never starts.
            dtContadores = new LN_GENERAL().EjecutarConsulta("select * from contadores ");
            // Names the counter table contadores before it is passed on. GuardarPedido in the
            // orders class has no such step.
            dtContadores.TableName = "contadores";
            // Keys the table by (nombretabla, tipo) so a counter row can be found by both values.
            // Duplicate pairs make ADO.NET reject the key with an exception.
            dtContadores.PrimaryKey = new DataColumn[] { dtContadores.Columns["nombretabla"], dtContadores.Columns["tipo"] };
            // Positional call. dtContadores sits between dtInventario and dtControlTraspaso, and
            // this order must match the LD_Traspasos signature.
            return objTras.GuardarTraspaso(dtTraspasoCab, dtTraspasoDet, dtUsuario,
                                           dtArticulos, dtUbicacion, dtCodigoBarra, dtInventario, dtContadores,
                                           dtControlTraspaso, dtOrdenCompra, dtOrdenCompraDet);
        }

        /// <summary>
        /// Unlike GuardarTraspaso, this save passes no contadores table, only the four order and
        /// consumption tables.
        /// </summary>
        public String GuardarOrden(DataTable dtOrdenCab, DataTable dtOrdenDet, DataTable dtOrdenCocumo, DataTable dtOrdenConsumoDet) 
        {
            return objTras.GuardarOrden(dtOrdenCab, dtOrdenDet, dtOrdenCocumo, dtOrdenConsumoDet);
        }

        /// <summary>
        /// Five-table update. The seven-table overload further down also passes picking incentives
        /// and impulse articles.
        /// </summary>
        public String ModificarTraspaso(DataTable dtTraspasoCab, DataTable dtTraspasoDet, DataTable dtControlTraspaso, DataTable dtOrdenCompra, DataTable dtOrdenCompraDetalle) 
        {
            return  objTras.ModificarTraspaso(dtTraspasoCab, dtTraspasoDet, dtControlTraspaso, dtOrdenCompra, dtOrdenCompraDetalle);
        }

        /// <summary>
        /// Both print queries take the transfer number and movement type as strings. This one
        /// returns detail lines and the next returns the header.
        /// </summary>
        public DataTable ObtenerTraspasoDetImpresion(string NoTraspaso, string TipoMov)
        {
            return objTras.ObtenerTraspasoDetImpresion(NoTraspaso, TipoMov);
        }

        public DataTable ObtenerTraspasoCabImpresion(string NoTraspaso, string TipoMov)
        {
            return objTras.ObtenerTraspasoCabImpresion(NoTraspaso, TipoMov);
        }

        /// <summary>
        /// The counts need both the movement number and its type, unlike the orders class, where
        /// the number alone is enough.
        /// </summary>
        public int NoItems(string Movimiento,string TipoMovimiento)
        {
            return objTras.NoItems(Movimiento, TipoMovimiento);
        }

        public int NoArticulos(string Movimiento, string TipoMovimiento)
        {
            return objTras.NoArticulos(Movimiento,TipoMovimiento);
        }

        /// <summary>
        /// The number of documents to print is passed as a string. getOrdenesImpresion uses the
        /// same form for orders.
        /// </summary>
        public DataTable getTraspasoImpresion(string cantidadtraspasos)
        {
            return objTras.getTraspasoImpresion(cantidadtraspasos);
        }

        public DataTable getOrdenesImpresion(string cantidadtraspasos)
        {
            return objTras.getOrdenesImpresion(cantidadtraspasos);
        }

        /// <summary>
        /// Four-argument form with no bodega. The six-argument overload further down adds
        /// nArticulos and nItems.
        /// </summary>
        public DataTable TraspasosSiguientesUsuario(string numeropedidos, string pasillo, string estanteini, string estantefin) {
            return objTras.TraspasosSiguientesUsuario(numeropedidos, pasillo, estanteini, estantefin);
        }

        /// <summary>
        /// Three-argument form taking bodega and tipo. The seven-argument overload below uses the
        /// shelf range plus nArticulos, nItems and bodega instead.
        /// </summary>
        public DataTable TraspasosPuntualSiguientesUsuario(string numeropedidos, string bodega, string tipo) {
            return objTras.TraspasosPuntualSiguientesUsuario(numeropedidos, bodega, tipo);
        }

        /// <summary>
        /// Takes the count as an int, while the TraspasosSiguientes methods take it as a string.
        /// </summary>
        public DataTable OrdenConsumoUsuario(int numeropedidos, string pasillo, string estanteini, string estantefin, string bodega, string tipo)
        {
            return objTras.OrdenConsumoUsuario(numeropedidos, pasillo, estanteini, estantefin, bodega, tipo);
        }

        public DataTable TraspasosSiguientesUsuario(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems)
        {
            return objTras.TraspasosSiguientesUsuario(numeropedidos, pasillo, estanteini, estantefin, nArticulos, nItems);
        }

        public DataTable TraspasosPuntualSiguientesUsuario(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems, string bodega)
        {
            return objTras.TraspasosPuntualSiguientesUsuario(numeropedidos, pasillo, estanteini, estantefin, nArticulos, nItems, bodega);
        }

        /// <summary>
        /// Express forms take the shelf range plus nArticulos and nItems, with no bodega.
        /// </summary>
        public DataTable TraspasosSiguientesUsuarioExpress(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems)
        {
            return objTras.TraspasosSiguientesUsuarioExpress(numeropedidos, pasillo, estanteini, estantefin, nArticulos, nItems);
        }

        public DataTable TraspasosPuntualSiguientesUsuarioExpress(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems)
        {
            return objTras.TraspasosPuntualSiguientesUsuarioExpress(numeropedidos, pasillo, estanteini, estantefin, nArticulos, nItems);
        }

        /// <summary>
        /// Movement numbers and their types are passed as two separate strings, and the data layer
        /// is left to pair them up.
        /// </summary>
        public DataTable getTraspasoImpresion_movimientos(string inmovimientos, string intipos)
        {
            return objTras.getTraspasoImpresion_movimientos(inmovimientos, intipos);
        }

        /// <summary>
        /// Count passed as an int alongside bodega.
        /// </summary>
        public DataTable FacturadosUsuario(int numeropedidos, string bodega)
        {
            return objTras.FacturadosUsuario(numeropedidos, bodega);
        }

        /// <summary>
        /// Takes an extra leading cantMov string ahead of the movement and type lists.
        /// </summary>
        public DataTable getOrdenImpresion_movimientos(string cantMov, string inmovimientos,string intipos) {
            return objTras.getOrdenImpresion_movimientos(cantMov, inmovimientos, intipos);
        }

        /// <summary>
        /// Item and article totals for the given movements and types, returned as a table rather
        /// than as the int values that NoItems and NoArticulos give.
        /// </summary>
        public DataTable Obtener_NoItems_NoArticulos(string inmovimientos, string intipos) {
            return objTras.Obtener_NoItems_NoArticulos(inmovimientos, intipos);
        }

        /// <summary>
        /// Dates are forwarded as strings, so their format is whatever LD_Traspasos expects.
        /// </summary>
        public DataTable Picking_Pendientes(string usuario, string fechadesde, string fechahasta, string pasillo, string estanteini, string estantefin)
        {
            return objTras.Picking_Pendientes(usuario, fechadesde, fechahasta, pasillo, estanteini, estantefin);
        }

        /// <summary>
        /// Filters by bodega only. The _Z and ordering variants below take movimiento, operativo,
        /// zona and prioridad instead.
        /// </summary>
        public DataTable Traspasos_Pedidos_sinimprimir(string bodega) {
            return objTras.Traspasos_Pedidos_sinimprimir(bodega);
        }

        /// <summary>
        /// Transfer and order lists here take movimiento, bodega, operativo, an int zona and
        /// prioridad, in the same order as Pedidos_sinimprimir.
        /// </summary>
        public DataTable Traspasos_sinimprimir(string movimiento, string bodega, string operativo, int zona, string prioridad) {
            return objTras.Traspasos_sinimprimir(movimiento, bodega, operativo, zona, prioridad);
        }

        public DataTable Ordenes_sinimprimir(string movimiento, string bodega, string operativo, int zona, string prioridad) {
            return objTras.Ordenes_sinimprimir(movimiento, bodega, operativo, zona, prioridad);
        }

        /// <summary>
        /// Mixed transfer and order lists. The _Z, _Menor_Mayor and _Mayor_Menor suffixes and their
        /// combinations select different data-layer methods but share one signature.
        /// </summary>
        public DataTable Traspasos_Pedidos_sinimprimir_Z(string movimiento, string operativo, int zona, string prioridad)
        {
            return objTras.Traspasos_Pedidos_sinimprimir_Z(movimiento, operativo,zona, prioridad);
        }

        public DataTable Traspasos_Pedidos_sinimprimir_Menor_Mayor(string movimiento, string operativo, int zona, string prioridad)
        {
            return objTras.Traspasos_Pedidos_sinimprimir_Menor_Mayor(movimiento, operativo, zona, prioridad);
        }

        public DataTable Traspasos_Pedidos_sinimprimir_Mayor_Menor(string movimiento, string operativo, int zona, string prioridad)
        {
            return objTras.Traspasos_Pedidos_sinimprimir_Mayor_Menor(movimiento, operativo, zona, prioridad);
        }

        public DataTable Traspasos_Pedidos_sinimprimir_Mayor_Menor_Z(string movimiento, string operativo, int zona, string prioridad)
        {
            return objTras.Traspasos_Pedidos_sinimprimir_Mayor_Menor_Z(movimiento, operativo, zona, prioridad);
        }

        public DataTable Traspasos_Pedidos_sinimprimir_Menor_Mayor_Z(string movimiento, string operativo, int zona, string prioridad)
        {
            return objTras.Traspasos_Pedidos_sinimprimir_Menor_Mayor_Z(movimiento, operativo, zona, prioridad);
        }

        /// <summary>
        /// Each Traspasos_ and Ordenes_ pair from here down shares one four-argument signature.
        /// Ordens_sinimprimir_Z keeps its spelling as the data-layer method name.
        /// </summary>
        public DataTable Traspasos_sinimprimir_Z(string movimiento, string operativo, int zona, string prioridad) {
            return objTras.Traspasos_sinimprimir_Z(movimiento, operativo,zona, prioridad);
        }

        public DataTable Ordens_sinimprimir_Z(string movimiento, string operativo, int zona, string prioridad) {
            return objTras.Ordens_sinimprimir_Z(movimiento, operativo,zona, prioridad);
        }

        public DataTable Traspasos_sinimprimir_Mayor_Menor(string movimiento, string operativo, int zona, string prioridad)
        {
            return objTras.Traspasos_sinimprimir_Mayor_Menor(movimiento, operativo, zona, prioridad);
        }

        public DataTable Ordenes_sinimprimir_Mayor_Menor(string movimiento, string operativo, int zona, string prioridad)
        {
            return objTras.Ordenes_sinimprimir_Mayor_Menor(movimiento, operativo, zona, prioridad);
        }

        public DataTable Traspasos_sinimprimir_Menor_Mayor(string movimiento, string operativo, int zona, string prioridad)
        {
            return objTras.Traspasos_sinimprimir_Menor_Mayor(movimiento, operativo, zona, prioridad);
        }

        public DataTable Ordenes_sinimprimir_Menor_Mayor(string movimiento, string operativo, int zona, string prioridad)
        {
            return objTras.Ordenes_sinimprimir_Menor_Mayor(movimiento, operativo, zona, prioridad);
        }

        public DataTable Traspasos_sinimprimir_Mayor_Menor_Z(string movimiento, string operativo, int zona, string prioridad)
        {
            return objTras.Traspasos_sinimprimir_Mayor_Menor_Z(movimiento, operativo, zona, prioridad);
        }

        public DataTable Ordenes_sinimprimir_Mayor_Menor_Z(string movimiento, string operativo, int zona, string prioridad)
        {
            return objTras.Ordenes_sinimprimir_Mayor_Menor_Z(movimiento, operativo, zona, prioridad);
        }

        public DataTable Traspasos_sinimprimir_Menor_Mayor_Z(string movimiento, string operativo, int zona, string prioridad)
        {
            return objTras.Traspasos_sinimprimir_Menor_Mayor_Z(movimiento, operativo, zona, prioridad);
        }

        public DataTable Ordenes_sinimprimir_Menor_Mayor_Z(string movimiento, string operativo, int zona, string prioridad)
        {
            return objTras.Ordenes_sinimprimir_Menor_Mayor_Z(movimiento, operativo, zona, prioridad);
        }

        /// <summary>
        /// The next-batch variants differ only in the data-layer method they call. The Ex forms add
        /// nArticulos and nItems, and none of them take a bodega.
        /// </summary>
        public DataTable TraspasosSiguientesUsuarioMayorMenor(string numeropedidos, string pasillo, string estanteini, string estantefin)
        {
            return objTras.TraspasosSiguientesUsuarioMayorMenor(numeropedidos, pasillo, estanteini, estantefin);
        }

        public DataTable TraspasosSiguientesUsuarioMenorMayorZEx(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems)
        {
            return objTras.TraspasosSiguientesUsuarioMenorMayorZEx(numeropedidos, pasillo, estanteini, estantefin, nArticulos, nItems);
        }

        public DataTable TraspasosSiguientesUsuarioMayorMenorZEx(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems)
        {
            return objTras.TraspasosSiguientesUsuarioMayorMenorZEx(numeropedidos, pasillo, estanteini, estantefin, nArticulos, nItems);
        }

        public DataTable TraspasosSiguientesUsuarioMenorMayorEx(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems)
        {
            return objTras.TraspasosSiguientesUsuarioMenorMayorEx(numeropedidos, pasillo, estanteini, estantefin, nArticulos, nItems);
        }

        public DataTable TraspasosSiguientesUsuarioMayorMenorEx(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems)
        {
            return objTras.TraspasosSiguientesUsuarioMayorMenorEx(numeropedidos, pasillo, estanteini, estantefin, nArticulos, nItems);
        }

        public DataTable TraspasosSiguientesUsuarioMenorMayor(string numeropedidos, string pasillo, string estanteini, string estantefin)
        {
            return objTras.TraspasosSiguientesUsuarioMenorMayor(numeropedidos, pasillo, estanteini, estantefin);
        }

        public DataTable TraspasosSiguientesUsuarioMayorMenorZ(string numeropedidos, string pasillo, string estanteini, string estantefin)
        {
            return objTras.TraspasosSiguientesUsuarioMayorMenorZ(numeropedidos, pasillo, estanteini, estantefin);
        }

        public DataTable TraspasosSiguientesUsuarioMenorMayorZ(string numeropedidos, string pasillo, string estanteini, string estantefin)
        {
            return objTras.TraspasosSiguientesUsuarioMenorMayorZ(numeropedidos, pasillo, estanteini, estantefin);
        }

        /// <summary>
        /// Seven-table update: the five-table form plus dtIncentivosPicking and
        /// dtPL_ArticulosImpulsacion, in that order.
        /// </summary>
        public String ModificarTraspaso(DataTable dtTraspasoCab, DataTable dtTraspasoDet, DataTable dtControlTraspaso, DataTable dtOrdenCompra, DataTable dtOrdenCompraDetalle,
         DataTable dtIncentivosPicking, DataTable dtPL_ArticulosImpulsacion)
        {
            return objTras.ModificarTraspaso(dtTraspasoCab, dtTraspasoDet, dtControlTraspaso, 
                dtOrdenCompra, dtOrdenCompraDetalle,  dtIncentivosPicking, dtPL_ArticulosImpulsacion);
        }

        /// <summary>
        /// Order update. It carries the picking-incentive table but not the impulse-article table
        /// that ModificarTraspaso accepts.
        /// </summary>
        public String ModificarOrden(DataTable dtOrdenCab, DataTable dtOrdenDet, DataTable dtControlOrdenes, DataTable dtOrdenConsumo, DataTable dtOrdenConsumoDetalle,
         DataTable dtIncentivosPicking) {
             return objTras.ModificarOrden(dtOrdenCab, dtOrdenDet, dtControlOrdenes, dtOrdenConsumo, dtOrdenConsumoDetalle, dtIncentivosPicking);
        }

        /// <summary>
        /// tiempo is forwarded as a string together with the two tables, and the data layer's
        /// string result is returned without being checked.
        /// </summary>
        public String ModificarPedidoTraspasoM(DataTable dtTraspasoPedidoM, DataTable dtTraspasoPedidoMEx, string tiempo)
        {
            return objTras.ModificarPedidoTraspasoM(dtTraspasoPedidoM, dtTraspasoPedidoMEx, tiempo);
        }
    }
}
