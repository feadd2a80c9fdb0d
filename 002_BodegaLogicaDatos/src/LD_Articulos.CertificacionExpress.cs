/*
 * Data-access methods for manual dispatch guides, office and zone lookups, express certification
 * of pedidos, traspasos and ordenes de consumo, and lists of transfer movement types. Each query
 * is built as SQL text, and every string argument goes through the quoting helpers at the top
 * before it is concatenated. Writes follow one pattern: CrearTransaccion is stored in Transaccion,
 * commands and Grabar run, then Commit; any exception triggers Rollback and the method returns the
 * exception text instead of "OK". Reads set ComandoSelect and then call Recuperar, which takes no
 * command argument, so that order is required. Most readers return an empty DataTable when nothing
 * is found or a query fails.
 */
using System;
using EasySoft.LogicaDatos;
using System.Data;
using System.ServiceModel;


using Registro_EventLog;
using Microsoft.VisualBasic.ApplicationServices;
using Microsoft.VisualBasic;
using EasySoft.Util;
namespace Bodega.LogicaDatos
{
    public partial class LD_Articulos : EasySoft.LogicaDatos.ADGenerico
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, e.g. O'B
        /// becomes O''B. A null value is returned as null.
        /// </summary>
        private static string EscaparComillasSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Wraps the escaped value in single quotes, e.g. O'B gives 'O''B'. A null value gives the
        /// two-quote literal '' because string concatenation treats null as empty.
        /// </summary>
        private static string LiteralSql(string valor)
        {
            return "'" + EscaparComillasSql(valor) + "'";
        }

        /// <summary>
        /// Turns a comma-separated list into a quoted list for an IN clause. It accepts entries
        /// that are already quoted and entries that are not. A null list becomes the single literal
        /// ''.
        /// </summary>
        private static string ListaLiteralesSql(string valores)
        {
            if (valores == null)
                return LiteralSql(null);
            // The split is on every comma, so no entry can itself contain a comma.
            string[] partes = valores.Split(',');
            for (int i = 0; i < partes.Length; i++)
            {
                string p = partes[i].Trim();
                // An entry already wrapped in quotes has those quotes removed and its doubled
                // quotes undone, so the re-quoting below does not double them twice. Example:
                // "'A1', B2" trims to 'A1' and B2, and the result is 'A1','B2'.
                if (p.Length >= 2 && p.StartsWith("'") && p.EndsWith("'"))
                    p = p.Substring(1, p.Length - 2).Replace("''", "'");
                // An empty entry, such as the middle one in A,,B, becomes '' rather than being
                // dropped.
                partes[i] = LiteralSql(p);
            }
            return string.Join(",", partes);
        }

        /// <summary>
        /// Marks a dispatch request as state T and print state S, records who changed it and when,
        /// and optionally saves detail rows. The return value is "OK" on success or the exception
        /// message after a rollback, so callers have to compare the text.
        /// </summary>
        public string guiasm_actualizarSolicitud(string codigo,string usuario,string fecha,DataTable dtTabla)
        {
            // The transaction is opened before the update so the header update and the detail save
            // are committed or rolled back together.
            this.Transaccion = this.CrearTransaccion();
            try
            {
                // SET LANGUAGE english runs in the same batch, so SQL Server reads the fecha text
                // with English date-format rules. The fecha argument is passed as text, not as a
                // date value.
                string query = @" set language english UPDATE PL_SolicitudDespacho SET psd_estado='T', psd_usuario_modifica='" + EscaparComillasSql(usuario) + "',psd_fecha_modifica='" + EscaparComillasSql(fecha) +"' , psd_estado_impresion='S' WHERE psd_codigo="+LiteralSql(codigo);
                this.ComandoUpdate = this.CrearComando(query, CommandType.Text);
                this.EjecutarNoQuery(this.ComandoUpdate);
                //guardar detalle
                if (dtTabla != null && dtTabla.Rows.Count > 0)
                    this.Grabar(dtTabla);
                // Commit comes only after both the update and the optional Grabar call, so a
                // failure in either one reaches the catch block and rolls back.
                this.Transaccion.Commit();

                return "OK";
            }
            catch (Exception ex)
            {
                // Transaccion is checked for null before rollback. Errors are not rethrown; the
                // caller receives the message text instead.
                if (this.Transaccion != null)
                    this.Transaccion.Rollback();
                return ex.Message;
            }
        }


        /// <summary>
        /// Same as the four-argument overload, except that the state written to psd_estado comes
        /// from the caller instead of being fixed to T.
        /// </summary>
        public string guiasm_actualizarSolicitud(string codigo, string usuario, string fecha, DataTable dtTabla, string estado)
        {
            this.Transaccion = this.CrearTransaccion();
            try
            {
                string query = @"set language english UPDATE PL_SolicitudDespacho SET psd_estado='"+ EscaparComillasSql(estado) +"', psd_usuario_modifica='" + EscaparComillasSql(usuario) + "',psd_fecha_modifica='" + EscaparComillasSql(fecha) + "' , psd_estado_impresion='S' WHERE psd_codigo=" + LiteralSql(codigo);
                this.ComandoUpdate = this.CrearComando(query, CommandType.Text);
                this.EjecutarNoQuery(this.ComandoUpdate);
                //guardar detalle
                if (dtTabla != null && dtTabla.Rows.Count > 0)
                    this.Grabar(dtTabla);
                this.Transaccion.Commit();

                return "OK";
            }
            catch (Exception ex)
            {
                if (this.Transaccion != null)
                    this.Transaccion.Rollback();
                return ex.Message;
            }
        }
    

