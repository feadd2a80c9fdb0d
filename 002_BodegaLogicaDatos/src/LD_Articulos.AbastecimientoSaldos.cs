/*
 * Saves warehouse stock movements in one database transaction and reports the result as a string:
 * "OK" after commit, or the exception message after a rollback. GuardarProcesoAbastecimientoSaldos
 * takes a batch of kardex rows with its header and reserves a movement number from CONTADORES. It
 * then gathers stock from each active company, either locally or through a web-service method
 * loaded by reflection, and computes running balances per code and location. It writes the header,
 * kardex and stock balances and, depending on tipo, lot and shelving records.
 * GuardarCambioUbicacionBAP moves quantities between two locations as a paired SALIDA and ENTRADA
 * movement. Both methods share the base class's Transaccion and Comando properties, so each query
 * is assigned to ComandoSelect just before the Recuperar call that runs it.
 */
#region Directivas


using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using EasySoft.LogicaDatos;
using System.IO;
using System.Reflection;

#endregion

namespace Bodega.LogicaDatos
{
    public partial class LD_Articulos : ADGenerico
    {
        /// <summary>
        /// The method does not pass errors on to the caller: any exception inside a try rolls back
        /// and returns its message instead of "OK". rutaPL is the folder that holds the
        /// business-logic DLL, and it is read only when a SECUNDARIO company is queried.
        /// </summary>
        public string GuardarProcesoAbastecimientoSaldos(object[] tablas, string rutaPL,string tipo)
        {
            // The SM path saves only the shelving rows in tablas[0], keyed by pm_id and pm_codigo,
            // in their own transaction. It skips all stock and kardex work.
            if (tipo == "SM")
            {
                try
                {
                    this.Transaccion = this.CrearTransaccion();
                    DataTable tblperchado = (DataTable)tablas[0];
                    tblperchado.PrimaryKey = new DataColumn[] { tblperchado.Columns["pm_id"], tblperchado.Columns["pm_codigo"] };
                    Grabar(tblperchado);
                    Transaccion.Commit();
                    return "OK";
                }
                catch (Exception ex)
                {
                    if (Transaccion != null) Transaccion.Rollback();
                    return ex.Message;
                }
            }
            // Unlike the SM path, the transaction is opened before the try, so a failure here
            // reaches the caller as an exception and not as a returned message.
            this.Transaccion = this.CrearTransaccion();
            try
            {
                // Tables are taken by fixed position: 0 kardex rows, 1 balance rows to merge, 3
                // history (may be null), 4 a one-row header, 5 lot balances and 6 shelving rows.
                // The caller's array must follow this order.
                DataTable tblKardex = (DataTable)tablas[0];
                DataTable tblbodega = (DataTable)tablas[1];
                DataTable tblhistorico = (DataTable)tablas[3];
                DataTable tblAbastecimiento_cab = (DataTable)tablas[4];
                DataTable tblplBodega_saldosKardex = (DataTable)tablas[2];
                DataTable tblLoteUbicacion_saldos = (DataTable)tablas[5];
                DataTable tblperchado = (DataTable)tablas[6];

                DataTable tblCont = new DataTable();

                //Recupero el último registro

                string sql = "select * from CONTADORES WHERE NombreTabla IN ('[pl].[tbl_abastecimientoUbicacion_Saldos]') ";
                this.ComandoSelect = CrearComando(sql, CommandType.Text);
                // The counter row for the saldo kardex table holds the last movement number used.
                // If that row is missing, Rows[0] throws and the save rolls back.
                Recuperar(tblCont);
                tblCont.AcceptChanges();
                int numTransAbas = Convert.ToInt32(tblCont.Rows[0]["contador"]);
                // The counter is written back with its current value before anything else is saved
                // in this transaction. The new value is written after the balance loop.
                tblCont.Rows[0]["contador"] = numTransAbas;
 
                tblCont.TableName = "CONTADORES";
                tblCont.PrimaryKey = new DataColumn[] { tblCont.Columns["NombreTabla"], tblCont.Columns["Tipo"] };
                Grabar(tblCont);
                //FIN DE CADENA

              
                StringBuilder Codigos = new StringBuilder();
                StringBuilder ubs = new StringBuilder();

               
                // The new movement id is one past the counter: a counter of 250 gives 251 for the
                // header and for every kardex row.
                numTransAbas++;
                tblAbastecimiento_cab.Rows[0]["id_movimiento"] = numTransAbas;
                // A document number of "-1" means none was given, so the movement id also serves
                // as the document number.
                if (tblAbastecimiento_cab.Rows[0]["abu_numero_documento"].ToString().Equals("-1")) tblAbastecimiento_cab.Rows[0]["abu_numero_documento"] = numTransAbas;

                foreach (DataRow dr in tblKardex.Rows)
                {
                    dr["id_movimiento"] = numTransAbas;
                    // Kardex rows also treat an empty document number as missing.
                    if (dr["abu_numero_documento"].ToString().Equals("-1") || dr["abu_numero_documento"].ToString().Equals("")) dr["abu_numero_documento"] = numTransAbas;
                    // Codes are collected quoted and escaped, and locations as invariant numbers,
                    // each followed by a comma for the IN lists below.
                    Codigos.Append("'" + EscaparSql(dr["codigo"]) + "',");
                    ubs.Append(NumeroSql(dr["ub_id"]) + ",");
                }
                // The closing '' and -1 end the trailing comma and keep each IN list valid even
                // when the kardex has no rows: codes A and B give 'A','B',''.
                Codigos.Append("''");
                ubs.Append("-1");

                LD_EASY catalogo_easy = new LD_EASY("PLBODEGA", "BODCONEASY");
                DataTable tblArtEasy = new DataTable("tblArtEasy");
                // tblArtEasy starts as null, so the first company's result is copied whole and
                // later results are added onto it.
                tblArtEasy = null;

                //Recupero las empresas y sus ips
                string strEmpresas = @"
                    select 
                    case when e.pem_codigo in (select pem_codigo  from pv_ipservidor) then 'PRINCIPAL' else 'SECUNDARIO' end tipoEmpresa,
                    ei.* from [dbo].[GE_PAR_Empresas] e
                    inner join [GE_PAR_EmpresasIpServicios] ei on
                    e.pem_codigo = ei.pem_codigo
                    where pem_estado = 'ACTIVO'
                    and pes_nombre = 'ws_bodega'
                ";

                this.ComandoSelect = CrearComando(sql, CommandType.Text);
                // A company is PRINCIPAL when its code appears in pv_ipservidor and SECUNDARIO
                // otherwise. Only ACTIVO companies with a ws_bodega service row are returned, one
                // row per such service.
                DataTable tblempresasws = catalogo_easy.EjecutarSQL(strEmpresas);

                foreach (DataRow dr in tblempresasws.Rows)
                {
                    // The same stock query for bodega '001' goes to each company. It is rebuilt on
                    // every pass but does not depend on the company.
                    sql = "select distinct ar.codigo, bp.existencias, valor_pos,valor_proveedor from tbl_bodegaproducto bp inner join tbl_articulos ar on bp.codigo = ar.codigo where idbodega = '001' and ar.codigo in ("+Codigos+")";
                    this.ComandoSelect = CrearComando(sql, CommandType.Text);

                    DataTable tblTemp = new DataTable();
                    if (dr["tipoEmpresa"].ToString().Equals("PRINCIPAL")){
                        // PRINCIPAL stock is read directly through catalogo_easy.
                        tblTemp = catalogo_easy.EjecutarSQL(sql);
                    }
                    else
                    {
                        // The DLL under rutaPL is read as bytes once per process and loaded with
                        // Assembly.Load(byte[]), which does not keep the file open.
                        Assembly driverAssembly = CargarLogicaNegocios(rutaPL);
                        // LN_EASY is resolved by name from the loaded DLL and created with its
                        // parameterless constructor. ejecutarSQLWebService receives the SQL and
                        // the company's pes_ip_url, and its result is cast to DataTable.
                        Type driverType = driverAssembly.GetType("Bodega.LogicaNegocios.LN_EASY");
                        object driver = Activator.CreateInstance(driverType);
                        MethodInfo method = driverType.GetMethod("ejecutarSQLWebService");
                        object mthRes = method.Invoke(driver, new object[] { sql, dr["pes_ip_url"].ToString() });
                        tblTemp = (DataTable)mthRes;
                    }

                    if (tblArtEasy == null) tblArtEasy = tblTemp.Copy();
                    else
                    {
                        // Codes new to tblArtEasy are appended as whole rows, so later companies
                        // can add codes the first one lacked.
                        foreach(DataRow drow in tblTemp.Rows)
                        {
                            DataRow[] rows = tblArtEasy.Select("codigo = '" + drow["codigo"].ToString() + "'");
                            // For a code already gathered, the summed existencias of all its rows
                            // plus the incoming value is stored on the first row: 5 held and 3
                            // incoming give 8.
                            if(rows != null && rows.Length >= 1)
                            {
                                decimal exis = Convert.ToDecimal(tblArtEasy.Compute("sum(existencias)", "codigo = '" + drow["codigo"].ToString() + "'"));
                                rows[0]["existencias"] = exis + Convert.ToDecimal(drow["existencias"]);
                            }else if(rows == null || rows.Length == 0)
                                tblArtEasy.Rows.Add(drow.ItemArray);
                        }
                    }
                } 

                DataTable tblLoteUb = new DataTable("[pl].[tbl_abastecimientoUbicacion_Saldos]");
                // For each code and location of the batch, only the row with the highest
                // id_movimiento is loaded, since it carries the last saved abu_saldo. Codes and
                // locations are filtered as separate lists, so any code paired with any listed
                // location qualifies.
                sql = "SELECT * FROM [pl].[tbl_abastecimientoUbicacion_Saldos] ud INNER JOIN ( SELECT codigo,ub_id,MAX(id_movimiento)AS id_movimiento FROM [pl].[tbl_abastecimientoUbicacion_Saldos] WHERE codigo IN ("+Codigos+") AND ub_id IN ("+ubs+") GROUP BY codigo,ub_id ) AS um ON ud.id_movimiento = um.id_movimiento AND ud.codigo = um.codigo AND ud.ub_id = um.ub_id ";
                this.ComandoSelect = CrearComando(sql, CommandType.Text);
                Recuperar(tblLoteUb);

                DataTable tblplBodega_saldos =new DataTable("[pl].[tbl_plbodega_saldos]");

                // Balance rows are loaded for every location of the batch codes, not only for the
                // batch locations.
                sql = "select * from [pl].[tbl_plbodega_saldos] where pr_cod in ("+Codigos+")";
                this.ComandoSelect = CrearComando(sql, CommandType.Text);
                Recuperar(tblplBodega_saldos);

                DataRow[] rows1 = null, rows2 = null, arts = null, plbodega = null;
                decimal stock = 0;

                // The loop walks a copy of the kardex, and index i in the copy is the same row as
                // index i in tblKardex. Positions used below therefore map straight onto the rows
                // being written.
                DataTable tblKardex_temp = tblKardex.Copy();
                DataRow[] kardex = null;
                DataRow dr_temp = null;
                foreach (DataRow temp in tblKardex_temp.Rows)
                {
                    // rows1 holds all batch rows for this code and location. Its first row decides
                    // the branch, so every row of that pair follows the first row's tipo.
                    rows1 = tblKardex.Select("codigo = '" + temp["codigo"] + "' and ub_id = " + temp["ub_id"]);
                    plbodega = tblplBodega_saldos.Select("pr_cod = '" + temp["codigo"] + "' and ub_id = " + temp["ub_id"]);
                    arts = tblArtEasy.Select("codigo = '" + temp["codigo"] + "'");
                    // The code must be present in the gathered stock; otherwise arts[0] throws and
                    // the whole save rolls back. The value is converted to a whole number.
                    int existencia = Convert.ToInt32(arts[0]["existencias"]);

                    if (rows1[0]["tipo"].ToString().Equals("ENTRADA"))
                    {
                        dr_temp = tblKardex.NewRow();
                        dr_temp.ItemArray = rows1[0].ItemArray;
                        // stock sums the ENTRADA stock for the code over all batch locations.
                        stock = Convert.ToDecimal(tblKardex.Compute("SUM(stock)", "codigo = '" + temp["codigo"] + "' and tipo = 'ENTRADA'"));
                        //Actualizo la tabla PL_BODEGA_
                        if (plbodega.Length != 0)
                        {
                            stock += Convert.ToDecimal(tblplBodega_saldos.Compute("SUM(stock)", "pr_cod = '" + temp["codigo"] + "'"));
                            // The balance row for this code and location adds the entry's stock to
                            // both stock and stock_proveedor: 40 plus 10 gives 50. A result below
                            // zero aborts the save.
                            plbodega[0]["stock"] = Convert.ToInt32(plbodega[0]["stock"]) + Convert.ToInt32(temp["stock"]);
                            plbodega[0]["stock_proveedor"] = Convert.ToInt32(plbodega[0]["stock_proveedor"]) + Convert.ToInt32(temp["stock"]);
                            if (Convert.ToInt32(plbodega[0]["stock"]) < 0) throw new Exception("El producto " + temp["codigo"].ToString() + " se va a quedar en negativo, verifique por favor...");
                        }
                        int existenciasPost = existencia - Convert.ToInt32(stock);
                        //ACTUALIZO LA TABLA CON LOS DATOS DE KARDEX
                        kardex = tblLoteUb.Select("codigo = '" + temp["codigo"] + "' and ub_id =" + rows1[0]["ub_id"]);
                        // The balance carries on from the latest saved one for this code and
                        // location plus the entries so far in this call: 40 plus an entry of 10
                        // gives 50. With no history, the entries themselves become the balance.
                        int posicion = tblKardex_temp.Rows.IndexOf(temp);
                        int entradas = rows1.Where(r => tblKardex.Rows.IndexOf(r) <= posicion && r["tipo"].ToString().Equals("ENTRADA")).Sum(r => Convert.ToInt32(r["stock"]));
                        if (kardex.Length != 0) tblKardex.Rows[posicion]["abu_saldo"] = entradas + Convert.ToInt32(kardex[0]["abu_saldo"]);
                        else tblKardex.Rows[posicion]["abu_saldo"] = entradas;
                        
                    }
                    else if (rows1[0]["tipo"].ToString().Equals("SALIDA"))
                    {
                        // For exits, rows1 is narrowed to the SALIDA rows of this code and
                        // location.
                        rows1 = tblKardex.Select("codigo = '" + temp["codigo"] + "' and tipo = 'SALIDA' and ub_id =" + temp["ub_id"]);
                        stock = Convert.ToDecimal(tblplBodega_saldos.Compute("SUM(stock)", "pr_cod = '" + temp["codigo"] + "'"));
                        stock -= Convert.ToDecimal(tblKardex.Compute("SUM(stock)", "codigo = '" + temp["codigo"] + "' and tipo = 'SALIDA'"));
                        //Actualizo la tabla PL_BODEGA_
                        if (plbodega.Length != 0)
                        {
                            // Each exit row subtracts its own stock from the balance row, and a
                            // negative result aborts the save.
                            plbodega[0]["stock"] = Convert.ToInt32(plbodega[0]["stock"]) - Convert.ToInt32(temp["stock"]);
                            plbodega[0]["stock_proveedor"] = Convert.ToInt32(plbodega[0]["stock_proveedor"]) - Convert.ToInt32(temp["stock"]);
                            if (Convert.ToInt32(plbodega[0]["stock"]) < 0) throw new Exception("El producto " + temp["codigo"].ToString() + " se va a quedar en negativo, verifique por favor...");
                        }
                        //ACTUALIZO LA TABLA CON LOS DATOS DE KARDEX
                        kardex = tblLoteUb.Select("codigo = '" + temp["codigo"] + "' and ub_id =" + rows1[0]["ub_id"]);
                        // The balance is set on the first SALIDA row of the pair as the last saved
                        // balance minus that row's stock: saved 30 and stock 12 give 18. With no
                        // saved balance, the exit is refused as going negative.
                        if (kardex.Length != 0) rows1[0]["abu_saldo"] = Convert.ToInt32(kardex[0]["abu_saldo"]) - Convert.ToInt32(rows1[0]["stock"]);
                        else throw new Exception("El producto " + temp["codigo"].ToString() + " se va a quedar en negativo en el kardex, verifique por favor...");
                    }
                    else if (rows1[0]["tipo"].ToString().Equals("SALIDA BAP"))
                    {
                        // SALIDA BAP rows follow the same rules as SALIDA, filtered by their own
                        // tipo.
                        rows1 = tblKardex.Select("codigo = '" + temp["codigo"] + "' and tipo = 'SALIDA BAP' and ub_id =" + temp["ub_id"]);
                        stock = Convert.ToDecimal(tblplBodega_saldos.Compute("SUM(stock)", "pr_cod = '" + temp["codigo"] + "'"));
                        stock -= Convert.ToDecimal(tblKardex.Compute("SUM(stock)", "codigo = '" + temp["codigo"] + "' and tipo = 'SALIDA BAP'"));
                        //Actualizo la tabla PL_BODEGA_
                        if (plbodega.Length != 0)
                        {
                            plbodega[0]["stock"] = Convert.ToInt32(plbodega[0]["stock"]) - Convert.ToInt32(temp["stock"]);
                            plbodega[0]["stock_proveedor"] = Convert.ToInt32(plbodega[0]["stock_proveedor"]) - Convert.ToInt32(temp["stock"]);
                            if (Convert.ToInt32(plbodega[0]["stock"]) < 0) throw new Exception("El producto " + temp["codigo"].ToString() + " se va a quedar en negativo, verifique por favor...");
                        }
                        //ACTUALIZO LA TABLA CON LOS DATOS DE KARDEX
                        kardex = tblLoteUb.Select("codigo = '" + temp["codigo"] + "' and ub_id =" + rows1[0]["ub_id"]);
                        if (kardex.Length != 0) rows1[0]["abu_saldo"] = Convert.ToInt32(kardex[0]["abu_saldo"]) - Convert.ToInt32(rows1[0]["stock"]);
                        else throw new Exception("El producto " + temp["codigo"].ToString() + " se va a quedar en negativo en el kardex, verifique por favor...");
                    }
                    else if (rows1[0]["tipo"].ToString().Equals("SALIDA_PICKING"))
                    {
                        // SALIDA_PICKING rows only read balances and change no stock or kardex
                        // value. Any other tipo is skipped.
                        rows1 = tblKardex.Select("codigo = '" + temp["codigo"] + "' and tipo = 'SALIDA_PICKING' and ub_id =" + temp["ub_id"]);
                        plbodega = tblplBodega_saldos.Select("pr_cod = '" + temp["codigo"] + "'");
                        stock = Convert.ToDecimal(tblplBodega_saldos.Compute("SUM(stock)", "pr_cod = '" + temp["codigo"] + "'"));
                    }
                }


                tblCont.AcceptChanges();
                // The counter now stores the movement id used in this call, so the next call
                // starts one higher.
                tblCont.Rows[0]["contador"] = numTransAbas;
                Grabar(tblCont);

                tblAbastecimiento_cab.TableName = "[pl].[tbl_abastecimientoUbicacionSaldos_Cab]";
                tblAbastecimiento_cab.PrimaryKey = new DataColumn[] { tblAbastecimiento_cab.Columns["id_movimiento"] };
                // Kardex rows are keyed by id_movimiento and item. Since all rows share one id,
                // item must be unique within the batch.
                tblKardex.PrimaryKey = new DataColumn[] { tblKardex.Columns["id_movimiento"], tblKardex.Columns["item"] };
                tblplBodega_saldos.PrimaryKey = new DataColumn[] { tblplBodega_saldos.Columns["UB_ID"], tblplBodega_saldos.Columns["PR_COD"] };
                // History is optional: a null table is skipped both here and when saving.
                if (tblhistorico != null)
                {
                    tblhistorico.PrimaryKey = new DataColumn[] { tblhistorico.Columns["ID"], tblhistorico.Columns["ITEM"], tblhistorico.Columns["PR_COD"] };

                }
                // Rows from tablas[1] are merged by UB_ID and PR_COD. Because preserveChanges is
                // true, values already changed above are kept on matching rows, and unmatched rows
                // are added.
                tblplBodega_saldos.Merge(tblbodega, true);
                // Header, kardex, balances and history are written in this order within the
                // transaction.
                Grabar(tblAbastecimiento_cab);
                Grabar(tblKardex);
                Grabar(tblplBodega_saldos);
                if (tblhistorico != null && tblhistorico.Rows.Count > 0) Grabar(tblhistorico);

                #region Guardo registro de perchado Normal
                // Lot rows that already exist for the same code, BAP location, lot and expiry are updated
                // by SQL. Only the remaining rows stay in the table that Grabar receives.
                if (tipo == "E")
                {
                    // Lot and shelving rows are saved only when lot rows were sent. With no lot
                    // rows, the shelving rows are not saved either.
                    if (tblLoteUbicacion_saldos != null && tblLoteUbicacion_saldos.Rows.Count > 0)
                    {
                        string strUpdateSaldos = "";

                        // Clone copies the columns without rows, so each row added from an
                        // ItemArray is a new row.
                        DataTable tblLoteUbicacionTemp = tblLoteUbicacion_saldos.Clone();
                        foreach(DataRow dr in tblLoteUbicacion_saldos.Rows)
                        {
                            DataTable respuestaLote = new DataTable("Resp");
                            // A lot matches only when all four fields agree: code, BAP location,
                            // BAP lot and expiry text.
                            string sqllotes = "select * from [pl].[tbl_plLoteUb_Saldos] where lu_codigo= '" + EscaparSql(dr["lu_codigo"]) + "' and lu_ubicacion_bap= '" + EscaparSql(dr["lu_ubicacion_bap"]) + "' and lu_lote_bap= '" + EscaparSql(dr["lu_lote_bap"]) + "' and lu_fecha_cad='" + EscaparSql(dr["lu_fecha_cad"]) + "'";
                            this.ComandoSelect = CrearComando(sqllotes, CommandType.Text);
                            Recuperar(respuestaLote);
                            if (respuestaLote != null && respuestaLote.Rows.Count > 0)
                            {
                                // Updates are gathered into one batch of statements, each setting
                                // the sent lu_stock.
                                strUpdateSaldos += 
                             "\nupdate [pl].[tbl_plLoteUb_Saldos] set lu_stock= " + NumeroSql(dr["lu_stock"]) + " where lu_codigo= '" + EscaparSql(dr["lu_codigo"]) + "' and lu_ubicacion_bap= '" + EscaparSql(dr["lu_ubicacion_bap"]) + "' and lu_lote_bap= '" + EscaparSql(dr["lu_lote_bap"]) + "' and lu_fecha_cad='" + EscaparSql(dr["lu_fecha_cad"]) + "'";
                            }
                           else
                            {
                                tblLoteUbicacionTemp.Rows.Add(dr.ItemArray);
                            }
                        }
                        tblLoteUbicacion_saldos = tblLoteUbicacionTemp;
                        
                        tblLoteUbicacion_saldos.PrimaryKey = new DataColumn[] { tblLoteUbicacion_saldos.Columns["lu_codigo"], tblLoteUbicacion_saldos.Columns["lu_fecha_cad"], tblLoteUbicacion_saldos.Columns["lu_ubicacion_bap"], tblLoteUbicacion_saldos.Columns["lu_lote_bap"] };
                        tblLoteUbicacion_saldos.TableName = "[pl].[tbl_plLoteUb_Saldos]";
                        DataTable tblRegistro = new DataTable("registro");
                        string sqlRegistro = "Select  isnull(max(pm_registro),1)registro from [pl].[tbl_plPerchadoMovilSaldos]";
                        this.ComandoSelect = CrearComando(sqlRegistro, CommandType.Text);
                        Recuperar(tblRegistro);
                        // registro is one past the highest saved pm_registro: a highest value of 7
                        // gives 8. An empty table gives 1 + 1 = 2 because of the isnull default.
                        int registro = 1 + int.Parse(tblRegistro.Rows[0]["registro"].ToString());

                        DataTable tblperchadomovilTemp = tblperchado.Clone();
                        foreach (DataRow dr in tblperchado.Rows)
                        {
                            // Every shelving row of this call shares one registro, and the clone
                            // holds these rows as added rows.
                            dr["pm_registro"] = registro;
                            tblperchadomovilTemp.Rows.Add(dr.ItemArray);
                        }
                        tblperchado = tblperchadomovilTemp;
                        
                        tblperchado.PrimaryKey = new DataColumn[] { tblperchado.Columns["pm_registro"], tblperchado.Columns["pm_codigo"], tblperchado.Columns["pm_fecha"], tblperchado.Columns["pm_lote_asignado"], tblperchado.Columns["pm_lote_producto"] };
                        tblperchado.TableName = "[pl].[tbl_plPerchadoMovilSaldos]";
                        // Updates for existing lots run before the new lots and shelving rows are
                        // written.
                        if (strUpdateSaldos.Length > 0)
                        {
                            this.ComandoUpdate = CrearComando(strUpdateSaldos, CommandType.Text);
                            this.EjecutarNoQuery(ComandoUpdate);
                        }
                        Grabar(tblLoteUbicacion_saldos.Copy());
                        Grabar(tblperchado.Copy());
                    }
                }
                #endregion
                #region Guardo registro de perchado Salida
                // The S path writes shelving rows and lot stock with SQL statements only.
                if (tipo == "S")
                {
                    if (tblLoteUbicacion_saldos != null && tblLoteUbicacion_saldos.Rows.Count > 0)
                    {
                        DataTable tblRegistro = new DataTable("registro");
                        string sqlRegistro = "Select  isnull(max(pm_registro),1)registro from [pl].[tbl_plPerchadoMovilSaldos]";
                        this.ComandoSelect = CrearComando(sqlRegistro, CommandType.Text);
                        Recuperar(tblRegistro);
                        // registro is computed the same way as in the E path: the highest saved
                        // value plus one, or 2 on an empty table.
                        int registro = 1 + int.Parse(tblRegistro.Rows[0]["registro"].ToString());

                        tblperchado.AcceptChanges();
                        DataTable tblperchadomovilTemp = tblperchado.Clone();
                        string sqlperchado = "";
                        string strCreador = "";
                        strCreador = "SalidaSaldosPL";
                        // Server time is stamped in day-month-year order, with dashes in place of
                        // the slashes.
                        string fechaServidor = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss").Replace("/", "-");
                        foreach (DataRow dr in tblperchado.Rows)
                        {
                            // The insert lists no columns, so the values must follow the table's
                            // column order, with registro first and the creator tag last.
                            sqlperchado += "\n insert into [pl].[tbl_plPerchadoMovilSaldos] values(" + registro.ToString() + ",'" + EscaparSql(dr["pm_codigo"]) + "','" + EscaparSql(dr["pm_descripcion"]) +
                                "','" + EscaparSql(dr["pm_ubicacion"]) + "'," + NumeroSql(dr["pm_stock"]) + ",'" + EscaparSql(dr["pm_bodega"]) + "'," + NumeroSql(dr["pm_cantidad"]) + ","
                                + NumeroSql(dr["pm_valor_proveedor"]) + ",'" + EscaparSql(dr["pm_lote_asignado"]) + "','" + EscaparSql(dr["pm_lote_producto"]) + "','" + EscaparSql(dr["pm_fecha_caducidad"]) +
                                "','" + EscaparSql(dr["pm_fecha_elaboracion"]) + "','" + EscaparSql(dr["pm_perchador"]) + "','" + fechaServidor + "','" + EscaparSql(dr["pm_tiempo"]) + "','" + EscaparSql(dr["pm_observacion"])
                                + "','" + strCreador + "')";
                        }
                        tblperchado = tblperchadomovilTemp;                        
                        tblperchado.PrimaryKey = new DataColumn[] { tblperchado.Columns["pm_registro"], tblperchado.Columns["pm_codigo"], tblperchado.Columns["pm_fecha"] };
                        tblperchado.TableName = "[pl].[tbl_plPerchadoMovilSaldos]";

                        string sqlupdate = "";
                        foreach (DataRow dr in tblLoteUbicacion_saldos.Rows)
                        {
                            // Every lot row gets an update with no existence check. A lot not yet
                            // stored matches no row, and nothing is inserted for it.
                            sqlupdate += "\nupdate  [pl].[tbl_plLoteUb_Saldos] set lu_stock=" + NumeroSql(dr["lu_stock"]) + " where lu_codigo='" + EscaparSql(dr["lu_codigo"]) + "' and lu_ubicacion_bap='"
                           + EscaparSql(dr["lu_ubicacion_bap"]) + "' and lu_fecha_cad='" + EscaparSql(dr["lu_fecha_cad"]) + "'and lu_lote_bap='" + EscaparSql(dr["lu_lote_bap"]) + "'";
                        }
                        // Inserts run before updates, and each batch runs only when it holds text.
                        if (sqlperchado.Length > 0)
                        {
                            this.ComandoInsert = CrearComando(sqlperchado, CommandType.Text);
                            this.EjecutarNoQuery(ComandoInsert);
                        }
                        if (sqlupdate.Length > 0)
                        {
                            this.ComandoUpdate = CrearComando(sqlupdate, CommandType.Text);
                            this.EjecutarNoQuery(ComandoUpdate);
                        }
                   }
                }
                #endregion
                // The commit comes only after every write of the chosen path has succeeded.
                Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                if (Transaccion != null) Transaccion.Rollback();
                return ex.Message;
            }
        }

		

