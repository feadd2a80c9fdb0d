/*
 * Records transfers of goods between warehouses and serves the lookups that transfer screens need.
 * A transfer is closed by setting its DEVOLUCION_CAB header to state 'T'. Some overloads first
 * insert a PICKING summary row. The moverKardex overloads also build an exit movement for the
 * origin and an entry movement for the destination through obtenerTablasKardex and
 * ingresarjardex1, merge them, and save them through LD_EASY in a second transaction. Every method
 * reuses the instance fields Transaccion, ComandoSelect, ComandoInsert, ComandoUpdate and krdex,
 * overwriting them on each call. Text spliced into SQL goes through escaparSql, while code lists
 * in the bulk-transfer queries become numbered @cod parameters.
 */
using System;
using System.Data;
using System.Linq;
using EasySoft.LogicaDatos;
using Registro_EventLog;
using System.Data.SqlClient;
using System.Collections.Generic;
using LogicaNegociosRecepcionProxy;

namespace Bodega.LogicaDatos
{
    public partial class LD_Articulos :ADGenerico
    {
        #region TRANSFERENCIAS_MOVIL_EASY

        /// <summary>
        /// metodo para marcar la transferencia como realizada y registrar el picking
        /// </summary>
        /// <param name="dtDevolucionesCab"></param>
        /// <param name="dtDevolucionesDet"></param>
        /// <param name="dtParametros"></param>
        /// <param name="dtArticulosValorPos"></param>
        /// <param name="insertarPicking"></param>
        /// <returns></returns>
        public string moverKardex_Easy(DataTable dtDevolucionesCab, DataTable dtDevolucionesDet, DataTable dtParametros, DataTable dtArticulosValorPos,bool insertarPicking)
        {
            String comandoSql = "";
            // Opens the transaction and keeps it in the shared Transaccion field; the Commit at
            // the end of the try and the Rollback in the catch both act on it.
            this.Transaccion = this.CrearTransaccion();
            try
            {
                // When insertarPicking is false, only the header update below runs, which makes
                // the call equivalent to the four-argument overload.
                if (insertarPicking)
                {
                    // P_NOITEMS counts detail lines, not units: three lines give 3 whatever their
                    // quantities.
                    decimal totalEntero = (decimal)dtDevolucionesDet.Rows.Count;
                    decimal totalFraccion = 0;
                    string codigo = "";
                    DataTable dtPicking = new DataTable();
                    // Builds a quoted, comma-separated list for the IN clause, e.g. codes A1 and
                    // B'2 become 'A1','B''2'. With no detail rows the list stays empty and the
                    // query ends in "in()", which SQL Server rejects, so control goes to the
                    // catch.
                    for (int i = 0; i < dtDevolucionesDet.Rows.Count; i++)
                    {
                        if (codigo=="")
	                       codigo = "'"+escaparSql(dtDevolucionesDet.Rows[i]["pr_cod"].ToString())+"'";
                        else
                            codigo = codigo + ",'"+escaparSql(dtDevolucionesDet.Rows[i]["pr_cod"].ToString())+"'";
                    }
                    // Converts each line to smallest units as pr_cantumorig times whole units plus
                    // the fractional units, e.g. 10 per pack, 2 packs and 3 loose gives 23.
                    comandoSql = "SELECT (pr_cantumorig*d.cantidad)+d.cantidadfrac AS cantidad " +
                                " FROM dbo.ARTICULO AS a WITH(NOLOCK)"+
                                "INNER JOIN  dbo.DEVOLUCION_DET AS d WITH(NOLOCK) " +
                                "ON a.pr_cod=d.pr_cod "+
                                " WHERE DVC_COD=" + dtDevolucionesCab.Rows[0]["DVC_COD"].ToString() +
                                " AND d.pr_cod in(" + codigo + ")";
                    this.ComandoSelect = CrearComando(comandoSql, CommandType.Text);
                    dtPicking = new DataTable();
                    this.Recuperar(dtPicking);
                    // Adds up the per-line units into P_NOART, e.g. lines of 23 and 5 give 28;
                    // decimal.Parse throws on a NULL quantity, since that converts to an empty
                    // string.
                    for (int i = 0; i < dtPicking.Rows.Count; i++)
                    {
                        totalFraccion += decimal.Parse(dtPicking.Rows[i]["cantidad"].ToString());
                    }
                    // SET LANGUAGE english governs how SQL Server reads the date text from
                    // fecha_mov; P_FECHAFIN always receives the fixed literal shown, and the row
                    // is keyed by the transfer number in P_FOL.
                    comandoSql = " SET LANGUAGE english Insert into PICKING (P_FOL, US_LOGIN, P_FECHAINI, P_FECHAFIN, P_NOITEMS, P_NOART, P_TIPO,pkg_grupo) values(" + dtDevolucionesCab.Rows[0]["DVC_COD"].ToString()
                        + ",'" + escaparSql(dtDevolucionesCab.Rows[0]["dvc_usuario_revision"].ToString()) + "','" + dtParametros.Rows[0]["fecha_mov"].ToString() + "','1900-01-01 00:00:00'," + totalEntero.ToString() + "," + totalFraccion.ToString() + ",'DV',0)";
                    ComandoInsert = CrearComando(comandoSql, CommandType.Text);
                    EjecutarNoQuery(ComandoInsert);
                }


                // Marks the header as 'T' and stores the reviewing user. It runs after the picking
                // insert, so Commit is reached only when both statements succeeded.
                comandoSql = @"SET LANGUAGE english UPDATE DEVOLUCION_CAB SET DVC_ESTADO='T',dvc_usuario_revision='" + escaparSql(dtDevolucionesCab.Rows[0]["dvc_usuario_revision"].ToString()) +
                            "' WHERE DVC_COD=" + dtDevolucionesCab.Rows[0]["DVC_COD"].ToString();
                ComandoUpdate = CrearComando(comandoSql, CommandType.Text);
                EjecutarNoQuery(ComandoUpdate);

                this.Transaccion.Commit();

                // Success is reported by the literal "OK"; any other return value is the text of
                // the exception that caused the rollback.
                return "OK";
            }
            catch (Exception ex)
            {
                // Guards the rollback because the catch can be reached with no transaction stored.
                if (this.Transaccion != null)
                    this.Transaccion.Rollback();
                return ex.Message;
            }
        }