        /// <summary>
        /// Reads a dispatch request by code only when it is in state T, the state the four-argument
        /// update sets. Columns are renamed (NUMERO_ORDEN, Oficina, cajas and others) for the guide
        /// layout.
        /// </summary>
        public DataTable guiasm_obtenerGuiasManuales(string codigo)
        {
            string query = @" SELECT psd_codigo as NUMERO_ORDEN,psd_codigo_zona as zona,psd_tipo_solicitud,psd_codigo_destino as Oficina,psd_nombre_destino as Nombre,  psd_descripcion_direccion as direccion,psd_nombre_localidad,psd_nombre_zona,psd_cajas as cajas,psd_fundas as fundas, psd_pacas as pacas FROM PL_SolicitudDespacho AS d WITH(NOLOCK)  WHERE psd_codigo=" + LiteralSql(codigo) + " and psd_estado='T'";
            try
            {
                DataTable DATA = new DataTable();
                this.ComandoSelect = this.CrearComando(query, CommandType.Text);
                this.Recuperar(DATA);
                return DATA;


            }
            catch (Exception)
            {
                // Any failure is swallowed and returns a new table with no columns, which callers
                // cannot tell apart from "not found".
                return new DataTable();
            }
        }


        /// <summary>
        /// Returns every column of the request whose code and state match the arguments. On failure
        /// it returns an empty, column-less table.
        /// </summary>
        public DataTable guiasm_obtenerGuiasManuales(string codigo,string estado)
        {
            string query = @"Select * FROM PL_SolicitudDespacho AS d WITH(NOLOCK)  WHERE psd_codigo=" + LiteralSql(codigo) + " and psd_estado='"+EscaparComillasSql(estado)+"'";
            try
            {
                DataTable DATA = new DataTable();
                this.ComandoSelect = this.CrearComando(query, CommandType.Text);
                this.Recuperar(DATA);
                return DATA;

            }
            catch (Exception)
            {
                return new DataTable();
            }
        }



        /// <summary>
        /// Returns zone-assignment rows for a list of office codes, along with zone, locality, city
        /// description and a combined phone text. The oficinas argument may be quoted or unquoted,
        /// for example A1,B2 or 'A1','B2'.
        /// </summary>
        public DataTable guiasm_ObtenerOficinasPL(string oficinas)
        {
            // The office and city tables are reached by four-part names in another database, and
            // the COLLATE clause puts one collation on both sides of the office comparison. The
            // LEFT JOINs keep offices with no zone or locality, but the INNER JOINs drop offices
            // that have no Oficina or city match.
            string query = @" SELECT z.*,zn.*,loc.*,c.descripcion,o.Telefono1 +' ext:'+o.Telefono2 as telefono  FROM dbo.ASIGNACION_ZONA_TRASPASOS AS z WITH(NOLOCK)    INNER JOIN easy.EasyGestionEmpresarial.dbo.Oficina AS o WITH(NOLOCK) ON o.Oficina=z.AZT_OFICINA COLLATE Modern_Spanish_CI_AS  INNER JOIN easy.EasyGestionEmpresarial.dbo.tbl_ciudad AS c WITH(NOLOCK) ON c.ciudad=o.canton  LEFT JOIN dbo.ZONA AS zn WITH(NOLOCK) ON z.AZT_ZONA=zn.ID_ZONA  LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK) ON loc.id=z.id_localidad WHERE AZT_OFICINA in(" + ListaLiteralesSql(oficinas) + ")";
            // This reader has no try/catch, unlike the guide readers above, so database errors
            // reach the caller.
            this.ComandoSelect = this.CrearComando(query, CommandType.Text);
            DataTable DATA = new DataTable();
            this.Recuperar(DATA);
            return DATA;
        }

        /// <summary>
        /// Returns every row of the manual-guide article parameter table, with no filter. Errors
        /// are not caught.
        /// </summary>
        public DataTable guiasm_TiposArticulos()
        {
            string query = @" select * from [dbo].[PL_PAR_ArticulosGuiaManual] as art with(nolock) ";
            this.ComandoSelect = this.CrearComando(query, CommandType.Text);
            DataTable DATA = new DataTable();
            this.Recuperar(DATA);
            return DATA;
        }

