/*
 * Converts DataTable and object[] results from one LD_GENERAL instance into JSON strings for
 * callers. It maps rows into model lists and, where a result holds two or more tables, groups
 * detail rows under their parent rows. The JSON-returning methods do not throw on failures or
 * empty results: they return a serialized one-row table with respuesta, proceso and mensaje
 * columns, built either in the shared dterror field or freshly by generarMensajeJson. The two
 * location readers clear the etl field, call validarPasillo and then copy etl into their output,
 * so the reset, the lookup and the read must stay in that order. The remaining methods pass their
 * arguments to the data layer and return its result unchanged, without catching exceptions.
 */
using Bodega.LogicaDatos;
using EntidadesPL.ENTIDADES;
using EntidadesPL.MODELO;
using EntidadesPL.TABLAS;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;

namespace Bodega.LogicaNegocios
{
    /// <summary>
    /// Instance state is shared across calls: dterror and etl are fields. Every method that uses
    /// them on the same object reads and writes the same table and flag.
    /// </summary>
    public class LN_GENERAL : iLN_GENERAL
    {
        /// <summary>
        /// The data-access object is created once per LN_GENERAL with two fixed string arguments.
        /// Every database call in the class goes through it.
        /// </summary>
        LD_GENERAL objGen = new LD_GENERAL("PLBODEGA", "BODCONPL");
        /// <summary>
        /// Reused error table whose schema is built in the constructor. Each user clears its rows
        /// before adding one, so the serialized output holds only the latest message. Because it is
        /// a field, its rows persist between calls on the same instance.
        /// </summary>
        DataTable dterror = null;
        /// <summary>
        /// Result slot for validarPasillo. That method only ever sets it to true, so callers reset
        /// it to false before each lookup; otherwise a true left by an earlier row or call would
        /// carry over.
        /// </summary>
        bool etl = false;

        public string getParametroAccesPoint(string App, string Clave)
        {
            // App and Clave are forwarded as given, and the data layer's string is returned
            // unchanged.
            return objGen.getParametroAccesPoint(App, Clave);
        }

        public LN_GENERAL()
        {
            // These columns match the ones built in generarMensajeJson, so both error paths
            // serialize to the same JSON shape, e.g.
            // [{"respuesta":"error","proceso":"obtenerBodegas","mensaje":"..."}].
            dterror = new DataTable();
            dterror.Columns.Add("respuesta", typeof(string));
            dterror.Columns.Add("proceso", typeof(string));
            dterror.Columns.Add("mensaje", typeof(string));
            dterror.TableName = "dterror";
        }

        public DateTime FechaServer()
        {
            try
            {
                // Reads the "fecha" column of the first row. A null table falls back to the local
                // clock. An empty table makes Rows[0] throw, and the catch also turns that into
                // the local clock, so callers always get a DateTime.
                DataTable data = objGen.FechaSQL();
                if (data != null)
                {
                    return Convert.ToDateTime(data.Rows[0]["fecha"]);
                }
                return System.DateTime.Now;
            }
            catch
            {
                return System.DateTime.Now;
            }
        }

        public DataTable EjecutarConsulta(string sql)
        {
            // EjecutarConsulta, ejecutarUpdate, EjecutarConsultaTimeout and GrabarTabla forward
            // the SQL text or table array exactly as passed and return the data layer's result.
            // Any exception reaches the caller.
            return objGen.EjecutarConsulta(sql);
        }

        public bool ejecutarUpdate(string sql)
        {
            return objGen.ejecutarUpdate(sql);
        }

        public DataTable EjecutarConsultaTimeout(string sql)
        {
            return objGen.EjecutarConsultaTimeout(sql);
        }

        public string GrabarTabla(object[] Tables)
        {
            return objGen.GrabarTabla(Tables);
        }