        /// <summary>
        /// Overload without the picking flag: only the header state and reviewer are updated,
        /// inside its own transaction.
        /// </summary>
        public string moverKardex_Easy(DataTable dtDevolucionesCab, DataTable dtDevolucionesDet, DataTable dtParametros, DataTable dtArticulosValorPos)
        {
            String comandoSql = "";
            this.Transaccion = this.CrearTransaccion();
            try
            {
                comandoSql = @"SET LANGUAGE english UPDATE DEVOLUCION_CAB SET DVC_ESTADO='T',dvc_usuario_revision='" + escaparSql(dtDevolucionesCab.Rows[0]["dvc_usuario_revision"].ToString()) +
                            "' WHERE DVC_COD=" + dtDevolucionesCab.Rows[0]["DVC_COD"].ToString();
                ComandoUpdate = CrearComando(comandoSql, CommandType.Text);
                EjecutarNoQuery(ComandoUpdate);

                this.Transaccion.Commit();

                return "OK";
            }
            catch (Exception ex)
            {
                // On failure the header update is undone and the exception text is returned
                // instead of "OK".
                if (this.Transaccion != null)
                    this.Transaccion.Rollback();

                return ex.Message;
            }
        }

        /// <summary>
        /// metodo para insertar mov de kardex de transferencias
        /// </summary>
        /// <param name="dtDevolucionesCab"></param>
        /// <param name="dtDevolucionesDet"></param>
        /// <param name="dtParametros"></param>
        /// <param name="dtArticulosValorPos"></param>
        /// <returns></returns>
        public string moverKardex(DataTable dtDevolucionesCab, DataTable dtDevolucionesDet, DataTable dtParametros, DataTable dtArticulosValorPos)
        {
            // Two transactions are involved: Transaccion on this object's connection for the
            // header update, and the one that LD_EASY.GrabarTablas returns for the kardex tables;
            // the kardex one is committed first.
            String comandoSql = "";
            // Starts as null so the catch rolls it back only once GrabarTablas has returned a
            // transaction.
            IDbTransaction transaccionKardex = null;
            this.Transaccion = this.CrearTransaccion();
            try
            {
                // This LD_EASY instance supplies the reserved quantities and saves the merged
                // kardex tables.
                LD_EASY obSentencia = new LD_EASY("PLBODEGA", "BODCONEASY");
                String tipo_T, tipo_c;
                DataSet dsDataEntradaOrigen, dsDataSalidaDestino;
                DataSet ds = new DataSet();

                // The header is updated before any kardex work, but it is committed only at the
                // end, after the kardex tables were saved.
                comandoSql = @"SET LANGUAGE english UPDATE DEVOLUCION_CAB SET DVC_ESTADO='T',dvc_usuario_revision='" + escaparSql(dtDevolucionesCab.Rows[0]["dvc_usuario_revision"].ToString()) +
                            "' WHERE DVC_COD=" + dtDevolucionesCab.Rows[0]["DVC_COD"].ToString();
                ComandoUpdate = CrearComando(comandoSql, CommandType.Text);
                EjecutarNoQuery(ComandoUpdate);

                // The origin warehouse id is used only for the reserved-stock lookup further down.
                string bodegaOrigen = dtDevolucionesCab.Rows[0]["DVC_bodega_origen"].ToString();

                // The movement type and document type strings for the exit side; the destination
                // side below uses its own pair.
                tipo_T = "STRASPASOS";
                tipo_c = "STRASPASOSMAT";
                string txt_Referencia = "SALIDA DE MERCADERIA TRANSFERENCIA ENTRE BODEGAS ";
                // Passing "Origen" makes obtenerTablasKardex read the oficinaOrigen,
                // idBodegaOrigen, sucursalOrigen and centroCostoOrigen columns of dtParametros.
                dsDataEntradaOrigen = obtenerTablasKardex(dtDevolucionesCab, dtDevolucionesDet, dtParametros, dtArticulosValorPos,
                                                            tipo_T, tipo_c, "Origen", txt_Referencia);


                //************ para el destino
                tipo_T = "TRASPASOS";
                tipo_c = "TRASPASOSMAT";
                txt_Referencia = "ENTRADA DE MERCADERIA TRANSFERENCIA ENTRE BODEGAS ";


                // Passing "Destino" makes the same builder read the ...Destino columns, so both
                // movements come from one dtParametros row.
                dsDataSalidaDestino = obtenerTablasKardex(dtDevolucionesCab, dtDevolucionesDet, dtParametros, dtArticulosValorPos,
                                                         tipo_T, tipo_c, "Destino", txt_Referencia);



                DataTable dtCallCenter;
                // Reserved quantities for the detail codes in the origin warehouse. Keying the
                // table on codigo enables Rows.Find, and setting the key throws if two rows share
                // a codigo.
                dtCallCenter = obSentencia.articulosReservados(dtDevolucionesDet, bodegaOrigen);
                dtCallCenter.PrimaryKey = new DataColumn[] { dtCallCenter.Columns["codigo"] };

                DataRow drCallCenter; ;

                // Only the origin rows in table 3 get their reservados value, and this happens
                // before the merge, so destination rows keep what TablasKardex put there. Codes
                // with no reservation row also stay unchanged.
                for (int i = 0; i < dsDataEntradaOrigen.Tables[3].Rows.Count; i++)
                {
                    drCallCenter = dtCallCenter.Rows.Find(dsDataEntradaOrigen.Tables[3].Rows[i]["codigo"].ToString());
                    if (drCallCenter != null)
                    {
                        dsDataEntradaOrigen.Tables[3].Rows[i]["reservados"] = drCallCenter["RESERVADOS"];
                    }
                }


                // Appends the destination rows into the origin tables. Where those tables define
                // primary keys, rows with matching keys are merged instead, and preserveChanges
                // true keeps the origin values.
                dsDataEntradaOrigen.Tables[0].Merge(dsDataSalidaDestino.Tables[0], true);
                dsDataEntradaOrigen.Tables[1].Merge(dsDataSalidaDestino.Tables[1], true);
                dsDataEntradaOrigen.Tables[3].Merge(dsDataSalidaDestino.Tables[3], true);
                dsDataEntradaOrigen.Tables[2].Merge(dsDataSalidaDestino.Tables[2], true);


                // Copies are needed because a DataTable that already belongs to a DataSet cannot
                // be added to another one. The tables are added in index order 0 to 3, the order
                // GrabarTablas receives them in.
                ds = new DataSet();
                
                    ds.Tables.Add(dsDataEntradaOrigen.Tables[0].Copy());
                    ds.Tables.Add(dsDataEntradaOrigen.Tables[1].Copy());
                    ds.Tables.Add(dsDataEntradaOrigen.Tables[2].Copy());
                    ds.Tables.Add(dsDataEntradaOrigen.Tables[3].Copy());
                    // GrabarTablas hands back an open transaction; it is committed here, before
                    // this object's own transaction.
                    transaccionKardex = obSentencia.GrabarTablas(ds);
                    transaccionKardex.Commit();
                
                


                this.Transaccion.Commit();

                return "OK";
            }
            catch (Exception ex)
            {
                if (this.Transaccion != null)
                    this.Transaccion.Rollback();
                if (transaccionKardex != null)
                    transaccionKardex.Rollback();
                return ex.Message;
            }
        } 

        

