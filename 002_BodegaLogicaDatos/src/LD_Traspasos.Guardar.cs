/*
 * Reads and writes warehouse transfer records (TRASPASOCAB/TRASPASODET) and related order tables
 * through the data access members inherited from ADGenerico.
 * TraspasosPuntualSiguientesUsuarioExpress builds one T-SQL text from its arguments and fills a
 * DataTable through ComandoSelect and Recuperar. GuardarTraspaso, GuardarOrden and
 * ModificarTraspaso share one pattern: open the Transaccion member, put copies of the tables into
 * a DataSet, have ln_procesos.TablasProcedure_List turn it into parallel lists of XML and table
 * names, run each pair through the stored procedure LG_modificarTabla, and commit only if every
 * call returns "OK". Every one of these methods reports its outcome as a string ("OK" or an error
 * text) instead of throwing. setGuardarTablasMasivamente works apart from Transaccion, on its own
 * SqlConnection, to bulk-update lot data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using EasySoft.LogicaDatos;
using System.Data;

namespace Bodega.LogicaDatos
{
    /// <summary>
    /// Clase que controla los datos relacionados con la entidad de traspasos
    /// </summary>
    public partial class LD_Traspasos : ADGenerico
    {
        #region Metodos




        #endregion
        #region Metodos Bodega

        /// <summary>
        /// Metodo que obtiene los siguientes traspasos a preparar
        /// </summary>
        public DataTable TraspasosPuntualSiguientesUsuarioExpress(string numeropedidos, string pasillo, string estanteini, string estantefin, string nArticulos, string nItems)
        {
            // Stays empty only until one of the two branches below assigns the final query text.
            string sql = "";

            // A count of zero or less, or a null string, which Convert.ToInt32 turns into 0, leads
            // to the else branch. That branch returns no rows but the same column names. A text
            // that is not a number throws FormatException here, before any query exists.
            if (Convert.ToInt32(numeropedidos) > 0)
            {
                if (pasillo.Contains("|"))
                    pasillo = pasillo.Replace("|", "','");

                // The three limits are parsed and printed again with the invariant culture, so
                // only the re-formatted number is joined into the SQL text. For example "007"
                // becomes "7", and a decimal always uses a dot whatever the thread culture is.
                numeropedidos = Convert.ToInt32(numeropedidos).ToString(CultureInfo.InvariantCulture);
                nArticulos = Convert.ToDecimal(nArticulos, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                // The query below is a CTE of four TOP-limited branches over active ('A'),
                // unconfirmed ('N') transfers of origin 'PP' issued within the last 15 days.
                // Movement types listed as active 'PF' rows in PL_PAR_AmbienteEmpresa are
                // excluded. Each branch groups one row per folio and movement, with the quantity
                // sum and the line count kept by HAVING to the nArticulos and nItems limits. The
                // outer SELECT DISTINCT takes the first numeropedidos rows by orden.
                nItems = Convert.ToDecimal(nItems, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

                //agregados validaciones de total articulos en peso y cantidad de items que se desea recuperar
                sql = "WITH siguientestraspasos AS ( "
                    + "SELECT * FROM (select  top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV, ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO, hd.loc_orden_picking as orden,TR_PRIORIDAD  ,sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems"
                    + "\tFROM dbo.TRASPASOCAB tc WITH(NOLOCK) "
                    + "INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV "
                    + "INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod "
                    + "LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id "
                    + "WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N' "

                    + " and TR_TIPOORG in ('PP') "//el PP que sea pirmero

                    + "AND tc.TR_FECEM>= GETDATE()-15 "//validando para se utilizen solo los pedidos y que se creen solo 15 dias 

                    + "AND (      hd.hora_picking >=        CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE())) ELSE CONVERT(VARCHAR,datepart(hour,GETDATE())) END      +':'       + CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(minute,GETDATE())) ELSE CONVERT(VARCHAR,datepart(minute,GETDATE())) END ) "//parte de la hora para que se siga reciviendo ordenes siguientes 
                    + " and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF')"
                    + "AND dbo.LG_entrega_transporte(hd.id) = 1 "//validar que si se entrega a tiempo
                    + "group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,TR_PRIORIDAD,hd.loc_orden_picking " //agrupando por cada grupo
                    + " having sum(td.trd_cand)<=" + nArticulos + " and count(td.PR_COD)<=" + nItems
                    + " ORDER BY hd.loc_orden_picking) t1 " //lo ordeno por el atributo ORDEN
                    + " UNION "
                    + "SELECT * FROM (select  top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO, isnull(dbo.FN_PL_ObtenerPrioridadPicking(hd.id),99999) as orden, TR_PRIORIDAD ,sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems "
                    + " FROM dbo.TRASPASOCAB tc WITH(NOLOCK) INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N' "
                    + " and TR_TIPOORG in ('PP') "//el PP que sea pirmero
                    + "AND tc.TR_FECEM>= GETDATE()-15 "//validando para se utilizen solo los pedidos y que se creen solo 15 dias 
                    + " AND tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF')"
                    + "and (hd.hora_picking <="
	                    +"CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE())) ELSE CONVERT(VARCHAR,datepart(hour,GETDATE())) END      +':'       + CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(minute,GETDATE())) ELSE CONVERT(VARCHAR,datepart(minute,GETDATE())) END "
                    +") "//parte de la hora para que se siga reciviendo ordenes anteriores 
                    +"AND dbo.LG_entrega_transporte(hd.id) = 1 "//validar que si se entrega a tiempo
                    + "group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,hd.id,TR_PRIORIDAD "
                    + " having sum(td.trd_cand)<=" + nArticulos + " and count(td.PR_COD)<=" + nItems + " ORDER BY orden) t2 " //lo ordeno por el atributo ORDEN
                    + " UNION "
                    + "SELECT * FROM (select  top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO, isnull(dbo.FN_PL_ObtenerPrioridadPicking(hd.id),99999) as orden, TR_PRIORIDAD ,sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems " 
                    + " FROM dbo.TRASPASOCAB tc WITH(NOLOCK) INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N' "
                    + " and TR_TIPOORG in ('PP') "//el PP que sea pirmero
                    + "AND tc.TR_FECEM>= GETDATE()-15 "//validando para se utilizen solo los pedidos y que se creen solo 15 dias 
                    + " and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF')" 
                    + "AND dbo.LG_entrega_transporte(hd.id) = 0 "//validar que si o se entrega a tiempo
                    + "group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,hd.id,TR_PRIORIDAD "
                    + " having sum(td.trd_cand)<=" + nArticulos + " and count(td.PR_COD)<=" + nItems + " ORDER BY orden) t3 " //lo ordeno por el atributo ORDEN
                    + "UNION "
                    + "SELECT * FROM (select  top " + numeropedidos + " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO, 0 as orden,TR_PRIORIDAD  ,sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems "
                    + "FROM dbo.TRASPASOCAB tc WITH(NOLOCK) INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N' "
                    + "and TR_TIPOORG  in ('PP') "//el PP que sea pirmero
                    + "AND tc.TR_FECEM>= GETDATE()-15 "//validando para se utilizen solo los pedidos y que se creen solo 15 dias 
                    + " and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF')" + "AND TR_PRIORIDAD IN (0,1) "
                    + "group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,TR_PRIORIDAD " //agrupando por cada grupo
                    + " having sum(td.trd_cand)<=" + nArticulos + " and count(td.PR_COD)<=" + nItems + " ORDER BY TR_PRIORIDAD) t4 "
                    + ") "
                    + "SELECT DISTINCT top " + numeropedidos + " * FROM siguientestraspasos WITH(NOLOCK) ORDER BY orden";
            }
            else
            {
                // TOP 0 keeps the column list of the main query (TR_FOL, TR_TIPOMOV, HORAPEDIDO,
                // HORADESPACHO, orden, TR_PRIORIDAD, CantidadItems, numItems). Callers can
                // therefore read the same schema even when no transfers are requested.
                sql = "select Top 0 tc.TR_FOL,tc.TR_TIPOMOV, '' AS HORAPEDIDO,'' as HORADESPACHO, 1 as orden,TR_PRIORIDAD  ,0 as CantidadItems,0 as numItems"
                        + "\tFROM dbo.TRASPASOCAB tc WITH(NOLOCK) ";
            }

            // ComandoSelect is assigned before Recuperar is called. The table handed to Recuperar,
            // named TRASPASOUSUARIO, is the one returned.
            ComandoSelect = base.CrearComando(sql);
            // The four branches differ as follows. t1 keeps transfers whose picking hour is at or
            // after the current time and whose LG_entrega_transporte is 1, ordered by
            // loc_orden_picking. t2 keeps those at or before now, with orden taken from
            // FN_PL_ObtenerPrioridadPicking or 99999. t3 keeps those whose LG_entrega_transporte
            // is 0. t4 keeps priorities 0 and 1 with orden fixed at 0, so they sort first.
            DataTable dtResult = new DataTable("TRASPASOUSUARIO");

            // The time filters build the current time as zero-padded "HH:MM", for example 9:05
            // gives "09:05", and compare it as text with hora_picking. This orders correctly only
            // when hora_picking is stored in the same padded form. Rows with no localidad fail
            // that comparison, so '23:59' from ISNULL can only appear through t3 or t4.
            Recuperar(dtResult);

            return dtResult;
        }
        /// <summary>
        /// Runs the saves in a fixed order: dtUsuario and dtArticulos through Grabar, then new ids
        /// for locations, barcodes and inventory from counter rows, then the transfer, control and
        /// counter tables through LG_modificarTabla, then the purchase order tables through
        /// LD_EASY. It returns "OK" after the single commit, or the first error text after a
        /// rollback.
        /// </summary>
        public string GuardarTraspaso(DataTable dtTraspasoCab, DataTable dtTraspasoDet, DataTable dtUsuario,
                DataTable dtArticulos, DataTable dtUbicacion, DataTable dtCodigoBarra, DataTable dtInventario,
               DataTable dtContadores, DataTable dtControlTraspaso, DataTable dtOrdenCompra, DataTable dtOrdenCompraDet)
        {
            DataRow drTraspasoDet = null; ;
            // Every early return and the catch below roll this transaction back before returning,
            // so partial writes are undone.
            Transaccion = CrearTransaccion();

            try
            {
                #region Obtener datos de ubicaciones, id, codigo barra, inventario
                // A null or empty table is skipped, so callers pass only the groups that have
                // something to write.
                if (dtUsuario != null && dtUsuario.Rows.Count > 0)
                    Grabar(dtUsuario);

                if (dtArticulos != null && dtArticulos.Rows.Count > 0)
                    Grabar(dtArticulos);

                #region Insertar dtUbicacion
                if (dtUbicacion != null && dtUbicacion.Rows.Count > 0)
                {
                    // Rows.Find with a two-value key requires dtContadores to have a two-column
                    // primary key. Without one it throws MissingPrimaryKeyException, which the
                    // outer catch turns into a rolled-back error message.
                    DataRow drContadores = dtContadores.Rows.Find(new Object[] { "UBICACION", "UBICACION" });

                    if (drContadores != null)
                    {
                        foreach (DataRow drUbicacion in dtUbicacion.Rows)
                        {
                            // The counter is advanced in memory once per row. With contador 100
                            // and three locations, the rows get 101, 102 and 103, and the counter
                            // row ends at 103. The counter row itself is written later, when
                            // dtContadores goes through LG_modificarTabla.
                            drContadores["contador"] = Convert.ToInt32(drContadores["contador"]) + 1;
                            drUbicacion["UB_ID"] = drContadores["contador"];

                            //Actualizar codigo de ubicacion para la tabla TraspasoDet
                            drTraspasoDet = dtTraspasoDet.Select("pr_cod = '" + drUbicacion["pr_cod"] + "'")[0];
                            // Only the first detail row with the same pr_cod receives the new
                            // UB_ID. If no detail row matches, indexing [0] throws
                            // IndexOutOfRangeException and the whole save is rolled back by the
                            // catch.
                            drTraspasoDet["UB_ID"] = drUbicacion["UB_ID"];
                        }

                        // Grabar runs only after all UB_IDs are assigned, so the saved rows carry
                        // the new ids.
                        Grabar(dtUbicacion);
                    }
                    else
                    {
                        // Without the UBICACION counter row no ids can be assigned, so nothing
                        // more is written.
                        if (Transaccion != null)
                            Transaccion.Rollback();
                        return "Error al recuperar el contador de las ubicaciones";
                    }

                }
                #endregion

                #region Insertar codigoBarra
                if (dtCodigoBarra != null && dtCodigoBarra.Rows.Count > 0)
                {
                    DataRow drContadores = dtContadores.Rows.Find(new Object[] { "ARTCODB", "ARTCODB" });

                    if (drContadores != null)
                    {
                        foreach (DataRow drCodigoBarra in dtCodigoBarra.Rows)
                        {
                            // This uses the same per-row increment as the locations, but with the
                            // ARTCODB counter, and writes the value into AC_COD.
                            drContadores["contador"] = Convert.ToInt32(drContadores["contador"]) + 1;
                            drCodigoBarra["AC_COD"] = drContadores["contador"];
                        }

                        Grabar(dtCodigoBarra);
                    }
                    else
                    {
                        if (Transaccion != null)
                            Transaccion.Rollback();
                        return "Error al recuperar el contador del codigo de barras";
                    }

                }
                #endregion

                #region Insertar Inventario
                if (dtInventario != null && dtInventario.Rows.Count > 0)
                {
                    // Inventory rows resolve UB_ID from the location rows numbered above. This
                    // reads dtUbicacion directly, so a null dtUbicacion with inventory present
                    // throws NullReferenceException and the save is rolled back.
                    DataTable dtAuxUbicacion = dtUbicacion.DefaultView.ToTable();
                    DataRow[] drUbicacion = null;
                    DataRow drContadores = dtContadores.Rows.Find(new Object[] { "INVENTARIO", "INVENTARIO" });

                    if (drContadores != null)
                    {
                        foreach (DataRow drInventario in dtInventario.Rows)
                        {
                            drContadores["contador"] = Convert.ToInt32(drContadores["contador"]) + 1;
                            drInventario["INV_COD"] = drContadores["contador"];

                            drUbicacion = dtAuxUbicacion.Select("pr_cod = '" + drInventario["pr_cod"] + "'");
                            // Each inventory row takes the UB_ID of the first location row with
                            // the same pr_cod. A product with no location row makes the [0] index
                            // throw.
                            drInventario["UB_ID"] = drUbicacion[0]["UB_ID"];
                        }

                        Grabar(dtInventario);
                    }
                    else
                    {
                        if (Transaccion != null)
                            Transaccion.Rollback();
                        return "Error al recuperar el contador del inventario";
                    }

                }
                #endregion

                #endregion

                #region Guardar Modificar TraspasoCab

                string mensajeError = "";
                string nombreTablaError = "";
                string consultaSQL = "";

                //Asginar unicos registros a modificar
                consultaSQL = "EXECUTE LG_modificarTabla @xml1, @tabla1";

                string datosXML = "";
                string nombreTabla = "";

                // Copies are added because a DataTable can belong to only one DataSet at a time.
                // Adding a table that already has one throws ArgumentException.
                DataSet dsPL = new DataSet("tablas");

                dsPL.Tables.Add(dtTraspasoCab.Copy());
                dsPL.Tables.Add(dtTraspasoDet.Copy());
                dsPL.Tables.Add(dtControlTraspaso.Copy());
                // The rename is applied to the caller's table before copying, so both the original
                // and the copy are named CONTADORES afterwards.
                dtContadores.TableName = "CONTADORES";
                dsPL.Tables.Add(dtContadores.Copy());

                // When the result has two elements, element 0 is the list of XML texts and element
                // 1 the list of table names, matched by index. Any other length is treated as a
                // failure whose element 0 holds the message.
                object[] listaProcedimientos = ln_procesos.TablasProcedure_List(dsPL);

                if (listaProcedimientos.Length == 2)
                {
                    string unicoComandoSQL = consultaSQL;

                    List<string> listaDatosXML = (List<string>)listaProcedimientos[0];
                    List<string> listaNombreTablas = (List<string>)listaProcedimientos[1];

                    //Pasar a la Base de Datos Easy

                    for (int i = 0; i < listaDatosXML.Count; i++)
                    {
                        consultaSQL = unicoComandoSQL;
                        datosXML = listaDatosXML[i];

                        // An empty XML entry means that table has nothing to write, so no
                        // procedure call is made for it.
                        if (!datosXML.Trim().Equals(""))
                        {
                            nombreTabla = listaNombreTablas[i];
                            nombreTablaError = nombreTabla;

                            IDbCommand cmd = CrearComando(consultaSQL, System.Data.CommandType.Text);
                            AgregarParametro(cmd, "@xml1", datosXML);
                            AgregarParametro(cmd, "@tabla1", nombreTabla);
                            // LG_modificarTabla must return the scalar text "OK". Any other text
                            // rolls back everything written so far in this method and becomes the
                            // return value.
                            mensajeError = EjecutarEscalar(cmd).ToString();

                            if (!mensajeError.ToString().Equals("OK"))
                            {
                                Transaccion.Rollback();
                                return mensajeError.ToString();
                            }
                        }
                    }
                    // LD_EASY is built with two fixed arguments and gets the two order tables
                    // through the same list conversion. This method's transaction is committed
                    // only if LD_EASY's modificar_procedimiento reports "OK".
                    LD_EASY easy = new LD_EASY("PLBODEGA", "BODCONEASY");
                    DataSet dsEasy = new DataSet("Easy");

                    dsEasy.Tables.Add(dtOrdenCompra.Copy());
                    dsEasy.Tables.Add(dtOrdenCompraDet.Copy());
                    listaProcedimientos = ln_procesos.TablasProcedure_List(dsEasy);
                    if (listaProcedimientos.Length == 2)
                    {
                        mensajeError = easy.modificar_procedimiento((List<string>)listaProcedimientos[0], (List<string>)listaProcedimientos[1]);
                        if (mensajeError.Equals("OK"))
                        {

                            // This is the only commit: everything before it stays pending in
                            // Transaccion until all the steps above have returned "OK".
                            Transaccion.Commit();
                            return "OK";
                        }
                        else
                        {
                            if (Transaccion != null)
                                Transaccion.Rollback();
                            return mensajeError;
                        }
                    }
                    else
                    {
                        if (Transaccion != null)
                            Transaccion.Rollback();
                        // A bad conversion of the order tables still rolls back the transfer
                        // writes already executed above.
                        return listaProcedimientos[0].ToString();
                    }
                }
                else
                {
                    if (Transaccion != null)
                        Transaccion.Rollback();
                    // Element 0 of the list result is returned as the error text when the
                    // conversion did not produce the two lists.
                    return listaProcedimientos[0].ToString();
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any exception, including the missing-key and index errors noted above, ends in a
                // rollback. Only the message text is returned.
                if (Transaccion != null)
                    Transaccion.Rollback();
                return ex.Message;
            }
        }

        /// <summary>
        /// Uses the same write pipeline as GuardarTraspaso without Grabar or counters. The order
        /// header and detail go through LG_modificarTabla in this transaction, then the consumption
        /// tables go through LD_EASY, and the commit happens only when both report "OK".
        /// </summary>
        public string GuardarOrden(DataTable dtOrdenCab, DataTable dtOrdenDet, DataTable dtOrdenConsumo, DataTable dtOrdenConsumoDet)
        {
            DataRow drTraspasoDet = null; ;
            Transaccion = CrearTransaccion();

            try
            {
                string mensajeError = "";
                string nombreTablaError = "";
                string consultaSQL = "";

                //Asginar unicos registros a modificar
                consultaSQL = "EXECUTE LG_modificarTabla @xml1, @tabla1";

                string datosXML = "";
                string nombreTabla = "";

                DataSet dsPL = new DataSet("tablas");

                dsPL.Tables.Add(dtOrdenCab.Copy());
                dsPL.Tables.Add(dtOrdenDet.Copy());

                // The list result follows the same two-element contract as in GuardarTraspaso.
                object[] listaProcedimientos = ln_procesos.TablasProcedure_List(dsPL);

                if (listaProcedimientos.Length == 2)
                {
                    string unicoComandoSQL = consultaSQL;

                    List<string> listaDatosXML = (List<string>)listaProcedimientos[0];
                    List<string> listaNombreTablas = (List<string>)listaProcedimientos[1];

                    //Pasar a la Base de Datos Easy

                    for (int i = 0; i < listaDatosXML.Count; i++)
                    {
                        consultaSQL = unicoComandoSQL;
                        datosXML = listaDatosXML[i];

                        if (!datosXML.Trim().Equals(""))
                        {
                            nombreTabla = listaNombreTablas[i];
                            nombreTablaError = nombreTabla;

                            IDbCommand cmd = CrearComando(consultaSQL, System.Data.CommandType.Text);
                            AgregarParametro(cmd, "@xml1", datosXML);
                            AgregarParametro(cmd, "@tabla1", nombreTabla);
                            // The first result that is not "OK" rolls back the rows written by
                            // earlier iterations of this loop.
                            mensajeError = EjecutarEscalar(cmd).ToString();

                            if (!mensajeError.ToString().Equals("OK"))
                            {
                                Transaccion.Rollback();
                                return mensajeError.ToString();
                            }
                        }
                    }
                    LD_EASY easy = new LD_EASY("PLBODEGA", "BODCONEASY");
                    DataSet dsEasy = new DataSet("Easy");

                    dsEasy.Tables.Add(dtOrdenConsumo.Copy());
                    dsEasy.Tables.Add(dtOrdenConsumoDet.Copy());
                    listaProcedimientos = ln_procesos.TablasProcedure_List(dsEasy);
                    if (listaProcedimientos.Length == 2)
                    {
                        mensajeError = easy.modificar_procedimiento((List<string>)listaProcedimientos[0], (List<string>)listaProcedimientos[1]);
                        if (mensajeError.Equals("OK"))
                        {

                            // The order writes become permanent only here, after LD_EASY also
                            // returned "OK".
                            Transaccion.Commit();
                            return "OK";
                        }
                        else
                        {
                            if (Transaccion != null)
                                Transaccion.Rollback();
                            return mensajeError;
                        }
                    }
                    else
                    {
                        if (Transaccion != null)
                            Transaccion.Rollback();
                        return listaProcedimientos[0].ToString();
                    }
                }
                else
                {
                    if (Transaccion != null)
                        Transaccion.Rollback();
                    return listaProcedimientos[0].ToString();
                }
            }
            catch (Exception ex)
            {
                if (Transaccion != null)
                    Transaccion.Rollback();
                return ex.Message;
            }
        }

        /// <summary>
        /// Rewrites the transfer detail, header and control tables together with one purchase order
        /// header and its detail lines, all through LG_modificarTabla in one transaction. It
        /// returns "OK" or the first error text.
        /// </summary>
        public string ModificarTraspaso(DataTable dtTraspasoCab, DataTable dtTraspasoDet, DataTable dtControlTraspaso, DataTable dtOrdenCompra, DataTable dtOrdenCompraDetalle)
        {
            Transaccion = CrearTransaccion();

            try
            {
                LD_EASY easy = new LD_EASY("PLBODEGA", "BODCONEASY");

                StringBuilder sb_prcod = new StringBuilder();

                #region VALIDACION DE DETALLES SIN BODEGACION

                foreach (DataRow dr in dtTraspasoDet.Rows)
                {
                    if (Convert.ToInt32(dr["TRD_CANF"]) + Convert.ToInt32(dr["TRD_CANFF"]) > 0)
                        sb_prcod.Append("'" + dr["pr_cod"] + "',");
                }

                sb_prcod.Append("'ZZ'");

                #endregion

                #region EJECUCION del ModificarTraspaso

                DataTable dtprueba = new DataTable();
                DataTable dtprueba1 = new DataTable();

                // TOP 0 fetches no rows but gives empty tables with the database's column layout,
                // so the caller's rows can be copied in by position.
                ComandoSelect = CrearComando("SELECT TOP 0 * FROM dbo.PL_OrdenCompra_CAB (nolock)");
                Recuperar(dtprueba);

                ComandoSelect = CrearComando("SELECT TOP 0 * FROM dbo.PL_OrdenCompra_DET (nolock)");
                Recuperar(dtprueba1);
                // Naming the tables after the database tables gives TablasProcedure_List these
                // names for the converted data.
                dtprueba.TableName = "PL_OrdenCompra_CAB";
                dtprueba1.TableName = "PL_OrdenCompra_DET";

                // The header table is filled from the first row of dtOrdenCompraDetalle, and the
                // detail table below from the rows of dtOrdenCompra. Rows.Add with an ItemArray
                // needs the same column count and order as the fetched schema. An empty
                // dtOrdenCompraDetalle makes Rows[0] throw.
                dtprueba.Rows.Add(dtOrdenCompraDetalle.Rows[0].ItemArray);
                foreach (DataRow row in dtOrdenCompra.Rows)
                {
                    // SetAdded only works on an Unchanged row, which AcceptChanges ensures. This
                    // changes the row state of the caller's own rows as well.
                    row.AcceptChanges();
                    row.SetAdded();
                    dtprueba1.Rows.Add(row.ItemArray);
                }

                // Keys are set after the rows are added. Duplicate or null key values make the
                // assignment throw, and that is reported through the catch.
                dtprueba.PrimaryKey = new DataColumn[] { dtprueba.Columns["oc_numero_orden_compra"], dtprueba.Columns["oc_tipo"], dtprueba.Columns["oc_oficina_org"], dtprueba.Columns["oc_idbodega_org"] };
                dtprueba1.PrimaryKey = new DataColumn[] { dtprueba1.Columns["oc_numero_orden_compra"], dtprueba1.Columns["oc_compania"], dtprueba1.Columns["ocd_numero_item"], dtprueba1.Columns["ocd_codigo_producto"], dtprueba1.Columns["oc_tipo"], dtprueba1.Columns["oc_oficina_org"], dtprueba1.Columns["oc_idbodega_org"] };

                // Copies are added so the caller's tables and the schema tables are not attached
                // to this DataSet.
                DataSet dsPL = new DataSet("pl");
                dsPL.Tables.Add(dtTraspasoDet.Copy());
                dsPL.Tables.Add(dtTraspasoCab.Copy());
                dsPL.Tables.Add(dtControlTraspaso.Copy());
                dsPL.Tables.Add(dtprueba1.Copy());
                dsPL.Tables.Add(dtprueba.Copy());

                string mensajeError1 = "";
                string nombreTablaError = "";

                string consultaSQL = "";
                //Asginar unicos registros a modificar
                consultaSQL = "EXECUTE LG_modificarTabla @xml1, @tabla1";

                string datosXML = "";
                string nombreTabla = "";

                object[] listaProcedimientos = ln_procesos.TablasProcedure_List(dsPL);

                if (listaProcedimientos.Length == 2)
                {
                    string unicoComandoSQL = consultaSQL;

                    List<string> listaDatosXML = (List<string>)listaProcedimientos[0];
                    List<string> listaNombreTablas = (List<string>)listaProcedimientos[1];

                    //Pasar a la Base de Datos Easy

                    for (int i = 0; i < listaDatosXML.Count; i++)
                    {
                        consultaSQL = unicoComandoSQL;
                        datosXML = listaDatosXML[i];
                        nombreTabla = listaNombreTablas[i];
                        nombreTablaError = nombreTabla;

                        if (!datosXML.Trim().Equals(""))
                        {
                            IDbCommand cmd = CrearComando(consultaSQL);
                            AgregarParametro(cmd, "@xml1", datosXML);
                            AgregarParametro(cmd, "@tabla1", nombreTabla);
                            // Unlike the other save methods, the table name is read before the
                            // empty-XML check, but the call is still skipped for empty XML.
                            mensajeError1 = EjecutarEscalar(cmd).ToString();

                            if (!mensajeError1.ToString().Equals("OK"))
                            {
                                Transaccion.Rollback();
                                return mensajeError1.ToString();
                            }
                        }
                    }

                    // A single commit covers every pair executed in the loop above.
                    Transaccion.Commit();
                    return "OK";
                }

                #endregion
                // This is reached only when the list conversion did not return two lists. Element
                // 0 then carries the message.
                if (Transaccion != null)
                    Transaccion.Rollback();
                return listaProcedimientos[0].ToString();
            }
            catch (Exception ex)
            {
                if (Transaccion != null)
                    Transaccion.Rollback();
                return ex.Message;
            }
        }

        //PROCEDIMIENTO QUE OBTIENE TODOS PARAMETROS A POSTEAR
        public string modificar_procedimiento(List<string> listaxml, List<string> listatablas)
        {
            // Runs each XML/table pair, matched by index, through LG_modificarTabla in a
            // transaction of its own and commits after the last one. With empty lists nothing is
            // executed and "INICIALIZADO" is returned after the commit. On an exception the return
            // value is the current table name, a dash and the message, for example "T-message".
            string consql = "";
            string nomtabla = "";
            Transaccion = CrearTransaccion();

            try
            {
                Object res = "INICIALIZADO";
                consql = "EXECUTE LG_modificarTabla @xml1, @tabla1";

                string xml = "";
                string tabla = "";
                string sqldatos = consql;

                for (int i = 0; i < listaxml.Count; i++)
                {
                    consql = sqldatos;
                    xml = listaxml[i];
                    tabla = listatablas[i];
                    nomtabla = tabla;
                    IDbCommand cmd = CrearComando(consql);
                    AgregarParametro(cmd, "@xml1", xml);
                    AgregarParametro(cmd, "@tabla1", tabla);
                    res = EjecutarEscalar(cmd);
                    // A result other than "OK" stops the loop and rolls back the pairs already
                    // written.
                    if (!res.ToString().Equals("OK"))
                    {
                        Transaccion.Rollback();
                        return res.ToString();
                    }
                }
                Transaccion.Commit();

                // After a full run this is the last procedure result, which the check above
                // guarantees is "OK".
                return res.ToString();
            }
            catch (Exception e)
            {
                if (Transaccion != null)
                    Transaccion.Rollback();
                return nomtabla + "-" + e.Message;
            }
        }

        private void AgregarParametro(IDbCommand cmd, string nombre, string valor)
        {
            // Values are sent as DbType.String, and a null value is sent as DBNull.Value rather
            // than left unset.
            IDbDataParameter parametro = cmd.CreateParameter();
            parametro.ParameterName = nombre;
            parametro.DbType = DbType.String;
            parametro.Value = (object)valor ?? DBNull.Value;
            cmd.Parameters.Add(parametro);
        }

        #endregion

        /// <summary>
        /// Bulk-loads lot data into a temporary table and copies it into TRASPASODET with one
        /// UPDATE. The connection is built from the settings into the strConexion member, so the
        /// new value stays on the instance after the call. It does not use Transaccion, so this
        /// work is not rolled back with the other save methods.
        /// </summary>
        public string setGuardarTablasMasivamente(DataTable dtTraspasoDet)
        {
            strConexion = "Data Source=@SERVER;Initial Catalog=@BDD;User=@USER;Password=@PASSWORD";
            strConexion = strConexion.Replace("@SERVER", Properties.Settings.Default.ServidorSqlBodega);
            strConexion = strConexion.Replace("@USER", Properties.Settings.Default.UsuarioSqlBodega);
            strConexion = strConexion.Replace("@PASSWORD", Properties.Settings.Default.ClaveSqlBodega);
            strConexion = strConexion.Replace("@BDD", "Tranporte");

            // The temporary table lives in this connection's session, so the create, the bulk copy
            // and the update must all run on this same open connection.
            System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(strConexion);
            using (System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand("", con))
            {
                try
                {
                    con.Open();
                    // With no column mappings, SqlBulkCopy matches columns by position.
                    // dtTraspasoDet's columns must therefore come in this order and convert to
                    // these types.
                    command.CommandText = "CREATE TABLE #TmpTable(" +
               "numero_orden_compra NVARCHAR(50)," +
               "codigo_producto NVARCHAR(50)," +
               "TRD_LOTE NVARCHAR(50)," +
               "TRD_FECHA_CAD nvarchar(12)," +
               "TRD_REG_SANITARIO NVARCHAR(50)," +
               "TRD_FECHA_ELAB NVARCHAR(12))";


                    command.ExecuteNonQuery();

                    using (System.Data.SqlClient.SqlBulkCopy sqlBulkCopy = new System.Data.SqlClient.SqlBulkCopy(con))
                    {
                        // The bulk copy may run for up to 660 seconds, and the update below for
                        // 300.
                        sqlBulkCopy.BulkCopyTimeout = 660;
                        sqlBulkCopy.DestinationTableName = "#TmpTable";
                        sqlBulkCopy.WriteToServer(dtTraspasoDet);
                        sqlBulkCopy.Close();
                    }

                    command.CommandTimeout = 300;

                    // The UPDATE matches tr_fol to numero_orden_compra and pr_cod to
                    // codigo_producto. Every detail row of the same folio and product receives the
                    // same lot, dates and registry values. The COLLATE clause makes the join
                    // compare the temp-table text with a stated collation. The temp table is
                    // dropped in the same batch.
                    command.CommandText = "update td set TRD_LOTE = lot.TRD_LOTE, TRD_FECHA_CAD = lot.TRD_FECHA_CAD , TRD_REG_SANITARIO= lot.TRD_REG_SANITARIO,TRD_FECHA_ELAB = lot.TRD_FECHA_ELAB " +
                        "   from [TRANPORTE].[DBO].TRASPASODET td(nolock) " +
                         " inner join #TmpTable lot (nolock)  on td.tr_fol = lot.numero_orden_compra and td.pr_cod = lot.codigo_producto collate SQL_Latin1_General_CP1_CI_AS ; DROP TABLE #TmpTable;";
                    command.ExecuteNonQuery();



                }
                catch (Exception)
                {
                    // Any failure is reduced to "FALSE" with no detail, and the finally block
                    // still closes the connection.
                    return "FALSE";
                }
                finally
                {
                    con.Close();
                }

                // This is reached only after both the table creation and the update batch ran
                // without an exception.
                return "OK";

            }
        }
    }
}
