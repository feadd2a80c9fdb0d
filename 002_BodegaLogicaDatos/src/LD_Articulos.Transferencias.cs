/*
 * Saves transfers between warehouses as DEVOLUCION_CAB header rows and DEVOLUCION_DET detail rows.
 * It numbers them from the DEVOLUCIONES row of CONTADORES inside the transaction opened by
 * CrearTransaccion. Each incoming DVC_COD is an offset added to the stored counter, and the
 * counter then moves to the code given to the last header. The Kardex variants first drop detail
 * lines whose requested quantity exceeds stock, drop headers left without lines and renumber the
 * rest; one then builds kardex tables through obtenerTablasKardex and LD_EASY, while the _Easy
 * variant only saves the rows. Results come back as pipe-separated text starting with OK, or as
 * the exception message, and cambiar_estadoTransferencias later sets a header's state and
 * reviewer.
 */
using System;

using EasySoft.LogicaDatos;
using EasySoft.Util;
using System.Data;
using System.Net.Mail;
using System.ServiceModel;
using System.ServiceModel.Channels;


namespace Bodega.LogicaDatos
{
    public partial class LD_Articulos : ADGenerico
    {
        /// <summary>
        /// Saves a transfer without kardex tables. It renumbers both tables from the DEVOLUCIONES
        /// counter, reserves the detail articles through LD_EASY in a second transaction, stores
        /// the new counter, and saves header and detail. It then commits the reservation
        /// transaction and after it the local one. It returns "OK|counter|codes|guides", where
        /// codes are the new DVC_COD values and guides the GR_ID values, both comma-separated in
        /// header order. Any exception returns the bare message instead, so callers must check for
        /// the OK prefix.
        /// </summary>
        public string guardarTransferenciaSinKardex(DataTable dtDevolucionesCab,
            DataTable dtDevolucionesDet)
        {
            string pStrSql = "";
            // Transaccion is state shared by the class; it is opened first so the counter read and
            // every later write run inside it.
            Transaccion = CrearTransaccion();
            // Stays null until reservarArticulos returns, so the catch block only rolls it back
            // once it exists.
            IDbTransaction Transaccion2 = null;
            try
            {
                LD_EASY ld_easy = new LD_EASY("PLBODEGA", "BODCONEASY");
                long lngContador = 0;

                DataTable dtContadores = new DataTable();
                string strEntrada = "";
                string strGuias = "";
                // The counter is read inside the transaction before any row is numbered.
                pStrSql = "select * from CONTADORES where NombreTabla = 'DEVOLUCIONES'";
                ComandoSelect = CrearComando(pStrSql, System.Data.CommandType.Text);
                Recuperar(dtContadores);
                long lngFolio = 0;

                // Without a DEVOLUCIONES counter row the method throws before anything is written
                // and returns this message.
                if (dtContadores.Rows.Count == 0)
                    throw new Exception("No se ha encontrado el contador para la tabla DEVOLUCIONES");
                else
                    lngContador = Convert.ToInt64(dtContadores.Rows[0]["contador"]);

                // DVC_COD arrives as an offset. Example: with contador 500, detail rows carrying 1
                // and 2 become 501 and 502, and the header rows below get the same values, so
                // headers and their lines stay linked.
                for (int i = 0; i < dtDevolucionesDet.Rows.Count; i++)
                {
                    dtDevolucionesDet.Rows[i]["DVC_COD"] = lngContador + int.Parse(dtDevolucionesDet.Rows[i]["DVC_COD"].ToString());
                }
                // lngFolio keeps the code of the last header row processed, so header order
                // decides the new counter: with headers 1 and 2 and contador 500 it ends at 502,
                // which is stored back.
                for (int i = 0; i < dtDevolucionesCab.Rows.Count; i++)
                {
                    lngFolio = lngContador + int.Parse(dtDevolucionesCab.Rows[i]["DVC_COD"].ToString());
                    dtDevolucionesCab.Rows[i]["DVC_COD"] = lngContador + int.Parse(dtDevolucionesCab.Rows[i]["DVC_COD"].ToString());
                }
                // Reads the origin warehouse from the first header only, so an empty header table
                // throws here; every detail line is reserved against that one warehouse.
                string strBodegaOrigen = dtDevolucionesCab.Rows[0]["DVC_bodega_origen"].ToString();
                // Builds the comma-separated lists of new codes and GR_ID values returned to the
                // caller, e.g. "501,502" and "7,9".
                for (int i = 0; i < dtDevolucionesCab.Rows.Count; i++)
                {
                    if (strEntrada == "")
                        strEntrada = dtDevolucionesCab.Rows[i]["DVC_COD"].ToString();
                    else
                    {
                        strEntrada = strEntrada + "," + dtDevolucionesCab.Rows[i]["DVC_COD"].ToString();
                    }

                    if (strGuias == "")
                        strGuias = dtDevolucionesCab.Rows[i]["GR_ID"].ToString();
                    else
                    {
                        strGuias = strGuias + "," + dtDevolucionesCab.Rows[i]["GR_ID"].ToString();
                    }
                }

                lngContador = lngFolio;
                // The reservation runs in its own transaction returned by LD_EASY, which is
                // committed only after the local saves succeed.
                Transaccion2 = ld_easy.reservarArticulos(dtDevolucionesDet, strBodegaOrigen);

                // The counter row is changed in memory and keyed by NombreTabla and Tipo before it
                // is written.
                dtContadores.Rows[0]["contador"] = lngContador;
                dtContadores.TableName = "CONTADORES";
                dtContadores.PrimaryKey = new DataColumn[] { dtContadores.Columns["NombreTabla"], dtContadores.Columns["Tipo"] };

                if (dtContadores != null && dtContadores.Rows.Count > 0)
                {
                    // When the row's Tipo is DEVOLUCIONES the counter is written with a direct
                    // UPDATE; any other Tipo sends the changed table through Grabar.
                    if (dtContadores.Rows[0]["Tipo"].ToString() == "DEVOLUCIONES")
                    {
                        pStrSql = " SET LANGUAGE english update CONTADORES set Contador=" + lngContador + " where NombreTabla='DEVOLUCIONES' and Tipo='DEVOLUCIONES'";
                        ComandoUpdate = CrearComando(pStrSql, System.Data.CommandType.Text);
                        EjecutarNoQuery(ComandoUpdate);
                    }
                    else
                        Grabar(dtContadores);
                }
                else
                    Grabar(dtContadores);

                // Table names and primary keys are set before Grabar: the header key is DVC_COD
                // plus GR_ID, and the detail key adds DVD_ITEM.
                dtDevolucionesCab.TableName = "DEVOLUCION_CAB";
                dtDevolucionesDet.TableName = "DEVOLUCION_DET";

                dtDevolucionesCab.PrimaryKey = new DataColumn[] { dtDevolucionesCab.Columns["DVC_COD"], dtDevolucionesCab.Columns["GR_ID"] };
                dtDevolucionesDet.PrimaryKey = new DataColumn[] { dtDevolucionesDet.Columns["DVD_ITEM"], dtDevolucionesDet.Columns["DVC_COD"], dtDevolucionesDet.Columns["GR_ID"] };

                Grabar(dtDevolucionesCab);
                Grabar(dtDevolucionesDet);


                // The reservation commits first, then the local transaction.
                Transaccion2.Commit();
                Transaccion.Commit();

                return "OK|" + lngContador.ToString() + "|" + strEntrada + "|" + strGuias;

            }
            catch (Exception ex)
            {
                // Rolls back the local transaction and, if it was opened, the reservation, then
                // returns the exception message instead of an OK string.
                if (Transaccion != null)
                    Transaccion.Rollback();
                if (Transaccion2 != null)
                    Transaccion2.Rollback();


                return ex.Message;
            }
        }