        /// <summary>
        /// Combines both flows: an optional picking row, then the header update, then the origin
        /// and destination kardex movements, all inside the same try block.
        /// </summary>
        public string moverKardex(DataTable dtDevolucionesCab, DataTable dtDevolucionesDet, DataTable dtParametros, DataTable dtArticulosValorPos,bool insertarPicking)
        {
            String comandoSql = "";
            IDbTransaction transaccionKardex = null;
            this.Transaccion = this.CrearTransaccion();
            try
            {
                LD_EASY obSentencia = new LD_EASY("PLBODEGA", "BODCONEASY");
                String tipo_T, tipo_c;
                DataSet dsDataEntradaOrigen, dsDataSalidaDestino;
                DataSet ds = new DataSet();
                
                if (insertarPicking)
                {
                    // P_NOITEMS is the number of detail lines, while P_NOART below is the sum of
                    // smallest units.
                    decimal totalEntero = (decimal)dtDevolucionesDet.Rows.Count;
                    decimal totalFraccion = 0;
                    string codigo = "";
                    DataTable dtPicking = new DataTable();
                    // Quoted code list for the IN clause; no detail rows means an empty "in()" and
                    // an exception that ends in the catch.
                    for (int i = 0; i < dtDevolucionesDet.Rows.Count; i++)
                    {
                        if (codigo=="")
	                       codigo = "'"+escaparSql(dtDevolucionesDet.Rows[i]["pr_cod"].ToString())+"'";
                        else
                            codigo = codigo + ",'"+escaparSql(dtDevolucionesDet.Rows[i]["pr_cod"].ToString())+"'";
                    }
                    // Per-line units as pr_cantumorig times whole units plus the fraction, e.g. 10
                    // × 2 + 3 = 23.
                    comandoSql = "SELECT (pr_cantumorig*d.cantidad)+d.cantidadfrac AS cantidad " +
                                " FROM dbo.ARTICULO AS a WITH(NOLOCK)"+
                                "INNER JOIN  dbo.DEVOLUCION_DET AS d WITH(NOLOCK) " +
                                "ON a.pr_cod=d.pr_cod "+
                                " WHERE DVC_COD=" + dtDevolucionesCab.Rows[0]["DVC_COD"].ToString() +
                                " AND d.pr_cod in(" + codigo + ")";
                    this.ComandoSelect = CrearComando(comandoSql, CommandType.Text);
                    dtPicking = new DataTable();
                    this.Recuperar(dtPicking);
                    for (int i = 0; i < dtPicking.Rows.Count; i++)
                    {
                        totalFraccion += decimal.Parse(dtPicking.Rows[i]["cantidad"].ToString());
                    }
                    // Inserts the picking summary with the fixed P_FECHAFIN literal, the transfer
                    // number in P_FOL and the reviewer from the header row.
                    comandoSql = " SET LANGUAGE english Insert into PICKING (P_FOL, US_LOGIN, P_FECHAINI, P_FECHAFIN, P_NOITEMS, P_NOART, P_TIPO,pkg_grupo) values(" + dtDevolucionesCab.Rows[0]["DVC_COD"].ToString()
                        + ",'" + escaparSql(dtDevolucionesCab.Rows[0]["dvc_usuario_revision"].ToString()) + "','" + dtParametros.Rows[0]["fecha_mov"].ToString() + "','1900-01-01 00:00:00'," + totalEntero.ToString() + "," + totalFraccion.ToString() + ",'DV',0)";
                    ComandoInsert = CrearComando(comandoSql, CommandType.Text);
                    EjecutarNoQuery(ComandoInsert);
                }


                // Header closed as 'T' after the picking insert and before the kardex tables are
                // built.
                comandoSql = @"SET LANGUAGE english UPDATE DEVOLUCION_CAB SET DVC_ESTADO='T',dvc_usuario_revision='" + escaparSql(dtDevolucionesCab.Rows[0]["dvc_usuario_revision"].ToString()) +
                            "' WHERE DVC_COD=" + dtDevolucionesCab.Rows[0]["DVC_COD"].ToString();
                ComandoUpdate = CrearComando(comandoSql, CommandType.Text);
                EjecutarNoQuery(ComandoUpdate);

                string bodegaOrigen = dtDevolucionesCab.Rows[0]["DVC_bodega_origen"].ToString();

                // Origin (exit) movement strings; the destination pair follows after this block.
                tipo_T = "STRASPASOS";
                tipo_c = "STRASPASOSMAT";
                string txt_Referencia = "SALIDA DE MERCADERIA TRANSFERENCIA ENTRE BODEGAS ";
                dsDataEntradaOrigen = obtenerTablasKardex(dtDevolucionesCab, dtDevolucionesDet, dtParametros, dtArticulosValorPos,
                                                            tipo_T, tipo_c, "Origen", txt_Referencia);


                //************ para el destino
                tipo_T = "TRASPASOS";
                tipo_c = "TRASPASOSMAT";
                txt_Referencia = "ENTRADA DE MERCADERIA TRANSFERENCIA ENTRE BODEGAS ";


                dsDataSalidaDestino = obtenerTablasKardex(dtDevolucionesCab, dtDevolucionesDet, dtParametros, dtArticulosValorPos,
                                                         tipo_T, tipo_c, "Destino", txt_Referencia);



                DataTable dtCallCenter;
                // Reserved stock in the origin warehouse, keyed on codigo for Rows.Find.
                dtCallCenter = obSentencia.articulosReservados(dtDevolucionesDet, bodegaOrigen);
                dtCallCenter.PrimaryKey = new DataColumn[] { dtCallCenter.Columns["codigo"] };

                DataRow drCallCenter; ;

                // Copies RESERVADOS onto the matching origin rows of table 3 before the
                // destination rows are merged in.
                for (int i = 0; i < dsDataEntradaOrigen.Tables[3].Rows.Count; i++)
                {
                    drCallCenter = dtCallCenter.Rows.Find(dsDataEntradaOrigen.Tables[3].Rows[i]["codigo"].ToString());
                    if (drCallCenter != null)
                    {
                        dsDataEntradaOrigen.Tables[3].Rows[i]["reservados"] = drCallCenter["RESERVADOS"];
                    }
                }


                // Destination rows are merged into the origin tables so that one DataSet carries
                // both movements.
                dsDataEntradaOrigen.Tables[0].Merge(dsDataSalidaDestino.Tables[0], true);
                dsDataEntradaOrigen.Tables[1].Merge(dsDataSalidaDestino.Tables[1], true);
                dsDataEntradaOrigen.Tables[3].Merge(dsDataSalidaDestino.Tables[3], true);
                dsDataEntradaOrigen.Tables[2].Merge(dsDataSalidaDestino.Tables[2], true);


                // Copy detaches each table from its DataSet so that it can be added to the new
                // one, in order 0 to 3.
                ds = new DataSet();
                
                    ds.Tables.Add(dsDataEntradaOrigen.Tables[0].Copy());
                    ds.Tables.Add(dsDataEntradaOrigen.Tables[1].Copy());
                    ds.Tables.Add(dsDataEntradaOrigen.Tables[2].Copy());
                    ds.Tables.Add(dsDataEntradaOrigen.Tables[3].Copy());
                    // The kardex transaction is committed before Transaccion, so the kardex save
                    // and the header update are two separate commits.
                    transaccionKardex = obSentencia.GrabarTablas(ds);
                    transaccionKardex.Commit();
                
                


                this.Transaccion.Commit();

                return "OK";
            }
            catch (Exception ex)
            {
                if (this.Transaccion != null)
                    this.Transaccion.Rollback();
                if (transaccionKardex != null)
                    transaccionKardex.Rollback();
                return ex.Message;
            }
        }

