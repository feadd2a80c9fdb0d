/*
 * Reads and writes customer orders in the warehouse SQL Server database through the ADGenerico
 * base: each read sets ComandoSelect with CrearComando, adds its SqlParameters and fills a named
 * DataTable with Recuperar. Three private builders (PedidosSinImprimir, Siguientes,
 * ConsultaImpresion) hold the longer listings, and the public methods around them differ in the
 * filters and ORDER BY text they hand over, while Lista turns delimited lists into parameters for
 * IN clauses. Writes open Transaccion with CrearTransaccion, send changed tables through
 * LG_modificarTabla via ModificarTablas, then update the EASY order through LD_EASY, and commit
 * only when each step answers "OK"; an exception rolls back and its message becomes the return
 * value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using EasySoft.LogicaDatos;

namespace Bodega.LogicaDatos
{
    /// <summary>
    /// Customer orders (pedidos: PEDIDO_CAB, PEDIDO_DET, CONTROL_PED, PICKING) in the warehouse database. Each member does
    /// for orders what its transfer twin in LD_Traspasos does for transfers; values reach the SQL as parameters, the TOP
    /// and Where fragments callers pass are concatenated as the twins do.
    /// </summary>
    public class LD_Pedidos : ADGenerico
    {
        /// <summary>
        /// App and Clave pass straight to ADGenerico; the same two-string form is used below to
        /// build the LD_EASY and LD_Traspasos instances this class calls.
        /// </summary>
        public LD_Pedidos(string App, string Clave) : base(App, Clave) { }

        #region Pedidos
        /// <summary>
        /// TOP and Where go into the SQL as text: TOP sits right after select (for example "top 50"
        /// or ""), and Where, written without its keyword, is appended only when not empty; Where
        /// must not be null because Equals is called on it.
        /// </summary>
        public DataTable ObtenerPedidosCabecera(string TOP, string Where)
        {
            string comandoCadena = "select " + TOP + " * from PEDIDO_CAB (nolock) ";
            if (!Where.Equals("")) comandoCadena += "Where " + Where;
            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            DataTable objTable = new DataTable("PEDIDO_CAB");
            Recuperar(objTable);
            return objTable;
        }

        /// <summary>
        /// Same pattern as ObtenerPedidosCabecera for the order lines; the returned table is named
        /// after the source table.
        /// </summary>
        public DataTable ObtenerPedidosDetalle(string TOP, string Where)
        {
            string comandoCadena = "select " + TOP + " * from PEDIDO_DET (nolock) ";
            if (!Where.Equals("")) comandoCadena += "Where " + Where;
            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            DataTable objTable = new DataTable("PEDIDO_DET");
            Recuperar(objTable);
            return objTable;
        }

        /// <summary>
        /// Same pattern for the CONTROL_PED rows of an order.
        /// </summary>
        public DataTable ObtenerControlPedido(string TOP, string Where)
        {
            string comandoCadena = "select " + TOP + " * from CONTROL_PED (nolock) ";
            if (!Where.Equals("")) comandoCadena += "Where " + Where;
            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            DataTable objTable = new DataTable("CONTROL_PED");
            Recuperar(objTable);
            return objTable;
        }

        /// <summary>
        /// Same pattern for PICKING; with TOP "" and Where "" every row of the table comes back.
        /// </summary>
        public DataTable ObtenerPicking(string TOP, string Where)
        {
            string comandoCadena = "select " + TOP + " * from PICKING (nolock) ";
            if (!Where.Equals("")) comandoCadena += "Where " + Where;
            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            DataTable objTable = new DataTable("PICKING");
            Recuperar(objTable);
            return objTable;
        }

        /// <summary>The delivery address (DIR_CLI) of a client.</summary>
        public DataTable getDireccion(string numero_idcliente, string id_direccion)
        {
            // Both values go as parameters with null sent as DBNull, and since = NULL is never
            // true in SQL, a null id matches no row.
            ComandoSelect = CrearComando("select * from DIR_CLI (nolock) where COD_CLI = @cliente and ID_DIR = @direccion", CommandType.Text);
            ComandoSelect.Parameters.Add(new SqlParameter("@cliente", (object)numero_idcliente ?? DBNull.Value));
            ComandoSelect.Parameters.Add(new SqlParameter("@direccion", (object)id_direccion ?? DBNull.Value));
            DataTable objTable = new DataTable("DIR_CLI");
            Recuperar(objTable);
            return objTable;
        }

        /// <summary>The last ten pickings of a user, newest first.</summary>
        public DataTable ObtenerUltimosPicking(string usuario)
        {
            // Ordering by P_FECHAINI desc before top 10 keeps the ten most recent starts rather
            // than any ten rows.
            ComandoSelect = CrearComando("select top 10 * from PICKING (nolock) where US_LOGIN = @usuario order by P_FECHAINI desc", CommandType.Text);
            ComandoSelect.Parameters.Add(new SqlParameter("@usuario", (object)usuario ?? DBNull.Value));
            DataTable objTable = new DataTable("PICKING");
            Recuperar(objTable);
            return objTable;
        }
        #endregion

        #region Conteos
        public DataTable Obtener_NoItems_NoArticulos(string inmovimientos)
        {
            // The command is created with empty text first because Lista adds its @mov0, @mov1 ...
            // parameters to it while the text is still being built.
            ComandoSelect = CrearComando("", CommandType.Text);
            // For inmovimientos "'100','101'" the IN list becomes @mov0,@mov1 with values 100 and
            // 101, and each order with lines gives one row with its line count and unit total; an
            // order with no lines gives no row.
            ComandoSelect.CommandText = "select pc_cod, count(pc_cod) as noitems, SUM(P_CANT) as noarticulos " +
                                        " from dbo.PEDIDO_DET WITH(NOLOCK) " +
                                        " where pc_cod in (" + Lista(ComandoSelect, "@mov", inmovimientos, ',') + ") " +
                                        " group by pc_cod ";
            DataTable objTable = new DataTable("PEDIDO_DET");
            Recuperar(objTable);
            return objTable;
        }

        public int NoItems(string Movimiento)
        {
            ComandoSelect = CrearComando("SELECT COUNT(pc_cod) AS totalitem FROM dbo.PEDIDO_DET WITH(NOLOCK) where pc_cod = @Movimiento", CommandType.Text);
            ComandoSelect.Parameters.Add(new SqlParameter("@Movimiento", (object)Movimiento ?? DBNull.Value));
            DataTable objTable = new DataTable("Pedido");
            Recuperar(objTable);
            // COUNT without GROUP BY returns exactly one row, so Rows[0] exists, and an order with
            // no lines gives 0.
            return Convert.ToInt32(objTable.Rows[0]["totalitem"]);
        }

        public int NoArticulos(string Movimiento)
        {
            ComandoSelect = CrearComando("SELECT sum(P_CANT) AS totalarticulos FROM dbo.PEDIDO_DET WITH(NOLOCK) where pc_cod = @Movimiento", CommandType.Text);
            ComandoSelect.Parameters.Add(new SqlParameter("@Movimiento", (object)Movimiento ?? DBNull.Value));
            DataTable objTable = new DataTable("Pedido");
            Recuperar(objTable);
            return Convert.ToInt32(objTable.Rows[0]["totalarticulos"]);
        }

        /// <summary>
        /// Per picker (USUARIO.pasillo_despacho and shelf range), the orders of the dates given still to pick (faltante)
        /// and picked (procesados, a PICKING row of the picker), with the lines and units picked. Like the transfer twin,
        /// the pickers come from USUARIO: usuario, pasillo and the shelves are not used.
        /// </summary>
        public DataTable Picking_Pendientes(string usuario, string fechadesde, string fechahasta, string pasillo, string estanteini, string estantefin)
        {
            // The CTE yields one row per order and picker whose aisle matches and whose shelf
            // range covers some line of it: tipo is 1 when that picker has a PICKING row of type
            // 'P' for the order, and NoItems and NoArticulos count lines and units only then. For
            // example, an order of 3 lines and 8 units picked by that user gives tipo 1, 3, 8; not
            // picked, tipo 0, 0, 0. The outer query counts and sums those rows per picker.
            string comandoCadena = "WITH tblpedidosusuario AS ( " +
                                    "select MAX(CASE WHEN p.US_LOGIN IS NULL THEN 0 ELSE 1 END) AS tipo, usu.US_LOGIN, pc.PC_COD, " +
                                    "COUNT(CASE WHEN p.US_LOGIN IS NULL THEN NULL ELSE pd.PR_COD END) AS NoItems, " +
                                    "SUM(CASE WHEN p.US_LOGIN IS NULL THEN 0 ELSE pd.P_CANT END) AS NoArticulos " +
                                    "FROM dbo.PEDIDO_CAB pc WITH(NOLOCK) " +
                                    "INNER JOIN dbo.USUARIO usu WITH(NOLOCK) ON usu.pasillo_despacho = pc.P_REGIONUBICACION " +
                                    "INNER JOIN dbo.PEDIDO_DET pd WITH(NOLOCK) ON pc.PC_COD = pd.PC_COD " +
                                    "INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON pd.UB_ID = ub.UB_ID AND pd.PR_COD = ub.PR_COD " +
                                    "LEFT JOIN dbo.PICKING p WITH(NOLOCK) ON p.P_FOL = pc.PC_COD AND p.P_TIPO = 'P' AND p.US_LOGIN = usu.US_LOGIN " +
                                    "WHERE pc.P_REGIONUBICACION not in ('VARIOS','VARIOS1') " +
                                    "AND SUBSTRING(ub.UB_DETAL,3,2) >= usu.estanteini AND SUBSTRING(ub.UB_DETAL,3,2) <= usu.estantefin " +
                                    "AND pc.PC_FECELAB BETWEEN @fechadesde AND @fechahasta " +
                                    "GROUP BY pc.PC_COD, usu.US_LOGIN ) " +
                                    "SELECT COUNT(CASE WHEN tipo = 0 THEN 1 ELSE NULL END) AS faltante, " +
                                    "COUNT(CASE WHEN tipo = 1 THEN 1 ELSE NULL END) AS procesados, " +
                                    "SUM(NoItems) AS NoItems, SUM(NoArticulos) AS NoArticulos, us_login " +
                                    "FROM tblpedidosusuario GROUP BY us_login ";
            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            // 600 seconds instead of the ADO.NET default of 30, as this query joins and groups
            // every order in the date range against every picker.
            ComandoSelect.CommandTimeout = 600;
            ComandoSelect.Parameters.Add(new SqlParameter("@fechadesde", (object)fechadesde ?? DBNull.Value));
            // " 23:59" is appended to the end date so that orders made during that last day, up to
            // 23:59, still fall inside the BETWEEN.
            ComandoSelect.Parameters.Add(new SqlParameter("@fechahasta", fechahasta + " 23:59"));
            DataTable objTable = new DataTable("PICKING_PEDIDOS");
            Recuperar(objTable);
            return objTable;
        }
        #endregion

        #region Impresion
        /// <summary>Picking-list rows (one per line) of the next pending orders, priority 0 and 1 first.</summary>
        public DataTable getPedidosImpresion(string cantidadpedidos)
        {
            // A count that is not a number leaves cantidad at 0, so TOP (0) returns the columns
            // with no rows instead of throwing.
            int cantidad;
            int.TryParse(cantidadpedidos, out cantidad);
            // The inner TOP chooses which orders print, by P_PRIORIDAD then PC_FECELAB, skipping
            // aisles listed in tbl_UbicacionesCortes of the EASY database with imprimir 'N';
            // COLLATE lets that column compare with P_REGIONUBICACION under one collation. The
            // outer conditions restate ESTADO 'A' and ESTADOCONF 'N' on the joined rows.
            ComandoSelect = CrearComando(ConsultaImpresion(
                "pc.PC_COD IN (SELECT TOP (@cantidadpedidos) PC_COD FROM dbo.PEDIDO_CAB WITH(NOLOCK) WHERE ESTADO = 'A' AND ESTADOCONF = 'N' " +
                "AND (P_REGIONUBICACION not in (SELECT DISTINCT pasillo COLLATE SQL_Latin1_General_CP1_CI_AS FROM EASY.EasyGestionEmpresarial.dbo.tbl_UbicacionesCortes WHERE imprimir = 'N')) " +
                "ORDER BY P_PRIORIDAD, PC_FECELAB) AND pc.ESTADO = 'A' AND pc.ESTADOCONF = 'N'"), CommandType.Text);
            // The count goes as an int parameter, which TOP accepts because it is written in
            // parentheses.
            ComandoSelect.Parameters.Add(new SqlParameter("@cantidadpedidos", cantidad));
            DataTable tabla = new DataTable("PedidoDetImpresion");
            Recuperar(tabla);
            return tabla;
        }

        /// <summary>Picking-list rows of already printed orders (state 'C') to print again; all orders are of type P.</summary>
        public DataTable getPedidosImpresion_movimientos(string inmovimientos, string tipo)
        {
            ComandoSelect = CrearComando("", CommandType.Text);
            // Only orders already in ESTADO 'C' come back, so a pending order in the list returns
            // no rows.
            ComandoSelect.CommandText = ConsultaImpresion("pc.PC_COD IN (" + Lista(ComandoSelect, "@mov", inmovimientos, ',') + ") AND pc.ESTADO = 'C'");
            DataTable tabla = new DataTable("PedidoDetImpresion");
            Recuperar(tabla);
            return tabla;
        }

        /// <summary>
        /// Wraps the shared picking-list select around a WHERE condition; filtro is inserted as raw
        /// SQL, and both callers keep their values in parameters of the command they created.
        /// </summary>
        private static string ConsultaImpresion(string filtro)
        {
            // LEFT JOINs keep an order line even when its client, address, zone, article, location
            // or locality is missing; the ISNULLs then show 'UB-TEMP' for a line without a
            // location and 'S/N' without a locality. Rows sort by priority, dispatch hour and
            // order, then location, so the lines of each order come out in location order.
            return "WITH tblmov AS ( SELECT pc.PC_COD, 'P' AS TIPOMOV, pc.PC_FECELAB, pc.COD_CLI, c.CLI_RAZON, c.CLI_NOMBFAN, dc.DIR_DETALL, dc.DIR_CIUDAD, " +
                   "pd.PD_COD, pd.PR_COD, pd.PR_CODBARRA, pd.P_CANT, pd.P_CANFACTUR, z.Z_DESC, art.PR_NOMBRE, " +
                   "ISNULL(ub.UB_DETAL, 'UB-TEMP') AS UB_DETAL, ISNULL(ub.UB_CAJA, 'UB-TEMP') AS UB_CAJA, ISNULL(l.nombre, 'S/N') AS CIUDAD, " +
                   "ph.HORADESPACHO, pc.P_PRIORIDAD " +
                   "FROM dbo.PEDIDO_CAB pc WITH(NOLOCK) INNER JOIN dbo.PEDIDO_DET pd WITH(NOLOCK) ON pc.PC_COD = pd.PC_COD " +
                   "LEFT JOIN dbo.CLIENTE c WITH(NOLOCK) ON pc.COD_CLI = c.COD_CLI " +
                   "LEFT JOIN dbo.DIR_CLI dc WITH(NOLOCK) ON pc.COD_CLI = dc.COD_CLI AND pc.PC_DIRCOD = dc.ID_DIR " +
                   "LEFT JOIN dbo.ZONA z WITH(NOLOCK) ON pc.P_ZONA = z.ID_ZONA " +
                   "LEFT JOIN dbo.ARTICULO art WITH(NOLOCK) ON pd.PR_COD = art.PR_COD " +
                   "LEFT JOIN dbo.UBICACION ub WITH(NOLOCK) ON pd.UB_ID = ub.UB_ID AND ub.PR_COD = pd.PR_COD " +
                   "LEFT JOIN dbo.PEDIDOSHORADET ph WITH(NOLOCK) ON z.ID_ZONA = ph.ID_ZONA " +
                   "LEFT JOIN dbo.tbl_localidad l WITH(NOLOCK) ON pc.P_IDLOCALIDAD = l.id " +
                   "WHERE " + filtro + " ) " +
                   "SELECT * FROM tblmov ORDER BY P_PRIORIDAD, HORADESPACHO, PC_COD, UB_DETAL ";
        }
        #endregion

        #region Corte
        /// <summary>
        /// The single-order or warehouse form: a null region keeps every region but 'L', and no
        /// ORDER BY is added, so row order is left to SQL Server.
        /// </summary>
        public DataTable Pedidos_sinimprimir(string movimiento, string bodega, string operativo, int zona, string prioridad)
        {
            return PedidosSinImprimir(movimiento, bodega, null, operativo, zona, prioridad, "");
        }

        public DataTable Pedidos_sinimprimir_Z(string region, string operativo, int zona, string prioridad)
        {
            // The region forms pass "" for order and warehouse, so they filter by aisle, and each
            // adds its ORDER BY: loc_orden_picking is the locality's picking order, articulos the
            // unit total computed in the select.
            return PedidosSinImprimir("", "", region, operativo, zona, prioridad, " order by loc.loc_orden_picking asc ");
        }

        public DataTable Pedidos_sinimprimir_May_Men(string region, string operativo, int zona, string prioridad)
        {
            // articulos desc puts the orders with the most units first; the Men_May form reverses
            // it.
            return PedidosSinImprimir("", "", region, operativo, zona, prioridad, " order by articulos desc ");
        }

        public DataTable Pedidos_sinimprimir_Men_May(string region, string operativo, int zona, string prioridad)
        {
            return PedidosSinImprimir("", "", region, operativo, zona, prioridad, " order by articulos asc ");
        }

        public DataTable Pedidos_sinimprimir_May_Men_Z(string region, string operativo, int zona, string prioridad)
        {
            // Locality order first, then units within each locality; orders without a locality
            // have NULL loc_orden_picking, which SQL Server sorts first in ascending order.
            return PedidosSinImprimir("", "", region, operativo, zona, prioridad, " order by loc.loc_orden_picking asc, articulos desc ");
        }

        public DataTable Pedidos_sinimprimir_Men_May_Z(string region, string operativo, int zona, string prioridad)
        {
            return PedidosSinImprimir("", "", region, operativo, zona, prioridad, " order by loc.loc_orden_picking asc, articulos asc ");
        }

        /// <summary>
        /// Orders not yet printed (ESTADO 'A', ESTADOCONF 'N', last 60 days, not being certified on a handheld), as the order
        /// branch of Traspasos_Pedidos_sinimprimir lists them: without region all but region 'L', optionally one order or the
        /// aisles of a warehouse; with region that aisle. Zone 0 and 1000 mean every zone; prioridad "S" keeps priority 0.
        /// </summary>
        private DataTable PedidosSinImprimir(string movimiento, string bodega, string region, string operativo, int zona, string prioridad, string orden)
        {
            // items and articulos are computed per order by database functions; the NOT IN drops
            // orders that have an active ('A') certification row of type 'P'.
            string comandoCadena = "SELECT pc.PC_COD AS movimiento, 'P' AS tipo, c.CLI_NOMBFAN AS cliente, z.ID_ZONA, z_operativo, z.Z_DESC as zona, " +
                                    "'ESPERA' AS estado, convert(bit,0) as selected, pc.p_regionubicacion as region, " +
                                    "dbo.NoItemsTotal_PED(pc.PC_COD) AS items, dbo.FN_PL_NoArticulosTotalPedidos(pc.PC_COD) AS articulos, loc.loc_orden_picking " +
                                    "FROM dbo.PEDIDO_CAB pc WITH(NOLOCK) " +
                                    "INNER JOIN dbo.CLIENTE c WITH(NOLOCK) ON pc.COD_CLI = c.COD_CLI " +
                                    "INNER JOIN dbo.DIR_CLI dc WITH(NOLOCK) ON c.COD_CLI = dc.COD_CLI AND pc.PC_DIRCOD = dc.ID_DIR " +
                                    "INNER JOIN dbo.ZONA z WITH(NOLOCK) ON dc.ID_ZONA = z.ID_ZONA " +
                                    "LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK) ON pc.P_IDLOCALIDAD = loc.id " +
                                    "WHERE pc.ESTADO = 'A' AND pc.ESTADOCONF = 'N' AND PC_FECELAB >= GETDATE() - 60 " +
                                    "and pc.PC_COD not in (SELECT tpu_codigo_movimiento FROM [pl].[tbl_TraspasosPedidosCertificadoM] WITH(nolock) " +
                                    "where tpu_estado = 'A' and tpu_tipo_movimiento = 'P') ";
            // The command must exist before the filters are appended because AgregarFiltro adds
            // each value as a parameter to ComandoSelect.
            ComandoSelect = CrearComando("", CommandType.Text);
            // A null region is how Pedidos_sinimprimir asks for all regions except 'L'; any
            // non-null region, even "", becomes an equality filter.
            if (region == null) comandoCadena += " and pc.p_regionubicacion not in ('L') ";
            else AgregarFiltro(ref comandoCadena, " and pc.p_regionubicacion = @region ", "@region", region);
            // movimiento, bodega and operativo use "" for no filter and must not be null, since
            // Equals is called on them.
            if (!movimiento.Equals("")) AgregarFiltro(ref comandoCadena, " and pc.PC_COD = @movimiento ", "@movimiento", movimiento);
            if (!bodega.Equals("")) AgregarFiltro(ref comandoCadena, " and pc.p_regionubicacion in (select bp_pasillos from [pl].[tbl_BodegaPasillo_Det] " +
                                                  "where [bp_id_bodega_alterna] = @bodega) ", "@bodega", bodega);
            if (!operativo.Equals("")) AgregarFiltro(ref comandoCadena, " and z_operativo = @operativo ", "@operativo", operativo);
            // Example: zona 5 adds id_zona = @zona with 5; zona 0 or 1000 adds nothing and every
            // zone is listed.
            if (!zona.Equals(0) && !zona.Equals(1000)) AgregarFiltro(ref comandoCadena, " and z.id_zona = @zona ", "@zona", zona);
            // Only the exact text "S" restricts to priority 0 on both priority columns; any other
            // value, "s" included, lists every priority.
            if (prioridad.Equals("S")) comandoCadena += " and P_PRIORIDAD = 0 and pc_prioridad_pedido = 0 ";

            // The ORDER BY must follow every appended filter, which is why orden is added only
            // here.
            ComandoSelect.CommandText = comandoCadena + orden;
            DataTable objTable = new DataTable("PEDIDOS");
            Recuperar(objTable);
            return objTable;
        }

        /// <summary>
        /// Appends the SQL fragment and adds its parameter in one step, so a name in the text
        /// always has a value; null becomes DBNull.
        /// </summary>
        private void AgregarFiltro(ref string comandoCadena, string filtro, string nombre, object valor)
        {
            comandoCadena += filtro;
            ComandoSelect.Parameters.Add(new SqlParameter(nombre, valor ?? DBNull.Value));
        }
        #endregion

        #region Asignacion
        /// <summary>
        /// Default order: the computed orden, then P_PRIORIDAD; this form passes no unit or line
        /// thresholds.
        /// </summary>
        public DataTable PedidosSiguientesUsuario(string numeropedidos, string pasillo, string estanteini, string estantefin, string bodega)
        {
            return Siguientes(numeropedidos, pasillo, estanteini, estantefin, null, null, bodega, "orden, P_PRIORIDAD");
        }

        /// <summary>
        /// Same order as above, with the unit and line thresholds of the picker's aisles applied.
        /// </summary>
        public DataTable PedidosSiguientesUsuario(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems, string bodega)
        {
            return Siguientes(numeropedidos, pasillo, estanteini, estantefin, nArticulos, nItems, bodega, "orden, P_PRIORIDAD");
        }

        /// <summary>Like its twin, the express list takes the aisles only, whatever the shelves.</summary>
        public DataTable PedidosSiguientesUsuarioExpress(string numeropedidos, string pasillo, string estanteini, string estantefin)
        {
            return Siguientes(numeropedidos, pasillo, null, null, null, null, "", "orden");
        }

        /// <summary>
        /// The sort-named forms without Ex sort by cantidad, the unit total of the whole order from
        /// FN_PL_NoArticulosTotalPedidos.
        /// </summary>
        public DataTable PedidosSiguientesUsuarioMayorMenor(string numeropedidos, string pasillo, string estanteini, string estantefin, string bodega)
        {
            return Siguientes(numeropedidos, pasillo, estanteini, estantefin, null, null, bodega, "cantidad desc, P_PRIORIDAD desc");
        }

        /// <summary>
        /// The Ex forms sort by CantidadItems instead, the units on the lines within the picker's
        /// aisles and shelves.
        /// </summary>
        public DataTable PedidosSiguientesUsuarioMayorMenorEx(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems, string bodega)
        {
            return Siguientes(numeropedidos, pasillo, estanteini, estantefin, nArticulos, nItems, bodega, "CantidadItems desc, P_PRIORIDAD desc");
        }

        public DataTable PedidosSiguientesUsuarioMenorMayor(string numeropedidos, string pasillo, string estanteini, string estantefin, string bodega)
        {
            return Siguientes(numeropedidos, pasillo, estanteini, estantefin, null, null, bodega, "cantidad asc, P_PRIORIDAD asc");
        }

        public DataTable PedidosSiguientesUsuarioMenorMayorEx(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems, string bodega)
        {
            return Siguientes(numeropedidos, pasillo, estanteini, estantefin, nArticulos, nItems, bodega, "CantidadItems asc, P_PRIORIDAD asc");
        }

        public DataTable PedidosSiguientesUsuarioMayorMenorZ(string numeropedidos, string pasillo, string estanteini, string estantefin, string bodega)
        {
            // The Z forms sort by P_PRIORIDAD before the computed orden, so the raw priority value
            // decides first.
            return Siguientes(numeropedidos, pasillo, estanteini, estantefin, null, null, bodega, "P_PRIORIDAD desc, orden desc, cantidad desc");
        }

        public DataTable PedidosSiguientesUsuarioMayorMenorZEx(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems, string bodega)
        {
            return Siguientes(numeropedidos, pasillo, estanteini, estantefin, nArticulos, nItems, bodega, "P_PRIORIDAD desc, orden desc, CantidadItems desc");
        }

        public DataTable PedidosSiguientesUsuarioMenorMayorZ(string numeropedidos, string pasillo, string estanteini, string estantefin, string bodega)
        {
            return Siguientes(numeropedidos, pasillo, estanteini, estantefin, null, null, bodega, "P_PRIORIDAD asc, orden asc, cantidad asc");
        }

        public DataTable PedidosSiguientesUsuarioMenorMayorZEx(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems, string bodega)
        {
            return Siguientes(numeropedidos, pasillo, estanteini, estantefin, nArticulos, nItems, bodega, "P_PRIORIDAD asc, orden asc, CantidadItems asc");
        }

        /// <summary>The next orders of a whole warehouse for its master picker: every aisle of the warehouse.</summary>
        public DataTable MasterPKUsuario(int numeropedidos, string bodega)
        {
            // Null aisle and shelves add no filter, so only the warehouse limits the aisles; the
            // int count is turned into the text Siguientes parses.
            return Siguientes(numeropedidos.ToString(), null, null, null, null, null, bodega, "orden, P_PRIORIDAD");
        }

        /// <summary>
        /// The next pending orders (ESTADO 'A', ESTADOCONF 'N', last 15 days) with lines in the picker's aisles ("A|B") and
        /// shelf range, ordered as the transfer twins order them: priority 0 and 1 first (orden 0), then localities
        /// delivering by transport whose picking hour is still ahead (their picking order), those whose hour has passed
        /// (their picking priority), then the rest (priority * 4, or 99999). With nArticulos/nItems only orders with more
        /// units and more lines there; a null pasillo, shelf or warehouse filters nothing. A count of 0 or less gives the
        /// columns without rows; text that is no number throws, as in the twins.
        /// </summary>
        private DataTable Siguientes(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems, string bodega, string orden)
        {
            // Created with empty text so Lista and the filters below can add parameters before the
            // final text is set.
            ComandoSelect = CrearComando("", CommandType.Text);
            int cantidad = Convert.ToInt32(numeropedidos);
            if (cantidad > 0)
            {
                string filtro = "";
                // Example: pasillo "A|B" adds @pasillo0 = 'A' and @pasillo1 = 'B', matched against
                // the first character of UB_DETAL.
                if (pasillo != null)
                    filtro += " AND SUBSTRING(ub.UB_DETAL,1,1) in (" + Lista(ComandoSelect, "@pasillo", pasillo, '|') + ") ";
                if (estanteini != null)
                {
                    // Characters 3 and 4 of UB_DETAL are compared as text, so bounds need the same
                    // two-character form: "03" to "07" takes "05", but "3" to "7" does not, since
                    // "05" sorts before "3".
                    filtro += " AND SUBSTRING(ub.UB_DETAL,3,2) >= @estanteini AND SUBSTRING(ub.UB_DETAL,3,2) <= @estantefin ";
                    ComandoSelect.Parameters.Add(new SqlParameter("@estanteini", estanteini));
                    ComandoSelect.Parameters.Add(new SqlParameter("@estantefin", (object)estantefin ?? DBNull.Value));
                }
                // An empty or null bodega adds no warehouse filter here, unlike
                // PedidosSinImprimir, where only "" means none.
                if (!string.IsNullOrEmpty(bodega))
                {
                    filtro += " AND pc.P_REGIONUBICACION in (select bp_pasillos from [pl].[tbl_BodegaPasillo_Det] where [bp_id_bodega_alterna] = @bodega) ";
                    ComandoSelect.Parameters.Add(new SqlParameter("@bodega", bodega));
                }
                string having = "";
                if (nArticulos != null)
                {
                    // Both thresholds are strict and count only the lines in the picker's aisles
                    // and shelves, because those filters act in WHERE before grouping. Example:
                    // nArticulos "10", nItems "2" keeps an order with 12 units on 3 such lines and
                    // drops one with exactly 10 units.
                    having = " HAVING sum(pd.P_CANT) > @nArticulos AND count(pd.PR_COD) > @nItems ";
                    // InvariantCulture makes "2.5" read as 2.5 whatever the machine's culture; a
                    // null nItems converts to 0.
                    ComandoSelect.Parameters.Add(new SqlParameter("@nArticulos", Convert.ToDouble(nArticulos, CultureInfo.InvariantCulture)));
                    ComandoSelect.Parameters.Add(new SqlParameter("@nItems", Convert.ToDouble(nItems, CultureInfo.InvariantCulture)));
                }
                // DISTINCT TOP works on the grouped derived table, so orden, P_PRIORIDAD,
                // CantidadItems and cantidad are the names an orden text can sort by. CONVERT
                // style 108 gives the current time as hh:mm text, compared with hora_picking as
                // text: a transport locality with hora_picking '14:00' takes its loc_orden_picking
                // at 10:30 and its picking priority at 15:00.
                ComandoSelect.CommandText = "SELECT DISTINCT TOP (@cantidad) * FROM ( " +
                    "SELECT pc.PC_COD, ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO, hd.hora_transporte AS HORADESPACHO, " +
                    "CASE WHEN pc.P_PRIORIDAD IN (0,1) THEN 0 " +
                    "WHEN dbo.LG_entrega_transporte(hd.id) = 1 AND hd.hora_picking >= CONVERT(VARCHAR(5), GETDATE(), 108) THEN hd.loc_orden_picking " +
                    "WHEN dbo.LG_entrega_transporte(hd.id) = 1 THEN ISNULL(dbo.FN_PL_ObtenerPrioridadPicking(hd.id),99999) " +
                    "ELSE ISNULL(dbo.FN_PL_ObtenerPrioridadPicking(hd.id)*4,99999) END AS orden, " +
                    "pc.P_PRIORIDAD, sum(pd.P_CANT) AS CantidadItems, count(pd.PR_COD) AS numItems, " +
                    "dbo.FN_PL_NoArticulosTotalPedidos(pc.PC_COD) AS cantidad " +
                    "FROM dbo.PEDIDO_CAB pc WITH(NOLOCK) " +
                    "INNER JOIN dbo.PEDIDO_DET pd WITH(NOLOCK) ON pc.PC_COD = pd.PC_COD " +
                    "INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON pd.UB_ID = ub.UB_ID AND pd.PR_COD = ub.PR_COD " +
                    "LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) ON pc.P_IDLOCALIDAD = hd.id " +
                    "WHERE pc.ESTADO = 'A' AND pc.ESTADOCONF = 'N' AND pc.PC_FECELAB >= GETDATE()-15 " + filtro +
                    "GROUP BY pc.PC_COD, hd.id, hd.hora_picking, hd.hora_transporte, hd.loc_orden_picking, pc.P_PRIORIDAD" + having +
                    " ) siguientes ORDER BY " + orden;
                // The text already refers to @cantidad, so it must be added before Recuperar runs
                // the command.
                ComandoSelect.Parameters.Add(new SqlParameter("@cantidad", cantidad));
            }
            else
            {
                // top 0 with the same column names gives callers an empty table they can still
                // bind and read by column.
                ComandoSelect.CommandText = "select top 0 PC_COD, '' AS HORAPEDIDO, '' AS HORADESPACHO, 1 AS orden, P_PRIORIDAD, " +
                                            "0 AS CantidadItems, 0 AS numItems, 0 AS cantidad from PEDIDO_CAB (nolock)";
            }
            DataTable tabla = new DataTable("PEDIDOSUSUARIO");
            Recuperar(tabla);
            return tabla;
        }

        /// <summary>
        /// Adds one parameter per item of a list ("1,'2',3" or "A|B"), quotes around an item dropped, and returns their
        /// names for an IN (...).
        /// </summary>
        private static string Lista(IDbCommand comando, string prefijo, string valores, char separador)
        {
            // Names come from the running count, so the first item is prefijo + "0", the next
            // prefijo + "1".
            List<string> nombres = new List<string>();
            // Splitting "" or null yields one empty item, so the IN list always gets at least one
            // parameter and never becomes IN ().
            foreach (string valor in (valores ?? "").Split(separador))
            {
                string elemento = valor.Trim();
                // Only an item that both starts and ends with a quote is unquoted, and doubled
                // quotes inside become one: 'a''b' gives a'b, while 'a stays as it is.
                if (elemento.Length >= 2 && elemento.StartsWith("'") && elemento.EndsWith("'"))
                    elemento = elemento.Substring(1, elemento.Length - 2).Replace("''", "'");
                nombres.Add(prefijo + nombres.Count);
                // Example: "1,'2', 3" gives @mov0 = 1, @mov1 = 2, @mov2 = 3, each sent as a string
                // parameter.
                comando.Parameters.Add(new SqlParameter(nombres.Last(), elemento));
            }
            return string.Join(",", nombres);
        }
        #endregion

        #region Grabar
        /// <summary>
        /// Saves a new order downloaded from EASY in one transaction, as GuardarTraspaso does for a transfer: users,
        /// articles, clients and addresses as given; new locations, barcodes and inventory with ids from the counters (the
        /// order lines take the new location of their article); header, lines, control and counters through
        /// LG_modificarTabla; then the EASY order through LD_EASY, and the commit only when EASY answers "OK".
        /// </summary>
        public string GuardarPedido(DataTable dtPedidoCab, DataTable dtPedidoDet, DataTable dtUsuario,
            DataTable dtArticulos, DataTable dtUbicacion, DataTable dtCodigoBarra, DataTable dtInventario, DataTable dtContadores,
            DataTable dtControlPedido, DataTable dtOrdenPedido, DataTable dtOrdenPedidoDet, DataTable dtClientes, DataTable dtDirecciones)
        {
            // The transaction opens before any write, and each return below ends it: Rollback on
            // the error returns, Commit only on full success.
            Transaccion = CrearTransaccion();
            try
            {
                // Tables that are null or empty are skipped; the others are written as given,
                // before the locations, barcodes and inventory that get new ids.
                foreach (DataTable dt in new[] { dtUsuario, dtArticulos, dtClientes, dtDirecciones })
                    if (dt != null && dt.Rows.Count > 0)
                        Grabar(dt);

                if (dtUbicacion != null && dtUbicacion.Rows.Count > 0)
                {
                    // Rows.Find with two values needs dtContadores to carry a two-column primary
                    // key; the counter row is keyed by the table name twice.
                    DataRow drContadores = dtContadores.Rows.Find(new Object[] { "UBICACION", "UBICACION" });
                    if (drContadores == null)
                    {
                        Transaccion.Rollback();
                        return "Error al recuperar el contador de las ubicaciones";
                    }
                    foreach (DataRow drUbicacion in dtUbicacion.Rows)
                    {
                        // Each new location takes the next counter value: with contador 100 and
                        // three locations the ids are 101, 102 and 103, and the row is left at
                        // 103.
                        drContadores["contador"] = Convert.ToInt32(drContadores["contador"]) + 1;
                        drUbicacion["UB_ID"] = drContadores["contador"];
                        // Only the first order line with that article takes the new UB_ID; if no
                        // line has the article, the index throws and the catch rolls back.
                        dtPedidoDet.Select("pr_cod = '" + drUbicacion["pr_cod"] + "'")[0]["UB_ID"] = drUbicacion["UB_ID"];
                    }
                    Grabar(dtUbicacion);
                }

                if (dtCodigoBarra != null && dtCodigoBarra.Rows.Count > 0)
                {
                    DataRow drContadores = dtContadores.Rows.Find(new Object[] { "ARTCODB", "ARTCODB" });
                    if (drContadores == null)
                    {
                        Transaccion.Rollback();
                        return "Error al recuperar el contador del codigo de barras";
                    }
                    foreach (DataRow drCodigoBarra in dtCodigoBarra.Rows)
                    {
                        drContadores["contador"] = Convert.ToInt32(drContadores["contador"]) + 1;
                        drCodigoBarra["AC_COD"] = drContadores["contador"];
                    }
                    Grabar(dtCodigoBarra);
                }

                if (dtInventario != null && dtInventario.Rows.Count > 0)
                {
                    // The copy is taken after the location ids were assigned, so each inventory
                    // row looks up the new UB_ID of its article.
                    DataTable dtAuxUbicacion = dtUbicacion.DefaultView.ToTable();
                    DataRow drContadores = dtContadores.Rows.Find(new Object[] { "INVENTARIO", "INVENTARIO" });
                    if (drContadores == null)
                    {
                        Transaccion.Rollback();
                        return "Error al recuperar el contador del inventario";
                    }
                    foreach (DataRow drInventario in dtInventario.Rows)
                    {
                        drContadores["contador"] = Convert.ToInt32(drContadores["contador"]) + 1;
                        drInventario["INV_COD"] = drContadores["contador"];
                        drInventario["UB_ID"] = dtAuxUbicacion.Select("pr_cod = '" + drInventario["pr_cod"] + "'")[0]["UB_ID"];
                    }
                    Grabar(dtInventario);
                }

                // The counters copy carries this name into ModificarTablas, and tables added to
                // one DataSet must have distinct names.
                dtContadores.TableName = "CONTADORES";
                // The counters are written in the same transaction as the order, so the ids taken
                // above persist only if everything commits.
                string mensaje = ModificarTablas(dtPedidoCab, dtPedidoDet, dtControlPedido, dtContadores);
                if (mensaje.Equals("OK"))
                {
                    DataSet dsEasy = new DataSet("Easy");
                    // Copies are added because a DataTable can belong to only one DataSet at a
                    // time.
                    dsEasy.Tables.Add(dtOrdenPedido.Copy());
                    dsEasy.Tables.Add(dtOrdenPedidoDet.Copy());
                    // TablasProcedure_List gives two lists (XML per table, table names) on
                    // success; any other length means its first element is the error text, which
                    // becomes the message.
                    object[] listaProcedimientos = ln_procesos.TablasProcedure_List(dsEasy);
                    mensaje = listaProcedimientos.Length == 2
                        ? new LD_EASY("PLBODEGA", "BODCONEASY").modificar_procedimiento((List<string>)listaProcedimientos[0], (List<string>)listaProcedimientos[1])
                        : listaProcedimientos[0].ToString();
                }
                // Reached with the first non-OK message, from the PL tables or from EASY, so the
                // PL writes are rolled back when either step fails.
                if (!mensaje.Equals("OK"))
                {
                    Transaccion.Rollback();
                    return mensaje;
                }
                Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                // The exception text goes back as the result instead of propagating, so callers
                // test the string for "OK".
                if (Transaccion != null)
                    Transaccion.Rollback();
                return ex.Message;
            }
        }

        /// <summary>Saves lot movement lines (table named by the caller) in one transaction.</summary>
        public string GuardarMovimientoLote(DataTable dtMovimientosDet)
        {
            // Either the whole table is written and committed or, on an exception, rolled back
            // with its message returned.
            Transaccion = CrearTransaccion();
            try
            {
                Grabar(dtMovimientosDet);
                Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                if (Transaccion != null)
                    Transaccion.Rollback();
                return ex.Message;
            }
        }

        /// <summary>
        /// Closes a checked order as ModificarTraspaso does a transfer: header, lines and control through LG_modificarTabla,
        /// the EASY order through LD_EASY.ModificarOrdenPedido, the commit only when both answer "OK".
        /// </summary>
        public string ModificarPedido(DataTable dtTraspasoCab, DataTable dtTraspasoDet, DataTable dtControlTraspaso, DataTable dtOrdenPedido, DataTable dtOrdenPedidoDetalle)
        {
            // The transaction is opened here and ended by CerrarPedido, which commits or rolls
            // back on its own.
            Transaccion = CrearTransaccion();
            try
            {
                return CerrarPedido(dtTraspasoCab, dtTraspasoDet, dtControlTraspaso, dtOrdenPedido, dtOrdenPedidoDetalle);
            }
            catch (Exception ex)
            {
                if (Transaccion != null)
                    Transaccion.Rollback();
                return ex.Message;
            }
        }

        /// <summary>
        /// As the 5-table form, after marking the order's PICKING rows closed on this machine for the header's user
        /// (PC_USUD) and writing the picking incentive rows: Accion "A" updates the certification data of a row, any other
        /// inserts it, with the picker and picking date taken from PICKING when the order has a picking row.
        /// </summary>
        public string ModificarPedido(DataTable dtTraspasoCab, DataTable dtTraspasoDet, DataTable dtControlTraspaso, DataTable dtOrdenPedido,
            DataTable dtOrdenPedidoDetalle, DataTable dtIncentivosPicking)
        {
            Transaccion = CrearTransaccion();
            try
            {
                if (dtTraspasoCab != null && dtTraspasoCab.Rows.Count > 0)
                {
                    // Marks the order's PICKING rows of type 'P' closed ('C') with this machine's
                    // IP and the header's PC_USUD, inside the open transaction.
                    ComandoUpdate = CrearComando("update PICKING set pkg_estado_apertura='C', pkg_ip_maquina=@ip, pkg_usuario_apertura=@usuario where P_FOL=@folio and P_TIPO='P'", CommandType.Text);
                    // The IP comes from a separate LD_Traspasos instance built with its own App
                    // and Clave pair.
                    ComandoUpdate.Parameters.Add(new SqlParameter("@ip", new LD_Traspasos("PLBODEGA", "BODCONPL").ipLocalMachine()));
                    ComandoUpdate.Parameters.Add(new SqlParameter("@usuario", dtTraspasoCab.Rows[0]["PC_USUD"].ToString()));
                    ComandoUpdate.Parameters.Add(new SqlParameter("@folio", dtTraspasoCab.Rows[0]["PC_COD"].ToString()));
                    EjecutarNoQuery(ComandoUpdate);
                }

                // The picker and picking date are looked up once, from the movement of the first
                // incentive row, and copied to every row, so all rows take the data of that
                // movement.
                if (dtIncentivosPicking.Rows.Count > 0)
                {
                    ComandoSelect = CrearComando("SELECT * FROM dbo.PICKING AS p WITH(NOLOCK) WHERE p.P_FOL=@folio AND p.P_TIPO=@tipo", CommandType.Text);
                    ComandoSelect.Parameters.Add(new SqlParameter("@folio", dtIncentivosPicking.Rows[0]["pip_numero_movimiento"].ToString()));
                    ComandoSelect.Parameters.Add(new SqlParameter("@tipo", dtIncentivosPicking.Rows[0]["pip_tipo_movimiento"].ToString()));
                    DataTable dtPicking = new DataTable();
                    Recuperar(dtPicking);
                    // Without a PICKING row the incentive rows keep the picker and date they came
                    // with.
                    if (dtPicking.Rows.Count > 0)
                        foreach (DataRow fila in dtIncentivosPicking.Rows)
                        {
                            fila["pip_usuario_picking"] = dtPicking.Rows[0]["US_LOGIN"].ToString();
                            fila["pip_fecha_picking"] = dtPicking.Rows[0]["P_FECHAINI"].ToString();
                        }
                }
                // All eleven columns are sent on both paths; the UPDATE uses four as its key and
                // five as new values, leaving pip_usuario_picking and pip_fecha_picking as they
                // were.
                string[] columnas = { "pip_numero_movimiento", "pip_tipo_movimiento", "pip_codigo_articulo", "pip_codigo_barra_articulo", "pip_usuario_picking",
                                      "pip_usuario_certificado", "pip_fecha_picking", "pip_fecha_certificado", "pip_error_articulos_mas", "pip_error_no_articulos", "pip_total_errores" };
                foreach (DataRow fila in dtIncentivosPicking.Rows)
                {
                    // SET LANGUAGE english runs in the same batch, so the date strings are read
                    // with English date settings whatever the login's language.
                    IDbCommand comando = CrearComando(fila["Accion"].ToString() == "A"
                        ? "SET LANGUAGE english UPDATE dbo.PL_IncentivosPicking SET pip_usuario_certificado=@pip_usuario_certificado, pip_fecha_certificado=@pip_fecha_certificado, " +
                          "pip_error_articulos_mas=@pip_error_articulos_mas, pip_error_no_articulos=@pip_error_no_articulos, pip_total_errores=@pip_total_errores " +
                          "WHERE pip_numero_movimiento=@pip_numero_movimiento AND pip_tipo_movimiento=@pip_tipo_movimiento " +
                          "AND pip_codigo_articulo=@pip_codigo_articulo AND pip_codigo_barra_articulo=@pip_codigo_barra_articulo"
                        : "SET LANGUAGE english INSERT INTO dbo.PL_IncentivosPicking (" + string.Join(",", columnas) + ") VALUES (@" + string.Join(",@", columnas) + ")", CommandType.Text);
                    // Values go as strings; a DBNull becomes "" through ToString.
                    foreach (string columna in columnas)
                        comando.Parameters.Add(new SqlParameter("@" + columna, fila[columna].ToString()));
                    EjecutarNoQuery(comando);
                }

                // Called last so the PL tables and the EASY order close after the picking and
                // incentive writes, all under one commit.
                return CerrarPedido(dtTraspasoCab, dtTraspasoDet, dtControlTraspaso, dtOrdenPedido, dtOrdenPedidoDetalle);
            }
            catch (Exception ex)
            {
                if (Transaccion != null)
                    Transaccion.Rollback();
                return ex.Message;
            }
        }

        /// <summary>Ends the open transaction of a close: PL tables, then the EASY order, commit on "OK" of both.</summary>
        private string CerrarPedido(DataTable dtPedidoCab, DataTable dtPedidoDet, DataTable dtControlPedido, DataTable dtOrdenPedido, DataTable dtOrdenPedidoDetalle)
        {
            // Lines are written before the header here, the reverse of GuardarPedido, then the
            // control rows.
            string mensaje = ModificarTablas(dtPedidoDet, dtPedidoCab, dtControlPedido);
            if (mensaje.Equals("OK"))
                mensaje = new LD_EASY("PLBODEGA", "BODCONEASY").ModificarOrdenPedido(dtOrdenPedido, dtOrdenPedidoDetalle);
            if (!mensaje.Equals("OK"))
            {
                Transaccion.Rollback();
                return mensaje;
            }
            Transaccion.Commit();
            return "OK";
        }

        /// <summary>Applies the changed rows of the tables, in order, through LG_modificarTabla; "OK" or the first error.</summary>
        private string ModificarTablas(params DataTable[] tablas)
        {
            // Copies leave the callers' tables outside this DataSet; the order of the arguments
            // decides the order of the LG_modificarTabla calls.
            DataSet dsPL = new DataSet("pl");
            foreach (DataTable tabla in tablas)
                dsPL.Tables.Add(tabla.Copy());
            object[] listaProcedimientos = ln_procesos.TablasProcedure_List(dsPL);
            if (listaProcedimientos.Length != 2)
                return listaProcedimientos[0].ToString();
            List<string> listaDatosXML = (List<string>)listaProcedimientos[0];
            List<string> listaNombreTablas = (List<string>)listaProcedimientos[1];
            for (int i = 0; i < listaDatosXML.Count; i++)
            {
                // Blank XML entries are skipped without a call to the procedure.
                if (listaDatosXML[i].Trim().Equals(""))
                    continue;
                // Each call passes one table's XML and its name; the procedure's scalar answer is
                // read as the status text.
                IDbCommand cmd = CrearComando("EXECUTE LG_modificarTabla @xml1, @tabla1", CommandType.Text);
                cmd.Parameters.Add(new SqlParameter("@xml1", listaDatosXML[i]));
                cmd.Parameters.Add(new SqlParameter("@tabla1", listaNombreTablas[i]));
                // The first answer other than "OK" stops the loop and is returned; tables already
                // sent stay in the open transaction for the caller to roll back.
                string mensaje = EjecutarEscalar(cmd).ToString();
                if (!mensaje.Equals("OK"))
                    return mensaje;
            }
            return "OK";
        }
        #endregion
    }
}