        /// <summary>
        /// Saves a transfer and builds kardex tables for the origin and destination warehouses. It
        /// checks requested quantities against stock from LD_EASY, removes lines that are short and
        /// headers left empty, renumbers from the counter and marks headers with DVC_ESTADO "K".
        /// For each header it then calls obtenerTablasKardex twice and writes the merged tables
        /// through LD_EASY.GrabarTablas. dtParametros needs oficinaOrigen, sucursalOrigen and
        /// idBodegaOrigen in its first row, and dtArticulosValorPos supplies the valor_POS rows
        /// passed per header.
        /// </summary>
        public string guardarTransferenciaKardex(DataTable dtDevolucionesCab,
            DataTable dtDevolucionesDet, 
            DataTable dtParametros,
            DataTable dtArticulosValorPos)
        {
            string pStrSql = "";
            string strEntrada = "";
            string strGuias = "";
            Transaccion = CrearTransaccion();

            IDbTransaction Transaccion2 = null;
            // Transaccion3 is non-null only between GrabarTablas and its commit, so the catch
            // block rolls back only a transaction that is still open.
            IDbTransaction Transaccion3 = null;
            try
            {
                LD_EASY ld_easy = new LD_EASY("PLBODEGA", "BODCONEASY");



                long lngContador = 0;

                DataSet dsTablas;
                DataSet dsTrasladosMat = new DataSet();
                int i;
                int j;
                string strHeres = "";
                string strCabeceras = "";
                string strCodigosP = "";
                {
                    // Builds a quoted, comma-separated code list for the stock queries;
                    // literalCodigo doubles embedded apostrophes, so codes A1 and B'2 give
                    // 'A1','B''2'.
                    for (i = 0; i < dtDevolucionesDet.Rows.Count; i++)
                    {
                        if (strHeres == "")
                            strHeres = literalCodigo(dtDevolucionesDet.Rows[i]["PR_COD"]);
                        else
                        {
                            strHeres = strHeres + "," + literalCodigo(dtDevolucionesDet.Rows[i]["PR_COD"]);
                        }
                    }


                    DataTable dtStock = new DataTable();
                    DataTable dtValorPos = new DataTable();
                
                    // Stock is read for the origin office, branch and warehouse from the first
                    // parameter row; valor_POS is read for the same codes.
                    dtStock = ld_easy.stockProductos(strHeres, dtParametros.Rows[0]["oficinaOrigen"].ToString(), dtParametros.Rows[0]["sucursalOrigen"].ToString(), dtParametros.Rows[0]["idBodegaOrigen"].ToString());
                    dtValorPos = ld_easy.valor_Pos_Articulos(strHeres);

                    // If either lookup returns no rows the stock check is skipped and every line
                    // is kept.
                    if (dtStock.Rows.Count> 0 && dtValorPos.Rows.Count>0)
                        {
                        // Keys both tables on CODIGO so Rows.Find can look up each detail's
                        // PR_COD; a code not found in either table gives a null row, and the
                        // exception ends the method with its message.
                        dtStock.PrimaryKey = new DataColumn[] { dtStock.Columns["CODIGO"] };
                        dtValorPos.PrimaryKey = new DataColumn[] { dtValorPos.Columns["CODIGO"] };
                        DataRow rowPosicionStock;
                        DataRow rowPosicionValorPos;
                        // strHeres is reused, now listing only the codes that fail the check.
                        strHeres = "";
                        for (i = 0; i < dtDevolucionesDet.Rows.Count; i++)
                        {
                             rowPosicionStock = dtStock.Rows.Find(dtDevolucionesDet.Rows[i]["PR_COD"].ToString());
                            rowPosicionValorPos = dtValorPos.Rows.Find(dtDevolucionesDet.Rows[i]["PR_COD"].ToString());
                            // long.Parse requires whole numbers in these columns; a value such as
                            // "2.5" throws and the method returns the exception message.
                            long lngCantidadUnidad = long.Parse(dtDevolucionesDet.Rows[i]["CANTIDAD"].ToString());
                            long lngCantidadFracc = long.Parse(dtDevolucionesDet.Rows[i]["CANTIDADFRAC"].ToString());
                            long lngExistencias = long.Parse(rowPosicionStock["EXISTENCIAS"].ToString());
                            long lngValorPos = long.Parse(rowPosicionValorPos["valor_POS"].ToString());

                            // Requested total is the fractional quantity plus whole units times
                            // valor_POS. Example: CANTIDAD 2, CANTIDADFRAC 3 and valor_POS 12 give
                            // 27; with EXISTENCIAS 25 the code is excluded, with 27 it is kept.
                            lngCantidadFracc = lngCantidadFracc + (lngCantidadUnidad * lngValorPos);
                            if(lngCantidadFracc>lngExistencias)
                            {
                                if (strHeres == "")
                                    strHeres = "'" + dtDevolucionesDet.Rows[i]["PR_COD"].ToString() + "'";
                                else
                                {
                                    strHeres = strHeres + ",'" + dtDevolucionesDet.Rows[i]["PR_COD"].ToString() + "'";
                                }
                            }

                        }

                        // strCodigosP keeps the excluded codes for the result string.
                        strCodigosP = strHeres;




                        if (strHeres != "")
                        {
                            // Filters out every line with an excluded code. ToTable makes a new
                            // table, so the rest of the method works on the copy; the caller's
                            // table keeps its rows, but its DefaultView keeps this filter.
                            dtDevolucionesDet.DefaultView.RowFilter = "PR_COD NOT IN(" + strHeres + ")";
                            dtDevolucionesDet = dtDevolucionesDet.DefaultView.ToTable();
                            // Collects the headers that no longer have any line; e.g. headers 1, 2
                            // and 3, where every line of 2 was excluded, give strCabeceras "2".
                            for (i = 0; i < dtDevolucionesCab.Rows.Count; i++)
                            {
                                bool existe = false;
                                for (j = 0; j < dtDevolucionesDet.Rows.Count; j++)
                                {
                                    if (dtDevolucionesCab.Rows[i]["DVC_COD"].ToString() == dtDevolucionesDet.Rows[j]["DVC_COD"].ToString())
                                    {
                                        existe = true;
                                        break;
                                    }
                                }
                                if (!existe)
                                {
                                    if (strCabeceras == "")
                                        strCabeceras = dtDevolucionesCab.Rows[i]["DVC_COD"].ToString();
                                    else
                                    {
                                        strCabeceras = strCabeceras + "," + dtDevolucionesCab.Rows[i]["DVC_COD"].ToString();
                                    }
                                }
                            }
                            if (strCabeceras != "")
                            {
                                // Removes those headers, then renumbers the remaining headers and
                                // their lines consecutively from 1, so the offsets later added to
                                // the counter leave no gaps.
                                dtDevolucionesCab.DefaultView.RowFilter = "DVC_COD not IN(" + strCabeceras + ")";
                                dtDevolucionesCab = dtDevolucionesCab.DefaultView.ToTable();
                                // Assigns -1, -2, … first. While incoming offsets are not
                                // negative, a temporary code never equals a header still waiting,
                                // so lines already moved are not picked up again. Example: headers
                                // 1 and 3 become -1 and -2, and the two loops below flip them to 1
                                // and 2.
                                for (i = 0; i < dtDevolucionesCab.Rows.Count; i++)
                                {
                                    strCabeceras = dtDevolucionesCab.Rows[i]["DVC_COD"].ToString();
                                    for (j = 0; j < dtDevolucionesDet.Rows.Count; j++)
                                    {
                                        if (dtDevolucionesCab.Rows[i]["DVC_COD"].ToString() == dtDevolucionesDet.Rows[j]["DVC_COD"].ToString())
                                        {
                                            dtDevolucionesDet.Rows[j]["DVC_COD"] = ((i + 1) * -1).ToString();
                                        }
                                    }
                                    dtDevolucionesCab.Rows[i]["DVC_COD"] = ((i + 1) * -1).ToString();

                                }

                                // Flips the signs back; values pass through decimal and are stored
                                // as text such as "1".
                                for (i = 0; i < dtDevolucionesCab.Rows.Count; i++)
                                {
                                    dtDevolucionesCab.Rows[i]["DVC_COD"] = (decimal.Parse(dtDevolucionesCab.Rows[i]["DVC_COD"].ToString()) * -1).ToString();

                                }

                                for (i = 0; i < dtDevolucionesDet.Rows.Count; i++)
                                {
                                    dtDevolucionesDet.Rows[i]["DVC_COD"] = (decimal.Parse(dtDevolucionesDet.Rows[i]["DVC_COD"].ToString()) * -1).ToString();

                                }
                            }


                            // For each remaining header, numbers its lines' DVD_ITEM from 1 and
                            // stores the summed CANTIDAD and CANTIDADFRAC in DVC_NOART and
                            // DVC_NOART_FRAC. Example: lines with 2 and 5 units get items 1 and 2
                            // and DVC_NOART 7. This runs only when at least one code was excluded.
                            for (i = 0; i < dtDevolucionesCab.Rows.Count; i++)
                            {
                                decimal decCantidadUnidades = 0;
                                decimal decCantidadFrac = 0;
                                int intItem = 1;
                                for (j = 0; j < dtDevolucionesDet.Rows.Count; j++)
                                {
                                    if (dtDevolucionesCab.Rows[i]["DVC_COD"].ToString() == dtDevolucionesDet.Rows[j]["DVC_COD"].ToString())
                                    {
                                        decCantidadUnidades += decimal.Parse(dtDevolucionesDet.Rows[j]["CANTIDAD"].ToString());
                                        decCantidadFrac += decimal.Parse(dtDevolucionesDet.Rows[j]["CANTIDADFRAC"].ToString());
                                        dtDevolucionesDet.Rows[j]["DVD_ITEM"] = intItem;

                                        intItem++;
                                    }

                                }
                                dtDevolucionesCab.Rows[i]["DVC_NOART"] = decCantidadUnidades;
                                dtDevolucionesCab.Rows[i]["DVC_NOART_FRAC"] = decCantidadFrac;
                            }
                        }

                    }
                }


                DataTable dtContadores = new DataTable();
                // The counter is read after filtering, so the renumbered offsets are what get
                // added to it.
                pStrSql = "select * from CONTADORES where NombreTabla = 'DEVOLUCIONES'";
                ComandoSelect = CrearComando(pStrSql, System.Data.CommandType.Text);
                Recuperar(dtContadores);

                if (dtContadores.Rows.Count == 0)
                    throw new Exception("No se ha encontrado el contador para la tabla DEVOLUCIONES");
                else
                    lngContador = Convert.ToInt64(dtContadores.Rows[0]["contador"]);


                long lngFolio = 0;

                for (i = 0; i < dtDevolucionesDet.Rows.Count; i++)
                {
                    dtDevolucionesDet.Rows[i]["DVC_COD"] = lngContador + int.Parse(dtDevolucionesDet.Rows[i]["DVC_COD"].ToString());
                }
                // Same numbering as in guardarTransferenciaSinKardex; each header is also marked
                // DVC_ESTADO "K", and lngFolio again ends at the last header's code.
                for (i = 0; i < dtDevolucionesCab.Rows.Count; i++)
                {
                    lngFolio = lngContador + int.Parse(dtDevolucionesCab.Rows[i]["DVC_COD"].ToString());
                    dtDevolucionesCab.Rows[i]["DVC_COD"] = lngContador + int.Parse(dtDevolucionesCab.Rows[i]["DVC_COD"].ToString());
                    dtDevolucionesCab.Rows[i]["DVC_ESTADO"] = "K";
                }


                for (i = 0; i < dtDevolucionesCab.Rows.Count; i++)
                {
                    if (strEntrada == "")
                        strEntrada = dtDevolucionesCab.Rows[i]["DVC_COD"].ToString();
                    else
                    {
                        strEntrada = strEntrada + "," + dtDevolucionesCab.Rows[i]["DVC_COD"].ToString();
                    }

                    if (strGuias == "")
                        strGuias = dtDevolucionesCab.Rows[i]["GR_ID"].ToString();
                    else
                    {
                        strGuias = strGuias + "," + dtDevolucionesCab.Rows[i]["GR_ID"].ToString();
                    }
                }

                lngContador = lngFolio;




                dtContadores.Rows[0]["contador"] = lngContador;
                dtContadores.TableName = "CONTADORES";
                dtContadores.PrimaryKey = new DataColumn[] { dtContadores.Columns["NombreTabla"], dtContadores.Columns["Tipo"] };

                dtDevolucionesCab.PrimaryKey = new DataColumn[] {dtDevolucionesCab.Columns["DVC_COD"],dtDevolucionesCab.Columns["GR_ID"] };
                dtDevolucionesDet.PrimaryKey = new DataColumn[] { dtDevolucionesDet.Columns["DVD_ITEM"], dtDevolucionesDet.Columns["DVC_COD"], dtDevolucionesDet.Columns["GR_ID"]};


                // Each header is handled alone: its lines are selected by DVC_COD, the header goes
                // into a one-row clone, and the matching valor_POS rows are collected, so
                // obtenerTablasKardex sees one header at a time.
                foreach (DataRow rowGuiaCabecera in dtDevolucionesCab.Rows)
                {
                    dtDevolucionesDet.DefaultView.RowFilter = "DVC_COD="+ rowGuiaCabecera["DVC_COD"].ToString();
                    DataTable dtDetalleGuia = dtDevolucionesDet.DefaultView.ToTable();
                    DataTable dtCabeceraGuia = dtDevolucionesCab.Clone();
                    DataTable dtValorPosArticulos = dtArticulosValorPos.Clone();
                    
                    // ItemArray copies the header's values into the clone, so saving
                    // dtCabeceraGuia writes only this header.
                    dtCabeceraGuia.Rows.Add(rowGuiaCabecera.ItemArray); 
                    dtCabeceraGuia.PrimaryKey = new DataColumn[] { dtCabeceraGuia.Columns["DVC_COD"], dtCabeceraGuia.Columns["GR_ID"] };
                    dtDetalleGuia.PrimaryKey = new DataColumn[] { dtDetalleGuia.Columns["DVD_ITEM"], dtDetalleGuia.Columns["DVC_COD"], dtDetalleGuia.Columns["GR_ID"] };

                    foreach (DataRow rowGuiaDetalle in dtDetalleGuia.Rows)
                    {
                        // Compares trimmed codes and copies only the first matching row; a line
                        // with no match adds nothing.
                        foreach (DataRow rowArticuloValorPos in dtArticulosValorPos.Rows)
                        {
                            if(rowGuiaDetalle["PR_COD"].ToString().Trim().Equals(rowArticuloValorPos["codigo"].ToString().Trim()))
                            {
                                dtValorPosArticulos.Rows.Add(rowArticuloValorPos.ItemArray);
                                break;
                            }
                        }
                    }



                    string pStrSalidaOrigen = "STRASPASOS";
                    string pStrSalidaOrigenMat = "STRASPASOSMAT";
                    string pStrMensajeSalida = "SALIDA DE MERCADERIA TRANSFERENCIA ENTRE BODEGAS ";
                    // Origin-side tables use the STRASPASOS names and "Origen"; the destination
                    // side below uses TRASPASOS and "Destino", both built from the same header,
                    // lines and parameters.
                    dsTablas = obtenerTablasKardex(dtCabeceraGuia, 
                        dtDetalleGuia,
                        dtParametros,
                        dtValorPosArticulos,
                        pStrSalidaOrigen,
                        pStrSalidaOrigenMat,
                        "Origen",
                        pStrMensajeSalida);

                    string pStrEntradaDestino = "TRASPASOS";
                    string pStrEntradaDestinoMat = "TRASPASOSMAT";
                    string pMensajeEntrada = "ENTRADA DE MERCADERIA TRANSFERENCIA ENTRE BODEGAS ";
                    dsTrasladosMat = obtenerTablasKardex(dtCabeceraGuia,
                        dtDetalleGuia,
                        dtParametros,
                        dtValorPosArticulos,
                        pStrEntradaDestino,
                        pStrEntradaDestinoMat,
                        "Destino",
                        pMensajeEntrada);


                    
                    

                    ADEnvioCorreo enviarCorreo=new ADEnvioCorreo();

                    // The mail server comes from the application settings.
                    enviarCorreo.servidorcorreos = Properties.Settings.Default.ServidorCorreos;
                    // A null dataset or any empty table in it sends a notice mail, rolls back the
                    // local transaction and returns a message without the OK prefix. Kardex tables
                    // already committed by GrabarTablas for earlier headers are not undone by this
                    // rollback.
                    if (dsTablas != null)
                    {
                        foreach (DataTable dtTablas in dsTablas.Tables)
                        {
                            if (dtTablas.Rows.Count<=0)
                            {
                                // The subject shows the counter value already updated above; the
                                // body names the origin warehouse and the empty table.
                                enviarCorreo.EnviarCorreo("abastecimiento@distribuidora.example", "supervision@distribuidora.example", "", "Transferencia [" + dtContadores.Rows[0]["Contador"]?.ToString() + "]", "Transferencias entre bodegas, error al generar KARDEX, tablas de Bodega Orígen." + dtDevolucionesCab.Rows[0]["DVC_bodega_origen"]?.ToString() + "tabla orígen" + dtTablas.TableName.ToString() + ".", "");
                                Transaccion.Rollback();
                                return "No existen registros en tablas Orígen."+ dtTablas.TableName.ToString();
                            }
                        }
                    }
                    else
                    {
                        enviarCorreo.EnviarCorreo("abastecimiento@distribuidora.example", "supervision@distribuidora.example", "", "Transferencia [" + dtContadores.Rows[0]["Contador"]?.ToString() + "]", "Transferencias entre bodegas, error al generar KARDEX, no existen registros en tablas de Bodega Orígen." + dtDevolucionesCab.Rows[0]["DVC_bodega_origen"]?.ToString() + "tabla orígen", "");
                        Transaccion.Rollback();
                        return "Error, no existen registros en tablas, Bodega Orígen.";
                    }

                    // Same check for the destination dataset, naming the destination warehouse.
                    if (dsTrasladosMat != null)
                    {
                        foreach (DataTable dtTablas in dsTrasladosMat.Tables)
                        {
                            if (dtTablas.Rows.Count <= 0)
                            {
                                enviarCorreo.EnviarCorreo("abastecimiento@distribuidora.example", "supervision@distribuidora.example", "", "Transferencia [" + dtContadores.Rows[0]["Contador"]?.ToString() + "]", "Transferencias entre bodegas, error al generar KARDEX, tablas de Bodega Destino." + dtDevolucionesCab.Rows[0]["DVC_bodega_destino"]?.ToString()+ "tabla destino"+ dtTablas.TableName.ToString() + ".", "");
                                Transaccion.Rollback();
                                return "No existen registros en tablas Destino. "+ dtTablas.TableName.ToString();
                            }
                        }
                    }
                    else
                    {
                        enviarCorreo.EnviarCorreo("abastecimiento@distribuidora.example", "supervision@distribuidora.example", "", "Transferencia [" + dtContadores.Rows[0]["Contador"]?.ToString() + "]", "Transferencias entre bodegas, error al generar KARDEX, no existen registros en tablas de Bodega Destino." + dtDevolucionesCab.Rows[0]["DVC_bodega_destino"]?.ToString() + "tabla destino", "");
                        Transaccion.Rollback();
                        return "Error, no existen registros en tablas, Bodega Destino.";
                    }


                    // Counter, header and lines are written through the local transaction in each
                    // iteration, while the kardex tables go through LD_EASY.
                    Grabar(dtContadores);
                    Grabar(dtCabeceraGuia);
                    Grabar(dtDetalleGuia);
                    DataSet dsGrabar = new DataSet();

                    dsGrabar.Tables.Add(dsTablas.Tables[0].Copy());
                    dsGrabar.Tables.Add(dsTablas.Tables[1].Copy());
                    dsGrabar.Tables.Add(dsTablas.Tables[3].Copy());

                    // Origin tables 0, 1 and 3 are merged into the destination tables with
                    // preserveChanges true, so one dataset carries both sides; table 2 is not
                    // written.
                    dsTrasladosMat.Tables[0].Merge(dsTablas.Tables[0], true);
                    dsTrasladosMat.Tables[1].Merge(dsTablas.Tables[1], true);
                    dsTrasladosMat.Tables[3].Merge(dsTablas.Tables[3], true);

                    dsGrabar = new DataSet();
                    dsGrabar.Tables.Add(dsTrasladosMat.Tables[0].Copy());
                    dsGrabar.Tables.Add(dsTrasladosMat.Tables[1].Copy());
                    dsGrabar.Tables.Add(dsTrasladosMat.Tables[3].Copy());

                    // GrabarTablas returns its own transaction, committed right away; clearing the
                    // variable keeps the catch block from rolling back a committed transaction.
                    Transaccion3 = ld_easy.GrabarTablas(dsGrabar);
                    Transaccion3.Commit();
                    Transaccion3 = null;
                }

                
                // The local transaction holding counter, headers and lines commits only after
                // every header's kardex tables were written.
                Transaccion.Commit();

                // With excluded codes the result is "OK|counter|codes|entries|guides"; without
                // them the literal SN takes that place and an empty field follows, e.g.
                // "OK|502|SN||501,502|7,9".
                if (strCodigosP != "")
                    return "OK|" + lngContador.ToString() + "|" + strCodigosP + "|" + strEntrada + "|" + strGuias;

                return "OK|" + lngContador.ToString() + "|SN|" + strCodigosP + "|" + strEntrada + "|" + strGuias;
            }
            catch (Exception ex)
            {
                // Rolls back whichever transactions are still set and returns the exception
                // message.
                if (Transaccion != null)
                    Transaccion.Rollback();
                if (Transaccion2 != null)
                    Transaccion2.Rollback();
                if (Transaccion3 != null)
                    Transaccion3.Rollback();


                return ex.Message;
            }

        }

