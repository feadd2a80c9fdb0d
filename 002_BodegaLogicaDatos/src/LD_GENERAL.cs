/*
 * Data-access layer for warehouse work, built on the ADGenerico command, Recuperar and transaction
 * helpers, plus a second connection through LD_EASY for product and barcode data. Read methods
 * turn a scanned code or location into product, lot and stock rows. Save methods reserve a
 * movement number in CONTADORES, recompute location, buffer and box stock in memory, and write the
 * changed tables back through guardarTabla inside one transaction. Other methods handle
 * extraordinary requests, packs and dispatches, and cancelled transfers or orders. Instance fields
 * carry state between calls: dterror collects error rows, informacion caches the product lookup
 * for mostrar, and total keeps a running box count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using EasySoft.Util;
using EasySoft.LogicaDatos;


namespace Bodega.LogicaDatos
{
    /// <summary>
    /// Each instance holds one set of command properties and one current Transaccion from the base
    /// class. A method that calls CrearTransaccion replaces whatever an earlier call left there, so
    /// an instance should only serve calls that run one after another.
    /// </summary>
    public class LD_GENERAL : ADGenerico
    {
        /// <summary>
        /// Shared error table that many lookup methods return in place of data. It is named dterror
        /// and has the columns respuesta, proceso and mensaje. This class only ever adds rows to
        /// it, so on a reused instance a later failure also returns the error rows of earlier
        /// calls.
        /// </summary>
        public DataTable dterror;
        private String ubicacion1;
        private String ubidorigen;
        private String uibdestino;
        private DataTable tblUbap;
        /// <summary>
        /// Product rows from the last code lookup. mostrar reuses them whenever this field is not
        /// null, so a caller that needs a fresh lookup sets it to null first, as
        /// lecturaArticuloEntradaBapList does.
        /// </summary>
        private DataTable informacion;
        /// <summary>
        /// PL_Lote_Ub rows found at the origin location by lecturaArticuloUnificacionList. Blank
        /// production dates are filled in before the rows are returned as the second table of its
        /// result.
        /// </summary>
        private DataTable tblUbaporigen;
        /// <summary>
        /// Copy of the product rows, taken in lecturaArticuloUnificacionList before a lot filter is
        /// put on the default view of informacion.
        /// </summary>
        private DataTable dtinfoprod;
        private DataTable nuevoStock;
        /// <summary>
        /// Set by ExtraordinariasPendientes: dtDatos holds today's requests sorted by aisle, and
        /// dtDatos2 holds the lot-split rows of the last request it handled.
        /// </summary>
        public DataTable dtDatos;
        public DataTable dtDatos2;
        /// <summary>
        /// Lot rows for the product being handled. ExtraordinariasPendientes loads the available
        /// lots into it, and Lotes then replaces it with only the lots it drew from and the number
        /// of boxes taken from each.
        /// </summary>
        private DataTable tblRea;
        /// <summary>
        /// One summary row per request, built by ExtraordinariasPendientes and returned as the
        /// third table of its result.
        /// </summary>
        private DataTable tblcontrol;
        /// <summary>
        /// Empty PL_Lote_Ub layout that ExtraordinariasPendientes loads once and clones again for
        /// each request.
        /// </summary>
        private DataTable tblUbapS;
        private String solicitud;
        private DataTable tblBodegaPL;
        public String usuario;
        public String idbodega;
        public String nombrebodega;
        public String inicio;
        public String hora;
        public String min;
        public String seg;
        private String producto;
        /// <summary>
        /// Quoted, comma-separated list of product codes whose location stock went below zero or
        /// whose balance could not be updated the normal way during a movement calculation. Each
        /// save method resets it to '', so a filled list looks like '','A12','B7'.
        /// </summary>
        private String productos = "";
        private String LoteEan = "";
        private String tipoMovimiento = "";

        /// <summary>
        /// App and Clave go to the base class unchanged. The error table gets three string columns.
        /// Every error row added in this class holds 'error', a label naming the failing step, and
        /// the message text.
        /// </summary>
        public LD_GENERAL(string App, string Clave)
            : base(App, Clave)
        {
            dterror = new DataTable();
            dterror.Columns.Add("respuesta", typeof(String));
            dterror.Columns.Add("proceso", typeof(String));
            dterror.Columns.Add("mensaje", typeof(String));
            dterror.TableName = "dterror";
        }

        /// <summary>
        /// Reads a configuration value through AccessPoint. A failure is not thrown: the exception
        /// message comes back in place of the value, so the caller receives a string in both cases.
        /// </summary>
        public String getParametroAccesPoint(String App, String Clave)
        {
            try
            {
                return AccessPoint.GetParametro(App, Clave);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// Asks the database server for its current date and time. Returns a one-row table named
        /// FECHA with the column Fecha, or null if the query fails.
        /// </summary>
        public DataTable FechaSQL()
        {
            String sql = "select getdate() as Fecha";
            try
            {
                DataTable dt = new DataTable("FECHA");
                ComandoSelect = CrearComando(sql, CommandType.Text);
                Recuperar(dt);
                return dt;
            }
            catch
            {
                return null;
            }


        }

       
        /// <summary>
        /// Adds a provider-neutral parameter to the command. A null value is stored as
        /// DBNull.Value, so it reaches the database as SQL NULL.
        /// </summary>
        private static void AgregarParametro(IDbCommand comando, String nombre, object valor)
        {
            IDbDataParameter parametro = comando.CreateParameter();
            parametro.ParameterName = nombre;
            parametro.Value = valor ?? DBNull.Value;
            comando.Parameters.Add(parametro);
        }

        private static String AgregarParametrosLista(IDbCommand comando, String lista)
        {
            String[] valores = lista.Split(',');
            String nombres = "";
            for (int i = 0; i < valores.Length; i++)
            {
                String nombre = "@pasillo" + i;
                AgregarParametro(comando, nombre, valores[i].Trim().Trim('\''));
                nombres += (i == 0 ? "" : ",") + nombre;
            }
            return nombres;
        }

        /// <summary>
        /// Rows of active companies with their service endpoints, filled by GetEmpresas.
        /// </summary>
        private DataTable dtEmpresas { set; get; }

        /// <summary>
        /// Runs any select text and returns its rows. CommandTimeout is in seconds, so 100000
        /// allows very long queries. Any failure returns a new table with no columns; a query that
        /// simply finds no rows still returns its columns.
        /// </summary>
        public DataTable EjecutarConsulta(String sql)
        {
            try
            {
                DataTable dtDatos = new DataTable();
                ComandoSelect = CrearComando(sql, CommandType.Text);
                ComandoSelect.CommandTimeout = 100000;
                Recuperar(dtDatos);
                return dtDatos;
            }
            catch (Exception ex)
            {
                return new DataTable();
            }
        }

        /// <summary>
        /// Runs a statement that returns no rows. Returns true on success and false on any
        /// exception; the error text itself is dropped.
        /// </summary>
        public bool ejecutarUpdate(String sql)
        {
            try
            {

                ComandoUpdate = CrearComando(sql, CommandType.Text);
                EjecutarNoQuery(ComandoUpdate);
                return true;

            }
            catch (Exception ex)
            {
                new Exception(ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Same as EjecutarConsulta but with a 90000-second timeout. A failure again returns an
        /// empty table with no columns.
        /// </summary>
        public DataTable EjecutarConsultaTimeout(String sql)
        {
            try
            {
                DataTable dtDatos = new DataTable();
                ComandoSelect = CrearComando(sql, CommandType.Text);
                ComandoSelect.CommandTimeout = 90000;
                Recuperar(dtDatos);
                return dtDatos;
            }
            catch
            {
                return new DataTable();
            }
        }

        /// <summary>
        /// Lists every UBICACION_BAP row whose estado is ACTIVO. There is no catch here, so a
        /// database error reaches the caller.
        /// </summary>
        public DataTable obtenerUbicacionesBapList()
        {
            String sql = "select * from dbo.UBICACION_BAP (nolock) where estado = 'ACTIVO' ";
            ComandoSelect = CrearComando(sql, CommandType.Text);
            var dtUbBap = new DataTable("UBICACION_BAP");
            Recuperar(dtUbBap);
            return dtUbBap;
        }

        /// <summary>
        /// Resolves a scanned code to its lots with stock. The main source is the
        /// unified-information procedure, or the non-unified one for codes ending in SA. Only if
        /// that finds nothing and the code is numeric are the barcode tables tried. Lots come from
        /// PL_Lote_Ub with lu_stock &gt; 0 and get description, upa and barcode columns added. A
        /// product without lots gets one placeholder row. The result is null when nothing is found
        /// or an exception occurs.
        /// </summary>
        public DataTable obtenerUbicacionBapCodigoList(String codigo)
        {
            LD_EASY objED_EASY = new LD_EASY("PLBODEGA", "BODCONEASY");

            objED_EASY.Transaccion = objED_EASY.CrearTransaccion();
            try
            {
                String sql;
                DataTable dtosPrincipales = new DataTable();
                DataTable dtCodigoBarra = new DataTable();
                DataTable dtLotesProducto = new DataTable();
                //validacion caso caja
                String dato = codigo.Substring(codigo.Length - 2);
                if (dato.Equals("SA"))
                {
                    sql = "exec dbo.PA_RM_InformacioNoUnificada @codigo";
                    objED_EASY.ComandoSelect = CrearComando(sql, CommandType.Text);
                    AgregarParametro(objED_EASY.ComandoSelect, "@codigo", codigo.Substring(0, codigo.Length - 2));
                    dtosPrincipales = new DataTable("tbl_articulos");
                    objED_EASY.Recuperar(dtosPrincipales);
                }
                else
                {
                    // Other codes go to the unified procedure with each '/' changed to '-', so
                    // 'L/01' is sent as 'L-01'.
                    sql = "exec dbo.PA_RM_InformacionUnificada @codigo";
                    objED_EASY.ComandoSelect = CrearComando(sql, CommandType.Text);
                    AgregarParametro(objED_EASY.ComandoSelect, "@codigo", codigo.Replace('/', '-'));
                    dtosPrincipales = new DataTable("RM_lotesAsignadosProducto");
                    objED_EASY.Recuperar(dtosPrincipales);
                }
            

                // The product code from the first procedure row selects the lots. Only lots with
                // positive stock are returned.
                if (dtosPrincipales.Rows.Count > 0)
                {
                    string CodProducto = dtosPrincipales.Rows[0]["codigo"].ToString();

                    sql = @"select lu_codigo codigo,lu_ubicacion_bap ubicacion,lu_lote_bap N_Etiq ,lu_stock stock,lu_fecha_elab elaboracion,lu_fecha_cad caducidad from PL_Lote_Ub where lu_stock >0 and lu_codigo=@codigo";
                    ComandoSelect = CrearComando(sql, CommandType.Text);
                    AgregarParametro(ComandoSelect, "@codigo", CodProducto);
                    dtLotesProducto = new DataTable("PL_Lote_Ub");
                    Recuperar(dtLotesProducto);
                }
                else
                {


                    // A code counts as numeric when Convert.ToInt64 succeeds and the value is
                    // above zero. '007' passes as 7. '0' and '-3' fail the test, and 'A7' or a
                    // value beyond the Int64 range throws inside the empty catch, so esNumerico
                    // stays false.
                    bool esNumerico = false;
                    try
                    {
                        if (Convert.ToInt64(codigo) > 0)
                            esNumerico = true;
                    }
                    catch
                    {
                    }

                    if (esNumerico)
                    {

                        // Looks the code up as a barcode and joins the article to get its
                        // description and valor_proveedor, which is returned as upa.
                        sql = @"select cb.codigo,cb.codigo_barra,ar.descripcion,ar.valor_proveedor as upa from [EASYGESTIONEMPRESARIAL].dbo.[tbl_articulos_codigosbarra] cb with(nolock) left join [EASYGESTIONEMPRESARIAL].dbo.[tbl_articulos_codigosbarra] ab with(nolock) on cb.codigo_barra=ab.codigo_barra  inner join [EASYGESTIONEMPRESARIAL].dbo.tbl_articulos ar with(nolock) on ar.codigo=cb.codigo where cb.codigo_barra=@codigo";

                        objED_EASY.ComandoSelect = CrearComando(sql, CommandType.Text);
                        AgregarParametro(objED_EASY.ComandoSelect, "@codigo", codigo);
                        dtCodigoBarra = new DataTable("CodigoBarra");
                        objED_EASY.Recuperar(dtCodigoBarra);
                        if (dtCodigoBarra != null && dtCodigoBarra.Rows.Count > 0)
                        {
                            string CodProducto = dtCodigoBarra.Rows[0]["codigo"].ToString();

                            sql = @"select lu_codigo codigo,lu_ubicacion_bap ubicacion,lu_lote_bap N_Etiq ,lu_stock stock,lu_fecha_elab elaboracion,lu_fecha_cad caducidad  from PL_Lote_Ub where lu_stock >0 and lu_codigo=@codigo";
                            ComandoSelect = CrearComando(sql, CommandType.Text);
                            AgregarParametro(ComandoSelect, "@codigo", CodProducto);
                            dtLotesProducto = new DataTable("PL_Lote_Ub");
                            Recuperar(dtLotesProducto);

                        }

                    }

                }
                // Main-information results are checked first, so they win over barcode results
                // when both exist.
                if (dtosPrincipales.Rows.Count > 0)
                {
                    if (dtLotesProducto.Rows.Count > 0)
                    {
                        // The four new columns are filled from the first information row. Every
                        // lot therefore shows the same description, upa, lote and unified barcode,
                        // even when several lots are listed.
                        dtLotesProducto.Columns.Add("descripcion");
                        dtLotesProducto.Columns.Add("upa");
                        dtLotesProducto.Columns.Add("lote");
                        dtLotesProducto.Columns.Add("unificadoBarras");
                        foreach (DataRow row in dtLotesProducto.Rows)
                        {
                            row["descripcion"] = dtosPrincipales.Rows[0]["descripcion"].ToString();
                            row["upa"] = dtosPrincipales.Rows[0]["upa"].ToString();
                            row["lote"] = dtosPrincipales.Rows[0]["lote"].ToString();
                            row["unificadoBarras"] = dtosPrincipales.Rows[0]["rfl_codigo_barras_unificado"].ToString();

                        }
                        return dtLotesProducto;
                    }
                    else
                    {
                        // No lots with stock: one row in the same ten-column layout is returned so
                        // the product can still be shown. It has stock 0, an empty location and
                        // label, and 1900-01-01 in both date columns.
                        DataTable newDt = new DataTable();
                        newDt.Columns.Add("codigo");
                        newDt.Columns.Add("ubicacion");
                        newDt.Columns.Add("N_Etiq");
                        newDt.Columns.Add("stock");
                        newDt.Columns.Add("elaboracion");
                        newDt.Columns.Add("caducidad");
                        newDt.Columns.Add("descripcion");
                        newDt.Columns.Add("upa");
                        newDt.Columns.Add("lote");
                        newDt.Columns.Add("unificadoBarras");
                        DataRow dr = newDt.NewRow();
                        dr["codigo"] = dtosPrincipales.Rows[0]["codigo"].ToString();
                        dr["ubicacion"] = "";
                        dr["N_Etiq"] = "";
                        dr["stock"] = 0;
                        dr["elaboracion"] = "1900-01-01";
                        dr["caducidad"] = "1900-01-01";
                        dr["descripcion"] = dtosPrincipales.Rows[0]["descripcion"].ToString();
                        dr["upa"] = dtosPrincipales.Rows[0]["upa"].ToString();
                        dr["lote"] = "";
                        dr["unificadoBarras"] = dtosPrincipales.Rows[0]["rfl_codigo_barras_unificado"].ToString();
                        newDt.Rows.Add(dr);
                        return newDt;
                    }
                }
                else if (dtCodigoBarra.Rows.Count > 0)
                {
                    // Barcode path: the lote column of the lot rows is left unset, and the scanned
                    // barcode itself fills unificadoBarras.
                    if (dtLotesProducto.Rows.Count > 0)
                    {
                        dtLotesProducto.Columns.Add("descripcion");
                        dtLotesProducto.Columns.Add("upa");
                        dtLotesProducto.Columns.Add("lote");
                        dtLotesProducto.Columns.Add("unificadoBarras");
                        foreach (DataRow row in dtLotesProducto.Rows)
                        {
                            row["descripcion"] = dtCodigoBarra.Rows[0]["descripcion"].ToString();
                            row["upa"] = dtCodigoBarra.Rows[0]["upa"].ToString();
                            row["unificadoBarras"] = dtCodigoBarra.Rows[0]["codigo_barra"].ToString();

                        }
                        return dtLotesProducto;
                    }
                    else
                    {
                        DataTable newDt = new DataTable();
                        newDt.Columns.Add("codigo");
                        newDt.Columns.Add("ubicacion");
                        newDt.Columns.Add("N_Etiq");
                        newDt.Columns.Add("stock");
                        newDt.Columns.Add("elaboracion");
                        newDt.Columns.Add("caducidad");
                        newDt.Columns.Add("descripcion");
                        newDt.Columns.Add("upa");
                        newDt.Columns.Add("lote");
                        newDt.Columns.Add("unificadoBarras");
                        DataRow dr = newDt.NewRow();
                        dr["codigo"] = dtCodigoBarra.Rows[0]["codigo"].ToString();
                        dr["ubicacion"] = "";
                        dr["N_Etiq"] = "";
                        dr["stock"] = 0;
                        dr["elaboracion"] = "1900-01-01";
                        dr["caducidad"] = "1900-01-01";
                        dr["descripcion"] = dtCodigoBarra.Rows[0]["descripcion"].ToString();
                        dr["upa"] = dtCodigoBarra.Rows[0]["upa"].ToString();
                        dr["lote"] = "";
                        dr["unificadoBarras"] = dtCodigoBarra.Rows[0]["codigo_barra"].ToString();
                        newDt.Rows.Add(dr);
                        return newDt;
                    }
                }
                else
                    return null;

            }
            catch (Exception ex)
            {
                return null;
            }


        }

        /// <summary>
        /// Checks a scanned location code and returns its UBICACION_BAP row. Apostrophes are first
        /// changed to hyphens. The code must then be at least two characters long, start with a
        /// letter after trimming, and match a nombre exactly. Otherwise the shared error table is
        /// returned with one more row.
        /// </summary>
        public DataTable lecturaUbicacionUnificacionList(String ubicacion)
        {
            try
            {
                if (ubicacion.Length > 0)
                {
                    try
                    {
                        string ubicionvalida = ubicacion;
                        if (ubicionvalida.Contains("'"))
                        {
                            ubicionvalida.Replace("'", "-");
                            String cadena_reverso = "";
                            // Rebuilds the text one character at a time, writing '-' for each
                            // apostrophe, so A'01'3 becomes A-01-3 before the lookup.
                            for (int i = 0; i < ubicionvalida.Length; i++)
                            {
                                if (ubicionvalida.Substring(i, 1).Equals("'"))
                                {
                                    cadena_reverso += "-";
                                }
                                else
                                    cadena_reverso += ubicionvalida.Substring(i, 1);
                            }
                            ubicacion = cadena_reverso;
                        }

                        // For a one-character input this value is empty, and Convert.ToChar on an
                        // empty string throws FormatException, which the inner catch reports as an
                        // error row.
                        String dato_validacion_caja = ubicacion.Length > 1 ? ubicacion.Trim().Substring(0, 1) : "";

                        // Only codes whose first character is a letter are looked up. A leading
                        // digit or symbol, including a hyphen left by the apostrophe change, is
                        // rejected without a query.
                        if (Char.IsLetter(Convert.ToChar(dato_validacion_caja)))
                        {
                            String sql = "select * from UBICACION_BAP with(nolock) where  nombre = @nombre";
                            ComandoSelect = CrearComando(sql, CommandType.Text);
                            AgregarParametro(ComandoSelect, "@nombre", ubicacion);
                            DataTable dtinventario = new DataTable("UBICACION");
                            Recuperar(dtinventario);
                            if (dtinventario.Rows.Count == 0)
                            {
                                dterror.Rows.Add(new object[] { "error", "sacarubicacionBap", "Revisar, No existe la ubicación ingresada." });
                                return dterror;
                            }
                            return dtinventario;
                        }
                        else
                        {
                            
                            dterror.Rows.Add(new object[] { "error", "sacarubicacionBap", "Error, revisar la ubicación leida."});
                            return dterror;
                        }

                    }
                    catch (System.Exception ex)
                    {
                        dterror.Rows.Add(new object[] { "error", "sacarubicacionBap", "Error:" + ex.ToString() });
                        return dterror;
                    }
                }
                else
                {
                    dterror.Rows.Add(new object[] { "error", "lecturaUbicacionUnificacion", "Error, revisar la ubicación leida." });
                    return dterror;
                }
            }
            catch (System.Exception ex)
            {

                dterror.Rows.Add(new object[] { "error", "lecturaUbicacionUnificacion", "Error:" + ex.ToString() });
                return dterror;
            }

        }


        /// <summary>
        /// Sets se_estado to N on every row of the given request, in its own transaction. Returns
        /// OK or the update error. If the rollback itself fails, the rollback error is returned in
        /// place of the original one.
        /// </summary>
        public string LiberarSolicitudesExtraordinarias(string solicitud)
        {
            Transaccion = CrearTransaccion();
            try
            {

                String sql="update PL_SolicitudExtraordinaria set se_estado='N' where se_solicitud =@solicitud";
                ComandoUpdate = CrearComando(sql, CommandType.Text);
                AgregarParametro(ComandoUpdate, "@solicitud", solicitud);
                EjecutarNoQuery(ComandoUpdate);
                Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                try
                {
                    Transaccion.Rollback();
                }
                catch (Exception e)
                {
                    return e.Message;
                }
                return ex.Message;
            }
        }
       
        /// <summary>
        /// Reads a scanned product at an origin location for a unification move. Returns three
        /// tables. On success they are: the first information row with cantidad set to the total
        /// boxes at the origin, the origin lot rows with missing production dates filled in, and an
        /// empty table. On any problem the first two tables are empty and the third is the shared
        /// error table.
        /// </summary>
        public object[] lecturaArticuloUnificacionList(String codUB, String ubOrigen, String ubDestino)
        {
            LD_EASY objED_EASY = new LD_EASY("PLBODEGA", "BODCONEASY");

            objED_EASY.Transaccion = objED_EASY.CrearTransaccion();
            
           
            try
            {


                if (codUB.Length > 0)
                {
                    try
                    {

                        // Apostrophes become hyphens as in lecturaUbicacionUnificacionList, so the
                        // numeric test and the suffix test below see the corrected code.
                        string valida = codUB;
                        if (valida.Contains("'"))
                        {
                            valida.Replace("'", "-");
                            String cadena_reverso = "";
                            for (int i = 0; i < valida.Length; i++)
                            {
                                if (valida.Substring(i, 1).Equals("'"))
                                {
                                    cadena_reverso += "-";
                                }
                                else
                                    cadena_reverso += valida.Substring(i, 1);
                            }
                            codUB = cadena_reverso;
                        }
                        // Reset before the lookup so the checks below never see a product left
                        // over from an earlier call.
                        informacion = null;
                        bool esNumerico = false;
                        try
                        {
                            if (Convert.ToInt64(codUB) > 0)
                                esNumerico = true;
                        }
                        catch
                        {
                        }

                        // Numeric codes are tried as EAN first. Only when that returns no rows is
                        // the unified procedure called, with '/' changed to '-'.
                        if (esNumerico)
                        {
                            LoteEan = "";
                            String sql = "exec dbo.PA_RM_InformacioNEan @codigo";
                            objED_EASY.ComandoSelect = CrearComando(sql, CommandType.Text);
                            AgregarParametro(objED_EASY.ComandoSelect, "@codigo", codUB);

                            informacion = new DataTable("tbl_articulos");
                            objED_EASY.Recuperar(informacion);

                            if (informacion.Rows.Count == 0)
                            {
                                sql = "exec dbo.PA_RM_InformacionUnificada @codigo";
                                objED_EASY.ComandoSelect = CrearComando(sql, CommandType.Text);
                                AgregarParametro(objED_EASY.ComandoSelect, "@codigo", codUB.Replace('/', '-'));

                                informacion = new DataTable("RM_lotesAsignadosProducto");
                                objED_EASY.Recuperar(informacion);
                            }
                        }
                        else
                        {

                          
                            // Non-numeric codes follow the same SA-suffix rule as
                            // obtenerUbicacionBapCodigoList. A one-character code makes Substring
                            // throw, and the catch returns the error triple.
                            String dato = codUB.Substring(codUB.Length - 2);
                            if (dato.Equals("SA"))
                            {
                                String sql = "exec dbo.PA_RM_InformacioNoUnificada @codigo";
                                objED_EASY.ComandoSelect = CrearComando(sql, CommandType.Text);
                                AgregarParametro(objED_EASY.ComandoSelect, "@codigo", codUB.Substring(0, codUB.Length - 2));
                                informacion = new DataTable("tbl_articulos");
                                objED_EASY.Recuperar(informacion);
                            }
                            else
                            {
                                String sql = "exec dbo.PA_RM_InformacionUnificada @codigo";
                                objED_EASY.ComandoSelect = CrearComando(sql, CommandType.Text);
                                AgregarParametro(objED_EASY.ComandoSelect, "@codigo", codUB.Replace('/', '-'));

                                informacion = new DataTable("RM_lotesAsignadosProducto");
                                objED_EASY.Recuperar(informacion);
                            }

                        }
                        // No rows is reported with the scanned code in the message. The next
                        // branch needs at least one row because it reads codigo from the first
                        // one.
                        if (informacion != null && informacion.Rows.Count == 0)
                        {
                            DataTable dt = new DataTable();
                            DataTable dt2 = new DataTable();
                            dterror.Rows.Add(new object[] { "error", "lecturaArticuloUnificacion", "No existe información del código leído: " + codUB });
                            object[] tablas = new object[] { dt, dt2, dterror };
                            return tablas;
                        }
                        else if (informacion != null && informacion.Rows.Count > 0)
                        {


                            dtinfoprod = informacion.Copy();
                            // Only lots at the origin location with positive stock are loaded.
                            // Their lu_stock values add up to the total returned in cantidad.
                            string sql = "select * from PL_Lote_Ub (nolock) where lu_ubicacion_bap=@ubicacion and lu_codigo=@codigo and lu_stock>0";
                            ComandoSelect = CrearComando(sql, CommandType.Text);
                            AgregarParametro(ComandoSelect, "@ubicacion", ubOrigen);
                            AgregarParametro(ComandoSelect, "@codigo", informacion.Rows[0]["codigo"].ToString());
                            tblUbaporigen = new DataTable("PL_Lote_Ub");
                            Recuperar(tblUbaporigen);
                            var unidades=0;
                            if (tblUbaporigen != null && tblUbaporigen.Rows.Count > 0)
                            {

                                // Several lots: each lot's stock is added to the total. When a
                                // lot's production date is blank, it is taken from the information
                                // row whose lote_asignado equals that lot's lu_lote_bap.
                                if (tblUbaporigen.Rows.Count > 1)//tienen varios lotes asignados
                                {
                                    foreach (DataRow item in tblUbaporigen.Rows)
                                    {
                                        // int.Parse needs whole-number text. A value such as
                                        // '3.5', or an empty stock, throws, and the catch returns
                                        // the error triple.
                                        unidades += int.Parse(item["lu_stock"].ToString());

                                              // The filter is set on the default view of
                                              // informacion and left there. The final
                                              // FirstOrDefault reads the table's rows directly
                                              // through AsEnumerable, so the filter does not
                                              // affect it.
                                              informacion.DefaultView.RowFilter =  "lote_asignado='" + item["lu_lote_bap"].ToString() + "'";
                                            DataTable lotes = informacion.DefaultView.ToTable();
                                        if (lotes.Rows.Count > 0)
                                        {
                                            if (item["lu_fecha_elab"].ToString().Length == 0)
                                            {
                                                // A seven-character value is treated as year and
                                                // month and turned into a full date by appending
                                                // -01. A value of any other length is copied
                                                // unchanged.
                                                if (lotes.Rows[0]["elaboracion"].ToString().Length==7)
                                                    item["lu_fecha_elab"] = lotes.Rows[0]["elaboracion"].ToString() + "-01";
                                                else
                                                item["lu_fecha_elab"] = lotes.Rows[0]["elaboracion"].ToString();
                                            }
                                        }
                                        else {

                                            // No matching information row: a blank production date
                                            // is set to 364 days before now, in the format
                                            // yyyy/MM/dd.
                                            if (item["lu_fecha_elab"].ToString().Length == 0)
                                                item["lu_fecha_elab"] = System.DateTime.Now.AddDays(-364).ToString("yyyy/MM/dd");
                                        }
                                    }
                                }
                                else//es un solo lote asignado
                                {

                                    // Single lot: the same filling as above, except that a
                                    // seven-character elaboration value is copied without
                                    // appending -01.
                                    unidades += int.Parse(tblUbaporigen.Rows[0]["lu_stock"].ToString());

                                    informacion.DefaultView.RowFilter = "lote_asignado='" + tblUbaporigen.Rows[0]["lu_lote_bap"] + "'";
                                    DataTable lotes = informacion.DefaultView.ToTable();
                                    if (lotes.Rows.Count > 0)
                                    {
                                        if (tblUbaporigen.Rows[0]["lu_fecha_elab"].ToString().Length == 0)
                                        {
                                            tblUbaporigen.Rows[0]["lu_fecha_elab"] =lotes.Rows[0]["elaboracion"].ToString();
                                        }
                                    }
                                    else {

                                        if (tblUbaporigen.Rows[0]["lu_fecha_elab"].ToString().Length == 0)
                                            tblUbaporigen.Rows[0]["lu_fecha_elab"] = System.DateTime.Now.AddDays(-364).ToString("yyyy/MM/dd");
                                    }
                                }
                            }
                            else
                            {
                                // The origin has no stock of this product: the error triple is
                                // returned with the scanned code in the message.
                                DataTable dt = new DataTable();
                                DataTable dt2 = new DataTable();
                                dterror.Rows.Add(new object[] { "error", "lecturaArticuloUnificacion", "La ubicación de origen no tiene stock del código leído: " + codUB });
                                object[] tablas = new object[] { dt, dt2, dterror };
                                return tablas;
                            }


                            // Only the first information row is returned, imported into an empty
                            // clone so the other rows are left out. Its cantidad is overwritten
                            // with the summed origin stock, so lots of 4 and 6 boxes give 10.
                            DataRow dr = informacion.AsEnumerable().FirstOrDefault();
                            DataTable newDt = informacion.Clone();
                            if (dr != null)
                            {
                                newDt.ImportRow(dr);
                            }
                            foreach (DataRow row in newDt.Rows)
                            {
                                row["cantidad"] = unidades;
                            }
                            DataTable dtsinInformacion = new DataTable();
                            // Success triple. Its third table is empty, while every error result
                            // in this method puts dterror, with at least one row, in that
                            // position.
                            object[] tablas2 = new object[] { newDt, tblUbaporigen, dtsinInformacion };
                            return tablas2;
                        }
                        else
                        {
                            DataTable dtt = new DataTable();
                            DataTable dtt2 = new DataTable();
                            dterror.Rows.Add(new object[] { "error", "lecturaArticuloUnificacion", "Error, no existe información del código leído." });
                            object[] tablas3 = new object[] { dtt, dtt2, dterror };
                            return tablas3;
                        }

                    }
                    catch (System.Exception ex)
                    {
                        DataTable dtt = new DataTable();
                        DataTable dtt2 = new DataTable();
                        dterror.Rows.Add(new object[] { "error", "lecturaArticuloUnificacion", "Error:" + ex.ToString() });
                        object[] tablas3 = new object[] { dtt, dtt2, dterror };
                        return tablas3;
                    }
                }
                else
                {
                    DataTable dtt = new DataTable();
                    DataTable dtt2 = new DataTable();
                    dterror.Rows.Add(new object[] { "error", "lecturaArticuloUnificacion", "Error, revisar el código leído." });
                    object[] tablas3 = new object[] { dtt, dtt2, dterror };
                    return tablas3;
                }

            }
            catch (System.Exception ex)
            {
                DataTable dtt = new DataTable();
                DataTable dtt2 = new DataTable();
                dterror.Rows.Add(new object[] { "error", "lecturaArticuloUnificacion", "Error:" + ex.ToString() });
                object[] tablas3 = new object[] { dtt, dtt2, dterror };
                return tablas3;
            }
        }

        




        #region GUARDAR_ENTRADASWITCH

        /// <summary>
        /// Saves an entry movement and an exit movement together in one transaction. EntradaSwitch
        /// and SalidaSwitch each reserve a movement number and recompute stock in memory. Their
        /// seven tables each are then written in order, entry first. Any exception rolls everything
        /// back and returns the message. OK is returned only after the commit.
        /// </summary>
        public String GuardarEntradaSalidaSwitch(object[] tablasS, object[] tablasE)
        {
            Transaccion = CrearTransaccion();
            // Resets the list of codes with stock problems; each switch method resets it again
            // before filling it.
            productos = "''";
            try
            {
                // The entry runs first, so its counter increment comes before the exit's. If
                // either helper fails, it rolls back the shared transaction and returns null,
                // which leads to the incomplete-information message below.
                Array registroE = EntradaSwitch(tablasE);
                Array registroS = SalidaSwitch(tablasS);
                if ((registroS != null && registroS.Length > 0) && (registroE != null && registroE.Length > 0))
                {

                    // The entry's header, lines and five related tables, then the same seven for
                    // the exit. Within each set the header comes first, so the movement header is
                    // inserted before its lines.
                    DataTable[] Tablas = { (DataTable)registroE.GetValue(0), (DataTable)registroE.GetValue(1), (DataTable)registroE.GetValue(2),
                    (DataTable)registroE.GetValue(3),(DataTable)registroE.GetValue(4),(DataTable)registroE.GetValue(5),(DataTable)registroE.GetValue(6),
                    (DataTable)registroS.GetValue(0), (DataTable)registroS.GetValue(1), (DataTable)registroS.GetValue(2),(DataTable)registroS.GetValue(3),
                    (DataTable)registroS.GetValue(4),(DataTable)registroS.GetValue(5),(DataTable)registroS.GetValue(6)};

                    for (int indice = 0; indice < Tablas.Length; indice++)
                    {
                        DataTable t = Tablas[indice];
                        if (t != null)
                        {
                            // The table name decides how it is written. Movement lines, headers
                            // and PL_PerchadoMovil rows are always inserted, and UBICACION rows
                            // are always updated. PL_BODEGA and PL_Lote_Ub rows are inserted or
                            // updated one at a time. A table with any other name is not written.
                            switch (t.TableName)
                            {

                                case "ABASTESIMIENTO_UBICACION":
                                    guardarTabla(t, true);
                                    break;
                                case "PL_BODEGA":
                                    // Each row is inserted or updated on its own. A select built
                                    // from the primary key that the switch method set shows
                                    // whether the row exists: an existing row is updated in all
                                    // its columns, and a missing one is inserted. The row is
                                    // written from a one-row clone of t so guardarTabla handles
                                    // only that row.
                                    foreach (DataRow fila in t.Rows)
                                    {
                                        string sql = "select * from " + t.TableName + " with(nolock) where " + Sentewhere(t, fila);
                                        ComandoSelect = CrearComando(sql, CommandType.Text);
                                        DataTable dto = new DataTable(t.TableName);
                                        Recuperar(dto);
                                        if (dto.Rows.Count > 0)
                                        {
                                            dto.PrimaryKey = new DataColumn[] { };
                                            DataColumn[] key2 = new DataColumn[t.PrimaryKey.Length];
                                            int i2 = 0;
                                            foreach (DataColumn keys in t.PrimaryKey)
                                            {
                                                key2[i2] = dto.Columns[keys.ColumnName];
                                                i2++;
                                            }
                                            // t.Clone copies the columns and primary key but no
                                            // rows, so the clone holds just this row's values,
                                            // added through ItemArray.
                                            dto = t.Clone();
                                            dto.NewRow();
                                            dto.Rows.Add(fila.ItemArray);
                                            guardarTabla(dto, false);

                                        }
                                        else
                                        {
                                            dto = t.Clone();
                                            dto.NewRow();
                                            dto.Rows.Add(fila.ItemArray);
                                            guardarTabla(dto, true);
                                        }
                                    }
                                    break;
                                case "UBICACION":
                                    guardarTabla(t, false);
                                    break;
                                case "ABASTESIMIENTO_UBICACION_CAB":
                                    guardarTabla(t, true);
                                    break;
                                case "PL_PerchadoMovil":
                                    guardarTabla(t, true);
                                    break;
                                case "PL_Lote_Ub":
                                    foreach (DataRow fila in t.Rows)
                                    {
                                        string sql = "select * from " + t.TableName + " with(nolock) where " + Sentewhere(t, fila);
                                        ComandoSelect = CrearComando(sql, CommandType.Text);
                                        DataTable dto = new DataTable(t.TableName);
                                        Recuperar(dto);
                                        if (dto.Rows.Count > 0)
                                        {
                                            dto.PrimaryKey = new DataColumn[] { };
                                            DataColumn[] key2 = new DataColumn[t.PrimaryKey.Length];
                                            int i2 = 0;
                                            foreach (DataColumn keys in t.PrimaryKey)
                                            {
                                                key2[i2] = dto.Columns[keys.ColumnName];
                                                i2++;
                                            }
                                            dto = t.Clone();
                                            dto.NewRow();
                                            dto.Rows.Add(fila.ItemArray);
                                            guardarTabla(dto, false);

                                        }
                                        else
                                        {
                                            dto = t.Clone();
                                            dto.NewRow();
                                            dto.Rows.Add(fila.ItemArray);
                                            guardarTabla(dto, true);
                                        }
                                    }

                                    break;

                            }

                        }



                    }
                    // The commit comes only after every table has been written; nothing is
                    // committed part way through.
                    Transaccion.Commit();
                    return "OK";
                }
                else
                {
                    return "Error, revisar que la información este completa.";

                }
            }
            catch (Exception ex)
            {
                try
                {
                    Transaccion.Rollback();
                }
                catch (Exception p)
                {
                    return p.Message;
                }
                return ex.Message;
            }
        }

        /// <summary>
        /// Entry-only form of GuardarEntradaSalidaSwitch. It makes one counter reservation and
        /// writes seven tables, using the same name rules, in one transaction.
        /// </summary>
        public String GuardarEntradaSwitch(object[] tablasE)
        {
            Transaccion = CrearTransaccion();
            productos = "''";
            try
            {

                Array registroE = EntradaSwitch(tablasE);
                if (registroE != null && registroE.Length > 0)
                {

                    DataTable[] Tablas = { (DataTable)registroE.GetValue(0), (DataTable)registroE.GetValue(1), (DataTable)registroE.GetValue(2),
                    (DataTable)registroE.GetValue(3),(DataTable)registroE.GetValue(4),(DataTable)registroE.GetValue(5),
                    (DataTable)registroE.GetValue(6)};

                    for (int indice = 0; indice < Tablas.Length; indice++)
                    {
                        DataTable t = Tablas[indice];
                        if (t != null)
                        {
                            switch (t.TableName)
                            {

                                case "ABASTESIMIENTO_UBICACION":
                                    guardarTabla(t, true);
                                    break;
                                case "PL_BODEGA":
                                    foreach (DataRow fila in t.Rows)
                                    {
                                        string sql = "select * from " + t.TableName + " with(nolock) where " + Sentewhere(t, fila);
                                        ComandoSelect = CrearComando(sql, CommandType.Text);
                                        DataTable dto = new DataTable(t.TableName);
                                        Recuperar(dto);
                                        if (dto.Rows.Count > 0)
                                        {
                                            dto.PrimaryKey = new DataColumn[] { };
                                            DataColumn[] key2 = new DataColumn[t.PrimaryKey.Length];
                                            int i2 = 0;
                                            foreach (DataColumn keys in t.PrimaryKey)
                                            {
                                                key2[i2] = dto.Columns[keys.ColumnName];
                                                i2++;
                                            }
                                            dto = t.Clone();
                                            dto.NewRow();
                                            dto.Rows.Add(fila.ItemArray);
                                            guardarTabla(dto, false);

                                        }
                                        else
                                        {
                                            dto = t.Clone();
                                            dto.NewRow();
                                            dto.Rows.Add(fila.ItemArray);
                                            guardarTabla(dto, true);
                                        }
                                    }
                                    break;
                                case "UBICACION":
                                    guardarTabla(t, false);
                                    break;
                                case "ABASTESIMIENTO_UBICACION_CAB":
                                    guardarTabla(t, true);
                                    break;
                                case "PL_PerchadoMovil":
                                    guardarTabla(t, true);
                                    break;
                                case "PL_Lote_Ub":
                                    foreach (DataRow fila in t.Rows)
                                    {
                                        string sql = "select * from " + t.TableName + " with(nolock) where " + Sentewhere(t, fila);
                                        ComandoSelect = CrearComando(sql, CommandType.Text);
                                        DataTable dto = new DataTable(t.TableName);
                                        Recuperar(dto);
                                        if (dto.Rows.Count > 0)
                                        {
                                            dto.PrimaryKey = new DataColumn[] { };
                                            DataColumn[] key2 = new DataColumn[t.PrimaryKey.Length];
                                            int i2 = 0;
                                            foreach (DataColumn keys in t.PrimaryKey)
                                            {
                                                key2[i2] = dto.Columns[keys.ColumnName];
                                                i2++;
                                            }
                                            dto = t.Clone();
                                            dto.NewRow();
                                            dto.Rows.Add(fila.ItemArray);
                                            guardarTabla(dto, false);

                                        }
                                        else
                                        {
                                            dto = t.Clone();
                                            dto.NewRow();
                                            dto.Rows.Add(fila.ItemArray);
                                            guardarTabla(dto, true);
                                        }
                                    }

                                    break;

                            }

                        }



                    }
                    Transaccion.Commit();
                    return "OK";
                }
                else
                {
                    return "Error, revisar que la información este completa.";

                }
            }
            catch (Exception ex)
            {
                try
                {
                    Transaccion.Rollback();
                }
                catch (Exception p)
                {
                    return p.Message;
                }
                return ex.Message;
            }
        }

        /// <summary>
        /// Builds the WHERE text from the table's primary key and the row's values. String and
        /// DateTime keys are quoted; other types are written bare. A key of (ub_id int, pr_cod
        /// string) with values 3 and 'A1' gives "ub_id= 3 and pr_cod= 'A1'". A table with no
        /// primary key returns an empty string.
        /// </summary>
        private string Sentewhere(DataTable dt, DataRow fila)
        {

            string where = "";
            foreach (DataColumn cabecera in dt.PrimaryKey)
            {
                if (cabecera.DataType.Name.Equals("String") || cabecera.DataType.Name.Equals("DateTime"))
                {
                    if (where.Equals(""))
                        where += cabecera.ColumnName + "= '" + fila[cabecera.ColumnName].ToString() + "'";
                    else
                        where += " and " + cabecera.ColumnName + "= '" + fila[cabecera.ColumnName].ToString() + "'";
                }
                else
                {
                    if (where.Equals(""))
                        where += cabecera.ColumnName + "= " + fila[cabecera.ColumnName].ToString();
                    else
                        where += " and " + cabecera.ColumnName + "= " + fila[cabecera.ColumnName].ToString();
                }
            }
            return where;
        }


        /// <summary>
        /// Writes every row of the table as literal SQL. With nuevo true it builds an INSERT;
        /// otherwise it builds an UPDATE of every column, matched on the primary key through
        /// Sentewhere. The table name is used as the SQL target, so it must be the real table. Each
        /// row runs as its own statement through ComandoInsert or ComandoUpdate.
        /// </summary>
        public void guardarTabla(DataTable dttabla, Boolean nuevo)
        {
            String query = "";
            if (nuevo)
            {
                foreach (DataRow fila in dttabla.Rows)
                {
                    string sentIn = "insert into " + dttabla.TableName + " (";
                    string insertcabecera = "";
                    string insertvalores = "";
                    foreach (DataColumn cabecera in dttabla.Columns)
                    {
                        // Column names are listed in table order, so they line up with the values
                        // built in the same loop.
                        if (insertcabecera.Equals(""))
                            insertcabecera += cabecera.ColumnName;
                        else
                            insertcabecera += "," + cabecera.ColumnName;
                        // String values are quoted with inner apostrophes doubled, so a'b is sent
                        // as 'a''b'.
                        if (cabecera.DataType.Name.Equals("String") || cabecera.DataType.Name.Equals("DateTime"))
                        {
                            if (insertvalores.Equals(""))
                            {
                                if (cabecera.DataType.Name.Equals("DateTime"))
                                {
                                    insertvalores += ",CONVERT(DATETIME, getdate(), 120)";
                                }
                                else
                                    insertvalores += "'" + fila[cabecera.ColumnName].ToString().Replace("'", "''") + "'";
                            }
                            else
                            {
                                if (cabecera.DataType.Name.Equals("DateTime"))
                                {
                                    if (cabecera.DataType.Name.Equals("DateTime"))
                                    {
                                        // DateTime values after the first column are sent as the
                                        // row's text inside CONVERT with style 120.
                                        insertvalores += ", CONVERT(DATETIME, '" + fila[cabecera.ColumnName].ToString() + "', 120) ";
                                    }
                                }
                                else
                                    insertvalores += ",'" + fila[cabecera.ColumnName].ToString().Replace("'", "''") + "'";
                            }
                        }
                        else
                        {
                            // Other types use their ToString text with commas changed to dots, so
                            // a decimal shown as 12,5 is sent as 12.5. Empty text, such as that of
                            // DBNull, becomes NULL.
                            if (insertvalores.Equals(""))
                                insertvalores += fila[cabecera.ColumnName].ToString().Replace(',', '.').Trim().Equals("") ? "NULL" : fila[cabecera.ColumnName].ToString().Replace(',', '.');
                            else
                                insertvalores += "," + (fila[cabecera.ColumnName].ToString().Replace(',', '.').Trim().Equals("") ? "NULL" : fila[cabecera.ColumnName].ToString().Replace(',', '.'));
                        }
                    }
                    sentIn += insertcabecera + ") values (" + insertvalores + ")";

                    ComandoInsert = CrearComando(sentIn, CommandType.Text);
                    EjecutarNoQuery(ComandoInsert);
                }
            }
            else
            {
                // Update: every column, keys included, is set from the row. For a string column,
                // DBNull becomes an empty quoted string rather than NULL, because only non-string
                // types get the NULL rule.
                foreach (DataRow fila in dttabla.Rows)
                {
                    string sentIn = "update " + dttabla.TableName + " set ";
                    string insertvalores = "";
                    string valor = "";
                    foreach (DataColumn cabecera in dttabla.Columns)
                    {
                        if (cabecera.DataType.Name.Equals("String") || cabecera.DataType.Name.Equals("DateTime"))
                        {
                            if (cabecera.DataType.Name.Equals("DateTime"))
                            {
                                valor = "CONVERT(DATETIME, '" + fila[cabecera.ColumnName].ToString() + "', 120) ";
                            }
                            else
                                valor = "'" + fila[cabecera.ColumnName].ToString().Replace("'", "''") + "'";
                        }
                        else
                        {
                            valor = (fila[cabecera.ColumnName].ToString().Replace(',', '.').Trim().Equals("") ? "NULL" : fila[cabecera.ColumnName].ToString().Replace(',', '.'));
                        }
                        if (insertvalores.Equals(""))
                            insertvalores += cabecera.ColumnName + "=" + valor;
                        else
                            insertvalores += "," + cabecera.ColumnName + "=" + valor;
                    }
                    // The key values held in the row decide which database row changes.
                    sentIn += insertvalores + " where " + Sentewhere(dttabla, fila);

                    ComandoUpdate = CrearComando(sentIn, CommandType.Text);
                    EjecutarNoQuery(ComandoUpdate);
                }
            }


        }

        /// <summary>
        /// Prepares an exit movement for saving. It reserves a movement number by adding 2 to the
        /// CONTADORES counter and stamps it on the header and lines. It then gathers stock figures
        /// from three queries, recalculates stock, buffer, box counts and running balances on the
        /// caller's tables, and sets the primary keys that guardarTabla and Sentewhere need.
        /// Returns the seven tables in write order, or null after rolling back the shared
        /// transaction.
        /// </summary>
        public object[] SalidaSwitch(object[] tablas)
        {
            productos = "''";

            try
            {

                // Input slots: 0 holds the movement lines; 1 and 2 become keyed by UB_ID and
                // PR_COD, and slot 2 supplies stockdet, max and stockpulmon and receives
                // stockcaja; 3 holds the table keyed by ID, ITEM and PR_COD; 4 holds the movement
                // header; 5 holds rows keyed by pm_ columns; 6 holds rows keyed by lu_ columns.
                // Slots 3 and 4 are read crosswise into dt5 and dt4.
                DataTable dt = (DataTable)tablas.GetValue(0);
                DataTable dt2 = (DataTable)tablas.GetValue(1);
                DataTable dt3 = (DataTable)tablas.GetValue(2);
                DataTable dt4 = (DataTable)tablas.GetValue(4);
                DataTable dt5 = (DataTable)tablas.GetValue(3);
                DataTable dt6 = (DataTable)tablas.GetValue(5);
                DataTable dt7 = (DataTable)tablas.GetValue(6);


                // Reads the movement counter and writes back its value plus 2. A counter of 100
                // gives this movement the number 102 and stores 102.
                string sql = "select * from CONTADORES with(nolock) WHERE NombreTabla IN ('ABASTESIMIENTO_UBICACION') ";
                ComandoSelect = CrearComando(sql, CommandType.Text);
                DataTable dtCont1 = new DataTable("CONTADORES");
                Recuperar(dtCont1);
                int cont = Convert.ToInt32(dtCont1.Rows[0]["contador"]) + 2;
                String actulizar = "update CONTADORES set Contador= " + cont + " where NombreTabla ='ABASTESIMIENTO_UBICACION'";
                ComandoUpdate = CrearComando(actulizar, CommandType.Text);
                EjecutarNoQuery(ComandoUpdate);

                StringBuilder sb = new StringBuilder();
                StringBuilder sbi = new StringBuilder();

                // The header and every line get the reserved number. A document number of -1, or a
                // blank one on the lines, is replaced by the same number.
                dt4.Rows[0]["id_movimiento"] = cont;
                if (dt4.Rows[0]["abu_numero_documento"].ToString().Equals("-1"))
                    dt4.Rows[0]["abu_numero_documento"] = cont;

                foreach (DataRow dr in dt.Rows)
                {
                    dr["id_movimiento"] = cont;
                    if (dr["abu_numero_documento"].ToString().Equals("-1") || dr["abu_numero_documento"].ToString().Equals(""))
                        dr["abu_numero_documento"] = cont;
                    // Builds the IN lists used below. The trailing '' and -1 keep the lists well
                    // formed and never empty: codes A1 and B2 at locations 3 and 7 give
                    // ('A1','B2','') and (3,7,-1).
                    sb.Append("'" + dr["codigo"].ToString() + "',");
                    sbi.Append(dr["ub_id"].ToString() + ",");
                }

                sb.Append("''");
                sbi.Append("-1");

                DataTable dtArtEasy = new DataTable("tblArtEasy");
                dtArtEasy = null;
                DataTable dt2s = null;


                // Lists active companies that have a ws_bodega service. Those whose code also
                // appears in pv_ipservidor are marked PRINCIPAL.
                String sqlip = @"
                            select
                            case when e.pem_codigo in (select pem_codigo  from [EASY].[EasyGestionEmpresarial].[dbo].[pv_ipservidor] with(nolock)) then 'PRINCIPAL' else 'SECUNDARIO' end tipoEmpresa,
                            ei.* from [EASY].[EasyGestionEmpresarial].[dbo].[GE_PAR_Empresas] e with(nolock)
                            inner join [EASY].[EasyGestionEmpresarial].[dbo].[GE_PAR_EmpresasIpServicios] ei with(nolock) on
                            e.pem_codigo = ei.pem_codigo
                            where pem_estado = 'ACTIVO'
                            and pes_nombre = 'ws_bodega'
                        ";
                ComandoSelect = CrearComando(sqlip, CommandType.Text);
                DataTable dtIpsrvceasy = new DataTable("pv_ipservidor");

                Recuperar(dtIpsrvceasy);
                // Only PRINCIPAL rows run the existences query for idbodega '001'. Results are
                // merged by code: the first result is copied whole, and each later one adds its
                // existencias to the row already held or appends codes not yet present, so 40 and
                // 25 give 65. If no row is PRINCIPAL the table stays null, the first Select on it
                // throws, and the catch takes over.
                foreach (DataRow drIpsrvceasy in dtIpsrvceasy.Rows)
                {
                    sql = "select distinct ar.codigo, bp.existencias, valor_pos,valor_proveedor from [EASY].[EasyGestionEmpresarial].[dbo].[tbl_bodegaproducto] bp with(nolock) inner join [EASY].[EasyGestionEmpresarial].[dbo].[tbl_articulos] ar with(nolock) on bp.codigo = ar.codigo where idbodega = '001' and ar.codigo in (";
                    sql = sql + sb + ")";
                    if (drIpsrvceasy["tipoEmpresa"].ToString().Equals("PRINCIPAL"))
                        ComandoSelect = CrearComando(sql, CommandType.Text);
                    else
                        continue;
                    dt2s = new DataTable("tbl_bodegaproducto");
                    Recuperar(dt2s);
                    if (dtArtEasy == null)
                        dtArtEasy = dt2s.Copy();
                    else
                    {
                        foreach (DataRow drArt in dt2s.Rows)
                        {
                            DataRow[] drExis = dtArtEasy.Select("codigo = '" + drArt["codigo"].ToString() + "'");
                            if (drExis != null && drExis.Length >= 1)
                            {
                                // sumExis totals every row already held for the code, and that sum
                                // plus the new value is written to the first of those rows.
                                decimal sumExis = Convert.ToDecimal(dtArtEasy.Compute("sum(existencias)", "codigo = '" + drArt["codigo"].ToString() + "'"));
                                drExis[0]["existencias"] = (sumExis + Convert.ToDecimal(drArt["existencias"]));
                            }
                            else
                                if (drExis.Length == 0)
                                dtArtEasy.Rows.Add(drArt.ItemArray);
                        }
                    }

                }

                DataTable dt5s = new DataTable("ABASTESIMIENTO_UBICACION");

                // Latest balance for each product and location: for each (codigo, ub_id) pair this
                // is the line with the highest id_movimiento, whose abu_saldo is the starting
                // point for the new balances.
                sql = "SELECT * FROM dbo.ABASTESIMIENTO_UBICACION ud with(nolock) INNER JOIN ( SELECT codigo,ub_id,MAX(id_movimiento)AS id_movimiento FROM dbo.ABASTESIMIENTO_UBICACION with(nolock) WHERE codigo IN (" + sb + ") AND ub_id IN (" + sbi + ") GROUP BY codigo,ub_id ) AS um ON ud.id_movimiento = um.id_movimiento AND ud.codigo = um.codigo AND ud.ub_id = um.ub_id ";

                ComandoSelect = CrearComando(sql, CommandType.Text);
                dt5s = new DataTable("ABASTECIMIENTO_UBIACION");
                Recuperar(dt5s);
                DataTable dt6s = new DataTable("PL_BODEGA");
                // Current PL_BODEGA stock rows for every code in the movement, across all
                // locations. The loop edits these rows in memory, so changes made for one line
                // show up in the sums computed for later lines.
                sql = "select * from PL_BODEGA with(nolock) where pr_cod in (" + sb + ")";
                ComandoSelect = CrearComando(sql, CommandType.Text);
                dt6s = new DataTable("PL_BODEGA");
                Recuperar(dt6s);

                DataRow[] drSal = null;
                DataRow[] drIn = null;
                DataRow[] drBo = null;
                DataRow[] drUb = null;
                decimal value = 0;
                // The loop walks a copy of the lines. The rows of dt itself, found through Select,
                // are the ones edited and returned.
                DataTable copydt = dt.Copy();

                DataRow[] drArtLote = null;
                DataRow headLoteNew = null;

                foreach (DataRow dr in copydt.Rows)
                {

                    // For each line: drIn holds the lines with the same code and location, drUb
                    // the product's PL_BODEGA row at that location, drSal its merged existences,
                    // and drBo its row in slot 2. A code missing from the existences or from slot
                    // 2 makes the [0] index throw, and the whole movement fails.
                    drIn = dt.Select("codigo = '" + dr["codigo"].ToString() + "' and ub_id = " + dr["ub_id"].ToString());
                    drUb = dt6s.Select("pr_cod = '" + dr["codigo"].ToString() + "' and ub_id = " + dr["ub_id"].ToString());
                    drSal = dtArtEasy.Select("codigo = '" + dr["codigo"].ToString() + "'");
                    drBo = dt3.Select("pr_cod = '" + dr["codigo"].ToString() + "'");
                    int existencias = Convert.ToInt32(drSal[0]["existencias"]);
                    int stockdet, stockmax;
                    stockdet = Convert.ToInt32(drBo[0]["stockdet"]);
                    stockmax = Convert.ToInt32(drBo[0]["max"]);
                    int stockpulmon = Convert.ToInt32(drBo[0]["stockpulmon"]);
                    int disponibilidad = stockmax - stockdet;

                    // The first line for a code and location decides the branch, so every line at
                    // that location follows that first line's tipo.
                    if (drIn[0]["tipo"].ToString().Equals("ENTRADA"))
                    {
                        headLoteNew = dt.NewRow();
                        headLoteNew.ItemArray = drIn[0].ItemArray;
                        // ENTRADA: value starts as the total entry stock for the code across this
                        // movement.
                        value = Convert.ToDecimal(dt.Compute("SUM(stock)", "codigo = '" + dr["codigo"].ToString() + "' and tipo = 'ENTRADA'"));

                        // When the product already has a PL_BODEGA row at this location, value
                        // also gets the product's PL_BODEGA stock over all locations, and that
                        // row's stock rises by the line stock. stock_proveedor rises by the line
                        // stock divided by valor_proveedor in integer arithmetic, so 30 units with
                        // valor_proveedor 12 add 2.
                        if (drUb.Length != 0)
                        {
                            value += Convert.ToDecimal(dt6s.Compute("SUM(stock)", "pr_cod = '" + dr["codigo"].ToString() + "'"));
                            drUb[0]["stock"] = Convert.ToInt32(drUb[0]["stock"]) + Convert.ToInt32(dr["stock"]);
                            drUb[0]["stock_proveedor"] = Convert.ToInt32(drUb[0]["stock_proveedor"]) + Convert.ToInt32(dr["stock"]) / Convert.ToInt32(drSal[0]["valor_proveedor"]);
                        }

                        // existencias is divided by valor_pos with integer division and then
                        // split: stockcaja gets value and stockpulmon gets the rest. 1200 with
                        // valor_pos 12 gives 100; with value 80, stockcaja is 80 and stockpulmon
                        // is 20.
                        existencias = existencias / Convert.ToInt32(drSal[0]["valor_pos"]);
                        int stockbodega = existencias - Convert.ToInt32(value);
                        drBo[0]["stockpulmon"] = existencias - value;
                        drBo[0]["stockcaja"] = value;

                        // The new balance is the line stock plus the last saved abu_saldo for that
                        // code and location, or just the line stock when there is none. A previous
                        // balance of 15 and a line of 10 give 25.
                        drArtLote = dt5s.Select("codigo = '" + dr["codigo"].ToString() + "' and ub_id =" + drIn[0]["ub_id"].ToString());

                        if (drArtLote.Length != 0)
                            drIn[0]["abu_saldo"] = Convert.ToInt32(drIn[0]["stock"]) + Convert.ToInt32(drArtLote[0]["abu_saldo"]);
                        else
                            drIn[0]["abu_saldo"] = Convert.ToInt32(drIn[0]["stock"]);

                    }
                    else if (drIn[0]["tipo"].ToString().Equals("SALIDA"))
                    {
                        // SALIDA: drIn is narrowed to exit lines at this location. value becomes
                        // the product's PL_BODEGA stock across locations minus all exit stock for
                        // the code in this movement.
                        drIn = dt.Select("codigo = '" + dr["codigo"].ToString() + "' and tipo = 'SALIDA' and ub_id =" + dr["ub_id"].ToString());
                        drBo = dt3.Select("pr_cod = '" + dr["codigo"].ToString() + "'");


                        value = Convert.ToDecimal(dt6s.Compute("SUM(stock)", "pr_cod = '" + dr["codigo"].ToString() + "'"));
                        value -= Convert.ToDecimal(dt.Compute("SUM(stock)", "codigo = '" + dr["codigo"].ToString() + "' and tipo = 'SALIDA'"));

                        // The location row loses the line stock, and stock_proveedor loses the
                        // line stock divided by valor_proveedor, with the integer division done
                        // before the subtraction. If the location stock falls below zero, the code
                        // is added to productos.
                        if (drUb.Length != 0)
                        {
                            drUb[0]["stock"] = (Convert.ToInt32(drUb[0]["stock"]) - Convert.ToInt32(dr["stock"]));
                            drUb[0]["stock_proveedor"] = (Convert.ToInt32(drUb[0]["stock_proveedor"]) - Convert.ToInt32(dr["stock"]) / Convert.ToInt32(drSal[0]["valor_proveedor"]));
                            if (Convert.ToInt32(drUb[0]["stock"]) < 0)
                                productos = productos + ",'" + dr["codigo"].ToString() + "'";
                        }

                        existencias = existencias / Convert.ToInt32(drSal[0]["valor_pos"]);
                        drBo[0]["stockcaja"] = value;
                        drBo[0]["stockpulmon"] = existencias - value;

                        // Here the previous balance is used only when the line's own abu_saldo is
                        // 0: a previous 25 minus a line of 10 gives 15. A non-zero abu_saldo adds
                        // the code to productos instead. With no previous balance nothing changes,
                        // because the else belongs to the inner if.
                        drArtLote = dt5s.Select("codigo = '" + dr["codigo"].ToString() + "' and ub_id =" + drIn[0]["ub_id"].ToString());

                        if (drArtLote.Length != 0)
                            if (int.Parse(drIn[0]["abu_saldo"].ToString()) == 0)
                                drIn[0]["abu_saldo"] = Convert.ToInt32(drArtLote[0]["abu_saldo"]) - Convert.ToInt32(drIn[0]["stock"]);
                            else
                                productos = productos + ",'" + dr["codigo"].ToString() + "'";
                    }
                    else if (drIn[0]["tipo"].ToString().Equals("SALIDA BAP"))
                    {
                        // SALIDA BAP: the same stock arithmetic as SALIDA, but the balance is
                        // always the previous balance minus the line stock, and a missing previous
                        // balance adds the code to productos.
                        drIn = dt.Select("codigo = '" + dr["codigo"].ToString() + "' and tipo = 'SALIDA BAP' and ub_id =" + dr["ub_id"].ToString());
                        drBo = dt3.Select("pr_cod = '" + dr["codigo"].ToString() + "'");


                        value = Convert.ToDecimal(dt6s.Compute("SUM(stock)", "pr_cod = '" + dr["codigo"].ToString() + "'"));
                        value -= Convert.ToDecimal(dt.Compute("SUM(stock)", "codigo = '" + dr["codigo"].ToString() + "' and tipo = 'SALIDA BAP'"));

                        if (drUb.Length != 0)
                        {
                            drUb[0]["stock"] = (Convert.ToInt32(drUb[0]["stock"]) - Convert.ToInt32(dr["stock"]));
                            drUb[0]["stock_proveedor"] = (Convert.ToInt32(drUb[0]["stock_proveedor"]) - Convert.ToInt32(dr["stock"]) / Convert.ToInt32(drSal[0]["valor_proveedor"]));
                            if (Convert.ToInt32(drUb[0]["stock"]) < 0)
                                productos = productos + ",'" + dr["codigo"].ToString() + "'";
                        }

                        existencias = existencias / Convert.ToInt32(drSal[0]["valor_pos"]);
                        drBo[0]["stockcaja"] = value;
                        drBo[0]["stockpulmon"] = existencias - value;

                        drArtLote = dt5s.Select("codigo = '" + dr["codigo"].ToString() + "' and ub_id =" + drIn[0]["ub_id"].ToString());

                        if (drArtLote.Length != 0)
                            drIn[0]["abu_saldo"] = Convert.ToInt32(drArtLote[0]["abu_saldo"]) - Convert.ToInt32(drIn[0]["stock"]);
                        else
                            productos = productos + ",'" + dr["codigo"].ToString() + "'";

                    }
                    else if (drIn[0]["tipo"].ToString().Equals("SALIDA_PICKING"))
                    {
                        // SALIDA_PICKING: only the product's stockcaja and stockpulmon change.
                        // drUb is read again for the product at any location, and its first row's
                        // valor_pos, not the existences row's, divides existencias. No balance or
                        // location stock changes here.
                        drIn = dt.Select("codigo = '" + dr["codigo"].ToString() + "' and tipo = 'SALIDA_PICKING' and ub_id =" + dr["ub_id"].ToString());
                        drBo = dt3.Select("pr_cod = '" + dr["codigo"].ToString() + "'");
                        drUb = dt6s.Select("pr_cod = '" + dr["codigo"].ToString() + "'");

                        value = Convert.ToDecimal(dt6s.Compute("SUM(stock)", "pr_cod = '" + dr["codigo"].ToString() + "'"));

                        existencias = existencias / Convert.ToInt32(drUb[0]["valor_pos"]);
                        drBo[0]["stockcaja"] = value;
                        drBo[0]["stockpulmon"] = existencias - value;
                    }
                }
                // The header is renamed so the save step inserts it. Primary keys are set for
                // Sentewhere: the header by id_movimiento, the lines by id_movimiento and item,
                // and slots 1 and 2 by UB_ID and PR_COD. The optional tables get keys only when
                // they are present.
                dt4.TableName = "ABASTESIMIENTO_UBICACION_CAB";
                dt4.PrimaryKey = new DataColumn[] { dt4.Columns["id_movimiento"] };
                dt.PrimaryKey = new DataColumn[] { dt.Columns["id_movimiento"], dt.Columns["item"] };
                dt2.PrimaryKey = new DataColumn[] { dt2.Columns["UB_ID"], dt2.Columns["PR_COD"] };
                dt3.PrimaryKey = new DataColumn[] { dt3.Columns["UB_ID"], dt3.Columns["PR_COD"] };
                if (dt5 != null)
                {
                    dt5.PrimaryKey = new DataColumn[] { dt5.Columns["ID"], dt5.Columns["ITEM"], dt5.Columns["PR_COD"] };
                }
                if (dt6 != null)
                {
                    dt6.PrimaryKey = new DataColumn[] { dt6.Columns["pm_registro"], dt6.Columns["pm_codigo"], dt6.Columns["pm_ubicacion"], dt6.Columns["pm_lote_asignado"], dt6.Columns["pm_fecha"] };
                }
                if (dt7 != null)
                {
                    dt7.PrimaryKey = new DataColumn[] { dt7.Columns["lu_codigo"], dt7.Columns["lu_fecha_cad"], dt7.Columns["lu_ubicacion_bap"], dt7.Columns["lu_lote_bap"] };
                }

                // Write order: header, lines, then the tables from slots 1, 2, 3, 5 and 6.
                DataTable[] obj = { dt4, dt, dt2, dt3, dt5, dt6, dt7 };
                return obj;
            }
            catch
            {
                // Any exception rolls back the caller's shared transaction, which also undoes the
                // counter update. The null result tells the caller to stop.
                if (Transaccion != null)
                    Transaccion.Rollback();
                return null;
            }

        }

        /// <summary>
        /// Prepares an entry movement. It does the same work as SalidaSwitch, except that the
        /// counter grows by 1, and a SALIDA line always subtracts from the previous balance, adding
        /// the code to productos when there is none.
        /// </summary>
        public object[] EntradaSwitch(object[] tablas)
        {
            productos = "''";
            try
            {

                DataTable dt = (DataTable)tablas.GetValue(0);
                DataTable dt2 = (DataTable)tablas.GetValue(1);
                DataTable dt3 = (DataTable)tablas.GetValue(2);
                DataTable dt4 = (DataTable)tablas.GetValue(4);
                DataTable dt5 = (DataTable)tablas.GetValue(3);
                DataTable dt6 = (DataTable)tablas.GetValue(5);
                DataTable dt7 = (DataTable)tablas.GetValue(6);


                string sql = "select * from CONTADORES with(nolock) WHERE NombreTabla IN ('ABASTESIMIENTO_UBICACION') ";
                ComandoSelect = CrearComando(sql, CommandType.Text);
                DataTable dtCont1 = new DataTable("CONTADORES");
                Recuperar(dtCont1);
                // Counter plus 1: a stored 57 gives this movement the number 58 and stores 58.
                int cont = Convert.ToInt32(dtCont1.Rows[0]["contador"]) + 1;
                String actulizar = "update CONTADORES set Contador= " + cont + " where NombreTabla ='ABASTESIMIENTO_UBICACION'";
                ComandoUpdate = CrearComando(actulizar, CommandType.Text);
                EjecutarNoQuery(ComandoUpdate);

                StringBuilder sb = new StringBuilder();
                StringBuilder sbi = new StringBuilder();

                dt4.Rows[0]["id_movimiento"] = cont;
                if (dt4.Rows[0]["abu_numero_documento"].ToString().Equals("-1"))
                    dt4.Rows[0]["abu_numero_documento"] = cont;

                foreach (DataRow dr in dt.Rows)
                {
                    dr["id_movimiento"] = cont;
                    if (dr["abu_numero_documento"].ToString().Equals("-1") || dr["abu_numero_documento"].ToString().Equals(""))
                        dr["abu_numero_documento"] = cont;
                    sb.Append("'" + dr["codigo"].ToString() + "',");
                    sbi.Append(dr["ub_id"].ToString() + ",");
                }

                sb.Append("''");
                // The same closing '' and -1 as in SalidaSwitch keep both IN lists non-empty.
                sbi.Append("-1");

                DataTable dtArtEasy = new DataTable("tblArtEasy");
                dtArtEasy = null;
                DataTable dt2s = null;


                String sqlip = @"
                            select
                            case when e.pem_codigo in (select pem_codigo  from [EASY].[EasyGestionEmpresarial].[dbo].[pv_ipservidor] with(nolock)) then 'PRINCIPAL' else 'SECUNDARIO' end tipoEmpresa,
                            ei.* from [EASY].[EasyGestionEmpresarial].[dbo].[GE_PAR_Empresas] e with(nolock)
                            inner join [EASY].[EasyGestionEmpresarial].[dbo].[GE_PAR_EmpresasIpServicios] ei with(nolock) on
                            e.pem_codigo = ei.pem_codigo
                            where pem_estado = 'ACTIVO'
                            and pes_nombre = 'ws_bodega'
                        ";
                ComandoSelect = CrearComando(sqlip, CommandType.Text);
                DataTable dtIpsrvceasy = new DataTable("pv_ipservidor");

                Recuperar(dtIpsrvceasy);
                // Existences are merged exactly as in SalidaSwitch, so a missing PRINCIPAL company
                // again ends in the catch.
                foreach (DataRow drIpsrvceasy in dtIpsrvceasy.Rows)
                {
                    sql = "select distinct ar.codigo, bp.existencias, valor_pos,valor_proveedor from [EASY].[EasyGestionEmpresarial].[dbo].[tbl_bodegaproducto] bp with(nolock) inner join [EASY].[EasyGestionEmpresarial].[dbo].[tbl_articulos] ar with(nolock) on bp.codigo = ar.codigo where idbodega = '001' and ar.codigo in (";
                    sql = sql + sb + ")";
                    if (drIpsrvceasy["tipoEmpresa"].ToString().Equals("PRINCIPAL"))
                        ComandoSelect = CrearComando(sql, CommandType.Text);
                    else
                        continue;
                    dt2s = new DataTable("tbl_bodegaproducto");
                    Recuperar(dt2s);
                    if (dtArtEasy == null)
                        dtArtEasy = dt2s.Copy();
                    else
                    {
                        foreach (DataRow drArt in dt2s.Rows)
                        {
                            DataRow[] drExis = dtArtEasy.Select("codigo = '" + drArt["codigo"].ToString() + "'");
                            if (drExis != null && drExis.Length >= 1)
                            {
                                decimal sumExis = Convert.ToDecimal(dtArtEasy.Compute("sum(existencias)", "codigo = '" + drArt["codigo"].ToString() + "'"));
                                drExis[0]["existencias"] = (sumExis + Convert.ToDecimal(drArt["existencias"]));
                            }
                            else
                                if (drExis.Length == 0)
                                dtArtEasy.Rows.Add(drArt.ItemArray);
                        }
                    }

                }

                DataTable dt5s = new DataTable("ABASTESIMIENTO_UBICACION");

                sql = "SELECT * FROM dbo.ABASTESIMIENTO_UBICACION ud with(nolock) INNER JOIN ( SELECT codigo,ub_id,MAX(id_movimiento)AS id_movimiento FROM dbo.ABASTESIMIENTO_UBICACION with(nolock) WHERE codigo IN (" + sb + ") AND ub_id IN (" + sbi + ") GROUP BY codigo,ub_id ) AS um ON ud.id_movimiento = um.id_movimiento AND ud.codigo = um.codigo AND ud.ub_id = um.ub_id ";

                ComandoSelect = CrearComando(sql, CommandType.Text);
                dt5s = new DataTable("ABASTECIMIENTO_UBIACION");
                Recuperar(dt5s);
                DataTable dt6s = new DataTable("PL_BODEGA");
                sql = "select * from PL_BODEGA with(nolock) where pr_cod in (" + sb + ")";
                ComandoSelect = CrearComando(sql, CommandType.Text);
                dt6s = new DataTable("PL_BODEGA");
                Recuperar(dt6s);

                DataRow[] drSal = null;
                DataRow[] drIn = null;
                DataRow[] drBo = null;
                DataRow[] drUb = null;
                decimal value = 0;
                DataTable copydt = dt.Copy();

                DataRow[] drArtLote = null;
                DataRow headLoteNew = null;

                // The per-line arithmetic below matches SalidaSwitch branch for branch, apart from
                // the SALIDA balance rule.
                foreach (DataRow dr in copydt.Rows)
                {

                    drIn = dt.Select("codigo = '" + dr["codigo"].ToString() + "' and ub_id = " + dr["ub_id"].ToString());
                    drUb = dt6s.Select("pr_cod = '" + dr["codigo"].ToString() + "' and ub_id = " + dr["ub_id"].ToString());
                    drSal = dtArtEasy.Select("codigo = '" + dr["codigo"].ToString() + "'");
                    drBo = dt3.Select("pr_cod = '" + dr["codigo"].ToString() + "'");
                    int existencias = Convert.ToInt32(drSal[0]["existencias"]);
                    int stockdet, stockmax;
                    stockdet = Convert.ToInt32(drBo[0]["stockdet"]);
                    stockmax = Convert.ToInt32(drBo[0]["max"]);
                    int stockpulmon = Convert.ToInt32(drBo[0]["stockpulmon"]);
                    int disponibilidad = stockmax - stockdet;

                    if (drIn[0]["tipo"].ToString().Equals("ENTRADA"))
                    {
                        headLoteNew = dt.NewRow();
                        headLoteNew.ItemArray = drIn[0].ItemArray;
                        value = Convert.ToDecimal(dt.Compute("SUM(stock)", "codigo = '" + dr["codigo"].ToString() + "' and tipo = 'ENTRADA'"));

                        if (drUb.Length != 0)
                        {
                            value += Convert.ToDecimal(dt6s.Compute("SUM(stock)", "pr_cod = '" + dr["codigo"].ToString() + "'"));
                            drUb[0]["stock"] = Convert.ToInt32(drUb[0]["stock"]) + Convert.ToInt32(dr["stock"]);
                            drUb[0]["stock_proveedor"] = Convert.ToInt32(drUb[0]["stock_proveedor"]) + Convert.ToInt32(dr["stock"]) / Convert.ToInt32(drSal[0]["valor_proveedor"]);
                        }

                        existencias = existencias / Convert.ToInt32(drSal[0]["valor_pos"]);
                        int stockbodega = existencias - Convert.ToInt32(value);
                        drBo[0]["stockpulmon"] = (existencias - value);
                        drBo[0]["stockcaja"] = value;

                        drArtLote = dt5s.Select("codigo = '" + dr["codigo"].ToString() + "' and ub_id =" + drIn[0]["ub_id"].ToString());

                        if (drArtLote.Length != 0)
                            drIn[0]["abu_saldo"] = Convert.ToInt32(drIn[0]["stock"]) + Convert.ToInt32(drArtLote[0]["abu_saldo"]);
                        else
                            drIn[0]["abu_saldo"] = Convert.ToInt32(drIn[0]["stock"]);

                    }
                    else if (drIn[0]["tipo"].ToString().Equals("SALIDA"))
                    {
                        drIn = dt.Select("codigo = '" + dr["codigo"].ToString() + "' and tipo = 'SALIDA' and ub_id =" + dr["ub_id"].ToString());
                        drBo = dt3.Select("pr_cod = '" + dr["codigo"].ToString() + "'");


                        value = Convert.ToDecimal(dt6s.Compute("SUM(stock)", "pr_cod = '" + dr["codigo"].ToString() + "'"));
                        value -= Convert.ToDecimal(dt.Compute("SUM(stock)", "codigo = '" + dr["codigo"].ToString() + "' and tipo = 'SALIDA'"));

                        if (drUb.Length != 0)
                        {
                            drUb[0]["stock"] = (Convert.ToInt32(drUb[0]["stock"]) - Convert.ToInt32(dr["stock"]));
                            drUb[0]["stock_proveedor"] = (Convert.ToInt32(drUb[0]["stock_proveedor"]) - Convert.ToInt32(dr["stock"]) / Convert.ToInt32(drSal[0]["valor_proveedor"]));
                            if (Convert.ToInt32(drUb[0]["stock"]) < 0)
                                productos = productos + ",'" + dr["codigo"].ToString() + "'";
                        }

                        existencias = existencias / Convert.ToInt32(drSal[0]["valor_pos"]);
                        drBo[0]["stockcaja"] = value;
                        drBo[0]["stockpulmon"] = (existencias - value);

                        drArtLote = dt5s.Select("codigo = '" + dr["codigo"].ToString() + "' and ub_id =" + drIn[0]["ub_id"].ToString());

                        // Unlike SalidaSwitch, a SALIDA line here always takes the previous
                        // balance minus the line stock, whatever its own abu_saldo is.
                        if (drArtLote.Length != 0)
                            drIn[0]["abu_saldo"] = Convert.ToInt32(drArtLote[0]["abu_saldo"]) - Convert.ToInt32(drIn[0]["stock"]);
                        else
                            productos = productos + ",'" + dr["codigo"].ToString() + "'";
                    }
                    else if (drIn[0]["tipo"].ToString().Equals("SALIDA BAP"))
                    {
                        drIn = dt.Select("codigo = '" + dr["codigo"].ToString() + "' and tipo = 'SALIDA BAP' and ub_id =" + dr["ub_id"].ToString());
                        drBo = dt3.Select("pr_cod = '" + dr["codigo"].ToString() + "'");


                        value = Convert.ToDecimal(dt6s.Compute("SUM(stock)", "pr_cod = '" + dr["codigo"].ToString() + "'"));
                        value -= Convert.ToDecimal(dt.Compute("SUM(stock)", "codigo = '" + dr["codigo"].ToString() + "' and tipo = 'SALIDA BAP'"));

                        if (drUb.Length != 0)
                        {
                            drUb[0]["stock"] = (Convert.ToInt32(drUb[0]["stock"]) - Convert.ToInt32(dr["stock"]));
                            drUb[0]["stock_proveedor"] = (Convert.ToInt32(drUb[0]["stock_proveedor"]) - Convert.ToInt32(dr["stock"]) / Convert.ToInt32(drSal[0]["valor_proveedor"]));
                            if (Convert.ToInt32(drUb[0]["stock"]) < 0)
                                productos = productos + ",'" + dr["codigo"].ToString() + "'";
                        }

                        existencias = existencias / Convert.ToInt32(drSal[0]["valor_pos"]);
                        drBo[0]["stockcaja"] = value;
                        drBo[0]["stockpulmon"] = (existencias - value);

                        drArtLote = dt5s.Select("codigo = '" + dr["codigo"].ToString() + "' and ub_id =" + drIn[0]["ub_id"].ToString());

                        if (drArtLote.Length != 0)
                            drIn[0]["abu_saldo"] = Convert.ToInt32(drArtLote[0]["abu_saldo"]) - Convert.ToInt32(drIn[0]["stock"]);
                        else
                            productos = productos + ",'" + dr["codigo"].ToString() + "'";

                    }
                    else if (drIn[0]["tipo"].ToString().Equals("SALIDA_PICKING"))
                    {
                        drIn = dt.Select("codigo = '" + dr["codigo"].ToString() + "' and tipo = 'SALIDA_PICKING' and ub_id =" + dr["ub_id"].ToString());
                        drBo = dt3.Select("pr_cod = '" + dr["codigo"].ToString() + "'");
                        drUb = dt6s.Select("pr_cod = '" + dr["codigo"].ToString() + "'");

                        value = Convert.ToDecimal(dt6s.Compute("SUM(stock)", "pr_cod = '" + dr["codigo"].ToString() + "'"));

                        existencias = existencias / Convert.ToInt32(drUb[0]["valor_pos"]);
                        drBo[0]["stockcaja"] = value;
                        drBo[0]["stockpulmon"] = (existencias - value);
                    }
                }
                dt4.TableName = "ABASTESIMIENTO_UBICACION_CAB";
                dt4.PrimaryKey = new DataColumn[] { dt4.Columns["id_movimiento"] };
                dt.PrimaryKey = new DataColumn[] { dt.Columns["id_movimiento"], dt.Columns["item"] };
                dt2.PrimaryKey = new DataColumn[] { dt2.Columns["UB_ID"], dt2.Columns["PR_COD"] };
                dt3.PrimaryKey = new DataColumn[] { dt3.Columns["UB_ID"], dt3.Columns["PR_COD"] };
                if (dt5 != null)
                {
                    dt5.PrimaryKey = new DataColumn[] { dt5.Columns["ID"], dt5.Columns["ITEM"], dt5.Columns["PR_COD"] };
                }
                if (dt6 != null)
                {
                    dt6.PrimaryKey = new DataColumn[] { dt6.Columns["pm_registro"], dt6.Columns["pm_codigo"], dt6.Columns["pm_ubicacion"], dt6.Columns["pm_lote_asignado"], dt6.Columns["pm_fecha"] };
                }
                if (dt7 != null)
                {
                    dt7.PrimaryKey = new DataColumn[] { dt7.Columns["lu_codigo"], dt7.Columns["lu_fecha_cad"], dt7.Columns["lu_ubicacion_bap"], dt7.Columns["lu_lote_bap"] };
                }

                DataTable[] obj = { dt4, dt, dt2, dt3, dt5, dt6, dt7 };
                return obj;
            }
            catch
            {
                // As in SalidaSwitch, a failure rolls back the shared transaction and returns
                // null.
                if (Transaccion != null)
                    Transaccion.Rollback();
                return null;
            }

        }

        #endregion


        /// <summary>
        /// Looks up a product scanned for shelving at a BAP location. The code must be non-empty
        /// and the location set. Apostrophes become hyphens, then mostrar runs with informacion
        /// cleared so the lookup is fresh. Errors come back as the shared error table.
        /// </summary>
        public DataTable lecturaArticuloEntradaBapList(String articulo, String ubicacionB)
        {

            if (articulo.Length > 0)
            {
                try
                {
                    DataTable dtInformacionArticuloEntradaBap = new DataTable();
                    

                    String CodigoArticulo = articulo;
                    if (CodigoArticulo.Contains("'"))
                    {
                        CodigoArticulo.Replace("'", "-");
                        String cadena_reverso = "";
                        // Same character-by-character change of apostrophes to hyphens as in the
                        // location reader.
                        for (int i = 0; i < CodigoArticulo.Length; i++)
                        {
                            if (CodigoArticulo.Substring(i, 1).Equals("'"))
                            {
                                cadena_reverso += "-";
                            }
                            else
                                cadena_reverso += CodigoArticulo.Substring(i, 1);
                        }
                        articulo = cadena_reverso;
                    }

                    String dato_validacion_caja = articulo.Length > 1 ? articulo.Trim().Substring(0, 1) : "";
                    // A null or empty location stops here with an error, before any query runs.
                    if (ubicacionB == null || ubicacionB.Equals(""))
                    {
                        dterror.Rows.Add(new object[] { "error", "lecturaArticuloEntradaBap", "No puede perchar productos, Hasta no registrar la ubicación de perchado." });
                        return dterror;
                    }
                    else
                    {
                        // informacion is cleared because mostrar only queries when it is null.
                        informacion = null;
                        producto = articulo;
                        dtInformacionArticuloEntradaBap = mostrar(producto);
                        return dtInformacionArticuloEntradaBap;
                    }


                }
                catch (System.Exception ex)
                {
                    dterror.Rows.Add(new object[] { "error", "lecturaArticuloEntradaBap", "Error: " + ex.ToString() });
                    return dterror;
                }
            }
            else
            {
                dterror.Rows.Add(new object[] { "error", "lecturaArticuloEntradaBap", "No existe información del código leído." });
                return dterror;
            }
        }


        /// <summary>
        /// Returns product information for a code, querying only when informacion is null;
        /// otherwise it returns the cached table unchanged, whatever dato is. Numeric codes try the
        /// EAN procedure, then the unified one. Other codes follow the SA-suffix rule. A code
        /// shorter than two characters makes Substring throw out of this method, because it has no
        /// catch.
        /// </summary>
        public DataTable mostrar(String dato)
        {
            LD_EASY objED_EASY = new LD_EASY("PLBODEGA", "BODCONEASY");

            objED_EASY.Transaccion = objED_EASY.CrearTransaccion();
            if (informacion == null)
            {
                String sql;
                String dato_validacion_caja = dato.Substring(dato.Length - 2);
                
                bool esNumerico = false;
                try
                {
                    if (Convert.ToInt64(dato) > 0)
                        esNumerico = true;
                }
                catch
                {
                }

                if (esNumerico)
                {
                    sql = "exec DBO.PA_RM_InformacioNEan @codigo";
                    objED_EASY.ComandoSelect = CrearComando(sql, CommandType.Text);
                    AgregarParametro(objED_EASY.ComandoSelect, "@codigo", dato);

                    informacion = new DataTable("tbl_articulos");
                    objED_EASY.Recuperar(informacion);

                    // Rows from the EAN procedure are kept; only an empty result falls back to the
                    // unified procedure.
                    if (informacion.Rows.Count > 0)
                    {
                    }
                    else
                    {
                        sql = "exec DBO.PA_RM_InformacionUnificada @codigo";
                        objED_EASY.ComandoSelect = CrearComando(sql, CommandType.Text);
                        AgregarParametro(objED_EASY.ComandoSelect, "@codigo", dato.Replace('/', '-'));

                        informacion = new DataTable("RM_lotesAsignadosProducto");
                        objED_EASY.Recuperar(informacion);
                    }
                }
                else
                {

                    if (dato_validacion_caja.Equals("SA"))
                    {
                        sql = "exec DBO.PA_RM_InformacioNoUnificada @codigo";
                        objED_EASY.ComandoSelect = CrearComando(sql, CommandType.Text);
                        AgregarParametro(objED_EASY.ComandoSelect, "@codigo", dato.Substring(0, dato.Length - 2));
                        // SA codes land in a table named tbl_SinSignar here, where the other
                        // lookups in this class name it tbl_articulos.
                        informacion = new DataTable("tbl_SinSignar");
                        objED_EASY.Recuperar(informacion);
                    }
                    else
                    {
                        sql = "exec DBO.PA_RM_InformacionUnificada @codigo";
                        objED_EASY.ComandoSelect = CrearComando(sql, CommandType.Text);
                        AgregarParametro(objED_EASY.ComandoSelect, "@codigo", dato.Replace('/', '-'));

                        informacion = new DataTable("RM_lotesAsignadosProducto");
                        objED_EASY.Recuperar(informacion);
                    }
                }
            }
            return informacion;
        }

        #region "Extraordinarias"
        /// <summary>
        /// Builds the work list of extraordinary requests for a BAP operator. Requests in state A
        /// with today's order date are sorted by aisle, each is split across its lots by Lotes, and
        /// the lot rows are gathered into one table. Returns {requests, lot rows, control rows,
        /// empty table}. When there are no requests, or on an error, the error table is the fourth
        /// element and the other three are empty.
        /// </summary>
        public object[] ExtraordinariasPendientes(string usuarioBap)
        {
            try
            {



                dtDatos2 = new DataTable();
                dtDatos2 = estructura();
                String sql = "select top 0 * from PL_Lote_Ub (nolock)";
                ComandoSelect = CrearComando(sql, CommandType.Text);
                tblUbapS = new DataTable("PL_Lote_Ub");
                Recuperar(tblUbapS);
                // Fills dtEmpresas through the second connection before the requests are read.
                GetEmpresas();

                // The date match uses style 112 (yyyymmdd) on both sides, so only requests ordered
                // today, by server time, are selected.
                sql = "select se_usuario_bap,se_solicitud solicitud,se_codigo producto,se_cajas cantidad from PL_SolicitudExtraordinaria  se with (nolock) where se.se_usuario_bap=@usuario and se_estado='A' and convert(nvarchar(8),se_fecha_pedido,112) = convert(nvarchar(8),getdate(),112)";
                ComandoSelect = CrearComando(sql, CommandType.Text);
                AgregarParametro(ComandoSelect, "@usuario", usuarioBap);
                dtDatos = new DataTable("PL_SolicitudExtraordinaria");
                Recuperar(dtDatos);
                // ordenar drops requests that have no lots and sorts the rest by aisle.
                dtDatos = ordenar(dtDatos);
                if (dtDatos != null && dtDatos.Rows.Count > 0)
                {

                    String cadena = "";
                    DataTable dt = new DataTable();
                    DataRow drN;

                    // The per-request table gets the lot columns that Lotes fills. dt, cloned from
                    // it, collects the rows of all requests.
                    dtDatos2 = estructura();
                        tblcontrol  = new DataTable();

                        tblcontrol.Columns.Add("Items");
                        tblcontrol.Columns.Add("Artículos");
                        tblcontrol.Columns.Add("Lineas");
                        tblcontrol.Columns.Add("Unidades");

                        dtDatos2.Columns.Add("lote"); 
                        dtDatos2.Columns.Add("actual");
                        dtDatos2.Columns.Add("lote_producto");  
                        dtDatos2.Columns.Add("fecha_caducidad");
                        dtDatos2.Columns.Add("fecha_elaboracion");
                        dtDatos2.Columns.Add("fecha");
                        dtDatos2.Columns.Add("codunif");
                        dtDatos2.Columns.Add("stock");
                        dtDatos2.Columns.Add("ean");
                        dtDatos2.Columns.Add("estado");
                        dtDatos2.Columns.Add("ub_bap");
                        dtDatos2.Columns.Add("ub_picking");
                        dtDatos2.Columns.Add("solicitud");

                        dt = dtDatos2.Clone();

                        foreach (DataRow dato in dtDatos.Rows)
                        {
                         
                                tblUbapS = tblUbapS.Clone();
                                // Rows of this request in state S or A. Its first row supplies the
                                // description, box count and convertibility, and its row count
                                // becomes Items.
                                sql = "select * from PL_SolicitudExtraordinaria with(nolock) where se_solicitud = '" + dato["solicitud"].ToString().Trim() + "' and (se_estado='S' or se_estado='A')";
                                ComandoSelect = CrearComando(sql, CommandType.Text);
                                DataTable dtinfo = new DataTable("PL_SolicitudExtraordinaria");
                                Recuperar(dtinfo);

                                // Available lots for the product, in the order the procedure
                                // returns them, which is the order in which Lotes draws from them.
                                sql = "exec [tranporte].[dbo].[PA_PL_SolicitudExtraordinariaLotes] '" + dato["producto"].ToString() + "'";
                                ComandoSelect = CrearComando(sql, CommandType.Text);
                                tblRea = new DataTable("PL_SolicitudExtraordinaria");
                                Recuperar(tblRea);

                                // The first row's ub_detal gives the picking location. A product
                                // with no detail row makes [0] throw, and the catch takes over.
                                sql = "exec [tranporte].[dbo].[PA_PL_SolicitudExtraordinaria] '" + dato["producto"].ToString() + "'";
                                ComandoSelect = CrearComando(sql, CommandType.Text);
                                DataTable detalle = new DataTable("PL_SolicitudExtraordinaria");
                                Recuperar(detalle);

                                // Cloned empty so it holds only this request's row before Lotes
                                // splits it.
                                dtDatos2 = dtDatos2.Clone();
                                drN = dtDatos2.NewRow();
                                drN["descripcion"] = dtinfo.Rows[0]["se_descripcion"];
                                drN["cantidad"] = dtinfo.Rows[0]["se_cajas"];
                                drN["codigo"] = dato["producto"].ToString();
                                drN["valor_proveedor"] = dtinfo.Rows[0]["se_convertibilidad"];
                                drN["ub_picking"] = detalle.Rows[0]["ub_detal"];
                                drN["solicitud"] = dato["solicitud"].ToString();
                                dtDatos2.Rows.Add(drN);
                             
                                // Lotes turns the single input row into one row per lot drawn
                                // from, and adds the boxes it assigns to the running total.
                                dtDatos2 = Lotes(dtDatos2, tblRea);
                                DataRow newRow = tblcontrol.NewRow();
                                newRow["Items"] = dtinfo.Rows.Count.ToString() ;
                                // total is an instance field that nothing here resets, so
                                // Artículos shows all boxes assigned since the instance was
                                // created, not those of this request alone.
                                newRow["Artículos"] = total.ToString() ;
                                newRow["Lineas"] = "0";
                                newRow["Unidades"] = "0";
                                tblcontrol.Rows.Add(newRow);

                            drN = null;
                            // Copies the split rows into the combined table, renaming ubicacion to
                            // ub_bap. If Lotes returned the error table, these columns are missing
                            // from it, the read throws, and the catch takes over.
                            foreach (DataRow item in dtDatos2.Rows)
                            {
                                drN = dt.NewRow();
                                drN["descripcion"] = item["descripcion"];
                                drN["cantidad"] = item["cantidad"];
                                drN["codigo"] = item["codigo"];
                                drN["valor_proveedor"] = item["valor_proveedor"];
        
                                drN["lote"] = item["lote"];
                                drN["actual"] = item["actual"];
                                drN["lote_producto"] = item["lote_producto"];
                                drN["fecha_caducidad"] = item["fecha_caducidad"];
                                drN["fecha_elaboracion"] = item["fecha_elaboracion"];
                                drN["fecha"] = item["fecha"];
                                drN["codunif"] = item["codunif"];
                                drN["stock"] = item["stock"];
                                drN["ean"] = item["ean"];
                                drN["estado"] = item["estado"];
                                drN["ub_bap"] = item["ubicacion"];
                                drN["ub_picking"] = item["ub_picking"];
                                drN["solicitud"] = item["solicitud"];
                            
                                dt.Rows.Add(drN);

                            }
                        }

                        DataTable cabecera = new DataTable();
                        // On success the fourth element is an empty table; error results put
                        // dterror in that position.
                        object[] results = new object[] { dtDatos, dt, tblcontrol, cabecera };
                        return results;

                }
                else
                {
                    DataTable dtinsert = new DataTable();
                    DataTable dterrori = new DataTable();
                    DataTable dterrorf = new DataTable();
                    dterror.Rows.Add(new object[] { "error", "ExtraordinariasPendientes", "Revisar, no existe información de solicitudes extraordinarias." });
                    object[] results = new object[] { dtinsert, dterrori, dterrorf, dterror };
                    return results;
                }
            }
            catch (Exception ex)
            {
                DataTable dtinsert = new DataTable();
                DataTable dterrori = new DataTable();
                DataTable dterrorf = new DataTable();
                dterror.Rows.Add(new object[] { "error", "ExtraordinariasPendientes", "Error: " + ex.ToString() });
                object[] results = new object[] { dtinsert, dterrori, dterrorf, dterror };
                return results;
            }


        }

        /// <summary>
        /// Loads active companies with a ws_bodega service into dtEmpresas through the second
        /// connection, using table names without a database prefix, and marks as PRINCIPAL those
        /// listed in pv_ipservidor.
        /// </summary>
        private void GetEmpresas()
        {
            LD_EASY objED_EASY = new LD_EASY("PLBODEGA", "BODCONEASY");

            objED_EASY.Transaccion = objED_EASY.CrearTransaccion();
            String sql = @"
                select 
                case when e.pem_codigo in (select pem_codigo  from pv_ipservidor (nolock)) then 'PRINCIPAL' else 'SECUNDARIO' end tipoEmpresa,
                ei.* from [dbo].[GE_PAR_Empresas] e (nolock)
                inner join DBO.[GE_PAR_EmpresasIpServicios] ei (nolock) on
                e.pem_codigo = ei.pem_codigo
                where pem_estado = 'ACTIVO'
                and pes_nombre = 'ws_bodega'
            ";
            objED_EASY.ComandoSelect = CrearComando(sql, CommandType.Text);
            dtEmpresas = new DataTable("pv_ipservidor");

            objED_EASY.Recuperar(dtEmpresas);
        }

        /// <summary>
        /// Base layout for request rows: seven columns added without a type, which DataTable
        /// creates as strings.
        /// </summary>
        private DataTable estructura()
        {
            DataTable dtInfo = new DataTable();

            dtInfo.Columns.Add("codigo");
            dtInfo.Columns.Add("descripcion");
            dtInfo.Columns.Add("ubicacion");
            dtInfo.Columns.Add("bodega");
            dtInfo.Columns.Add("cantidad");
            dtInfo.Columns.Add("ub_id");
            dtInfo.Columns.Add("valor_proveedor");
            return dtInfo;
        }
        /// <summary>
        /// Gives each request an aisle and sorts by it in descending order. Requests whose lots
        /// procedure returns nothing are dropped. The aisle is the first lot's u_bap, and sorting
        /// is by text, so 'P9' comes before 'P10'.
        /// </summary>
        private DataTable ordenar(DataTable datos)
        {
            try
            {
                // Removing the column and then adding it again leaves it present and empty. The
                // exception raised when the column is absent is ignored.
                datos.Columns.Remove("pasillo");
            }
            catch { }
            datos.Columns.Add("pasillo");


            DataTable data2 = datos.Clone();


            foreach (DataRow dato in datos.Rows)
            {
                String sql = "exec [tranporte].[dbo].[PA_PL_SolicitudExtraordinariaLotes] '" + dato["producto"].ToString() + "'";
                ComandoSelect = CrearComando(sql, CommandType.Text);
                DataTable temporal = new DataTable("pl_solicitudesextraordinarias");
                Recuperar(temporal);
                if (temporal != null && temporal.Rows.Count > 0)
                {
                    dato["pasillo"] = temporal.Rows[0]["u_bap"];
                    data2.Rows.Add(dato.ItemArray);
                }
            }
            datos = data2;
            datos.DefaultView.Sort = "pasillo desc";
            return datos.DefaultView.ToTable();
        }

        /// <summary>
        /// Counters kept across calls; total grows by the boxes that Lotes assigns.
        /// </summary>
        private int items = 0, leidos = 0, total = 0;

        /// <summary>
        /// Splits each requested quantity across the given lots in order. If a lot holds more boxes
        /// than are still needed, the remainder is taken from it and the loop stops; otherwise the
        /// whole lot is taken and the need shrinks. With 10 needed and lots of 4 and 8, the rows
        /// hold 4 and 6. One output row is returned per lot used, and tblRea is replaced with the
        /// lots and amounts taken.
        /// </summary>
        public DataTable Lotes(DataTable data, DataTable lotes)
        {

            LD_EASY objED_EASY = new LD_EASY("PLBODEGA", "BODCONEASY");

            objED_EASY.Transaccion = objED_EASY.CrearTransaccion();
            try
            {
                DataTable dt3 = data.Clone();
                DataTable lotes2 = lotes.Clone();
                if (data.Rows.Count > 0)
                {
                    foreach (DataRow dr in data.Rows)
                    {
                       
                            // cantidad must parse as a whole number; otherwise the catch returns
                            // the error table.
                            int mas = int.Parse(dr["cantidad"].ToString());

                            String sql2 = "";

                            // The product's active principal barcode supplies ean. With no such
                            // barcode, Rows[0] throws.
                            sql2 = "select * from tbl_articulos_codigosbarra with(nolock)where codigo='" + dr["codigo"].ToString() + "' and estado='A' and es_principal='S'";
                            objED_EASY.ComandoSelect = CrearComando(sql2, CommandType.Text);
                            DataTable codbarras = new DataTable("tbl_articulos_codigosbarra");
                            objED_EASY.Recuperar(codbarras);




                            if (lotes != null && lotes.Rows.Count > 0)
                            {
                                foreach (DataRow info in lotes.Rows)
                                {

                                    DataRow drl = lotes2.NewRow();

                                    // Receipt details of this lot joined with its active lot
                                    // assignment, ordered by expiry date descending. The first row
                                    // supplies the lot text and unified barcode used below.
                                    sql2 = "select * from RM_RecibirDetalleFacturaLote with(nolock)" +
                                        " inner join RM_lotesAsignadosProducto la with(nolock) on la.lap_codigo='" + dr["codigo"].ToString() + "' and la.lap_asignacion='" + info["rfl_lote_asignado"].ToString() + "' and la.lap_estado='A' "+
                                             "where rfl_codigo='" + dr["codigo"].ToString() + "' and rfl_identificador_lote='" + info["rfl_lote_asignado"].ToString() + "' order by rfl_fecha_cad desc";

                                        objED_EASY.ComandoSelect = CrearComando(sql2, CommandType.Text);
                                        DataTable tblcomplotes = new DataTable("RM_RecibirDetalleFacturaLote");
                                        objED_EASY.Recuperar(tblcomplotes);

                                        if (tblcomplotes != null && tblcomplotes.Rows.Count > 0)
                                        {
                                            int numCajas = int.Parse(info["stock_p"].ToString());
                                                // In this branch, lots met after the need has
                                                // reached zero are skipped.
                                                if (mas > 0)
                                                {
                                                    if (numCajas > mas)
                                                    {
                                                        total += mas;
                                                        // dr serves as a scratch row: its columns are
                                                        // overwritten for each lot, and ItemArray copies the
                                                        // current values, so each added row is independent
                                                        // of the others.
                                                        dr["cantidad"] = (mas);
                                                        dr["ubicacion"] = info["u_bap"];
                                                        dr["lote"] = info["rfl_lote_asignado"];
                                                        dr["stock"] = info["stock_p"];
                                                        dr["codunif"] = tblcomplotes.Rows[0]["rfl_codigo_barras_unificado"];
                                                        dr["lote_producto"] = tblcomplotes.Rows[0]["rfl_lote"];
                                                        dr["fecha_caducidad"] = info["rfl_fecha_cad"];
                                                        dr["fecha_elaboracion"] = info["rfl_fecha_elaboracion"];
                                                        dr["actual"] = 0; 
                                                        dr["fecha"] = System.DateTime.Now.ToString();
                                                        dr["ean"] = codbarras.Rows[0]["codigo_barra"];
                                                        dr["ub_id"] = info["UB_ID"];
                                                        dt3.NewRow();
                                                        dt3.Rows.Add(dr.ItemArray);

                                                        drl["pr_cod"] = info["pr_cod"];
                                                        drl["rfl_lote"] = info["rfl_lote"];
                                                        // The lot record stores the boxes taken, not the
                                                        // lot's full stock.
                                                        drl["stock_p"] = mas;
                                                        drl["rfl_fecha_cad"] = info["rfl_fecha_cad"];
                                                        drl["rfl_fecha_elaboracion"] = info["rfl_fecha_elaboracion"];
                                                        drl["u_bap"] = info["u_bap"];
                                                        drl["UB_ID"] = info["UB_ID"];
                                                        lotes2.Rows.Add(drl);
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        total += numCajas;
                                                        dr["cantidad"] = (numCajas);
                                                        dr["ubicacion"] = info["u_bap"];
                                                        dr["lote"] = info["rfl_lote_asignado"];
                                                        dr["stock"] = info["stock_p"];
                                                        dr["codunif"] = tblcomplotes.Rows[0]["rfl_codigo_barras_unificado"];
                                                        dr["lote_producto"] = tblcomplotes.Rows[0]["rfl_lote"];
                                                        dr["fecha_caducidad"] = info["rfl_fecha_cad"];
                                                        dr["fecha_elaboracion"] = info["rfl_fecha_elaboracion"];
                                                        dr["actual"] = 0;
                                                        dr["fecha"] = System.DateTime.Now.ToString();
                                                        dr["ean"] = codbarras.Rows[0]["codigo_barra"];
                                                        dr["ub_id"] = info["UB_ID"];
                                                        dt3.NewRow();
                                                        dt3.Rows.Add(dr.ItemArray);
                                                        mas -= numCajas;

                                                        drl["pr_cod"] = info["pr_cod"];
                                                        drl["rfl_lote"] = info["rfl_lote"];
                                                        drl["stock_p"] = numCajas;
                                                        drl["rfl_fecha_cad"] = info["rfl_fecha_cad"];
                                                        drl["rfl_fecha_elaboracion"] = info["rfl_fecha_elaboracion"];
                                                        drl["u_bap"] = info["u_bap"];
                                                        drl["UB_ID"] = info["UB_ID"];
                                                        lotes2.Rows.Add(drl);

                                                    }
                                                }
                                        }
                                        else
                                        {
                                            // Lot without a receipt match: the product's
                                            // non-unified information supplies the lot text, and
                                            // the unified code is the product code plus SA.
                                            try
                                            {
                                               
                                                    sql2 = "exec PA_RM_InformacioNoUnificada '" + dr["codigo"].ToString() + "'";
                                              
                                                objED_EASY.ComandoSelect = CrearComando(sql2, CommandType.Text);
                                                tblcomplotes = new DataTable("tbl_articulos");
                                                objED_EASY.Recuperar(tblcomplotes);

                                                int numCajas = int.Parse(info["stock_p"].ToString());
                                                if (numCajas > mas)
                                                {
                                                    total+=mas;
                                                    dr["cantidad"] = (mas);
                                                    dr["ubicacion"] = info["u_bap"];
                                                    dr["lote"] = info["rfl_lote_asignado"];
                                                    dr["stock"] = info["stock_p"];
                                                    dr["codunif"] = dr["codigo"].ToString() + "SA";
                                                    dr["lote_producto"] = tblcomplotes.Rows[0]["lote"];
                                                    dr["fecha_caducidad"] = info["rfl_fecha_cad"];
                                                    dr["fecha_elaboracion"] = info["rfl_fecha_elaboracion"];
                                                    dr["actual"] = 0;
                                                    dr["fecha"] = System.DateTime.Now.ToString();
                                                    dr["ean"] = codbarras.Rows[0]["codigo_barra"];
                                                    dr["ub_id"] = info["UB_ID"];
                                                    dt3.NewRow();
                                                    dt3.Rows.Add(dr.ItemArray);

                                                    drl["pr_cod"] = info["pr_cod"];
                                                    drl["rfl_lote"] = info["rfl_lote"];
                                                    drl["stock_p"] = mas;
                                                    drl["rfl_fecha_cad"] = info["rfl_fecha_cad"];
                                                    drl["rfl_fecha_elaboracion"] = info["rfl_fecha_elaboracion"];
                                                    drl["u_bap"] = info["u_bap"];
                                                    drl["UB_ID"] = info["UB_ID"];
                                                    lotes2.Rows.Add(drl);
                                                    break;
                                                }
                                                else
                                                {
                                                    total+=mas;
                                                    dr["cantidad"] = (numCajas);
                                                    dr["ubicacion"] = info["u_bap"];
                                                    dr["lote"] = info["rfl_lote_asignado"];
                                                    dr["stock"] = info["stock_p"];
                                                    dr["codunif"] = dr["codigo"].ToString() + "SA";
                                                    dr["lote_producto"] = tblcomplotes.Rows[0]["lote"];
                                                    dr["fecha_caducidad"] = info["rfl_fecha_cad"];
                                                    dr["fecha_elaboracion"] = info["rfl_fecha_elaboracion"];
                                                    dr["actual"] = 0;
                                                    dr["fecha"] = System.DateTime.Now.ToString();
                                                    dr["ean"] = codbarras.Rows[0]["codigo_barra"];
                                                    dr["ub_id"] = info["UB_ID"];
                                                    dt3.NewRow();
                                                    dt3.Rows.Add(dr.ItemArray);
                                                    mas -= numCajas;

                                                    drl["pr_cod"] = info["pr_cod"];
                                                    drl["rfl_lote"] = info["rfl_lote"];
                                                    drl["stock_p"] = numCajas;
                                                    drl["rfl_fecha_cad"] = info["rfl_fecha_cad"];
                                                    drl["rfl_fecha_elaboracion"] = info["rfl_fecha_elaboracion"];
                                                    drl["u_bap"] = info["u_bap"];
                                                    drl["UB_ID"] = info["UB_ID"];
                                                    lotes2.Rows.Add(drl);

                                                }


                                            }
                                            catch (Exception ex)
                                            {
                                                // Any failure in this branch returns the error table
                                                // at once, which ends the whole split.
                                                dterror.Rows.Add(new object[] { "error", "ExtraordinariasPendientes", "No exite L0 al producto" + dr["codigo"].ToString() + "SA"+ex.ToString() });
                                                return dterror;
                                            }
                                        }
                                    
                                }

                            }
                            else
                            {
                                // No lots at all: the row is kept with lote S/A and zero stock, so
                                // the request still appears.
                                dr["Lote"] = "S/A";
                                dr["stock"] = "0";
                                dr["actual"] = "0";
                                dr["ean"] = codbarras.Rows[0]["codigo_barra"];
                                dt3.NewRow();
                                dt3.Rows.Add(dr.ItemArray);

                            }
                        
                    }
                    // tblRea is replaced by the lots actually used, with the boxes drawn from
                    // each.
                    tblRea = lotes2.Copy();
                    return dt3;
                }
                else
                {
                    tblRea = lotes2.Copy();
                    return dt3;
                }

               
            }
            catch (Exception ex)
            {
                dterror.Rows.Add(new object[] { "error", "ExtraordinariasPendientes", "Error al cargar los lotes: " + ex.Message });
                return dterror;
            }

        }
        #endregion


        #region  "ABASTECIMIENTO" 

        /// <summary>
        /// Saves a restocking run in two transactions, one on this connection and one on the
        /// LD_EASY connection. In order, it updates lot assignment quantities, marks provisioning
        /// detail and picking rows, closes the extraordinary request and frees operator slots. It
        /// then reserves a movement number, recomputes stock as EntradaSwitch does, and writes the
        /// tables. Both transactions commit at the end, this one first; any exception rolls back
        /// both and returns the message.
        /// </summary>
        public String GuardarProcesoAbastecimientoSwitch(object[] tablas, String solicitud, String aprovisionamiento)
        {
            LD_EASY objED_EASY = new LD_EASY("PLBODEGA", "BODCONEASY");
            objED_EASY.Transaccion = objED_EASY.CrearTransaccion();
            Transaccion = CrearTransaccion();
            productos = "''";
            try
            {

                // Slots 0 to 6 follow the switch-method layout. Slot 7 holds lot assignment
                // quantities, slot 8 the provisioning lines with cantidad and actual, and slot 9
                // the output-list rows.
                DataTable dt = (DataTable)tablas.GetValue(0);
                DataTable dt2 = (DataTable)tablas.GetValue(1);
                DataTable dt3 = (DataTable)tablas.GetValue(2);
                DataTable dt4 = (DataTable)tablas.GetValue(4);
                DataTable dt5 = (DataTable)tablas.GetValue(3);
                DataTable dt6 = (DataTable)tablas.GetValue(5);
                DataTable dt7 = (DataTable)tablas.GetValue(6);
                DataTable dt8 = (DataTable)tablas.GetValue(7);
                DataTable dt9 = (DataTable)tablas.GetValue(8);
                DataTable dt10 = (DataTable)tablas.GetValue(9);

                String sqlu = "";
                if (dt8 != null && dt8.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt8.Rows)
                    {
                        // Each assignment's lap_cantidad is written for its code and lote. Rows
                        // whose lap_asignacion is L0 are matched on lote '0' instead.
                        sqlu = "update RM_lotesAsignadosProducto set lap_cantidad=@cantidad where lap_codigo=@codigo and lap_lote=@lote";
                        if (dr["lap_asignacion"].Equals("L0"))
                            sqlu = "update RM_lotesAsignadosProducto set lap_cantidad=@cantidad where lap_codigo=@codigo and lap_lote='0'";
                        objED_EASY.ComandoUpdate = CrearComando(sqlu, CommandType.Text);
                        AgregarParametro(objED_EASY.ComandoUpdate, "@cantidad", dr["lap_cantidad"]);
                        AgregarParametro(objED_EASY.ComandoUpdate, "@codigo", dr["lap_codigo"].ToString());
                        AgregarParametro(objED_EASY.ComandoUpdate, "@lote", dr["lap_lote"].ToString());
                        objED_EASY.EjecutarNoQuery(objED_EASY.ComandoUpdate);
                    }

                }
                string sql = "";
                if (aprovisionamiento != "")
                {
                    String uk = "''";
                    String uk2 = "''";

                    // cantidad is set to actual on each provisioning line. Codes whose actual is 0
                    // are collected for the picking update below; when there are none, the list
                    // holds only ''.
                    foreach (DataRow dr in dt9.Rows)
                    {
                        dr["cantidad"] = dr["actual"];
                        if (int.Parse(dr["actual"].ToString()) == 0)
                        {
                            uk += ",'" + dr["codigo"].ToString() + "'";
                        }

                    }
                    // Output rows are marked saving in memory and their codes are collected. The
                    // totals are then read from the stored temporary rows whose state is saving.
                    foreach (DataRow dr in dt10.Rows)
                    {
                        dr["asl_estado"] = "saving";
                        uk2 += ",'" + dr["asl_codigo"].ToString() + "'";
                    }
                    sql = "select sum(asl_cantidad) as cantidad,asl_codigo,asl_ubicacion from PL_AsignaListaSalida_tmp with(nolock) where asl_estado ='saving' and asl_codigo in(" + uk2 + ") group by asl_codigo,asl_ubicacion,asl_estado";
                    ComandoSelect = CrearComando(sql, CommandType.Text);
                    DataTable dtt = new DataTable("PL_AsignaListaSalida_tmp");
                    Recuperar(dtt);

                    foreach (DataRow dr in dtt.Rows)
                    {

                        DataTable dtart = dt9.Copy();
                        dtart.DefaultView.RowFilter = "codigo='" + dr["asl_codigo"].ToString() + "'";
                        dtart = dtart.DefaultView.ToTable();
                        if (dtart.Rows.Count > 0)
                        {
                            // For each code and location total, the detail gets units and boxes:
                            // valor_proveedor 12 and 3 boxes give cantidad 36 and CANTIDAD_CAJA 3.
                            // A code missing from slot 8 is skipped. When one code has several
                            // locations, each total overwrites the one before.
                            sql = "update dbo.ABASTECIMIENTO_DET set cantidad=" + ((int.Parse(dtart.Rows[0]["valor_proveedor"].ToString()) * int.Parse(dr["cantidad"].ToString()))).ToString() + ", CANTIDAD_CAJA=" + int.Parse(dr["cantidad"].ToString()).ToString() + ", ESTADO='PROCESADO' where id=@id and pr_cod=@pr_cod";
                            ComandoUpdate = CrearComando(sql, CommandType.Text);
                            AgregarParametro(ComandoUpdate, "@id", aprovisionamiento);
                            AgregarParametro(ComandoUpdate, "@pr_cod", dr["asl_codigo"].ToString());
                            EjecutarNoQuery(ComandoUpdate);
                        }
                    }

                    // Picking rows of this provisioning run are marked guardado for the codes
                    // whose actual is 0.
                    sql = "update PL_AprovisionamientoPicking set ap_estado_abast='guardado' where ap_mov_cab=@mov_cab and ap_codigo in(" + uk + ")";
                    ComandoUpdate = CrearComando(sql, CommandType.Text);
                    AgregarParametro(ComandoUpdate, "@mov_cab", aprovisionamiento);
                    EjecutarNoQuery(ComandoUpdate);
                }
                if (solicitud != "")
                {
                    // The request's movement row decides whether it closes: state A becomes C for
                    // that code and request.
                    sql = "exec [tranporte].[dbo].[PA_PL_SolicitudExtraordinariaMovimientos] @solicitud";
                    ComandoSelect = CrearComando(sql, CommandType.Text);
                    AgregarParametro(ComandoSelect, "@solicitud", solicitud.ToUpper());
                    DataTable dt3r = new DataTable("PL_SolicitudExtraordinaria");


                    Recuperar(dt3r);
                    if (dt3r != null && dt3r.Rows.Count > 0)
                    {
                        if (dt3r.Rows[0]["se_estado"].Equals("A"))
                        {
                            String sqld = "update PL_SolicitudExtraordinaria  set se_estado='C' where se_codigo=@codigo and se_solicitud=@solicitud";
                            ComandoUpdate = CrearComando(sqld, CommandType.Text);
                            AgregarParametro(ComandoUpdate, "@codigo", dt3r.Rows[0]["se_codigo"].ToString());
                            AgregarParametro(ComandoUpdate, "@solicitud", solicitud.ToUpper());
                            EjecutarNoQuery(ComandoUpdate);
                        }
                    }

                    //Libera tareas de reabastecimiento orden extraordinaria... empezamos
                    String sqld2 = "";
                    // For each operator, cant is the number of rows the request has and falta is
                    // the operator's current assigned count, 0 when null.
                    sqld2 = "select se_usuario_bap,count(se_solicitud)cant,isnull(oab_asignados,0) falta from PL_SolicitudExtraordinaria with (nolock) inner join [dbo].[PL_PAR_operadoresAsignacionBodega] on oab_usuario=se_usuario_bap where se_solicitud=@solicitud group by se_usuario_bap, oab_asignados";
                    ComandoSelect = CrearComando(sqld2, CommandType.Text);
                    AgregarParametro(ComandoSelect, "@solicitud", solicitud.ToUpper());
                    DataTable dtfalta = new DataTable("PL_SolicitudExtraordinaria");


                    Recuperar(dtfalta);

                    sqld2 = "";
                    if (dtfalta != null && dtfalta.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dtfalta.Rows)
                        {
                            int falta = 0;
                            // The assignment drops by cant but never below zero: 5 assigned with 2
                            // rows gives 3, and 2 assigned with 3 rows gives 0.
                            if (!(int.Parse(dr["cant"].ToString()) < int.Parse(dr["falta"].ToString())))
                                falta = 0;
                            else
                                falta = int.Parse(dr["falta"].ToString()) - int.Parse(dr["cant"].ToString());

                            if (falta < 0)
                                falta = 0;
                            // The statements are joined with newlines and run as one batch.
                            // Nothing runs when no operator row matched.
                            sqld2 += " update PL_PAR_operadoresAsignacionBodega set oab_asignados=" + falta.ToString() + " where oab_usuario='" + dr["se_usuario_bap"].ToString() + "'\n";
                        }
                    }//Libera tareas de reabastecimiento orden extraordinaria... terminamos


                    if (sqld2.Length > 0)
                    {
                        ComandoUpdate = CrearComando(sqld2, CommandType.Text);
                        EjecutarNoQuery(ComandoUpdate);
                    }
                }
                sql = "select * from CONTADORES with(nolock) WHERE NombreTabla IN ('ABASTESIMIENTO_UBICACION') ";
                ComandoSelect = CrearComando(sql, CommandType.Text);
                DataTable dtCont1 = new DataTable("CONTADORES");
                Recuperar(dtCont1);
                // Counter plus 1, as in EntradaSwitch.
                int cont = Convert.ToInt32(dtCont1.Rows[0]["contador"]) + 1;
                String actulizar = "update CONTADORES set Contador= " + cont + " where NombreTabla ='ABASTESIMIENTO_UBICACION'";
                ComandoUpdate = CrearComando(actulizar, CommandType.Text);
                EjecutarNoQuery(ComandoUpdate);

                StringBuilder sb = new StringBuilder();
                StringBuilder sbi = new StringBuilder();

                dt4.Rows[0]["id_movimiento"] = cont;
                if (dt4.Rows[0]["abu_numero_documento"].ToString().Equals("-1"))
                    dt4.Rows[0]["abu_numero_documento"] = cont;

                foreach (DataRow dr in dt.Rows)
                {
                    dr["id_movimiento"] = cont;
                    if (dr["abu_numero_documento"].ToString().Equals("-1") || dr["abu_numero_documento"].ToString().Equals(""))
                        dr["abu_numero_documento"] = cont;
                    sb.Append("'" + dr["codigo"].ToString() + "',");
                    sbi.Append(dr["ub_id"].ToString() + ",");
                }

                sb.Append("''");
                sbi.Append("-1");

                DataTable dtArtEasy = new DataTable("tblArtEasy");
                dtArtEasy = null;
                DataTable dt2s = null;


                String sqlip = @"
                            select
                            case when e.pem_codigo in (select pem_codigo  from [EASY].[EasyGestionEmpresarial].[dbo].[pv_ipservidor] with(nolock)) then 'PRINCIPAL' else 'SECUNDARIO' end tipoEmpresa,
                            ei.* from [EASY].[EasyGestionEmpresarial].[dbo].[GE_PAR_Empresas] e with(nolock)
                            inner join [EASY].[EasyGestionEmpresarial].[dbo].[GE_PAR_EmpresasIpServicios] ei with(nolock) on
                            e.pem_codigo = ei.pem_codigo
                            where pem_estado = 'ACTIVO'
                            and pes_nombre = 'ws_bodega'
                        ";
                ComandoSelect = CrearComando(sqlip, CommandType.Text);
                DataTable dtIpsrvceasy = new DataTable("pv_ipservidor");

                Recuperar(dtIpsrvceasy);
                foreach (DataRow drIpsrvceasy in dtIpsrvceasy.Rows)
                {
                    sql = "select distinct ar.codigo, bp.existencias, valor_pos,valor_proveedor from [EASY].[EasyGestionEmpresarial].[dbo].[tbl_bodegaproducto] bp with(nolock) inner join [EASY].[EasyGestionEmpresarial].[dbo].[tbl_articulos] ar with(nolock) on bp.codigo = ar.codigo where idbodega = '001' and ar.codigo in (";
                    sql = sql + sb + ")";
                    if (drIpsrvceasy["tipoEmpresa"].ToString().Equals("PRINCIPAL"))
                        ComandoSelect = CrearComando(sql, CommandType.Text);
                    else
                        continue;
                    dt2s = new DataTable("tbl_bodegaproducto");
                    Recuperar(dt2s);
                    if (dtArtEasy == null)
                        dtArtEasy = dt2s.Copy();
                    else
                    {
                        foreach (DataRow drArt in dt2s.Rows)
                        {
                            DataRow[] drExis = dtArtEasy.Select("codigo = '" + drArt["codigo"].ToString() + "'");
                            if (drExis != null && drExis.Length >= 1)
                            {
                                decimal sumExis = Convert.ToDecimal(dtArtEasy.Compute("sum(existencias)", "codigo = '" + drArt["codigo"].ToString() + "'"));
                                drExis[0]["existencias"] = (sumExis + Convert.ToDecimal(drArt["existencias"]));
                            }
                            else
                                if (drExis.Length == 0)
                                dtArtEasy.Rows.Add(drArt.ItemArray);
                        }
                    }

                }



                DataTable dt5s = new DataTable("ABASTESIMIENTO_UBICACION");

                sql = "SELECT * FROM dbo.ABASTESIMIENTO_UBICACION ud with(nolock) INNER JOIN ( SELECT codigo,ub_id,MAX(id_movimiento)AS id_movimiento FROM dbo.ABASTESIMIENTO_UBICACION with(nolock) WHERE codigo IN (" + sb + ") AND ub_id IN (" + sbi + ") GROUP BY codigo,ub_id ) AS um ON ud.id_movimiento = um.id_movimiento AND ud.codigo = um.codigo AND ud.ub_id = um.ub_id ";

                ComandoSelect = CrearComando(sql, CommandType.Text);
                dt5s = new DataTable("ABASTECIMIENTO_UBIACION");
                Recuperar(dt5s);
                DataTable dt6s = new DataTable("PL_BODEGA");
                sql = "select * from PL_BODEGA with(nolock) where pr_cod in (" + sb + ")";
                ComandoSelect = CrearComando(sql, CommandType.Text);
                dt6s = new DataTable("PL_BODEGA");
                Recuperar(dt6s);

                DataRow[] drSal = null;
                DataRow[] drIn = null;
                DataRow[] drBo = null;
                DataRow[] drUb = null;
                decimal value = 0;
                DataTable copydt = dt.Copy();

                DataRow[] drArtLote = null;
                DataRow headLoteNew = null;

                // Same per-line stock arithmetic as EntradaSwitch, including SALIDA lines always
                // taking the previous balance minus the line stock.
                foreach (DataRow dr in copydt.Rows)
                {
                    drIn = dt.Select("codigo = '" + dr["codigo"].ToString() + "' and ub_id = " + dr["ub_id"].ToString());
                    drUb = dt6s.Select("pr_cod = '" + dr["codigo"].ToString() + "' and ub_id = " + dr["ub_id"].ToString());
                    drSal = dtArtEasy.Select("codigo = '" + dr["codigo"].ToString() + "'");
                    drBo = dt3.Select("pr_cod = '" + dr["codigo"].ToString() + "'");
                    int existencias = Convert.ToInt32(drSal[0]["existencias"]);
                    int stockdet, stockmax;
                    stockdet = Convert.ToInt32(drBo[0]["stockdet"]);
                    stockmax = Convert.ToInt32(drBo[0]["max"]);
                    int stockpulmon = Convert.ToInt32(drBo[0]["stockpulmon"]);
                    int disponibilidad = stockmax - stockdet;

                    if (drIn[0]["tipo"].ToString().Equals("ENTRADA"))
                    {
                        headLoteNew = dt.NewRow();
                        headLoteNew.ItemArray = drIn[0].ItemArray;
                        value = Convert.ToDecimal(dt.Compute("SUM(stock)", "codigo = '" + dr["codigo"].ToString() + "' and tipo = 'ENTRADA'"));

                        if (drUb.Length != 0)
                        {
                            value += Convert.ToDecimal(dt6s.Compute("SUM(stock)", "pr_cod = '" + dr["codigo"].ToString() + "'"));
                            drUb[0]["stock"] = Convert.ToInt32(drUb[0]["stock"]) + Convert.ToInt32(dr["stock"]);
                            drUb[0]["stock_proveedor"] = Convert.ToInt32(drUb[0]["stock_proveedor"]) + Convert.ToInt32(dr["stock"]) / Convert.ToInt32(drSal[0]["valor_proveedor"]);
                        }

                        existencias = existencias / Convert.ToInt32(drSal[0]["valor_pos"]);
                        int stockbodega = existencias - Convert.ToInt32(value);
                        drBo[0]["stockpulmon"] = Convert.ToInt32(existencias) - value;
                        drBo[0]["stockcaja"] = value;

                        drArtLote = dt5s.Select("codigo = '" + dr["codigo"].ToString() + "' and ub_id =" + drIn[0]["ub_id"].ToString());

                        if (drArtLote.Length != 0)
                            drIn[0]["abu_saldo"] = Convert.ToInt32(drIn[0]["stock"]) + Convert.ToInt32(drArtLote[0]["abu_saldo"]);
                        else
                            drIn[0]["abu_saldo"] = Convert.ToInt32(drIn[0]["stock"]);

                    }
                    else if (drIn[0]["tipo"].ToString().Equals("SALIDA"))
                    {
                        drIn = dt.Select("codigo = '" + dr["codigo"].ToString() + "' and tipo = 'SALIDA' and ub_id =" + dr["ub_id"].ToString());
                        drBo = dt3.Select("pr_cod = '" + dr["codigo"].ToString() + "'");


                        value = Convert.ToDecimal(dt6s.Compute("SUM(stock)", "pr_cod = '" + dr["codigo"].ToString() + "'"));
                        value -= Convert.ToDecimal(dt.Compute("SUM(stock)", "codigo = '" + dr["codigo"].ToString() + "' and tipo = 'SALIDA'"));

                        if (drUb.Length != 0)
                        {
                            drUb[0]["stock"] = (Convert.ToInt32(drUb[0]["stock"]) - Convert.ToInt32(dr["stock"]));
                            drUb[0]["stock_proveedor"] = (Convert.ToInt32(drUb[0]["stock_proveedor"]) - Convert.ToInt32(dr["stock"]) / Convert.ToInt32(drSal[0]["valor_proveedor"]));
                            if (Convert.ToInt32(drUb[0]["stock"]) < 0)
                                productos = productos + ",'" + dr["codigo"].ToString() + "'";
                        }

                        existencias = existencias / Convert.ToInt32(drSal[0]["valor_pos"]);
                        drBo[0]["stockcaja"] = value;
                        drBo[0]["stockpulmon"] = Convert.ToInt32(existencias) - value;

                        drArtLote = dt5s.Select("codigo = '" + dr["codigo"].ToString() + "' and ub_id =" + drIn[0]["ub_id"].ToString());

                        if (drArtLote.Length != 0)
                            drIn[0]["abu_saldo"] = Convert.ToInt32(drArtLote[0]["abu_saldo"]) - Convert.ToInt32(drIn[0]["stock"]);
                        else
                            productos = productos + ",'" + dr["codigo"].ToString() + "'";
                    }
                    else if (drIn[0]["tipo"].ToString().Equals("SALIDA BAP"))
                    {
                        drIn = dt.Select("codigo = '" + dr["codigo"].ToString() + "' and tipo = 'SALIDA BAP' and ub_id =" + dr["ub_id"].ToString());
                        drBo = dt3.Select("pr_cod = '" + dr["codigo"].ToString() + "'");


                        value = Convert.ToDecimal(dt6s.Compute("SUM(stock)", "pr_cod = '" + dr["codigo"].ToString() + "'"));
                        value -= Convert.ToDecimal(dt.Compute("SUM(stock)", "codigo = '" + dr["codigo"].ToString() + "' and tipo = 'SALIDA BAP'"));

                        if (drUb.Length != 0)
                        {
                            drUb[0]["stock"] = (Convert.ToInt32(drUb[0]["stock"]) - Convert.ToInt32(dr["stock"]));
                            drUb[0]["stock_proveedor"] = (Convert.ToInt32(drUb[0]["stock_proveedor"]) - Convert.ToInt32(dr["stock"]) / Convert.ToInt32(drSal[0]["valor_proveedor"]));
                            if (Convert.ToInt32(drUb[0]["stock"]) < 0)
                                productos = productos + ",'" + dr["codigo"].ToString() + "'";
                        }

                        existencias = existencias / Convert.ToInt32(drSal[0]["valor_pos"]);
                        drBo[0]["stockcaja"] = value;
                        drBo[0]["stockpulmon"] = Convert.ToInt32(existencias) - value;

                        drArtLote = dt5s.Select("codigo = '" + dr["codigo"].ToString() + "' and ub_id =" + drIn[0]["ub_id"].ToString());

                        if (drArtLote.Length != 0)
                            drIn[0]["abu_saldo"] = Convert.ToInt32(drArtLote[0]["abu_saldo"]) - Convert.ToInt32(drIn[0]["stock"]);
                        else
                            productos = productos + ",'" + dr["codigo"].ToString() + "'";

                    }
                    else if (drIn[0]["tipo"].ToString().Equals("SALIDA_PICKING"))
                    {
                        drIn = dt.Select("codigo = '" + dr["codigo"].ToString() + "' and tipo = 'SALIDA_PICKING' and ub_id =" + dr["ub_id"].ToString());
                        drBo = dt3.Select("pr_cod = '" + dr["codigo"].ToString() + "'");
                        drUb = dt6s.Select("pr_cod = '" + dr["codigo"].ToString() + "'");

                        value = Convert.ToDecimal(dt6s.Compute("SUM(stock)", "pr_cod = '" + dr["codigo"].ToString() + "'"));

                        existencias = existencias / Convert.ToInt32(drUb[0]["valor_pos"]);
                        drBo[0]["stockcaja"] = value;
                        drBo[0]["stockpulmon"] = Convert.ToInt32(existencias) - value;
                    }
                }
                dt4.TableName = "ABASTESIMIENTO_UBICACION_CAB";
                dt4.PrimaryKey = new DataColumn[] { dt4.Columns["id_movimiento"] };
                dt.PrimaryKey = new DataColumn[] { dt.Columns["id_movimiento"], dt.Columns["item"] };
                dt2.PrimaryKey = new DataColumn[] { dt2.Columns["UB_ID"], dt2.Columns["PR_COD"] };
                dt3.PrimaryKey = new DataColumn[] { dt3.Columns["UB_ID"], dt3.Columns["PR_COD"] };
                if (dt5 != null)
                {
                    dt5.PrimaryKey = new DataColumn[] { dt5.Columns["ID"], dt5.Columns["ITEM"], dt5.Columns["PR_COD"] };
                }
                if (dt6 != null)
                {
                    // The pm_ key here also includes pm_fecha_caducidad, unlike the key set by the
                    // switch methods.
                    dt6.PrimaryKey = new DataColumn[] { dt6.Columns["pm_registro"], dt6.Columns["pm_codigo"], dt6.Columns["pm_fecha_caducidad"], dt6.Columns["pm_ubicacion"], dt6.Columns["pm_lote_asignado"], dt6.Columns["pm_fecha"] };
                }
                if (dt7 != null)
                {
                    dt7.PrimaryKey = new DataColumn[] { dt7.Columns["lu_codigo"], dt7.Columns["lu_fecha_cad"], dt7.Columns["lu_ubicacion_bap"], dt7.Columns["lu_lote_bap"] };
                }

                // Tables are written in the same order and by the same name rules as in
                // GuardarEntradaSalidaSwitch.
                DataTable[] Tablas = { dt4, dt, dt2, dt3, dt5, dt6, dt7 };
                foreach (DataTable t in Tablas)
                {
                    if (t != null)
                    {
                        switch (t.TableName)
                        {

                            case "ABASTESIMIENTO_UBICACION":
                                guardarTabla(t, true);
                                break;
                            case "PL_BODEGA":
                                foreach (DataRow fila in t.Rows)
                                {
                                    sql = "select * from " + t.TableName + " with(nolock) where " + Sentewhere(t, fila);
                                    ComandoSelect = CrearComando(sql, CommandType.Text);
                                    DataTable dto = new DataTable(t.TableName);
                                    Recuperar(dto);
                                    if (dto.Rows.Count > 0)
                                    {
                                        dto.PrimaryKey = new DataColumn[] { };
                                        DataColumn[] key2 = new DataColumn[t.PrimaryKey.Length];
                                        int i2 = 0;
                                        foreach (DataColumn keys in t.PrimaryKey)
                                        {
                                            key2[i2] = dto.Columns[keys.ColumnName];
                                            i2++;
                                        }
                                        dto = t.Clone();
                                        dto.NewRow();
                                        dto.Rows.Add(fila.ItemArray);
                                        guardarTabla(dto, false);
                                    }
                                    else
                                    {
                                        dto = t.Clone();
                                        dto.NewRow();
                                        dto.Rows.Add(fila.ItemArray);
                                        guardarTabla(dto, true);
                                    }
                                }
                                break;
                            case "UBICACION":
                                guardarTabla(t, false);
                                break;
                            case "ABASTESIMIENTO_UBICACION_CAB":
                                guardarTabla(t, true);
                                break;
                            case "PL_PerchadoMovil":
                                guardarTabla(t, true);
                                break;
                            case "PL_Lote_Ub":
                                foreach (DataRow fila in t.Rows)
                                {
                                    sql = "select * from " + t.TableName + " with(nolock) where " + Sentewhere(t, fila);
                                    ComandoSelect = CrearComando(sql, CommandType.Text);
                                    DataTable dto = new DataTable(t.TableName);
                                    Recuperar(dto);
                                    if (dto.Rows.Count > 0)
                                    {
                                        dto.PrimaryKey = new DataColumn[] { };
                                        DataColumn[] key2 = new DataColumn[t.PrimaryKey.Length];
                                        int i2 = 0;
                                        foreach (DataColumn keys in t.PrimaryKey)
                                        {
                                            key2[i2] = dto.Columns[keys.ColumnName];
                                            i2++;
                                        }
                                        dto = t.Clone();
                                        dto.NewRow();
                                        dto.Rows.Add(fila.ItemArray);
                                        guardarTabla(dto, false);
                                    }
                                    else
                                    {
                                        dto = t.Clone();
                                        dto.NewRow();
                                        dto.Rows.Add(fila.ItemArray);
                                        guardarTabla(dto, true);
                                    }
                                }

                                break;

                        }

                    }

                }
                // This connection commits before the second one. If the second commit fails, the
                // first is already committed.
                Transaccion.Commit();
                objED_EASY.Transaccion.Commit();
                return "OK";

            }
            catch (Exception ex)
            {
                try
                {
                    Transaccion.Rollback();
                    objED_EASY.Transaccion.Rollback();
                }
                catch (Exception p)
                {
                    // A failed rollback still returns the original error message.
                    return ex.Message;
                }
                return ex.Message;
            }
        }
        #endregion


        /// <summary>
        /// Returns the warehouse list for a selector. The first row is '--Seleccione--' with id -1,
        /// followed by each stored row's description and alternate id; all other columns stay null.
        /// Errors return the shared error table.
        /// </summary>
        public DataTable obtenerBodegasList()
        {
            try
            {
                String sql = "select * from  pl.tbl_BodegaPasillo_Cab (nolock)";
                ComandoSelect = CrearComando(sql, CommandType.Text);
                DataTable dtBodegasActivas = new DataTable("tbl_BodegaPasillo_Cab");
                Recuperar(dtBodegasActivas);
                DataTable result = dtBodegasActivas.Clone();
                DataRow drw1 = result.NewRow();
                drw1["bp_descripcion_bodega"] = "--Seleccione--";
                drw1["bp_id_bodega_alterna"] = "-1";
                result.Rows.Add(drw1);

                foreach (DataRow dr in dtBodegasActivas.Rows)
                {
                    drw1 = result.NewRow();
                    drw1["bp_descripcion_bodega"] = dr["bp_descripcion_bodega"];
                    drw1["bp_id_bodega_alterna"] = dr["bp_id_bodega_alterna"];
                    result.Rows.Add(drw1);
                }
                return result;

            }
            catch (Exception ex)
            {
                dterror.Rows.Add(new object[] { "error", "obtenerBodegas", "Error al cargar las bodegas: " + ex.Message });
                return dterror;
            }
        }


        /// <summary>
        /// Runs LG_modificarTabla once for each pair of XML and table text, all in one transaction.
        /// The procedure's scalar must be OK; the first other value rolls back and is returned as
        /// it is. On success the last OK is returned. With empty lists, the initial INICIALIZADO is
        /// returned after an empty commit. listatablas must be at least as long as listaxml.
        /// </summary>
        public String modificar_procedimientoPL(List<String> listaxml, List<String> listatablas)
        {
            String sql = "";
            String xmlparaerror = "";
            String tablaparaerror = "";
            Transaccion = CrearTransaccion();
            try
            {
                object registroAfectados = "INICIALIZADO";
                sql = "EXECUTE LG_modificarTabla @xml1,@tabla1";
                string xml = "", tabla = "";

                System.String sqlpro = sql;
                for (int i = 0; i < listaxml.Count; i++)
                {
                    sql = sqlpro;
                    xml = listaxml[i];
                    tabla = listatablas[i];
                    xmlparaerror = tabla;
                    // The table text may contain a -[TABLA]- separator; the part before it is the
                    // table name. The whole text, kept in xmlparaerror, is put in front of an
                    // exception message.
                    tablaparaerror = tabla.Split(new[] { "-[TABLA]-" }, StringSplitOptions.None)[0];



                    IDbCommand ComandoUpass = null;

                    ComandoUpass = CrearComando(sql, CommandType.Text);
                    // Timeout for this command, in seconds.
                    ComandoUpass.CommandTimeout = 15000;
                    AgregarParametro(ComandoUpass, "@xml1", xml);
                    AgregarParametro(ComandoUpass, "@tabla1", tabla);

                    // A null scalar makes ToString throw, and the catch rolls back.
                    registroAfectados = EjecutarEscalar(ComandoUpass);
                    if (!registroAfectados.ToString().Equals("OK"))
                    {
                        Transaccion.Rollback();
                        return registroAfectados.ToString();
                    }
                }
                Transaccion.Commit();
                return registroAfectados.ToString();

            }
            catch (System.Exception ex)
            {
                if (Transaccion != null)
                    Transaccion.Rollback();
                return xmlparaerror + "-" + ex.Message;
            }
        }

        /// <summary>
        /// Saves every non-null table that has rows through Grabar, in array order, in one
        /// transaction. An element that is not a DataTable makes the loop's cast throw, and the
        /// transaction rolls back.
        /// </summary>
        public string GrabarTabla(object[] Tables)
        {
            this.Transaccion = this.CrearTransaccion();
            try
            {

                foreach (DataTable d in Tables)
                {

                    if (d != null)
                    {
                        if (d.Rows.Count > 0)
                            Grabar(d);
                    }
                }

                this.Transaccion.Commit();
                return "OK";
            }
            catch (System.Exception e)
            {
                if (this.Transaccion != null)
                    this.Transaccion.Rollback();
                return e.Message;
            }
        }


        /// <summary>
        /// Returns the server's date and time as a scalar object, or null on failure.
        /// </summary>
        public Object ObtenerFecha()
        {
            try
            {
                string sql = "select getdate() as fecha";
                ComandoSelect = CrearComando(sql, CommandType.Text);
                return EjecutarEscalar(ComandoSelect);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the counter row for a table name and type; returns null on failure.
        /// </summary>
        public DataTable getContador(String nombretabla, String tipo)
        {
            try
            {
                string sql = "SELECT * FROM dbo.CONTADORES WHERE NombreTabla = @nombretabla AND Tipo = @tipo";
                ComandoSelect = CrearComando(sql, CommandType.Text);
                AgregarParametro(ComandoSelect, "@nombretabla", nombretabla);
                AgregarParametro(ComandoSelect, "@tipo", tipo);
                DataTable dtCont = new DataTable("CONTADORES");
                Recuperar(dtCont);
                return dtCont;
            }
            catch
            {
                return null;
            }
        }



        #region "función para guardar una ubicacion en transferencia"


        /// <summary>
        /// Replaces a guide's detail. It deletes the stored lines for the g_cod of the first row,
        /// saves the given rows, then sets TRST_ESTADO to T and TRST_CAMESTADO to 0 on the linked
        /// control rows. The table must have at least one row, and g_cod goes into the SQL as bare
        /// text.
        /// </summary>
        public String GuardarGuia(DataTable dtGuiaDet)
        {
            Transaccion = CrearTransaccion();
            try
            {
                ComandoSelect = CrearComando("delete from trst_guiadet where g_cod = " + dtGuiaDet.Rows[0]["g_cod"].ToString(), CommandType.Text);
                EjecutarNoQuery(ComandoSelect);
                Grabar(dtGuiaDet);
                string sql = @"update ct set TRST_ESTADO = 'T' , TRST_CAMESTADO = 0            
                from control_trst ct 
                inner join TRST_GUIADET gd on
                gd.[TRST_MOV] = ct.TRST_MOV
                and gd.TRST_TRANSACCION = ct.TRST_TRANSACCION
                where gd.G_COD = " + dtGuiaDet.Rows[0]["g_cod"].ToString();
                ComandoSelect = CrearComando(sql, CommandType.Text);
                EjecutarNoQuery(ComandoSelect);
                Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                Transaccion.Rollback();
                return ex.Message;
            }
        }
        /// <summary>
        /// Saves a pack header and its detail in one transaction. The new header id is read as
        /// max(tap_id) after Grabar, inside the same transaction, and given to every detail row.
        /// </summary>
        public String GuardarPack(DataTable dtCabecera, DataTable dtdetalle)
        {
            Transaccion = CrearTransaccion();
            try
            {
                Grabar(dtCabecera);
                String sql = "select max(tap_id) idCab from [tranporte].[pl].[tbl_AdministracionPacksCab]";
                ComandoSelect = CrearComando(sql, CommandType.Text);
                DataTable dtdata =new DataTable("[pl].[tbl_AdministracionPacksCab]");
                Recuperar(dtdata);
                String sql2 = "select top 0 tap_id,tapd_codigo_contenedor,tapd_descripcion,tapd_serie,tapd_zona,tapd_estado from [pl].[tbl_AdministracionPacksDet] (nolock)";
                ComandoSelect = CrearComando(sql2, CommandType.Text);
                DataTable dtdatos = new DataTable("[pl].[tbl_AdministracionPacksDet]");
                Recuperar(dtdatos);

             
                if (dtdetalle != null && dtdetalle.Rows.Count > 0)
                {
                    DataRow dr = null;
                    foreach (DataRow dt in dtdetalle.Rows)
                    {

                        dr = dtdatos.NewRow();
                        // The source columns tac_codigo_contenedor, tac_descripcion, tac_serie and
                        // gvIdZona map to the tapd_ columns, and each line starts in state A.
                        dr["tap_id"] = dtdata.Rows[0]["idCab"];
                        dr["tapd_codigo_contenedor"] = dt["tac_codigo_contenedor"].ToString();
                        dr["tapd_descripcion"] = dt["tac_descripcion"].ToString();
                        dr["tapd_serie"] = dt["tac_serie"].ToString();
                        dr["tapd_zona"] = dt["gvIdZona"].ToString();
                        dr["tapd_estado"] = "A";
                        dtdatos.Rows.Add(dr);
                    }
                    // The key is set only when rows were added; an empty detail table still goes
                    // to Grabar.
                    dtdatos.PrimaryKey = new DataColumn[] { dtdatos.Columns["tap_id"], dtdatos.Columns["tapd_codigo_contenedor"], dtdatos.Columns["tapd_descripcion"], dtdatos.Columns["tapd_serie"], dtdatos.Columns["tapd_zona"] };
                 
                }
                Grabar(dtdatos);
         
                Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                Transaccion.Rollback();
                return ex.Message;
            }
        }
        /// <summary>
        /// Reopens an existing pack by setting tap_estado_pack to A, and appends the given detail
        /// lines under its id, in one transaction. dtdetalle must not be null.
        /// </summary>
        public String GuardarPackDetalle(String codigo, DataTable dtdetalle)
        {
            Transaccion = CrearTransaccion();
            try
            {
               
                String sql = "update [pl].[tbl_AdministracionPacksCab] set tap_estado_pack = 'A' where tap_id = @codigo";
                ComandoSelect = CrearComando(sql, CommandType.Text);
                AgregarParametro(ComandoSelect, "@codigo", codigo);
                EjecutarNoQuery(ComandoSelect);

                String sql2 = "select top 0 tap_id,tapd_codigo_contenedor,tapd_descripcion,tapd_serie,tapd_zona,tapd_estado from [pl].[tbl_AdministracionPacksDet] (nolock)";
                ComandoSelect = CrearComando(sql2, CommandType.Text);
                DataTable dtdatos = new DataTable("[pl].[tbl_AdministracionPacksDet]");
                Recuperar(dtdatos);

                DataRow dr = null;
                foreach (DataRow dt in dtdetalle.Rows)
                {

                    dr = dtdatos.NewRow();
                    dr["tap_id"] = codigo;
                    dr["tapd_codigo_contenedor"] = dt["tac_codigo_contenedor"].ToString();
                    dr["tapd_descripcion"] = dt["tac_descripcion"].ToString();
                    dr["tapd_serie"] = dt["tac_serie"].ToString();
                    dr["tapd_zona"] = dt["gvIdZona"].ToString();
                    dr["tapd_estado"] = "A";
                   
                    dtdatos.Rows.Add(dr);
                }
                dtdatos.PrimaryKey = new DataColumn[] { dtdatos.Columns["tap_id"], dtdatos.Columns["tapd_codigo_contenedor"], dtdatos.Columns["tapd_descripcion"], dtdatos.Columns["tapd_serie"], dtdatos.Columns["tapd_zona"] };
                Grabar(dtdatos);

                Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                Transaccion.Rollback();
                return ex.Message;
            }
        }
        /// <summary>
        /// Saves the dispatch table through Grabar in its own transaction.
        /// </summary>
        public String GuardarDespacho(DataTable dtDespacho)
        {
            Transaccion = CrearTransaccion();
            try
            {
                Grabar(dtDespacho);

                Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                Transaccion.Rollback();
                return ex.Message;
            }
        }
        /// <summary>
        /// Marks a pack as dispatched: the header gets state D, and the zone's detail lines get
        /// state P.
        /// </summary>
        public String ActualizarDespachos(int codigo, String zona)
        {
            Transaccion = CrearTransaccion();
            try
            {

                String sql = "update [pl].[tbl_AdministracionPacksCab] set tap_estado_pack = 'D' where tap_id = '" + codigo + "'";
                ComandoSelect = CrearComando(sql, CommandType.Text);
                EjecutarNoQuery(ComandoSelect);

                String sql2 = "update [pl].[tbl_AdministracionPacksDet] set tapd_estado ='P' where tap_id = '" + codigo + "' and tapd_zona = @zona";
                ComandoSelect = CrearComando(sql2, CommandType.Text);
                AgregarParametro(ComandoSelect, "@zona", zona);
                EjecutarNoQuery(ComandoSelect);

                Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                Transaccion.Rollback();
                return ex.Message;
            }
        }
        /// <summary>
        /// Records that a pack arrived at a zone, in this order: the container returns to A, the
        /// zone's detail lines go to C, the control row for that pack, week and zone gets the
        /// server time as its receive date, and the header goes to R. All four changes commit
        /// together.
        /// </summary>
        public String RecibirDespachos(int codigo, String zona, String semana, int codigCont)
        {
            Transaccion = CrearTransaccion();
            try
            {

                String sql2 = "update [pl].[tbl_AdministracionContenedores] set tac_estado_contenedor ='A' where tac_id = '" + codigCont + "'";
                ComandoSelect = CrearComando(sql2, CommandType.Text);
                EjecutarNoQuery(ComandoSelect);

                String sql3 = "update [pl].[tbl_AdministracionPacksDet] set tapd_estado ='C' where tap_id = '" + codigo + "' and tapd_zona = @zona";
                ComandoSelect = CrearComando(sql3, CommandType.Text);
                AgregarParametro(ComandoSelect, "@zona", zona);
                EjecutarNoQuery(ComandoSelect);

                String sql4 = "update [pl].[tbl_ControlDespachoPacks] set tcd_fecha_recibePack = getdate() where tcd_codigo_pack = '" + codigo + "' and tcd_semana = @semana and tcd_zona = @zona";
                ComandoSelect = CrearComando(sql4, CommandType.Text);
                AgregarParametro(ComandoSelect, "@semana", semana);
                AgregarParametro(ComandoSelect, "@zona", zona);
                EjecutarNoQuery(ComandoSelect);

                String sql = "update [pl].[tbl_AdministracionPacksCab] set tap_estado_pack = 'R' where tap_id = '" + codigo + "'";
                ComandoSelect = CrearComando(sql, CommandType.Text);
                EjecutarNoQuery(ComandoSelect);

               
                Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                Transaccion.Rollback();
                return ex.Message;
            }
        }
        /// <summary>
        /// Replaces a pack's movement assignment for one zone: the existing rows are deleted, then
        /// the given table is saved, in one transaction.
        /// </summary>
        public String GuardarAsignacionMov(int codigo, String zonaPack, DataTable dtdetalle)
        {
            Transaccion = CrearTransaccion();
            try
            {

                String sql = "delete [pl].[tbl_AsignacionMovimientosPack] where tap_id = '" + codigo + "' and tam_idzona = @zona";
                ComandoSelect = CrearComando(sql, CommandType.Text);
                AgregarParametro(ComandoSelect, "@zona", zonaPack);
                EjecutarNoQuery(ComandoSelect);

                Grabar(dtdetalle);

                Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                Transaccion.Rollback();
                return ex.Message;
            }
        }

        /// <summary>
        /// Clears the route sheet on the control row of a VF movement.
        /// </summary>
        public String ActualizarValija(int codvalija)
        {
            Transaccion = CrearTransaccion();
            try
            {
                String sql = @"update CONTROL_TRST set TRST_HOJA_RUTA = NULL
                            where TRST_TRANSACCION='VF' and TRST_MOV= " + codvalija + " ";

                ComandoSelect = CrearComando(sql, CommandType.Text);
                EjecutarNoQuery(ComandoSelect);

                Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                Transaccion.Rollback();
                return ex.Message;
            }
        }


        #endregion


        /// <summary>
        /// Lists transfers in a date range and set of aisles that are not yet confirmed and not yet
        /// in control_trst as TA. Dates are compared as style 111 text (yyyy/mm/dd), so fechaDesde
        /// and fechaHasta must be in that form to compare correctly. State C shows as IMPRESO, A as
        /// ESPERA, and any other state as NULL.
        /// </summary>
        public DataTable ObtenerTraspasos(String fechaDesde,String fechaHasta,String usuario,String pasillos)
        {
            var sql = @"select TR_FOL AS MOV, TR_TIPOMOV AS TIPO_MOV, TR_FECDES as FECHA, case when TR_ESTADO='C' then 'IMPRESO' when TR_ESTADO='A' then 'ESPERA' END ESTADO, ID_BODEGA AS REFERENCIA, TR_REGIONUBICACION AS PASILLO, 
                        dbo.NoItemsTotal_TRA(TR_FOL,TR_TIPOMOV) AS ITEMS, dbo.FN_PL_NoArticulosTotalTraspaso(TR_FOL,TR_TIPOMOV) AS ARTICULOS, 
                        @usuario as USUARIO_MOD, getdate() as FECHA_MOD  from  TRASPASOCAB (nolock) where convert(nvarchar,TR_FECDES,111)>= @fechaDesde and convert(nvarchar,TR_FECDES,111)<= @fechaHasta and TR_ESTCONF='N' and TR_REGIONUBICACION in ({0}) and tr_fol not in (select TRST_MOV from control_trst where trst_transaccion = 'TA')order by TR_FOL asc";
            DataTable dtt = new DataTable("TRASPASOCAB");
            ComandoSelect = CrearComando(sql, CommandType.Text);
            // The {0} placeholder becomes the generated parameter list, so pasillos 'P1,P2' gives
            // IN (@pasillo0,@pasillo1).
            ComandoSelect.CommandText = String.Format(sql, AgregarParametrosLista(ComandoSelect, pasillos));
            AgregarParametro(ComandoSelect, "@usuario", usuario);
            AgregarParametro(ComandoSelect, "@fechaDesde", fechaDesde);
            AgregarParametro(ComandoSelect, "@fechaHasta", fechaHasta);
            Recuperar(dtt);
            return dtt;
        }
        /// <summary>
        /// Same as ObtenerTraspasos, but for orders in PEDIDO_CAB, leaving out those in
        /// control_trst as P.
        /// </summary>
        public DataTable ObtenerPedidos(String fechaDesde, String fechaHasta, String usuario, String pasillos)
        {
            var sql = @"select PC_COD AS MOV, 'P' AS TIPO_MOV, PC_FECELAB AS FECHA, case when ESTADO='C' then 'IMPRESO' when ESTADO='A' then 'ESPERA' END ESTADO, COD_CLI AS REFERENCIA,P_REGIONUBICACION AS PASILLO,  
                         dbo.NoItemsTotal_PED(pc_cod) AS ITEMS, dbo.FN_PL_NoArticulosTotalPedidos(PC_COD) AS ARTICULOS,       
                    @usuario as USUARIO_MOD, getdate() as FECHA_MOD from  PEDIDO_CAB (nolock) where convert(nvarchar,PC_FECELAB,111)>= @fechaDesde and convert(nvarchar,PC_FECELAB,111)<= @fechaHasta and ESTADOCONF='N' and P_REGIONUBICACION in ({0}) and PC_COD not in (select TRST_MOV from control_trst where trst_transaccion = 'P') order by PC_COD asc";

            DataTable dtt = new DataTable("PEDIDO_CAB");
            ComandoSelect = CrearComando(sql, CommandType.Text);
            ComandoSelect.CommandText = String.Format(sql, AgregarParametrosLista(ComandoSelect, pasillos));
            AgregarParametro(ComandoSelect, "@usuario", usuario);
            AgregarParametro(ComandoSelect, "@fechaDesde", fechaDesde);
            AgregarParametro(ComandoSelect, "@fechaHasta", fechaHasta);
            Recuperar(dtt);
            return dtt;
        }

        #region fechaTraspasoPedido
        /// <summary>
        /// Records cancelled movements and reopens their source documents. The MOV values are
        /// joined into a quoted list, dtMov is saved, and the confirmation state goes from N to A
        /// in the table chosen by tipomov. After that commit, a second transaction on the LD_EASY
        /// connection updates the matching documents there. Any other tipomov only saves dtMov.
        /// </summary>
        public String GuardarTraspasoPedidoAnulado(DataTable dtMov, String tipomov)
        {
            LD_EASY objED_EASY = new LD_EASY("PLBODEGA", "BODCONEASY");
            Transaccion = CrearTransaccion();
            try
            {
                String docs = "";
                foreach (DataRow dr in dtMov.Rows)
                {
                    docs += "'" + dr["MOV"].ToString() + "',";
                }
                // Drops the trailing comma. An empty dtMov leaves docs empty, Substring(0, -1)
                // throws, and the catch takes over.
                docs = docs.Substring(0, docs.Length - 1);

                Grabar(dtMov);
                if (tipomov.Equals("TRASPASO"))
                {
                    String sql = "UPDATE TRASPASOCAB set TR_ESTCONF = 'A' where TR_ESTCONF = 'N' and TR_FOL  in (" + docs + ")";
                    ComandoSelect = CrearComando(sql, CommandType.Text);
                    EjecutarNoQuery(ComandoSelect);
                }
                else if (tipomov.Equals("PEDIDO"))
                {
                    String sql = "UPDATE PEDIDO_CAB set ESTADOCONF = 'A' where ESTADOCONF = 'N' and PC_COD  in (" + docs + ")";
                    ComandoSelect = CrearComando(sql, CommandType.Text);
                    EjecutarNoQuery(ComandoSelect);
                }
                else if (tipomov.Equals("ORDEN"))
                {
                    String sql = "UPDATE [pl].[tbl_ordenconsumoCab] set oco_estado = 'A' where oco_estado = 'N' and oco_numero_orden  in (" + docs + ")";
                    ComandoSelect = CrearComando(sql, CommandType.Text);
                    EjecutarNoQuery(ComandoSelect);
                }

                // The local changes commit before the second update. If that update then fails,
                // they stay committed, the rollback in the catch fails silently, and the message
                // is returned.
                Transaccion.Commit();
                if (tipomov.Equals("TRASPASO"))
                {
                    IDbTransaction transsql = objED_EASY.CrearTransaccion();
                    // Transfers: purchase orders in state PROCESADO become ANULADO.
                    String sql = "UPDATE tbl_ordencompra set estado = 'ANULADO' where estado='PROCESADO' and numero_orden_compra in (" + docs + ")";
                    ComandoSelect = CrearComando(sql, CommandType.Text);
                    ComandoSelect.CommandTimeout = 60000;
                    objED_EASY.EjecutarNoQuery(ComandoSelect);
                    transsql.Commit();
                }
                else if (tipomov.Equals("PEDIDO"))
                {
                    IDbTransaction transsql = objED_EASY.CrearTransaccion();
                    // Orders: order requests in state DP go back to N.
                    String sql = "UPDATE com_orden_pedidos set estado_pedido = 'N' where estado_pedido='DP' and numero_ordenpedido in (" + docs + ")";
                    ComandoSelect = CrearComando(sql, CommandType.Text);
                    ComandoSelect.CommandTimeout = 60000;
                    objED_EASY.EjecutarNoQuery(ComandoSelect);
                    transsql.Commit();
                }
                else if (tipomov.Equals("ORDEN"))
                {
                    IDbTransaction transsql = objED_EASY.CrearTransaccion();
                    // Consumption orders: state AUTORIZADO becomes ANULADO.
                    String sql = "UPDATE [dbo].[tbl_ordenconsumo] set estado = 'ANULADO' where estado ='AUTORIZADO' and numero_orden in (" + docs + ")";
                    ComandoSelect = CrearComando(sql, CommandType.Text);
                    ComandoSelect.CommandTimeout = 60000;
                    objED_EASY.EjecutarNoQuery(ComandoSelect);
                    transsql.Commit();
                }


                return "OK";
            }
            catch (Exception ex)
            {
                try
                {
                    Transaccion.Rollback();
                }
                catch (Exception)
                {
                }
                return ex.Message;
            }
        }
        #endregion

        /// <summary>
        /// Returns an empty table with the column layout of tbl_movimientos_anulados, for building
        /// rows to save; null on failure.
        /// </summary>
        public DataTable ObtenerEstructura_tbl_movimientos_anulados()
        {
            try
            {
                String sql = "select top 0 * from tbl_movimientos_anulados";
                DataTable dtt = new DataTable("tbl_movimientos_anulados");
                ComandoSelect = CrearComando(sql, CommandType.Text);
                Recuperar(dtt);
                return dtt;
            }
            catch
            {
                return null;
            }
        }
    }
}