        /// <summary>
        /// Moves each product's quantity from ub_id_org to ub_id_des. tblproductos rows need
        /// codigo, cantidad, ub_id_org, ub_id_des, ubicacionorg and ubicaciondes. The method
        /// returns "OK" after commit, or the exception message after rollback.
        /// </summary>
        public string GuardarCambioUbicacionBAP(DataTable tblproductos, string usuario)
        {
            try
            {
                this.Transaccion = this.CrearTransaccion();
                //Inicializo el select
                String selectProductos = "";
                //Creo los datatables que se va a necesitar
                DataTable tblCont = new DataTable("CONTADORES");
                // select top 0 returns the table's columns without rows, so new kardex and header
                // rows can be built with NewRow.
                selectProductos = "select top 0 * from ABASTESIMIENTO_UBICACION";
                DataTable tblKardex = new DataTable("ABASTESIMIENTO_UBICACION"); //KARDEX
                this.ComandoSelect = CrearComando(selectProductos, CommandType.Text);
                Recuperar(tblKardex);
                selectProductos = "select top 0 * from ABASTESIMIENTO_UBICACION_CAB";
                DataTable tblKardex_cab = new DataTable("ABASTESIMIENTO_UBICACION_CAB"); //KARDEX
                this.ComandoSelect = CrearComando(selectProductos, CommandType.Text);
                Recuperar(tblKardex_cab);
                selectProductos = "select * from CONTADORES WHERE NombreTabla IN ('ABASTESIMIENTO_UBICACION') ";
                this.ComandoSelect = CrearComando(selectProductos, CommandType.Text);
                Recuperar(tblCont);
                tblCont.AcceptChanges();
                // The counter holds the last movement number. The SALIDA movement takes the next
                // number and the ENTRADA movement the one after.
                int numTransAbas = Convert.ToInt32(tblCont.Rows[0]["contador"]);//Recupero el numero de documento
                tblCont.Rows[0]["contador"] = numTransAbas;

                tblCont.TableName = "CONTADORES";
                tblCont.PrimaryKey = new DataColumn[] { tblCont.Columns["NombreTabla"], tblCont.Columns["Tipo"] };
                Grabar(tblCont);

                // A counter of 100 gives SALIDA 101 and ENTRADA 102, and 102 is stored at the end.
                numTransAbas++;

                StringBuilder Codigos = new StringBuilder();
                StringBuilder Ubicaciones = new StringBuilder();
                foreach (DataRow dr in tblproductos.Rows)
                {
                    Codigos.Append("'" + EscaparSql(dr["codigo"]) + "',");
                    // Origin and destination ids go into one list, since saved balances are needed
                    // on both sides.
                    Ubicaciones.Append(NumeroSql(dr["ub_id_org"]) + "," + NumeroSql(dr["ub_id_des"]) + ",");
                }
                Codigos.Append("''");
                Ubicaciones.Append("-1");

                // Prices come from the catalogue, and valor_proveedor turns a quantity into stock
                // units below.
                selectProductos = "select valor_pos,valor_proveedor,codigo from tbl_articulos where codigo in (" + Codigos + ")";
                this.ComandoSelect = CrearComando(selectProductos, CommandType.Text);
                DataTable tblArtEasy = new DataTable("tblArtEasy");
                LD_EASY catalogo_easy = new LD_EASY("PLBODEGA", "BODCONEASY");
                tblArtEasy = catalogo_easy.EjecutarSQL(selectProductos);

				
				DataTable tblplBodegaSaldos = new DataTable("PL_BODEGA");
				
					selectProductos = "select * from PL_BODEGA where pr_cod in (" + Codigos + ")";
                this.ComandoSelect = CrearComando(selectProductos, CommandType.Text);
                Recuperar(tblplBodegaSaldos);
                // Loaded rows are marked unchanged, so only the edits below show as modified or
                // added.
                tblplBodegaSaldos.AcceptChanges();
                DataTable tblLoteUb = new DataTable("ABASTESIMIENTO_UBICACION");

                // Only the latest saved balance row per code and location is loaded.
                selectProductos = "SELECT * FROM dbo.ABASTESIMIENTO_UBICACION ud INNER JOIN ( SELECT codigo,ub_id,MAX(id_movimiento)AS id_movimiento FROM dbo.ABASTESIMIENTO_UBICACION WHERE codigo IN (" + Codigos + ") AND ub_id IN (" + Ubicaciones + ") GROUP BY codigo,ub_id ) AS um ON ud.id_movimiento = um.id_movimiento AND ud.codigo = um.codigo AND ud.ub_id = um.ub_id ";
                this.ComandoSelect = CrearComando(selectProductos, CommandType.Text);
                Recuperar(tblLoteUb);

                DataRow[] rows1 = null, arts = null;
                DataRow plbodegaSaldoskardex = null;

                DataRow tranferencia=null;
                // Two header rows are created: SALIDA with the first id and ENTRADA with the next,
                // each using its id as document number.
                DataRow dr_temp = tblKardex_cab.NewRow();
                dr_temp["id_movimiento"]= numTransAbas;
                dr_temp["usuario"] = usuario;
                dr_temp["fecha"] = System.DateTime.Now;
                dr_temp["estado"] = "ACTIVO";
                dr_temp["tipo"] = "SALIDA";
                dr_temp["abu_tipo_movimiento"] = "SCAMBIOUBICACION";
                dr_temp["abu_numero_documento"] = numTransAbas;
                tblKardex_cab.Rows.Add(dr_temp);
                dr_temp=tblKardex_cab.NewRow();
                dr_temp["id_movimiento"] = numTransAbas + 1;
                dr_temp["usuario"] = usuario;
                dr_temp["fecha"] = System.DateTime.Now;
                dr_temp["estado"] = "ACTIVO";
                dr_temp["tipo"] = "ENTRADA";
                dr_temp["abu_tipo_movimiento"] = "ECAMBIOUBICACION";
                dr_temp["abu_numero_documento"] = numTransAbas + 1;
                tblKardex_cab.Rows.Add(dr_temp);
                int stock = 0;
                int abu_saldo = 0;
                DataRow[] saldosGuardados; 
                foreach (DataRow temp in tblproductos.Rows)
                {

                    // The origin balance row must exist; with none, rows1[0] throws and everything
                    // rolls back. ub_id is compared as text here.
                    rows1 = tblplBodegaSaldos.Select("pr_cod='" + temp["codigo"] + "' and ub_id = '" + temp["ub_id_org"] + "'");
                    arts = tblArtEasy.Select("codigo = '" + temp["codigo"] + "'");
                    stock = Convert.ToInt32(rows1[0]["stock"]);
                    // resta is the stock moved: cantidad 3 with valor_proveedor 12 gives 36, which
                    // is taken from stock, while stock_proveedor drops by 3.
                    int resta = Convert.ToInt32(temp["cantidad"]) * Convert.ToInt32(arts[0]["valor_proveedor"]);
                    rows1[0]["stock"] = stock - resta;
                    rows1[0]["stock_proveedor"] = Convert.ToInt32(rows1[0]["stock_proveedor"]) - Convert.ToInt32(temp["cantidad"]);
                    rows1 = tblplBodegaSaldos.Select("pr_cod='" + temp["codigo"] + "' and ub_id = '" + temp["ub_id_des"] + "'");
                    // A destination with no balance row gets a new one holding the moved stock and
                    // the catalogue prices; otherwise the amounts are added. No negative check is
                    // made on these balances.
                    if (rows1.Length == 0)
                    {
                        plbodegaSaldoskardex = tblplBodegaSaldos.NewRow();
                        plbodegaSaldoskardex["PR_COD"] = temp["codigo"];
                        plbodegaSaldoskardex["UB_ID"] = temp["ub_id_des"];
                        plbodegaSaldoskardex["STOCK"] = resta;
                        plbodegaSaldoskardex["VALOR_POS"] = arts[0]["valor_pos"];
                        plbodegaSaldoskardex["VALOR_PROVEEDOR"] = arts[0]["valor_proveedor"];
                        plbodegaSaldoskardex["stock_proveedor"] = temp["cantidad"];
                        tblplBodegaSaldos.Rows.Add(plbodegaSaldoskardex);
                    }
                    else
                    {
                        rows1[0]["stock"] = Convert.ToInt32(rows1[0]["stock"]) + resta;
                        rows1[0]["stock_proveedor"] = Convert.ToInt32(rows1[0]["stock_proveedor"]) + Convert.ToInt32(temp["cantidad"]);
                    }

                    // An origin with no saved kardex balance is refused as going negative.
                    saldosGuardados = tblLoteUb.Select("codigo = '" + temp["codigo"] + "' and ub_id = " + temp["ub_id_org"]);
                    if (saldosGuardados.Length != 0)
                    {
                        plbodegaSaldoskardex = tblKardex.NewRow();
                        plbodegaSaldoskardex["id_movimiento"] = numTransAbas;
                        // Items number the rows in insertion order across both movements: 1, 2, 3
                        // and so on.
                        plbodegaSaldoskardex["item"] = tblKardex.Rows.Count + 1;
                        plbodegaSaldoskardex["codigo"] = temp["codigo"];
                        plbodegaSaldoskardex["stock"] = resta;
                        plbodegaSaldoskardex["fecha"] = System.DateTime.Now;
                        plbodegaSaldoskardex["usuario"] = usuario;
                        plbodegaSaldoskardex["ub_id"] = temp["ub_id_org"];
                        plbodegaSaldoskardex["nombre_ubicaion"] = temp["ubicacionorg"];
                        plbodegaSaldoskardex["tipo"] = "SALIDA";
                        plbodegaSaldoskardex["bodega_org"] = "BAP";
                        plbodegaSaldoskardex["bodega_des"] = "BAP";
                        plbodegaSaldoskardex["abu_tipo_movimiento"] = "SCAMBIOUBICACION";
                        // The origin balance is the latest one, from this call or else saved,
                        // minus the amount moved: 50 minus 36 gives 14.
                        tranferencia = tblKardex.Select("codigo = '" + temp["codigo"] + "' and ub_id = " + temp["ub_id_org"]).LastOrDefault();
                        plbodegaSaldoskardex["abu_saldo"] = Convert.ToInt32(tranferencia != null ? tranferencia["abu_saldo"] : saldosGuardados[0]["abu_saldo"]) - resta;
                        plbodegaSaldoskardex["abu_numero_documento"] = numTransAbas;
                        tblKardex.Rows.Add(plbodegaSaldoskardex);
                        // A negative origin balance aborts the save before any write.
                        if (Convert.ToInt32(plbodegaSaldoskardex["abu_saldo"]) < 0)
                            throw new Exception("El producto [" + temp["codigo"] + "] se va ha quedar en negativo en la tabla de Kardex...");
                    }
                    else
                    {
                        throw new Exception("El producto [" + temp["codigo"] + "] se va ha quedar en negativo en la tabla de Kardex...");
                    }
                    saldosGuardados = tblLoteUb.Select("codigo = '" + temp["codigo"] + "' and ub_id = " + temp["ub_id_des"]);
                    if (saldosGuardados.Length >= 0)
                    {
                        plbodegaSaldoskardex = tblKardex.NewRow();
                        plbodegaSaldoskardex["id_movimiento"] = numTransAbas + 1;
                        // The ENTRADA row carries the next item number and the second movement id.
                        plbodegaSaldoskardex["item"] = tblKardex.Rows.Count + 1;
                        plbodegaSaldoskardex["codigo"] = temp["codigo"];
                        plbodegaSaldoskardex["stock"] = resta;
                        plbodegaSaldoskardex["fecha"] = System.DateTime.Now;
                        plbodegaSaldoskardex["usuario"] = usuario;
                        plbodegaSaldoskardex["ub_id"] = temp["ub_id_des"];
                        plbodegaSaldoskardex["nombre_ubicaion"] = temp["ubicaciondes"];
                        plbodegaSaldoskardex["tipo"] = "ENTRADA";
                        plbodegaSaldoskardex["bodega_org"] = "BAP";
                        plbodegaSaldoskardex["bodega_des"] = "BAP";
                        plbodegaSaldoskardex["abu_tipo_movimiento"] = "ECAMBIOUBICACION";
						// The latest balance from this call at the destination is read before the
						// new row is added, and stays 0 when there is none.
						tranferencia=tblKardex.Select("codigo = '" + temp["codigo"] + "' and ub_id = " + temp["ub_id_des"]).LastOrDefault();
                        // A saved 20 at the destination plus 36 moved gives 56; a second move of
                        // 10 in the same call builds on that 56 and gives 66.
                        abu_saldo = 0;
                        if (tranferencia != null) abu_saldo = Convert.ToInt32(tranferencia["abu_saldo"]);
                        // A balance from this call is carried on; otherwise, with no saved balance
                        // at the destination, the entry starts from the amount moved.
                        if (saldosGuardados.Length == 0 || tranferencia != null)
                            plbodegaSaldoskardex["abu_saldo"] = resta + abu_saldo;
                        else
                            plbodegaSaldoskardex["abu_saldo"] = Convert.ToInt32(saldosGuardados[0]["abu_saldo"]) + resta + abu_saldo;
                        plbodegaSaldoskardex["abu_numero_documento"] = numTransAbas + 1;
                        tblKardex.Rows.Add(plbodegaSaldoskardex);
                        if (Convert.ToInt32(plbodegaSaldoskardex["abu_saldo"]) < 0)
                            throw new Exception("El producto [" + temp["codigo"] + "] se va ha quedar en negativo en la tabla de Kardex...");
                    }
                }

                tblCont.AcceptChanges();
                // numTransAbas now equals the ENTRADA id, which becomes the stored counter.
                numTransAbas++;
                tblCont.Rows[0]["contador"] = numTransAbas;
                tblCont.TableName = "CONTADORES";
                tblCont.PrimaryKey = new DataColumn[] { tblCont.Columns["NombreTabla"], tblCont.Columns["Tipo"] };
                tblplBodegaSaldos.TableName = "PL_BODEGA";
                tblplBodegaSaldos.PrimaryKey = new DataColumn[] { tblplBodegaSaldos.Columns["PR_COD"], tblplBodegaSaldos.Columns["UB_ID"] };
                tblKardex_cab.PrimaryKey = new DataColumn[] { tblKardex_cab.Columns["id_movimiento"] };
                tblKardex.PrimaryKey = new DataColumn[] { tblKardex.Columns["id_movimiento"], tblKardex.Columns["item"] };
                // Counter, balances, headers and kardex rows are written in that order inside the
                // transaction.
                Grabar(tblCont);
                Grabar(tblplBodegaSaldos);
                Grabar(tblKardex_cab);
                Grabar(tblKardex);
                Transaccion.Commit();
                return "OK";

            }
            catch (Exception ex)
            {
                //Si algo sale mal hago un rollback
                if (Transaccion != null) Transaccion.Rollback();
                return ex.Message;
            }
        }

