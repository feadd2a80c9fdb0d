/*
 * Saves the certification of a transfer or a consumption order inside one transaction. It marks
 * the matching PICKING row as closed and writes incentive and impulsion rows with parameterized
 * SQL. It then packs the input tables and rebuilt order header and detail tables into a DataSet
 * and hands it to ln_procesos.TablasProcedure_List, whose XML strings are run one by one through
 * LG_modificarTabla. ModificarTraspaso and ModificarOrden follow the same steps on different
 * tables, while ModificarPedidoTraspasoM only closes a certification row or saves a header. Each
 * public method returns "OK" after Commit, or an error text after Rollback. The shared fields
 * Transaccion, ComandoSelect, ComandoUpdate and ComandoInsert are reassigned at each step, so each
 * command is built and run before the next step replaces it.
 */
using System;
using System.Data;
using EasySoft.LogicaDatos;
using System.Collections.Generic;

//Using agregados
using System.Data.SqlClient;
using System.Text;
using System.Net.Sockets;
using Registro_EventLog;

namespace Bodega.LogicaDatos
{ 
    public partial class LD_Traspasos : ADGenerico
    {
        /// <summary>
        /// Adds a named parameter to comando, sending DBNull.Value when valor is null. Every caller
        /// in this class passes the result of ToString(), which is never null, so a DBNull column
        /// reaches the server as an empty string rather than NULL.
        /// </summary>
        private static void AgregarParametro(IDbCommand comando, string nombre, object valor)
        {
            IDbDataParameter parametro = comando.CreateParameter();
            parametro.ParameterName = nombre;
            parametro.Value = valor ?? DBNull.Value;
            comando.Parameters.Add(parametro);
        }