        /// <summary>
        /// Saves many dispatch requests in one transaction and gives each a consecutive psd_codigo
        /// taken from the CONTADORES row for PL_SolicitudDespacho. On success it returns the same
        /// table with the codes filled in. On failure it returns a one-row table with an Error
        /// column, so callers must check for that column.
        /// </summary>
        public DataTable guiasm_GuardarDespachoMasivo(DataTable dtTabla)
        {
            this.Transaccion = this.CrearTransaccion();

            try
            {
                long codigo = 0;

                string codigosGen = "";
                DataTable dt = new DataTable();
                string q = "";
                // The counter is read inside the same transaction as the update and save below, so
                // a failure later on also rolls back the counter change.
                q = "select * from CONTADORES where NombreTabla = 'PL_SolicitudDespacho'";
                this.ComandoSelect = this.CrearComando(q, System.Data.CommandType.Text);
                this.Recuperar(dt);
                // A missing counter row throws, which goes to the catch block and ends in the
                // Error table.
                if (dt.Rows.Count == 0)
                    throw new Exception("No se ha encontrado el contador para la tabla DEVOLUCIONES");
                
                // Only the first row's contador is used. That value is itself the first code
                // assigned.
                codigo = Convert.ToInt64(dt.Rows[0]["contador"]);
                

                //generar codigos SCD_CODIGO
                for (int i = 0; i < dtTabla.Rows.Count; i++)
                {
                    // Codes are handed out in row order from the counter upward. Example: with
                    // contador 100 and three rows, the rows get 100, 101 and 102, and codigo ends
                    // at 103. The input table must already have a psd_codigo column.
                    dtTabla.Rows[i]["psd_codigo"] = codigo;
                    if (codigosGen == "")
                        codigosGen = codigo.ToString();
                    else
                        codigosGen = codigosGen + "," + codigo.ToString();
                    codigo++;

                }

                //ActualizarLocalidad el contador
                string query = "";
                
                    // The counter is set to the next unused value (103 in the example). With zero
                    // rows it is rewritten unchanged.
                    query = "UPDATE CONTADORES SET CONTADOR=" + codigo.ToString() + " WHERE NombreTabla='PL_SolicitudDespacho'";
                    this.ComandoUpdate = this.CrearComando(query, CommandType.Text);
                    this.EjecutarNoQuery(this.ComandoUpdate);



                //========================= guardar locacionales ===================

                dtTabla.TableName = "PL_SolicitudDespacho";
                // The table is named after PL_SolicitudDespacho and keyed on the freshly assigned
                // codes before it is handed to Grabar.
                dtTabla.PrimaryKey = new DataColumn[] { dtTabla.Columns["psd_codigo"] }; 
                this.Grabar(dtTabla);

                this.Transaccion.Commit();

                //Porque al principio el contador le suma 1
                codigo = codigo - 1;
                // The returned table is the caller's own table, now holding the assigned codes.
                return dtTabla;
            }
            catch (Exception ex)
            {
                if (this.Transaccion != null)
                    this.Transaccion.Rollback();
                // The error result has a single text column named Error and one row holding the
                // exception message.
                DataTable ERROR = new DataTable();
                ERROR.Columns.Add("Error");
                DataRow r = ERROR.NewRow();
                r["Error"] = ex.Message;
                ERROR.Rows.Add(r);
                return ERROR;
            }
        }

        /// <summary>
        /// Deletes every TRST_INGRESO_PDTR row with this movimiento and tipo inside a transaction.
        /// It returns "OK" even when no rows match, or the exception message after a rollback.
        /// </summary>
        public string trans_EliminarMovimiento(string movimiento, string tipo)
        {
            string query = "";
            this.Transaccion = this.CrearTransaccion();
            try
            {
                // movimiento is quoted by LiteralSql and tipo is escaped inside fixed quotes, so
                // both are compared as text literals.
                query = "delete from [dbo].[TRST_INGRESO_PDTR] where movimiento=" + LiteralSql(movimiento) +" and tipo='"+EscaparComillasSql(tipo)+"'";
                this.ComandoDelete = this.CrearComando(query, CommandType.Text);
                this.EjecutarNoQuery(this.ComandoDelete);
                this.Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                if (this.Transaccion != null)
                    this.Transaccion.Rollback();
                return ex.Message;
            }
        }
        #region A certificadores express

        /// <summary>
        /// Saves the express-certification configuration rows through Grabar in a transaction. It
        /// returns "OK" or the exception message after a rollback.
        /// </summary>
        public string expr_guardarConfiguracion(DataTable dtTabla)
        {
            this.Transaccion = this.CrearTransaccion();
            try
            {
                //guardar detalle
                this.Grabar(dtTabla);
                this.Transaccion.Commit();

                return "OK";
            }
            catch (Exception ex)
            {
                if (this.Transaccion != null)
                    this.Transaccion.Rollback();
                return ex.Message;
            }
        }

        /// <summary>
        /// Reports whether a login is an express certifier as "flag|type". Example:
        /// us_certificador_express S with us_tipo_express X returns "S|X". Any other flag, an
        /// unknown login or an exception returns "N|N", so callers split on the pipe.
        /// </summary>
        public string expr_VerificarUsuarioExpress(string usuario)
        {
            try
            {
                string query = @"select us_certificador_express as Express,us_tipo_express as tipo from usuario as u with(nolock)" +
                                "where u.us_login='" + EscaparComillasSql(usuario) + "'";

                this.ComandoSelect = this.CrearComando(query, CommandType.Text);
                DataTable DATA = new DataTable();
                this.Recuperar(DATA);

                if (DATA !=null && DATA.Rows.Count > 0)
                {
                    // Only the exact text S counts; lowercase or padded values give "N|N". Only
                    // the first row of the result is checked.
                    if (DATA.Rows[0]["Express"].ToString() == "S")
                        return "S|"+DATA.Rows[0]["tipo"].ToString();
                    else
                        return "N|N";
                }
                else
                {
                    return "N|N";
                }

            }
            catch (Exception ex)
            {
                // Errors are reported the same way as "not a certifier", so a database failure
                // denies express status.
                return "N|N";
            }
        }