        /// <summary>
        /// Builds one side's movement tables from the first row of dtParametros, using the
        /// tipoorigen suffix to pick the column set, and returns the DataSet from
        /// KardexProxy.TablasKardex; callers use its tables by index 0 to 3.
        /// </summary>
        public DataSet obtenerTablasKardex(DataTable dtTablaCab, DataTable dtTablaDet, DataTable dtParametros,DataTable dtArticulosValorPos, 
                               String tipo_M, String tipo_c, string tipoorigen, String txt_Referencia)
        {

            // Replaces the shared krdex field; ingresarjardex1 replaces it again.
            krdex = new KardexProxy("PLBODEGA");
            // These empty tables are discarded, because ingresarjardex1 assigns new ones through
            // its ref parameters.
            DataTable dtcabecera = krdex.crearCabeceraK();
            DataTable dtdetalle = krdex.crearDetalleK();
            string oficina = dtParametros.Rows[0]["oficina" + tipoorigen].ToString();
            string idBodega = dtParametros.Rows[0]["idBodega" + tipoorigen].ToString();
            String compañia = dtParametros.Rows[0]["compania"].ToString();
            String sucursal = dtParametros.Rows[0]["sucursal" + tipoorigen].ToString();
            String idCentrocosto = dtParametros.Rows[0]["centroCosto" + tipoorigen].ToString().Trim();
            String usuario = dtParametros.Rows[0]["Usuario"].ToString(); ;
            String status = "A";
            string tipocodoc = tipo_M;
            string tipoDocumento = tipo_c;
            string TextoReferencia = txt_Referencia;
            // Document number: compania + movement type + sucursal + oficina + DVC_COD left-padded
            // with zeros to 7, e.g. C1, TRASPASOS, S2, O3, 123 gives C1TRASPASOSS2O30000123;
            // PadLeft never shortens a longer code.
            string numfacturacompra = compañia + tipocodoc + sucursal + oficina + (dtTablaCab.Rows[0]["DVC_COD"].ToString().Trim()).PadLeft(7, '0');
            string numcomprobante = dtTablaCab.Rows[0]["DVC_COD"].ToString().Trim();
            string serieFactCompra = "";
            int codCajaRegistrador = 0;
            // long.Parse throws on a non-numeric DVC_COD, and the exception reaches the caller's
            // catch.
            long numCabeceraFactCompra = long.Parse(numcomprobante);
            string fechadoc = dtParametros.Rows[0]["fecha_mov"].ToString();
            // Arguments are positional: tipocodoc fills tipo_mov, status fills tipoDocumento,
            // tipo_c fills TipoCausa, numcomprobante fills numDocOficina, and the last two empty
            // strings fill observaciones and idbodegadestino. DateTime.Parse reads fecha_mov with
            // the current culture.
            ingresarjardex1(numfacturacompra, dtTablaDet, ref dtcabecera, ref dtdetalle, compañia, sucursal, oficina,
                idBodega, numCabeceraFactCompra.ToString(), 0, DateTime.Parse(fechadoc), codCajaRegistrador, "USD",
                idCentrocosto, usuario, "", "", "", tipocodoc, status, tipoDocumento, TextoReferencia,
                numcomprobante, serieFactCompra, "",dtArticulosValorPos);



            // Passes copies, so the tables built here are not shared with the returned DataSet.
            DataSet dsresultado = krdex.TablasKardex(dtcabecera.Copy(), dtdetalle.Copy(), false, oficina, idBodega, compañia, sucursal,true);


            return dsresultado;
        }