        public string obtenerUbicacionesBap()
        {
            try
            {
                // A null table throws on data.Rows, and the catch reports that exception's message
                // as error JSON.
                DataTable data = objGen.obtenerUbicacionesBapList();
                if (data.Rows.Count > 0)
                {
                    List<UBICACION_BAP> lstubic = new List<UBICACION_BAP>();

                    foreach (DataRow row in data.Rows)
                    {
                        UBICACION_BAP ubiocacion = new UBICACION_BAP();
                        // UB_ID is converted through its string form, so a DBNull becomes an empty
                        // string and Convert.ToInt32 throws FormatException. The catch then
                        // replaces the whole list with a single error message instead of returning
                        // a partial list.
                        ubiocacion.UB_ID = Convert.ToInt32(row["UB_ID"].ToString());
                        ubiocacion.NOMBRE = row["NOMBRE"].ToString();
                        ubiocacion.ESTADO = row["ESTADO"].ToString();
                        lstubic.Add(ubiocacion);
                    }

                    string mycontent = JsonConvert.SerializeObject(lstubic);
                    return mycontent;
                }
                else
                {
                    // The rows are cleared first because dterror is shared; without this, rows
                    // left by earlier calls on this instance would be serialized as well.
                    dterror.Rows.Clear();
                    dterror.Rows.Add(new object[] { "error", "obtenerUbicacionesBap", "No se encontraron resultados de las ubicaciones." });
                    string mycontent = JsonConvert.SerializeObject(dterror);
                    return mycontent;
                }
            }
            catch (Exception ex)
            {
                string mycontent = generarMensajeJson("error", "obtenerUbicacionesBap", ex.Message);
                return mycontent;
            }
        }

        public string obtenerUbicacionBapCodigo(ModeloGeneral obj)
        {
            string codigoBarra = obj.codigoUnificadoBarra;
            try
            {
                // A null result and a zero-row result both fall through to the "no results"
                // message built by generarMensajeJson.
                DataTable data = objGen.obtenerUbicacionBapCodigoList(codigoBarra);
                if (data != null)
                {
                    if (data.Rows.Count > 0)
                    {
                        List<ArticuloUbicacion> lstubic = new List<ArticuloUbicacion>();
                        foreach (DataRow row in data.Rows)
                        {
                            // The flag is reset for every row because each row gets its own aisle
                            // lookup, and a true from one row must not leak into the next.
                            etl = false;
                            string ubicacion = row["ubicacion"].ToString().ToUpper();
                            // The aisle is the first character of the trimmed, upper-cased
                            // location, e.g. " b12" gives "B". Length is tested before trimming,
                            // and a location of zero or one character yields "". validarPasillo is
                            // still called with that empty aisle.
                            String pasillo = ubicacion.Length > 1 ? ubicacion.Trim().Substring(0, 1) : "";
                            // This runs one extra query per row, so a 50-row result makes 50 aisle
                            // lookups before serialization.
                            validarPasillo(pasillo);
                            ArticuloUbicacion ubiocacion = new ArticuloUbicacion();

                            ubiocacion.codigo = row["codigo"].ToString();
                            ubiocacion.descripcion = row["descripcion"].ToString();
                            ubiocacion.upa = row["upa"].ToString();
                            ubiocacion.ubicacion = row["ubicacion"].ToString();
                            ubiocacion.N_Etiq = row["N_Etiq"].ToString();
                            ubiocacion.lote = row["lote"].ToString();
                            // Convert.ToInt32 on a DBNull throws InvalidCastException.
                            // DateTime.Parse on the two dates uses the current culture and throws
                            // on empty or unrecognized text. Any of these aborts the whole loop,
                            // and the catch returns error JSON.
                            ubiocacion.stock = Convert.ToInt32(row["stock"]);
                            ubiocacion.lectura = etl;
                            ubiocacion.elaboracion = DateTime.Parse(row["elaboracion"].ToString());
                            ubiocacion.caducidad = DateTime.Parse(row["caducidad"].ToString());
                            ubiocacion.unificadoBarra = row["unificadoBarras"].ToString();

                            lstubic.Add(ubiocacion);
                        }
                        string mycontent = JsonConvert.SerializeObject(lstubic);
                        return mycontent;
                    }
                }
                string error = generarMensajeJson("error", "obtenerUbicacionBapCodigo", "No se encontraron resultados del código leído.");
                return error;
            }
            catch (Exception ex)
            {
                string mycontent = generarMensajeJson("error", "obtenerUbicacionBapCodigo", ex.Message);
                return mycontent;
            }
        }