        /// <summary>
        /// Returns the header row of a movement, chosen by the type names PEDIDO, TRASPASO or
        /// ORDENES. If there is no match or any error, it returns an empty table with no columns.
        /// </summary>
        public DataTable expr_ObtenerMovimiento(string numMovimiento, string tipoMovimiento)
        {
            try
            {
                string query = "";
                // Each type reads a different header table and key column. The number is always
                // quoted as a text literal.
                switch (tipoMovimiento)
                {
                    case "PEDIDO":
                        query = @"	select * from pedido_cab as pc with(nolock)" +
                                                "where pc.PC_COD=" + LiteralSql(numMovimiento);
                        break;
                    case "TRASPASO":
                        query = @"	select * from [dbo].[TRASPASOCAB] as tc with(nolock) where tc.TR_FOL=" + LiteralSql(numMovimiento);
                        break;
                    case "ORDENES":
                        query = @"	select * from [pl].[tbl_ordenconsumoCab] as oc with(nolock) where oc.oco_NUMERO_ORDEN=" + LiteralSql(numMovimiento);
                        break;
                }

                // For a type other than the three listed, the query text stays empty. Whatever
                // CrearComando or Recuperar then does, any exception ends in the catch block and
                // an empty table.
                this.ComandoSelect = this.CrearComando(query, CommandType.Text);
                DataTable DATA = new DataTable();
                this.Recuperar(DATA);

                if (DATA != null && DATA.Rows.Count > 0)
                {
                    return DATA;
                }
                else
                {
                    // The empty result is a new table with no columns, not the schema of the query
                    // that ran.
                    return new DataTable();
                }

            }
            catch (Exception ex)
            {
                return new DataTable();
            }
        }

        /// <summary>
        /// Saves label-printing records through Grabar in one transaction. It returns "OK" or the
        /// exception message after a rollback.
        /// </summary>
        public string expr_guardarImpresionEtiqueta(DataTable dtTabla)
        {
            this.Transaccion = this.CrearTransaccion();
            try
            {
                //guardar detalle
                this.Grabar(dtTabla);            
                this.Transaccion.Commit();

                return "OK";
            }
            catch (Exception ex)
            {
                if (this.Transaccion != null)
                    this.Transaccion.Rollback();
                return ex.Message;
            }
        }

        /// <summary>
        /// Reads the express-certification record stored for a movement number and type, used to
        /// reprint its label. If nothing is found or the read fails, it returns an empty table.
        /// </summary>
        public DataTable expr_ObtenerMovimientoReimprimir(string numMovimiento, string tipoMovimiento)
        {
            try
            {
                string query = @"select * from [dbo].[PL_MovimientosCertificadoExpress] as pm with(nolock)  " +
                                "where pm.mex_numero_movimiento=" + LiteralSql(numMovimiento) + " and pm.mex_tipo_movimiento='" + EscaparComillasSql(tipoMovimiento) + "'";
                this.ComandoSelect = this.CrearComando(query, CommandType.Text);
                DataTable DATA = new DataTable();
                this.Recuperar(DATA);

                if (DATA != null && DATA.Rows.Count > 0)
                {
                    return DATA;
                }
                else
                {
                    return new DataTable();
                }

            }
            catch (Exception ex)
            {
                return new DataTable();
            }
        }