        //metodo para crear el kardex transferencias
        private void ingresarjardex1(String serie_factura, DataTable dtdet,
                                   ref DataTable dtCabMovInv, ref DataTable dtDetMovInv,
                                    String compania, String sucursal, String oficina,
                                    string idbodega, String numMovimiento, decimal TOTALFACT,
                                    System.DateTime fech, int codCajaRegistrador, String moneda,
                                    String centro_costo, String usuario, String numero_idcliente,
                                    String tipo_idcliente, String nombre_razon, string tipo_mov,
                                    String tipoDocumento, string TipoCausa,
                                    String textoReferencia, String numDocOficina, String observaciones,
                                    String idbodegadestino, DataTable dtArticulosValorPos)
        {
            // Creates fresh header and detail tables and hands them back through the ref
            // parameters, overwriting whatever the caller passed.
            krdex = new KardexProxy("PLBODEGA");
            dtCabMovInv = krdex.crearCabeceraK();
            dtDetMovInv = krdex.crearDetalleK();
            DataRow dr = dtCabMovInv.NewRow();
            dr["compania"] = compania;
            dr["sucursal"] = sucursal;
            dr["oficina"] = oficina;
            dr["tipo_mov"] = tipo_mov;
            dr["num_mov"] = numMovimiento;
            dr["fecha_mov"] = fech;
            // nombre_razon arrives empty from obtenerTablasKardex, so the reference text starts
            // with a space, e.g. " ENTRADA DE ... C1TRASPASOS...".
            dr["tx_referencia"] = nombre_razon + " " + textoReferencia + " " + serie_factura;
            dr["tipo_idcliente"] = "";
            dr["numero_idcliente"] = "";
            dr["tipo_documento"] = "";
            // The movement number doubles as the document number on the header.
            dr["num_documento"] = numMovimiento;
            dr["monto"] = TOTALFACT;
            dr["idbodega"] = idbodega;
            dr["contabilizado"] = null;
            dr["fechacontabilizacion"] = System.DBNull.Value;
            dr["tipocomprobante"] = null;
            dr["numerocomprobante"] = System.DBNull.Value;
            dr["estacionid"] = codCajaRegistrador;
            dr["userid"] = usuario;
            dr["fecharegistro"] = fech;
            dr["fecha_ingreso_aduana"] = System.DBNull.Value;
            dr["dui"] = null;
            dr["orden_compra"] = "";
            dr["factura_exterior"] = "";
            dr["numero_referencia"] = null;
            dr["fecha_vencimiento_pago"] = System.DBNull.Value;
            dr["fecha_pago"] = System.DBNull.Value;
            dr["idbodegadestino"] = idbodegadestino;
            dr["tipo_mov_prod"] = null;
            dr["num_mov_prod"] = System.DBNull.Value;
            dr["excedente"] = System.DBNull.Value;
            dr["tipo_mov_exc"] = null;
            dr["num_mov_exc"] = System.DBNull.Value;
            dr["ctcosto"] = centro_costo;
            dr["cuenta_motivo"] = null;
            dr["estado"] = "A";
            dr["seriefactura"] = "";
            dr["noautorizacionsri"] = "";
            dr["tipo_doc_inv"] = "";
            dr["numero_doc_inv"] = numDocOficina;
            dr["tipo_doc_exterior"] = "";
            dr["serie_factura"] = serie_factura;
            dr["tipo_causa"] = TipoCausa;
            dr["sucursalasiento"] = sucursal;
            dr["oficinaasiento"] = oficina;
            dr["ctcostoasiento"] = centro_costo;
            dr["observaciones"] = observaciones;
            dtCabMovInv.Rows.Add(dr);

            // Next movement sequence for this company, branch, office and warehouse; it is then
            // incremented once per detail row, e.g. 500, 501, 502.
            long numsecmov = krdex.SacarSecuenciaMovInvent(compania, sucursal, oficina, idbodega);
            long cantidadcalculantes, cantidadcalculantesfrac;
            DataTable dtArt = new DataTable();
            cantidadcalculantes = cantidadcalculantesfrac = 0;
            for (int i = 0; i < dtdet.Rows.Count; i++)
            {
                dr = dtDetMovInv.NewRow();
                dr["compania"] = compania;
                dr["sucursal"] = sucursal;
                dr["oficina"] = oficina;
                dr["tipo_mov"] = tipo_mov;
                dr["num_mov"] = numMovimiento;
                dr["codigo_producto"] = dtdet.Rows[i]["PR_COD"];
                // Line sequence is zero-based, in the order of the detail rows.
                dr["secuencial"] = i;
                dr["fecha_mov"] = fech;
                // Filters the caller's dtArticulosValorPos view down to this code; the filter
                // stays set on that table after the method returns.
                dtArticulosValorPos.DefaultView.RowFilter = "codigo='" + escaparSql(dtdet.Rows[i]["PR_COD"].ToString()) + "'";
                dtArt = dtArticulosValorPos.DefaultView.ToTable().Copy();
                // Smallest units are CANTIDAD × VALOR_POS + CANTIDADFRAC, e.g. 2 × 12 + 5 = 29.
                // When no VALOR_POS row exists for the code, Rows[0] throws; long.Parse throws on
                // text that has decimals.
                cantidadcalculantes = long.Parse(dtdet.Rows[i]["CANTIDAD"].ToString()) * long.Parse(dtArt.Rows[0]["VALOR_POS"].ToString());
                cantidadcalculantesfrac = long.Parse(dtdet.Rows[i]["CANTIDADFRAC"].ToString());
                cantidadcalculantes += cantidadcalculantesfrac;
                dr["cantidad"] = cantidadcalculantes;
                // Unit price is PPP divided by valor_pos and rounded to 4 places, e.g. 6 / 12 =
                // 0.5; a valor_pos of 0 raises DivideByZeroException.
                dr["precio"] = Math.Round(Convert.ToDecimal(dtArt.Rows[0]["PPP"].ToString()) / Convert.ToDecimal(dtArt.Rows[0]["valor_pos"]), 4);

                dr["tx_referencia"] = nombre_razon + " " + textoReferencia + " " + serie_factura;
                dr["moneda"] = moneda;

                dr["idbodega"] = idbodega;
                dr["estacionid"] = codCajaRegistrador;
                dr["userid"] = usuario;
                dr["fechaingreso"] = fech;
                dr["fob"] = System.DBNull.Value;
                dr["flete"] = System.DBNull.Value;
                dr["otros_costos_importacion"] = System.DBNull.Value;
                dr["costo_importacion_unitario"] = System.DBNull.Value;
                dr["idbodegadestino"] = null;
                dr["saldoexistencias"] = System.DBNull.Value;
                dr["costopromedio"] = 0;
                dr["otros_gastos_nacionalizacion"] = System.DBNull.Value;
                dr["numerosecuencialmovimiento"] = numsecmov;
                dr["iva_unitario"] = 0;
                dr["tbl_movinvent"] = 0;
                dr["cantidad_total"] = 0;
                dr["estado"] = "ACTIVO";
                dr["ice_unitario"] = 0;
                dr["serie_factura"] = serie_factura;
                dr["tipo_causa"] = TipoCausa;
                dr["entero"] = 0;
                dr["fraccion"] = 0;
                // Inventory cost uses whole units only, e.g. 2 × 3.5 = 7, and only when the detail
                // table has a precio column; DataRow column names match case-insensitively here.
                if (dtdet.Columns.Contains("precio"))
                    dr["costo_inv"] = (decimal)long.Parse(dtdet.Rows[i]["cantidad"].ToString()) * Convert.ToDecimal(dtdet.Rows[i]["precio"].ToString());
                else
                    dr["costo_inv"] = 0;
                dr["costo_total"] = 0;
                dr["costo_unitario"] = 0;
                dtDetMovInv.Rows.Add(dr);
                // Keeps the movement sequence unique for each detail row.
                numsecmov++;
            }

        }
        #endregion TRANSFERENCIAS_MOVIL_EASY