        /// <summary>
        /// Returns "OK" only when the picking update, the incentive and impulsion writes and every
        /// LG_modificarTabla call succeed. Otherwise it rolls back and returns one of three things:
        /// the first non-OK scalar from the procedure, the first element from TablasProcedure_List,
        /// or the exception message. Apart from dtTraspasoCab, every table argument is dereferenced
        /// without a null check, so a null one ends in the catch; dtOrdenCompraDetalle must also
        /// have at least one row.
        /// </summary>
        public string ModificarTraspaso(DataTable dtTraspasoCab, DataTable dtTraspasoDet, DataTable dtControlTraspaso, DataTable dtOrdenCompra, DataTable dtOrdenCompraDetalle, DataTable dtIncentivosPicking, DataTable dtPL_ArticulosImpulsacion)
        {
            // The transaction is kept in the shared Transaccion field. The only Commit is at the
            // end of the success path, and every other exit rolls it back.
            Transaccion = CrearTransaccion();
            try
            {
                LD_EASY logicaEasy = new LD_EASY("PLBODEGA", "BODCONEASY");
                StringBuilder strCadena = new StringBuilder();

                string numPedido, codigoUsuario;
                string ip = "";
                string tipoP = "";
                string sql = "";
                MensajeLog.Mensaje("PLBODEGA", "Antes de Cambiar el Estado", MensajeLog.EventLogEntryType.SuccessAudit);
                // Only the first header row is read. Its folio, movement type and user select the
                // PICKING row, which is set to state 'C' and stamped with this machine's IP. With
                // no header rows this update is skipped.
                if ((dtTraspasoCab != null) && (dtTraspasoCab.Rows.Count > 0))
                {
                    numPedido = dtTraspasoCab.Rows[0]["TR_FOL"].ToString();
                    codigoUsuario = dtTraspasoCab.Rows[0]["TR_USUD"].ToString();
                    tipoP = dtTraspasoCab.Rows[0]["TR_TIPOMOV"].ToString();
                    ip = ipLocalMachine();
                    sql = "update picking set pkg_estado_apertura='C',pkg_ip_maquina=@ip,pkg_usuario_apertura=@usuario where P_FOL=@folio and P_TIPO=@tipo";
                    MensajeLog.Mensaje("PLBODEGA", sql, MensajeLog.EventLogEntryType.SuccessAudit);
                    ComandoUpdate = CrearComando(sql, CommandType.Text);
                    AgregarParametro(ComandoUpdate, "@ip", ip);
                    AgregarParametro(ComandoUpdate, "@usuario", codigoUsuario);
                    AgregarParametro(ComandoUpdate, "@folio", numPedido);
                    AgregarParametro(ComandoUpdate, "@tipo", tipoP);
                    EjecutarNoQuery(ComandoUpdate);
                }
                // Builds a quoted list of product codes whose two quantities sum above zero; for
                // example, code A1 with TRD_CANF 0 and TRD_CANFF 3 adds "'A1',". Convert.ToInt32
                // throws on DBNull or non-numeric text, which ends in the catch.
                foreach (DataRow dr in dtTraspasoDet.Rows)
                {
                    if (Convert.ToInt32(dr["TRD_CANF"]) + Convert.ToInt32(dr["TRD_CANFF"]) > 0)
                        strCadena.Append("'" + dr["pr_cod"].ToString() + "',");
                }

                // The closing 'ZZ' ends the list without a trailing comma and keeps it non-empty,
                // giving "'A1','B2','ZZ'", or just "'ZZ'" when no product qualifies.
                strCadena.Append("'ZZ'");
                string strSQL = "";

                // Copies are added because a DataTable can belong to only one DataSet, so adding
                // the caller's tables directly would throw if they already belong to one. Table
                // names inside a DataSet must be distinct, so the three input tables must not
                // share a name.
                DataSet dtsTraspasoUbic = new DataSet("pl");
                dtsTraspasoUbic.Tables.Add(dtTraspasoDet.Copy());
                dtsTraspasoUbic.Tables.Add(dtTraspasoCab.Copy());
                dtsTraspasoUbic.Tables.Add(dtControlTraspaso.Copy());

                DataTable dtMaestroEncabezado = new DataTable();
                DataTable dtMaestroEncabezadoDetalle = new DataTable();
                // TOP 0 returns no rows, only the destination's column schema, so the two tables
                // start empty but shaped like PL_OrdenCompra_CAB and PL_OrdenCompra_DET.
                ComandoSelect = CrearComando("SELECT TOP 0 * FROM dbo.PL_OrdenCompra_CAB (nolock)", CommandType.Text);
                Recuperar(dtMaestroEncabezado);
                ComandoSelect = CrearComando("SELECT TOP 0 * FROM dbo.PL_OrdenCompra_DET (nolock)", CommandType.Text);
                Recuperar(dtMaestroEncabezadoDetalle);

                MensajeLog.Mensaje("PLBODEGA", "Inicio guardar dtIncentivosPicking", MensajeLog.EventLogEntryType.SuccessAudit);
                // Every incentive row gets the picking user and start date of the one PICKING row
                // matching the first incentive row's movement number and type, so all rows are
                // treated as belonging to that movement. If no PICKING row matches, the existing
                // values stay.
                if (dtIncentivosPicking.Rows.Count > 0)
                {
                    // SET LANGUAGE english fixes the session language, which governs how SQL
                    // Server interprets date strings; the incentive statements below repeat it
                    // because their dates are sent as text.
                    strSQL = "SET LANGUAGE english SELECT * FROM dbo.PICKING AS p WITH(NOLOCK)WHERE p.P_FOL=@folio AND p.P_TIPO=@tipo";
                    ComandoSelect = CrearComando(strSQL, CommandType.Text);
                    AgregarParametro(ComandoSelect, "@folio", dtIncentivosPicking.Rows[0]["pip_numero_movimiento"].ToString());
                    AgregarParametro(ComandoSelect, "@tipo", dtIncentivosPicking.Rows[0]["pip_tipo_movimiento"].ToString());
                    DataTable dt3 = new DataTable();
                    Recuperar(dt3);

                    if (dt3.Rows.Count > 0)
                    {
                        for (int i = 0; i < dtIncentivosPicking.Rows.Count; i++)
                        {
                            dtIncentivosPicking.Rows[i]["pip_usuario_picking"] = dt3.Rows[0]["US_LOGIN"].ToString();
                            dtIncentivosPicking.Rows[i]["pip_fecha_picking"] = dt3.Rows[0]["P_FECHAINI"].ToString();
                        }
                    }

                }
                dtMaestroEncabezado.TableName = "PL_OrdenCompra_CAB";
                dtMaestroEncabezadoDetalle.TableName = "PL_OrdenCompra_DET";
                // Rows.Add with an ItemArray copies values by column position. Here the first row
                // of dtOrdenCompraDetalle goes into the header table, and each dtOrdenCompra row
                // goes into the detail table. Their column order must follow the schema read
                // above.
                dtMaestroEncabezado.Rows.Add(dtOrdenCompraDetalle.Rows[0].ItemArray);
                foreach (DataRow dr in dtOrdenCompra.Rows)
                {
                    // AcceptChanges first makes the row Unchanged, because SetAdded throws for any
                    // other state. This leaves each row of the caller's dtOrdenCompra marked
                    // Added.
                    dr.AcceptChanges();
                    dr.SetAdded();
                    dtMaestroEncabezadoDetalle.Rows.Add(dr.ItemArray);
                }
                // Setting a primary key validates the rows already added: duplicate or null key
                // values throw, and the catch then rolls back and returns the message. For
                // example, two detail rows with the same order number, company, item, product,
                // type, office and warehouse cannot both be kept.
                dtMaestroEncabezado.PrimaryKey = new DataColumn[] { dtMaestroEncabezado.Columns["oc_numero_orden_compra"], dtMaestroEncabezado.Columns["oc_tipo"], dtMaestroEncabezado.Columns["oc_oficina_org"], dtMaestroEncabezado.Columns["oc_idbodega_org"] };
                dtMaestroEncabezadoDetalle.PrimaryKey = new DataColumn[] { dtMaestroEncabezadoDetalle.Columns["oc_numero_orden_compra"], dtMaestroEncabezadoDetalle.Columns["oc_compania"], dtMaestroEncabezadoDetalle.Columns["ocd_numero_item"], dtMaestroEncabezadoDetalle.Columns["ocd_codigo_producto"], dtMaestroEncabezadoDetalle.Columns["oc_tipo"], dtMaestroEncabezadoDetalle.Columns["oc_oficina_org"], dtMaestroEncabezadoDetalle.Columns["oc_idbodega_org"] };
                MensajeLog.Mensaje("PLBODEGA", "Agregar tablas Dataset", MensajeLog.EventLogEntryType.SuccessAudit);
                // The rebuilt tables are copied after their keys are set, so the copies keep those
                // keys. The DataSet then holds five tables in this order: transfer detail,
                // transfer header, control, order detail, order header.
                dtsTraspasoUbic.Tables.Add(dtMaestroEncabezadoDetalle.Copy());
                dtsTraspasoUbic.Tables.Add(dtMaestroEncabezado.Copy());
                string valor = "", valorRetorno = "";

                MensajeLog.Mensaje("PLBODEGA", "EJECUTAR PROCEDIMIENTO LG_modificarTabla", MensajeLog.EventLogEntryType.SuccessAudit);

                // From here strSQL holds the procedure call reused for every XML string. It is
                // assigned after the PICKING select above has finished with the variable.
                strSQL = "EXECUTE LG_modificarTabla @xml1,@tabla1";
                string strxml = "";
                string tabla = "";
                MensajeLog.Mensaje("PLBODEGA", "Antes de entrar actualizar dtIncentivosPicking", MensajeLog.EventLogEntryType.SuccessAudit);
                // A row whose Accion is "A" updates the existing incentive row identified by
                // movement number, type, article code and barcode. Any other value, including
                // empty, inserts a new row carrying the picking user and date filled in above.
                for (int i = 0; i < dtIncentivosPicking.Rows.Count; i++)
                {
                    DataRow fila = dtIncentivosPicking.Rows[i];
                    if (fila["Accion"].ToString() == "A")
                    {
                        sql = "SET LANGUAGE english UPDATE dbo.PL_IncentivosPicking SET pip_usuario_certificado=@usuarioCertificado,pip_fecha_certificado=@fechaCertificado  ,pip_error_articulos_mas=@errorArticulosMas,pip_error_no_articulos=@errorNoArticulos,pip_total_errores=@totalErrores WHERE pip_numero_movimiento=@numeroMovimiento AND pip_tipo_movimiento=@tipoMovimiento AND pip_codigo_articulo=@codigoArticulo AND pip_codigo_barra_articulo=@codigoBarraArticulo";
                        ComandoUpdate = CrearComando(sql, CommandType.Text);
                        // All values go as strings, so the server converts the date and the error
                        // counts to the column types under the english language setting.
                        AgregarParametro(ComandoUpdate, "@usuarioCertificado", fila["pip_usuario_certificado"].ToString());
                        AgregarParametro(ComandoUpdate, "@fechaCertificado", fila["pip_fecha_certificado"].ToString());
                        AgregarParametro(ComandoUpdate, "@errorArticulosMas", fila["pip_error_articulos_mas"].ToString());
                        AgregarParametro(ComandoUpdate, "@errorNoArticulos", fila["pip_error_no_articulos"].ToString());
                        AgregarParametro(ComandoUpdate, "@totalErrores", fila["pip_total_errores"].ToString());
                        AgregarParametro(ComandoUpdate, "@numeroMovimiento", fila["pip_numero_movimiento"].ToString());
                        AgregarParametro(ComandoUpdate, "@tipoMovimiento", fila["pip_tipo_movimiento"].ToString());
                        AgregarParametro(ComandoUpdate, "@codigoArticulo", fila["pip_codigo_articulo"].ToString());
                        AgregarParametro(ComandoUpdate, "@codigoBarraArticulo", fila["pip_codigo_barra_articulo"].ToString());
                        MensajeLog.Mensaje("PLBODEGA", sql, MensajeLog.EventLogEntryType.SuccessAudit);
                        EjecutarNoQuery(ComandoUpdate);
                    }
                    else
                    {
                        sql = " SET LANGUAGE english INSERT INTO dbo.PL_IncentivosPicking (pip_numero_movimiento,	pip_tipo_movimiento, pip_codigo_articulo,  pip_codigo_barra_articulo,	pip_usuario_picking,pip_usuario_certificado,pip_fecha_picking,	pip_fecha_certificado,  pip_error_articulos_mas,pip_error_no_articulos,pip_total_errores) VALUES (@numeroMovimiento,@tipoMovimiento,@codigoArticulo,@codigoBarraArticulo,@usuarioPicking,@usuarioCertificado,@fechaPicking,@fechaCertificado,@errorArticulosMas,@errorNoArticulos,@totalErrores)";
                        ComandoInsert = CrearComando(sql, CommandType.Text);
                        AgregarParametro(ComandoInsert, "@numeroMovimiento", fila["pip_numero_movimiento"].ToString());
                        AgregarParametro(ComandoInsert, "@tipoMovimiento", fila["pip_tipo_movimiento"].ToString());
                        AgregarParametro(ComandoInsert, "@codigoArticulo", fila["pip_codigo_articulo"].ToString());
                        AgregarParametro(ComandoInsert, "@codigoBarraArticulo", fila["pip_codigo_barra_articulo"].ToString());
                        AgregarParametro(ComandoInsert, "@usuarioPicking", fila["pip_usuario_picking"].ToString());
                        AgregarParametro(ComandoInsert, "@usuarioCertificado", fila["pip_usuario_certificado"].ToString());
                        AgregarParametro(ComandoInsert, "@fechaPicking", fila["pip_fecha_picking"].ToString());
                        AgregarParametro(ComandoInsert, "@fechaCertificado", fila["pip_fecha_certificado"].ToString());
                        AgregarParametro(ComandoInsert, "@errorArticulosMas", fila["pip_error_articulos_mas"].ToString());
                        AgregarParametro(ComandoInsert, "@errorNoArticulos", fila["pip_error_no_articulos"].ToString());
                        AgregarParametro(ComandoInsert, "@totalErrores", fila["pip_total_errores"].ToString());
                        MensajeLog.Mensaje("PLBODEGA", sql, MensajeLog.EventLogEntryType.SuccessAudit);
                        EjecutarNoQuery(ComandoInsert);
                    }

                }

                // Every impulsion row is inserted as given; unlike the incentive loop, there is no
                // Accion check and no update path.
                if (dtPL_ArticulosImpulsacion.Rows.Count > 0)
                {
                    for (int i = 0; i < dtPL_ArticulosImpulsacion.Rows.Count; i++)
                    {
                        DataRow fila = dtPL_ArticulosImpulsacion.Rows[i];
                        sql = " SET LANGUAGE english  INSERT INTO dbo.PL_ArticulosImpulsacion (imp_movimiento,	imp_tipo_movimiento, imp_codigo_articulo,imp_usuario_certificador,imp_cantidad_articulos,  imp_usuario_Autorizador) VALUES (@movimiento,@tipoMovimiento,@codigoArticulo,@usuarioCertificador,@cantidadArticulos,@usuarioAutorizador)";
                        ComandoInsert = CrearComando(sql, CommandType.Text);
                        AgregarParametro(ComandoInsert, "@movimiento", fila["imp_movimiento"].ToString());
                        AgregarParametro(ComandoInsert, "@tipoMovimiento", fila["imp_tipo_movimiento"].ToString());
                        AgregarParametro(ComandoInsert, "@codigoArticulo", fila["imp_codigo_articulo"].ToString());
                        AgregarParametro(ComandoInsert, "@usuarioCertificador", fila["imp_usuario_certificador"].ToString());
                        AgregarParametro(ComandoInsert, "@cantidadArticulos", fila["imp_cantidad_articulos"].ToString());
                        AgregarParametro(ComandoInsert, "@usuarioAutorizador", fila["imp_usuario_Autorizador"].ToString());
                        MensajeLog.Mensaje("PLBODEGA", sql, MensajeLog.EventLogEntryType.SuccessAudit);
                        EjecutarNoQuery(ComandoInsert);
                    }
                }

                MensajeLog.Mensaje("PLBODEGA", "Después de entrar actualizar dtIncentivosPicking", MensajeLog.EventLogEntryType.SuccessAudit);
                // When the result has two elements, element 0 is the list of XML strings and
                // element 1 the list of matching table names, paired by index. Any other length
                // counts as failure, and the text of its first element is returned.
                object[] arrayLista = ln_procesos.TablasProcedure_List(dtsTraspasoUbic);
                if (arrayLista.Length == 2)
                {
                    // valorbase keeps the procedure call so that each pass starts from the same
                    // command text.
                    string valorbase = strSQL;
                    List<String> lstXML = (List<String>)arrayLista[0];
                    List<String> lstTabla = (List<String>)arrayLista[1];
                    for (int i = 0; i < lstXML.Count; i++)
                    {
                        strSQL = valorbase;
                        strxml = lstXML[i];
                        tabla = lstTabla[i];
                        valor = tabla;
                        // Blank or whitespace-only XML strings are skipped, so a table that
                        // produced nothing does not call the procedure.
                        if (!strxml.Trim().Equals(""))
                        {
                            IDbCommand cm = CrearComando(strSQL, CommandType.Text);
                            AgregarParametro(cm, "@xml1", strxml);
                            AgregarParametro(cm, "@tabla1", tabla);
                            // The procedure's scalar must be exactly "OK". Any other text rolls
                            // back everything done so far, including the picking and incentive
                            // writes, and becomes the return value. A null scalar throws on
                            // ToString and ends in the catch.
                            valorRetorno = EjecutarEscalar(cm).ToString();
                            if (!valorRetorno.ToString().Equals("OK"))
                            {
                                Transaccion.Rollback();
                                return valorRetorno.ToString();
                            }
                        }
                    }
                    Transaccion.Commit();
                    return "OK";
                }
                // Reached only when TablasProcedure_List did not return two lists.
                if (Transaccion != null)
                    Transaccion.Rollback();

                return arrayLista[0].ToString();

            }
            catch (Exception ex)
            {
                // Any exception, including the index, cast and constraint errors described above,
                // rolls back and returns only the message. The stack trace is written to the event
                // log.
                if (Transaccion != null)
                    Transaccion.Rollback();

                MensajeLog.Mensaje("PLBODEGA", ex.StackTrace, MensajeLog.EventLogEntryType.SuccessAudit);


                return ex.Message;
            }

        }
        /// <summary>
        /// Runs the same sequence as ModificarTraspaso, but for consumption orders. The PICKING row
        /// is found by oco_NUMERO_ORDEN and oco_TIPO_ORDEN, the templates come from
        /// pl.tbl_ordenconsumo and its detail table, and there is no impulsion step. Returns "OK"
        /// after Commit, otherwise the error text after Rollback.
        /// </summary>
        public string ModificarOrden(DataTable dtOrdenCab, DataTable dtOrdenDet, DataTable dtControlOrdenes, DataTable dtOrdenConsumo, DataTable dtOrdenConsumoDetalle, DataTable dtIncentivosPicking)
        {
            Transaccion = CrearTransaccion();
            try
            {
                LD_EASY logicaEasy = new LD_EASY("PLBODEGA", "BODCONEASY");
                StringBuilder strCadena = new StringBuilder();

                string numPedido, codigoUsuario;
                string ip = "";
                string tipoP = "";
                string sql = "";
                MensajeLog.Mensaje("PLBODEGA", "Antes de Cambiar el Estado", MensajeLog.EventLogEntryType.SuccessAudit);
                if ((dtOrdenCab != null) && (dtOrdenCab.Rows.Count > 0))
                {
                    numPedido = dtOrdenCab.Rows[0]["oco_NUMERO_ORDEN"].ToString();
                    codigoUsuario = dtOrdenCab.Rows[0]["oco_USUARIO_INGRESO"].ToString();
                    tipoP = dtOrdenCab.Rows[0]["oco_TIPO_ORDEN"].ToString();
                    ip = ipLocalMachine();
                    sql = "update picking set pkg_estado_apertura='C',pkg_ip_maquina=@ip,pkg_usuario_apertura=@usuario where P_FOL=@folio and P_TIPO=@tipo";
                    MensajeLog.Mensaje("PLBODEGA", sql, MensajeLog.EventLogEntryType.SuccessAudit);
                    ComandoUpdate = CrearComando(sql, CommandType.Text);
                    AgregarParametro(ComandoUpdate, "@ip", ip);
                    AgregarParametro(ComandoUpdate, "@usuario", codigoUsuario);
                    AgregarParametro(ComandoUpdate, "@folio", numPedido);
                    AgregarParametro(ComandoUpdate, "@tipo", tipoP);
                    EjecutarNoQuery(ComandoUpdate);
                }
                // Only ocd_CANTIDAD_DESPACHADA is tested; for example, a value of 0 leaves that
                // product code out of the list.
                foreach (DataRow dr in dtOrdenDet.Rows)
                {
                    if (Convert.ToInt32(dr["ocd_CANTIDAD_DESPACHADA"]) > 0)
                        strCadena.Append("'" + dr["ocd_CODIGO_PRODUCTO"].ToString() + "',");
                }

                strCadena.Append("'ZZ'");
                string strSQL = "";

                DataSet dtsTraspasoUbic = new DataSet("pl");
                dtsTraspasoUbic.Tables.Add(dtOrdenDet.Copy());
                dtsTraspasoUbic.Tables.Add(dtOrdenCab.Copy());
                dtsTraspasoUbic.Tables.Add(dtControlOrdenes.Copy());

                DataTable dtMaestroEncabezado = new DataTable();
                DataTable dtMaestroEncabezadoDetalle = new DataTable();
                // Schema-only reads of the consumption order tables, used below as empty
                // templates.
                ComandoSelect = CrearComando("SELECT TOP 0 * FROM [pl].[tbl_ordenconsumo] (nolock)", CommandType.Text);
                Recuperar(dtMaestroEncabezado);
                ComandoSelect = CrearComando("SELECT TOP 0 * FROM [pl].[tbl_ordenconsumo_detalle] (nolock)", CommandType.Text);
                Recuperar(dtMaestroEncabezadoDetalle);

                MensajeLog.Mensaje("PLBODEGA", "Inicio guardar dtIncentivosPicking", MensajeLog.EventLogEntryType.SuccessAudit);
                if (dtIncentivosPicking.Rows.Count > 0)
                {
                    strSQL = "SET LANGUAGE english SELECT * FROM dbo.PICKING AS p WITH(NOLOCK)WHERE p.P_FOL=@folio AND p.P_TIPO=@tipo";
                    ComandoSelect = CrearComando(strSQL, CommandType.Text);
                    AgregarParametro(ComandoSelect, "@folio", dtIncentivosPicking.Rows[0]["pip_numero_movimiento"].ToString());
                    AgregarParametro(ComandoSelect, "@tipo", dtIncentivosPicking.Rows[0]["pip_tipo_movimiento"].ToString());
                    DataTable dt3 = new DataTable();
                    Recuperar(dt3);

                    if (dt3.Rows.Count > 0)
                    {
                        for (int i = 0; i < dtIncentivosPicking.Rows.Count; i++)
                        {
                            dtIncentivosPicking.Rows[i]["pip_usuario_picking"] = dt3.Rows[0]["US_LOGIN"].ToString();
                            dtIncentivosPicking.Rows[i]["pip_fecha_picking"] = dt3.Rows[0]["P_FECHAINI"].ToString();
                        }
                    }

                }
                // These names include the schema and brackets, unlike the plain names in
                // ModificarTraspaso, and they travel with the copies into the DataSet.
                dtMaestroEncabezado.TableName = "[pl].[tbl_ordenconsumo]";
                dtMaestroEncabezadoDetalle.TableName = "[pl].[tbl_ordenconsumo_detalle]";
                // As in ModificarTraspaso, the header receives the first row of
                // dtOrdenConsumoDetalle by column position, and the detail receives every
                // dtOrdenConsumo row. An empty dtOrdenConsumoDetalle throws here.
                dtMaestroEncabezado.Rows.Add(dtOrdenConsumoDetalle.Rows[0].ItemArray);
                foreach (DataRow dr in dtOrdenConsumo.Rows)
                {
                    dr.AcceptChanges();
                    dr.SetAdded();
                    dtMaestroEncabezadoDetalle.Rows.Add(dr.ItemArray);
                }
                // The header key is order number plus order type; the detail key is order number,
                // company, sequence and product. Duplicate keys throw and end in the catch.
                dtMaestroEncabezado.PrimaryKey = new DataColumn[] { dtMaestroEncabezado.Columns["oco_NUMERO_ORDEN"], dtMaestroEncabezado.Columns["oco_TIPO_ORDEN"] };
                dtMaestroEncabezadoDetalle.PrimaryKey = new DataColumn[] { dtMaestroEncabezadoDetalle.Columns["ocd_NUMERO_ORDEN"], dtMaestroEncabezadoDetalle.Columns["ocd_COMPANIA"], dtMaestroEncabezadoDetalle.Columns["ocd_SECUENCIAL"], dtMaestroEncabezadoDetalle.Columns["ocd_codigo_producto"] };
                MensajeLog.Mensaje("PLBODEGA", "Agregar tablas Dataset", MensajeLog.EventLogEntryType.SuccessAudit);
                dtsTraspasoUbic.Tables.Add(dtMaestroEncabezadoDetalle.Copy());
                dtsTraspasoUbic.Tables.Add(dtMaestroEncabezado.Copy());
                string valor = "", valorRetorno = "";

                MensajeLog.Mensaje("PLBODEGA", "EJECUTAR PROCEDIMIENTO LG_modificarTabla", MensajeLog.EventLogEntryType.SuccessAudit);

                strSQL = "EXECUTE LG_modificarTabla @xml1,@tabla1";
                string strxml = "";
                string tabla = "";
                MensajeLog.Mensaje("PLBODEGA", "Antes de entrar actualizar dtIncentivosPicking", MensajeLog.EventLogEntryType.SuccessAudit);
                for (int i = 0; i < dtIncentivosPicking.Rows.Count; i++)
                {
                    DataRow fila = dtIncentivosPicking.Rows[i];
                    if (fila["Accion"].ToString() == "A")
                    {
                        sql = "SET LANGUAGE english UPDATE dbo.PL_IncentivosPicking SET pip_usuario_certificado=@usuarioCertificado,pip_fecha_certificado=@fechaCertificado  ,pip_error_articulos_mas=@errorArticulosMas,pip_error_no_articulos=@errorNoArticulos,pip_total_errores=@totalErrores WHERE pip_numero_movimiento=@numeroMovimiento AND pip_tipo_movimiento=@tipoMovimiento AND pip_codigo_articulo=@codigoArticulo AND pip_codigo_barra_articulo=@codigoBarraArticulo";
                        ComandoUpdate = CrearComando(sql, CommandType.Text);
                        AgregarParametro(ComandoUpdate, "@usuarioCertificado", fila["pip_usuario_certificado"].ToString());
                        AgregarParametro(ComandoUpdate, "@fechaCertificado", fila["pip_fecha_certificado"].ToString());
                        AgregarParametro(ComandoUpdate, "@errorArticulosMas", fila["pip_error_articulos_mas"].ToString());
                        AgregarParametro(ComandoUpdate, "@errorNoArticulos", fila["pip_error_no_articulos"].ToString());
                        AgregarParametro(ComandoUpdate, "@totalErrores", fila["pip_total_errores"].ToString());
                        AgregarParametro(ComandoUpdate, "@numeroMovimiento", fila["pip_numero_movimiento"].ToString());
                        AgregarParametro(ComandoUpdate, "@tipoMovimiento", fila["pip_tipo_movimiento"].ToString());
                        AgregarParametro(ComandoUpdate, "@codigoArticulo", fila["pip_codigo_articulo"].ToString());
                        AgregarParametro(ComandoUpdate, "@codigoBarraArticulo", fila["pip_codigo_barra_articulo"].ToString());
                        MensajeLog.Mensaje("PLBODEGA", sql, MensajeLog.EventLogEntryType.SuccessAudit);
                        EjecutarNoQuery(ComandoUpdate);
                    }
                    else
                    {
                        sql = " SET LANGUAGE english INSERT INTO dbo.PL_IncentivosPicking (pip_numero_movimiento,	pip_tipo_movimiento, pip_codigo_articulo,  pip_codigo_barra_articulo,	pip_usuario_picking,pip_usuario_certificado,pip_fecha_picking,	pip_fecha_certificado,  pip_error_articulos_mas,pip_error_no_articulos,pip_total_errores) VALUES (@numeroMovimiento,@tipoMovimiento,@codigoArticulo,@codigoBarraArticulo,@usuarioPicking,@usuarioCertificado,@fechaPicking,@fechaCertificado,@errorArticulosMas,@errorNoArticulos,@totalErrores)";
                        ComandoInsert = CrearComando(sql, CommandType.Text);
                        AgregarParametro(ComandoInsert, "@numeroMovimiento", fila["pip_numero_movimiento"].ToString());
                        AgregarParametro(ComandoInsert, "@tipoMovimiento", fila["pip_tipo_movimiento"].ToString());
                        AgregarParametro(ComandoInsert, "@codigoArticulo", fila["pip_codigo_articulo"].ToString());
                        AgregarParametro(ComandoInsert, "@codigoBarraArticulo", fila["pip_codigo_barra_articulo"].ToString());
                        AgregarParametro(ComandoInsert, "@usuarioPicking", fila["pip_usuario_picking"].ToString());
                        AgregarParametro(ComandoInsert, "@usuarioCertificado", fila["pip_usuario_certificado"].ToString());
                        AgregarParametro(ComandoInsert, "@fechaPicking", fila["pip_fecha_picking"].ToString());
                        AgregarParametro(ComandoInsert, "@fechaCertificado", fila["pip_fecha_certificado"].ToString());
                        AgregarParametro(ComandoInsert, "@errorArticulosMas", fila["pip_error_articulos_mas"].ToString());
                        AgregarParametro(ComandoInsert, "@errorNoArticulos", fila["pip_error_no_articulos"].ToString());
                        AgregarParametro(ComandoInsert, "@totalErrores", fila["pip_total_errores"].ToString());
                        MensajeLog.Mensaje("PLBODEGA", sql, MensajeLog.EventLogEntryType.SuccessAudit);
                        EjecutarNoQuery(ComandoInsert);
                    }

                }
                MensajeLog.Mensaje("PLBODEGA", "Después de entrar actualizar dtIncentivosPicking", MensajeLog.EventLogEntryType.SuccessAudit);
                // Same contract as in ModificarTraspaso: either two lists paired by index, or a
                // failure text in the first element.
                object[] arrayLista = ln_procesos.TablasProcedure_List(dtsTraspasoUbic);
                if (arrayLista.Length == 2)
                {
                    string valorbase = strSQL;
                    List<String> lstXML = (List<String>)arrayLista[0];
                    List<String> lstTabla = (List<String>)arrayLista[1];
                    for (int i = 0; i < lstXML.Count; i++)
                    {
                        strSQL = valorbase;
                        strxml = lstXML[i];
                        tabla = lstTabla[i];
                        valor = tabla;
                        if (!strxml.Trim().Equals(""))
                        {
                            IDbCommand cm = CrearComando(strSQL, CommandType.Text);
                            AgregarParametro(cm, "@xml1", strxml);
                            AgregarParametro(cm, "@tabla1", tabla);
                            valorRetorno = EjecutarEscalar(cm).ToString();
                            if (!valorRetorno.ToString().Equals("OK"))
                            {
                                Transaccion.Rollback();
                                return valorRetorno.ToString();
                            }
                        }
                    }
                    Transaccion.Commit();
                    return "OK";
                }
                if (Transaccion != null)
                    Transaccion.Rollback();

                return arrayLista[0].ToString();

            }
            catch (Exception ex)
            {
                if (Transaccion != null)
                    Transaccion.Rollback();

                MensajeLog.Mensaje("PLBODEGA", ex.StackTrace, MensajeLog.EventLogEntryType.SuccessAudit);


                return ex.Message;
            }
        }
        /// <summary>
        /// Closes a certification row or saves the header, inside one transaction. When
        /// dtTraspasoCabEx has rows, the tpu_tipo_movimiento of its first row chooses the update:
        /// "TA" or "P" sets tpu_estado to 'C' and records tiempo for that movement type, and any
        /// other type updates nothing yet still returns "OK". When dtTraspasoCabEx is null or
        /// empty, dtTraspasoCab is passed to Grabar if it has rows.
        /// </summary>
        public string ModificarPedidoTraspasoM(DataTable dtTraspasoCab, DataTable dtTraspasoCabEx, string tiempo)
        {
            Transaccion = CrearTransaccion();
            try
            {
                if ((dtTraspasoCabEx != null) && (dtTraspasoCabEx.Rows.Count > 0))
                {
                    if (dtTraspasoCabEx.Rows[0]["tpu_tipo_movimiento"].ToString() == "TA")
                    {
                        string strsql = "update [pl].[tbl_TraspasosPedidosCertificadoM] set tpu_estado = 'C', tpu_tiempo_certificado = @tiempo where tpu_codigo_movimiento = @codigoMovimiento and tpu_tipo_movimiento = 'TA'";
                        ComandoUpdate = CrearComando(strsql, CommandType.Text);
                        AgregarParametro(ComandoUpdate, "@tiempo", tiempo);
                        // The movement code is read from dtTraspasoCab, not from dtTraspasoCabEx,
                        // so dtTraspasoCab must be non-null and have a row here. Otherwise the
                        // exception rolls back and its message is returned.
                        AgregarParametro(ComandoUpdate, "@codigoMovimiento", dtTraspasoCab.Rows[0]["tpu_codigo_movimiento"].ToString());
                        EjecutarNoQuery(ComandoUpdate);
                    }
                    if (dtTraspasoCabEx.Rows[0]["tpu_tipo_movimiento"].ToString() == "P")
                    {
                        string strsql = "update [pl].[tbl_TraspasosPedidosCertificadoM] set tpu_estado = 'C', tpu_tiempo_certificado = @tiempo where tpu_codigo_movimiento = @codigoMovimiento and tpu_tipo_movimiento = 'P'";
                        ComandoUpdate = CrearComando(strsql, CommandType.Text);
                        AgregarParametro(ComandoUpdate, "@tiempo", tiempo);
                        AgregarParametro(ComandoUpdate, "@codigoMovimiento", dtTraspasoCab.Rows[0]["tpu_codigo_movimiento"].ToString());
                        EjecutarNoQuery(ComandoUpdate);
                    }                    
                }
                // The update branch and Grabar never both run, because Grabar requires
                // dtTraspasoCabEx to be null or empty. When both tables are null or empty, the
                // method commits without writing anything and returns "OK".
                if ((dtTraspasoCab != null) && (dtTraspasoCabEx == null || dtTraspasoCabEx.Rows.Count == 0))
                {
                    if (dtTraspasoCab.Rows.Count > 0)
                        Grabar(dtTraspasoCab);
                }
                Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                if (Transaccion != null)
                    Transaccion.Rollback();

                // Returns only the message; unlike the other two methods, this catch writes
                // nothing to the event log.
                return ex.Message;
            }
        }
    }
}