        /// <summary>
        /// Lists the movements a user printed through express certification that are still waiting
        /// for confirmation. It combines pedidos, traspasos and ordenes de consumo into one table
        /// with the columns sel, movimiento, fecha, cantidad, numero and tipo.
        /// </summary>
        public DataTable expr_obtenerMovimientosCertificar(string usuario)
        {
            try
            {
                // Pedidos use state C with estadoconf N and the literal type P. Traspasos use
                // tr_estado C and tr_estconf N, with their own tr_tipomov. Orders use oco_IMPRESO
                // C and oco_ESTADO N, with oco_TIPO_ORDEN. Each branch joins
                // PL_MovimientosCertificadoExpress on number and type and filters by the printing
                // user. sel is 'True' so every row starts selected. For orders, cantidad is the
                // sum of sent quantity divided by ocd_valor_pos, with null giving 0.
                string query = @"select 'True' as sel,pc.pc_cod as movimiento,pc.pc_fecelab as fecha,sum(pd.P_CANT) as cantidad, count(pd.PR_COD) as numero, 'P'as tipo" +
                                                    @"        from pedido_cab as pc with(nolock) 													   " +
                                                    @"                                                              inner join pedido_det as pd with(nolock) " +
                                                    @"on pc.pc_cod=pd.pc_cod inner join PL_MovimientosCertificadoExpress as pm with(nolock) 	   " +
                                                    @"			   on pc.pc_cod=pm.mex_numero_movimiento and pm.mex_tipo_movimiento='P' where  pc.estado='C' and pc.estadoconf='N' 							   " +
                                                    @"			   and pm.mex_usuario_impresion='" + EscaparComillasSql(usuario) + "'																   " +
                                                    @"			   group by pc.pc_cod, pc.pc_fecelab 															   " +
                                                    @"			   union all 																			   " +
                                                    @"			   select 'True' as sel,tc.tr_fol as movimiento, tc.tr_fecem as fecha, sum(td.trd_cand) as cantidad, count(tc.tr_fol) as numero, tc.tr_tipomov   " +
                                                    @" from [dbo].[TRASPASOCAB] as tc with(nolock) inner join traspasodet as td with(nolock) on tc.tr_fol=td.tr_fol and tc.tr_tipomov=td.tr_tipomov " +
                                                    @"inner join PL_MovimientosCertificadoExpress as pm with(nolock)on tc.tr_fol=pm.mex_numero_movimiento and pm.mex_tipo_movimiento=tc.tr_tipomov " +
                                                    @" where tc.tr_estado='C' and tc.tr_estconf='N' and pm.mex_usuario_impresion='" + EscaparComillasSql(usuario) + "'								   " +
                                                    @"			   group by tc.tr_fol,tc.tr_fecem,tc.tr_tipomov 															   " +
                                                    @"			   union all 																			   " +
                                                    @"			   select 'True' as sel,oc.oco_NUMERO_ORDEN as movimiento, oc.oco_FECHA_INGRESO as fecha, sum(ISNULL(CONVERT(BIGINT, od.ocd_CANTIDAD_ENVIADA/od.ocd_valor_pos), 0)) as cantidad," +
                                                    @"			   count(oc.oco_NUMERO_ORDEN) as numero, oc.oco_TIPO_ORDEN as tipo 															   " +
                                                    @"			   from [pl].[tbl_ordenconsumoCab] as oc with(nolock) 														   " +
                                                    @"			   inner join [pl].[tbl_ordenconsumoDet] as od with(nolock) on oc.oco_NUMERO_ORDEN=od.ocd_NUMERO_ORDEN " +
                                                    @"		   inner join PL_MovimientosCertificadoExpress as pm with(nolock)on oc.oco_NUMERO_ORDEN=pm.mex_numero_movimiento and pm.mex_tipo_movimiento=oc.oco_TIPO_ORDEN where oc.oco_IMPRESO ='C' and oc.oco_ESTADO='N' and pm.mex_usuario_impresion='" + EscaparComillasSql(usuario) + "' group by oc.oco_NUMERO_ORDEN,oc.oco_FECHA_INGRESO,oc.oco_TIPO_ORDEN ";


                this.ComandoSelect = this.CrearComando(query, CommandType.Text);
                DataTable DATA = new DataTable();
                this.Recuperar(DATA);

                if (DATA != null && DATA.Rows.Count > 0)
                {
                    //order
                    DATA.DefaultView.Sort = "movimiento";
                    // UNION ALL does not guarantee any row order, so the result is sorted by
                    // movimiento through the DefaultView. ToTable returns a new, sorted table.
                    DATA = DATA.DefaultView.ToTable();
                    return DATA;
                }
                else
                {
                    return new DataTable();
                }

            }
            catch (Exception ex)
            {
                return new DataTable();
            }
        }

        /// <summary>
        /// Returns one row per detail line of a pedido for certification. CFaltante starts at 0 and
        /// CPasada equals the original quantity, so every line begins as fully passed. If there are
        /// no lines or an error occurs, it returns an empty table.
        /// </summary>
        public DataTable expr_obtenerPedidoCertificar(string codigoPedido)
        {
            try
            {
                string query = @" select row_number() over (order by pc.pc_cod asc) as numero,  pc.pc_cod as movimiento, isnull(op.usuario_digitador,'') " +
                                " as usuariod,z.z_desc,pd.pr_codbarra as codBarra, a.pr_nombre as articulo,  a.pr_presen as UME," +
                                " pd.p_cant  as COriginal,0 as CFaltante,pd.p_cant as CPasada,pd.pd_cod, pd.pr_cod,pc.ESTADOCONF,pc.COD_CLI,pc.PC_DIRCOD " +
                                " from pedido_cab as pc with(nolock) inner join pedido_det as pd with(nolock) on pc.pc_cod=pd.pc_cod " +
                                " left join  EASY.EasyGestionEmpresarial.dbo.com_orden_pedidos as op with(nolock) on pc.pc_cod=op.numero_ordenpedido " +
                                " inner join zona as z with(nolock) on pc.P_ZONA=z.ID_ZONA inner join articulo as a with(nolock) on pd.pr_cod=a.pr_cod " +
                                " where pc.pc_cod=" + LiteralSql(codigoPedido);


                this.ComandoSelect = this.CrearComando(query, CommandType.Text);
                DataTable DATA = new DataTable();
                this.Recuperar(DATA);

                if (DATA != null && DATA.Rows.Count > 0)
                {
                    return DATA;
                }
                else
                {
                    return new DataTable();
                }

            }
            catch (Exception ex)
            {
                return new DataTable();
            }
        }