        /// <summary>
        /// Doubles single quotes so a value stays inside its SQL string literal, e.g. A'B becomes
        /// A''B; null becomes an empty string.
        /// </summary>
        private static string escaparSql(string valor)
        {
            return valor == null ? "" : valor.Replace("'", "''");
        }

        /// <summary>
        /// Reverses the quoted list format: "'A1', B2 ,'C''3'" yields A1, B2 and C'3. Surrounding
        /// quotes are removed only when both are present, and null or empty input gives an empty
        /// array.
        /// </summary>
        private static string[] separarCodigos(string lista)
        {
            if (string.IsNullOrEmpty(lista))
                return new string[0];
            return lista.Split(',').Select(c => c.Trim())
                .Select(c => c.Length >= 2 && c.StartsWith("'") && c.EndsWith("'") ? c.Substring(1, c.Length - 2).Replace("''", "'") : c)
                .ToArray();
        }

        private void agregarParametrosCodigos(string[] codigos)
        {
            IDbCommand comando = (IDbCommand)this.ComandoSelect;
            for (int i = 0; i < codigos.Length; i++)
            {
                IDbDataParameter parametro = comando.CreateParameter();
                parametro.ParameterName = "@cod" + i;
                parametro.DbType = DbType.String;
                parametro.Value = codigos[i];
                comando.Parameters.Add(parametro);
            }
        }