        /// <summary>
        /// Doubles each single quote so that a value can sit inside a quoted SQL literal: d'or
        /// becomes d''or. null and DBNull both give an empty string.
        /// </summary>
        private static string EscaparSql(object valor)
        {
            return Convert.ToString(valor).Replace("'", "''");
        }

        /// <summary>
        /// Cached business-logic assembly, shared by all instances and loaded on first need.
        /// </summary>
        private static Assembly ensambladoLogicaNegocios;
        /// <summary>
        /// Lock object guarding the one-time load.
        /// </summary>
        private static readonly object bloqueoEnsamblado = new object();

        /// <summary>
        /// The first rutaPL that reaches this method decides which DLL is loaded. Later calls get
        /// the same assembly whatever path they pass.
        /// </summary>
        private static Assembly CargarLogicaNegocios(string rutaPL)
        {
            lock (bloqueoEnsamblado)
            {
                if (ensambladoLogicaNegocios == null)
                    ensambladoLogicaNegocios = Assembly.Load(File.ReadAllBytes(rutaPL + "\\Bodega.LogicaNegocios.dll"));
                return ensambladoLogicaNegocios;
            }
        }

        /// <summary>
        /// Formats a value as a decimal under the invariant culture, so the SQL text always uses a
        /// dot: 12.5 stays "12.5". DBNull throws an InvalidCastException, and null gives 0.
        /// </summary>
        private static string NumeroSql(object valor)
        {
            return Convert.ToDecimal(valor, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }
    }
}