        /// <summary>
        /// Returns traspaso detail lines in the same column shape as the pedido query, plus
        /// Direccion, UB_DETAL and UB_CAJA, so the certification screen can treat both alike.
        /// Traspaso columns are aliased onto the pedido names, for example TRD_CODL as pd_cod and
        /// ID_BODEGA as COD_CLI, and PC_DIRCOD is fixed at 0.
        /// </summary>
        public DataTable expr_obtenerTraspasoCertificar(string codigoTraspaso, string tipoMov)
        {
            try
            {
                // A folio is matched together with its tr_tipomov, and the detail join uses both
                // keys. Zone is a LEFT JOIN, so a missing zone leaves z_desc null. Article and
                // UBICACION are INNER JOINs, so lines without an article or a location are left
                // out.
                string query = @"Select row_number() over (order by tc.tr_fol asc) as numero,  tc.tr_fol as movimiento, tc.tr_usud as usuariod,z.z_desc,td.pr_codb as codBarra, a.pr_nombre as articulo,  td.trd_ume as UME  " +
                                    @"  ,td.trd_cand as COriginal,0 as CFaltante,td.trd_cand as CPasada,td.TRD_COD,td.TRD_CODL as pd_cod,td.PR_COD,tc.TR_ESTCONF as ESTADOCONF,tc.ID_BODEGA as COD_CLI,  0 as PC_DIRCOD,tc.TR_DIRBODH as Direccion, u.UB_DETAL,u.UB_CAJA from traspasocab as tc with(nolock) " +
                                    @" inner join traspasodet as td with(nolock) on tc.tr_fol=td.tr_fol and tc.tr_tipomov=td.tr_tipomov " +
                                    @" left join Zona as z with(nolock) on tc.ID_ZONA=z.ID_ZONA inner join articulo as a with(nolock) on td.pr_cod=a.pr_cod " +
                                    @" inner join UBICACION as u with(nolock) on td.UB_ID=u.UB_ID where tc.tr_fol=" + LiteralSql(codigoTraspaso) + " and tc.tr_tipomov='" + EscaparComillasSql(tipoMov) + "'";



                this.ComandoSelect = this.CrearComando(query, CommandType.Text);
                DataTable DATA = new DataTable();
                this.Recuperar(DATA);

                if (DATA != null && DATA.Rows.Count > 0)
                {
                    return DATA;
                }
                else
                {
                    return new DataTable();
                }

            }
            catch (Exception ex)
            {
                return new DataTable();
            }
        }
        
        /// <summary>
        /// Returns consumption-order detail lines in the same shape as the traspaso query, with the
        /// order's own columns aliased to the shared names. Direccion is always empty and PC_DIRCOD
        /// is always 0.
        /// </summary>
        public DataTable expr_obtenerOrdenCertificar(string codigoOrden,string tipoMov)
        {
            try
            {
                // Quantities are the sent quantity divided by ocd_valor_pos and converted to
                // BIGINT. Example: 24 sent with valor_pos 6 gives 4, and 25 with 6 also gives 4. A
                // null result becomes 0. Header and detail are joined on both order number and
                // order type.
                string query = @"Select row_number() over (order by oc.oco_NUMERO_ORDEN asc) as numero, " +
                                                " oc.oco_NUMERO_ORDEN as movimiento, oc.oco_USUARIO_INGRESO as usuariod," +
                                                " z.z_desc,od.ocd_COD_BARRA as codBarra, a.pr_nombre as articulo," +
                                                " od.ocd_UME as UME  " +
                                                @",ISNULL(CONVERT(BIGINT, od.ocd_CANTIDAD_ENVIADA/od.ocd_valor_pos), 0)as COriginal," +
                                                " 0 as CFaltante,ISNULL(CONVERT(BIGINT, od.ocd_CANTIDAD_ENVIADA/od.ocd_valor_pos), 0) as CPasada," +
                                                " od.ocd_SECUENCIAL,od.ocd_SECUENCIAL as pd_cod,od.ocd_CODIGO_PRODUCTO as pr_cod," +
                                                " oc.oco_ESTADO as ESTADOCONF,oc.oco_CENTRO_GESTION as COD_CLI,  0 as PC_DIRCOD,'' as Direccion,"+
                                                " u.UB_DETAL,u.UB_CAJA from [pl].[tbl_ordenconsumoCab] as oc with(nolock) " +
                                    @" inner join [pl].[tbl_ordenconsumoDet] as od with(nolock) on oc.oco_NUMERO_ORDEN=od.ocd_NUMERO_ORDEN and oc.oco_TIPO_ORDEN=od.ocd_TIPO_ORDEN " +
                                    @" left join Zona as z with(nolock) on oc.oco_zona=z.ID_ZONA inner join articulo as a with(nolock) on od.ocd_CODIGO_PRODUCTO=a.pr_cod " +
                                    @" inner join UBICACION as u with(nolock) on od.ocd_UB_ID=u.UB_ID where oc.oco_NUMERO_ORDEN ="+LiteralSql(codigoOrden)+" and oc.oco_TIPO_ORDEN='"+EscaparComillasSql(tipoMov)+"'";                 
                


                this.ComandoSelect = this.CrearComando(query, CommandType.Text);
                DataTable DATA = new DataTable();
                this.Recuperar(DATA);

                if (DATA != null && DATA.Rows.Count > 0)
                {
                    return DATA;
                }
                else
                {
                    return new DataTable();
                }

            }
            catch (Exception ex)
            {
                return new DataTable();
            }
        }