        /// <summary>
        /// Follows guardarTransferenciaKardex for filtering, renumbering and the counter. Stock and
        /// valor_POS come from DTstockArticulos and DTValor_Pos, and no kardex tables or
        /// reservations are produced. It saves counter, headers and lines, commits, and returns a
        /// DataSet with copies of the final header and detail tables plus a one-row "Resultado"
        /// table whose texto column holds the OK string. On failure the DataSet holds only an
        /// "Error" table with the message.
        /// </summary>
        public DataSet guardarTransferenciaKardex_Easy(DataTable dtDevolucionesCab,
            DataTable dtDevolucionesDet,
            DataTable dtParametros,
            DataTable dtArticulosValorPos,
            DataTable DTstockArticulos,
            DataTable DTValor_Pos)
        {
            string pStrSql = "";
            string strEntrada = "";
            string strGuias = "";
            DataSet DSresul = new DataSet();
            Transaccion = CrearTransaccion();
            try
            {
                long lngContador = 0;

                DataSet dsTablas;
                DataSet dsTrasladosMat = new DataSet();
                int i;
                int j;
                string strHeres = "";
                string strCabeceras = "";
                string strCodigosP = "";
                {
                    for (i = 0; i < dtDevolucionesDet.Rows.Count; i++)
                    {
                        if (strHeres == "")
                            strHeres = "'" + dtDevolucionesDet.Rows[i]["PR_COD"].ToString().ToString() + "'";
                        else
                        {
                            strHeres = strHeres + ",'" + dtDevolucionesDet.Rows[i]["PR_COD"].ToString() + "'";
                        }
                    }


                    DataTable dtStock = new DataTable();
                    DataTable dtValorPos = new DataTable();

                    // Works on copies, so setting primary keys here leaves the caller's tables
                    // unchanged.
                    dtStock = DTstockArticulos.Copy();
                    dtValorPos = DTValor_Pos.Copy();

                    // Empty stock or valor_POS input skips the check and keeps every line.
                    if (dtStock.Rows.Count > 0 && dtValorPos.Rows.Count > 0)
                    {
                        dtStock.PrimaryKey = new DataColumn[] { dtStock.Columns["CODIGO"] };
                        dtValorPos.PrimaryKey = new DataColumn[] { dtValorPos.Columns["CODIGO"] };
                        DataRow rowPosicionStock;
                        DataRow rowPosicionValorPos;
                        strHeres = "";
                        for (i = 0; i < dtDevolucionesDet.Rows.Count; i++)
                        {
                            rowPosicionStock = dtStock.Rows.Find(dtDevolucionesDet.Rows[i]["PR_COD"].ToString());
                            rowPosicionValorPos = dtValorPos.Rows.Find(dtDevolucionesDet.Rows[i]["PR_COD"].ToString());
                            long lngCantidadUnidad = long.Parse(dtDevolucionesDet.Rows[i]["CANTIDAD"].ToString());
                            long lngCantidadFracc = long.Parse(dtDevolucionesDet.Rows[i]["CANTIDADFRAC"].ToString());
                            long lngExistencias = long.Parse(rowPosicionStock["EXISTENCIAS"].ToString());
                            long lngValorPos = long.Parse(rowPosicionValorPos["valor_POS"].ToString());

                            // Same test as above: CANTIDADFRAC plus CANTIDAD times valor_POS must
                            // not exceed EXISTENCIAS, or the code is excluded.
                            lngCantidadFracc = lngCantidadFracc + (lngCantidadUnidad * lngValorPos);
                            if (lngCantidadFracc > lngExistencias)
                            {
                                if (strHeres == "")
                                    strHeres = "'" + dtDevolucionesDet.Rows[i]["PR_COD"].ToString() + "'";
                                else
                                {
                                    strHeres = strHeres + ",'" + dtDevolucionesDet.Rows[i]["PR_COD"].ToString() + "'";
                                }
                            }

                        }

                        strCodigosP = strHeres;




                        if (strHeres != "")
                        {
                            // Exclusion, removal of headers left empty, renumbering and the
                            // DVD_ITEM and total recomputation follow the same steps and rules as
                            // in guardarTransferenciaKardex.
                            dtDevolucionesDet.DefaultView.RowFilter = "PR_COD NOT IN(" + strHeres + ")";
                            dtDevolucionesDet = dtDevolucionesDet.DefaultView.ToTable();
                            for (i = 0; i < dtDevolucionesCab.Rows.Count; i++)
                            {
                                bool existe = false;
                                for (j = 0; j < dtDevolucionesDet.Rows.Count; j++)
                                {
                                    if (dtDevolucionesCab.Rows[i]["DVC_COD"].ToString() == dtDevolucionesDet.Rows[j]["DVC_COD"].ToString())
                                    {
                                        existe = true;
                                        break;
                                    }
                                }
                                if (!existe)
                                {
                                    if (strCabeceras == "")
                                        strCabeceras = dtDevolucionesCab.Rows[i]["DVC_COD"].ToString();
                                    else
                                    {
                                        strCabeceras = strCabeceras + "," + dtDevolucionesCab.Rows[i]["DVC_COD"].ToString();
                                    }
                                }
                            }
                            if (strCabeceras != "")
                            {
                                dtDevolucionesCab.DefaultView.RowFilter = "DVC_COD not IN(" + strCabeceras + ")";
                                dtDevolucionesCab = dtDevolucionesCab.DefaultView.ToTable();
                                // Temporary negative codes again keep lines already moved from
                                // matching a later header before the signs are flipped.
                                for (i = 0; i < dtDevolucionesCab.Rows.Count; i++)
                                {
                                    strCabeceras = dtDevolucionesCab.Rows[i]["DVC_COD"].ToString();
                                    for (j = 0; j < dtDevolucionesDet.Rows.Count; j++)
                                    {
                                        if (dtDevolucionesCab.Rows[i]["DVC_COD"].ToString() == dtDevolucionesDet.Rows[j]["DVC_COD"].ToString())
                                        {
                                            dtDevolucionesDet.Rows[j]["DVC_COD"] = ((i + 1) * -1).ToString();
                                        }
                                    }
                                    dtDevolucionesCab.Rows[i]["DVC_COD"] = ((i + 1) * -1).ToString();

                                }

                                for (i = 0; i < dtDevolucionesCab.Rows.Count; i++)
                                {
                                    dtDevolucionesCab.Rows[i]["DVC_COD"] = (decimal.Parse(dtDevolucionesCab.Rows[i]["DVC_COD"].ToString()) * -1).ToString();

                                }

                                for (i = 0; i < dtDevolucionesDet.Rows.Count; i++)
                                {
                                    dtDevolucionesDet.Rows[i]["DVC_COD"] = (decimal.Parse(dtDevolucionesDet.Rows[i]["DVC_COD"].ToString()) * -1).ToString();

                                }
                            }


                            for (i = 0; i < dtDevolucionesCab.Rows.Count; i++)
                            {
                                decimal decCantidadUnidades = 0;
                                decimal decCantidadFrac = 0;
                                int intItem = 1;
                                for (j = 0; j < dtDevolucionesDet.Rows.Count; j++)
                                {
                                    if (dtDevolucionesCab.Rows[i]["DVC_COD"].ToString() == dtDevolucionesDet.Rows[j]["DVC_COD"].ToString())
                                    {
                                        decCantidadUnidades += decimal.Parse(dtDevolucionesDet.Rows[j]["CANTIDAD"].ToString());
                                        decCantidadFrac += decimal.Parse(dtDevolucionesDet.Rows[j]["CANTIDADFRAC"].ToString());
                                        dtDevolucionesDet.Rows[j]["DVD_ITEM"] = intItem;

                                        intItem++;
                                    }

                                }
                                dtDevolucionesCab.Rows[i]["DVC_NOART"] = decCantidadUnidades;
                                dtDevolucionesCab.Rows[i]["DVC_NOART_FRAC"] = decCantidadFrac;
                            }
                        }

                    }
                }


                DataTable dtContadores = new DataTable();
                // Counter read after filtering, as in guardarTransferenciaKardex; without a
                // DEVOLUCIONES row the Error table is returned.
                pStrSql = "select * from CONTADORES where NombreTabla = 'DEVOLUCIONES'";
                ComandoSelect = CrearComando(pStrSql, System.Data.CommandType.Text);
                Recuperar(dtContadores);

                if (dtContadores.Rows.Count == 0)
                    throw new Exception("No se ha encontrado el contador para la tabla DEVOLUCIONES");
                else
                    lngContador = Convert.ToInt64(dtContadores.Rows[0]["contador"]);


                long lngFolio = 0;

                for (i = 0; i < dtDevolucionesDet.Rows.Count; i++)
                {
                    dtDevolucionesDet.Rows[i]["DVC_COD"] = lngContador + int.Parse(dtDevolucionesDet.Rows[i]["DVC_COD"].ToString());
                }
                for (i = 0; i < dtDevolucionesCab.Rows.Count; i++)
                {
                    lngFolio = lngContador + int.Parse(dtDevolucionesCab.Rows[i]["DVC_COD"].ToString());
                    dtDevolucionesCab.Rows[i]["DVC_COD"] = lngContador + int.Parse(dtDevolucionesCab.Rows[i]["DVC_COD"].ToString());
                    // Headers get the new counter-based code and DVC_ESTADO "K" before saving.
                    dtDevolucionesCab.Rows[i]["DVC_ESTADO"] = "K";
                }


                for (i = 0; i < dtDevolucionesCab.Rows.Count; i++)
                {
                    if (strEntrada == "")
                        strEntrada = dtDevolucionesCab.Rows[i]["DVC_COD"].ToString();
                    else
                    {
                        strEntrada = strEntrada + "," + dtDevolucionesCab.Rows[i]["DVC_COD"].ToString();
                    }

                    if (strGuias == "")
                        strGuias = dtDevolucionesCab.Rows[i]["GR_ID"].ToString();
                    else
                    {
                        strGuias = strGuias + "," + dtDevolucionesCab.Rows[i]["GR_ID"].ToString();
                    }
                }

                lngContador = lngFolio;




                dtContadores.Rows[0]["contador"] = lngContador;
                dtContadores.TableName = "CONTADORES";
                dtContadores.PrimaryKey = new DataColumn[] { dtContadores.Columns["NombreTabla"], dtContadores.Columns["Tipo"] };

                dtDevolucionesCab.PrimaryKey = new DataColumn[] { dtDevolucionesCab.Columns["DVC_COD"], dtDevolucionesCab.Columns["GR_ID"] };
                dtDevolucionesDet.PrimaryKey = new DataColumn[] { dtDevolucionesDet.Columns["DVD_ITEM"], dtDevolucionesDet.Columns["DVC_COD"], dtDevolucionesDet.Columns["GR_ID"] };

                // Counter row, headers and lines are written in the one local transaction; no
                // reservation or kardex step follows.
                Grabar(dtContadores);
                Grabar(dtDevolucionesCab);
                Grabar(dtDevolucionesDet);

                Transaccion.Commit();

                // The result string has the same format as in guardarTransferenciaKardex but is
                // wrapped in a table named Resultado.
                DataTable dtResultado = new DataTable();
                dtResultado.Columns.Add("texto");
                DataRow rBusqueda = dtResultado.NewRow();

                if (strCodigosP != "")
                { rBusqueda["texto"] = "OK|" + lngContador.ToString() + "|" + strCodigosP + "|" + strEntrada + "|" + strGuias; }
                else { rBusqueda["texto"] = "OK|" + lngContador.ToString() + "|SN|" + strCodigosP + "|" + strEntrada + "|" + strGuias; }

                dtResultado.Rows.Add(rBusqueda);
                dtResultado.TableName = "Resultado";

                // The returned header and detail tables hold the filtered rows with their final
                // DVC_COD, DVD_ITEM and totals.
                DSresul.Tables.Add(dtDevolucionesCab.Copy());
                DSresul.Tables.Add(dtDevolucionesDet.Copy());
                DSresul.Tables.Add(dtResultado.Copy());


                return DSresul;
            }
            catch (Exception ex)
            {
                // Callers tell success from failure by whether the DataSet holds a Resultado table
                // or an Error table.
                if (Transaccion != null)
                    Transaccion.Rollback();

                DataTable dtErrorD = new DataTable();
                dtErrorD.Columns.Add("texto");
                DataRow rBusquedaD = dtErrorD.NewRow();
                rBusquedaD["texto"] = ex.Message;
                dtErrorD.Rows.Add(rBusquedaD);
                dtErrorD.TableName = "Error";
                DSresul.Tables.Add(dtErrorD);

                return DSresul;
            }

        }