        /// <summary>
        /// metodo para obtener detalle de la devolucion
        /// </summary>
        /// <param name="nodevolucion"></param>
        /// <returns></returns>
        public DataTable getDevolucionDetalleTransferencias(String nodevolucion)
        {
            // The inner join to UBICACION drops detail lines with no matching product and location
            // pair.
            string comandoSql = @"SELECT art.PR_COD AS CODIGO,PR_NOMBRE AS ARTICULO,ub.UB_DETAL as UBICACIONDET, ub.UB_CAJA AS UBICACIONCAJA, dd.cantidad AS CANTIDAD, dd.GR_ID AS GRUPO,dd.UB_ID ,dd.CANTIDADFRAC AS FRACCION,dd.dvc_tipo_empresa FROM dbo.DEVOLUCION_DET dd WITH(NOLOCK)
                                INNER JOIN dbo.ARTICULO art WITH(nolock) ON dd.PR_COD = art.PR_COD
                                INNER JOIN dbo.UBICACION ub WITH(nolock) ON art.PR_COD = ub.PR_COD AND dd.UB_ID = ub.UB_ID
                                WHERE DVC_COD = '" + escaparSql(nodevolucion) + "' ";
            this.ComandoSelect = CrearComando(comandoSql, CommandType.Text);
            DataTable dtDevolucionesDet = new DataTable("DEVOLUCION");
            this.Recuperar(dtDevolucionesDet);

            return dtDevolucionesDet;
        }

        /// <summary>
        /// metodo para obtener codigo de barra de producto
        /// </summary>
        /// <param name="codArticulo"></param>
        /// <returns></returns>
        public String obtenerCodigoBarra(String codArticulo)
        {
            // Returns the first barcode row found, or the literal "SIN CODIGO" when the article
            // has none.
            string comandoSql = @"SELECT TOP 1 PR_CODB FROM dbo.ARTCODB AS c WITH(NOLOCK)  WHERE PR_COD='" + escaparSql(codArticulo) + "'";
            string resultado = "";
            DataTable dtArt = new DataTable("TBL_ARTTRANSFERIR");
            this.ComandoSelect = CrearComando(comandoSql, CommandType.Text);
            this.Recuperar(dtArt);
            if (dtArt != null && dtArt.Rows.Count > 0)
                resultado = dtArt.Rows[0][0].ToString();
            else
                resultado = "SIN CODIGO";

            return resultado;
        }

        /// <summary>
        /// metodo para obtener todos los articulos de transferencias masivas
        /// </summary>
        /// <returns></returns>
        public DataTable obtenerArticulosTransferenciasMasivas(String idBodega, String codigosArticulos)
        {
            // An empty code list produces no placeholders and an "IN()" clause, which SQL Server
            // rejects.
            string[] codigos = separarCodigos(codigosArticulos);
            string marcadores = string.Join(",", codigos.Select((c, i) => "@cod" + i));
            // Stock subtracts reservations only when the transfer parameter row's state is 'A',
            // e.g. 10 on hand and 3 reserved gives 7, otherwise 10. COLLATE aligns the collation
            // across the four-part remote names, and sucursal and oficina are fixed literals.
            string comandoSql = @"SELECT  a.PR_COD,a.PR_NOMBRE,(SELECT TOP 1 PR_CODB FROM ARTCODB WHERE PR_COD=a.PR_COD) AS codBarra
  ,case when tb1.pbt_estado='A' then (tb.existencias-tb.reservados) else tb.existencias end  AS stock
  FROM dbo.ARTICULO AS a WITH(NOLOCK)
  INNER JOIN EASY.EasyGestionEmpresarial.dbo.tbl_bodegaproducto AS tb WITH(NOLOCK)
  ON a.PR_COD=tb.codigo COLLATE  Modern_Spanish_CI_AS AND tb.sucursal='004' AND tb.oficina='001' 
  AND tb.idbodega='" + escaparSql(idBodega) + @"' 
  INNER JOIN EASY.EasyGestionEmpresarial.dbo.PL_PAR_TransferenciasBodegas as tb1 
   on tb1.ptb_id_bodega=tb.idbodega 
  and  tb1.ptb_id_oficina=tb.oficina  
  WHERE a.PR_COD IN(" + marcadores + ")";
            DataTable dtArt = new DataTable("TBL_ARTTRANSFERIR");
            this.ComandoSelect = CrearComando(comandoSql, CommandType.Text);
            agregarParametrosCodigos(codigos);
            this.Recuperar(dtArt);
            return dtArt;
        }