        /// <summary>
        /// For types TF, TA, P and OCI, it calls anularTraspasoPedido on a new LD_EASY instance and
        /// commits the transaction that call returns, then returns "OK". Any other type returns
        /// "OK" without doing anything.
        /// </summary>
        public string expr_actualizarEstadoTraspasoPedido(string movimiento, string tipo)
        {
            string query = "";
            IDbTransaction tran = null;
            LD_EASY LD = new LD_EASY("PLBODEGA", "BODCONEASY");
            string resultado = "";
            try
            {
                // TF and TA share one case. The separate P and OCI cases make the same call, and
                // only P also reads resultadoAnulacion.
                switch (tipo)
                {
                    case "TF":
                    case "TA":
                        tran = LD.anularTraspasoPedido( movimiento, tipo);
                        tran.Commit();
                        return "OK";
                    case "P":
                        tran = LD.anularTraspasoPedido(movimiento, tipo);
                        // resultadoAnulacion is read only for P. It is copied after the call
                        // returns, so it can appear in the error text only if the commit then
                        // fails.
                        resultado = LD.resultadoAnulacion;
                        tran.Commit();
                        return "OK";
                    case "OCI":
                        tran = LD.anularTraspasoPedido(movimiento, tipo);
                        tran.Commit();
                        return "OK";
                    default:
                        return "OK";
                }

            }
            catch (Exception ex)
            {
                // If anularTraspasoPedido itself throws, tran is still null and no rollback
                // happens here. The returned message is the exception text followed by a space and
                // any captured resultado.
                if (tran != null)
                    tran.Rollback();
                return ex.Message +" "+ resultado;
            }
        }