        /// <summary>
        /// Deletes the picking rows of type DV for the first header's DVC_COD when insertarPicking
        /// is true. It then sets that header's DVC_ESTADO to "P" and dvc_usuario_revision from the
        /// same row, all in one transaction. Only the first header row is read, and the method
        /// returns "OK" or the exception message after rollback.
        /// </summary>
        public string cambiar_estadoTransferencias(DataTable dtDevolucionesCab,
            DataTable dtDevolucionesDet,
            DataTable dtParametros,
            DataTable dtArticulosValorPos, 
            bool insertarPicking)
        {
            string pStrSql = "";
            Transaccion = CrearTransaccion();
            try

            {


                DataSet DSresul = new DataSet();
                DataTable DTdatos = new DataTable();
                if (insertarPicking)
                { 
                // The DELETE runs through ComandoInsert, with the folio passed as a parameter.
                pStrSql = " Delete from PICKING where P_FOL=@folio and P_TIPO='DV' ";
                ComandoInsert = CrearComando(pStrSql, System.Data.CommandType.Text);
                agregarParametro(ComandoInsert, "@folio", dtDevolucionesCab.Rows[0]["DVC_COD"]);
                EjecutarNoQuery(ComandoInsert);

                }

                // Values go in as parameters; SET LANGUAGE english runs in the same batch ahead of
                // the UPDATE.
                pStrSql = "SET LANGUAGE english UPDATE DEVOLUCION_CAB SET DVC_ESTADO='P',dvc_usuario_revision=@usuario WHERE DVC_COD=@codigo";
                ComandoUpdate = CrearComando(pStrSql, System.Data.CommandType.Text);
                agregarParametro(ComandoUpdate, "@usuario", dtDevolucionesCab.Rows[0]["dvc_usuario_revision"].ToString());
                agregarParametro(ComandoUpdate, "@codigo", dtDevolucionesCab.Rows[0]["DVC_COD"]);
                EjecutarNoQuery(ComandoUpdate);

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
        /// Creates the parameter through the command itself, so it matches the command's provider;
        /// a C# null becomes DBNull.Value, which the database receives as NULL.
        /// </summary>
        private void agregarParametro(IDbCommand comando, string nombre, object valor)
        {
            IDbDataParameter parametro = comando.CreateParameter();
            parametro.ParameterName = nombre;
            parametro.Value = valor ?? DBNull.Value;
            comando.Parameters.Add(parametro);
        }

        /// <summary>
        /// Wraps a value in single quotes as an SQL literal and doubles any apostrophe inside, e.g.
        /// AB'1 becomes 'AB''1'; a null value yields ''.
        /// </summary>
        private static string literalCodigo(object codigo)
        {
            return "'" + Convert.ToString(codigo).Replace("'", "''") + "'";
        }


    }
    }