        /// <summary>
        /// metodo para obtener todos los articulos de transferencias masivas
        /// </summary>
        /// <returns></returns>
        public DataTable obtenerArticulosTransferenciasMasivas_Remoto(String codigosArticulos)
        {
            string[] codigos = separarCodigos(codigosArticulos);
            string marcadores = string.Join(",", codigos.Select((c, i) => "@cod" + i));
            // Same article and barcode lookup without any warehouse join; stock is always 0.
            string comandoSql = @" SELECT  a.PR_COD,a.PR_NOMBRE,(SELECT TOP 1 PR_CODB FROM ARTCODB WHERE PR_COD=a.PR_COD) AS codBarra
  ,0 as stock
  FROM dbo.ARTICULO AS a WITH(NOLOCK)
  WHERE  a.PR_COD IN(" + marcadores + ")";
            DataTable dtArt = new DataTable("TBL_ARTTRANSFERIR");
            this.ComandoSelect = CrearComando(comandoSql, CommandType.Text);
            agregarParametrosCodigos(codigos);
            this.Recuperar(dtArt);
            return dtArt;
        }


        /// <summary>
        /// metodo para obtener los nombres de las bodegas
        /// </summary>
        /// <returns></returns>
        public String transf_obtenerNombreBodega(string idBodega, string sucursal, string oficina)
        {
            // Returns the nombre column of the first matching warehouse row, or an empty string
            // when none matches.
            string comandoSql = @"SELECT * FROM easy.EasyGestionEmpresarial.dbo.tbl_bodegas WITH(nolock) 
                                    WHERE idbodega='" + escaparSql(idBodega) + "' AND Sucursal='" + escaparSql(sucursal) + "' AND oficina='" + escaparSql(oficina) + "'";
            DataTable dtresultadob = new DataTable();
            this.ComandoSelect = CrearComando(comandoSql, CommandType.Text);
            this.Recuperar(dtresultadob);
            if (dtresultadob != null && dtresultadob.Rows.Count > 0)
                return dtresultadob.Rows[0]["nombre"].ToString();
            else
                return "";

        }


        /// <summary>
        /// metodo para obtener email 
        /// </summary>
        /// <param name="nombreCorto"></param>
        /// <returns></returns>
        public String transf_obtenerEmail(String nombreCorto)
        {
            // Email of the first user row whose short name matches, or an empty string.
            string comandoSql = @"SELECT NombreCorto,Email FROM EASY.EasySeguridad.dbo.Usuarios AS u WITH(NOLOCK) 
                                    WHERE nombrecorto='" + escaparSql(nombreCorto) + "'";
            DataTable dtresultadob = new DataTable();
            this.ComandoSelect = CrearComando(comandoSql, CommandType.Text);
            this.Recuperar(dtresultadob);
            if (dtresultadob != null && dtresultadob.Rows.Count > 0)
                return dtresultadob.Rows[0]["Email"].ToString();
            else
                return "";

        }


        public String transf_nombreUsuario(String nombreCorto)
        {
            // Joins first and last name with two spaces; if either is NULL, the result is NULL,
            // which ToString turns into an empty string.
            string comandoSql = @"SELECT US_NOMBRE+'  '+US_APELLIDO AS Nombre FROM dbo.USUARIO AS u WITH(NOLOCK) 
                                    WHERE US_LOGIN='" + escaparSql(nombreCorto) + "'";
            DataTable dtresultadob = new DataTable();
            this.ComandoSelect = CrearComando(comandoSql, CommandType.Text);
            this.Recuperar(dtresultadob);
            if (dtresultadob != null && dtresultadob.Rows.Count > 0)
                return dtresultadob.Rows[0]["Nombre"].ToString();
            else
                return "";
        }


        /// <summary>
        /// Stamps guide numbers on route rows within one transaction. Any update that matches no
        /// row rolls everything back and returns an error message; success returns "OK".
        /// </summary>
        public string adjuntarNumGuia(DataTable dtDevFarmacias)
        {
            string comandoSql = "";

            this.Transaccion = this.CrearTransaccion();

            try
            {

                for (int i = 0; i < dtDevFarmacias.Rows.Count; i++)
                {
                    // Rows whose guide number is "0" are skipped and never counted as failures.
                    if (dtDevFarmacias.Rows[i]["pdf_num_guia"].ToString() != "0")
                    {
                        comandoSql = "UPDATE PL_DevolucionFarmaciaRuta SET pdf_estado_transporte='IMPRESO', pdf_num_guia=" + dtDevFarmacias.Rows[i]["pdf_num_guia"].ToString() + " WHERE pdf_id_devolucion_farmacia=" + dtDevFarmacias.Rows[i]["pdf_id_devolucion_farmacia"].ToString() +
                            " AND pdf_id_devolucion=" + dtDevFarmacias.Rows[i]["pdf_id_devolucion"].ToString() + " AND pdf_id_oficina='" + escaparSql(dtDevFarmacias.Rows[i]["pdf_id_oficina"].ToString()) + "' AND  pdf_id_sucursal='" + escaparSql(dtDevFarmacias.Rows[i]["pdf_id_sucursal"].ToString()) + "'" +
                           " AND pdf_id_bodega='" + escaparSql(dtDevFarmacias.Rows[i]["pdf_id_bodega"].ToString()) + "'  AND pdf_id_causa='" + escaparSql(dtDevFarmacias.Rows[i]["pdf_id_causa"].ToString()) + "'" +
                           " AND pdf_id_tipo_movimiento='" + escaparSql(dtDevFarmacias.Rows[i]["pdf_id_tipo_movimiento"].ToString()) + "'";

                        ComandoUpdate = CrearComando(comandoSql, CommandType.Text);
                        int todoBien = EjecutarNoQuery(ComandoUpdate);

                        // A zero row count means the compound key matched nothing, so all earlier
                        // updates in the loop are undone as well.
                        if (todoBien == 0)
                        {
                            this.Transaccion.Rollback();
                            return "Error al modificar registro";
                        }
                    }
                    
                }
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
    }
}
