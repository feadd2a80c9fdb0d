/*
 * Handles warehouse articles, dispatch guides, returns and transfers between warehouses. Most
 * public methods pass their arguments to one data-access object and return its result. The
 * transfer methods also work with a remote SOAP warehouse service. That service supplies stock and
 * unit-conversion data. The data layer then records the transfer, and obtenerTablasKardex with
 * ingresarjardex1 builds the outgoing and incoming kardex tables through a Kardex helper. Those
 * tables are merged and sent back in one GrabarTablas_Easy call. Failures usually come back as
 * message strings rather than exceptions. The krdex field is reassigned during every kardex build,
 * so concurrent calls on one instance share it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Bodega.LogicaDatos;
using EntidadesPL;
using Newtonsoft.Json;
using IngresoKardex;
using Registro_EventLog;

namespace Bodega.LogicaNegocios
{
    /// <summary>
    /// Business-layer implementation of iLN_Articulos. Its state is only the data-access object and
    /// the Kardex helper that the transfer methods replace on each use.
    /// </summary>
    public class LN_Articulos : iLN_Articulos
    {
        /// <summary>
        /// Created with two fixed names when the instance is built. Every pass-through method and
        /// every transfer method reaches the local data layer through this single object.
        /// </summary>
        LD_Articulos objArt = new LD_Articulos("PLBODEGA", "BODCONPL");
        /// <summary>
        /// Set in obtenerTablasKardex and set again in ingresarjardex1, which that method calls.
        /// The later TablasKardex call therefore runs on the instance ingresarjardex1 created, the
        /// same one that built the tables and read the movement sequence.
        /// </summary>
        Kardex krdex;

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, for example
        /// O'Neil becomes O''Neil. A null input returns null, and string concatenation then inserts
        /// nothing.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Forwards to objArt unchanged. This layer adds no checks, so the Where text reaches the
        /// data layer exactly as the caller built it.
        /// </summary>
        public DataTable ObtenerArticulosBap(string Where)
        {
            return objArt.ObtenerArticulosBap(Where);
        }
        /// <summary>
        /// Same forwarding pattern as above; the Where text is passed through untouched.
        /// </summary>
        public DataTable ObtenerArticulosUbicacionBap(string Where)
        {
              return objArt.ObtenerArticulosUbicacionBap(Where);
        }
        /// <summary>
        /// Forwards the whole table to the data layer. The returned string is whatever result text
        /// objArt produces.
        /// </summary>
        public string guardarTabla(DataTable Tabla)
        {
            return objArt.guardarTabla(Tabla);
        }
        /// <summary>
        /// Container variant of guardarTabla; forwards the table unchanged.
        /// </summary>
        public string guardarTablaContenedor(DataTable Tabla)
        {
            return objArt.guardarTablaContenedor(Tabla);
        }
        public DataTable ObtenerPasillosUbicacionBap()
        {
             return objArt.ObtenerPasillosUbicacionBap();
        }
        /// <summary>
        /// TOP and Where are both strings here and are forwarded as given, so the caller controls
        /// their format.
        /// </summary>
        public DataTable ObtenerArticulos(string TOP, string Where)
        {
            return objArt.ObtenerArticulos(TOP, Where);
        }
        public DataTable ObtenerCodigoBarra(string TOP, string Where)
        {
            return objArt.ObtenerCodigoBarra(TOP,Where);
        }
        public DataTable ObtenerUbicacion(string TOP, string Where)
        {
            return objArt.ObtenerUbicacion(TOP, Where);
        }
        public DataTable ObtenerInventario(string TOP, string Where)
        {
            return objArt.ObtenerInventario(TOP, Where);
        }

        /// <summary>
        /// Forwards the filter text for the returned-article query unchanged. The method name is
        /// spelled as the data layer exposes it.
        /// </summary>
        public DataTable ObtnerArticulosDevolucion(string Where)
        {
            return objArt.ObtnerArticulosDevolucion(Where);
        }

        public DataTable ObtenerDevolucionCab(string TOP, string Where)
        {
            return objArt.ObtenerDevolucionCab(TOP, Where);
        }
        public DataTable ObtenerDevolucionDet(string TOP, string Where)
        {
            return objArt.ObtenerDevolucionDet(TOP, Where);
        }
        /// <summary>
        /// Date bounds and TOP are strings and are forwarded without parsing, so the data layer or
        /// the database interprets their format.
        /// </summary>
        public DataTable ObtenerDatosArticulosMasRotados(string FechaDesde, string FechaHasta, string TOP)
        {
            return objArt.ObtenerDatosArticulosMasRotados(FechaDesde, FechaHasta, TOP);
        }

        /// <summary>
        /// Forwards the table array, path, type and chk flag unchanged. Any validation happens in
        /// objArt.
        /// </summary>
        public string GuardarProcesoAbastecimiento(object[] tablas, string rutaPL, string tipo,string chk)
        {
            return objArt.GuardarProcesoAbastecimiento(tablas, rutaPL, tipo,chk);
        }

        /// <summary>
        /// Same as GuardarProcesoAbastecimiento, but without the chk argument, for the balance
        /// variant.
        /// </summary>
        public string GuardarProcesoAbastecimientoSaldos(object[] tablas, string rutaPL, string tipo)
        {
            return objArt.GuardarProcesoAbastecimientoSaldos(tablas, rutaPL, tipo);
        }
        /// <summary>
        /// Forwards the product table and user for a location change. The result string comes
        /// straight from the data layer.
        /// </summary>
        public string  GuardarCambioUbicacionBAP(System.Data.DataTable tblproductos, string usuario)
        {
            return objArt.GuardarCambioUbicacionBAP(tblproductos,usuario);
        }

        /// <summary>
        /// Header and detail tables are forwarded together, so the data layer receives both in one
        /// call.
        /// </summary>
        public string GuardarAbastecimientos(System.Data.DataTable tblCab, System.Data.DataTable tblDet)
        {
            return objArt.GuardarAbastecimientos(tblCab, tblDet);
        }

        public DataTable ObtenerRangoUbicacion()
        {
            return objArt.ObtenerRangoUbicacion();
        }

        public DataTable ObtenerPasillosUbicacion()
        {
            return objArt.ObtenerPasillosUbicacion();
        }

        public DataTable ObtenerEstanteUbicacion()
        {
            return objArt.ObtenerEstanteUbicacion();
        }
        /// <summary>
        /// Forwards the article table for the provider convertibility change unchanged.
        /// </summary>
        public string CambioConvertivilidaProveedor(DataTable tblarticulos)
        {
            return objArt.CambioConvertivilidaProveedor(tblarticulos);
        }

        public DataTable ObtenerUbicacionProducto(string ubicacion, string articulo)
        {
            return objArt.ObtenerUbicacionProducto(ubicacion, articulo);
        }

        public DataTable ObtenerAsignacionDespachoUsuario()
        {
            return objArt.ObtenerAsignacionDespachoUsuario();
        }

        public DataTable ObtenerVentasArticulo(string pr_cod, string fechadesde, string fechahasta)
        {
            return objArt.ObtenerVentasArticulo(pr_cod, fechadesde, fechahasta);
        }
        /// <summary>
        /// Returns an item count computed by the data layer for the given movement.
        /// </summary>
        public int NoItemsDevolucion(string Movimiento) 
        {
             return objArt.NoItemsDevolucion(Movimiento);
        }

        /// <summary>
        /// Returns an article count from the data layer for the movement; this is a separate query
        /// from NoItemsDevolucion.
        /// </summary>
        public int NoArticulosDevolucion(string Movimiento)
        {
            return objArt.NoArticulosDevolucion(Movimiento);
        }
        /// <summary>
        /// Date range and return number are strings forwarded unchanged.
        /// </summary>
        public DataTable BuscarDevolucion(string fechadesde, string fechahasta, string nodevolucion)
        {
            return objArt.BuscarDevolucion(fechadesde, fechahasta, nodevolucion);
        }

        public DataTable getDevolucionDetalle(string nodevolucion)
        {
            return objArt.getDevolucionDetalle(nodevolucion);
        }
        public DataTable getGuia(string movimiento, string tipo)
        {
            return objArt.getGuia(movimiento, tipo);
        }
        public DataTable GuiaCab(string top, string guia)
        {
            return objArt.GuiaCab(top, guia);
        }
        public DataTable GuiaDet(string top, string guia)
        {
            return objArt.GuiaDet(top, guia);
        }
        public DataTable GuiaDatosRuta(string top, string where)
        {
            return objArt.GuiaDatosRuta(top, where);
        }

        /// <summary>
        /// Forwards the route-sheet number and returns the movements the data layer reports for it.
        /// </summary>
        public DataTable obtenerMovimientosSinImprimir(string numeroHojaRuta)
        {
            return objArt.obtenerMovimientosSinImprimir(numeroHojaRuta); 
        }

        /// <summary>
        /// Forwards return header and detail tables so the data layer can adjust reserved
        /// quantities.
        /// </summary>
        public string quitarReservados(DataTable dtDevolucionesCab, DataTable dtDevolucionesDet)
        {
            return objArt.quitarReservados(dtDevolucionesCab, dtDevolucionesDet);
        }

        public string guardarBodegasCorreo(DataTable dtBodegaCorreo)
        {
            return objArt.guardarBodegasCorreo(dtBodegaCorreo);
        }

        /// <summary>
        /// Any exception from the query is swallowed and an empty table with no columns is returned
        /// instead. A failed query and one with no rows look alike to callers that only check
        /// Rows.Count, and callers that read a column by name on a failed result get an error
        /// there.
        /// </summary>
        public DataTable ejecutarConsulta(string query)
        {
            try
            {
                return objArt.ejecutarConsulta(query);
            }
            catch
            {
                return new DataTable();
            }

        }
        /// <summary>
        /// Forwards the filter for articles available to transfer.
        /// </summary>
        public DataTable obtenerArticuloTransferir(string Where)
        {
            return objArt.obtenerArticuloTransferir(Where);
        }
        /// <summary>
        /// Forwards the parameter table for client parametrization; clie_desparametrizaciones below
        /// is its counterpart.
        /// </summary>
        public string clie_parametrizaciones(DataTable dtParametros)
        {
           return  objArt.clie_parametrizaciones(dtParametros);
        }
        public string clie_desparametrizaciones(DataTable dtDesParametros)
        {
            return objArt.clie_desparametrizaciones(dtDesParametros);
        }
        public string bodegaPasillos(DataTable dtBodegaPasillo)
        {
            return objArt.bodegaPasillos(dtBodegaPasillo);
        }
        public DataTable obtenerArticuloTransferir_Codigo(string Where)
        {
            return objArt.obtenerArticuloTransferir_Codigo(Where);
        }
        public DataTable obtenerBodegasFraccion()
        {
            return objArt.obtenerBodegasFraccion();
        }
        /// <summary>
        /// Takes an array of table names and returns a DataSet from the data layer, one entry per
        /// requested structure as objArt builds it.
        /// </summary>
        public DataSet obtenerEstructuraTablas(string[]nombreTablas)
        {
            return objArt.obtenerEstructuraTablas(nombreTablas);
        }
        /// <summary>
        /// Returns the server date and time as the data layer reads it.
        /// </summary>
        public DateTime fechaActualServidor25()
        {
            return objArt.fechaActualServidor25();
        }

        /// <summary>
        /// Guarda la transferencia solo del PL sin movimientos del kardex
        /// </summary>
        /// <param name="dtDevolucionesCab"></param>
        /// <param name="dtDevolucionesDet"></param>
        /// <param name="ipwsbodega"></param>
        /// <returns></returns>
        public string guardarTransferenciaSinKardex_Easy(DataTable dtDevolucionesCab, DataTable dtDevolucionesDet, string ipwsbodega)
        {
            // The whole sequence runs inside one try, so every failure, including a missing header
            // row, is returned as the exception's message text.
            try
            {
                Bodega.LogicaNegocios.ws_bodega.ws_bodegaSoapClient ws = new Bodega.LogicaNegocios.ws_bodega.ws_bodegaSoapClient();
                ws.Endpoint.Address = new System.ServiceModel.EndpointAddress("http://" + ipwsbodega + "/WS_BODEGA/ws_bodega.asmx");
                // Only the first header row is read, so every header in the batch is taken to
                // share this origin warehouse. An empty header table throws here and ends in the
                // catch block.
                string bodegaorigen = dtDevolucionesCab.Rows[0]["DVC_bodega_origen"].ToString();
                // Reservation happens remotely first. Only the exact text "OK" lets the local save
                // run, and any other reply is returned to the caller unchanged.
                string resultado = ws.reservarArticulos_Easy(dtDevolucionesDet, bodegaorigen);
                if (resultado == "OK")
                {
                    return objArt.guardarTransferenciaSinKardex_Easy(dtDevolucionesCab, dtDevolucionesDet);
                }
                else
                {
                    return resultado;
                }
            }
            catch (Exception e)
            {

                return e.Message;
            }
        }
        /// <summary>
        /// Local-only transfer save that forwards header and detail directly, with no remote
        /// reservation step.
        /// </summary>
        public string guardarTransferenciaSinKardex(DataTable dtDevolucionesCab, DataTable dtDevolucionesDet)
        {
            return objArt.guardarTransferenciaSinKardex(dtDevolucionesCab, dtDevolucionesDet);
        }

        /// <summary>
        /// Realiza las insercciones en bodega y el kardex, se debe ejecutar en la base de bodega
        /// </summary>
        /// <param name="dtParametros"></param>
        /// <returns></returns>
        public string guardarTransferenciaKardex(DataTable dtTablaCab, DataTable dtTablaDet, DataTable dtParametros, DataTable dtArticulosValorPos)
        {
            // Forwards all four tables to the data layer's kardex transfer. Unlike the _Easy
            // variant, nothing is read from or written to the remote service here.
            return objArt.guardarTransferenciaKardex(dtTablaCab, dtTablaDet, dtParametros, dtArticulosValorPos);
        }
        /// <summary>
        /// Remote transfer with kardex. It reads stock and conversion factors from the remote
        /// service, lets the data layer record the transfer, builds the outgoing and incoming
        /// kardex rows, and sends them to the service in one call. It returns the movement number
        /// on success and message text otherwise.
        /// </summary>
        public string guardarTransferenciaKardex_Easy(DataTable dtTablaCab, DataTable dtTablaDet, DataTable dtParametros, DataTable dtArticulosValorPos, string ipwsbodega, string wsPuntoVenta)
        {
            try
            {
                string query_Movimiento = "", query_Movimiento2 = "";
                int i = 0;
                DataSet dtSalida = new DataSet();
                DataSet t2 = new DataSet();
                Bodega.LogicaNegocios.ws_bodega.ws_bodegaSoapClient ws = new Bodega.LogicaNegocios.ws_bodega.ws_bodegaSoapClient();
                ws.Endpoint.Address = new System.ServiceModel.EndpointAddress("http://" + ipwsbodega + "/WS_BODEGA/ws_bodega.asmx");

                string articulos= "";
                i = 0;
                // Builds a comma-separated list of quoted article codes for the IN clauses below.
                // For example, codes A1 and B'2 give 'A1','B''2'. An empty detail table leaves the
                // list empty, so both queries end in IN().
                for (i = 0; i < dtTablaDet.Rows.Count; i++)
                {
                    if (articulos == "")
                        articulos = "'" + EscaparSql(dtTablaDet.Rows[i]["PR_COD"].ToString()) + "'"; 
                    else
                        articulos = articulos + ",'" + EscaparSql(dtTablaDet.Rows[i]["PR_COD"].ToString()) + "'";
                }
                // Available stock per code in the origin office, branch and warehouse. When the
                // matching transfer-parameter row has pbt_estado 'A', reserved units are
                // subtracted, so existencias 10 and reservados 3 give 7. Otherwise raw existencias
                // is used. Warehouses without a row in PL_PAR_TransferenciasBodegas return nothing
                // because of the inner join.
                string query = " SELECT CODIGO,IDBODEGA, case when tb.pbt_estado='A' then (existencias-reservados) else	existencias end as existencias "+
	                         " FROM dbo.tbl_bodegaproducto as bp with(nolock) "+
	                         " inner join PL_PAR_TransferenciasBodegas as tb with(nolock) "+
		                     " on tb.ptb_id_bodega=bp.idbodega "+
		                     " and tb.ptb_id_oficina=bp.oficina "+
	                         " WHERE oficina='" + EscaparSql(dtParametros.Rows[0]["oficinaOrigen"].ToString()) + "'"+
	                         " AND sucursal='" + EscaparSql(dtParametros.Rows[0]["sucursalOrigen"].ToString()) + "'" +
                             " AND idbodega='" + EscaparSql(dtParametros.Rows[0]["idBodegaOrigen"].ToString()) + "' AND codigo IN(" + articulos + ")";
                // Runs the raw SQL text on the remote service and returns its rows. The result
                // goes to the data layer so it can compare the transfer against current stock.
                DataTable stockActual = ws.EjecutarConsulta(query);
                 // Reuses the same code list to fetch each article's valor_POS conversion factor
                 // from the remote article table.
                 query =" SELECT codigo, valor_POS FROM dbo.tbl_articulos AS a WITH(NOLOCK)"+
                        "WHERE a.codigo in(" + articulos + ")";
                DataTable dt_valor_pos_Articulos = ws.EjecutarConsulta(query);
                DataTable t1;
                // The data layer receives the caller's tables plus both remote results. It returns
                // either a table named Error or a table named Resultado, and its first two tables
                // are used below as header and detail.
                DataSet ronda = objArt.guardarTransferenciaKardex_Easy(dtTablaCab, dtTablaDet, dtParametros, dtArticulosValorPos, stockActual, dt_valor_pos_Articulos);
                string numeromovimiento = "";
                // guardarlo si no hubo error
                if (!ronda.Tables.Contains("Error"))
                {
                    // The movement text is the first cell of the Resultado table.
                    t1 = ronda.Tables["Resultado"].Copy();
                    numeromovimiento = t1.Rows[0][0].ToString();
                   string[] vsplit = numeromovimiento.Split('|');
                   // Success requires at least one '|' in the movement text. For example, "123|X"
                   // splits into two parts and proceeds, while plain message text splits into one
                   // part and is returned with the error prefix. On success the full text,
                   // including the '|', is what gets returned.
                   if (vsplit.Length > 1)
                   {
                       string tipo_m = "STRASPASOS";
                       string tipo_c = "STRASPASOSMAT";
                       string txt_Referencia = "SALIDA DE MERCADERIA TRANSFERENCIA ENTRE BODEGAS ";
                       // Outgoing movement, built from the Origen-suffixed parameter columns. It
                       // receives copies of tables 0 and 1, so it never shares row objects with
                       // the incoming build.
                       dtSalida = obtenerTablasKardex(ronda.Tables[0].Copy(), ronda.Tables[1].Copy(), dtParametros, dtArticulosValorPos, tipo_m, tipo_c, "Origen", txt_Referencia, ipwsbodega, wsPuntoVenta);
                       //entrada
                       tipo_m = "TRASPASOS";
                       tipo_c = "TRASPASOSMAT";
                       txt_Referencia = "ENTRADA DE MERCADERIA TRANSFERENCIA ENTRE BODEGAS ";
                       // Incoming movement, built from the same header and detail but with the
                       // Destino-suffixed parameter columns and the entry movement types.
                       t2 = obtenerTablasKardex(ronda.Tables[0].Copy(), ronda.Tables[1].Copy(), dtParametros, dtArticulosValorPos, tipo_m, tipo_c, "Destino", txt_Referencia, ipwsbodega, wsPuntoVenta);
                       DataSet d = new DataSet();
                       d.Tables.Add(dtSalida.Tables[0].Copy());
                       d.Tables.Add(dtSalida.Tables[1].Copy());
                       d.Tables.Add(dtSalida.Tables[3].Copy());
                       // Adds the outgoing rows into the incoming set for tables 0, 1 and 3,
                       // matching rows by primary key when the Kardex tables define one. Table 2
                       // of the kardex set is not merged or sent on this path.
                       t2.Tables[0].Merge(dtSalida.Tables[0], true);
                       t2.Tables[1].Merge(dtSalida.Tables[1], true);
                       t2.Tables[3].Merge(dtSalida.Tables[3], true);
                       
                       d = new DataSet();
                       d.Tables.Add(t2.Tables[0].Copy());
                       d.Tables.Add(t2.Tables[1].Copy());
                       d.Tables.Add(t2.Tables[3].Copy());
                       // One service call writes the combined header, detail and table 3 rows.
                       // Only the exact reply "OK" counts as success.
                       string resultado_insercion = ws.GrabarTablas_Easy(d);
                       if (resultado_insercion == "OK")
                       {
                           return numeromovimiento;
                       }
                       else
                       {
                           // The service's own error text follows a fixed prefix and a newline.
                           return "Error a realizar la transferencia:" + "\n" + resultado_insercion;
                       }
                   }
                   else
                   {
                       return "Error a realizar la transferencia:" + "\n" + numeromovimiento;
                   }
                }
                else
                {
                    // The data layer's error message is the first cell of its Error table and is
                    // returned as-is.
                    t1 = ronda.Tables["Error"].Copy();
                    return t1.Rows[0][0].ToString();
                }
            }
            catch (Exception e)
            {
                // Any exception, including a missing parameter column or an empty Resultado, is
                // returned as its message text.
                return e.Message;
            }
        }

        /// <summary>
        /// Builds one kardex movement for a transfer side and returns the tables
        /// Kardex.TablasKardex produces, copied into a DataSet in the same order. Callers rely on
        /// that order when they index tables 0 to 3 by position.
        /// </summary>
        public DataSet obtenerTablasKardex(DataTable dtTablaCab, DataTable dtTablaDet, DataTable dtParametros, DataTable dtArticulosValorPos, string tipo_M
                                           , string tipo_c, string tipoorigen, string txt_Referencia, string ipWebService, string wsPuntoVenta)
        {
            DataTable t1 = dtTablaCab;
            DataTable dt = dtTablaDet;
            // A new Kardex is created for the chosen point-of-sale endpoint. ingresarjardex1
            // replaces both the helper and these two tables through its ref parameters, so the
            // tables passed on below are the ones that method filled.
            krdex = new Kardex("PLBODEGA", wsPuntoVenta);
            DataTable cabecera = krdex.crearCabeceraK();
            DataTable detalle = krdex.crearDetalleK(); // detalle
            // The tipoorigen suffix picks the column set. "Origen" reads oficinaOrigen,
            // idBodegaOrigen, sucursalOrigen and centroCostoOrigen, while compania, Usuario and
            // fecha_mov are shared by both sides.
            string oficina = dtParametros.Rows[0]["oficina" + tipoorigen].ToString();  
            string idbodega = dtParametros.Rows[0]["idBodega"+tipoorigen].ToString();
            string compania = dtParametros.Rows[0]["compania"].ToString();
            string sucursal = dtParametros.Rows[0]["sucursal" + tipoorigen].ToString();
            string centro_costo = dtParametros.Rows[0]["centroCosto" + tipoorigen].ToString().Trim();
            string usuario = dtParametros.Rows[0]["Usuario"].ToString();
            string tipoDocumento = "A";
            string tipo_mov = tipo_M;
            string tipo_doc = tipo_c;
            string textoReferencia = txt_Referencia;
            // Composite movement text made of company, movement type, branch, office and DVC_COD
            // left-padded with zeros to seven digits. For example, company C1, type STRASPASOS,
            // branch S2, office O3 and DVC_COD 152 give C1STRASPASOSS2O30000152. Only the first
            // header row is used.
            string numMovimiento = compania+tipo_mov + sucursal + oficina + dtTablaCab.Rows[0]["DVC_COD"].ToString().Trim().PadLeft(7, '0');
            string numDocOficina = dtTablaCab.Rows[0]["DVC_COD"].ToString().Trim();
            string observaciones = "";
            int participacion=0;
            // DVC_COD must parse as a whole number, otherwise long.Parse throws. Parsing also
            // drops any leading zeros.
            long numDoc = long.Parse(numDocOficina);
            // The date text is parsed with DateTime.Parse under the current culture, so its format
            // must match the server's culture settings.
            string fechaString = dtParametros.Rows[0]["fecha_mov"].ToString();
            // The composite text goes in as serie_factura and the parsed DVC_COD as numMovimiento.
            // As a result, the header's num_mov is the plain number and the long text appears in
            // serie_factura and the reference. The total, cash-register id, currency USD and empty
            // client and destination fields are fixed for transfers.
            ingresarjardex1(numMovimiento, dtTablaDet, ref cabecera, ref detalle,compania, sucursal, oficina, idbodega, numDoc.ToString(),
                           0, DateTime.Parse(fechaString), participacion, "USD", centro_costo, usuario,"","","",
                             tipo_mov, tipoDocumento, tipo_doc, textoReferencia, numDocOficina, observaciones, "", dtArticulosValorPos, ipWebService, wsPuntoVenta);
            DataSet d = new DataSet();
            // TablasKardex receives copies of the filled tables together with the side's office,
            // warehouse, company and branch, and returns an array of DataTables.
            object[] dtSalida = krdex.TablasKardex(cabecera.Copy(), detalle.Copy(), false, oficina, idbodega, compania, sucursal, true);

            for (int i = 0; i < dtSalida.Length; i++)
            {
                d.Tables.Add(((DataTable)dtSalida[i]).Copy());
            }
            return d;
        }

        /// <summary>
        /// Fills one movement header row and one detail row per input detail row. Detail quantities
        /// are converted to the smallest unit using the caller's conversion table, and each detail
        /// row gets a consecutive movement sequence number.
        /// </summary>
        private void ingresarjardex1(string serie_factura, DataTable dtdet, ref DataTable dtCabMovInv, ref DataTable dtDetMovInv
            , string compania, string sucursal, string oficina, string idbodega, string numMovimiento, decimal TOTALFACT, DateTime fech, int codCajaRegistrador,
            string moneda, string centro_costo, string usuario, string numero_idcliente, string tipo_idcliente, string nombre_razon, string tipo_mov
            , string tipoDocumento, string TipoCausa, string textoReferencia, string numDocOficina, string observaciones, string idbodegadestino, DataTable dtArticulosValorPos, string ipWebService, string wsPuntoVenta)
        {
            // Whatever tables the caller passed in are discarded. Both ref tables are rebuilt
            // empty from the new Kardex helper so they carry its schema.
            krdex = new Kardex("PLBODEGA", wsPuntoVenta);
            dtCabMovInv = krdex.crearCabeceraK();
            dtDetMovInv = krdex.crearDetalleK(); // detalle
            DataRow fila = dtCabMovInv.NewRow();
            //general
            fila["compania"] = compania;
            fila["sucursal"] = sucursal; 
            fila["oficina"] = oficina;
            fila["tipo_mov"] = tipo_mov; 
            fila["num_mov"] = numMovimiento;
            fila["fecha_mov"] = fech;
            // nombre_razon is empty for transfers, so the reference starts with a space, then the
            // fixed text, a space and the composite movement text.
            fila["tx_referencia"] = nombre_razon + " " + textoReferencia + " " + serie_factura;
            fila["tipo_idcliente"] = "";
            fila["numero_idcliente"] = "";    
            fila["tipo_documento"] = "";
            // The header's document number equals num_mov, which for transfers is the plain
            // DVC_COD number.
            fila["num_documento"] = numMovimiento; 
            fila["monto"] = TOTALFACT; 
            fila["idbodega"] = idbodega;
            fila["contabilizado"] = null; 
            fila["fechacontabilizacion"] = DBNull.Value;
            fila["tipocomprobante"] = null;
            fila["numerocomprobante"] = DBNull.Value;
            fila["estacionid"] = codCajaRegistrador;
            fila["userid"] = usuario; //id quien hizo la transaccion
            fila["fecharegistro"] = fech; 
            fila["fecha_ingreso_aduana"] = DBNull.Value; 
            fila["dui"] = null; 
            fila["orden_compra"] = "";
            fila["factura_exterior"] = "";
            fila["numero_referencia"] = null; 
            fila["fecha_vencimiento_pago"] = DBNull.Value;
            fila["fecha_pago"] = DBNull.Value;
            fila["idbodegadestino"] = idbodegadestino; 
            fila["tipo_mov_prod"] = null;
            fila["num_mov_prod"] = DBNull.Value;
            fila["excedente"] = DBNull.Value;
            fila["tipo_mov_exc"] = null;
            fila["num_mov_exc"] = DBNull.Value;
            fila["ctcosto"] = centro_costo;
            fila["cuenta_motivo"] = null; 
            fila["estado"] = "A"; 
            fila["seriefactura"] = ""; 
            fila["noautorizacionsri"] = "";
            fila["tipo_doc_inv"] = "";
            // The office document number keeps the DVC_COD text as it was before it was parsed to
            // a number.
            fila["numero_doc_inv"] = numDocOficina; 
            fila["tipo_doc_exterior"] = ""; 
            fila["serie_factura"] = serie_factura;
            fila["tipo_causa"] = TipoCausa;
            fila["sucursalasiento"] = sucursal;
            fila["oficinaasiento"] = oficina; 
            fila["ctcostoasiento"] = centro_costo;
            fila["observaciones"] = observaciones;
            dtCabMovInv.Rows.Add(fila);
            // The sequence is read once, before the loop. Detail rows then get consecutive values,
            // so a starting value of 500 with three rows gives 500, 501 and 502. The separate
            // secuencial column holds the zero-based row index.
            long sec = krdex.SacarSecuenciaMovInvent(compania, sucursal, oficina, idbodega);
            long cantBODEGA, cantFRACCION;
            cantBODEGA = cantFRACCION = 0;
            DataTable dtArticulosValorPosF =new DataTable();
            for (int k = 0; k < dtdet.Rows.Count; k++)
            {
                fila = dtDetMovInv.NewRow();
                fila["compania"] = compania;
                fila["sucursal"] = sucursal;
                fila["oficina"] = oficina;
                fila["tipo_mov"] = tipo_mov;
                fila["num_mov"] = numMovimiento;
                fila["codigo_producto"] = dtdet.Rows[k]["PR_COD"];
                fila["secuencial"] = k;
                fila["fecha_mov"] = fech;
                // Narrows the caller's conversion table view to the current code. The filter stays
                // set on that table's DefaultView after this method returns.
                dtArticulosValorPos.DefaultView.RowFilter = "codigo='" + dtdet.Rows[k]["PR_COD"].ToString() + "'";
                // Rows[0] of this copy is read below, so a code with no row in the conversion
                // table throws there.
                dtArticulosValorPosF = dtArticulosValorPos.DefaultView.ToTable().Copy();
                
                // Converts whole units to the smallest unit and adds the fraction. For example,
                // CANTIDAD 3, VALOR_POS 12 and CANTIDADFRAC 5 give 41. long.Parse throws if any of
                // these holds a decimal point.
                cantBODEGA = long.Parse(dtdet.Rows[k]["CANTIDAD"].ToString()) * long.Parse(dtArticulosValorPosF.Rows[0]["VALOR_POS"].ToString()); 
                cantFRACCION = long.Parse(dtdet.Rows[k]["CANTIDADFRAC"].ToString());
                cantBODEGA = cantBODEGA + cantFRACCION;
                
                fila["cantidad"] = cantBODEGA;
                // Unit price per smallest unit is PPP divided by the conversion factor, rounded to
                // four decimals. For example, PPP 6.00 with factor 12 gives 0.5000, and a factor
                // of 0 throws DivideByZeroException. PPP must be present in the conversion table
                // supplied by the caller.
                fila["precio"] =  Math.Round(Convert.ToDecimal(dtArticulosValorPosF.Rows[0]["PPP"].ToString())/Convert.ToDecimal(dtArticulosValorPosF.Rows[0]["valor_pos"]),4);
                fila["tx_referencia"] = nombre_razon + " " + textoReferencia + " " + serie_factura;
                fila["moneda"] = moneda;
                fila["idbodega"] = idbodega;
                fila["estacionid"] = codCajaRegistrador;
                fila["userid"] =  usuario; //id usuario
                fila["fechaingreso"] = fech;
                fila["fob"] = DBNull.Value;
                fila["flete"] = DBNull.Value;
                fila["otros_costos_importacion"] = DBNull.Value;
                fila["costo_importacion_unitario"] = DBNull.Value;
                fila["idbodegadestino"] = null;
                fila["saldoexistencias"] = DBNull.Value;
                fila["costopromedio"] = 0;
                fila["otros_gastos_nacionalizacion"] = DBNull.Value;
                fila["numerosecuencialmovimiento"] = sec;
                fila["iva_unitario"] = 0;
                fila["tbl_movinvent"] = 0;
                fila["cantidad_total"] = 0;
                fila["estado"] = "ACTIVO";
                fila["ice_unitario"] = 0;
                fila["serie_factura"] = serie_factura;
                fila["tipo_causa"] =TipoCausa;
                fila["entero"] = 0;
                fila["fraccion"] = 0;
                // Inventory cost is filled only when the detail table has a precio column. It
                // multiplies the whole-unit quantity, not the converted one, by precio, so
                // cantidad 3 and precio 2.50 give 7.50.
                if (dtdet.Columns.Contains("precio"))
                    fila["costo_inv"] = (decimal)long.Parse(dtdet.Rows[k]["cantidad"].ToString()) * Convert.ToDecimal(dtdet.Rows[k]["precio"].ToString());
                else
                    fila["costo_inv"] = 0;
                fila["costo_total"] = 0;
                fila["costo_unitario"] = 0;
               
                dtDetMovInv.Rows.Add(fila);
                // Advances the sequence for the next detail row.
                sec++;
            }
        }

        /// <summary>
        /// Obtiene el valor pos de los articulos necesarios para convertir la cantidad del movimiento a cantidad de bodega.
        /// </summary>
        /// <param name="codigoArticulo"></param>
        /// <returns></returns>
        public DataTable valor_Pos_Articulos(string codigoArticulo, string ipWebService)
        {
            string query = " SELECT codigo, valor_POS FROM dbo.tbl_articulos AS a WITH(NOLOCK)"+
                            "WHERE a.codigo in(" + codigoArticulo + ")";
                            
            Bodega.LogicaNegocios.ws_bodega.ws_bodegaSoapClient wsBodega = new Bodega.LogicaNegocios.ws_bodega.ws_bodegaSoapClient();
            
            wsBodega.Endpoint.Address = new System.ServiceModel.EndpointAddress("http://" + ipWebService + "/WS_BODEGA/ws_bodega.asmx");
            
            DataTable dt = new DataTable("tbl_ValorPos");
            // The service result replaces the table created above and is returned with the columns
            // codigo and valor_POS.
            dt = wsBodega.EjecutarConsulta(query);
            return dt;
        }
        
        /// <summary>
        /// Actualizar reservados en bodega, se debe restar la cantidad de bodega
        /// </summary>
        /// <param name="dtDevolucionDet"></param>
        /// <returns></returns>
        public DataTable articulosReservados(DataTable dtDevolucionDet, string bodegaOrigen, string ipWebService)
        {
            string query = "";
            DataTable dtSalida = new DataTable();
            DataTable dtSalida2 = new DataTable();
            // Both output columns are untyped strings. ImportRow copies matching columns by name
            // from the service rows.
            dtSalida2.Columns.Add("CODIGO");
            dtSalida2.Columns.Add("RESERVADOS");

            Bodega.LogicaNegocios.ws_bodega.ws_bodegaSoapClient DONTFUCKINGWORKDAMMIT2 = new Bodega.LogicaNegocios.ws_bodega.ws_bodegaSoapClient();

            DONTFUCKINGWORKDAMMIT2.Endpoint.Address = new System.ServiceModel.EndpointAddress("http://"+ipWebService+"/WS_BODEGA/ws_bodega.asmx");

            long entero = 0, totalUnidad = 0, valor_POS = 0;
            string articulos = "";
            for (int i = 0; i < dtDevolucionDet.Rows.Count; i++)
            {
                if (articulos == "")
                    articulos = "'" + EscaparSql(dtDevolucionDet.Rows[i]["PR_COD"].ToString()) + "'";
                else
                    articulos = articulos + ",'" + EscaparSql(dtDevolucionDet.Rows[i]["PR_COD"].ToString()) + "'";
            }
            // obtener el valor pos de los articulos
            DataTable dtValorPos = valor_Pos_Articulos(articulos, ipWebService);
            // Keying the conversion table by codigo enables Find below. It throws if the service
            // returns the same code twice.
            dtValorPos.PrimaryKey = new DataColumn[] { dtValorPos.Columns["codigo"] };

            for (int i = 0; i < dtDevolucionDet.Rows.Count; i++)
            {
                // A code missing from the conversion result makes Find return null, and the next
                // line then throws.
                DataRow filaValorPos = dtValorPos.Rows.Find(dtDevolucionDet.Rows[i]["PR_COD"].ToString());
                valor_POS = long.Parse(filaValorPos["valor_POS"].ToString());
                entero = long.Parse(dtDevolucionDet.Rows[i]["CANTIDAD"].ToString());
                totalUnidad = long.Parse(dtDevolucionDet.Rows[i]["CANTIDADFRAC"].ToString());
                //convertir a unidad todo el articulo
                totalUnidad += entero * valor_POS;
                // obtener los reservados para actualizar
                query = "SELECT codigo,(reservados-"+ totalUnidad.ToString() +")as RESERVADOS "+
                       " FROM dbo.tbl_bodegaproducto "+
                       " WHERE "+
                       " oficina='001' "+
                       " AND sucursal='004'AND idbodega='"+EscaparSql(bodegaOrigen)+"'"+
                       " AND codigo IN('" + EscaparSql(dtDevolucionDet.Rows[i]["PR_COD"].ToString()) + "')";
                dtSalida = DONTFUCKINGWORKDAMMIT2.EjecutarConsulta(query);
                // Codes without a stock row in that warehouse are skipped. A code that appears
                // twice in the detail yields two rows, each reduced only by its own quantity.
                if (dtSalida.Rows.Count > 0)
                {
                    dtSalida2.ImportRow(dtSalida.Rows[0]);
                }
            }
            return dtSalida2;
        }
        /// <summary>
        /// Moves a transfer into the kardex with a remote write. The data layer records it locally
        /// first. Each header is then processed on its own: outgoing and incoming kardex rows are
        /// built, reserved counts adjusted and everything sent to the service, and a failed send
        /// triggers cambiar_estadoTransferencias.
        /// </summary>
        public string moverKardex_Remoto(DataTable dtDevolucionesCab, DataTable dtDevolucionesDet, DataTable dtParametros, DataTable dtArticulosValorPos, string ipWebService, string ipWebPuntoVenta)
        {
            try
            {
                
                Bodega.LogicaNegocios.ws_bodega.ws_bodegaSoapClient wsBodega = new Bodega.LogicaNegocios.ws_bodega.ws_bodegaSoapClient();


                wsBodega.Endpoint.Address = new System.ServiceModel.EndpointAddress("http://" + ipWebService + "/WS_BODEGA/ws_bodega.asmx");
                //EN EL PL
                string resultado = objArt.moverKardex_Easy(dtDevolucionesCab, dtDevolucionesDet, dtParametros, dtArticulosValorPos);
                string tipo_M, tipo_c, textoReferencia, resultado_insercion = "", bodegaorigen = "";
                DataSet ds = new DataSet();
                DataTable dtInsertarArticulos;
                if (resultado == "OK")
                {
                    //PASO AL WEB SERVICE LAS TABLAS DE PL PARA GUARDARLAS EN EL KARDEX
                    bodegaorigen = dtDevolucionesCab.Rows[0]["DVC_bodega_origen"].ToString();
                    foreach (DataRow cabeceras in dtDevolucionesCab.Rows)
                    {
                        // The filter compares DVC_COD without quotes, so it is a numeric
                        // comparison, and it stays set on the caller's detail table afterwards.
                        dtDevolucionesDet.DefaultView.RowFilter = "DVC_COD=" + cabeceras["DVC_COD"].ToString();
                        DataTable devoluciondetSpliteada = dtDevolucionesDet.DefaultView.ToTable();
                        // The clone copies the header schema without rows, so each pass works on a
                        // one-row header table holding only the current header.
                        DataTable devolucioncab = dtDevolucionesCab.Clone();
                        DataTable valorPosArticulosActualizada = dtArticulosValorPos.Clone();
                        devolucioncab.Rows.Add(cabeceras.ItemArray);
                        // The composite keys make duplicate key values throw a ConstraintException
                        // before any kardex work for this header.
                        devolucioncab.PrimaryKey = new DataColumn[] { devolucioncab.Columns["DVC_COD"], devolucioncab.Columns["GR_ID"] };
                        devoluciondetSpliteada.PrimaryKey = new DataColumn[] { devoluciondetSpliteada.Columns["DVD_ITEM"], devoluciondetSpliteada.Columns["DVC_COD"], devoluciondetSpliteada.Columns["GR_ID"] };

                       
                        // Keeps only the conversion rows whose trimmed code matches a detail code,
                        // taking the first match. A detail code with no match adds nothing and
                        // later fails in ingresarjardex1 when it reads Rows[0].
                        foreach (DataRow articulos in devoluciondetSpliteada.Rows)
                        {
                            foreach (DataRow valorPosArticulos in dtArticulosValorPos.Rows)
                            {
                                if (articulos["PR_COD"].ToString().Trim().Equals(valorPosArticulos["codigo"].ToString().Trim()))
                                {
                                    valorPosArticulosActualizada.Rows.Add(valorPosArticulos.ItemArray);
                                    break;
                                }
                            }
                        }

                        //salida
                        tipo_M = "STRASPASOS";
                        tipo_c = "STRASPASOSMAT";
                        textoReferencia = "SALIDA DE MERCADERIA TRANSFERENCIA ENTRE BODEGAS ";
                        // Builds the outgoing movement from the Origen columns; the incoming one
                        // below uses the same tables with the Destino columns.
                        DataSet t1 = obtenerTablasKardex(devolucioncab, devoluciondetSpliteada, dtParametros, valorPosArticulosActualizada, tipo_M, tipo_c, "Origen", textoReferencia, ipWebService, ipWebPuntoVenta);
                        //entrada
                        tipo_M = "TRASPASOS";
                        tipo_c = "TRASPASOSMAT";
                        textoReferencia = "ENTRADA DE MERCADERIA TRANSFERENCIA ENTRE BODEGAS ";
                        DataSet t2 = obtenerTablasKardex(devolucioncab, devoluciondetSpliteada, dtParametros, valorPosArticulosActualizada, tipo_M, tipo_c, "Destino", textoReferencia, ipWebService, ipWebPuntoVenta);
                        
                        //insetar el reservado
                        dtInsertarArticulos=articulosReservados(devoluciondetSpliteada, bodegaorigen, ipWebService);
                        dtInsertarArticulos.PrimaryKey = new DataColumn[] { dtInsertarArticulos.Columns["codigo"] };
                        DataRow r1;
                        for (int i = 0; i < t1.Tables[3].Rows.Count; i++)
                        {

                            // Each row of table 3 is matched by codigo. Rows without a computed
                            // value keep what TablasKardex produced, and the incoming table 3 is
                            // merged only afterwards, so its rows are never adjusted.
                            r1 = dtInsertarArticulos.Rows.Find(t1.Tables[3].Rows[i]["codigo"].ToString());
                            if (r1 != null)
                                t1.Tables[3].Rows[i]["reservados"] = r1["RESERVADOS"];
                        }

                        //guardar al servidor
                        #region guardar en el web service
                     
                        t1.Tables[0].Merge(t2.Tables[0], true);
                        t1.Tables[1].Merge(t2.Tables[1], true);
                        t1.Tables[3].Merge(t2.Tables[3], true);
                        t1.Tables[2].Merge(t2.Tables[2], true);
                        ds = new DataSet();
                        ds.Tables.Add(t1.Tables[0].Copy());
                        ds.Tables.Add(t1.Tables[1].Copy());
                        ds.Tables.Add(t1.Tables[2].Copy());
                        ds.Tables.Add(t1.Tables[3].Copy());
                        resultado_insercion = wsBodega.GrabarTablas_Easy(ds);
                        // Headers are written one at a time. When one fails, headers sent earlier
                        // in the loop stay written, and only the current header and detail go
                        // through the state change.
                        if (resultado_insercion != "OK")
                        {
                            string vtemp = resultado_insercion;
                           // cambiar_estadoTransferencias is called with insertarPicking false. It
                           // is called once more when the first call returns any non-empty text,
                           // the second result is not checked, and the service's error text is
                           // returned.
                           string rr= cambiar_estadoTransferencias(devolucioncab, devoluciondetSpliteada, dtParametros, valorPosArticulosActualizada,false);
                           if (rr != "")
                           {
                               cambiar_estadoTransferencias(devolucioncab, devoluciondetSpliteada, dtParametros, valorPosArticulosActualizada,false);
                           }
                            return vtemp;
                        }
                        #endregion
                    }
                    // All headers succeeded at this point, so this is the last service reply,
                    // which is "OK".
                    return resultado_insercion;
                }
                else
                {
                    return resultado;
                }
            }
            catch (Exception e)
            {
                // On an exception, the state change is applied to the full input tables and
                // repeated once unless it returned "OK". If that step itself throws, its message
                // replaces the original one.
                string cambiarestadoyeliminarvtemp = cambiar_estadoTransferencias(dtDevolucionesCab, dtDevolucionesDet, dtParametros, dtArticulosValorPos, false);
                try
                {
                    if (cambiarestadoyeliminarvtemp != "OK")
                        cambiarestadoyeliminarvtemp = cambiar_estadoTransferencias(dtDevolucionesCab, dtDevolucionesDet, dtParametros, dtArticulosValorPos, false);
                }
                catch (Exception ex)
                {

                    return ex.Message;
                }
                return e.Message;
            }
        }
        
        /// <summary>
        /// Forwards to the data layer; the remote kardex methods call this after a failed send,
        /// passing the same tables they were processing.
        /// </summary>
        public string cambiar_estadoTransferencias(DataTable dtDevolucionesCab, DataTable dtDevolucionesDet, DataTable dtParametros, DataTable dtArticulosValorPos, bool insertarPicking)
        {
            return objArt.cambiar_estadoTransferencias(dtDevolucionesCab, dtDevolucionesDet, dtParametros, dtArticulosValorPos,insertarPicking);
        }
        /// <summary>
        /// Same flow as the overload above, except that insertarPicking is passed to the local step
        /// and to every state-change call, and success returns the literal "OK".
        /// </summary>
        public string moverKardex_Remoto(DataTable dtDevolucionesCab, DataTable dtDevolucionesDet, DataTable dtParametros, DataTable dtArticulosValorPos,bool insertarPicking, string ipWebService, string ipWebPuntoVenta)
        {
            try
            {
                Bodega.LogicaNegocios.ws_bodega.ws_bodegaSoapClient wsBodega = new Bodega.LogicaNegocios.ws_bodega.ws_bodegaSoapClient();

                wsBodega.Endpoint.Address = new System.ServiceModel.EndpointAddress("http://" + ipWebService + "/WS_BODEGA/ws_bodega.asmx");
                //EN EL PL
                string resultado = objArt.moverKardex_Easy(dtDevolucionesCab, dtDevolucionesDet, dtParametros, dtArticulosValorPos,insertarPicking);
                string tipo_M, tipo_c, textoReferencia, resultado_insercion = "", bodegaorigen = "";
                DataSet ds = new DataSet();
                DataTable dtInsertarArticulos;
                if (resultado == "OK")
                {
                    //PASO AL WEB SERVICE LAS TABLAS DE PL PARA GUARDARLAS EN EL KARDEX
                    bodegaorigen = dtDevolucionesCab.Rows[0]["DVC_bodega_origen"].ToString();
                    foreach (DataRow cabeceras in dtDevolucionesCab.Rows)
                    {
                        // Numeric, unquoted DVC_COD filter that stays applied to the caller's
                        // table after the loop, as in the other overload.
                        dtDevolucionesDet.DefaultView.RowFilter = "DVC_COD=" + cabeceras["DVC_COD"].ToString();
                        DataTable devoluciondetSpliteada = dtDevolucionesDet.DefaultView.ToTable();
                        DataTable devolucioncab = dtDevolucionesCab.Clone();
                        DataTable valorPosArticulosActualizada = dtArticulosValorPos.Clone();
                        devolucioncab.Rows.Add(cabeceras.ItemArray);
                        devolucioncab.PrimaryKey = new DataColumn[] { devolucioncab.Columns["DVC_COD"], devolucioncab.Columns["GR_ID"] };
                        devoluciondetSpliteada.PrimaryKey = new DataColumn[] { devoluciondetSpliteada.Columns["DVD_ITEM"], devoluciondetSpliteada.Columns["DVC_COD"], devoluciondetSpliteada.Columns["GR_ID"] };

                       
                        // Collects the first conversion row per detail code so each header only
                        // carries the factors its own rows need.
                        foreach (DataRow articulos in devoluciondetSpliteada.Rows)
                        {
                            foreach (DataRow valorPosArticulos in dtArticulosValorPos.Rows)
                            {
                                if (articulos["PR_COD"].ToString().Trim().Equals(valorPosArticulos["codigo"].ToString().Trim()))
                                {
                                    valorPosArticulosActualizada.Rows.Add(valorPosArticulos.ItemArray);
                                    break;
                                }
                            }
                        }

                        //salida
                        tipo_M = "STRASPASOS";
                        tipo_c = "STRASPASOSMAT";
                        textoReferencia = "SALIDA DE MERCADERIA TRANSFERENCIA ENTRE BODEGAS ";
                        DataSet t1 = obtenerTablasKardex(devolucioncab, devoluciondetSpliteada, dtParametros, valorPosArticulosActualizada, tipo_M, tipo_c, "Origen", textoReferencia, ipWebService, ipWebPuntoVenta);
                        //entrada
                        tipo_M = "TRASPASOS";
                        tipo_c = "TRASPASOSMAT";
                        textoReferencia = "ENTRADA DE MERCADERIA TRANSFERENCIA ENTRE BODEGAS ";
                        DataSet t2 = obtenerTablasKardex(devolucioncab, devoluciondetSpliteada, dtParametros, valorPosArticulosActualizada, tipo_M, tipo_c, "Destino", textoReferencia, ipWebService, ipWebPuntoVenta);
                        
                        //insetar el reservado
                        dtInsertarArticulos=articulosReservados(devoluciondetSpliteada, bodegaorigen, ipWebService);
                        dtInsertarArticulos.PrimaryKey = new DataColumn[] { dtInsertarArticulos.Columns["codigo"] };
                        DataRow r1;
                        for (int i = 0; i < t1.Tables[3].Rows.Count; i++)
                        {

                            r1 = dtInsertarArticulos.Rows.Find(t1.Tables[3].Rows[i]["codigo"].ToString());
                            if (r1 != null)
                                t1.Tables[3].Rows[i]["reservados"] = r1["RESERVADOS"];
                        }

                        //guardar al servidor
                        #region guardar en el web service
                        
                        t1.Tables[0].Merge(t2.Tables[0], true);
                        t1.Tables[1].Merge(t2.Tables[1], true);
                        t1.Tables[3].Merge(t2.Tables[3], true);
                        t1.Tables[2].Merge(t2.Tables[2], true);
                        ds = new DataSet();
                        ds.Tables.Add(t1.Tables[0].Copy());
                        ds.Tables.Add(t1.Tables[1].Copy());
                        ds.Tables.Add(t1.Tables[2].Copy());
                        ds.Tables.Add(t1.Tables[3].Copy());
                        resultado_insercion = wsBodega.GrabarTablas_Easy(ds);
                        // A failed write triggers the state change for this header with the
                        // picking flag, repeated once when the reply is non-empty, and then the
                        // service error text is returned.
                        if (resultado_insercion != "OK")
                        {
                            string vtemp = resultado_insercion;
                           string rr= cambiar_estadoTransferencias(devolucioncab, devoluciondetSpliteada, dtParametros, valorPosArticulosActualizada,insertarPicking);
                           if (rr != "")
                           {
                               cambiar_estadoTransferencias(devolucioncab, devoluciondetSpliteada, dtParametros, valorPosArticulosActualizada,insertarPicking);
                           }
                            return vtemp;
                        }
                        #endregion
                    }
                    // Returned only after every header's write replied "OK".
                    return "OK";
                }
                else
                {                    
                    return resultado;
                }
            
            }
            catch (Exception e)
            {
                // Exception path: the state change is applied to the full input with the picking
                // flag and retried once unless it returned "OK".
                string cambiarestadoyeliminarvtemp = cambiar_estadoTransferencias(dtDevolucionesCab, dtDevolucionesDet, dtParametros, dtArticulosValorPos,insertarPicking);
                try
                {
                    if (cambiarestadoyeliminarvtemp != "OK")
                        cambiarestadoyeliminarvtemp = cambiar_estadoTransferencias(dtDevolucionesCab, dtDevolucionesDet, dtParametros, dtArticulosValorPos,insertarPicking);
                }
                catch (Exception ex)
                {

                    return ex.Message;
                }
                return e.Message;
            }
        }
       
             
        /// <summary>
        /// Local-only kardex move; forwards the four tables straight to the data layer with no
        /// remote write.
        /// </summary>
        public string moverKardex(DataTable dtDevolucionesCab, DataTable dtDevolucionesDet, DataTable dtParametros, DataTable dtArticulosValorPos)
        {
            return objArt.moverKardex(dtDevolucionesCab, dtDevolucionesDet, dtParametros, dtArticulosValorPos);
            }

        /// <summary>
        /// Same as above, with the picking flag forwarded as well.
        /// </summary>
        public string moverKardex(DataTable dtDevolucionesCab, DataTable dtDevolucionesDet, DataTable dtParametros, DataTable dtArticulosValorPos, bool insertarPicking)
        {
            return objArt.moverKardex(dtDevolucionesCab, dtDevolucionesDet, dtParametros, dtArticulosValorPos, insertarPicking);
        }
        public DataTable getDevolucionDetalleTransferencias(string nodevolucion)
        {
            return objArt.getDevolucionDetalleTransferencias(nodevolucion);
        }

        /// <summary>
        /// Returns the barcode text the data layer finds for a single article code.
        /// </summary>
        public string obtenerCodigoBarra(string codArticulo)
        {
            return objArt.obtenerCodigoBarra(codArticulo);
        }

        public DataTable obtenerArticulosTransferenciasMasivas(string idBodega, string codigosArticulos)
        {
            return objArt.obtenerArticulosTransferenciasMasivas(idBodega, codigosArticulos);
        }

        /// <summary>
        /// Combines the local transfer list with remote stock. The remote union adds two kinds of
        /// rows for the given warehouse. The first gives available stock in fixed office and branch
        /// values, with reserved units subtracted when the transfer parameter's state is 'A'. The
        /// second gives raw existencias for offices whose billing type is MATRIZ in the same
        /// branch. codigosArticulos is inserted verbatim and must be a list of quoted codes.
        /// </summary>
        public DataTable obtenerArticulosTransferenciasMasivas_Remoto(string idBodega, string codigosArticulos, string ipWebService)
        {
            //consultar en el easy
            string query = "SELECT tb.codigo as PR_COD, case when tb1.pbt_estado='A' then (tb.existencias-tb.reservados) else tb.existencias end"+
                            "  AS stock FROM dbo.tbl_bodegaproducto AS tb WITH(NOLOCK) "+
                            "INNER JOIN dbo.PL_PAR_TransferenciasBodegas as tb1 "+
                                        "on tb1.ptb_id_bodega=tb.idbodega " +
                                        " and tb1.ptb_id_oficina=tb.oficina "+
                               "WHERE tb.codigo IN(" + codigosArticulos + ") AND tb.sucursal='004' AND tb.oficina='001' "+
                               "AND tb.idbodega='" + EscaparSql(idBodega) + "' "+
                            "union all "+
                            "SELECT tb.codigo as PR_COD,tb.existencias AS stock "+
                            "FROM dbo.tbl_bodegaproducto AS tb WITH(NOLOCK) "+
                            "inner join oficina o (nolock) on o.oficina=tb.oficina and o.ofi_tipo_facturacion='MATRIZ' "+
                            "WHERE tb.codigo IN(" + codigosArticulos + ") AND tb.sucursal='004' "+
                            "AND tb.idbodega='" + EscaparSql(idBodega) + "' ";
            LN_EASY web = new LN_EASY();
            // Runs the union through the remote service at the given host.
            DataTable datosEasy = web.ejecutarSQLWebService(query, ipWebService);
            // Keying by PR_COD throws if the union returns the same code twice, for example from
            // both parts of the union.
            datosEasy.PrimaryKey = new DataColumn[] { datosEasy.Columns["PR_COD"] };
            DataTable dtResultado = objArt.obtenerArticulosTransferenciasMasivas_Remoto(codigosArticulos);
            // The local result must have a PR_COD column for the key and the merge below.
            dtResultado.PrimaryKey = new DataColumn[] { dtResultado.Columns["PR_COD"] };
            //Agrego todos los articulos de la bodega local con el stock en 0
            dtResultado.Merge(datosEasy,false,MissingSchemaAction.Ignore);
            return dtResultado;
        }

        //TRANSFERENCIA MASIVA
        #region TRANSFERENCIASMASIVAS
        public string transf_obtenerNombreBodega(string idBodega,string sucursal,string oficina)
        {
            return objArt.transf_obtenerNombreBodega(idBodega, sucursal,oficina);
        }
        /// <summary>
        /// Looks up an e-mail address by short user name through the data layer.
        /// </summary>
        public string transf_obtenerEmail(string nombreCorto)
        {
            return objArt.transf_obtenerEmail(nombreCorto);
        }
        /// <summary>
        /// Looks up the full user name by short user name through the data layer.
        /// </summary>
        public string transf_nombreUsuario(string nombreCorto)
        {
            return objArt.transf_nombreUsuario(nombreCorto);
        }
        #endregion

        //FIN TRANSFERENCIA MASIVA
        /// <summary>
        /// Guarda el numero de de guía para la farmacias en el campo Datos_Entrega de La tabla de TRSt_DEVOLUCION_CAB
        /// </summary>
        /// <param name="dtDevFarmacias"></param>
        /// <returns></returns>
        public string adjuntarNumGuia(DataTable dtDevFarmacias)
        {
            // Forwards the pharmacy return table whose guide numbers are to be stored.
            return objArt.adjuntarNumGuia(dtDevFarmacias);
        }
        /// <summary>
        /// Returns the data to send for a movement, identified by its number and type.
        /// </summary>
        public DataTable obtenerDatosAEnviar(string numMov, string tipoMov)
        {
            return objArt.obtenerDatosAEnviar(numMov,tipoMov);
        }
        /// <summary>
        /// Returns the route-sheet number the data layer associates with the movement and type.
        /// </summary>
        public string obtenerNumeroHojaRuta(string NumeroMovimiento, string tipoMov)
        {
            return objArt.obtenerNumeroHojaRuta(NumeroMovimiento, tipoMov);
        }
        /// <summary>
        /// Overload taking a date string; the single-argument overload further down omits it. Both
        /// forward to objArt's method of the same name.
        /// </summary>
        public DataTable obtenerSecuencial(string codigoEmpresa,string fechaActual)
        {
            return objArt.obtenerSecuencial(codigoEmpresa,fechaActual);
        }
        /// <summary>
        /// Forwards the printed-label table together with the movements, company code and date for
        /// storage.
        /// </summary>
        public string guardarEtiquetasImpresar(DataTable dtPL_GuiasEtiquetasImpresas, string codigoEmpresa, string fechaActual,DataTable dtMovimientos)
        {
            return objArt.guardarEtiquetasImpresar(dtPL_GuiasEtiquetasImpresas, codigoEmpresa, fechaActual, dtMovimientos);
        }
        /// <summary>
        /// Overload that looks labels up by label code; a second overload below uses guide number
        /// and owner instead.
        /// </summary>
        public DataTable obtenerDatosReImprimir(string codigoEtiqueta)
        {
            return objArt.obtenerDatosReImprimir(codigoEtiqueta);
        }
        public DataTable obtenerSecuencial(string codigoEmpresa)
        {
            return objArt.obtenerSecuencial(codigoEmpresa);
        }
        public DataTable obtenerPropietarios()
        {
            return objArt.obtenerPropietarios();
        }
        /// <summary>
        /// Receives both the new and the previous sequence configuration so the data layer can
        /// compare or replace them.
        /// </summary>
        public string guardarConfiguracionSecuencial(DataTable dtSecuencial, DataTable dtSecuencialAnterior)
        {
            return objArt.guardarConfiguracionSecuencial(dtSecuencial, dtSecuencialAnterior);
        }
        public string updateConfiguracionSecuencial(DataTable dtSecuencial)
        {
            return objArt.updateConfiguracionSecuencial(dtSecuencial);
        }
        /// <summary>
        /// Forwards user, date, machine IP and route-sheet number to open a route sheet.
        /// </summary>
        public string abrirHojaRuta(string usuario,string fecha,string ip,string numeroHojaRuta)
        {
            return objArt.abrirHojaRuta(usuario, fecha, ip, numeroHojaRuta);
        }
        public DataTable obtenerReporteGuias(string codigoConductor, string estado, string fechaInicio, string fechaFin)
        {
            return objArt.obtenerReporteGuias(codigoConductor, estado, fechaInicio, fechaFin);
        }
        /// <summary>
        /// Forwards the new state with user, date, IP, guide number and the cierre value.
        /// </summary>
        public string ActualizarGuia(string estado, string usuario, string fecha, string ip, string numeroGuia,string cierre)
        {
            return objArt.ActualizarGuia(estado, usuario, fecha, ip, numeroGuia, cierre);
        }
        /// <summary>
        /// The three ordering methods forward client, office or locality tables to the data layer's
        /// matching route-sheet ordering calls.
        /// </summary>
        public string ordenGuiasHojaRuta_Clientes(DataTable dtClientes)
        {
            return objArt.ordenGuiasHojaRuta_Clientes(dtClientes);
        }
        public string ordenGuiasHojaRuta_Oficinas(DataTable dtOficinas)
        {
            return objArt.ordenGuiasHojaRuta_Oficinas(dtOficinas);
        }
        public string ordenGuiasHojaRuta_Localidad(DataTable dtClientes)
        {
            return objArt.ordenGuiasHojaRuta_Localidad(dtClientes);
        }
        /// <summary>
        /// Overload keyed by locality id; the one below takes a movement number and type instead.
        /// </summary>
        public string obtenerAgenciaOpLogistico(string idLocalidad)
        {
            return objArt.obtenerAgenciaOpLogistico(idLocalidad);
        }
        public DataTable obtenerAgenciaOpLogisticoGuia(string numGuia)
        {
            return objArt.obtenerAgenciaOpLogisticoGuia(numGuia);
        }
        public string obtenerAgenciaOpLogistico(string NumMovimiento, string tipoMovimiento)
        {
            return objArt.obtenerAgenciaOpLogistico(NumMovimiento, tipoMovimiento);
        }
        /// <summary>
        /// Forwards every guide field as text; no conversion or validation of kilometres or dates
        /// happens here.
        /// </summary>
        public string guardarTRST_GUIA(string G_FECHA, string V_COD, string CHF_COD, string G_KMINICIAL,
            string G_KMFINAL, string G_OBS, string G_PLACA, string G_ESTADO,string tg_estado_apertura, string tg_usuario_apertura_cierre)
        {   
            return objArt.guardarTRST_GUIA(G_FECHA, V_COD, CHF_COD, G_KMINICIAL, G_KMFINAL, G_OBS, G_PLACA, G_ESTADO, tg_estado_apertura, tg_usuario_apertura_cierre);
        }
        /// <summary>
        /// Returns a print count for the given logistics operator.
        /// </summary>
        public int numeroImpresionEtiquetas(string operadorLogistico)
        {
            return objArt.numeroImpresionEtiquetas(operadorLogistico);
        }
        public DataTable obtenerDatosReImprimir(string numeroGuia,string idPropietario)
        {
            return objArt.obtenerDatosReImprimir(numeroGuia, idPropietario);
        }

        //COLOCAR PICKING CERTIFICADO
        public string actualizarEstado(DataTable dtTras_Pedidos)
        {
            // Forwards the transfer/order table whose state is to be updated.
            return objArt.actualizarEstado(dtTras_Pedidos);
        }
        public string cambiarEstadoPT(DataTable dtTablePicking)
        {
            return objArt.cambiarEstadoPT(dtTablePicking);
        }
        /// <summary>
        /// Overload with zone and hour; the parameterless overload below forwards with no
        /// arguments.
        /// </summary>
        public string loc_ActualizarOrdenPicking(string id_Zona,string hora)
        {
            return objArt.loc_ActualizarOrdenPicking(id_Zona, hora);
        }
        public string loc_ActualizarOrdenPicking()
        {
            return objArt.loc_ActualizarOrdenPicking();
        }
        /// <summary>
        /// Single-table form of obtenerEstructuraTablas, returning one structure by table name.
        /// </summary>
        public DataTable obtenerEstructuraTabla(string nombreTabla)
        {
            return objArt.obtenerEstructuraTabla(nombreTabla);
        }

        /// <summary>
        /// Forwards the opening-state change with user, machine IP, state, movement number and
        /// movement type.
        /// </summary>
        public string actualizarEstadoAperturaMovimiento(string usuario, string ip_maquina, string estado, string numeroMovimiento, string tipoMovimiento)
        {
            return objArt.actualizarEstadoAperturaMovimiento(usuario, ip_maquina, estado, numeroMovimiento, tipoMovimiento);
        }

        public DataTable obtenerIncentivoPicking(string nMovimiento, string tipoMovimiento)
        {
            return objArt.obtenerIncentivoPicking(nMovimiento, tipoMovimiento);
        }

        //ABAST AUTOMATICO
        public List<string> rep_ObtenerPasillos()
        {
            // Returns aisle names as a list of strings; rep_ObtenerPasillos1 below is a separate
            // data-layer query with the same return shape.
            return objArt.rep_ObtenerPasillos();
        }

        //ABAST AUTOMATICO
        public List<string> rep_ObtenerPasillos1()
        {
            return objArt.rep_ObtenerPasillos1();
        }

      
        /// <summary>
        /// The aisle selection is passed as one string, in whatever format the data layer expects.
        /// </summary>
        public List<string> rep_ObtenerEstantes(string pasillos)
        {
            return objArt.rep_ObtenerEstantes(pasillos);
        }
        /// <summary>
        /// Forwards the formula, aisle/shelf and selected-month tables together so they are stored
        /// in one data-layer call.
        /// </summary>
        public string rep_GuardarParametrizacion(System.Data.DataTable dtPL_PAR_ReposicionBapFormula,
            System.Data.DataTable dtPL_PAR_PasillosEstantes, System.Data.DataTable dtPL_PAR_MesesSeleccionados)
        {
            return objArt.rep_GuardarParametrizacion(dtPL_PAR_ReposicionBapFormula,
             dtPL_PAR_PasillosEstantes, dtPL_PAR_MesesSeleccionados);
        }
        /// <summary>
        /// Pasillos, estantes and meses are single strings forwarded unchanged.
        /// </summary>
        public DataTable rep_ObtenerVentasTotales(string pasillos, string estantes, string meses)
        {
            return objArt.rep_ObtenerVentasTotales(pasillos, estantes, meses);
        }

        /// <summary>
        /// Forwards the history table and the table of rows to update.
        /// </summary>
        public string rep_GuardarCalculo(DataTable dtHistorico,DataTable dtTablaActualizar)
        {
            return objArt.rep_GuardarCalculo(dtHistorico, dtTablaActualizar);
        }

        public string rep_EliminarFormula(string codigo)
        {
            return objArt.rep_EliminarFormula(codigo);
        }


        //farmacias especiales
        public DataTable clie_obtenerFarmacias()
        {
            // Forwards the special-pharmacy queries and saves, each with its arguments unchanged.
            return objArt.clie_obtenerFarmacias();
        }
        public DataTable clie_obtenerUsuariosValidadores()
        {
            return objArt.clie_obtenerUsuariosValidadores();
        }
        /// <summary>
        /// Criterio and tipo are forwarded as given; the data layer decides how they filter
        /// clients.
        /// </summary>
        public DataTable clie_obtenerClientes(string criterio, string tipo)
        {
            return objArt.clie_obtenerClientes(criterio, tipo);
        }
        public string clie_guardarClienteEspecial(DataTable dtClientes)
        {
            return objArt.clie_guardarClienteEspecial(dtClientes);
        }
        public string clie_guardarFarmaciaEspecial(DataTable dtClientes)
        {
            return objArt.clie_guardarFarmaciaEspecial(dtClientes);
        }
        public string clie_guardarMovimientoValidado(DataTable dtMovimiento)
        {
            return objArt.clie_guardarMovimientoValidado(dtMovimiento);
        }
        public string clie_guardarMovimientoAuditado(DataTable dtMovimiento)
        {
            return objArt.clie_guardarMovimientoAuditado(dtMovimiento);
        }
        public string clie_guardarClaveValidador(DataTable dtUsuarios)
        {
            return objArt.clie_guardarClaveValidador(dtUsuarios);
        }

        #region GUIAS MANUALES
        /// <summary>
        /// Manual-guide section; every method forwards to the objArt method of the same name.
        /// </summary>
        public DataTable guiasm_DatosOficina(string oficina)
        {
            return objArt.guiasm_DatosOficina(oficina);
        }

        public DataTable guiasm_ObtenerCliente(string tipo_id, string numero_id, string Nombre)
        {
            return objArt.guiasm_ObtenerCliente(tipo_id, numero_id, Nombre);
        }

        public string guiasm_GuardarTabla(DataTable dtTabla)
        {
            return objArt.guiasm_GuardarTabla(dtTabla);
        }

        public DataTable guiasm_ObtenerTiposArticulos()
        {
            return objArt.guiasm_ObtenerTiposArticulos();
        }

        public string guiasm_UpdateTiposArticulos(DataTable dtTabla)
        {
            return objArt.guiasm_UpdateTiposArticulos(dtTabla);
        }

        public string guiasm_GuardarDespacho(DataTable dtTabla) 
        {
            return objArt.guiasm_GuardarDespacho(dtTabla);
        }

        /// <summary>
        /// Overload without a state; the next one adds an estado argument that is passed through as
        /// well.
        /// </summary>
        public string guiasm_actualizarSolicitud(string codigo, string usuario, string fecha, DataTable dtTabla) 
        {
            return objArt.guiasm_actualizarSolicitud(codigo, usuario, fecha,dtTabla);
        }
        public string guiasm_actualizarSolicitud(string codigo, string usuario, string fecha, DataTable dtTabla,string estado)
        {
            return objArt.guiasm_actualizarSolicitud(codigo, usuario, fecha, dtTabla,estado);
        }
        
        /// <summary>
        /// Overload by code only; the next one adds a state filter.
        /// </summary>
        public DataTable guiasm_obtenerGuiasManuales(string codigo)
        {
            return objArt.guiasm_obtenerGuiasManuales(codigo);
        }
        public DataTable guiasm_obtenerGuiasManuales(string codigo,string estado)
        {
            return objArt.guiasm_obtenerGuiasManuales(codigo,estado);
        }
        public DataTable guiasm_ObtenerOficinasPL(string oficinas)
        {
            return objArt.guiasm_ObtenerOficinasPL(oficinas);
        }
        public DataTable guiasm_TiposArticulos()
        {
            return objArt.guiasm_TiposArticulos();
        }
        /// <summary>
        /// Unlike guiasm_GuardarDespacho, returns a DataTable from the data layer instead of a
        /// result string.
        /// </summary>
        public DataTable guiasm_GuardarDespachoMasivo(DataTable dtTabla)
        {
            return objArt.guiasm_GuardarDespachoMasivo(dtTabla);
        }

        /// <summary>
        /// Forwards the movement number and type for deletion.
        /// </summary>
        public  string trans_EliminarMovimiento(string movimiento, string tipo)
        {
            return objArt.trans_EliminarMovimiento(movimiento, tipo);
        }
        #endregion

        /// <summary>
        /// Express-dispatch configuration and user checks, forwarded unchanged.
        /// </summary>
        public string expr_guardarConfiguracion(DataTable dtTabla)
        {
            return objArt.expr_guardarConfiguracion(dtTabla);
        }
        public string expr_VerificarUsuarioExpress(string usuario)
        {
            return objArt.expr_VerificarUsuarioExpress(usuario);
        }
        public string expr_VerificarUsuarioMovil(string usuario)
        {
            return objArt.expr_VerificarUsuarioMovil(usuario);
        }
        public DataTable expr_ObtenerMovimiento(string numMovimiento,string tipoMovimiento)
        {
            return objArt.expr_ObtenerMovimiento(numMovimiento, tipoMovimiento);
        }
        public string expr_guardarImpresionEtiqueta(DataTable dtTabla)
        {
            return objArt.expr_guardarImpresionEtiqueta(dtTabla);
        }
        public DataTable expr_ObtenerMovimientoReimprimir(string numMovimiento, string tipoMovimiento)
        {
            return objArt.expr_ObtenerMovimientoReimprimir(numMovimiento, tipoMovimiento);
        }

        #region MODULO CERTIFICACION DE MOVIMIENTOS

        /// <summary>
        /// Certification queries, each keyed by user, order or movement and type, forwarded to the
        /// data layer.
        /// </summary>
        public DataTable expr_obtenerMovimientosCertificar(string usuario)
        {
            return objArt.expr_obtenerMovimientosCertificar(usuario);
        }
        public DataTable expr_obtenerPedidoCertificar(string codigoPedido)
        {
            return objArt.expr_obtenerPedidoCertificar(codigoPedido);
        }
        public DataTable expr_obtenerTraspasoCertificar( string codigoTraspaso,string tipoMov)
        {
            return objArt.expr_obtenerTraspasoCertificar(codigoTraspaso,tipoMov);
        }
        public DataTable expr_obtenerOrdenCertificar(string codigoOrden, string tipoMov)
        {
            return objArt.expr_obtenerOrdenCertificar(codigoOrden,tipoMov);
        }
        public string expr_actualizarEstadoTraspasoPedido(string movimiento, string tipo)
        {
            return objArt.expr_actualizarEstadoTraspasoPedido(movimiento, tipo);
        }
        #endregion
        #region INVENTARIO
        /// <summary>
        /// Returns the movement types text the data layer builds for the type and company.
        /// </summary>
        public string obtenerTiposMovimientos(string tipo,string compania)
        {
            return objArt.obtenerTiposMovimientos(tipo, compania);
        }
        #endregion
    }
}