        /// <summary>
        /// Builds a quoted, comma-separated list of active TRASPASOS movement types from
        /// PL_PAR_AmbienteEmpresa for use in an IN clause. Example: rows TA and TB give 'TA','TB'.
        /// An unknown tipo, or a query with no rows, returns an empty string.
        /// </summary>
        public string obtenerTiposMovimientos(string tipo, string compania)
        {
            string query = "";
            string movimientos = "";
            DataTable DATA;
            // T takes every active type. FT and FR take origin PF, while AT, AR, ARE and ALE take
            // every other origin. FL and AL keep only rows whose parm_ip_server is the loopback
            // literal, and FR, AR and ARE keep only rows where it is not. ARE and ALE also filter
            // by compania.
            switch (tipo)
            {
                case "T":
                    query = @"select * from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A'";
                    DATA = this.ejecutarConsulta(query);
                    if (DATA != null && DATA.Rows.Count > 0)
                    {
                        movimientos = "";
                        for (int i = 0; i < DATA.Rows.Count; i++)
                        {
                            // Values from parm_tipo_movimiento are wrapped in quotes as read; they
                            // are not passed through EscaparComillasSql.
                            if (movimientos == "")
                                movimientos = "'"+DATA.Rows[i]["parm_tipo_movimiento"].ToString() + "'";
                            else
                                movimientos = movimientos + ",'" + DATA.Rows[i]["parm_tipo_movimiento"].ToString() + "'";
                        }
                    }
                    break;
                case "FT":
                    query = @"select * from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A' AND parm_tipo_origen='PF'";
                    DATA = this.ejecutarConsulta(query);
                    if (DATA != null && DATA.Rows.Count > 0)
                    {
                        movimientos = "";
                        for (int i = 0; i < DATA.Rows.Count; i++)
                        {                            
                             if (movimientos == "")
                                 movimientos = "'" + DATA.Rows[i]["parm_tipo_movimiento"].ToString() + "'";
                             else
                                 movimientos = movimientos + ",'" + DATA.Rows[i]["parm_tipo_movimiento"].ToString() + "'";                            
                        }
                    }
                    break;
                case "FL":
                    // FL runs the same query as FT. The difference is the per-row server filter
                    // below.
                    query = @"select * from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A' AND parm_tipo_origen='PF'";
                    DATA = this.ejecutarConsulta(query);
                    if (DATA != null && DATA.Rows.Count > 0)
                    {
                        movimientos = "";
                        //solo de esta maquina
                        for (int i = 0; i < DATA.Rows.Count; i++)
                        {
                            // This comparison does not trim the value, unlike the FR, AR, ARE and
                            // ALE branches, so a value with padding does not count as a match
                            // here.
                            if (DATA.Rows[i]["parm_ip_server"].ToString() == "127.0.0.1")
                            {
                                if (movimientos == "")
                                    movimientos = "'" + DATA.Rows[i]["parm_tipo_movimiento"].ToString() + "'";
                                else
                                    movimientos = movimientos + ",'" + DATA.Rows[i]["parm_tipo_movimiento"].ToString() + "'";
                            }
                        }
                    }
                    break;
                case "AT":
                    query = @"select * from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A' AND parm_tipo_origen<>'PF'";
                    DATA = this.ejecutarConsulta(query);
                    if (DATA != null && DATA.Rows.Count > 0)
                    {
                        movimientos = "";
                        
                        for (int i = 0; i < DATA.Rows.Count; i++)
                        {
                            if (movimientos == "")
                                movimientos = "'" + DATA.Rows[i]["parm_tipo_movimiento"].ToString() + "'";
                            else
                                movimientos = movimientos + ",'" + DATA.Rows[i]["parm_tipo_movimiento"].ToString() + "'";
                        }                        
                    }
                    break;
                case "AL":
                    query = @"select * from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A' AND parm_tipo_origen<>'PF'";
                    DATA = this.ejecutarConsulta(query);
                    if (DATA != null && DATA.Rows.Count > 0)
                    {
                        movimientos = "";
                        //solo de esta maquina
                        for (int i = 0; i < DATA.Rows.Count; i++)
                        {
                            if (DATA.Rows[i]["parm_ip_server"].ToString() == "127.0.0.1")
                            {
                                if (movimientos == "")
                                    movimientos = "'" + DATA.Rows[i]["parm_tipo_movimiento"].ToString() + "'";
                                else
                                    movimientos = movimientos + ",'" + DATA.Rows[i]["parm_tipo_movimiento"].ToString() + "'";
                            }
                        }
                    }
                    break;
                case "FR"://de origen planta y de otras maquinas
                    query = @"select * from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A' AND parm_tipo_origen='PF'";
                    DATA = this.ejecutarConsulta(query);
                    if (DATA != null && DATA.Rows.Count > 0)
                    {
                        movimientos = "";
                        for (int i = 0; i < DATA.Rows.Count; i++)
                        {
                            // The value is trimmed before the comparison, so padded copies of the
                            // loopback literal are still left out.
                            if (DATA.Rows[i]["parm_ip_server"].ToString().Trim() != "127.0.0.1")
                            {
                                if (movimientos == "")
                                    movimientos = "'" + DATA.Rows[i]["parm_tipo_movimiento"].ToString() + "'";
                                else
                                    movimientos = movimientos + ",'" + DATA.Rows[i]["parm_tipo_movimiento"].ToString() + "'";
                            }
                        }
                    }
                    break;
                case "AR":
                    query = @"select * from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A' AND parm_tipo_origen<>'PF'";
                    DATA = this.ejecutarConsulta(query);
                    if (DATA != null && DATA.Rows.Count > 0)
                    {
                        movimientos = "";
                        
                        for (int i = 0; i < DATA.Rows.Count; i++)
                        {
                            if (DATA.Rows[i]["parm_ip_server"].ToString().Trim() != "127.0.0.1")
                            {
                                if (movimientos == "")
                                    movimientos = "'" + DATA.Rows[i]["parm_tipo_movimiento"].ToString() + "'";
                                else
                                    movimientos = movimientos + ",'" + DATA.Rows[i]["parm_tipo_movimiento"].ToString() + "'";
                            }
                        }
                    }
                    break;
                case "ARE":
                    // Only this branch and ALE filter by company, escaping compania inside fixed
                    // quotes.
                    query = @"select * from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A' AND parm_tipo_origen<>'PF' and parm_compania='"+EscaparComillasSql(compania)+"'";
                    DATA = this.ejecutarConsulta(query);
                    if (DATA != null && DATA.Rows.Count > 0)
                    {
                        movimientos = "";

                        for (int i = 0; i < DATA.Rows.Count; i++)
                        {
                            if (DATA.Rows[i]["parm_ip_server"].ToString().Trim() != "127.0.0.1")
                            {
                                if (movimientos == "")
                                    movimientos = "'" + DATA.Rows[i]["parm_tipo_movimiento"].ToString() + "'";
                                else
                                    movimientos = movimientos + ",'" + DATA.Rows[i]["parm_tipo_movimiento"].ToString() + "'";
                            }
                        }
                    }
                    break;
                case "ALE":
                    query = @"select * from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A' AND parm_tipo_origen<>'PF' and parm_compania='"+EscaparComillasSql(compania)+"'";
                    DATA = this.ejecutarConsulta(query);
                    if (DATA != null && DATA.Rows.Count > 0)
                    {
                        movimientos = "";
                        //solo de esta maquina
                        for (int i = 0; i < DATA.Rows.Count; i++)
                        {
                            if (DATA.Rows[i]["parm_ip_server"].ToString().Trim() == "127.0.0.1")
                            {
                                if (movimientos == "")
                                    movimientos = "'" + DATA.Rows[i]["parm_tipo_movimiento"].ToString() + "'";
                                else
                                    movimientos = movimientos + ",'" + DATA.Rows[i]["parm_tipo_movimiento"].ToString() + "'";
                            }
                        }
                    }
                    break;
            }
            // Every branch returns the accumulated text. When no row passes the filters, the
            // result is the empty string it started with.
            return movimientos;
        }


        #endregion
    }
}