        private void validarPasillo(string pasillo)
        {
            // Single quotes in the aisle are doubled so the value stays inside the SQL string
            // literal, e.g. O'B becomes 'O''B'. A null aisle becomes an empty literal.
            string sql = "select * from PL_PAR_PasillosBodegasBap with(nolock) where pbb_pasillo='" + (pasillo ?? "").Replace("'", "''") + "'";
            DataTable dt = objGen.EjecutarConsulta(sql);
            // etl becomes true only when the query returns exactly one row and its pbb_etl text
            // equals "true" under a case-sensitive ordinal comparison. Zero rows, several rows, a
            // null table or any other text leave etl as it was.
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    if (dt.Rows.Count == 1)
                    {
                        if (dt.Rows[0]["pbb_etl"].ToString().Equals("true"))
                        {
                            etl = true;
                        }
                    }
                }
            }
        }

        public string generarMensajeJson(string estado, string proceso, string mensaje)
        {
            // A new table is built on every call instead of using the shared dterror field, so
            // messages from this helper never mix with rows left in that field. The result is a
            // one-element JSON array holding the three given values.
            DataTable mensajeErr = new DataTable();
            mensajeErr.Columns.Add("respuesta", typeof(string));
            mensajeErr.Columns.Add("proceso", typeof(string));
            mensajeErr.Columns.Add("mensaje", typeof(string));
            mensajeErr.TableName = "dterror";
            mensajeErr.Rows.Add(new object[] { estado, proceso, mensaje });
            string myCadena = JsonConvert.SerializeObject(mensajeErr);
            return myCadena;
        }

        // ubicaciones unificacion-----------------

        public string lecturaUbicacionUnificacion(ModeloGeneral obj)
        {
            // Only ubicacionBap is read from the model. All lookup and error handling happen in
            // lecturaUbicacionUnificacionList.
            string ubicacion = obj.ubicacionBap;
            string myCadena = lecturaUbicacionUnificacionList(ubicacion);
            return myCadena;
        }

        public string lecturaUbicacionUnificacionList(string ubicacion)
        {
            try
            {
                // The data layer reports its own failures through the table name, which is checked
                // below. A null table, or a null location at the Length call, throws and is
                // reported by the catch.
                DataTable data = objGen.lecturaUbicacionUnificacionList(ubicacion);
                ubicacion.ToUpper();
                // etl is reset and the aisle is looked up before the error check, e.g. "C-04"
                // gives aisle "C". The lookup therefore runs even when the data layer has reported
                // an error.
                etl = false;
                String pasillo = ubicacion.Length > 1 ? ubicacion.Trim().Substring(0, 1) : "";
                validarPasillo(pasillo);
                // A table whose name contains "error" is serialized as it stands, so the caller
                // receives the data layer's own columns and message.
                if (data.TableName.Contains("error"))
                {
                    string mycontent = JsonConvert.SerializeObject(data);
                    return mycontent;
                }
                if (data.Rows.Count > 0)
                {
                    List<ArticuloUbicacion> lstubic = new List<ArticuloUbicacion>();
                    foreach (DataRow row in data.Rows)
                    {
                        ArticuloUbicacion ubiocacion = new ArticuloUbicacion();
                        ubiocacion.ubicacion = data.Rows[0]["NOMBRE"].ToString();
                        // Every entry carries the same lectura value, computed once for the whole
                        // location rather than once per row.
                        ubiocacion.lectura = etl;
                        lstubic.Add(ubiocacion);
                    }
                    string mycontent = JsonConvert.SerializeObject(lstubic);
                    return mycontent;
                }
                else
                {
                    // As in obtenerUbicacionesBap, the shared table is cleared before the single
                    // "no results" row is added.
                    dterror.Rows.Clear();
                    dterror.Rows.Add(new object[] { "error", "lecturaUbicacionUnificacion", "No hubo resultados con la ubicación leída." });
                    string mycontent = JsonConvert.SerializeObject(dterror);
                    return mycontent;
                }
            }
            catch (Exception ex)
            {
                string mycontent = generarMensajeJson("error", "lecturaUbicacionUnificacion", ex.Message);
                return mycontent;
            }
        }

        public string lecturaArticuloUnificacion(ModeloGeneral obj)
        {
            string codigoBarra = obj.codigoUnificadoBarra;
            string ubOrigen = obj.ubOrigen;
            string ubDestino = obj.ubDestino;
            string usuario = obj.usuario;
            try
            {
                // Three tables are expected: article rows at index 0, detail rows at index 1 and
                // an error table at index 2. An array with fewer elements makes the indexing
                // throw, and the catch returns error JSON.
                object[] data = objGen.lecturaArticuloUnificacionList(codigoBarra, ubOrigen, ubDestino);

                DataTable dataArticulo = (DataTable)data[0];
                DataTable dataGrilla = (DataTable)data[1];

                // This local shadows the dterror field, which is why the empty-result branch below
                // reaches the field through this.
                DataTable dterror = (DataTable)data[2];
                // A non-empty error table from the data layer is returned as JSON before any
                // mapping happens.
                if (dterror != null && dterror.Rows.Count > 0)
                {
                    string mycontent = JsonConvert.SerializeObject(dterror);
                    return mycontent;
                }

                if (data == null)
                {
                    this.dterror.Rows.Clear();
                    this.dterror.Rows.Add(new object[] { "error", "lecturaArticuloUnificacion", "No se encontraron resultados del código leído." });
                    string error = JsonConvert.SerializeObject(this.dterror);
                    return error;
                }

                List<UnificacionUbicacionesDetalle> lstubic = new List<UnificacionUbicacionesDetalle>();
                foreach (DataRow drow in dataArticulo.Rows)
                {
                    if (!lstubic.Exists(x => x.codigo.Equals(drow["producto"].ToString())))
                    {
                        UnificacionUbicacionesDetalle modelo = new UnificacionUbicacionesDetalle();
                        modelo.usuario = "";
                        modelo.modificar = false;
                        modelo.codigo = drow["codigo"].ToString();
                        modelo.ubOrigen = ubOrigen;
                        modelo.ubDestino = ubDestino;
                        modelo.codunif = codigoBarra;
                        modelo.ean = drow["codigo_barra"].ToString();
                        modelo.descripcion = drow["descripcion"].ToString();
                        // upa is converted from its string form, so a null or non-numeric value
                        // throws and the whole reading becomes error JSON.
                        modelo.valor_proveedor = Convert.ToInt32(drow["upa"].ToString());
                        modelo.UnificacionDetalles = new List<UnificacionDetalle>();

                        // Setting RowFilter on the shared DefaultView replaces the previous
                        // article's filter, and ToTable copies only the visible rows. Each article
                        // therefore gets only its own detail rows; e.g. codigo "A1" produces the
                        // filter lu_codigo = 'A1'.
                        dataGrilla.DefaultView.RowFilter = "lu_codigo = '" + drow["codigo"].ToString() + "'";
                        DataTable detalleView = dataGrilla.DefaultView.ToTable();
                        foreach (DataRow drow1 in detalleView.Rows)
                        {
                            UnificacionDetalle detalle = new UnificacionDetalle();
                            detalle.lote_asignado = drow1["lu_lote_bap"].ToString();
                            detalle.fecha_caducidad = drow1["lu_fecha_cad"].ToString();
                            detalle.fecha_elaboracion = drow1["lu_fecha_elab"].ToString();
                            detalle.stock = Convert.ToInt32(drow1["lu_stock"].ToString());
                            // cantidad starts equal to the available stock, e.g. lu_stock 24 gives
                            // stock 24 and cantidad 24.
                            detalle.cantidad = Convert.ToInt32(drow1["lu_stock"].ToString());
                            modelo.UnificacionDetalles.Add(detalle);
                        }
                        lstubic.Add(modelo);
                    }
                }
                string contenido = JsonConvert.SerializeObject(lstubic);
                return contenido;
            }
            catch (Exception ex)
            {
                string mycontent = generarMensajeJson("error", "lecturaArticuloUnificacion", ex.Message);
                return mycontent;
            }
        }

        public string GuardarEntradaSalidaSwitch(object[] tablasS, object[] tablasE)
        {
            // The output and input table arrays are handed to the data layer together, and its
            // string is returned unchanged; GuardarEntradaSwitch below does the same with only the
            // input tables.
            return objGen.GuardarEntradaSalidaSwitch(tablasS, tablasE);
        }

        public string GuardarEntradaSwitch(object[] tablasE)
        {
            return objGen.GuardarEntradaSwitch(tablasE);
        }

        public string lecturaArticuloEntradaBap(ModeloGeneral obj)
        {
            string codigoBarra = obj.codigoUnificadoBarra;
            string ubOrigen = obj.ubOrigen;
            try
            {
                DataTable data = objGen.lecturaArticuloEntradaBapList(codigoBarra, ubOrigen);
                // An error that the data layer reports through the table name is returned as it
                // stands, before any mapping.
                if (data.TableName.Contains("error"))
                {
                    string mycontent1 = JsonConvert.SerializeObject(data);
                    return mycontent1;
                }
                if (data != null)
                {
                    if (data.Rows.Count > 0)
                    {
                        List<ModeloGeneral> lstubic = new List<ModeloGeneral>();
                        foreach (DataRow drow in data.Rows)
                        {
                            // Rows are merged by the pair codigo and lote. Two rows with codigo
                            // "123" and lote "L1" yield one model carrying the cantidad, dates and
                            // barcode of the first of them, while lote "L2" for the same codigo
                            // yields a second model.
                            if (!lstubic.Exists(x => x.articuloBap.Equals(drow["codigo"].ToString()) && x.lote.Equals(drow["lote"].ToString())))
                            {
                                ModeloGeneral modelo = new ModeloGeneral();
                                // ubicacionBap and ubDestino are sent as empty strings and
                                // cantidadPicking as zero. Only ubOrigen and the barcode come from
                                // the request.
                                modelo.codigoUnificadoBarra = codigoBarra;
                                modelo.ubicacionBap = "";
                                modelo.articuloBap = drow["codigo"].ToString();
                                modelo.descripcionBap = drow["descripcion"].ToString();
                                modelo.loteasignado = drow["lote_asignado"].ToString();
                                modelo.lote = drow["lote"].ToString();
                                modelo.upa = Convert.ToInt32(drow["upa"].ToString());
                                modelo.cantidad = Convert.ToInt32(drow["cantidad"].ToString());
                                modelo.caducidad = drow["caducidad"].ToString();
                                modelo.elaboracion = drow["elaboracion"].ToString();
                                modelo.codBarra = drow["codigo_barra"].ToString();
                                modelo.ubOrigen = ubOrigen;
                                modelo.ubDestino = "";
                                modelo.cantidadPicking = 0;
                                lstubic.Add(modelo);
                            }
                        }
                        string mycontent = JsonConvert.SerializeObject(lstubic);
                        return mycontent;
                    }
                }
                string error = generarMensajeJson("error", "lecturaArticuloEntradaBap", "No se encontraron resultados del código leído.");
                return error;
            }
            catch (Exception ex)
            {
                string mycontent = generarMensajeJson("error", "lecturaArticuloEntradaBap", ex.Message);
                return mycontent;
            }
        }

        public string solicitudExtraordinariaP(ModeloGeneral obj)
        {
            string usuario = obj.usuario;
            try
            {
                // Four tables are expected: requests at index 0, details at 1, a table at 2 that
                // is not read here, and errors at 3. A non-empty error table is returned before
                // any mapping.
                object[] data = objGen.ExtraordinariasPendientes(usuario);

                DataTable dataSolicitudes = (DataTable)data[0];
                DataTable dataDetalle = (DataTable)data[1];
                DataTable dataPicking = (DataTable)data[2];
                
                DataTable dterrorC = (DataTable)data[3];
                if (dterrorC != null && dterrorC.Rows.Count > 0)
                {
                    string mycontent = JsonConvert.SerializeObject(dterrorC);
                    return mycontent;
                }

                List<ExtraordinariasPendientesDetalle> lstSolicitud = new List<ExtraordinariasPendientesDetalle>();
                foreach (DataRow drow in dataSolicitudes.Rows)
                {
                    // Requests are grouped by producto and solicitud, so repeated rows for one
                    // pair produce one entry carrying the usuario and cantidad of the first row.
                    if (!lstSolicitud.Exists(x => x.producto.Equals(drow["producto"].ToString()) && x.solicitud.Equals(drow["solicitud"].ToString())))
                    {
                        ExtraordinariasPendientesDetalle modelo = new ExtraordinariasPendientesDetalle();
                        modelo.usuario = drow["se_usuario_bap"].ToString();
                        modelo.solicitud = drow["solicitud"].ToString();
                        modelo.producto = drow["producto"].ToString();
                        modelo.cantidad = Convert.ToInt32(drow["cantidad"].ToString());
                        modelo.SolicitudDetalles = new List<SolicitudDetalle>();

                        // Detail rows are chosen by both request and product through the shared
                        // DefaultView, e.g. solicitud "S1" and producto "P9" filter to solicitud =
                        // 'S1' and codigo = 'P9'. Each new filter replaces the previous one.
                        dataDetalle.DefaultView.RowFilter = "solicitud = '" + drow["solicitud"].ToString() + "' and codigo = '" + drow["producto"].ToString() + "'";
                        DataTable detalleView = dataDetalle.DefaultView.ToTable();
                        foreach (DataRow drow1 in detalleView.Rows)
                        {
                            SolicitudDetalle detalle = new SolicitudDetalle();
                            detalle.lote = drow1["lote"].ToString();
                            // actual, stock, cantidad and valor_proveedor are parsed from their
                            // string form, so a null or non-numeric value in any of them throws
                            // and the whole result becomes error JSON.
                            detalle.actual = Convert.ToInt32(drow1["actual"].ToString());
                            detalle.lote_producto = drow1["lote_producto"].ToString();
                            detalle.fecha_caducidad = drow1["fecha_caducidad"].ToString();
                            detalle.fecha_elaboracion = drow1["fecha_elaboracion"].ToString();
                            detalle.fecha = drow1["fecha"].ToString();
                            detalle.codunif = drow1["codunif"].ToString();
                            detalle.stock = Convert.ToInt32(drow1["stock"].ToString());
                            detalle.ean = drow1["ean"].ToString();
                            detalle.estado = drow1["estado"].ToString();
                            detalle.descripcion = drow1["descripcion"].ToString();
                            detalle.cantidad = Convert.ToInt32(drow1["cantidad"].ToString());
                            detalle.codigo = drow1["codigo"].ToString();
                            detalle.valor_proveedor = Convert.ToInt32(drow1["valor_proveedor"].ToString());
                            detalle.ub_bap = drow1["ub_bap"].ToString();
                            detalle.ub_picking = drow1["ub_picking"].ToString();

                            modelo.SolicitudDetalles.Add(detalle);
                        }
                        lstSolicitud.Add(modelo);
                    }
                }
                string contenido = JsonConvert.SerializeObject(lstSolicitud);
                return contenido;
            }
            catch (Exception ex)
            {
                string mycontent = generarMensajeJson("error", "SolicitudExtraordinariaPendiente", ex.Message);
                return mycontent;
            }
        }

        public string LiberarSolicitudesExtraordinarias(string solicitud)
        {
            try         
            {
                // The data layer returns the text "OK" on success. Any other string, including
                // null, is sent on as the error message.
                string data = objGen.LiberarSolicitudesExtraordinarias(solicitud);

                if (data != "OK")
                {
                    string mycontent1 = generarMensajeJson("error", "LiberarSolicitudesExtraordinarias", data);
                    return mycontent1;
                }

                // The success message includes the request number as given, e.g. solicitud "125"
                // places 125 in the text.
                string mycontent = generarMensajeJson("ok", "LiberarSolicitudesExtraordinarias", "La siguiente solicitud extraordinaria " + solicitud + ", fue liberada con éxito.");
                return mycontent;
            }
            catch (Exception ex)
            {
                string mycontent = generarMensajeJson("error", "LiberarSolicitudesExtraordinarias", "Error: " + ex.Message);
                return mycontent;
            }
        }

        public string GuardarProcesoAbastecimientoSwitch(object[] tablasS, string solicitud, string aprovisionamiento)
        {
            // The tables, request number and aprovisionamiento value are forwarded as given, and
            // the data layer's string is returned unchanged.
            return objGen.GuardarProcesoAbastecimientoSwitch(tablasS, solicitud, aprovisionamiento);
        }

        // Bodegas--------------------------

        public string obtenerBodegas()
        {
            try
            {
                // A null table throws on data.Rows and is reported by the catch. Zero rows produce
                // the shared "no results" message below.
                DataTable data = objGen.obtenerBodegasList();
                if (data.Rows.Count > 0)
                {
                    List<ModeloGeneral> lstBodegas = new List<ModeloGeneral>();

                    foreach (DataRow row in data.Rows)
                    {
                        ModeloGeneral ubiocacion = new ModeloGeneral();
                        // Each entry carries only idbodega and bodega; all other ModeloGeneral
                        // properties keep their default values in the JSON.
                        ubiocacion.idbodega = row["bp_id_bodega_alterna"].ToString();
                        ubiocacion.bodega = row["bp_descripcion_bodega"].ToString();
                        lstBodegas.Add(ubiocacion);
                    }

                    string mycontent = JsonConvert.SerializeObject(lstBodegas);
                    return mycontent;
                }
                else
                {
                    // The shared table is cleared for the same reason as in the other readers, so
                    // only this message is serialized.
                    dterror.Rows.Clear();
                    dterror.Rows.Add(new object[] { "error", "ObtenerBodegas", "No se encontraron resultados de las bodegas." });
                    string mycontent = JsonConvert.SerializeObject(dterror);
                    return mycontent;
                }
            }
            catch (Exception ex)
            {
                string mycontent = generarMensajeJson("error", "obtenerBodegas", ex.Message);
                return mycontent;
            }
        }

        //-------------- ASIGANCION PEDIDOS Y TRASPASOS---------------
        public string modificar_procedimiento(List<string> sql, List<string> sql1)
        {
            // This method and those that follow forward their arguments to the data layer and
            // return its string or table as given. They have no try/catch, so exceptions and error
            // strings reach the caller unchanged.
            return objGen.modificar_procedimientoPL(sql, sql1);
        }

        public DateTime ObtenerFecha()
        {
            // The data layer's scalar is converted with Convert.ToDateTime, and null falls back to
            // the local clock. A DBNull or unparsable value throws, because this method has no
            // catch, unlike FechaServer.
            object data = objGen.ObtenerFecha();
            if (data != null)
            {
                return Convert.ToDateTime(data);
            }
            return DateTime.Now;
        }

        public DataTable getContador(string nombretabla, string tipo)
        {
            // The table name and tipo are passed as given, and the returned table is not inspected
            // here.
            return objGen.getContador(nombretabla, tipo);
        }
        public string GuardarGuia(DataTable dtGuiaDet)
        {
            return objGen.GuardarGuia(dtGuiaDet);
        }

        public string GuardarPack(DataTable dtPackCabcera, DataTable dtPackDetalle)
        {
            return objGen.GuardarPack(dtPackCabcera, dtPackDetalle);
        }

        public string GuardarDespacho(DataTable dtPackCabcera)
        {
            return objGen.GuardarDespacho(dtPackCabcera);
        }

        public string ActualizarDespachos(int codigo, string zona)
        {
            // codigo and zona go to the data layer unchanged; RecibirDespachos below also passes
            // semana and codigCont.
            return objGen.ActualizarDespachos(codigo, zona);
        }

        public string RecibirDespachos(int codigo, string zona, string semana, int codigCont)
        {
            return objGen.RecibirDespachos(codigo, zona, semana, codigCont);
        }

        public string GuardarPackDetalle(string codigo, DataTable dtPackDetalle)
        {
            return objGen.GuardarPackDetalle(codigo, dtPackDetalle);
        }

        public string GuardarAsignacionMov(int codigo, string zonaPack, DataTable dtPackDetalle)
        {
            // The pack code, zone and detail table are forwarded together in one call, and the
            // data layer's string is returned as the result.
            return objGen.GuardarAsignacionMov(codigo, zonaPack, dtPackDetalle);
        }

        public DataTable ObtenerTraspasos(string fechaDesde, string fechaHasta, string usuario, string pasillos)
        {
            // ObtenerTraspasos and ObtenerPedidos pass the date range, user and aisle text as
            // strings, without parsing them here.
            return objGen.ObtenerTraspasos(fechaDesde, fechaHasta, usuario, pasillos);
        }

        public DataTable ObtenerPedidos(string fechaDesde, string fechaHasta, string usuario, string pasillos)
        {
            return objGen.ObtenerPedidos(fechaDesde, fechaHasta, usuario, pasillos);
        }

        public string GuardarTraspasoPedidoAnulado(DataTable dtMov, string tipomov)
        {
            // The movement table and its tipomov are forwarded together.
            // ObtenerEstructura_tbl_movimientos_anulados below returns a table straight from the
            // same data layer.
            return objGen.GuardarTraspasoPedidoAnulado(dtMov, tipomov);
        }

        public DataTable ObtenerEstructura_tbl_movimientos_anulados()
        {
            return objGen.ObtenerEstructura_tbl_movimientos_anulados();
        }

        public string ActualizarValija(int codvalija)
        {
            return objGen.ActualizarValija(codvalija);
        }

    }
}
