/*
 * Reads and writes the warehouse data for transfers, purchase and consumption orders, remission
 * guides, stock reservations and a few auxiliary tables, on top of the ADGenerico base class. Read
 * methods build SQL text or procedure calls, assign the command to ComandoSelect and return a
 * named DataTable filled through Recuperar. Write methods open Transaccion (or a local
 * IDbTransaction), call Grabar or EjecutarNoQuery, and then commit or roll back, returning "OK" or
 * the exception message. The large GrabarTraspasoVirtual and GrabarTraspasoFarmacia overloads
 * chain several steps: read configuration rows, optionally send the transfer to a SOAP service,
 * save the DataTables, ask a late-bound COM component for the remission guide, and commit only
 * when that reply contains "0001|". ComandoSelect, ComandoUpdate and Transaccion are instance
 * members that each method reassigns, and the methods that return an IDbTransaction leave the
 * commit to their caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Bodega.LogicaDatos.IntegracionSAPTraspasos;


namespace Bodega.LogicaDatos
{
    /// <summary>
    /// Every method works through members inherited from ADGenerico: ComandoSelect, ComandoUpdate,
    /// Transaccion, CrearComando, Recuperar, Grabar, EjecutarNoQuery and EjecutarEscalar. The
    /// farmacia and guide methods also create separate LD_Traspasos and LD_EASY instances and run
    /// part of their work through those instances.
    /// </summary>
    public class LD_EASY : EasySoft.LogicaDatos.ADGenerico
    {
        /// <summary>
        /// Only anularTraspasoPedido writes this field: it stores the exception message when that
        /// method rolls back and returns null. The field is never cleared, so a caller should read
        /// it only right after a null return from that method.
        /// </summary>
        public string resultadoAnulacion = "";
        /// <summary>
        /// Both arguments go unchanged to the base constructor. The class adds no state of its own
        /// beyond resultadoAnulacion.
        /// </summary>
        public LD_EASY(string App, string Clave)
            : base(App, Clave)
        {
        }

        /// <summary>
        /// Builds every text parameter used in this class as VarChar. A null value becomes an empty
        /// string, so a missing filter reaches the query or procedure as '' rather than as SQL
        /// NULL. Numeric inputs such as OrdenMin also pass through here after ToString, so 250 is
        /// sent as "250".
        /// </summary>
        private static SqlParameter ParametroTexto(string nombre, string valor)
        {
            return new SqlParameter(nombre, SqlDbType.VarChar) { Value = valor ?? string.Empty };
        }

        /// <summary>
        /// Runs an arbitrary SELECT text and returns its rows in a table named DATOS. Errors never
        /// propagate: they are written to the event log and an empty table named Error is returned.
        /// Callers therefore tell a failure from an empty result by checking TableName.
        /// </summary>
        public DataTable EjecutarSQL(string sql)
        {
            try
            {
                ComandoSelect = CrearComando(sql, CommandType.Text);
                // CommandTimeout is measured in seconds, so this value lets a very long-running
                // query finish before ADO.NET cancels it.
                ComandoSelect.CommandTimeout = 9000000;
                DataTable dtDatos = new DataTable("DATOS");
                Recuperar(dtDatos);
                return dtDatos;
            }
            catch (Exception ex)
            {
                // The message is logged at Information level, like every other event-log entry in
                // this class.
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", ex.Message, Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                // Returning a table instead of throwing means the caller never sees the exception
                // object; only the table name signals the failure.
                return new DataTable("Error");
            }
        }

        /// <summary>
        /// Executes a caller-supplied statement inside a fresh Transaccion. It returns true after
        /// the commit and false after any exception; the exception itself is neither logged nor
        /// returned.
        /// </summary>
        public Boolean UnificarPedidos(string sql)
        {
            Transaccion = CrearTransaccion();
            try
            {
                ComandoSelect = CrearComando(sql, CommandType.Text);
                EjecutarNoQuery(ComandoSelect);                
                Transaccion.Commit();
                return true;
            }
            catch (Exception)
            { 
                if (Transaccion != null)
                    Transaccion.Rollback();
                return false;
            }
        }

        /// <summary>
        /// Calls OtenerTraspasosCabecera with three positional arguments, so their order in the SQL
        /// text must match the procedure's parameter list. Dates travel as VarChar text and must be
        /// in a format the procedure can convert. The rows come back in EASYTRASPASOCAB.
        /// </summary>
        public DataTable TraspasosCabecera(string FechaDesde, string FechaHasta, string BodegaOrigen)
        {
            string sql = "execute OtenerTraspasosCabecera @FechaDesde,@FechaHasta,@BodegaOrigen ";
            ComandoSelect = CrearComando(sql, CommandType.Text);
            ComandoSelect.Parameters.Add(ParametroTexto("@FechaDesde", FechaDesde));
            ComandoSelect.Parameters.Add(ParametroTexto("@FechaHasta", FechaHasta));
            ComandoSelect.Parameters.Add(ParametroTexto("@BodegaOrigen", BodegaOrigen));
            ComandoSelect.CommandTimeout = 9000000;
            DataTable dtTras = new DataTable("EASYTRASPASOCAB");
            Recuperar(dtTras);
            return dtTras;
        }

        /// <summary>
        /// Same shape as TraspasosCabecera but runs [pl].[pa_OtenerOrdenCabecera] and returns
        /// EASYORDENCAB. Both read headers for a date range and a source warehouse.
        /// </summary>
        public DataTable OrdenCabecera(string FechaDesde, string FechaHasta, string BodegaOrigen)
        {
            string sql = "execute [pl].[pa_OtenerOrdenCabecera] @FechaDesde,@FechaHasta,@BodegaOrigen ";
            ComandoSelect = CrearComando(sql, CommandType.Text);
            ComandoSelect.Parameters.Add(ParametroTexto("@FechaDesde", FechaDesde));
            ComandoSelect.Parameters.Add(ParametroTexto("@FechaHasta", FechaHasta));
            ComandoSelect.Parameters.Add(ParametroTexto("@BodegaOrigen", BodegaOrigen));
            ComandoSelect.CommandTimeout = 9000000;
            DataTable dtTras = new DataTable("EASYORDENCAB");
            Recuperar(dtTras);
            return dtTras;
        }

        /// <summary>
        /// Detail counterpart of TraspasosCabecera. The date range and warehouse are the same, and
        /// OrdenMin..OrdenMax narrow the folios. The Int64 bounds are sent as text, so 1200 and
        /// 1250 become "1200" and "1250".
        /// </summary>
        public DataTable TraspasosDetalle(string FechaDesde, string FechaHasta, string BodegaOrigen, Int64 OrdenMin, Int64 OrdenMax)
        {
            string sql = "execute OtenerTraspasosDetalle @FechaDesde,@FechaHasta,@BodegaOrigen,@OrdenMin,@OrdenMax";
            ComandoSelect = CrearComando(sql, CommandType.Text);
            ComandoSelect.Parameters.Add(ParametroTexto("@FechaDesde", FechaDesde));
            ComandoSelect.Parameters.Add(ParametroTexto("@FechaHasta", FechaHasta));
            ComandoSelect.Parameters.Add(ParametroTexto("@BodegaOrigen", BodegaOrigen));
            ComandoSelect.Parameters.Add(ParametroTexto("@OrdenMin", OrdenMin.ToString()));
            ComandoSelect.Parameters.Add(ParametroTexto("@OrdenMax", OrdenMax.ToString()));
            DataTable dtTras = new DataTable("EASYTRASPASODET");
            Recuperar(dtTras);
            return dtTras;
        }
        /// <summary>
        /// Detail counterpart of OrdenCabecera. It calls [pl].[pa_ObtenerOrdenDetalle] with the
        /// same five positional arguments as TraspasosDetalle and returns EASYORDENDET.
        /// </summary>
        public DataTable OrdenDetalle(string FechaDesde, string FechaHasta, string BodegaOrigen, Int64 OrdenMin, Int64 OrdenMax)
        {
            string sql = "execute [pl].[pa_ObtenerOrdenDetalle] @FechaDesde,@FechaHasta,@BodegaOrigen,@OrdenMin,@OrdenMax";
            ComandoSelect = CrearComando(sql, CommandType.Text);
            ComandoSelect.Parameters.Add(ParametroTexto("@FechaDesde", FechaDesde));
            ComandoSelect.Parameters.Add(ParametroTexto("@FechaHasta", FechaHasta));
            ComandoSelect.Parameters.Add(ParametroTexto("@BodegaOrigen", BodegaOrigen));
            ComandoSelect.Parameters.Add(ParametroTexto("@OrdenMin", OrdenMin.ToString()));
            ComandoSelect.Parameters.Add(ParametroTexto("@OrdenMax", OrdenMax.ToString()));
            DataTable dtTras = new DataTable("EASYORDENDET");
            Recuperar(dtTras);
            return dtTras;
        }

        /// <summary>
        /// Lists Oficina and Nombre for offices whose ofi_tipo_facturacion is MATRIZ, sorted by
        /// name. LIKE without wildcards acts as an equality test, subject to the column collation.
        /// </summary>
        public DataTable ObtenerOficinasPelraro()
        {
            string sql = "select Oficina,Nombre from oficina with(nolock) where ofi_tipo_facturacion like 'MATRIZ' order by Nombre ";
            ComandoSelect = CrearComando(sql, CommandType.Text);
            DataTable dtTras = new DataTable("oficina");
            Recuperar(dtTras);
            return dtTras;
        }

        /// <summary>
        /// Header query for orders over a date range. There is no warehouse argument, unlike the
        /// transfer and order header methods.
        /// </summary>
        public DataTable PedidosCabecera(string FechaDesde, string FechaHasta)
        {
            string sql = "execute ObtenerPedidosCabecera @FechaDesde,@FechaHasta ";
            ComandoSelect = CrearComando(sql, CommandType.Text);
            ComandoSelect.Parameters.Add(ParametroTexto("@FechaDesde", FechaDesde));
            ComandoSelect.Parameters.Add(ParametroTexto("@FechaHasta", FechaHasta));
            DataTable dtTras = new DataTable("EASYPEDIDOSCAB");
            Recuperar(dtTras);
            return dtTras;
        }

        /// <summary>
        /// Detail query through ObtenerPedidosDetalle, bounded by the date range and by the
        /// OrdenMin..OrdenMax folio range, with both bounds sent as text.
        /// </summary>
        public DataTable PedidosDetalle(string FechaDesde, string FechaHasta, Int64 OrdenMin, Int64 OrdenMax)
        {
            string sql = "execute ObtenerPedidosDetalle @FechaDesde,@FechaHasta,@OrdenMin,@OrdenMax";
            ComandoSelect = CrearComando(sql, CommandType.Text);
            ComandoSelect.Parameters.Add(ParametroTexto("@FechaDesde", FechaDesde));
            ComandoSelect.Parameters.Add(ParametroTexto("@FechaHasta", FechaHasta));
            ComandoSelect.Parameters.Add(ParametroTexto("@OrdenMin", OrdenMin.ToString()));
            ComandoSelect.Parameters.Add(ParametroTexto("@OrdenMax", OrdenMax.ToString()));
            DataTable dtTras = new DataTable("EASYPEDIDODET");
            Recuperar(dtTras);
            return dtTras;
        }

        /// <summary>
        /// TOP and Where are pasted into the statement as written. TOP is either empty or a clause
        /// such as TOP 10. Where is a predicate without the WHERE keyword, which is added here. An
        /// empty Where returns the whole table, and a null Where throws NullReferenceException at
        /// the Equals call.
        /// </summary>
        public DataTable ObtenerOrdenCompra(string TOP, string Where)
        {
            string sql = "select " + TOP + " * from tbl_ordencompra with(nolock) ";
            // The keyword is added only for a non-empty filter, so both "" and a real predicate
            // produce valid SQL.
            if (!Where.Equals(""))
                sql = sql + " Where " + Where;

            DataTable dtOrden = new DataTable("tbl_ordencompra");
            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dtOrden);
            return dtOrden;
        }

        /// <summary>
        /// Same TOP and Where contract as ObtenerOrdenCompra, over [dbo].[TBL_ORDENCONSUMO].
        /// </summary>
        public DataTable ObtenerOrdenConsumo(string TOP, string Where)
        {
            string sql = "select " + TOP + " * from [dbo].[TBL_ORDENCONSUMO] with(nolock) ";
            if (!Where.Equals(""))
                sql = sql + " Where " + Where;

            DataTable dtOrden = new DataTable("TBL_ORDENCONSUMO");
            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dtOrden);
            return dtOrden;
        }
        
        /// <summary>
        /// Returns every column of the cut-location rows whose ucp_estado is ACTIVO.
        /// inactivarCortePedidos switches all of these rows to INACTIVO, and
        /// maxCortesPedidosDistribucion gives the next ucp_id.
        /// </summary>
        public DataTable cortesPedidosDistribucion()
        {
            string sql = "select * from dbo.PL_PAR_UbicacionesCortesPedidos (nolock) where ucp_estado like 'ACTIVO' ";
            ComandoSelect = CrearComando(sql, CommandType.Text);
            DataTable dtOrden = new DataTable("PL_PAR_UbicacionesCortesPedidos");
            Recuperar(dtOrden);
            return dtOrden;
        }
        
        /// <summary>
        /// Computes the next id as max(ucp_id)+1 over the whole table, whether a row is active or
        /// not. On an empty table isnull turns the NULL maximum into 0, so the result is "1".
        /// </summary>
        public string maxCortesPedidosDistribucion()
        {
            string sql = " select isnull(max(ucp_id),0)+1 codigo from PL_PAR_UbicacionesCortesPedidos with(nolock) ";
            ComandoSelect = CrearComando(sql, CommandType.Text);
            DataTable dtOrden = new DataTable("PL_PAR_UbicacionesCortesPedidos");
            Recuperar(dtOrden);
            // The aggregate query always returns exactly one row, so Rows[0] exists even when the
            // table is empty.
            return dtOrden.Rows[0]["codigo"].ToString();
        }
        
        /// <summary>
        /// Marks every ACTIVO cut location as INACTIVO in one statement, sent through Recuperar
        /// rather than EjecutarNoQuery. The returned table is not read. The method returns the
        /// literal OK whenever no exception is thrown, whatever number of rows changed.
        /// </summary>
        public string inactivarCortePedidos()
        {
            string sql = "update [dbo].[PL_PAR_UbicacionesCortesPedidos] set ucp_estado='INACTIVO' where ucp_estado like 'ACTIVO'";
            ComandoSelect = CrearComando(sql, CommandType.Text);
            DataTable dtOrden = new DataTable("PL_PAR_UbicacionesCortesPedidos");
            Recuperar(dtOrden);
            return "OK";
        }

        /// <summary>
        /// Where is inserted twice, once into each half of the UNION, and no WHERE keyword is added
        /// here. It must therefore be a complete clause, for example one starting with WHERE, that
        /// uses the oc and ofi aliases present in both halves. An empty string returns every order
        /// from both the current table and the archive table.
        /// </summary>
        public DataTable ObtenerDatosGuiaRemision(string Where)
        {
            // The CTE unites current orders with the copy in easygestionhistorico, each joined to
            // its origin office to get sucursal_org; UNION drops identical rows. The outer query
            // joins again on dg.oficina to add the destination office address as direccionOficina.
            string sql = @"with datosGuia as( 
                             select oc.*,ofi.sucursal as sucursal_org  
                             from tbl_ordencompra oc(nolock) 
                             inner join oficina ofi (nolock) on 
                             oc.oficina_org = ofi.oficina " + Where + @"
                             union 
                             select oc.*,ofi.sucursal as sucursal_org  
                             from easygestionhistorico.dbo.tbl_ordencompra_1 oc(nolock) 
                             inner join oficina ofi (nolock) on 
                             oc.oficina_org = ofi.oficina " + Where + @"
                         ) 
                         select distinct dg.*, ofi.direccion1 as direccionOficina 
                         from datosGuia dg (nolock)  
                         inner join oficina ofi (nolock) on 
                         dg.oficina = ofi.oficina";


            DataTable dtOrden = new DataTable("DatosGuiaRemision");
            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dtOrden);
            return dtOrden;
        }

        /// <summary>
        /// Detail rows of tbl_ordencompra_detalle, with the same TOP and Where rules as
        /// ObtenerOrdenCompra.
        /// </summary>
        public DataTable ObtenerOrdenCompraDetalle(string TOP, string Where)
        {
            string sql = "select " + TOP + " * from tbl_ordencompra_detalle with(nolock) ";
            if (!Where.Equals(""))
                sql = sql + " Where " + Where;
            DataTable dtOrdenDet = new DataTable("tbl_ordencompra_detalle");
            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dtOrdenDet);
            return dtOrdenDet;
        }
        
        /// <summary>
        /// Detail rows of TBL_ORDENCONSUMO_DETALLE, with the same TOP and Where rules as
        /// ObtenerOrdenCompra.
        /// </summary>
        public DataTable ObtenerOrdenConsumoDetalle(string TOP, string Where)
        {
            string sql = "select " + TOP + " * from TBL_ORDENCONSUMO_DETALLE with(nolock) ";
            if (!Where.Equals(""))
                sql = sql + " Where " + Where;
            DataTable dtOrdenDet = new DataTable("TBL_ORDENCONSUMO_DETALLE");
            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dtOrdenDet);
            return dtOrdenDet;
        }

        /// <summary>
        /// Saves one DataTable through Grabar without opening a transaction here. It returns OK, or
        /// the exception message instead of throwing.
        /// </summary>
        public string GrabarTabla(DataTable dtTable)
        {
            try
            {
                Grabar(dtTable);
                return "OK";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Saves each element in array order inside one Transaccion and commits only after the last
        /// one. The first failure rolls back and returns its message. Every element is cast to
        /// DataTable, so an element of any other type raises InvalidCastException and triggers the
        /// rollback.
        /// </summary>
        public string GrabarTablas(Object[] dtTables)
        {
            Transaccion = CrearTransaccion();
            try
            {
                foreach (Object objTable in dtTables)
                {
                    Grabar((DataTable)objTable);
                }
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
        /// Reads virt_traspasocab with the TOP and Where convention of ObtenerOrdenCompra. The
        /// keyword is appended right after the trailing space of the FROM clause.
        /// </summary>
        public DataTable ObtenerTraspasosCabeceraVirtual(string TOP, string Where)
        {
            string sql = "select " + TOP + " * from virt_traspasocab (nolock) ";
            if (!Where.Equals(""))
                sql = sql + "Where " + Where;

            ComandoSelect = CrearComando(sql, CommandType.Text);
            DataTable dtTras = new DataTable("VIRT_TRASPASOCAB");
            Recuperar(dtTras);
            return dtTras;
        }

        /// <summary>
        /// Detail counterpart of ObtenerTraspasosCabeceraVirtual over virt_traspasodet, with the
        /// same TOP and Where rules.
        /// </summary>
        public DataTable ObtenerTraspasosDetalleVirtual(string TOP, string Where)
        {
            string sql = "select " + TOP + " * from virt_traspasodet (nolock) ";
            if (!Where.Equals(""))
                sql = sql + "Where " + Where;

            ComandoSelect = CrearComando(sql, CommandType.Text);
            DataTable dtTras = new DataTable("VIRT_TRASPASODET");
            Recuperar(dtTras);
            return dtTras;
        }

        /// <summary>
        /// Saves a transfer and its remission guide, taking one of two routes from the
        /// FACTURACIONMATRIZ configuration row. When eje_ejecucion is SAP, the transfer is first
        /// sent to the SOAP service, and local tables are saved only after an accepted reply or an
        /// already-registered message. Otherwise the tables are saved and
        /// PA_PL_CopiadoMasivoMovinvent copies the inventory moves. On every saving route the COM
        /// guide call decides between commit and rollback, and on commit TraspasoOrg is saved
        /// through an LD_Traspasos instance. Returns OK, the guide call's reply, an error text or
        /// an exception message.
        /// </summary>
        public string GrabarTraspasoVirtual(DataTable TrasCab, DataTable TrasDet, DataTable TraspasoOrg, object tblKardek, string DatosGuia, string xml_rsUNO, string xml_rsDOS)
        {
            try
            {
                string sql = "";
                string ErroresSAP = "";
                string sqlDatosSAP = "";
                string sqlArticuloTraspaso = "";

                // The configuration table must hold a row for FACTURACIONMATRIZ. With none,
                // Rows[0] below throws and the outer catch returns the message.
                string sqlHomologacion = "select* FROM par.tbl_par_EjecucionEasyGestionEmpresarialSAP (nolock) where eje_sistema = 'FACTURACIONMATRIZ'";
                ComandoSelect = CrearComando(sqlHomologacion, CommandType.Text);
                DataTable dtHomologacion = new DataTable("par.tbl_par_EjecucionEasyGestionEmpresarialSAP");
                Recuperar(dtHomologacion);

                // Looks up ofi_codigo_auxiliar for the office in ID_BODEGA of TrasCab's first row.
                // That value becomes the Centro of every position sent to the service.
                string sqlHomologacionBodegas = "select ofi_codigo_auxiliar FROM Oficina (nolock) where oficina = '" + TrasCab.Rows[0]["ID_BODEGA"].ToString() + "'";
                ComandoSelect = CrearComando(sqlHomologacionBodegas, CommandType.Text);
                DataTable dtHomologacionBodegas = new DataTable("OFICNASAP");
                Recuperar(dtHomologacionBodegas);

                // Builds a quoted, comma-separated code list from every detail row; codes A1 and
                // B2 give 'A1','B2', with a trailing comma that is cut next.
                foreach (DataRow dtRowDetalle in TrasDet.Rows)
                    sqlArticuloTraspaso = sqlArticuloTraspaso + "'" + dtRowDetalle["pr_cod"].ToString() + "'" + ",";

                // Removes the trailing comma. An empty TrasDet leaves an empty string,
                // Substring(0, -1) then throws ArgumentOutOfRangeException, and the outer catch
                // returns that message, so at least one detail row is required.
                sqlArticuloTraspaso = sqlArticuloTraspaso.Substring(0, sqlArticuloTraspaso.Length - 1);
                // Loads the article rows, including valor_pos, for every code in the transfer. The
                // position loop below matches detail rows to these rows by code.
                sqlDatosSAP = "select * from tbl_articulos (nolock) where codigo in (" + sqlArticuloTraspaso + ")";
                ComandoSelect = CrearComando(sqlDatosSAP, CommandType.Text);
                DataTable DetalleTraspasoSAP = new DataTable("OFICNASAP");
                Recuperar(DetalleTraspasoSAP);

                Boolean esEjecutarSAP = false;
                // Only the exact text SAP selects the remote route. Any other value, including an
                // empty one, skips this block and goes to the local route after it.
                if (dtHomologacion.Rows[0]["eje_ejecucion"].ToString() == "SAP")
                {
                    esEjecutarSAP = true;
                }
                if (esEjecutarSAP)
                {
                    // Header values are fixed literals except for two fields. The two dates come
                    // from TR_FECDES formatted as yyyy-MM-dd, and Texto prefixes the folio with
                    // TA-. Posicion starts empty and is replaced once the list is built.
                    var I117Datos = new I117Datos
                    {
                        CentroSuministrados = "7000",
                        CentroDistribucionItem = "7000",
                        ClaseDocumento = "UB",
                        FechaDocumento = Convert.ToDateTime(TrasCab.Rows[0]["TR_FECDES"]).ToString("yyyy-MM-dd"),
                        FechaContabilizacion = Convert.ToDateTime(TrasCab.Rows[0]["TR_FECDES"]).ToString("yyyy-MM-dd"),
                        GrupoCompras = "M01",
                        OrganizacionCompras = "1000",
                        Posicion = new List<PosicionPedido117>(),
                        Sociedad = "1000",
                        Texto = "TA-" + TrasCab.Rows[0]["tr_fol"].ToString()
                    };


                    var ListaPosiciones = new List<PosicionPedido117>();

                    // PosicionItem counts detail rows, not sent positions. It increases after each
                    // detail row even when no article matched, which leaves a gap: with three
                    // detail rows where only the second has no article row, the positions are
                    // numbered 1 and 3.
                    int PosicionItem = 1;
                    foreach (DataRow detallePedido in TrasDet.Rows)
                    {
                        foreach (DataRow articuloPedido in DetalleTraspasoSAP.Rows)
                        {
                            // A detail row yields one position per matching article row. Cantidad
                            // is TRD_CANF times valor_pos, both read as Int16, so 5 packs of 12
                            // give 60. Detail rows whose code is missing from tbl_articulos are
                            // not sent.
                            if (detallePedido["PR_COD"].ToString() == articuloPedido["codigo"].ToString())
                                ListaPosiciones.Add(
                                new PosicionPedido117
                                {
                                    PosicionItem = PosicionItem,
                                    Material = detallePedido["PR_COD"].ToString(),
                                    Cantidad = Convert.ToInt16(detallePedido["TRD_CANF"]) * Convert.ToInt16(articuloPedido["valor_pos"]),
                                    Centro = dtHomologacionBodegas.Rows[0]["ofi_codigo_auxiliar"].ToString(),
                                    AlmacenDestino = "0001",
                                    UnidadDeMedida = "UN",
                                    AlmacenOrigen = "0001",
                                    Lote = detallePedido["TRD_LOTE"].ToString(),
                                    Motivo = ""
                                }
                            );

                        }
                        PosicionItem++;
                    }
                    
                    // Replaces the empty list set in the initializer with the positions just
                    // built.
                    I117Datos.Posicion = ListaPosiciones;

                    I117Respuesta respuesta = null;

                    // The client is created and disposed around a single call. Because the
                    // parameterless constructor is used, the endpoint settings come from
                    // application configuration.
                    using (ServicioConsumoSoapClient cliente = new ServicioConsumoSoapClient())
                    {
                        respuesta = cliente.GenerarRegistroPedidoTrasladosPedido(I117Datos);
                    }

                    string Errores = "";
                    // Messages are joined with a leading bar before each one, so [m1, m2] becomes
                    // |m1|m2. The Contains check below searches this joined text.
                    if (respuesta.Mensajes != null && respuesta.Mensajes.Count != 0)
                    {
                        foreach (string ErroresGeT in respuesta.Mensajes)
                        {
                            Errores = Errores + "|" + ErroresGeT;
                        }

                        // A reply saying the invoice number is already registered is treated as a
                        // success. The method then saves everything as in the Resultado branch and
                        // returns from inside this block, so the Resultado check below is not
                        // reached. The OK row in tbl_LogSeguimientoTraspasosSAP is not written on
                        // this path.
                        if (Errores.Contains("Número de Factura Ya registrado"))
                        {
                            Transaccion = CrearTransaccion();
                            Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Inicio del proceso de guardar GrabarTraspasoVirtual", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                            DateTime fecha = DateTime.Now;
                            // Reads the purchase-order row whose number and type equal the
                            // transfer's folio and movement type. At least one row must exist;
                            // otherwise Rows[0] below throws and the catch rolls back.
                            string sqlFecha = "select * from tbl_ordencompra (nolock) where numero_orden_compra = '" + TrasCab.Rows[0]["tr_fol"].ToString() + "'  and tipo = '" + TrasCab.Rows[0]["tr_tipomov"].ToString() + "'";
                            ComandoSelect = CrearComando(sqlFecha, CommandType.Text);
                            DataTable dtOC = new DataTable("tbl_ordencompra");
                            Recuperar(dtOC);
                            // Declares the five key columns compania, idbodega_org,
                            // numero_orden_compra, oficina_org and tipo on the loaded table before
                            // its row is changed and passed to Grabar.
                            dtOC.PrimaryKey = new DataColumn[] { dtOC.Columns["compania"], dtOC.Columns["idbodega_org"], dtOC.Columns["numero_orden_compra"], dtOC.Columns["oficina_org"], dtOC.Columns["tipo"] };
                            // Setting id_convenio to 1 is the mark that GenerarGuiaResmision later
                            // searches for when it looks for orders that still lack a guide.
                            dtOC.Rows[0]["id_convenio"] = 1;
                            dtOC.TableName = "tbl_ordencompra";
                            TimeSpan vLapso = DateTime.Now - fecha;
                            Registro_EventLog.MensajeLog.Mensaje("BODEGA", "antes de Grabar(dtOC) " + vLapso.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);

                            // tblKardek must be an object[] of DataTables. On this route only
                            // tables named tbl_bodegaproducto, in any letter case, are saved. The
                            // local route further down saves every table except tbl_articulos.
                            Object[] dtTables = (Object[])tblKardek;
                            foreach (Object objTable in dtTables)
                            {
                                if (objTable != null)
                                {
                                    
                                    if (((DataTable)objTable).TableName.ToLower().Equals("tbl_bodegaproducto"))
                                    {
                                        fecha = DateTime.Now;
                                        Grabar((DataTable)objTable);
                                        vLapso = DateTime.Now - fecha;
                                        // Elapsed time is logged as new DateTime(ticks) formatted
                                        // HH:mm:ss, plus the Milliseconds component (0 to 999), so
                                        // 2.35 seconds logs as 00:00:02-350.
                                        Registro_EventLog.MensajeLog.Mensaje("BODEGA", ((DataTable)objTable).TableName + new DateTime(vLapso.Ticks).ToString("HH:mm:ss") + "-" + vLapso.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                                    }
                                }                                   
                            }

                            fecha = DateTime.Now;
                            // Saves run in this order: stock tables, header, detail, then the
                            // purchase order. None of them is committed until the guide call below
                            // decides.
                            Grabar(TrasCab);
                            vLapso = DateTime.Now - fecha;
                            Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(TrasCab) " + new DateTime(vLapso.Ticks).ToString("HH:mm:ss") + "-" + vLapso.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                            fecha = DateTime.Now;
                            Grabar(TrasDet);
                            vLapso = DateTime.Now - fecha;
                            Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(TrasDet) " + new DateTime(vLapso.Ticks).ToString("HH:mm:ss") + "-" + vLapso.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                            fecha = DateTime.Now;
                            Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(dtOC) " + fecha.ToString("HH:mm:ss"), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                            Grabar(dtOC);
                            vLapso = DateTime.Now - fecha;
                            Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(dtOC) " + new DateTime(vLapso.Ticks).ToString("HH:mm:ss") + "-" + vLapso.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);


                            Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Antes de ingresar la guia de remision", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                            Object objRetCode = "";
                            // DatosGuia is a bar-separated string with at least 13 fields, and
                            // fields 0 to 12 feed the COM call in fixed positions. Fewer fields
                            // raise IndexOutOfRangeException, which the outer catch turns into a
                            // rollback and the message.
                            string[] arrDatosGuia = DatosGuia.Split(new char[] { '|' });
                            string strServidorBD = arrDatosGuia[0];
                            string strSQL_Usuario = arrDatosGuia[1];
                            string strSQL_Password = arrDatosGuia[2];
                            string strUsuario = arrDatosGuia[3];
                            string strDB = arrDatosGuia[4];
                            string strSucursalOrigen = arrDatosGuia[5];
                            string strManejaInterface = arrDatosGuia[6];
                            string strInterface = arrDatosGuia[7];
                            string strSistemaNoIntefase = arrDatosGuia[8];
                            string strModulo = arrDatosGuia[9];
                            string mtg_auto_emision = arrDatosGuia[10];
                            string strMotivo = arrDatosGuia[11];
                            string strClase = arrDatosGuia[12];
                            fecha = DateTime.Now;
                            Registro_EventLog.MensajeLog.Mensaje("BODEGA", "No Traspaso:[" + TrasCab.Rows[0]["tr_fol"].ToString() + "] CM_EasyGestion_Inventar.cUtilitarios " + fecha.ToString("HH:mm:ss"), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                            // Checks whether a guide already exists for this folio before asking
                            // the COM component for one. A retried transfer therefore reuses the
                            // existing guide instead of getting a second one.
                            sql = "select * from tbl_maestroguiaremision (nolock) where num_mov = '" + TrasCab.Rows[0]["tr_fol"].ToString() + "' ";
                            ComandoSelect = CrearComando(sql, CommandType.Text);
                            DataTable dtMaestroGuiaRemision = new DataTable("tbl_maestroguiaremision");
                            Recuperar(dtMaestroGuiaRemision);
                            if (dtMaestroGuiaRemision != null && dtMaestroGuiaRemision.Rows.Count > 0)
                            {
                                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "No Traspaso:[" + TrasCab.Rows[0]["tr_fol"].ToString() + "] Guia repetida ", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                                string vNumeroGuia = dtMaestroGuiaRemision.Rows[0]["NumeroGuiaRemision"].ToString();                                   
                                // The synthetic code 00001|number contains 0001|, so a reused
                                // guide passes the same success test as a guide freshly created by
                                // the COM call.
                                objRetCode = "00001" + "|" + vNumeroGuia;
                            }
                            else
                            {
                                // The second argument of CreateObject is the server name, so
                                // strClase (field 12 of DatosGuia) selects the machine that hosts
                                // CM_EasyGestion_Inventar.cUtilitarios.
                                var MiObjeto = Microsoft.VisualBasic.Interaction.CreateObject("CM_EasyGestion_Inventar.cUtilitarios", strClase);
                                // CallByName calls ZGrabarRecordsetServer late-bound with
                                // positional arguments. The empty strings are placeholders that
                                // keep xml_rsUNO, mtg_auto_emision, xml_rsDOS, strMotivo and
                                // strSistemaNoIntefase in the slots the COM method expects. No
                                // argument may be added or removed without matching that method's
                                // signature.
                                objRetCode = Microsoft.VisualBasic.Interaction.CallByName(MiObjeto, "ZGrabarRecordsetServer", Microsoft.VisualBasic.CallType.Method, strServidorBD, strSQL_Usuario, strSQL_Password, strUsuario, strDB, "", "", strSucursalOrigen, "", "", "", "", "M", strManejaInterface, strInterface, strModulo, xml_rsUNO, "", "", mtg_auto_emision, xml_rsDOS, strMotivo, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", strSistemaNoIntefase);
                                TimeSpan Fin = DateTime.Now - fecha;
                                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "No Traspaso:[" + TrasCab.Rows[0]["tr_fol"].ToString() + "] CM_EasyGestion_Inventar.cUtilitarios [" + objRetCode.ToString() + "] tiempo:" + Fin.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                            }
                                                            
                            // Success means the substring 0001| appears anywhere in the reply; it
                            // is not an exact match.
                            if (objRetCode.ToString().IndexOf("0001|") != -1)
                            {
                                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Antes de Modificar en el PL", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                                // TraspasoOrg is saved through a separate LD_Traspasos instance
                                // created here. That save runs before this instance commits, so if
                                // it throws, the outer catch rolls back this instance's changes.
                                LD_Traspasos objTraspaso = new LD_Traspasos("PLBODEGA", "BODCONPL");
                                objTraspaso.Grabar(TraspasoOrg);
                                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Realizo COMMIT de las tablas...", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                                Transaccion.Commit();

                                return "OK";
                            }
                            else
                            {
                                // A guide failure undoes the saves. A second transaction then
                                // records the reply in tbl_LogSeguimientoSAP with status ERROR
                                // ROLLBACK, and the caller receives the COM reply text.
                                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Entro a realizar ROLLBACK... " + Transaccion.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                                if (Transaccion != null)
                                    Transaccion.Rollback();
                                Transaccion = CrearTransaccion();
                                string inserLog = "insert[sap].[tbl_LogSeguimientoSAP] values(GETDATE(), 'TraspasosMatriz', " + TrasCab.Rows[0]["tr_fol"].ToString() + ", '" + objRetCode.ToString() + "','ERROR ROLLBACK', 'ERROR')";
                                ComandoSelect = CrearComando(inserLog, CommandType.Text);
                                DataTable dtRespuesta = new DataTable("tbl_LogSeguimientoSAP");
                                Recuperar(dtRespuesta);
                                Transaccion.Commit();

                                return objRetCode.ToString();
                            }
                        }
                    }

                    // Accepted reply: the folio is logged as OK, then the same saving steps as the
                    // already-registered branch run under a new Transaccion.
                    if (respuesta.Resultado)
                    {
                        // This tracking insert is issued before the Transaccion for the saves is
                        // created on the lines that follow.
                        var sqlInsertarLog = "insert [sap].[tbl_LogSeguimientoTraspasosSAP] values(GETDATE(), 'TraspasosMatriz', " + TrasCab.Rows[0]["tr_fol"].ToString() + ", 'OK', 'OK')";
                        ComandoSelect = CrearComando(sqlInsertarLog, CommandType.Text);
                        DataTable dtInsertarLog = new DataTable("tbl_LogSeguimientoTraspasosSAP");
                        Recuperar(dtInsertarLog);

                        Transaccion = CrearTransaccion();
                        Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Inicio del proceso de guardar GrabarTraspasoVirtual", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                        DateTime fecha = DateTime.Now;

                        string sql_fecha = "select * from tbl_ordencompra (nolock) where numero_orden_compra = '" + TrasCab.Rows[0]["tr_fol"].ToString() + "'  and tipo = '" + TrasCab.Rows[0]["tr_tipomov"].ToString() + "'";
                        ComandoSelect = CrearComando(sql_fecha, CommandType.Text);
                        DataTable dtOC = new DataTable("tbl_ordencompra");
                        Recuperar(dtOC);
                        dtOC.PrimaryKey = new DataColumn[] { dtOC.Columns["compania"], dtOC.Columns["idbodega_org"], dtOC.Columns["numero_orden_compra"], dtOC.Columns["oficina_org"], dtOC.Columns["tipo"] };
                        dtOC.Rows[0]["id_convenio"] = 1;
                        dtOC.TableName = "tbl_ordencompra";

                        TimeSpan vLapso = DateTime.Now - fecha;
                        Registro_EventLog.MensajeLog.Mensaje("BODEGA", "antes de Grabar(dtOC) " + vLapso.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);

                        // As in the already-registered branch, only the tbl_bodegaproducto tables
                        // in tblKardek are saved.
                        Object[] dtTables = (Object[])tblKardek;
                        foreach (Object objTable in dtTables)
                        {
                            if (objTable != null)
                            {
                                if (((DataTable)objTable).TableName.ToLower().Equals("tbl_bodegaproducto"))
                                {
                                    fecha = DateTime.Now;
                                    Grabar((DataTable)objTable);
                                    vLapso = DateTime.Now - fecha;
                                    Registro_EventLog.MensajeLog.Mensaje("BODEGA", ((DataTable)objTable).TableName + new DateTime(vLapso.Ticks).ToString("HH:mm:ss") + "-" + vLapso.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                                }
                            }
                        }

                        fecha = DateTime.Now;
                        Grabar(TrasCab);
                        vLapso = DateTime.Now - fecha;
                        Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(TrasCab) " + new DateTime(vLapso.Ticks).ToString("HH:mm:ss") + "-" + vLapso.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                        fecha = DateTime.Now;
                        Grabar(TrasDet);
                        vLapso = DateTime.Now - fecha;
                        Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(TrasDet) " + new DateTime(vLapso.Ticks).ToString("HH:mm:ss") + "-" + vLapso.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);

                        fecha = DateTime.Now;
                        Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(dtOC) " + fecha.ToString("HH:mm:ss"), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                        Grabar(dtOC);
                        vLapso = DateTime.Now - fecha;
                        Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(dtOC) " + new DateTime(vLapso.Ticks).ToString("HH:mm:ss") + "-" + vLapso.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);


                        Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Antes de ingresar la guia de remision", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                        Object objRetCode = "";
                        string[] arrDatosGuia = DatosGuia.Split(new char[] { '|' });
                        string strServidorBD = arrDatosGuia[0];
                        string strSQL_Usuario = arrDatosGuia[1];
                        string strSQL_Password = arrDatosGuia[2];
                        string strUsuario = arrDatosGuia[3];
                        string strDB = arrDatosGuia[4];
                        string strSucursalOrigen = arrDatosGuia[5];
                        string strManejaInterface = arrDatosGuia[6];
                        string strInterface = arrDatosGuia[7];
                        string strSistemaNoIntefase = arrDatosGuia[8];
                        string strModulo = arrDatosGuia[9];
                        string mtg_auto_emision = arrDatosGuia[10];
                        string strMotivo = arrDatosGuia[11];
                        string strClase = arrDatosGuia[12];
                        fecha = DateTime.Now;
                        Registro_EventLog.MensajeLog.Mensaje("BODEGA", "No Traspaso:[" + TrasCab.Rows[0]["tr_fol"].ToString() + "] CM_EasyGestion_Inventar.cUtilitarios " + fecha.ToString("HH:mm:ss"), Registro_EventLog.MensajeLog.EventLogEntryType.Information);

                        sql = "select * from tbl_maestroguiaremision (nolock) where num_mov = '" + TrasCab.Rows[0]["tr_fol"].ToString() + "' ";
                        ComandoSelect = CrearComando(sql, CommandType.Text);
                        DataTable dtMaestroGuiaRemision = new DataTable("tbl_maestroguiaremision");
                        Recuperar(dtMaestroGuiaRemision);
                        if (dtMaestroGuiaRemision != null && dtMaestroGuiaRemision.Rows.Count > 0)
                        {
                            Registro_EventLog.MensajeLog.Mensaje("BODEGA", "No Traspaso:[" + TrasCab.Rows[0]["tr_fol"].ToString() + "] Guia repetida ", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                            string vNumeroGuia = dtMaestroGuiaRemision.Rows[0]["NumeroGuiaRemision"].ToString();
                            objRetCode = "00001" + "|" + vNumeroGuia;
                        }
                        else
                        {
                            var MiObjeto = Microsoft.VisualBasic.Interaction.CreateObject("CM_EasyGestion_Inventar.cUtilitarios", strClase);
                            objRetCode = Microsoft.VisualBasic.Interaction.CallByName(MiObjeto, "ZGrabarRecordsetServer", Microsoft.VisualBasic.CallType.Method, strServidorBD, strSQL_Usuario, strSQL_Password, strUsuario, strDB, "", "", strSucursalOrigen, "", "", "", "", "M", strManejaInterface, strInterface, strModulo, xml_rsUNO, "", "", mtg_auto_emision, xml_rsDOS, strMotivo, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", strSistemaNoIntefase);
                            TimeSpan Fin = DateTime.Now - fecha;
                            Registro_EventLog.MensajeLog.Mensaje("BODEGA", "No Traspaso:[" + TrasCab.Rows[0]["tr_fol"].ToString() + "] CM_EasyGestion_Inventar.cUtilitarios [" + objRetCode.ToString() + "] tiempo:" + Fin.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                        }

                        if (objRetCode.ToString().IndexOf("0001|") != -1)
                        {
                            Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Antes de Modificar en el PL", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                            LD_Traspasos objTraspaso = new LD_Traspasos("PLBODEGA", "BODCONPL");
                            objTraspaso.Grabar(TraspasoOrg);
                            Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Realizo COMMIT de las tablas...", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                            Transaccion.Commit();

                            return "OK";
                        }
                        else
                        {
                            Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Entro a realizar ROLLBACK... " + Transaccion.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                            if (Transaccion != null)
                                Transaccion.Rollback();
                            Transaccion = CrearTransaccion();

                            string inserLog = "insert[sap].[tbl_LogSeguimientoSAP] values(GETDATE(), 'TraspasosMatriz', " + TrasCab.Rows[0]["tr_fol"].ToString() + ", '" + objRetCode.ToString() + "','ERROR ROLLBACK', 'ERROR')";
                            ComandoSelect = CrearComando(inserLog, CommandType.Text);
                            DataTable dtRespuesta = new DataTable("tbl_LogSeguimientoSAP");
                            Recuperar(dtRespuesta);
                            Transaccion.Commit();

                            return objRetCode.ToString();
                        }
                    }

                    else
                    {
                        // Rejected reply: the messages, or the raw Xml when there are none, are
                        // joined with bars and logged with status ERROR ENVIAR A SAP. Nothing is
                        // saved locally, and the caller gets the fixed text Error respuesta SAP.
                        if (respuesta.Mensajes != null && respuesta.Mensajes.Count != 0)
                        {
                            foreach (string ErroresGeT in respuesta.Mensajes)
                            {
                                ErroresSAP = ErroresSAP + "|" + ErroresGeT;
                            }
                        }
                        else
                            ErroresSAP = ErroresSAP + "|" + respuesta.Xml;

                        // The log insert is tried twice. If the first attempt throws, the catch
                        // opens another transaction and inserts again with status ERROR EN TRY
                        // CATCH; an exception there reaches the outer catch.
                        try
                        {
                            Transaccion = CrearTransaccion();
                            string inserLog = "insert[sap].[tbl_LogSeguimientoSAP] values(GETDATE(), 'TraspasosMatriz', " + TrasCab.Rows[0]["tr_fol"].ToString() + ", '" + ErroresSAP + "','ERROR ENVIAR A SAP', 'ERROR')";
                            ComandoSelect = CrearComando(inserLog, CommandType.Text);
                            DataTable dtRespuesta = new DataTable("tbl_LogSeguimientoSAP");
                            Recuperar(dtRespuesta);
                            Transaccion.Commit();
                        }
                        catch
                        {
                            Transaccion = CrearTransaccion();
                            string inserLog = "insert[sap].[tbl_LogSeguimientoSAP] values(GETDATE(), 'TraspasosMatriz', " + TrasCab.Rows[0]["tr_fol"].ToString() + ", '" + ErroresSAP + "','ERROR EN TRY CATCH', 'ERROR')";
                            ComandoSelect = CrearComando(inserLog, CommandType.Text);
                            DataTable dtRespuesta = new DataTable("tbl_LogSeguimientoSAP");
                            Recuperar(dtRespuesta);
                            Transaccion.Commit();
                        }

                        return "Error respuesta SAP";
                    }
                }
                // Local route, reached only when eje_ejecucion is not SAP. It repeats the
                // purchase-order read and the id_convenio change made on the remote route.
                Transaccion = CrearTransaccion();
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Inicio del proceso de guardar GrabarTraspasoVirtual", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                DateTime fechaGV = DateTime.Now;
                string sql_fechaGV = "select * from tbl_ordencompra (nolock) where numero_orden_compra = '" + TrasCab.Rows[0]["tr_fol"].ToString() + "'  and tipo = '" + TrasCab.Rows[0]["tr_tipomov"].ToString() + "'";
                ComandoSelect = CrearComando(sql_fechaGV, CommandType.Text);
                DataTable dtOCGV = new DataTable("tbl_ordencompra");
                Recuperar(dtOCGV);
                dtOCGV.PrimaryKey = new DataColumn[] { dtOCGV.Columns["compania"], dtOCGV.Columns["idbodega_org"], dtOCGV.Columns["numero_orden_compra"], dtOCGV.Columns["oficina_org"], dtOCGV.Columns["tipo"] };
                dtOCGV.Rows[0]["id_convenio"] = 1;
                dtOCGV.TableName = "tbl_ordencompra";

                TimeSpan vLapsoGV = DateTime.Now - fechaGV;
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "antes de Grabar(dtOC) " + vLapsoGV.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);

                // Here every tblKardek table except tbl_articulos is saved, in array order, and
                // null entries are skipped.
                Object[] dtTablesGV = (Object[])tblKardek;
                foreach (Object objTable in dtTablesGV)
                {
                    if (objTable != null)
                    {
                        if (!((DataTable)objTable).TableName.ToLower().Equals("tbl_articulos"))
                        {
                            // The rename changes the caller's DataTable object, so its TableName
                            // stays tbl_movinvent_tmp after this method returns. Inventory moves
                            // are written to the _tmp table and then copied by
                            // PA_PL_CopiadoMasivoMovinvent below.
                            if (((DataTable)objTable).TableName.ToLower().Equals("tbl_movinvent"))
                                ((DataTable)objTable).TableName = "tbl_movinvent_tmp";
                            fechaGV = DateTime.Now;
                            Grabar((DataTable)objTable);
                            vLapsoGV = DateTime.Now - fechaGV;
                            Registro_EventLog.MensajeLog.Mensaje("BODEGA", ((DataTable)objTable).TableName + new DateTime(vLapsoGV.Ticks).ToString("HH:mm:ss") + "-" + vLapsoGV.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                        }
                    }
                }

                fechaGV = DateTime.Now;
                DataTable dtCopiadoMovinvent = new DataTable();
                // The procedure receives the folio as @num_mov and must return a first row whose
                // resultado column is exactly OK. It runs after the kardex saves and before the
                // header and detail are saved.
                ComandoSelect = CrearComando("PA_PL_CopiadoMasivoMovinvent", CommandType.StoredProcedure);
                ComandoSelect.Parameters.Add(new SqlParameter("@num_mov", TrasCab.Rows[0]["tr_fol"]));
                Recuperar(dtCopiadoMovinvent);
                vLapsoGV = DateTime.Now - fechaGV;
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Ejecuta procedimiento [PA_PL_CopiadoMasivoMovinvent " + TrasCab.Rows[0]["tr_fol"].ToString() + "] " + new DateTime(vLapsoGV.Ticks).ToString("HH:mm:ss") + "-" + vLapsoGV.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                // Any other resultado rolls back, and so does a missing row, which throws. The
                // returned text names the procedure and the folio and adds the procedure's own
                // resultado.
                if (!dtCopiadoMovinvent.Rows[0]["resultado"].ToString().Equals("OK"))
                {
                    Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Entro a realizar ROLLBACK... " + new DateTime(vLapsoGV.Ticks).ToString("HH:mm:ss") + "-" + vLapsoGV.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                    if (Transaccion != null)
                        Transaccion.Rollback();
                    return "Error al realizar ejecutar el procedimiento [PA_PL_CopiadoMasivoMovinvent " + TrasCab.Rows[0]["tr_fol"].ToString() + "] " + dtCopiadoMovinvent.Rows[0]["resultado"].ToString();
                }

                fechaGV = DateTime.Now;
                Grabar(TrasCab);
                vLapsoGV = DateTime.Now - fechaGV;
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(TrasCab) " + new DateTime(vLapsoGV.Ticks).ToString("HH:mm:ss") + "-" + vLapsoGV.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                fechaGV = DateTime.Now;
                Grabar(TrasDet);
                vLapsoGV = DateTime.Now - fechaGV;
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(TrasDet) " + new DateTime(vLapsoGV.Ticks).ToString("HH:mm:ss") + "-" + vLapsoGV.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                fechaGV = DateTime.Now;
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(dtOC) " + fechaGV.ToString("HH:mm:ss"), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                Grabar(dtOCGV);
                vLapsoGV = DateTime.Now - fechaGV;
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(dtOC) " + new DateTime(vLapsoGV.Ticks).ToString("HH:mm:ss") + "-" + vLapsoGV.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);


                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Antes de ingresar la guia de remision", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                Object objRetCodeGV = "";
                string[] arrDatosGuiaGV = DatosGuia.Split(new char[] { '|' });
                string strServidorBDGV = arrDatosGuiaGV[0];
                string strSQL_UsuarioGV = arrDatosGuiaGV[1];
                string strSQL_PasswordGV = arrDatosGuiaGV[2];
                string strUsuarioGV = arrDatosGuiaGV[3];
                string strDBGV = arrDatosGuiaGV[4];
                string strSucursalOrigenGV = arrDatosGuiaGV[5];
                string strManejaInterfaceGV = arrDatosGuiaGV[6];
                string strInterfaceGV = arrDatosGuiaGV[7];
                string strSistemaNoIntefaseGV = arrDatosGuiaGV[8];
                string strModuloGV = arrDatosGuiaGV[9];
                string mtg_auto_emisionGV = arrDatosGuiaGV[10];
                string strMotivoGV = arrDatosGuiaGV[11];
                string strClaseGV = arrDatosGuiaGV[12];
                fechaGV = DateTime.Now;
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "No Traspaso:[" + TrasCab.Rows[0]["tr_fol"].ToString() + "] CM_EasyGestion_Inventar.cUtilitarios " + fechaGV.ToString("HH:mm:ss"), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                string strsqlGV = "select * from tbl_maestroguiaremision (nolock) where num_mov = '" + TrasCab.Rows[0]["tr_fol"].ToString() + "' ";
                ComandoSelect = CrearComando(strsqlGV, CommandType.Text);
                DataTable dtMaestroGuiaRemisionGV = new DataTable("tbl_maestroguiaremision");
                Recuperar(dtMaestroGuiaRemisionGV);
                if (dtMaestroGuiaRemisionGV != null && dtMaestroGuiaRemisionGV.Rows.Count > 0)
                {
                    Registro_EventLog.MensajeLog.Mensaje("BODEGA", "No Traspaso:[" + TrasCab.Rows[0]["tr_fol"].ToString() + "] Guia repetida ", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                    string vNumeroGuiaGV = dtMaestroGuiaRemisionGV.Rows[0]["NumeroGuiaRemision"].ToString();
                    objRetCodeGV = "00001" + "|" + vNumeroGuiaGV;
                }
                else
                {
                    var MiObjetoGV = Microsoft.VisualBasic.Interaction.CreateObject("CM_EasyGestion_Inventar.cUtilitarios", strClaseGV);
                    objRetCodeGV = Microsoft.VisualBasic.Interaction.CallByName(MiObjetoGV, "ZGrabarRecordsetServer", Microsoft.VisualBasic.CallType.Method, strServidorBDGV, strSQL_UsuarioGV, strSQL_PasswordGV, strUsuarioGV, strDBGV, "", "", strSucursalOrigenGV, "", "", "", "", "M", strManejaInterfaceGV, strInterfaceGV, strModuloGV, xml_rsUNO, "", "", mtg_auto_emisionGV, xml_rsDOS, strMotivoGV, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", strSistemaNoIntefaseGV);
                    TimeSpan Fin = DateTime.Now - fechaGV;
                    Registro_EventLog.MensajeLog.Mensaje("BODEGA", "No Traspaso:[" + TrasCab.Rows[0]["tr_fol"].ToString() + "] CM_EasyGestion_Inventar.cUtilitarios [" + objRetCodeGV.ToString() + "] tiempo:" + Fin.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                }

                // Same guide-result rule as the remote route, except that a failure here only
                // rolls back; no tbl_LogSeguimientoSAP row is written.
                if (objRetCodeGV.ToString().IndexOf("0001|") != -1)
                {
                    Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Antes de Modificar en el PL", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                    LD_Traspasos objTraspaso = new LD_Traspasos("PLBODEGA", "BODCONPL");
                    objTraspaso.Grabar(TraspasoOrg);
                    Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Realizo COMMIT de las tablas...", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                    Transaccion.Commit();

                    return "OK";
                }
                else
                {
                    Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Entro a realizar ROLLBACK... " + Transaccion.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                    if (Transaccion != null)
                        Transaccion.Rollback();

                    return objRetCodeGV.ToString();
                }
            }
            catch (Exception ex)
            {
                // Convert.ToString returns an empty string for a null Transaccion, so building
                // this log line does not fail on it.
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Entro a realizar ROLLBACK por excepcion... " + Convert.ToString(Transaccion) + " | " + ex.Message, Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                if (Transaccion != null)
                {
                    // The rollback is wrapped so that an exception from Rollback itself cannot
                    // replace the original message returned below.
                    try { Transaccion.Rollback(); }
                    catch { }
                }
                return ex.Message;
            }
        }

        /// <summary>
        /// Creates a new farmacia transfer. It reserves the next TF folio from contadores, stamps
        /// that folio into every table, saves the virtual and kardex tables, and asks the COM
        /// component for the guide. Two transactions run side by side, Transaccion on this instance
        /// and transaccionLocal from an LD_Traspasos instance that saves the counter and the real
        /// TrasCab and TrasDet, and they are committed or rolled back as a pair. When esSap is OK
        /// the transfer is also sent to the SOAP service after the guide. A success returns
        /// OK|folio.
        /// </summary>
        public string GrabarTraspasoFarmacia(DataTable TrasVirCab, DataTable TrasVirDet, DataTable TrasCab, DataTable TrasDet, object tblKardek, string DatosGuia, string xml_rsUNO, string xml_rsDOS, string esSap)
        {
            // Transaccion is opened outside the try, so a failure to create it propagates to the
            // caller instead of being returned as text.
            Transaccion = CrearTransaccion();
            Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Antes de Modificar en el PL", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
            LD_Traspasos objTraspaso = new LD_Traspasos("PLBODEGA", "BODCONPL");
            // objTraspasoEasy is used only to read the dbo.Secuencia row below.
            LD_EASY objTraspasoEasy = new LD_EASY("PLBODEGA", "BODCONEASY");

            // transaccionLocal comes from objTraspaso. The counter update and the real transfer
            // rows written through objTraspaso are paired with it.
            IDbTransaction transaccionLocal = objTraspaso.CrearTransaccion();
            try
            {
                string vRetorno = "";
                string vtipomov = TrasVirCab.Rows[0]["tr_tipomov"].ToString();
                // Reads the counter row for traspasocab with type TF. If the row is missing,
                // nothing is saved, both transactions are rolled back and the no-sequence message
                // is returned.
                string sqlSecuencia = "select * from contadores where nombretabla = 'traspasocab' and tipo = 'TF'";
                objTraspaso.ComandoSelect = objTraspaso.CrearComando(sqlSecuencia, CommandType.Text);
                DataTable dtContador = new DataTable("contadores");
                objTraspaso.Recuperar(dtContador);
                int fol = 0;
                int foltraspasoref = 0;
                if (dtContador.Rows.Count > 0)
                {
                    string[] arrDatosGuia = DatosGuia.Split(new char[] { '|' });
                    string strServidorBD = arrDatosGuia[0];
                    string strSQL_Usuario = arrDatosGuia[1];
                    string strSQL_Password = arrDatosGuia[2];
                    string strUsuario = arrDatosGuia[3];
                    string strDB = arrDatosGuia[4];
                    string strSucursalOrigen = arrDatosGuia[5];
                    string strManejaInterface = arrDatosGuia[6];
                    string strInterface = arrDatosGuia[7];
                    string strSistemaNoIntefase = arrDatosGuia[8];
                    string strModulo = arrDatosGuia[9];
                    string mtg_auto_emision = arrDatosGuia[10];
                    string strMotivo = arrDatosGuia[11];
                    string strClase = arrDatosGuia[12];

                    Object[] dtTables = (Object[])tblKardek;
                    // The reference folio is the num_mov of the first row of the first kardex
                    // table, so tblKardek[0] must be a non-empty DataTable that has that column.
                    foltraspasoref = Convert.ToInt32(((DataTable)dtTables[0]).Rows[0]["num_mov"]);
                    // The current counter value becomes this transfer's folio and the stored value
                    // moves one ahead, so contador 845 gives folio 845 and stores 846.
                    fol = Convert.ToInt32(dtContador.Rows[0]["contador"]);
                    dtContador.Rows[0]["contador"] = fol + 1;
                    // SetModified only works on an Unchanged row, so AcceptChanges runs first. The
                    // row ends in the Modified state, with the incremented value as both its
                    // original and current version, before it goes to Grabar.
                    dtContador.AcceptChanges();
                    dtContador.Rows[0].SetModified();
                    // The key (nombretabla, tipo) is declared on the table before it is passed to
                    // objTraspaso.Grabar.
                    dtContador.PrimaryKey = new DataColumn[] { dtContador.Columns["nombretabla"], dtContador.Columns["tipo"] };
                    objTraspaso.Grabar(dtContador);

                    string sqlDatosFinales = "SELECT * FROM dbo.Secuencia WITH(NOLOCK) WHERE estado_autorizacion = 'Activa' AND estado_secuencia = 'Activa' AND Oficina = '001' AND tipo_doc = 'M' ";
                    // The command is built by this instance's CrearComando, then assigned to
                    // objTraspasoEasy, which runs it. Only the first active M-type sequence row
                    // for office 001 is read.
                    objTraspasoEasy.ComandoSelect = CrearComando(sqlDatosFinales, CommandType.Text);
                    DataTable dtSecuencia = new DataTable("secuencia");
                    objTraspasoEasy.Recuperar(dtSecuencia);
                    // digitos_secuencia_SRI sets the zero-padded width of the folio part of the
                    // guide number.
                    int iDigitos = Convert.ToInt32(dtSecuencia.Rows[0]["digitos_secuencia_SRI"]);
                    // The guide number is field 2 of DatosGuia, a dash, field 3 padded with zeros
                    // to three characters, a dash, then the folio padded to iDigitos. With fields
                    // X and 7, folio 845 and nine digits it reads X-007-000000845. PadLeft never
                    // truncates, so longer values keep their full length.
                    string strSecuencia = arrDatosGuia[2] + "-" + (arrDatosGuia[3].PadLeft(3, '0') + "-" + fol.ToString().PadLeft(iDigitos, '0'));

                    // The same folio, guide number and reference folio go into both the real
                    // header and the virtual header, so the two copies agree; ENVIO_POS is set to
                    // P only on the real header.
                    TrasCab.Rows[0]["tr_fol"] = fol;
                    TrasCab.Rows[0]["NO_GUIA"] = strSecuencia;
                    TrasCab.Rows[0]["ENVIO_POS"] = "P";
                    TrasCab.Rows[0]["tr_folre"] = foltraspasoref;
                    TrasVirCab.Rows[0]["tr_fol"] = fol;
                    TrasVirCab.Rows[0]["NO_GUIA"] = strSecuencia;
                    TrasVirCab.Rows[0]["tr_folre"] = foltraspasoref;
                    ((DataTable)dtTables[0]).Rows[0]["num_documento"] = fol;
                    ((DataTable)dtTables[0]).Rows[0]["tx_referencia"] = "REF. TRASPASO# " + fol.ToString();

                    // Every detail row of both the real and the virtual transfer takes the new
                    // folio as tr_fol.
                    foreach (DataRow dtRowDetalle in TrasDet.Rows)
                        dtRowDetalle["tr_fol"] = fol;

                    foreach (DataRow dtRowDetalle in TrasVirDet.Rows)
                        dtRowDetalle["tr_fol"] = fol;

                    // tbl_maestromovinvent rows get the folio as num_documento, and for a TF
                    // transfer their tipo_documento becomes F. This loop casts each element before
                    // any null check, so tblKardek must contain no null entries by this point.
                    foreach (Object objTable in dtTables)
                    {
                        if (((DataTable)objTable).TableName.Equals("tbl_maestromovinvent"))
                        {
                            foreach (DataRow dtRow in ((DataTable)objTable).Rows)
                            {
                                dtRow["num_documento"] = fol;
                                if (vtipomov.Equals("TF"))
                                    dtRow["tipo_documento"] = "F";
                            }
                        }
                    }
                    // With esSap OK, the inventory-move tables tbl_maestromovinvent and
                    // tbl_movinvent are left out of the save; otherwise every kardex table is
                    // saved. Table names are compared case-sensitively here.
                    if (esSap == "OK")
                    {
                        foreach (Object objTable in dtTables)
                        {
                            if (!((DataTable)objTable).TableName.Equals("tbl_maestromovinvent") && !((DataTable)objTable).TableName.Equals("tbl_movinvent"))
                            {
                                if (objTable != null)
                                    Grabar((DataTable)objTable);
                            }
                        }
                    }
                    else
                    {
                        foreach (Object objTable in dtTables)
                        {
                            if (objTable != null)
                                Grabar((DataTable)objTable);
                        }
                    }

                    // The virtual header and detail are saved on this instance before the guide
                    // call. After a successful guide, the article query reads them back by folio.
                    Grabar(TrasVirCab);
                    Grabar(TrasVirDet);
                    
                    Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Antes de ingresar la guia de remision", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                    Object objRetCode = "";
                    // Placeholders in the first recordset XML are replaced as plain text:
                    // @Comentari2 by the guide number and @num_mov by the folio.
                    xml_rsUNO = xml_rsUNO.Replace("@Comentari2", strSecuencia);
                    xml_rsUNO = xml_rsUNO.Replace("@num_mov", fol.ToString());
                    Registro_EventLog.MensajeLog.Mensaje("BODEGA", "CM_EasyGestion_Inventar.cUtilitarios" + strClase, Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                    // strClase names the server for CreateObject, as it does in
                    // GrabarTraspasoVirtual.
                    var MiObjeto = Microsoft.VisualBasic.Interaction.CreateObject("CM_EasyGestion_Inventar.cUtilitarios", strClase);
                    // The eighth argument here is field 2 of DatosGuia, where the other guide
                    // calls pass strSucursalOrigen. All other positions match those calls.
                    objRetCode = Microsoft.VisualBasic.Interaction.CallByName(MiObjeto, "ZGrabarRecordsetServer", Microsoft.VisualBasic.CallType.Method, strServidorBD, strSQL_Usuario, strSQL_Password, strUsuario, strDB, "", "", arrDatosGuia[2], "", "", "", "", "M", strManejaInterface, strInterface, strModulo, xml_rsUNO, "", "", mtg_auto_emision, xml_rsDOS, strMotivo, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", strSistemaNoIntefase);
                    Registro_EventLog.MensajeLog.Mensaje("BODEGA", objRetCode.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);

                    // A reply that contains 0001| continues. Any other reply rolls back both
                    // transactions and is returned unchanged.
                    if (objRetCode.ToString().IndexOf("0001|") != -1)
                    {
                        string Errores = "";
                        // With esSap OK, this block looks up the destination office code and the
                        // origin warehouse's id_almacen_sap, and rebuilds the positions from the
                        // saved virtual rows. It then saves the real transfer through objTraspaso
                        // and calls RegistroPedidoTrasladosOrdenConsumo.
                        if (esSap == "OK")
                        {
                            string sqlHomologacionBodegas = "select ofi_codigo_auxiliar FROM Oficina (nolock) where oficina = '" + TrasVirCab.Rows[0]["ID_BODEGA"].ToString() + "'";
                            ComandoSelect = CrearComando(sqlHomologacionBodegas, CommandType.Text);
                            DataTable dtHomologacionBodegas = new DataTable("OFICNASAP");
                            Recuperar(dtHomologacionBodegas);
                            string sqlHomologacionalmacen = "select id_almacen_sap FROM tbl_bodegas where idbodega = '" + TrasVirCab.Rows[0]["ID_BODEGA_ORG"].ToString() + "'";
                            ComandoSelect = CrearComando(sqlHomologacionalmacen, CommandType.Text);
                            DataTable dtHomologacionalmacen = new DataTable("ALMACENSAP");
                            Recuperar(dtHomologacionalmacen);

                            // Quantity per article is computed in SQL as TRD_CANF times valor_pos
                            // plus TRD_CANFF, so 2 packs of 24 plus 3 loose units give 51. The lot
                            // comes from FN_PL_Lote for the emission date, or is empty when that
                            // returns NULL. Only rows of this folio with movement TF are read,
                            // through inner joins, so articles or offices missing from those
                            // tables drop out.
                            string sqlArticuloTraspaso = @"select vd.PR_COD,(vd.TRD_CANF * a.valor_pos)+(vd.TRD_CANFF) TRD_CANF,vd.TRD_CANF canP,o.ofi_codigo_auxiliar,isnull(dbo.[FN_PL_Lote](vd.PR_COD,vc.TR_FECEM),'')TRD_LOTE  
                                       from [dbo].VIRT_TRASPASODET vd (nolock)
                                       inner join tbl_articulos a (nolock) on vd.pr_cod = a.codigo
                                       inner join [dbo].VIRT_TRASPASOCAB vc (nolock) on vd.tr_fol = vc.tr_fol
                                       inner join Oficina o (nolock) on vc.id_bodega = o.oficina
                                       where vc.TR_FOL = '" + fol.ToString() + "' and vc.TR_TIPOMOV = 'TF'";


                            ComandoSelect = CrearComando(sqlArticuloTraspaso, CommandType.Text);
                            DataTable dtArticuloTraspaso = new DataTable("DetalleSap");
                            Recuperar(dtArticuloTraspaso);

                            // The real transfer rows are saved through objTraspaso before the
                            // service call, so a rejected reply can still undo them by rolling
                            // back transaccionLocal.
                            objTraspaso.Grabar(TrasCab);
                            objTraspaso.Grabar(TrasDet);
                            Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Realizo COMMIT de las tablas...", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                            // Opens a tracking row for the folio with an empty status and
                            // response. The success branch later fills it with the order number
                            // returned by the service.
                            string sqlInsertarLog = "insert [sap].[tbl_LogSeguimientoTraspasosSAP] values(GETDATE(), 'TraspasosTableteados', " + fol.ToString() + ", '', '')";
                            ComandoSelect = CrearComando(sqlInsertarLog, CommandType.Text);
                            DataTable dtInsertarLog = new DataTable("tbl_LogSeguimientoTraspasosSAP");
                            Recuperar(dtInsertarLog);

                            Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Entro a SAP.", Registro_EventLog.MensajeLog.EventLogEntryType.Information);

                            //Enviar Registro Pedido
                            var I52DatosInt = new I52Datos
                            {
                                CentroDistribucion = new List<CentroDistribucion>
                                {
                                    new CentroDistribucion
                                    {
                                        CentroDistribucionItem = "7000",
                                        Texto = "TF-" + fol.ToString()
                                    }

                                },
                                Articulos = new ArticulosPedido
                                {
                                    ItemId = "",


                                    Cabecera = new CabeceraPedido
                                    {
                                        Sociedad = "1000",
                                        OrganizacionCompras = "1000",
                                        GrupoCompras = "M01",
                                        ClaseDocumento = "UB",
                                        CentroSuministrados = "7000",
                                        FechaDocumento = Convert.ToDateTime(TrasVirCab.Rows[0]["TR_FECDES"]).ToString("yyyy-MM-dd"),
                                        FechaContabilizacion = Convert.ToDateTime(TrasVirCab.Rows[0]["TR_FECDES"]).ToString("yyyy-MM-dd")
                                    }
                                }
                            };
                            // Positions are numbered 1, 2, 3 in the order of the query rows. Every
                            // row yields one position, using the quantity already multiplied in
                            // SQL.
                            var ListaPosiciones = new List<PosicionPedido>();
                            int b = 1;
                            foreach (DataRow detallePedido in dtArticuloTraspaso.Rows)
                            {

                                ListaPosiciones.Add(
                                   new PosicionPedido
                                   {
                                       PosicionItem = b,
                                       Material = detallePedido["PR_COD"].ToString(),
                                       Cantidad = Convert.ToInt16(detallePedido["TRD_CANF"]),
                                       Centro = dtHomologacionBodegas.Rows[0]["ofi_codigo_auxiliar"].ToString(),
                                       AlmacenDestino = "0001",
                                       UnidadDeMedida = "UN",
                                       AlmacenOrigen = dtHomologacionalmacen.Rows[0]["id_almacen_sap"].ToString(),
                                       Lote = detallePedido["TRD_LOTE"].ToString(),
                                       Motivo = ""
                                   }
                               );
                                b++;
                            }
                            I52DatosInt.Articulos.Posicion = ListaPosiciones;
                            I52Respuesta respuestaInt = null;
                            using (ServicioConsumoSoapClient clienteInt = new ServicioConsumoSoapClient())
                            {
                                // One call sends the whole transfer. The reply carries Resultado,
                                // Mensajes and Numero_Pedido_SAP.
                                respuestaInt = clienteInt.RegistroPedidoTrasladosOrdenConsumo(I52DatosInt);
                            }

                            // Messages are joined with a leading bar before each one, the same
                            // format the stock check below searches.
                            if (respuestaInt.Mensajes != null && respuestaInt.Mensajes.Count != 0)
                            {
                                foreach (string ErroresGeT in respuestaInt.Mensajes)
                                {
                                    Errores = Errores + "|" + ErroresGeT;
                                }
                            }

                            Registro_EventLog.MensajeLog.Mensaje("BODEGA", fol.ToString() + "|" + Errores, Registro_EventLog.MensajeLog.EventLogEntryType.Information);

                            // Accepted: both transactions are committed first. A new Transaccion
                            // then records the order number in the tracking table and in
                            // vtc_numero_pedido_sap of the virtual header.
                            if (respuestaInt.Resultado)
                            {

                                transaccionLocal.Commit();
                                Transaccion.Commit();
                                vRetorno = "OK";

                                // If the tracking updates throw, the catch repeats the same two
                                // statements and the commit without creating a new transaction. An
                                // exception there reaches the outer catch.
                                try
                                {
                                    Transaccion = CrearTransaccion();
                                    Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Guardado Ok SAP", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                                    string sqlUpdateLog = "update [sap].[tbl_LogSeguimientoTraspasosSAP] set lsp_estado = 'OK',lsp_respuesta = '" + respuestaInt.Numero_Pedido_SAP + "' where lsp_traspaso = " + fol.ToString();
                                    ComandoSelect = CrearComando(sqlUpdateLog, CommandType.Text);
                                    DataTable dtUpdateLog = new DataTable("tbl_LogSeguimientoTraspasosSAP");
                                    Recuperar(dtUpdateLog);
                                    // The stored value joins the destination office code and the
                                    // returned order number with a bar, so office OFI and order
                                    // 123 store OFI|123.
                                    string sqlActualizarLogSAP = dtHomologacionBodegas.Rows[0]["ofi_codigo_auxiliar"].ToString() + '|' + respuestaInt.Numero_Pedido_SAP;
                                    string sqlActualizarLogEasy = "update [dbo].[VIRT_TRASPASOCAB] set vtc_numero_pedido_sap = '" + sqlActualizarLogSAP + "'  where TR_FOL = '" + fol.ToString() + "' and TR_TIPOMOV = 'TF' ";
                                    ComandoSelect = CrearComando(sqlActualizarLogEasy, CommandType.Text);
                                    DataTable dtActualizarLogEazy = new DataTable("VIRT_TRASPASOCAB");
                                    Recuperar(dtActualizarLogEazy);
                                    Transaccion.Commit();
                                }
                                catch
                                {
                                    Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Guardado Ok SAP CATCH", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                                    string sqlUpdateLog = "update [sap].[tbl_LogSeguimientoTraspasosSAP] set lsp_estado = 'OK',lsp_respuesta = '" + respuestaInt.Numero_Pedido_SAP + "' where lsp_traspaso = " + fol.ToString();
                                    ComandoSelect = CrearComando(sqlUpdateLog, CommandType.Text);
                                    DataTable dtUpdateLog = new DataTable("tbl_LogSeguimientoTraspasosSAP");
                                    Recuperar(dtUpdateLog);
                                    string sqlActualizarLogSAP = dtHomologacionBodegas.Rows[0]["ofi_codigo_auxiliar"].ToString() + '|' + respuestaInt.Numero_Pedido_SAP;
                                    string sqlActualizarLogEasy = "update [dbo].[VIRT_TRASPASOCAB] set vtc_numero_pedido_sap = '" + sqlActualizarLogSAP + "'  where TR_FOL = '" + fol.ToString() + "' and TR_TIPOMOV = 'TF' ";
                                    ComandoSelect = CrearComando(sqlActualizarLogEasy, CommandType.Text);
                                    DataTable dtActualizarLogEazy = new DataTable("VIRT_TRASPASOCAB");
                                    Recuperar(dtActualizarLogEazy);
                                    Transaccion.Commit();
                                }
                            }
                            else
                            {
                               
                                // Only the stock-unavailable message undoes the transfer. For any
                                // other rejection both transactions are committed and the caller
                                // receives OK|folio, as for an accepted reply.
                                if (Errores.Contains("|Stock no disponible en material"))
                                {
                                    try
                                    {
                                        // Both transactions are rolled back together. The guide
                                        // that the COM call recorded for this folio is then
                                        // deleted in a new transaction.
                                        if (Transaccion != null)
                                        {
                                            Transaccion.Rollback();
                                            transaccionLocal.Rollback();
                                        }
                                        Registro_EventLog.MensajeLog.Mensaje("BODEGA", fol.ToString() + "ROLLBACK" + Errores, Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                                        Transaccion = CrearTransaccion();
                                        // Detail rows are deleted first, through the join on
                                        // numeroguiaremision and only for motivo TF. Deleting the
                                        // master first would leave nothing to join, and the detail
                                        // rows would stay behind.
                                        string strSQLEliminarDetalle = "DELETE md FROM [dbo].[tbl_maestroguiaremision] as mg inner JOIN [dbo].[tbl_detalleguiaremision] as md ON md.numeroguiaremision = mg.numeroguiaremision WHERE mg.num_mov = " + fol.ToString() + " and mg.Motivo = 'TF'";
                                        ComandoSelect = CrearComando(strSQLEliminarDetalle, CommandType.Text);
                                        DataTable dtDetallerMaestro = new DataTable("[dbo].[tbl_detalleguiaremision]");
                                        Recuperar(dtDetallerMaestro);
                                        // The master delete matches num_mov alone, without the TF
                                        // motivo used by the detail delete.
                                        string strSQLEliminarMaestro = "delete [dbo].[tbl_maestroguiaremision] where num_mov = " + fol.ToString();
                                        ComandoSelect = CrearComando(strSQLEliminarMaestro, CommandType.Text);
                                        DataTable dtMaestro = new DataTable("[dbo].[tbl_maestroguiaremision]");
                                        Recuperar(dtMaestro);
                                        Transaccion.Commit();
                                    }
                                    catch
                                    {
                                        if (Transaccion != null)
                                        {
                                            Transaccion.Rollback();
                                            transaccionLocal.Rollback();
                                        }
                                            
                                        Registro_EventLog.MensajeLog.Mensaje("BODEGA", fol.ToString() + "ROLLBACK" + Errores, Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                                        Transaccion = CrearTransaccion();
                                        string strSQLEliminarDetalle = "DELETE md FROM [dbo].[tbl_maestroguiaremision] as mg inner JOIN [dbo].[tbl_detalleguiaremision] as md ON md.numeroguiaremision = mg.numeroguiaremision WHERE mg.num_mov = " + fol.ToString() + " and mg.Motivo = 'TF'";
                                        ComandoSelect = CrearComando(strSQLEliminarDetalle, CommandType.Text);
                                        DataTable dtDetallerMaestro = new DataTable("[dbo].[tbl_detalleguiaremision]");
                                        Recuperar(dtDetallerMaestro);
                                        string strSQLEliminarMaestro = "delete [dbo].[tbl_maestroguiaremision] where num_mov = " + fol.ToString();
                                        ComandoSelect = CrearComando(strSQLEliminarMaestro, CommandType.Text);
                                        DataTable dtMaestro = new DataTable("[dbo].[tbl_maestroguiaremision]");
                                        Recuperar(dtMaestro);
                                        Transaccion.Commit();
                                    }
                               
                                    // NO makes the method return Error respuesta SAP followed by
                                    // the joined messages.
                                    vRetorno = "NO";
                                }
                                else
                                {
                                     transaccionLocal.Commit();
                                        Transaccion.Commit();
                                        vRetorno = "OK";
                                }                   
                            }

                            if(vRetorno == "OK")
                            {
                                return "OK" + "|" + fol.ToString();
                            }
                            else
                            {
                                return "Error respuesta SAP" + "|" + Errores;
                            }
                        }
                        // Without esSap OK, the real transfer is saved through objTraspaso and
                        // both transactions are committed as soon as the guide succeeds.
                        objTraspaso.Grabar(TrasCab);
                        objTraspaso.Grabar(TrasDet);
                        Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Realizo COMMIT de las tablas...", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                        // transaccionLocal is committed before Transaccion, the same order used by
                        // every commit pair in this method.
                        transaccionLocal.Commit();
                        Transaccion.Commit();
                        return "OK"  + "|" + fol.ToString();
                    }
                    else
                    {
                        Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Entro a realizar ROLLBACK... " + Transaccion.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                        if (Transaccion != null)
                        {
                            Transaccion.Rollback();
                            transaccionLocal.Rollback();
                        }
                        return objRetCode.ToString();
                    }                
                }

                // Reached only when the counter row is missing. Both transactions were opened at
                // the start, so both are rolled back before the no-sequence message is returned.
                if (Transaccion != null)
                {
                    Transaccion.Rollback();
                    transaccionLocal.Rollback();
                }
                return "No se ha encontrado un secuencial para este documento...";
            }
            catch (Exception ex)
            {
                // Any exception, including one from the service call or from a Rows[0] lookup,
                // rolls back both transactions and the message is returned.
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Entro a realizar ROLLBACK por excepcion... " + Transaccion.ToString() + " | " + ex.Message, Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                if (Transaccion != null)
                    Transaccion.Rollback();
                if (transaccionLocal != null)
                    transaccionLocal.Rollback();
                return ex.Message;
            }
        }

        /// <summary>
        /// Saves the header, the detail and each non-null kardex table, in that order, under one
        /// Transaccion. Here kardex is already typed as object[], so the array needs no cast.
        /// </summary>
        public string GrabarTraspasoVirtual(DataTable TrasCab, DataTable TrasDet, object[] kardex)
        {
            Transaccion = CrearTransaccion();

            try
            {
                Grabar(TrasCab);
                Grabar(TrasDet);
                foreach (Object objTable in kardex)
                {
                    if (objTable != null)
                        Grabar((DataTable)objTable);
                }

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
        /// Reads TBL_ARTICULOS with the TOP and Where rules of ObtenerOrdenCompra.
        /// </summary>
        public DataTable ObtenerArticulos(string TOP, string Where)
        {
            string sql = "select " + TOP + " * from TBL_ARTICULOS (nolock) ";
            if (!Where.Equals(""))
                sql = sql + " Where " + Where;
            DataTable dt = new DataTable("TBL_ARTICULOS");
            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dt);
            return dt;
        }

        /// <summary>
        /// Calls the table function FN_PL_Lote_Actualizada with the article code and registration
        /// date as text. Any error is swallowed and the table is returned as it stood, so an empty
        /// result can mean either no lot or a failed query.
        /// </summary>
        public DataTable ObtenerLote(string codigo, string fechaRegistro)
        {
            DataTable TBL_LoteFechaCad = new DataTable("TBL_LoteFechaCad");
            try
            {
                string sql = "";

                sql = "SELECT * from [dbo].[FN_PL_Lote_Actualizada] (@codigo,@fechaRegistro)";
                ComandoSelect = CrearComando(sql, CommandType.Text);
                ComandoSelect.Parameters.Add(ParametroTexto("@codigo", codigo));
                ComandoSelect.Parameters.Add(ParametroTexto("@fechaRegistro", fechaRegistro));
                Recuperar(TBL_LoteFechaCad);
                return TBL_LoteFechaCad;
            }
            catch (Exception ex)
            {
                Exception blankException = new Exception(ex.Message);
                return TBL_LoteFechaCad;
            }
        }

        /// <summary>
        /// Lightest save overload: the header is always saved and the detail only when it is
        /// non-null and has rows, both under one Transaccion.
        /// </summary>
        public string GrabarTraspasoVirtual(DataTable TrasCab, DataTable TrasDet)
        {
            Transaccion = CrearTransaccion();
            try
            {
                Grabar(TrasCab);
                if (TrasDet != null && TrasDet.Rows.Count > 0)
                    Grabar(TrasDet);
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
        /// Same as the object[] overload, except that tblKardek arrives as object and is cast to
        /// object[] here. A value that is not an array throws InvalidCastException, which rolls
        /// back and is returned as text.
        /// </summary>
        public string GrabarTraspasoVirtual(DataTable TrasCab, DataTable TrasDet, object tblKardek)
        {
            Transaccion = CrearTransaccion();
            try
            {
                Grabar(TrasCab);
                Grabar(TrasDet);
                Object[] dtTables = (Object[])tblKardek;
                foreach (Object objTable in dtTables)
                {
                    if (objTable != null)
                        Grabar((DataTable)objTable);
                }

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
        /// Saves an order header and then its detail under one Transaccion, returning OK or the
        /// exception message after a rollback.
        /// </summary>
        public string ModificarOrdenCompra(DataTable dtOrdenCompra, DataTable dtOrdenCompraDet)
        {
            Transaccion = CrearTransaccion();

            try
            {
                
                Grabar(dtOrdenCompra);
                Grabar(dtOrdenCompraDet);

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
        /// Reads com_orden_pedidos with the TOP and Where rules of ObtenerOrdenCompra.
        /// </summary>
        public DataTable ObtenerOrdenPedido(string TOP, string Where)
        {
            string sql = "select " + TOP + " * from com_orden_pedidos with(nolock) ";
            if (!Where.Equals(""))
                sql = sql + " Where " + Where;

            DataTable dtOrden = new DataTable("com_orden_pedidos");
            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dtOrden);
            return dtOrden;
        }

        /// <summary>
        /// Reads com_detalle_ordenpedido with the TOP and Where rules of ObtenerOrdenCompra.
        /// </summary>
        public DataTable ObtenerOrdenPedidoDetalle(string TOP, string Where)
        {
            string sql = "select " + TOP + " * from com_detalle_ordenpedido with(nolock) ";
            if (!Where.Equals(""))
                sql = sql + " Where " + Where;
            DataTable dtOrdenDet = new DataTable("com_detalle_ordenpedido");
            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dtOrdenDet);
            return dtOrdenDet;
        }

        /// <summary>
        /// Same all-or-nothing header-then-detail save as ModificarOrdenCompra, applied to order
        /// requests.
        /// </summary>
        public string ModificarOrdenPedido(DataTable dtOrdenPedido, DataTable dtOrdenPedidoaDet)
        {
            Transaccion = CrearTransaccion();

            try
            {

                Grabar(dtOrdenPedido);
                Grabar(dtOrdenPedidoaDet);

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
        /// Returns the customer columns for rows that match Where. The text "WHERE " is added here,
        /// so Where is a bare predicate, and an empty one returns every customer.
        /// </summary>
        public DataTable ObtenerClientes(string Where)
        {
            string sql = "SELECT numero_idcliente,nombre_razon,nombre_comercial,numero_idcliente,tipo_idcliente FROM dbo.tbl_clientes (nolock) ";

            

            if (!Where.Equals(""))
                sql = sql + "WHERE " + Where;

            ComandoSelect = CrearComando(sql, CommandType.Text);
            DataTable dtClientes = new DataTable("TBL_CLIENTES");
            Recuperar(dtClientes);
            return dtClientes;
        }

        /// <summary>
        /// Joins addresses to country, zone and city names. Because four tables are joined, Where
        /// must qualify shared column names with the alias d, p, r or c. The id_zona and Estado
        /// columns are constants in the select list, not values read from the tables.
        /// </summary>
        public DataTable ObtenerDirecciones(string Where)
        {
            string sql = "SELECT id_direccion,numero_idcliente,777 AS id_zona,direccion, contacto AS contacto,num_fono3 AS telefono, p.Descripcion AS pais, r.descripcion AS region, c.descripcion AS ciudad, 'A' AS Estado,tipo_idcliente FROM dbo.tbl_direcciones d (nolock) INNER JOIN dbo.tbl_pais p (nolock) ON d.pais = p.IdPais INNER JOIN dbo.tbl_zona r (nolock) ON d.provincia = r.zona INNER JOIN dbo.tbl_ciudad c (nolock) ON d.ciudad = c.ciudad ";

            if (!Where.Equals(""))
                sql = sql + "WHERE " + Where;

            ComandoSelect = CrearComando(sql, CommandType.Text);
            DataTable dtClientes = new DataTable("TBL_DIRECCIONES");
            Recuperar(dtClientes);
            return dtClientes;
        }

        /// <summary>
        /// The procedure takes movimiento first, then the two dates, the series, the supplier id
        /// and the supplier name. The SQL text fixes that positional order, and the parameters are
        /// bound to the names used in it.
        /// </summary>
        public DataTable ObtenerPedidosFacturas(string fechadesde, string fechahasta, string movimiento, string seriefactura, string idproveedor, string nombreproveeedor)
        {
            string sql = "Execute RPT_PEDIDOSFACTURAS @movimiento," +
                            "@fechadesde," +
                            "@fechahasta," +
                            "@seriefactura," +
                            "@idproveedor," +
                            "@nombreproveeedor";

            ComandoSelect = CrearComando(sql, CommandType.Text);
            ComandoSelect.Parameters.Add(ParametroTexto("@movimiento", movimiento));
            ComandoSelect.Parameters.Add(ParametroTexto("@fechadesde", fechadesde));
            ComandoSelect.Parameters.Add(ParametroTexto("@fechahasta", fechahasta));
            ComandoSelect.Parameters.Add(ParametroTexto("@seriefactura", seriefactura));
            ComandoSelect.Parameters.Add(ParametroTexto("@idproveedor", idproveedor));
            ComandoSelect.Parameters.Add(ParametroTexto("@nombreproveeedor", nombreproveeedor));
            DataTable dtClientes = new DataTable("TBL_PEDFAC");
            Recuperar(dtClientes);
            return dtClientes;
        }

        /// <summary>
        /// TOP 0 returns no rows, only the column layout of CashManagement..CM_LOG. Callers get an
        /// empty table shaped for GrabarLog. On error the table is returned as it stood.
        /// </summary>
        public DataTable ObtenerEstrLog()
        {
            DataTable TBL_CMLog = new DataTable("CM_LOG");
            try
            {
                string sql = "";

                sql = "SELECT TOP 0 * FROM CashManagement..CM_LOG with (nolock)";
                ComandoSelect = CrearComando(sql, CommandType.Text);
                Recuperar(TBL_CMLog);
                return TBL_CMLog;
            }
            catch (Exception ex)
            {
                Exception blankException = new Exception(ex.Message);
                return TBL_CMLog;
            }
        }

        /// <summary>
        /// Saves the first table of the DataSet as CashManagement..CM_LOG under one Transaccion.
        /// </summary>
        public string GrabarLog(DataSet dsCMLog)
        {
            Transaccion = CrearTransaccion();
            try
            {
                // A copy is renamed so the caller's DataSet keeps its own table name. Tables[0]
                // must exist; otherwise the exception rolls back and its message is returned.
                DataTable swLog = dsCMLog.Tables[0].Copy();
                swLog.TableName = "CashManagement..CM_LOG";
                Grabar(swLog);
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
        /// Runs LG_modificarTabla once for each pair (listaxml[i], listatablas[i]) inside one
        /// Transaccion. Blank XML entries are skipped without reading the matching table name. The
        /// first result other than OK rolls back and is returned; if all pass, the last result is
        /// returned after the commit.
        /// </summary>
        public string modificar_procedimiento(List<string> listaxml, List<string> listatablas)
        {
            string strSQL = "", strSQL2 = "";
            Transaccion = CrearTransaccion();
            try
            {
                // INICIALIZADO is what the method returns when the list is empty or every XML
                // entry is blank.
                Object objRetCode = "INICIALIZADO";
                strSQL = "EXECUTE LG_modificarTabla @xml1,@tabla1";
                string sqlModXML = "";
                string sqlModTablas = "";
                string strSQLTemporal = strSQL;

                for (int i = 0; i < listaxml.Count; i++)
                {
                    strSQL = strSQLTemporal;
                    sqlModXML = listaxml[i];
                    if (!sqlModXML.Trim().Equals(""))
                    {
                        // listatablas must have an entry at every index whose XML is not blank;
                        // otherwise ArgumentOutOfRangeException rolls back and is returned.
                        sqlModTablas = listatablas[i];
                        // strSQL2 keeps the table being processed so the catch can put its name in
                        // front of the error.
                        strSQL2 = sqlModTablas;
                        IDbCommand comando = CrearComando(strSQL, CommandType.Text);
                        comando.Parameters.Add(ParametroTexto("@xml1", sqlModXML));
                        comando.Parameters.Add(ParametroTexto("@tabla1", sqlModTablas));
                        // The scalar result of the procedure is compared with OK after ToString.
                        objRetCode = EjecutarEscalar(comando);
                        if (!objRetCode.ToString().Equals("OK"))
                        {
                            Transaccion.Rollback();
                            return objRetCode.ToString();
                        }
                    }
                }
                Transaccion.Commit();
                return objRetCode.ToString();
            }
            catch (Exception ex)
            {
                if (Transaccion != null)
                    Transaccion.Rollback();
                // Returns the last table name attempted, a dash and the message. strSQL2 is empty
                // when the failure happened before the first non-blank entry.
                return strSQL2 + "-" + ex.Message;
            }
        }
       
        /// <summary>
        /// Unfiltered read of every row in tbl_UbicacionesCortes.
        /// </summary>
        public DataTable ObtenerUbicacionCorte()
        {
            string sql = "select  * from tbl_UbicacionesCortes with(nolock) ";
            DataTable dtTras = new DataTable("tbl_UbicacionesCortes");
            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dtTras);
            return dtTras;
        }
        
        /// <summary>
        /// Unfiltered read of every row in PL_PAR_UbicacionesCortesPedidos, active or not.
        /// </summary>
        public DataTable ObtenerUbicacionCortePedidos()
        {
            string sql = "select  * from [dbo].[PL_PAR_UbicacionesCortesPedidos] with(nolock) ";
            DataTable dtTras = new DataTable("PL_PAR_UbicacionesCortesPedidos");
            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dtTras);
            return dtTras;
        }

        /// <summary>
        /// For ACTIVO rows, returns pasillo and the start and end shelves with trailing spaces
        /// removed, plus imprimir renamed to impreso. Callers receive the column names inic1 and
        /// finc1.
        /// </summary>
        public DataTable UbicacionCorte_Procesadas()
        {
            string strsql = "SELECT rtrim(pasillo) as pasillo,rtrim(estanteini) AS inic1,rtrim(estantefin) AS finc1, imprimir as impreso FROM dbo.tbl_UbicacionesCortes WITH(NOLOCK) WHERE estado = 'ACTIVO'";
            DataTable dtTable = new DataTable("pasilloubicacion");
            ComandoSelect = CrearComando(strsql, CommandType.Text);
            Recuperar(dtTable);
            return dtTable;
        }
        
        /// <summary>
        /// Same projection as UbicacionCorte_Procesadas, over PL_PAR_UbicacionesCortesPedidos; the
        /// result table has the same name, pasilloubicacion.
        /// </summary>
        public DataTable UbicacionCortePedidos_Procesadas()
        {
            string strsql = "SELECT rtrim(pasillo) as pasillo,rtrim(estanteini) AS inic1,rtrim(estantefin) AS finc1, imprimir as impreso FROM [dbo].[PL_PAR_UbicacionesCortesPedidos] WITH(NOLOCK) WHERE estado = 'ACTIVO'";
            DataTable dtTable = new DataTable("pasilloubicacion");
            ComandoSelect = CrearComando(strsql, CommandType.Text);
            Recuperar(dtTable);
            return dtTable;
        }

        /// <summary>
        /// Returns a consumption order only when its ESTADO is DESPACHADO. The office comes from
        /// the cost-centre table in EasyContabilidad, matched on both oficina and sucursal, so an
        /// order whose cost centre has no office row returns nothing.
        /// </summary>
        public DataTable getOrdenConsumo(string orden)
        {
            string sql = @"SELECT oc.NUMERO_ORDEN, ofi.Oficina,ofi.Nombre,ofi.Direccion1 AS direccion,oc.ciudad,oc.zona, cajas, fundas, pacas
                                                                    FROM dbo.TBL_ORDENCONSUMO oc WITH(nolock) 
                                                                    INNER JOIN EasyContabilidad.dbo.CTCOSTO cc WITH(nolock) 
                                                                    ON oc.CENTRO_GESTION = cc.ctcosto 
                                                                    INNER JOIN dbo.Oficina ofi WITH(nolock) 
                                                                    ON cc.oficina = ofi.Oficina AND cc.sucursal = ofi.Sucursal
                                                                    where  oc.ESTADO = 'DESPACHADO' AND  NUMERO_ORDEN = @orden";

            DataTable dtTable = new DataTable("tbl_ordenconsumo");
            ComandoSelect = CrearComando(sql, CommandType.Text);
            ComandoSelect.Parameters.Add(ParametroTexto("@orden", orden));
            Recuperar(dtTable);
            return dtTable;
        }

        /// <summary>
        /// Counts the detail lines of a consumption order. COUNT always returns one row, so an
        /// order with no lines gives 0.
        /// </summary>
        public int NoItems(string Movimiento)
        {
            var sql = "SELECT COUNT(NUMERO_ORDEN) AS totalitem FROM dbo.TBL_ORDENCONSUMO_DETALLE WITH(NOLOCK) WHERE NUMERO_ORDEN = @Movimiento ";
            ComandoSelect = CrearComando(sql, CommandType.Text);
            ComandoSelect.Parameters.Add(ParametroTexto("@Movimiento", Movimiento));
            DataTable dtTempCorteDet = new DataTable("CONTROL_PED");
            Recuperar(dtTempCorteDet);
            return Convert.ToInt32(dtTempCorteDet.Rows[0]["totalitem"]);
        }
        
        /// <summary>
        /// Sums CANTIDAD_DESPACHADA over the order's lines. With no lines SUM is NULL, and
        /// Convert.ToInt32 on DBNull throws InvalidCastException to the caller.
        /// </summary>
        public int NoArticulos(string Movimiento)
        {
            var sql = "SELECT SUM(CANTIDAD_DESPACHADA) AS totalarticulos FROM dbo.TBL_ORDENCONSUMO_DETALLE WITH(NOLOCK) WHERE NUMERO_ORDEN = @Movimiento ";
            ComandoSelect = CrearComando(sql, CommandType.Text);
            ComandoSelect.Parameters.Add(ParametroTexto("@Movimiento", Movimiento));
            DataTable dtTempCorteDet = new DataTable("CONTROL_PED");
            Recuperar(dtTempCorteDet);
            return Convert.ToInt32(dtTempCorteDet.Rows[0]["totalarticulos"]);
        }

        /// <summary>
        /// Retries guide creation for a transfer that is already saved. It looks for the purchase
        /// order marked id_convenio 1, as GrabarTraspasoVirtual marks it, that has no guide with
        /// the same num_mov and motivo. If there is none, nothing is done and OK is returned.
        /// </summary>
        public string GenerarGuiaResmision(DataTable TrasCab, string DatosGuia, string xml_rsUNO, string xml_rsDOS)
        {
            try
            {
                DataTable dtOC = new DataTable("tbl_maestroguiaremision");
                // The LEFT JOIN with mg.Motivo IS NULL keeps only orders without a matching guide
                // row. The folio is inserted without quotes, so it must be numeric text.
                string sql = @"SELECT numero_orden_compra,o.tipo
                                                      FROM  dbo.tbl_ordencompra o (NOLOCK)
                                                      LEFT JOIN dbo.tbl_maestroguiaremision mg (NOLOCK) 
                                                      ON mg.num_mov = o.numero_orden_compra 
                                                      AND mg.Motivo = o.tipo
                                                      WHERE o.numero_orden_compra = " + TrasCab.Rows[0]["tr_fol"].ToString() +
                                                      @"  AND o.tipo = '" + TrasCab.Rows[0]["tr_tipomov"].ToString() + "' AND o.id_convenio = 1 AND mg.Motivo IS NULL ";

                ComandoSelect = CrearComando(sql, CommandType.Text);
                Recuperar(dtOC);
                
                if (dtOC.Rows.Count > 0)
                {
                    Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Antes de ingresar la guia de remision", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                    Object objRetCode = "";
                    string[] arrDatosGuia = DatosGuia.Split(new char[] { '|' });
                    string strServidorBD = arrDatosGuia[0];
                    string strSQL_Usuario = arrDatosGuia[1];
                    string strSQL_Password = arrDatosGuia[2];
                    string strUsuario = arrDatosGuia[3];
                    string strDB = arrDatosGuia[4];
                    string strSucursalOrigen = arrDatosGuia[5];
                    string strManejaInterface = arrDatosGuia[6];
                    string strInterface = arrDatosGuia[7];
                    string strSistemaNoIntefase = arrDatosGuia[8];
                    string strModulo = arrDatosGuia[9];
                    string mtg_auto_emision = arrDatosGuia[10];
                    string strMotivo = arrDatosGuia[11];
                    string strClase = arrDatosGuia[12];
                    DateTime fecha = DateTime.Now;
                    Registro_EventLog.MensajeLog.Mensaje("BODEGA", "No Traspaso:[" + TrasCab.Rows[0]["tr_fol"].ToString() + "] CM_EasyGestion_Inventar.cUtilitarios " + fecha.ToString("HH:mm:ss"), Registro_EventLog.MensajeLog.EventLogEntryType.Information);

                    var MiObjeto = Microsoft.VisualBasic.Interaction.CreateObject("CM_EasyGestion_Inventar.cUtilitarios", strClase);
                    objRetCode = Microsoft.VisualBasic.Interaction.CallByName(MiObjeto, "ZGrabarRecordsetServer", Microsoft.VisualBasic.CallType.Method, strServidorBD, strSQL_Usuario, strSQL_Password, strUsuario, strDB, "", "", strSucursalOrigen, "", "", "", "", "M", strManejaInterface, strInterface, strModulo, xml_rsUNO, "", "", mtg_auto_emision, xml_rsDOS, strMotivo, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", strSistemaNoIntefase);
                    TimeSpan Fin = DateTime.Now - fecha;
                    Registro_EventLog.MensajeLog.Mensaje("BODEGA", "No Traspaso:[" + TrasCab.Rows[0]["tr_fol"].ToString() + "] CM_EasyGestion_Inventar.cUtilitarios [" + objRetCode.ToString() + "] tiempo:" + Fin.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);

                    // Success uses the same 0001| test as the save methods; any other COM reply is
                    // passed back unchanged.
                    if (objRetCode.ToString().IndexOf("0001|") != -1)
                        return "OK";

                    return objRetCode.ToString();
                }
                return "OK";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Builds the same query text that getGuiasSinTransportista runs, but does not execute it.
        /// The two dates are placed between single quotes in the text.
        /// </summary>
        public string getSqlGuiasSinTransportista(string fechaInicio,string fechaFin)
        {
            // The batch has three steps that share session temp tables. First it selects guides of
            // motivo TA, TF, NT or NF with no carrier name, mtg_estado_sri other than A and an
            // envio state not starting with 002M. It then joins them to transfers and route sheets
            // newer than 30 days on the PLBODEGA linked server, and finally returns the second
            // temp table.
            string sql = "select m.num_mov,m.serie_factura,m.placa,m.Fecha_Emision " +
                        "into #tmpTraspaso " +
                        "from tbl_maestroguiaremision as m with(nolock) " +
                        "where m.Motivo in('TA','TF','NT','NF') and mtg_estado_sri<>'A' " +
                        "and m.Fecha_Emision between '" + fechaInicio + "'and'"+ fechaFin + "' " +
                        "and substring(mtg_estado_envio,1,4) <>'002M' " +
                        "and (m.NombreTransporte IS NULL OR m.NombreTransporte = '') " +
            "" +
                        "select tmp.serie_factura as serie_guiaremision,t.tr_fol as movimiento,tmp.Fecha_Emision,t.tr_fecem as fechaMovimiento, t.tr_tipomov as tipo, " +
                        "case " +
                            "when gd.g_cod is null then " +
                            "'SIN HOJA DE RUTA' " +
                            "else " +
                            "convert(varchar,gd.g_cod) " +
                            "end as HojaRuta, " +
                        "case " +
                            "when g.g_estado in('T','C') then " +
                            "'CERRADA' " +
                            "else " +
                            "'ABIERTA' " +
                            "end as estadoHojaRuta, " +
                        "case " +
                            "when tmp.placa<>'' then " +
                            "'CON DATOS DE CHOFER' " +
                            "ELSE " +
                            "'SIN DATOS DE CHOFER' " +
                            "end as TieneDatos, " +
                        "g.g_fecha as fechaCreacion,t.id_bodega as IdDestino " +
                        "into #tmpTraspasosHojaRuta " +
                        "from [PLBODEGA].tranporte.dbo.traspasocab as t with(nolock) " +
                        "inner join [PLBODEGA].tranporte.dbo.trst_guiadet as gd with(nolock) on t.tr_fol=gd.trst_mov and gd.trst_transaccion=t.tr_tipomov " +
                        "inner join [PLBODEGA].tranporte.dbo.trst_guia as g with(nolock) on g.g_cod=gd.g_cod " +
                        "and g_fecha > getdate()-30 " +
                        "inner join #tmpTraspaso as tmp on t.tr_fol=tmp.num_mov " +
            "" +
                        "select * from #tmpTraspasosHojaRuta";

            return sql;
        }

        /// <summary>
        /// Runs the same three-step batch with the dates as parameters. The CASE columns label each
        /// row with its route-sheet number, CERRADA when g_estado is T or C and ABIERTA otherwise,
        /// and whether a plate is recorded.
        /// </summary>
        public DataTable getGuiasSinTransportista(string fechaInicio, string fechaFin)
        {
            string sql =@"select m.num_mov,m.serie_factura,m.placa,m.Fecha_Emision
                        into #tmpTraspaso
                        from tbl_maestroguiaremision as m with(nolock)
                        where m.Motivo in('TA','TF','NT','NF') and mtg_estado_sri<>'A' 
                        and m.Fecha_Emision between @fechaInicio and @fechaFin
                        and substring(mtg_estado_envio,1,4) <>'002M' 
                        and (m.NombreTransporte IS NULL OR m.NombreTransporte = '')
            
                        select tmp.serie_factura as serie_guiaremision,t.tr_fol as movimiento,tmp.Fecha_Emision,t.tr_fecem as fechaMovimiento, t.tr_tipomov as tipo,
                        case
                            when gd.g_cod is null then
                            'SIN HOJA DE RUTA'
                            else
                            convert(varchar,gd.g_cod)
                            end as HojaRuta,
                        case
                            when g.g_estado in('T','C') then
                            'CERRADA'
                            else
                            'ABIERTA'
                            end as estadoHojaRuta,
                        case
                            when tmp.placa<>'' then
                            'CON DATOS DE CHOFER'
                            ELSE
                            'SIN DATOS DE CHOFER'
                            end as TieneDatos,
                        g.g_fecha as fechaCreacion,t.id_bodega as IdDestino
                        into #tmpTraspasosHojaRuta
                        from [PLBODEGA].tranporte.dbo.traspasocab as t with(nolock)
                        inner join [PLBODEGA].tranporte.dbo.trst_guiadet as gd with(nolock) on t.tr_fol=gd.trst_mov and gd.trst_transaccion=t.tr_tipomov
                        inner join [PLBODEGA].tranporte.dbo.trst_guia as g with(nolock) on g.g_cod=gd.g_cod
                        and g_fecha > getdate()-30
                        inner join #tmpTraspaso as tmp on t.tr_fol=tmp.num_mov
            
                        select * from #tmpTraspasosHojaRuta";
            
            DataTable dtGuiaremision = new DataTable("tbl_maestroguiaremision");
            ComandoSelect = CrearComando(sql, CommandType.Text);
            ComandoSelect.Parameters.Add(ParametroTexto("@fechaInicio", fechaInicio));
            ComandoSelect.Parameters.Add(ParametroTexto("@fechaFin", fechaFin));
            Recuperar(dtGuiaremision);
            return dtGuiaremision;
        }

        /// <summary>
        /// Copies carrier and destination data into existing guides inside one Transaccion: first
        /// the invoice guides of each order in dtPedidos, then the transfer guides in dtTraspasos.
        /// Every column named in the parameters must exist in the matching table. Any failure rolls
        /// back both loops and returns the message.
        /// </summary>
        public string actualizarInformacionGuias(DataTable dtPedidos, DataTable dtTraspasos, string numeroGuia)
        {
            Transaccion = CrearTransaccion();
            try
            {
                string sql = "";
                for(var i=0; i<dtPedidos.Rows.Count; i++)
                {
                    // Invoice guides are found through tbl_maestrofact.
                    // substring(serie_factura,5,15) drops the first four characters, so
                    // 001-002-000123 becomes 002-000123, and that value is compared with
                    // comentario2 for guides of motivo F.
                    sql = " update tbl_maestroguiaremision set " +
                            " NombreDestinatario2=@NombreDestinatario2" +
                            ", NombreTransporte=@NombreTransporte" +
                            ", IdTransporte=@IdTransporte" +
                            ", placa=@placa" +
                            ", Direccion_Matriz=@Direccion_Matriz" +
                            ", contribuyente_especial=@contribuyente_especial" +
                            ", razon_social=@razon_social" +
                            ", mtg_tipo_id_transportista=@mtg_tipo_id_transportista" +
                            ", Telefono_Matriz=@Telefono_Matriz" +
                            " where comentario2 in(select substring(m.serie_factura,5,15) from tbl_maestrofact as m where numeropedido=@pedido) and Motivo='F' ";

                    ComandoUpdate = CrearComando(sql, CommandType.Text);
                    ComandoUpdate.Parameters.Add(ParametroTexto("@NombreDestinatario2", dtPedidos.Rows[i]["NombreDestinatario2"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@NombreTransporte", dtPedidos.Rows[i]["NombreTransporte"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@IdTransporte", dtPedidos.Rows[i]["IdTransporte"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@placa", dtPedidos.Rows[i]["placa"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@Direccion_Matriz", dtPedidos.Rows[i]["Direccion_Matriz"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@contribuyente_especial", dtPedidos.Rows[i]["contribuyente_especial"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@razon_social", dtPedidos.Rows[i]["razon_social"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@mtg_tipo_id_transportista", dtPedidos.Rows[i]["mtg_tipo_id_transportista"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@Telefono_Matriz", dtPedidos.Rows[i]["Telefono_Matriz"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@pedido", dtPedidos.Rows[i]["pedido"].ToString()));
                    EjecutarNoQuery(ComandoUpdate);

                                       
                }

                for (var i = 0; i< dtTraspasos.Rows.Count; i++)
                {
                    // Transfer guides are matched exactly by num_mov and Motivo, taken from
                    // NumeroTraspaso and TipoTraspaso. They also receive the recipient name and
                    // id, which the invoice update leaves unchanged.
                    sql = " update tbl_maestroguiaremision set " +
                            " NombreDestinatario=@NombreDestinatario" +
                            ", NombreDestinatario2=@NombreDestinatario2" +
                            ", NumeroIdDestinatario=@NumeroIdDestinatario" +
                            ", NombreTransporte=@NombreTransporte" +
                            ", IdTransporte=@IdTransporte" +
                            ", placa=@placa" +
                            ", Direccion_Matriz=@Direccion_Matriz" +
                            ", Telefono_Matriz=@Telefono_Matriz" +
                            ", contribuyente_especial=@contribuyente_especial" +
                            ", razon_social=@razon_social" +
                            ", mtg_tipo_id_transportista=@mtg_tipo_id_transportista" +
                            " where num_mov=@NumeroTraspaso and Motivo=@TipoTraspaso";

                    ComandoUpdate = CrearComando(sql, CommandType.Text);
                    ComandoUpdate.Parameters.Add(ParametroTexto("@NombreDestinatario", dtTraspasos.Rows[i]["NombreDestinatario"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@NombreDestinatario2", dtTraspasos.Rows[i]["NombreDestinatario2"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@NumeroIdDestinatario", dtTraspasos.Rows[i]["NumeroIdDestinatario"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@NombreTransporte", dtTraspasos.Rows[i]["NombreTransporte"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@IdTransporte", dtTraspasos.Rows[i]["IdTransporte"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@placa", dtTraspasos.Rows[i]["placa"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@Direccion_Matriz", dtTraspasos.Rows[i]["Direccion_Matriz"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@Telefono_Matriz", dtTraspasos.Rows[i]["Telefono_Matriz"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@contribuyente_especial", dtTraspasos.Rows[i]["contribuyente_especial"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@razon_social", dtTraspasos.Rows[i]["razon_social"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@mtg_tipo_id_transportista", dtTraspasos.Rows[i]["mtg_tipo_id_transportista"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@NumeroTraspaso", dtTraspasos.Rows[i]["NumeroTraspaso"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@TipoTraspaso", dtTraspasos.Rows[i]["TipoTraspaso"].ToString()));
                    EjecutarNoQuery(ComandoUpdate);
                }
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
        /// Saves every table of the DataSet in index order and returns the still-open transaction
        /// for the caller to commit. On failure it logs, rolls back and returns null, so callers
        /// must check for null.
        /// </summary>
        public IDbTransaction GrabarTablas(DataSet dsTablas)
        {
            IDbTransaction transaccionLocal = CrearTransaccion();
            try
            {
                int i = 0;
                for (i = 0; i < dsTablas.Tables.Count; i++)
                {
                    Grabar(dsTablas.Tables[i]);
                }
                return transaccionLocal;
            }
            catch (Exception ex)
            {
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", ex.Message, Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                transaccionLocal.Rollback();
                return null;
            }
        }
        /// <summary>
        /// Lowers tbl_bodegaproducto.reservados for each row of dtDevolucionDet in warehouse
        /// bodegaOrigen, office 001 and branch 004. It returns the open transaction for the caller
        /// to commit, or null after a rollback.
        /// </summary>
        public IDbTransaction quitarReservadosArticulos(DataTable dtDevolucionDet, string bodegaOrigen)
        {
            IDbTransaction transaccionLocal = CrearTransaccion();
            try
            {
                int i;
                Int64 reservados = 0;
                Int64 stock = 0;
                Int64 valorPos = 0;
                string arrayCodigos = "";
                // Builds the quoted code list for valor_Pos_Articulos, for example 'A1','B2'. An
                // empty table leaves the list empty, the IN () query then fails and the method
                // returns null.
                for (i = 0; i < dtDevolucionDet.Rows.Count; i++)
                {
                    if (arrayCodigos == "")
                        arrayCodigos = "'" + dtDevolucionDet.Rows[i]["PR_COD"].ToString() + "'";
                    else
                        arrayCodigos = arrayCodigos + "," + "'" + dtDevolucionDet.Rows[i]["PR_COD"].ToString() + "'";
                }

                DataTable codigosPOS = valor_Pos_Articulos(arrayCodigos);
                // Keying the lookup table on codigo lets Rows.Find fetch each article's valor_POS.
                // A code missing from tbl_articulos makes Find return null, the next line throws,
                // and the whole call rolls back.
                codigosPOS.PrimaryKey = new DataColumn[] { codigosPOS.Columns["codigo"] };
                for (i = 0; i < dtDevolucionDet.Rows.Count; i++)
                {
                    DataRow dtRowTemporal = codigosPOS.Rows.Find(dtDevolucionDet.Rows[i]["PR_COD"].ToString());
                    valorPos = Int64.Parse(dtRowTemporal["valor_POS"].ToString());
                    reservados = Int64.Parse(dtDevolucionDet.Rows[i]["CANTIDAD"].ToString());
                    stock = Int64.Parse(dtDevolucionDet.Rows[i]["CANTIDADFRAC"].ToString());
                    // The unit amount is the loose units plus the packs times the pack size, so
                    // CANTIDAD 3, valor_POS 12 and CANTIDADFRAC 5 give 41.
                    stock = stock + (reservados * valorPos);
                    // The amount is written into the SQL text while the code and warehouse are
                    // parameters. Office 001 and branch 004 are fixed.
                    string sql = "update tbl_bodegaproducto set reservados=(reservados-" + stock.ToString() + ")  " +
                                    "WHERE codigo=@codigo AND oficina='001' AND sucursal='004'" +
                                    "AND idbodega=@idbodega";
                    ComandoUpdate = CrearComando(sql, CommandType.Text);
                    ComandoUpdate.Parameters.Add(ParametroTexto("@codigo", dtDevolucionDet.Rows[i]["PR_COD"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@idbodega", bodegaOrigen));
                    EjecutarNoQuery(ComandoUpdate);
                }
                return transaccionLocal;
            }
            catch (Exception ex)
            {
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", ex.Message, Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                transaccionLocal.Rollback();
                return null;
            }
        }
        /// <summary>
        /// Mirror of quitarReservadosArticulos: it adds the same unit amount to reservados instead
        /// of subtracting it, and likewise returns the open transaction or null.
        /// </summary>
        public IDbTransaction reservarArticulos(DataTable dtDevolucionDet, string bodegaOrigen)
        {
            IDbTransaction transaccionLocal = CrearTransaccion();
            try
            {
                int i;
                Int64 reservados = 0;
                Int64 stock = 0;
                Int64 valorPos = 0;

                string arrayCodigos = "";
                for (i = 0; i < dtDevolucionDet.Rows.Count; i++)
                {
                    if (arrayCodigos == "")
                        arrayCodigos = "'" + dtDevolucionDet.Rows[i]["PR_COD"].ToString() + "'";
                    else
                        arrayCodigos = arrayCodigos + "," + "'" + dtDevolucionDet.Rows[i]["PR_COD"].ToString() + "'";
                }

                DataTable codigosPOS = valor_Pos_Articulos(arrayCodigos);
                codigosPOS.PrimaryKey = new DataColumn[] { codigosPOS.Columns["codigo"] };

                for (i = 0; i < dtDevolucionDet.Rows.Count; i++)
                {
                    DataRow dtRowTemporal = codigosPOS.Rows.Find(dtDevolucionDet.Rows[i]["PR_COD"].ToString());
                    valorPos = Int64.Parse(dtRowTemporal["valor_POS"].ToString());
                    reservados = Int64.Parse(dtDevolucionDet.Rows[i]["CANTIDAD"].ToString());
                    stock = Int64.Parse(dtDevolucionDet.Rows[i]["CANTIDADFRAC"].ToString());
                    stock = stock + (reservados * valorPos);
                    string sql = "update tbl_bodegaproducto set reservados=(reservados+" + stock.ToString() + ")  " +
                                    "WHERE codigo=@codigo AND oficina='001' AND sucursal='004'" +
                                    "AND idbodega=@idbodega";
                    ComandoUpdate = CrearComando(sql, CommandType.Text);
                    ComandoUpdate.Parameters.Add(ParametroTexto("@codigo", dtDevolucionDet.Rows[i]["PR_COD"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@idbodega", bodegaOrigen));
                    EjecutarNoQuery(ComandoUpdate);
                }
                return transaccionLocal;
            }
            catch (Exception ex)
            {
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", ex.Message, Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                transaccionLocal.Rollback();
                return null;
            }
        }
        /// <summary>
        /// Same additions as reservarArticulos, but this variant commits its own transaction and
        /// returns OK or the exception message.
        /// </summary>
        public string reservarArticulos_Easy(DataTable dtDevolucionDet, string bodegaOrigen)
        {
            IDbTransaction transaccionLocal = CrearTransaccion();
            try
            {
                int i;
                Int64 reservados = 0;
                Int64 stock = 0;
                Int64 valorPos = 0;

                string arrayCodigos = "";
                for (i = 0; i < dtDevolucionDet.Rows.Count; i++)
                {
                    if (arrayCodigos == "")
                        arrayCodigos = "'" + dtDevolucionDet.Rows[i]["PR_COD"].ToString() + "'";
                    else
                        arrayCodigos = arrayCodigos + "," + "'" + dtDevolucionDet.Rows[i]["PR_COD"].ToString() + "'";
                }

                DataTable codigosPOS = valor_Pos_Articulos(arrayCodigos);
                codigosPOS.PrimaryKey = new DataColumn[] { codigosPOS.Columns["codigo"] };

                for (i = 0; i < dtDevolucionDet.Rows.Count; i++)
                {
                    DataRow dtRowTemporal = codigosPOS.Rows.Find(dtDevolucionDet.Rows[i]["PR_COD"].ToString());
                    valorPos = Int64.Parse(dtRowTemporal["valor_POS"].ToString());
                    reservados = Int64.Parse(dtDevolucionDet.Rows[i]["CANTIDAD"].ToString());
                    stock = Int64.Parse(dtDevolucionDet.Rows[i]["CANTIDADFRAC"].ToString());
                    stock = stock + (reservados * valorPos);
                    string sql = "update tbl_bodegaproducto set reservados=(reservados+" + stock.ToString() + ")  " +
                                    "WHERE codigo=@codigo AND oficina='001' AND sucursal='004'" +
                                    "AND idbodega=@idbodega";
                    ComandoUpdate = CrearComando(sql, CommandType.Text);
                    ComandoUpdate.Parameters.Add(ParametroTexto("@codigo", dtDevolucionDet.Rows[i]["PR_COD"].ToString()));
                    ComandoUpdate.Parameters.Add(ParametroTexto("@idbodega", bodegaOrigen));
                    EjecutarNoQuery(ComandoUpdate);
                }

                // The commit happens only after every row's update has run, so a failure on any
                // row undoes the earlier rows.
                transaccionLocal.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                transaccionLocal.Rollback();
                return ex.Message;
            }
        }
        /// <summary>
        /// For each row, reads reservados minus the same unit amount the reservation methods use,
        /// for that row's article only, without changing any data. Each result is read into
        /// dtStockBodegaProducto, and its first row is also copied into
        /// dtStockBodegaProducto_Total.
        /// </summary>
        public DataTable articulosReservados(DataTable dtDevolucionDet, string bodegaOrigen)
        {
            string sql = "";
            DataTable dtStockBodegaProducto = new DataTable();
            DataTable dtStockBodegaProducto_Total = new DataTable();

            dtStockBodegaProducto_Total.Columns.Add("CODIGO");
            dtStockBodegaProducto_Total.Columns.Add("RESERVADOS");

            int i;
            Int64 reservados = 0;
            Int64 stock = 0;
            Int64 valorPos = 0;

            string arrayCodigos = "";
            for (i = 0; i < dtDevolucionDet.Rows.Count; i++)
            {
                if (arrayCodigos == "")
                    arrayCodigos = "'" + dtDevolucionDet.Rows[i]["PR_COD"].ToString() + "'";
                else
                    arrayCodigos = arrayCodigos + "," + "'" + dtDevolucionDet.Rows[i]["PR_COD"].ToString() + "'";
            }

            DataTable codigosPOS = valor_Pos_Articulos(arrayCodigos);
            codigosPOS.PrimaryKey = new DataColumn[] { codigosPOS.Columns["codigo"] };

            for (i = 0; i < dtDevolucionDet.Rows.Count; i++)
            {
                DataRow dtRowTemporal = codigosPOS.Rows.Find(dtDevolucionDet.Rows[i]["PR_COD"].ToString());
                valorPos = Int64.Parse(dtRowTemporal["valor_POS"].ToString());
                reservados = Int64.Parse(dtDevolucionDet.Rows[i]["CANTIDAD"].ToString());
                stock = Int64.Parse(dtDevolucionDet.Rows[i]["CANTIDADFRAC"].ToString());
                stock = stock + (reservados * valorPos);
                // @codigo holds one code, so IN (@codigo) matches only that article.
                sql = "SELECT codigo,(reservados-" + stock.ToString() + ")as RESERVADOS  FROM dbo.tbl_bodegaproducto " +
                                    " WHERE  oficina='001' AND sucursal='004'" +
                                    "AND idbodega=@idbodega " +
                                    "AND codigo IN(@codigo)";

                ComandoSelect = CrearComando(sql, CommandType.Text);
                ComandoSelect.Parameters.Add(ParametroTexto("@idbodega", bodegaOrigen));
                ComandoSelect.Parameters.Add(ParametroTexto("@codigo", dtDevolucionDet.Rows[i]["PR_COD"].ToString()));
                Recuperar(dtStockBodegaProducto);
                if (dtStockBodegaProducto.Rows.Count > 0)
                {
                    dtStockBodegaProducto_Total.ImportRow(dtStockBodegaProducto.Rows[0]);
                }
            }

            return dtStockBodegaProducto;
        }
        /// <summary>
        /// Available stock of one article in one warehouse: existencias minus reservados when the
        /// warehouse's pbt_estado is A, and plain existencias otherwise. Because of the inner join
        /// with PL_PAR_TransferenciasBodegas, a warehouse not listed there gives no row, and the
        /// method then returns 0.
        /// </summary>
        public Int64 stockProducto(string codigoArticulo, string oficina, string sucursal, string idBodega)
        {
            string sql = "SELECT case when tb.pbt_estado='A' then (existencias-reservados) else" +
            "	existencias end as existencias  FROM dbo.tbl_bodegaproducto as bp with(nolock)  " +
            "	inner join PL_PAR_TransferenciasBodegas as tb with(nolock)  on tb.ptb_id_bodega=bp.idbodega  and  tb.ptb_id_oficina=bp.oficina   " +
            "	WHERE oficina=@oficina AND sucursal=@sucursal AND idbodega=@idBodega AND codigo IN(@codigoArticulo)";

            DataTable dtStock = new DataTable("tbl_Stock");
            ComandoSelect = CrearComando(sql, CommandType.Text);
            ComandoSelect.Parameters.Add(ParametroTexto("@oficina", oficina));
            ComandoSelect.Parameters.Add(ParametroTexto("@sucursal", sucursal));
            ComandoSelect.Parameters.Add(ParametroTexto("@idBodega", idBodega));
            ComandoSelect.Parameters.Add(ParametroTexto("@codigoArticulo", codigoArticulo));
            Recuperar(dtStock);
            if (dtStock.Rows.Count > 0)
            {
                return Int64.Parse(dtStock.Rows[0]["existencias"].ToString());
            }
            else
            {
                return 0;
            }

        }
        /// <summary>
        /// Pack size of one article, or 0 when the code is not in tbl_articulos.
        /// </summary>
        public Int64 valor_Pos_Articulo(string codigoArticulo)
        {
            string sql = "SELECT valor_POS FROM dbo.tbl_articulos AS a WITH(NOLOCK)WHERE a.codigo=@codigoArticulo";

            DataTable dtValorPos = new DataTable("tbl_ValorPos");
            ComandoSelect = CrearComando(sql, CommandType.Text);
            ComandoSelect.Parameters.Add(ParametroTexto("@codigoArticulo", codigoArticulo));
            Recuperar(dtValorPos);
            if (dtValorPos.Rows.Count > 0)
            {
                return Int64.Parse(dtValorPos.Rows[0]["valor_POS"].ToString());
            }
            else
            {
                return 0;
            }

        }
        /// <summary>
        /// Multi-article form of stockProducto. codigoArticulos is pasted inside IN ( ) and must
        /// already be a quoted, comma-separated list like the ones built in reservarArticulos.
        /// Returns CODIGO, IDBODEGA and existencias for each article found.
        /// </summary>
        public DataTable stockProductos(string codigoArticulos, string oficina, string sucursal, string idBodega)
        {
            string sql = " SELECT CODIGO,IDBODEGA, case when tb.pbt_estado='A' then (existencias-reservados) else" +
                " 	existencias end as existencias FROM dbo.tbl_bodegaproducto as bp with(nolock)  " +
                " 	inner join PL_PAR_TransferenciasBodegas as tb with(nolock)  on tb.ptb_id_bodega=bp.idbodega  and  tb.ptb_id_oficina=bp.oficina   " +
                " 	WHERE oficina=@oficina AND sucursal=@sucursal AND idbodega=@idBodega AND codigo IN(" + codigoArticulos + ")";

            DataTable dtValorPos = new DataTable("tbl_ValorPos");
            ComandoSelect = CrearComando(sql, CommandType.Text);
            ComandoSelect.Parameters.Add(ParametroTexto("@oficina", oficina));
            ComandoSelect.Parameters.Add(ParametroTexto("@sucursal", sucursal));
            ComandoSelect.Parameters.Add(ParametroTexto("@idBodega", idBodega));
            Recuperar(dtValorPos);
            return dtValorPos;

        }
        /// <summary>
        /// Returns codigo and valor_POS for a list that is already quoted, such as 'A1','B2'. The
        /// reservation methods key this table on codigo for Rows.Find.
        /// </summary>
        public DataTable valor_Pos_Articulos(string codigoArticulo)
        {
            string sql = "SELECT codigo, valor_POS FROM dbo.tbl_articulos AS a WITH(NOLOCK)WHERE a.codigo in(" + codigoArticulo + ")";

            DataTable dtValorPos = new DataTable("tbl_ValorPos");
            ComandoSelect = CrearComando(sql, CommandType.Text);
            Recuperar(dtValorPos);
            return dtValorPos;

        }

        /// <summary>
        /// numPedido is placed inside IN ( ), so it may be one number or a comma-separated list of
        /// numbers.
        /// </summary>
        public DataTable ObtenerPedido(string numPedido)
        {
            string sql = "select * from com_orden_pedidos (nolock) WHERE numero_ordenpedido in(" + numPedido + ")";

			DataTable dtPedidos = new DataTable("com_orden_pedidos");
			ComandoSelect = CrearComando(sql, CommandType.Text);
			Recuperar(dtPedidos);
			return dtPedidos;
		}

		/// <summary>
		/// Closes pending transfer and return records and saves the resulting movement, all under
		/// one Transaccion. Each row of dtGen_MovTrasDevCab is set to PROCESADO by its five key
		/// values. The kardex tables are saved next, then the header and detail when they have
		/// rows.
		/// </summary>
		public string GrabarTraspasoVirtual(DataTable TrasCab, DataTable TrasDet, DataTable dtGen_MovTrasDevCab, object[] Kardex)
        {
            Transaccion = CrearTransaccion();
            try
            {
                int i;
                string sql="";
				for (i = 0; i < dtGen_MovTrasDevCab.Rows.Count; i++)
				{
                    // The number is inserted without quotes and the text fields inside quotes, so
                    // mtc_numero_tras_dev must be numeric.
                    sql = "Update GEN_MovTraspasosDevoluciones_Cab set mtc_estado='PROCESADO' where mtc_numero_tras_dev=" + dtGen_MovTrasDevCab.Rows[i]["mtc_numero_tras_dev"].ToString() +
                                                                                        " and mtc_tipo_movimiento='" + dtGen_MovTrasDevCab.Rows[i]["mtc_tipo_movimiento"].ToString() + "'" +
                                                                                        " and mtc_oficina='" + dtGen_MovTrasDevCab.Rows[i]["mtc_oficina"].ToString() + "'" +
                                                                                        " and mtc_sucursal='" + dtGen_MovTrasDevCab.Rows[i]["mtc_sucursal"].ToString() + "'" +
                                                                                        " and mtc_destino='" + dtGen_MovTrasDevCab.Rows[i]["mtc_destino"].ToString() + "'";
					ComandoUpdate = CrearComando(sql, CommandType.Text);
					EjecutarNoQuery(ComandoUpdate);
				}
                foreach (Object objTable in Kardex)
                {
                    if(objTable != null)
                        Grabar((DataTable)objTable);
                }

                // Header and detail are optional here: empty tables are skipped, so a call may
                // only mark records as processed and save kardex.
                if (TrasCab.Rows.Count > 0)
                    Grabar(TrasCab);
                if (TrasDet.Rows.Count > 0)
                    Grabar(TrasDet);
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
        /// Top is placed directly before *, so it must be empty or end with a space, such as "TOP 5
        /// ". The keyword is added to Where, which follows the same empty and null rules as in
        /// ObtenerOrdenCompra.
        /// </summary>
        public DataTable obtenerTraspasoPendienteCab(string Top, string Where)
        {
            string sql = "SELECT " + Top +"* FROM GEN_MovTraspasosDevoluciones_Cab AS c WITH(NOLOCK) ";

            if (!Where.Equals(""))
                sql = sql + "Where " + Where;

            ComandoSelect = CrearComando(sql, CommandType.Text);
            DataTable dtTras = new DataTable("GEN_MovTraspasosDevoluciones_Cab");
            Recuperar(dtTras);
            return dtTras;
        }

		/// <summary>
		/// Detail counterpart of obtenerTraspasoPendienteCab, with the same Top and Where rules.
		/// </summary>
		public DataTable obtenerTraspasoPendienteDet(string Top, string Where)
		{
			string sql = "SELECT " + Top + "* FROM GEN_MovTraspasosDevoluciones_Det AS d with(NOLOCK) ";

			if (!Where.Equals(""))
				sql = sql + "Where " + Where;

			ComandoSelect = CrearComando(sql, CommandType.Text);
			DataTable dtTras = new DataTable("GEN_MovTraspasosDevoluciones_Det");
			Recuperar(dtTras);
			return dtTras;
		}

		/// <summary>
		/// Variant of the transfer save that also saves dtGenCab and dtGenDet and allows for
		/// quantities already invoiced. It first records whether tbl_TransferenciaBC_cab flags this
		/// folio with retira_matriz S, and whether any detail row is not fully invoiced. In SAP
		/// mode only an unflagged transfer with such a row is sent to the service; every other
		/// transfer is saved and given a guide without sending. Without SAP mode everything is
		/// saved, kardex included, as on the local route of the first overload but without the copy
		/// procedure.
		/// </summary>
		public string GrabarTraspasoVirtual(DataTable TrasCab, DataTable TrasDet, DataTable TraspasoOrg, object tblKardek, string DatosGuia, string xml_rsUNO, string xml_rsDOS, DataTable dtGenCab, DataTable dtGenDet)
		{
			try
			{
				Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Inicio del proceso de guardar GrabarTraspasoVirtual", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
				DateTime fecha = DateTime.Now;
				string sqlHomologacion = "select* FROM par.tbl_par_EjecucionEasyGestionEmpresarialSAP (nolock) where eje_sistema = 'FACTURACIONMATRIZ'";
				ComandoSelect = CrearComando(sqlHomologacion, CommandType.Text);
				DataTable dtHomologacion = new DataTable("par.tbl_par_EjecucionEasyGestionEmpresarialSAP");
				Recuperar(dtHomologacion);

				string sqlHomologacionBodegas = "select ofi_codigo_auxiliar FROM Oficina (nolock) where oficina = '" + TrasCab.Rows[0]["ID_BODEGA"].ToString() + "'";
				ComandoSelect = CrearComando(sqlHomologacionBodegas, CommandType.Text);
				DataTable dtHomologacionBodegas = new DataTable("OFICNASAP");
				Recuperar(dtHomologacionBodegas);

				string ErroresEnvio = "";
				string sqlDatosFinales_PorArticulo = "";
                string sqlDatosFinales_Detalle = "";
				foreach (DataRow dtRowDetalle in TrasDet.Rows)
					sqlDatosFinales_PorArticulo = sqlDatosFinales_PorArticulo + "'" + dtRowDetalle["pr_cod"].ToString() + "'" + ",";

				// As in the first overload, an empty TrasDet makes Substring throw and the catch
				// return the message.
				sqlDatosFinales_PorArticulo = sqlDatosFinales_PorArticulo.Substring(0, sqlDatosFinales_PorArticulo.Length - 1);
				sqlDatosFinales_Detalle = "select * from tbl_articulos (nolock) where codigo in (" + sqlDatosFinales_PorArticulo + ")";
				ComandoSelect = CrearComando(sqlDatosFinales_Detalle, CommandType.Text);
				DataTable DetalleTraspasoSAP = new DataTable("OFICNASAP");
				Recuperar(DetalleTraspasoSAP);

				string sqlRetiraMatriz="";
				// retiraMatriz becomes S when any transfer-request header linked to this folio
				// through its detail has tbcc_retira_matriz S.
				sqlRetiraMatriz = @"select *
                                        FROM [inv].[tbl_TransferenciaBC_cab] ppc WITH(NOLOCK)
                                         inner join [inv].[tbl_DetalleTransferenciaBC] bc(nolock) on ppc.tbcc_num_pedido = bc.dtbc_num_pedido
                                        WHERE tbcc_retira_matriz = 'S' and dtbc_tr_fol = '" + TrasCab.Rows[0]["TR_FOL"].ToString() + "' ";

				ComandoSelect = CrearComando(sqlRetiraMatriz, CommandType.Text);
				DataTable dtRetiraMatriz = new DataTable("tbl_RetiraMatriz");
				Recuperar(dtRetiraMatriz);

				string retiraMatriz="";
				string existeTodos="";
				string existeAlguno="";

				if (dtRetiraMatriz != null && dtRetiraMatriz.Rows.Count > 0)
				{
					retiraMatriz = "S";
				}
				else
				{
					retiraMatriz = "N";
				}

				// Detail rows are classified only when retiraMatriz is N. existeAlguno becomes S
				// if any row has no invoiced quantity or an invoiced quantity different from
				// TRD_CAND; rows (CAND 10, invoiced 10) and (CAND 5, invoiced 0) set it. With
				// retiraMatriz S it stays empty, which later sends the transfer to the
				// save-without-sending branch.
				if (retiraMatriz == "N")
				{
					foreach (DataRow dtRow in TrasDet.Rows)
					{
						int intod_cantidad_facturado = Convert.ToInt32(dtRow["od_cantidad_facturado"]);

						if (intod_cantidad_facturado > 0)
						{
							int intTRD_CAND = Convert.ToInt32(dtRow["TRD_CAND"]);
							if (intTRD_CAND == intod_cantidad_facturado)
							{
								existeTodos = "S";
							}
							else
							{
								existeAlguno = "S";
							}
						}
						else
						{
							existeAlguno = "S";
						}
					}
				}

				Boolean esEjecutarSAP = false;
				string tomarCantidad = "";
				if (dtHomologacion.Rows[0]["eje_ejecucion"].ToString() == "SAP")
				{
					esEjecutarSAP = true;
				}
				if (esEjecutarSAP)
				{                    
					// tr_es_pedido_facturado S makes the positions send only the uninvoiced
					// remainder, and later rewrites TRD_CANF before the detail is saved.
					if (TrasCab.Rows[0]["tr_es_pedido_facturado"].ToString() == "S")
					{
						tomarCantidad = "S";
					}

					// The service is called only for a transfer that is not flagged retira_matriz
					// and has at least one row not fully invoiced. Every other case in SAP mode
					// falls to the else branch, which saves and creates the guide without sending.
					if (retiraMatriz == "N" && existeAlguno == "S")
					{
						//Enviar Registro Pedido
						var I117Datos = new I117Datos
						{
							CentroSuministrados = "7000",
							CentroDistribucionItem = "7000",
							ClaseDocumento = "UB",
							FechaDocumento = Convert.ToDateTime(TrasCab.Rows[0]["TR_FECDES"]).ToString("yyyy-MM-dd"),
							FechaContabilizacion = Convert.ToDateTime(TrasCab.Rows[0]["TR_FECDES"]).ToString("yyyy-MM-dd"),
							GrupoCompras = "M01",
							OrganizacionCompras = "1000",
							Posicion = new List<PosicionPedido117>(),
							Sociedad = "1000",
							Texto = "TA-" + TrasCab.Rows[0]["tr_fol"].ToString()
						};


						var ListaPosiciones = new List<PosicionPedido117>();

						var x = 0;
						int PosicionItem = 1;

						// In this mode PosicionItem increases only when a position is added, so
						// the numbering has no gaps, unlike the plain mode below.
						if (tomarCantidad == "S")
						{
							foreach (DataRow detallePedido in TrasDet.Rows)
							{
								foreach (DataRow articuloPedido in DetalleTraspasoSAP.Rows)
								{
									if (detallePedido["PR_COD"].ToString() == articuloPedido["codigo"].ToString())
									{
										// Partly invoiced rows send only the remainder. When
										// TRD_CAND equals the invoiced quantity nothing is sent.
										// Otherwise x is TRD_CANF minus the invoiced quantity when
										// that is positive, and 0 when it is not. CAND 10,
										// invoiced 4 and CANF 7 send 3 packs, multiplied by
										// valor_pos.
										if (Convert.ToInt32(detallePedido["od_cantidad_facturado"]) > 0)
										{
											int intTRD_CAND = Convert.ToInt32(detallePedido["TRD_CAND"]);
											int intod_cantidad_facturado = Convert.ToInt32(detallePedido["od_cantidad_facturado"]);

											if (intTRD_CAND == intod_cantidad_facturado)
											{
												x = 0; //No aplica
											}
											if (intTRD_CAND != intod_cantidad_facturado)
											{
												int intTRD_CANF = Convert.ToInt32(detallePedido["TRD_CANF"]);
												int intod_cantidad_facturado2 = Convert.ToInt32(detallePedido["od_cantidad_facturado"]);

												if (intTRD_CANF > intod_cantidad_facturado2)
												{
													x = intTRD_CANF - intod_cantidad_facturado2;
												}

												if (intTRD_CANF < intod_cantidad_facturado2)
												{
													x = 0; //No aplica
												}
												if (intTRD_CANF == intod_cantidad_facturado2)
												{
													x = 0; //No aplica
												}
											}
											if (x > 0)
											{
												ListaPosiciones.Add(
													new PosicionPedido117
													{
														PosicionItem = PosicionItem,
														Material = detallePedido["PR_COD"].ToString(),
														Cantidad = x * Convert.ToInt16(articuloPedido["valor_pos"]),
														Centro = dtHomologacionBodegas.Rows[0]["ofi_codigo_auxiliar"].ToString(),
														AlmacenDestino = "0001",
														UnidadDeMedida = "UN",
														AlmacenOrigen = "0001",
														Lote = detallePedido["TRD_LOTE"].ToString(),
														Motivo = ""
													}
												);
												PosicionItem++;
											}
										}
										else
										{
											// Rows with nothing invoiced send their full TRD_CANF
											// times valor_pos, provided TRD_CANF is above zero.
											if (Convert.ToInt32(detallePedido["TRD_CANF"]) > 0)
											{
												ListaPosiciones.Add(
													new PosicionPedido117
													{
														PosicionItem = PosicionItem,
														Material = detallePedido["PR_COD"].ToString(),
														Cantidad = Convert.ToInt16(detallePedido["TRD_CANF"]) * Convert.ToInt16(articuloPedido["valor_pos"]),
														Centro = dtHomologacionBodegas.Rows[0]["ofi_codigo_auxiliar"].ToString(),
														AlmacenDestino = "0001",
														UnidadDeMedida = "UN",
														AlmacenOrigen = "0001",
														Lote = detallePedido["TRD_LOTE"].ToString(),
														Motivo = ""
													}
												);
												PosicionItem++;
											}
										}

									}
								}
							}
						}
						else
						{
                            // Plain mode, the same as the first overload: every matching article
                            // row becomes a position, and PosicionItem advances once per detail
                            // row, leaving gaps for unmatched codes.
                            foreach (DataRow detallePedido in TrasDet.Rows)
							{
								foreach (DataRow articuloPedido in DetalleTraspasoSAP.Rows)
								{
									if (detallePedido["PR_COD"].ToString() == articuloPedido["codigo"].ToString())
										ListaPosiciones.Add(
										new PosicionPedido117
										{
											PosicionItem = PosicionItem,
											Material = detallePedido["PR_COD"].ToString(),
											Cantidad = Convert.ToInt16(detallePedido["TRD_CANF"]) * Convert.ToInt16(articuloPedido["valor_pos"]),
											Centro = dtHomologacionBodegas.Rows[0]["ofi_codigo_auxiliar"].ToString(),
											AlmacenDestino = "0001",
											UnidadDeMedida = "UN",
											AlmacenOrigen = "0001",
											Lote = detallePedido["TRD_LOTE"].ToString(),
											Motivo = ""
										}
										);

								}
								PosicionItem++;
							}
						}


						I117Datos.Posicion = ListaPosiciones;

						I117Respuesta respuesta = null;

						using (ServicioConsumoSoapClient cliente = new ServicioConsumoSoapClient())
						{
							respuesta = cliente.GenerarRegistroPedidoTrasladosPedido(I117Datos);
						}

						string Errores = "";
						// The messages are joined here only for reference. Unlike the first
						// overload there is no already-registered shortcut, so Resultado alone
						// chooses the branch.
						if (respuesta.Mensajes != null && respuesta.Mensajes.Count != 0)
						{
							foreach (string ErroresGeT in respuesta.Mensajes)
							{
								Errores = Errores + "|" + ErroresGeT;
							}
						}

						// Accepted: after the tracking insert, a new Transaccion covers the stock
						// discount, header, detail, purchase order, pending records and the guide.
						if (respuesta.Resultado)
						{
							var sqlInsertarLog = "insert [sap].[tbl_LogSeguimientoTraspasosSAP] values(GETDATE(), 'TraspasosMatriz', " + TrasCab.Rows[0]["tr_fol"].ToString() + ", 'OK', 'OK')";
							ComandoSelect = CrearComando(sqlInsertarLog, CommandType.Text);
							DataTable dtInsertarLog = new DataTable("tbl_LogSeguimientoSAP");
							Recuperar(dtInsertarLog);

							Transaccion = CrearTransaccion();

							string sql_fecha = "select * from tbl_ordencompra (nolock) where numero_orden_compra = '" + TrasCab.Rows[0]["tr_fol"].ToString() + "'  and tipo = '" + TrasCab.Rows[0]["tr_tipomov"].ToString() + "'";
							ComandoSelect = CrearComando(sql_fecha, CommandType.Text);
							DataTable dtOC = new DataTable("tbl_ordencompra");
							Recuperar(dtOC);
							dtOC.PrimaryKey = new DataColumn[] { dtOC.Columns["compania"], dtOC.Columns["idbodega_org"], dtOC.Columns["numero_orden_compra"], dtOC.Columns["oficina_org"], dtOC.Columns["tipo"] };
							dtOC.Rows[0]["id_convenio"] = 1;
							dtOC.TableName = "tbl_ordencompra";

							TimeSpan vLapso = DateTime.Now - fecha;
							Registro_EventLog.MensajeLog.Mensaje("BODEGA", "antes de Grabar(dtOC) " + vLapso.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);

							// One UPDATE per detail row is concatenated into a single batch that
							// subtracts (TRD_CANF minus od_cantidad_facturado) times valor_pos
							// from existencias in warehouse 001. CANF 5, invoiced 2 and valor_pos
							// 12 subtract 36. The batch is sent through Recuperar.
							string strSQLDescuentoStock = "";
							foreach (DataRow dtRow in TrasDet.Rows)
							{
								strSQLDescuentoStock = strSQLDescuentoStock + @"UPDATE dbo.tbl_bodegaproducto 
	                                                    SET existencias = bp.existencias - ((" + dtRow["TRD_CANF"].ToString() + " - " + dtRow["od_cantidad_facturado"].ToString() + ") *ar.valor_pos) " +
									@"FROM dbo.tbl_bodegaproducto bp (nolock)
	                                                    INNER JOIN dbo.tbl_articulos ar (nolock) ON bp.codigo = ar.codigo 
	                                                    AND bp.idbodega = '001' AND bp.codigo = '" + dtRow["pr_cod"].ToString() + @"'
	                                                    WHERE ar.codigo ='" + dtRow["pr_cod"].ToString() + @"'
	                                                    AND idbodega = '001'
                                                    " + "\n";
							}

							ComandoSelect = CrearComando(strSQLDescuentoStock, CommandType.Text);
							DataTable dtMontosMaximos = new DataTable("tbl_bodegaproducto");
							Recuperar(dtMontosMaximos);

							fecha = DateTime.Now;
							Grabar(TrasCab);
							vLapso = DateTime.Now - fecha;
							Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(TrasCab) " + new DateTime(vLapso.Ticks).ToString("HH:mm:ss") + "-" + vLapso.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);

							// Before the save, rows with an invoiced quantity get TRD_CANF
							// rewritten. It becomes TRD_CAND when that equals the invoiced amount,
							// TRD_CANF when that exceeds the invoiced amount, and the invoiced
							// amount otherwise. CAND 10, invoiced 4 and CANF 2 give 4. Rows with
							// nothing invoiced keep their value.
							if (tomarCantidad == "S")
							{
								var cantidadx = 0;
								foreach (DataRow detallePedido in TrasDet.Rows)
								{
									int intod_cantidad_facturado = Convert.ToInt32(detallePedido["od_cantidad_facturado"]);

									if (intod_cantidad_facturado > 0)
									{
										int intTRD_CAND = Convert.ToInt32(detallePedido["TRD_CAND"]);
										int intod_cantidad_facturado2 = Convert.ToInt32(detallePedido["od_cantidad_facturado"]);

										if (intTRD_CAND == intod_cantidad_facturado2)
										{
											cantidadx = intTRD_CAND;
										}
										if (intTRD_CAND != intod_cantidad_facturado2)
										{
											int intTRD_CANF = Convert.ToInt32(detallePedido["TRD_CANF"]);
											int intod_cantidad_facturado3 = Convert.ToInt32(detallePedido["od_cantidad_facturado"]);

											if (intTRD_CANF > intod_cantidad_facturado3)
											{
												cantidadx = intTRD_CANF;
											}
											if (intTRD_CANF < intod_cantidad_facturado3)
											{
												cantidadx = intod_cantidad_facturado3;
											}
											if (intTRD_CANF == intod_cantidad_facturado3)
											{
												cantidadx = intod_cantidad_facturado3;
											}
										}

										// SetAdded only works on an Unchanged row, so
										// AcceptChanges runs first. The row ends in the Added
										// state with the new TRD_CANF as its only value.
										detallePedido["TRD_CANF"] = cantidadx;
										detallePedido.AcceptChanges();
										detallePedido.SetAdded();

									}
								}

								// Only rows whose packs plus loose units exceed zero are saved.
								// ToTable copies the visible rows into a new table, so TrasDet
								// keeps all of its rows. The RowFilter stays set on the caller's
								// TrasDet.DefaultView after the method returns.
								TrasDet.DefaultView.RowFilter = "(trd_canf + trd_canff) > 0 ";
								DataTable TrasDetTemp = TrasDet.DefaultView.ToTable();
								// The key columns tr_fol, tr_tipomov, TRD_CODL and ID_BODEGA_ORG
								// are declared on the copy before it goes to Grabar.
								TrasDetTemp.PrimaryKey = new DataColumn[] { TrasDetTemp.Columns["tr_fol"], TrasDetTemp.Columns["tr_tipomov"],
                                                                            TrasDetTemp.Columns["TRD_CODL"], TrasDetTemp.Columns["ID_BODEGA_ORG"] };
								fecha = DateTime.Now;
								Grabar(TrasDetTemp);
								vLapso = DateTime.Now - fecha;
								Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(TrasDet) " + new DateTime(vLapso.Ticks).ToString("HH:mm:ss") + "-" + vLapso.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
							}
							else
							{
								// Without tomarCantidad, the same filter and key are applied to
								// the unchanged detail.
								TrasDet.DefaultView.RowFilter = "(trd_canf + trd_canff) > 0 ";
								DataTable TrasDetTemp = TrasDet.DefaultView.ToTable();
								TrasDetTemp.PrimaryKey = new DataColumn[] { TrasDetTemp.Columns["tr_fol"], TrasDetTemp.Columns["tr_tipomov"],
                                                                            TrasDetTemp.Columns["TRD_CODL"], TrasDetTemp.Columns["ID_BODEGA_ORG"] };
								fecha = DateTime.Now;
								Grabar(TrasDetTemp);
								vLapso = DateTime.Now - fecha;
								Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(TrasDet) " + new DateTime(vLapso.Ticks).ToString("HH:mm:ss") + "-" + vLapso.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
							}

							fecha = DateTime.Now;
							Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(dtOC) " + fecha.ToString("HH:mm:ss"), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
							Grabar(dtOC);
							vLapso = DateTime.Now - fecha;
							Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(dtOC) " + new DateTime(vLapso.Ticks).ToString("HH:mm:ss") + "-" + vLapso.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);

							fecha = DateTime.Now;
							Registro_EventLog.MensajeLog.Mensaje("BODEGA", "GEN_MovTraspasosDevoluciones_Cab " + fecha.ToString("HH:mm:ss"), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
							// The pending transfer and return header and detail are saved after
							// the purchase order, inside the same transaction that the guide
							// result decides.
							Grabar(dtGenCab);
							vLapso = DateTime.Now - fecha;
							Registro_EventLog.MensajeLog.Mensaje("BODEGA", "GEN_MovTraspasosDevoluciones_Cab " + new DateTime(vLapso.Ticks).ToString("HH:mm:ss") + "-" + vLapso.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
							fecha = DateTime.Now;
							Registro_EventLog.MensajeLog.Mensaje("BODEGA", "GEN_MovTraspasosDevoluciones_Det " + fecha.ToString("HH:mm:ss"), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
							Grabar(dtGenDet);
							vLapso = DateTime.Now - fecha;
							Registro_EventLog.MensajeLog.Mensaje("BODEGA", "GEN_MovTraspasosDevoluciones_Det " + new DateTime(vLapso.Ticks).ToString("HH:mm:ss") + "-" + vLapso.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);

							Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Antes de ingresar la guia de remision", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
							Object objRetCode = "";
							string[] arrDatosGuia = DatosGuia.Split(new char[] { '|' });
							string strServidorBD = arrDatosGuia[0];
							string strSQL_Usuario = arrDatosGuia[1];
							string strSQL_Password = arrDatosGuia[2];
							string strUsuario = arrDatosGuia[3];
							string strDB = arrDatosGuia[4];
							string strSucursalOrigen = arrDatosGuia[5];
							string strManejaInterface = arrDatosGuia[6];
							string strInterface = arrDatosGuia[7];
							string strSistemaNoIntefase = arrDatosGuia[8];
							string strModulo = arrDatosGuia[9];
							string mtg_auto_emision = arrDatosGuia[10];
							string strMotivo = arrDatosGuia[11];
							string strClase = arrDatosGuia[12];
							fecha = DateTime.Now;
							Registro_EventLog.MensajeLog.Mensaje("BODEGA", "No Traspaso:[" + TrasCab.Rows[0]["tr_fol"].ToString() + "] CM_EasyGestion_Inventar.cUtilitarios " + fecha.ToString("HH:mm:ss"), Registro_EventLog.MensajeLog.EventLogEntryType.Information);

							//filtrar que el pedido no se repita guias sri2
							string sql = "select * from tbl_maestroguiaremision (nolock) where num_mov = '" + TrasCab.Rows[0]["tr_fol"].ToString() + "' ";
							// Same duplicate-guide check as the first overload: an existing guide
							// for this folio is reused as 00001|number.
							ComandoSelect = CrearComando(sql, CommandType.Text);
							DataTable dtMaestroGuiaRemision = new DataTable("tbl_maestroguiaremision");
							Recuperar(dtMaestroGuiaRemision);
							if (dtMaestroGuiaRemision != null && dtMaestroGuiaRemision.Rows.Count > 0)
							{
								Registro_EventLog.MensajeLog.Mensaje("BODEGA", "No Traspaso:[" + TrasCab.Rows[0]["tr_fol"].ToString() + "] Guia repetida ", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
								string vNumeroGuia = dtMaestroGuiaRemision.Rows[0]["NumeroGuiaRemision"].ToString();
								objRetCode = "00001" + "|" + vNumeroGuia;
							}
							else
							{
								var MiObjeto = Microsoft.VisualBasic.Interaction.CreateObject("CM_EasyGestion_Inventar.cUtilitarios", strClase);
								objRetCode = Microsoft.VisualBasic.Interaction.CallByName(MiObjeto, "ZGrabarRecordsetServer", Microsoft.VisualBasic.CallType.Method, strServidorBD, strSQL_Usuario, strSQL_Password, strUsuario, strDB, "", "", strSucursalOrigen, "", "", "", "", "M", strManejaInterface, strInterface, strModulo, xml_rsUNO, "", "", mtg_auto_emision, xml_rsDOS, strMotivo, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", strSistemaNoIntefase);
								TimeSpan Fin = DateTime.Now - fecha;
								Registro_EventLog.MensajeLog.Mensaje("BODEGA", "No Traspaso:[" + TrasCab.Rows[0]["tr_fol"].ToString() + "] JCM_EasyGestion_Inventar.cUtilitarios [" + objRetCode.ToString() + "] tiempo:" + Fin.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                            }

                            // A successful guide saves TraspasoOrg through LD_Traspasos and
                            // commits. A failure rolls back and logs ERROR ROLLBACK in a separate
                            // transaction.
                            if (objRetCode.ToString().IndexOf("0001|") != -1)
                            {
                                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Antes de Modificar en el PL", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                                LD_Traspasos objTraspaso = new LD_Traspasos("PLBODEGA", "BODCONPL");
                                objTraspaso.Grabar(TraspasoOrg);
                                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Realizo COMMIT de las tablas...", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                                Transaccion.Commit();

                                return "OK";
                            }
                            else
                            {
                                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Entro a realizar ROLLBACK... " + Transaccion.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                                if (Transaccion != null)
                                    Transaccion.Rollback();
                                Transaccion = CrearTransaccion();
                                string inserLog = "insert[sap].[tbl_LogSeguimientoSAP] values(GETDATE(), 'TraspasosMatriz', " + TrasCab.Rows[0]["tr_fol"].ToString() + ", '" + objRetCode.ToString() + "','ERROR ROLLBACK', 'ERROR')";
                                ComandoSelect = CrearComando(inserLog, CommandType.Text);
                                DataTable dtRespuesta = new DataTable("tbl_LogSeguimientoSAP");
                                Recuperar(dtRespuesta);
                                Transaccion.Commit();

                                return objRetCode.ToString();
                            }
                        }
						else
						{
							// Rejected: the logging follows the first overload, with the joined
							// messages kept in ErroresEnvio.
							if (respuesta.Mensajes != null && respuesta.Mensajes.Count != 0)
							{
								foreach (string ErroresGeT in respuesta.Mensajes)
								{
									ErroresEnvio = ErroresEnvio + "|" + ErroresGeT;
								}
							}
							else
								ErroresEnvio = ErroresEnvio + "|" + respuesta.Xml;

							try
							{
								Transaccion = CrearTransaccion();
								string inserLog = "insert[sap].[tbl_LogSeguimientoSAP] values(GETDATE(), 'TraspasosMatriz', " + TrasCab.Rows[0]["tr_fol"].ToString() + ", '" + ErroresEnvio + "','ERROR ENVIAR A SAP', 'ERROR')";
								ComandoSelect = CrearComando(inserLog, CommandType.Text);
								DataTable dtRespuesta = new DataTable("tbl_LogSeguimientoSAP");
								Recuperar(dtRespuesta);
								Transaccion.Commit();
							}
							catch
							{
								Transaccion = CrearTransaccion();
								string inserLog = "insert[sap].[tbl_LogSeguimientoSAP] values(GETDATE(), 'TraspasosMatriz', " + TrasCab.Rows[0]["tr_fol"].ToString() + ", '" + ErroresEnvio + "','ERROR EN TRY CATCH', 'ERROR')";
								ComandoSelect = CrearComando(inserLog, CommandType.Text);
								DataTable dtRespuesta = new DataTable("tbl_LogSeguimientoSAP");
								Recuperar(dtRespuesta);
								Transaccion.Commit();
							}
							return "Error respuesta SAP";
						}
					}
					else
					{
						// Save-without-sending branch in SAP mode. It applies the same stock
						// discount and saves as the accepted branch, except that TrasDet is saved
						// whole and unfiltered and no kardex table is saved.
						Transaccion = CrearTransaccion();
						DateTime fechaGV = DateTime.Now;
						string sql_fechaGV = "select * from tbl_ordencompra (nolock) where numero_orden_compra = '" + TrasCab.Rows[0]["tr_fol"].ToString() + "'  and tipo = '" + TrasCab.Rows[0]["tr_tipomov"].ToString() + "'";
						ComandoSelect = CrearComando(sql_fechaGV, CommandType.Text);
						DataTable dtOCGV = new DataTable("tbl_ordencompra");
						Recuperar(dtOCGV);
						dtOCGV.PrimaryKey = new DataColumn[] { dtOCGV.Columns["compania"], dtOCGV.Columns["idbodega_org"], dtOCGV.Columns["numero_orden_compra"], dtOCGV.Columns["oficina_org"], dtOCGV.Columns["tipo"] };
						dtOCGV.Rows[0]["id_convenio"] = 1;
						dtOCGV.TableName = "tbl_ordencompra";

						TimeSpan vLapsoGV = DateTime.Now - fecha;
						Registro_EventLog.MensajeLog.Mensaje("BODEGA", "antes de Grabar(dtOC) " + vLapsoGV.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);

						string strSQLDescuentoStockGV = "";
						foreach (DataRow dtRow in TrasDet.Rows)
						{
							strSQLDescuentoStockGV = strSQLDescuentoStockGV + @"UPDATE dbo.tbl_bodegaproducto 
	                                                    SET existencias = bp.existencias - ((" + dtRow["TRD_CANF"].ToString() + " - " + dtRow["od_cantidad_facturado"].ToString() + ") *ar.valor_pos) " +
								@"FROM dbo.tbl_bodegaproducto bp (nolock)
	                                                    INNER JOIN dbo.tbl_articulos ar (nolock) ON bp.codigo = ar.codigo 
	                                                    AND bp.idbodega = '001' AND bp.codigo = '" + dtRow["pr_cod"].ToString() + @"'
	                                                    WHERE ar.codigo ='" + dtRow["pr_cod"].ToString() + @"'
	                                                    AND idbodega = '001'
                                                    " + "\n";
						}

						ComandoSelect = CrearComando(strSQLDescuentoStockGV, CommandType.Text);
						DataTable dtMontosMaximosGV = new DataTable("tbl_bodegaproducto");
						Recuperar(dtMontosMaximosGV);

						fechaGV = DateTime.Now;
						Grabar(TrasCab);
						vLapsoGV = DateTime.Now - fechaGV;
						Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(TrasCab) " + new DateTime(vLapsoGV.Ticks).ToString("HH:mm:ss") + "-" + vLapsoGV.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
						fechaGV = DateTime.Now;
						Grabar(TrasDet);
						vLapsoGV = DateTime.Now - fechaGV;
						Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(TrasDet) " + new DateTime(vLapsoGV.Ticks).ToString("HH:mm:ss") + "-" + vLapsoGV.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
						fechaGV = DateTime.Now;
						Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(dtOC) " + fechaGV.ToString("HH:mm:ss"), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
						Grabar(dtOCGV);
						vLapsoGV = DateTime.Now - fechaGV;
						Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(dtOC) " + new DateTime(vLapsoGV.Ticks).ToString("HH:mm:ss") + "-" + vLapsoGV.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);

						fechaGV = DateTime.Now;
						Registro_EventLog.MensajeLog.Mensaje("BODEGA", "GEN_MovTraspasosDevoluciones_Cab " + fechaGV.ToString("HH:mm:ss"), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
						Grabar(dtGenCab);
						vLapsoGV = DateTime.Now - fechaGV;
						Registro_EventLog.MensajeLog.Mensaje("BODEGA", "GEN_MovTraspasosDevoluciones_Cab " + new DateTime(vLapsoGV.Ticks).ToString("HH:mm:ss") + "-" + vLapsoGV.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
						fechaGV = DateTime.Now;
						Registro_EventLog.MensajeLog.Mensaje("BODEGA", "GEN_MovTraspasosDevoluciones_Det " + fechaGV.ToString("HH:mm:ss"), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
						Grabar(dtGenDet);
						vLapsoGV = DateTime.Now - fechaGV;
						Registro_EventLog.MensajeLog.Mensaje("BODEGA", "GEN_MovTraspasosDevoluciones_Det " + new DateTime(vLapsoGV.Ticks).ToString("HH:mm:ss") + "-" + vLapsoGV.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);


						Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Antes de ingresar la guia de remision", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
						Object objRetCodeGV = "";
						string[] arrDatosGuiaGV = DatosGuia.Split(new char[] { '|' });
						string strServidorBDGV = arrDatosGuiaGV[0];
						string strSQL_UsuarioGV = arrDatosGuiaGV[1];
						string strSQL_PasswordGV = arrDatosGuiaGV[2];
						string strUsuarioGV = arrDatosGuiaGV[3];
						string strDBGV = arrDatosGuiaGV[4];
						string strSucursalOrigenGV = arrDatosGuiaGV[5];
						string strManejaInterfaceGV = arrDatosGuiaGV[6];
						string strInterfaceGV = arrDatosGuiaGV[7];
						string strSistemaNoIntefaseGV = arrDatosGuiaGV[8];
						string strModuloGV = arrDatosGuiaGV[9];
						string mtg_auto_emisionGV = arrDatosGuiaGV[10];
						string strMotivoGV = arrDatosGuiaGV[11];
						string strClaseGV = arrDatosGuiaGV[12];
						fechaGV = DateTime.Now;
						Registro_EventLog.MensajeLog.Mensaje("BODEGA", "No Traspaso:[" + TrasCab.Rows[0]["tr_fol"].ToString() + "] CM_EasyGestion_Inventar.cUtilitarios " + fechaGV.ToString("HH:mm:ss"), Registro_EventLog.MensajeLog.EventLogEntryType.Information);

						//filtrar que el pedido no se repita guias sri2
						string strsqlGV = "select * from tbl_maestroguiaremision (nolock) where num_mov = '" + TrasCab.Rows[0]["tr_fol"].ToString() + "' ";
						ComandoSelect = CrearComando(strsqlGV, CommandType.Text);
						DataTable dtMaestroGuiaRemisionGV = new DataTable("tbl_maestroguiaremision");
						Recuperar(dtMaestroGuiaRemisionGV);
						if (dtMaestroGuiaRemisionGV != null && dtMaestroGuiaRemisionGV.Rows.Count > 0)
						{
							Registro_EventLog.MensajeLog.Mensaje("BODEGA", "No Traspaso:[" + TrasCab.Rows[0]["tr_fol"].ToString() + "] Guia repetida ", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
							string vNumeroGuiaGV = dtMaestroGuiaRemisionGV.Rows[0]["NumeroGuiaRemision"].ToString();
							objRetCodeGV = "00001" + "|" + vNumeroGuiaGV;
						}
						else
						{
							var MiObjetoGV = Microsoft.VisualBasic.Interaction.CreateObject("CM_EasyGestion_Inventar.cUtilitarios", strClaseGV);
							objRetCodeGV = Microsoft.VisualBasic.Interaction.CallByName(MiObjetoGV, "ZGrabarRecordsetServer", Microsoft.VisualBasic.CallType.Method, strServidorBDGV, strSQL_UsuarioGV, strSQL_PasswordGV, strUsuarioGV, strDBGV, "", "", strSucursalOrigenGV, "", "", "", "", "M", strManejaInterfaceGV, strInterfaceGV, strModuloGV, xml_rsUNO, "", "", mtg_auto_emisionGV, xml_rsDOS, strMotivoGV, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", strSistemaNoIntefaseGV);
							TimeSpan Fin = DateTime.Now - fechaGV;
							Registro_EventLog.MensajeLog.Mensaje("BODEGA", "No Traspaso:[" + TrasCab.Rows[0]["tr_fol"].ToString() + "] JCM_EasyGestion_Inventar.cUtilitarios [" + objRetCodeGV.ToString() + "] tiempo:" + Fin.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
						}

						if (objRetCodeGV.ToString().IndexOf("0001|") != -1)
						{
							Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Antes de Modificar en el PL", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
							LD_Traspasos objTraspaso = new LD_Traspasos("PLBODEGA", "BODCONPL");
							objTraspaso.Grabar(TraspasoOrg);
							Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Realizo COMMIT de las tablas...", Registro_EventLog.MensajeLog.EventLogEntryType.Information);

							// On a successful guide this branch also sets vtc_numero_pedido_sap to
							// FACTURADO on the TA virtual header for the folio, inside the
							// transaction that is committed next.
							string sqlActualizarLogSAP = "update [dbo].[VIRT_TRASPASOCAB] set vtc_numero_pedido_sap = 'FACTURADO'  where TR_FOL = '" + TrasCab.Rows[0]["tr_fol"].ToString() + "' and TR_TIPOMOV = 'TA' ";
							ComandoSelect = CrearComando(sqlActualizarLogSAP, CommandType.Text);
							DataTable dtActualizarLogSAP = new DataTable("VIRT_TRASPASOCAB");
							Recuperar(dtActualizarLogSAP);

							Transaccion.Commit();

							return "OK";
						}
						else
						{
							Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Entro a realizar ROLLBACK... " + Transaccion.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
							if (Transaccion != null)
								Transaccion.Rollback();
							Transaccion = CrearTransaccion();
							string inserLog = "insert[sap].[tbl_LogSeguimientoSAP] values(GETDATE(), 'TraspasosMatriz', " + TrasCab.Rows[0]["tr_fol"].ToString() + ", '" + objRetCodeGV.ToString() + "','ERROR ROLLBACK', 'ERROR')";
							ComandoSelect = CrearComando(inserLog, CommandType.Text);
							DataTable dtRespuesta = new DataTable("tbl_LogSeguimientoSAP");
							Recuperar(dtRespuesta);
							Transaccion.Commit();

							return objRetCodeGV.ToString();
						}
					}
				}

                // Route taken when the execution mode is not SAP. It saves every kardex table
                // except tbl_articulos, renaming tbl_movinvent on the caller's table to
                // tbl_movinvent_tmp. It then saves the header, detail, purchase order and pending
                // records, and the guide result decides the commit.
                Transaccion = CrearTransaccion();
                DateTime fecha2 = DateTime.Now;

                string sql_fecha2 = "select * from tbl_ordencompra (nolock) where numero_orden_compra = '" + TrasCab.Rows[0]["tr_fol"].ToString() + "'  and tipo = '" + TrasCab.Rows[0]["tr_tipomov"].ToString() + "'";
                ComandoSelect = CrearComando(sql_fecha2, CommandType.Text);
                DataTable dtOC2 = new DataTable("tbl_ordencompra");
                Recuperar(dtOC2);
                dtOC2.PrimaryKey = new DataColumn[] { dtOC2.Columns["compania"], dtOC2.Columns["idbodega_org"], dtOC2.Columns["numero_orden_compra"], dtOC2.Columns["oficina_org"], dtOC2.Columns["tipo"] };
                dtOC2.Rows[0]["id_convenio"] = 1;
                dtOC2.TableName = "tbl_ordencompra";

                TimeSpan vLapso2 = DateTime.Now - fecha;
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "antes de Grabar(dtOC) " + vLapso2.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);

                Object[] dtTables2 = (Object[])tblKardek;
                foreach (Object objTable in dtTables2)
                {
                    if (objTable != null)
                    {
                        if (!((DataTable)objTable).TableName.ToLower().Equals("tbl_articulos"))
                        {
                            if (((DataTable)objTable).TableName.ToLower().Equals("tbl_movinvent"))
                                ((DataTable)objTable).TableName = "tbl_movinvent_tmp";
                            fecha2 = DateTime.Now;
                            Grabar((DataTable)objTable);
                            vLapso2 = DateTime.Now - fecha2;
                            Registro_EventLog.MensajeLog.Mensaje("BODEGA", ((DataTable)objTable).TableName + new DateTime(vLapso2.Ticks).ToString("HH:mm:ss") + "-" + vLapso2.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                        }
                    }
                }

                fecha2 = DateTime.Now;
                Grabar(TrasCab);
                vLapso2 = DateTime.Now - fecha2;
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(TrasCab) " + new DateTime(vLapso2.Ticks).ToString("HH:mm:ss") + "-" + vLapso2.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                fecha2 = DateTime.Now;
                Grabar(TrasDet);
                vLapso2 = DateTime.Now - fecha2;
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(TrasDet) " + new DateTime(vLapso2.Ticks).ToString("HH:mm:ss") + "-" + vLapso2.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                fecha2 = DateTime.Now;
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(dtOC) " + fecha2.ToString("HH:mm:ss"), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                Grabar(dtOC2);
                vLapso2 = DateTime.Now - fecha2;
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Grabar(dtOC) " + new DateTime(vLapso2.Ticks).ToString("HH:mm:ss") + "-" + vLapso2.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);

                fecha2 = DateTime.Now;
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "GEN_MovTraspasosDevoluciones_Cab " + fecha2.ToString("HH:mm:ss"), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                Grabar(dtGenCab);
                vLapso2 = DateTime.Now - fecha2;
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "GEN_MovTraspasosDevoluciones_Cab " + new DateTime(vLapso2.Ticks).ToString("HH:mm:ss") + "-" + vLapso2.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                fecha2 = DateTime.Now;
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "GEN_MovTraspasosDevoluciones_Det " + fecha2.ToString("HH:mm:ss"), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                Grabar(dtGenDet);
                vLapso2 = DateTime.Now - fecha2;
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "GEN_MovTraspasosDevoluciones_Det " + new DateTime(vLapso2.Ticks).ToString("HH:mm:ss") + "-" + vLapso2.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);


                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Antes de ingresar la guia de remision", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                Object objRetCode2 = "";
                string[] arrDatosGuia2 = DatosGuia.Split(new char[] { '|' });
                string strServidorBD2 = arrDatosGuia2[0];
                string strSQL_Usuario2 = arrDatosGuia2[1];
                string strSQL_Password2 = arrDatosGuia2[2];
                string strUsuario2 = arrDatosGuia2[3];
                string strDB2 = arrDatosGuia2[4];
                string strSucursalOrigen2 = arrDatosGuia2[5];
                string strManejaInterface2 = arrDatosGuia2[6];
                string strInterface2 = arrDatosGuia2[7];
                string strSistemaNoIntefase2 = arrDatosGuia2[8];
                string strModulo2 = arrDatosGuia2[9];
                string mtg_auto_emision2 = arrDatosGuia2[10];
                string strMotivo2 = arrDatosGuia2[11];
                string strClase2 = arrDatosGuia2[12];
                fecha2 = DateTime.Now;
                Registro_EventLog.MensajeLog.Mensaje("BODEGA", "No Traspaso:[" + TrasCab.Rows[0]["tr_fol"].ToString() + "] CM_EasyGestion_Inventar.cUtilitarios " + fecha2.ToString("HH:mm:ss"), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                string sql2 = "select * from tbl_maestroguiaremision (nolock) where num_mov = '" + TrasCab.Rows[0]["tr_fol"].ToString() + "' ";
                ComandoSelect = CrearComando(sql2, CommandType.Text);
                DataTable dtMaestroGuiaRemision2 = new DataTable("tbl_maestroguiaremision");
                Recuperar(dtMaestroGuiaRemision2);
                if (dtMaestroGuiaRemision2 != null && dtMaestroGuiaRemision2.Rows.Count > 0)
                {
                    Registro_EventLog.MensajeLog.Mensaje("BODEGA", "No Traspaso:[" + TrasCab.Rows[0]["tr_fol"].ToString() + "] Guia repetida ", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                    string vNumeroGuia = dtMaestroGuiaRemision2.Rows[0]["NumeroGuiaRemision"].ToString();
                    objRetCode2 = "00001" + "|" + vNumeroGuia;
                }
                else
                {
                    var MiObjeto = Microsoft.VisualBasic.Interaction.CreateObject("CM_EasyGestion_Inventar.cUtilitarios", strClase2);
                    objRetCode2 = Microsoft.VisualBasic.Interaction.CallByName(MiObjeto, "ZGrabarRecordsetServer", Microsoft.VisualBasic.CallType.Method, strServidorBD2, strSQL_Usuario2, strSQL_Password2, strUsuario2, strDB2, "", "", strSucursalOrigen2, "", "", "", "", "M", strManejaInterface2, strInterface2, strModulo2, xml_rsUNO, "", "", mtg_auto_emision2, xml_rsDOS, strMotivo2, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", strSistemaNoIntefase2);
                    TimeSpan Fin = DateTime.Now - fecha2;
                    Registro_EventLog.MensajeLog.Mensaje("BODEGA", "No Traspaso:[" + TrasCab.Rows[0]["tr_fol"].ToString() + "] JCM_EasyGestion_Inventar.cUtilitarios [" + objRetCode2.ToString() + "] tiempo:" + Fin.Milliseconds.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                }

                // As on the first overload's local route, a guide failure only rolls back and
                // returns the COM text; no tracking row is written.
                if (objRetCode2.ToString().IndexOf("0001|") != -1)
                {
                    Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Antes de Modificar en el PL", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                    LD_Traspasos objTraspaso = new LD_Traspasos("PLBODEGA", "BODCONPL");
                    objTraspaso.Grabar(TraspasoOrg);
                    Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Realizo COMMIT de las tablas...", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                    Transaccion.Commit();

                    return "OK";
                }
                else
                {
                    Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Entro a realizar ROLLBACK... " + Transaccion.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
                    if (Transaccion != null)
                        Transaccion.Rollback();

                    return objRetCode2.ToString();
                }
            }
			catch (Exception ex)
			{
				// Any exception rolls back Transaccion and returns the message. That includes a
				// missing configuration row or a DatosGuia with too few fields.
				Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Entro a realizar ROLLBACK por excepcion... " + Transaccion.ToString()  +  " | " + ex.Message, Registro_EventLog.MensajeLog.EventLogEntryType.Information);
				if (Transaccion != null)
					Transaccion.Rollback();
				return ex.Message;
			}
		}

		/// <summary>
		/// Same flow as the earlier GrabarTraspasoFarmacia, with two additions. The rows of
		/// dtGenCab and dtGenDet get the new folio in mtc_numero_tras_dev and are saved after the
		/// virtual tables, before the guide call. Each service position takes Centro from the query
		/// row's ofi_codigo_auxiliar instead of from the separate office lookup.
		/// </summary>
		public string GrabarTraspasoFarmacia(DataTable TrasVirCab, DataTable TrasVirDet, DataTable TrasCab, DataTable TrasDet, object tblKardek, string DatosGuia, string xml_rsUNO, string xml_rsDOS, DataTable dtGenCab, DataTable dtGenDet, string esSap)
		{
			Transaccion = CrearTransaccion();
			Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Antes de Modificar en el PL", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
			LD_Traspasos objTraspaso = new LD_Traspasos("PLBODEGA", "BODCONPL");
			LD_EASY objTraspasoEasy = new LD_EASY("PLBODEGA", "BODCONEASY");

			IDbTransaction transaccionLocal = objTraspaso.CrearTransaccion();
			try
			{
				string vRetorno = "";
				string vtipomov = TrasVirCab.Rows[0]["tr_tipomov"].ToString();
				string sqlSecuencia = "select * from contadores where nombretabla = 'traspasocab' and tipo = 'TF'";
				objTraspaso.ComandoSelect = objTraspaso.CrearComando(sqlSecuencia, CommandType.Text);
				DataTable dtContador = new DataTable("contadores");
				objTraspaso.Recuperar(dtContador);
				int fol = 0;
				int foltraspasoref = 0;
				if (dtContador.Rows.Count > 0)
				{
					string[] arrDatosGuia = DatosGuia.Split(new char[] { '|' });
					string strServidorBD = arrDatosGuia[0];
					string strSQL_Usuario = arrDatosGuia[1];
					string strSQL_Password = arrDatosGuia[2];
					string strUsuario = arrDatosGuia[3];
					string strDB = arrDatosGuia[4];
					string strSucursalOrigen = arrDatosGuia[5];
					string strManejaInterface = arrDatosGuia[6];
					string strInterface = arrDatosGuia[7];
					string strSistemaNoIntefase = arrDatosGuia[8];
					string strModulo = arrDatosGuia[9];
					string mtg_auto_emision = arrDatosGuia[10];
					string strMotivo = arrDatosGuia[11];
					string strClase = arrDatosGuia[12];

					Object[] dtTables = (Object[])tblKardek;

					foltraspasoref = Convert.ToInt32(((DataTable)dtTables[0]).Rows[0]["num_mov"]);
					fol = Convert.ToInt32(dtContador.Rows[0]["contador"]);
					dtContador.Rows[0]["contador"] = fol + 1;
					dtContador.AcceptChanges();
					dtContador.Rows[0].SetModified();
					dtContador.PrimaryKey = new DataColumn[] { dtContador.Columns["nombretabla"], dtContador.Columns["tipo"] };
					objTraspaso.Grabar(dtContador);

					string sqlDatosFinales = "SELECT * FROM dbo.Secuencia WITH(NOLOCK) WHERE estado_autorizacion = 'Activa' AND estado_secuencia = 'Activa' AND Oficina = '001' AND tipo_doc = 'M' ";
					objTraspasoEasy.ComandoSelect = CrearComando(sqlDatosFinales, CommandType.Text);
					DataTable dtSecuencia = new DataTable("secuencia");
					objTraspasoEasy.Recuperar(dtSecuencia);
					int iDigitos = Convert.ToInt32(dtSecuencia.Rows[0]["digitos_secuencia_SRI"]);
					string strSecuencia = arrDatosGuia[2] + "-" + (arrDatosGuia[3].PadLeft(3, '0') + "-" + fol.ToString().PadLeft(iDigitos, '0'));

					TrasCab.Rows[0]["tr_fol"] = fol;
					TrasCab.Rows[0]["NO_GUIA"] = strSecuencia;
					TrasCab.Rows[0]["ENVIO_POS"] = "P";
					TrasCab.Rows[0]["tr_folre"] = foltraspasoref;
					TrasVirCab.Rows[0]["tr_fol"] = fol;
					TrasVirCab.Rows[0]["NO_GUIA"] = strSecuencia;
					TrasVirCab.Rows[0]["tr_folre"] = foltraspasoref;
					((DataTable)dtTables[0]).Rows[0]["num_documento"] = fol;
					((DataTable)dtTables[0]).Rows[0]["tx_referencia"] = "REF. TRASPASO# " + fol.ToString();

					foreach (DataRow dtRowDetalle in TrasDet.Rows)
						dtRowDetalle["tr_fol"] = fol;

					foreach (DataRow dtRowDetalle in TrasVirDet.Rows)
						dtRowDetalle["tr_fol"] = fol;

					foreach (Object objTable in dtTables)
					{
						if (((DataTable)objTable).TableName.Equals("tbl_maestromovinvent"))
						{
							foreach (DataRow dtRow in ((DataTable)objTable).Rows)
							{
								dtRow["num_documento"] = fol;
								if (vtipomov.Equals("TF"))
									dtRow["tipo_documento"] = "F";
							}
						}
					}
					if (esSap == "OK")
					{
						foreach (Object objTable in dtTables)
						{
							if (!((DataTable)objTable).TableName.Equals("tbl_maestromovinvent") && !((DataTable)objTable).TableName.Equals("tbl_movinvent"))
							{
								if (objTable != null)
									Grabar((DataTable)objTable);
							}
						}
					}
					else
					{
						foreach (Object objTable in dtTables)
						{
							if (objTable != null)
								Grabar((DataTable)objTable);
						}
					}

					Grabar(TrasVirCab);
					Grabar(TrasVirDet);

					// Every pending header and detail row is stamped with the folio, so these
					// records point to the transfer that was just numbered.
					for (int iCab = 0; iCab < dtGenCab.Rows.Count; iCab++)
					{
						dtGenCab.Rows[iCab]["mtc_numero_tras_dev"] = fol;
					}

					for (int iDet = 0; iDet < dtGenDet.Rows.Count; iDet++)
					{
						dtGenDet.Rows[iDet]["mtc_numero_tras_dev"] = fol;
					}

					Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Antes de grabar GEN_MovTraspasosDevoluciones_Cab ", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
					// These rows are saved on this instance, so they follow Transaccion's commit
					// or rollback.
					Grabar(dtGenCab);
					Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Después de grabar GEN_MovTraspasosDevoluciones_Cab ", Registro_EventLog.MensajeLog.EventLogEntryType.Information);

					Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Antes de grabar GEN_MovTraspasosDevoluciones_Det ", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
					Grabar(dtGenDet);
					Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Después de grabar GEN_MovTraspasosDevoluciones_Det ", Registro_EventLog.MensajeLog.EventLogEntryType.Information);

					Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Antes de ingresar la guia de remision", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
					Object objRetCode = "";
					xml_rsUNO = xml_rsUNO.Replace("@Comentari2", strSecuencia);
					xml_rsUNO = xml_rsUNO.Replace("@num_mov", fol.ToString());
					Registro_EventLog.MensajeLog.Mensaje("BODEGA", "CM_EasyGestion_Inventar.cUtilitarios" + strClase, Registro_EventLog.MensajeLog.EventLogEntryType.Information);
					var MiObjeto = Microsoft.VisualBasic.Interaction.CreateObject("CM_EasyGestion_Inventar.cUtilitarios", strClase);
					Registro_EventLog.MensajeLog.Mensaje("BODEGA", "47Parametros" , Registro_EventLog.MensajeLog.EventLogEntryType.Information);
					// The argument list is the same as in the earlier farmacia overload, including
					// field 2 of DatosGuia in the eighth position.
					objRetCode = Microsoft.VisualBasic.Interaction.CallByName(MiObjeto, "ZGrabarRecordsetServer", Microsoft.VisualBasic.CallType.Method, strServidorBD, strSQL_Usuario, strSQL_Password, strUsuario, strDB, "", "", arrDatosGuia[2], "", "", "", "", "M", strManejaInterface, strInterface, strModulo, xml_rsUNO, "", "", mtg_auto_emision, xml_rsDOS, strMotivo, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", strSistemaNoIntefase);
					Registro_EventLog.MensajeLog.Mensaje("BODEGA", "46" + objRetCode.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
					Registro_EventLog.MensajeLog.Mensaje("BODEGA", "47Parametros" , Registro_EventLog.MensajeLog.EventLogEntryType.Information);

					if (objRetCode.ToString().IndexOf("0001|") != -1)
					{
						string Errores = "";
						if (esSap == "OK")
						{
							string sqlHomologacionBodegas = "select ofi_codigo_auxiliar FROM Oficina (nolock) where oficina = '" + TrasVirCab.Rows[0]["ID_BODEGA"].ToString() + "'";
							ComandoSelect = CrearComando(sqlHomologacionBodegas, CommandType.Text);
							DataTable dtHomologacionBodegas = new DataTable("OFICNASAP");
							Recuperar(dtHomologacionBodegas);
							string sqlHomologacionalmacen = "select id_almacen_sap FROM tbl_bodegas where idbodega = '" + TrasVirCab.Rows[0]["ID_BODEGA_ORG"].ToString() + "'";
							ComandoSelect = CrearComando(sqlHomologacionalmacen, CommandType.Text);
							DataTable dtHomologacionalmacen = new DataTable("ALMACENSAP");
							Recuperar(dtHomologacionalmacen);

							string sqlArticuloTraspaso = @"select vd.PR_COD,(vd.TRD_CANF * a.valor_pos)+(vd.TRD_CANFF) TRD_CANF,vd.TRD_CANF canP,o.ofi_codigo_auxiliar,isnull(dbo.[FN_PL_Lote](vd.PR_COD,vc.TR_FECEM),'')TRD_LOTE  
                                       from [dbo].VIRT_TRASPASODET vd (nolock)
                                       inner join tbl_articulos a (nolock) on vd.pr_cod = a.codigo
                                       inner join [dbo].VIRT_TRASPASOCAB vc (nolock) on vd.tr_fol = vc.tr_fol
                                       inner join Oficina o (nolock) on vc.id_bodega = o.oficina
                                       where vc.TR_FOL = '" + fol.ToString() + "' and vc.TR_TIPOMOV = 'TF'";


							ComandoSelect = CrearComando(sqlArticuloTraspaso, CommandType.Text);
							DataTable dtArticuloTraspaso = new DataTable("DetalleSap");
							Recuperar(dtArticuloTraspaso);

							objTraspaso.Grabar(TrasCab);
							objTraspaso.Grabar(TrasDet);
							Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Realizo COMMIT de las tablas...", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
							string sqlInsertarLog = "insert [sap].[tbl_LogSeguimientoTraspasosSAP] values(GETDATE(), 'TraspasosTableteados', " + fol.ToString() + ", '', '')";
							ComandoSelect = CrearComando(sqlInsertarLog, CommandType.Text);
							DataTable dtInsertarLog = new DataTable("tbl_LogSeguimientoTraspasosSAP");
							Recuperar(dtInsertarLog);

							Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Entro a SAP.", Registro_EventLog.MensajeLog.EventLogEntryType.Information);

							//Enviar Registro Pedido
							var I52DatosInt = new I52Datos
							{
								CentroDistribucion = new List<CentroDistribucion>
								{
									new CentroDistribucion
									{
										CentroDistribucionItem = "7000",
										Texto = "TF-" + fol.ToString()
									}

								},
								Articulos = new ArticulosPedido
								{
									ItemId = "",


									Cabecera = new CabeceraPedido
									{
										Sociedad = "1000",
										OrganizacionCompras = "1000",
										GrupoCompras = "M01",
										ClaseDocumento = "UB",
										CentroSuministrados = "7000",
										FechaDocumento = Convert.ToDateTime(TrasVirCab.Rows[0]["TR_FECDES"]).ToString("yyyy-MM-dd"),
										FechaContabilizacion = Convert.ToDateTime(TrasVirCab.Rows[0]["TR_FECDES"]).ToString("yyyy-MM-dd")
									}
								}
							};
							var ListaPosiciones = new List<PosicionPedido>();
							int b = 1;
							// Centro is read from each row's office code, which the article query
							// takes from the office of the virtual header's id_bodega.
							foreach (DataRow detallePedido in dtArticuloTraspaso.Rows)
							{

								ListaPosiciones.Add(
								   new PosicionPedido
								   {
									   PosicionItem = b,
									   Material = detallePedido["PR_COD"].ToString(),
									   Cantidad = Convert.ToInt16(detallePedido["TRD_CANF"]),
									   Centro = detallePedido["ofi_codigo_auxiliar"].ToString(),
									   AlmacenDestino = "0001",
									   UnidadDeMedida = "UN",
									   AlmacenOrigen = dtHomologacionalmacen.Rows[0]["id_almacen_sap"].ToString(),
									   Lote = detallePedido["TRD_LOTE"].ToString(),
									   Motivo = ""
								   }
							   );
								b++;
							}
							I52DatosInt.Articulos.Posicion = ListaPosiciones;
							I52Respuesta respuestaInt = null;
							using (ServicioConsumoSoapClient clienteInt = new ServicioConsumoSoapClient())
							{
								respuestaInt = clienteInt.RegistroPedidoTrasladosOrdenConsumo(I52DatosInt);
							}

							if (respuestaInt.Mensajes != null && respuestaInt.Mensajes.Count != 0)
							{
								foreach (string ErroresGeT in respuestaInt.Mensajes)
								{
									Errores = Errores + "|" + ErroresGeT;
								}
							}

							Registro_EventLog.MensajeLog.Mensaje("BODEGA", fol.ToString() + "|" + Errores, Registro_EventLog.MensajeLog.EventLogEntryType.Information);

							// The commit order and the follow-up tracking updates are the same as
							// in the earlier overload.
							if (respuestaInt.Resultado)
							{

								transaccionLocal.Commit();
								Transaccion.Commit();
								vRetorno = "OK";

								try
								{
									Transaccion = CrearTransaccion();
									Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Guardado Ok SAP", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
									string sqlUpdateLog = "update [sap].[tbl_LogSeguimientoTraspasosSAP] set lsp_estado = 'OK',lsp_respuesta = '" + respuestaInt.Numero_Pedido_SAP + "' where lsp_traspaso = " + fol.ToString();
									ComandoSelect = CrearComando(sqlUpdateLog, CommandType.Text);
									DataTable dtUpdateLog = new DataTable("tbl_LogSeguimientoTraspasosSAP");
									Recuperar(dtUpdateLog);
									string sqlActualizarLogSAP = dtHomologacionBodegas.Rows[0]["ofi_codigo_auxiliar"].ToString() + '|' + respuestaInt.Numero_Pedido_SAP;
									string sqlActualizarLogEasy = "update [dbo].[VIRT_TRASPASOCAB] set vtc_numero_pedido_sap = '" + sqlActualizarLogSAP + "'  where TR_FOL = '" + fol.ToString() + "' and TR_TIPOMOV = 'TF' ";
									ComandoSelect = CrearComando(sqlActualizarLogEasy, CommandType.Text);
									DataTable dtActualizarLogEazy = new DataTable("VIRT_TRASPASOCAB");
									Recuperar(dtActualizarLogEazy);
									Transaccion.Commit();
								}
								catch
								{
									Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Guardado Ok SAP CATCH", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
									string sqlUpdateLog = "update [sap].[tbl_LogSeguimientoTraspasosSAP] set lsp_estado = 'OK',lsp_respuesta = '" + respuestaInt.Numero_Pedido_SAP + "' where lsp_traspaso = " + fol.ToString();
									ComandoSelect = CrearComando(sqlUpdateLog, CommandType.Text);
									DataTable dtUpdateLog = new DataTable("tbl_LogSeguimientoTraspasosSAP");
									Recuperar(dtUpdateLog);
									string sqlActualizarLogSAP = dtHomologacionBodegas.Rows[0]["ofi_codigo_auxiliar"].ToString() + '|' + respuestaInt.Numero_Pedido_SAP;
									string sqlActualizarLogEasy = "update [dbo].[VIRT_TRASPASOCAB] set vtc_numero_pedido_sap = '" + sqlActualizarLogSAP + "'  where TR_FOL = '" + fol.ToString() + "' and TR_TIPOMOV = 'TF' ";
									ComandoSelect = CrearComando(sqlActualizarLogEasy, CommandType.Text);
									DataTable dtActualizarLogEazy = new DataTable("VIRT_TRASPASOCAB");
									Recuperar(dtActualizarLogEazy);
									Transaccion.Commit();
								}
							}
							else
							{
								// Same stock-unavailable rule: that message alone triggers the
								// rollback and the guide deletion, and any other rejection commits
								// and returns OK|folio.
								if (Errores.Contains("|Stock no disponible en material"))
								{
									try
									{
										if (Transaccion != null)
										{
											Transaccion.Rollback();
											transaccionLocal.Rollback();
										}
										Registro_EventLog.MensajeLog.Mensaje("BODEGA", fol.ToString() + "ROLLBACK" + Errores, Registro_EventLog.MensajeLog.EventLogEntryType.Information);
										Transaccion = CrearTransaccion();
										string strSQLEliminarDetalle = "DELETE md FROM [dbo].[tbl_maestroguiaremision] as mg inner JOIN [dbo].[tbl_detalleguiaremision] as md ON md.numeroguiaremision = mg.numeroguiaremision WHERE mg.num_mov = " + fol.ToString() + " and mg.Motivo = 'TF'";
										ComandoSelect = CrearComando(strSQLEliminarDetalle, CommandType.Text);
										DataTable dtDetallerMaestro = new DataTable("[dbo].[tbl_detalleguiaremision]");
										Recuperar(dtDetallerMaestro);
										string strSQLEliminarMaestro = "delete [dbo].[tbl_maestroguiaremision] where num_mov = " + fol.ToString();
										ComandoSelect = CrearComando(strSQLEliminarMaestro, CommandType.Text);
										DataTable dtMaestro = new DataTable("[dbo].[tbl_maestroguiaremision]");
										Recuperar(dtMaestro);
										Transaccion.Commit();
									}
									catch
									{
										if (Transaccion != null)
										{
											Transaccion.Rollback();
											transaccionLocal.Rollback();
										}

										Registro_EventLog.MensajeLog.Mensaje("BODEGA", fol.ToString() + "ROLLBACK" + Errores, Registro_EventLog.MensajeLog.EventLogEntryType.Information);
										Transaccion = CrearTransaccion();
										string strSQLEliminarDetalle = "DELETE md FROM [dbo].[tbl_maestroguiaremision] as mg inner JOIN [dbo].[tbl_detalleguiaremision] as md ON md.numeroguiaremision = mg.numeroguiaremision WHERE mg.num_mov = " + fol.ToString() + " and mg.Motivo = 'TF'";
										ComandoSelect = CrearComando(strSQLEliminarDetalle, CommandType.Text);
										DataTable dtDetallerMaestro = new DataTable("[dbo].[tbl_detalleguiaremision]");
										Recuperar(dtDetallerMaestro);
										string strSQLEliminarMaestro = "delete [dbo].[tbl_maestroguiaremision] where num_mov = " + fol.ToString();
										ComandoSelect = CrearComando(strSQLEliminarMaestro, CommandType.Text);
										DataTable dtMaestro = new DataTable("[dbo].[tbl_maestroguiaremision]");
										Recuperar(dtMaestro);
										Transaccion.Commit();
									}

									vRetorno = "NO";
								}
								else
								{
                                    transaccionLocal.Commit();
                                    Transaccion.Commit();
                                    vRetorno = "OK";
                                }
							}

							if(vRetorno == "OK")
							{
								return "OK" + "|" + fol.ToString();
							}
							else
							{
								return "Error respuesta SAP" + "|" + Errores;
							}
						}
						objTraspaso.Grabar(TrasCab);
						objTraspaso.Grabar(TrasDet);
						Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Realizo COMMIT de las tablas...", Registro_EventLog.MensajeLog.EventLogEntryType.Information);
						transaccionLocal.Commit();
						Transaccion.Commit();

						return "OK"  + "|" + fol.ToString();
					}
					else
					{
						Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Entro a realizar ROLLBACK... " + Transaccion.ToString(), Registro_EventLog.MensajeLog.EventLogEntryType.Information);
						if (Transaccion != null)
						{
							Transaccion.Rollback();
							transaccionLocal.Rollback();
						}
						return objRetCode.ToString();
					}

				}

				// Reached when no TF counter row exists.
				if (Transaccion != null)
				{
					Transaccion.Rollback();
					transaccionLocal.Rollback();
				}
				return "No se ha encontrado un secuencial para etse documento...";
			}
			catch (Exception ex)
			{
				Registro_EventLog.MensajeLog.Mensaje("BODEGA", "Entro a realizar ROLLBACK por excepcion... " + Transaccion.ToString() + " | " + ex.Message, Registro_EventLog.MensajeLog.EventLogEntryType.Information);
				if (Transaccion != null)
					Transaccion.Rollback();
				if (transaccionLocal != null)
					transaccionLocal.Rollback();
				return ex.Message;
			}
		}

		/// <summary>
		/// Lists the files directly inside rootCompleted, creating the folder first if it does not
		/// exist. Returns null when the folder has no files; otherwise it returns
		/// name|last-write-time entries joined with &amp;.
		/// </summary>
		public string archivossistemas(string rootCompleted)
		{
			string root = rootCompleted;
			// Comprobar si el directorio existe.
			if (!System.IO.Directory.Exists(root))
				System.IO.Directory.CreateDirectory(root);

			// Para obtener todos los archivos de una carpeta en C#.
			string[] archivos = System.IO.Directory.GetFiles(root);
			if (archivos.Length == 0)
			{
				return null;
			}
			else
			{
				//Usar informacion de archivos para devolver...
				string[] stringArchivos = new string[archivos.Length];

				for (int idx = 0; idx < archivos.Length; idx++)
				{
					System.IO.FileInfo fileInfo = new System.IO.FileInfo(archivos[idx]);
					// The time format is yyyy/MM/dd HH:mm with the seconds written as a literal
					// 00, so files written within the same minute show the same time. In a .NET
					// format string, / and : are replaced by the culture's date and time
					// separators.
					stringArchivos[idx] = fileInfo.Name + "|" + fileInfo.LastWriteTime.ToString("yyyy/MM/dd HH:mm:00");
				}

				string strRetorno = "";
				// Joins the entries with & and no trailing separator, giving
				// name1|time1&name2|time2 for two files.
				for (int idx = 0; idx < stringArchivos.Length; idx++)
				{
					if (strRetorno == "")
						strRetorno = stringArchivos[idx];
					else
						strRetorno = strRetorno + "&" + stringArchivos[idx];
				}
				return strRetorno;
			}
		}

		/// <summary>
		/// Reads the offices flagged migrada 1 from the bdgeneral database on the COMISIONES linked
		/// server, together with their branch code and name.
		/// </summary>
		public DataTable guiasm_ObtenerOficinas()
		{
			string sql = @" SELECT os.oficina,o.CODIGO_SUCURSAL,o.NOMBRE FROM COMISIONES.bdgeneral.dbo.OFICINA_IP_SERVER AS os WITH(NOLOCK) 
                            INNER JOIN COMISIONES.bdgeneral.dbo.OFICINAS AS o ON os.oficina=o.CODIGO_OFICINA
                            WHERE os.migrada=1 ";
			ComandoSelect = CrearComando(sql, CommandType.Text);
			DataTable dtOficina = new DataTable("OFICINAS");
			Recuperar(dtOficina);
			return dtOficina;
		}

		/// <summary>
		/// sucursales is placed inside IN ( ) as given, so it must already be a list of values in
		/// SQL syntax.
		/// </summary>
		public DataTable guiasm_ObtenerSucursales(string sucursales)
		{

			string sql = "SELECT * FROM dbo.Sucursal AS s WITH(NOLOCK) WHERE s.Sucursal in (" + sucursales + ")";
			ComandoSelect = CrearComando(sql, CommandType.Text);
			DataTable dtSucursal = new DataTable("Sucursal");
			Recuperar(dtSucursal);
			return dtSucursal;
		}

		/// <summary>
		/// Returns the cost centres with estado A for the offices in oficinas, which is placed
		/// inside IN ( ) as given.
		/// </summary>
		public DataTable guiasm_ObtenerCentroCostos(string oficinas)
		{
			string sql = "SELECT * FROM EasyContabilidad.dbo.CTCOSTO AS c WITH(NOLOCK)  WHERE c.oficina IN(" + oficinas + ") and estado='A'";
			ComandoSelect = CrearComando(sql, CommandType.Text);
			DataTable dtCTCOSTO = new DataTable("CTCOSTO");
			Recuperar(dtCTCOSTO);
			return dtCTCOSTO;
		}

		/// <summary>
		/// Cancels a movement by its type inside a local transaction, which it returns uncommitted.
		/// TF and TA mark the purchase order ANULADO, P sets estado_pedido to N on the order
		/// request, and OCI marks the consumption order ANULADO. Any other type runs nothing and
		/// still returns the open transaction.
		/// </summary>
		public IDbTransaction anularTraspasoPedido(string movimiento, string tipo)
		{
			IDbTransaction transaccionLocal = CrearTransaccion();
			try
			{
				string sql;
				switch (tipo)
				{
					case "TF":
					case "TA":
						sql = @"update [dbo].[tbl_ordencompra] set estado='ANULADO' where tipo=@tipo and numero_orden_compra=@movimiento";
						ComandoUpdate = CrearComando(sql, CommandType.Text);
						ComandoUpdate.Parameters.Add(ParametroTexto("@tipo", tipo));
						ComandoUpdate.Parameters.Add(ParametroTexto("@movimiento", movimiento));
						EjecutarNoQuery(ComandoUpdate);
						break;
					case "P":
						sql = "update [dbo].[com_orden_pedidos] set estado_pedido='N' WHERE numero_ordenpedido=@movimiento";
						ComandoUpdate = CrearComando(sql, CommandType.Text);
						ComandoUpdate.Parameters.Add(ParametroTexto("@movimiento", movimiento));
						EjecutarNoQuery(ComandoUpdate);
						break;
					case "OCI":
						sql = " update dbo.TBL_ORDENCONSUMO set estado = 'ANULADO' where numero_orden =@movimiento";
						ComandoUpdate = CrearComando(sql, CommandType.Text);
						ComandoUpdate.Parameters.Add(ParametroTexto("@movimiento", movimiento));
						EjecutarNoQuery(ComandoUpdate);
						break;
				}
				return transaccionLocal;
			}
			catch (Exception ex)
			{
				// The message is kept in resultadoAnulacion because the return value is null on
				// failure; the caller reads the reason from the field.
				resultadoAnulacion= ex.Message;
				transaccionLocal.Rollback();
				return null;
			}
		}

    }
}
