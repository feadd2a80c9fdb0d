/*
 * Records one stock replenishment movement for a set of products inside a single transaction and
 * returns "OK" or the error message. It reserves a movement number from CONTADORES and gathers
 * each product's stock from every active company server. It then updates buffer and box stock,
 * location stock and the running kardex balance for each detail row. It saves header, detail and
 * stock tables. For entries ("E") or exits ("S") it also writes lot stock and PerchadoMovil
 * records, and any exception rolls the whole transaction back.
 */
using System;
using System.Data;
using EasySoft.LogicaDatos;
using System.Text;
using System.Data.SqlClient;
using System.Reflection;
using System.IO;
using System.Globalization;

namespace Bodega.LogicaDatos
{
    public partial class LD_Articulos : ADGenerico
    {
        #region "Abastecimiento Articulo"
        /// <summary>
        /// Renders a number for direct use in SQL text. Parsing and formatting with the invariant
        /// culture always gives a dot as the decimal separator, whatever the thread culture, so
        /// 12.5 stays "12.5" and cannot split into two list items. A null argument converts to 0;
        /// DBNull makes Convert.ToDecimal throw.
        /// </summary>
        private static string LiteralNumerico(object valor)
        {
            return Convert.ToDecimal(valor, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// tablas is read by position: 0 detail rows, 1 parent PL_BODEGA rows, 2 bodega-product
        /// rows, 3 child PL rows (may be null), 4 document header, 5 lot rows (may be null), 6
        /// PerchadoMovil rows. Indexes 0 to 4 are always cast and used. tipo "E" or "S" selects the
        /// lot and PerchadoMovil step; chk is stored in the last column of each inserted
        /// PerchadoMovil row. The return value is "OK" on success or the exception message
        /// otherwise, so callers must compare it with "OK".
        /// </summary>
        public string GuardarProcesoAbastecimiento(Object[] tablas, string rutaPL, string tipo, string chk)
        {
            // The transaction is opened before any read, so the counter read and every later write
            // run as one unit. The catch block rolls it back on any failure.
            Transaccion = CrearTransaccion();
            try
            {
                DataTable tblArtAux = (DataTable)tablas[0];
                DataTable tblPlPadre = (DataTable)tablas[1];
                DataTable tblBodegProd = (DataTable)tablas[2];
                DataTable tblPlHijo = (DataTable)tablas[3];
                DataTable tblCABdocumento = (DataTable)tablas[4];
                DataTable tblLotesUP = (DataTable)tablas[5];
                DataTable tblPerchadoMovil = (DataTable)tablas[6];
                DataTable tblContador = new DataTable();
                // Rows[0] is read without a check, so a missing ABASTESIMIENTO_UBICACION counter
                // row throws. The catch block then returns the message instead of saving anything.
                string consulta = "select * from CONTADORES WHERE NombreTabla IN ('ABASTESIMIENTO_UBICACION') ";
                ComandoSelect = CrearComando(consulta, CommandType.Text);
                Recuperar(tblContador);

                // The counter is saved here with its unchanged value, before any other table is
                // touched. The incremented value is only saved near the end, after all the stock
                // arithmetic has passed.
                tblContador.AcceptChanges();
                int cont = Convert.ToInt32(tblContador.Rows[0]["contador"]);
                tblContador.Rows[0]["contador"] = cont;
                tblContador.TableName = "CONTADORES";
                // The table name CONTADORES and the key on NombreTabla and Tipo are set before
                // Grabar receives the table.
                tblContador.PrimaryKey = new DataColumn[] { tblContador.Columns["NombreTabla"], tblContador.Columns["Tipo"] };
                Grabar(tblContador);

                StringBuilder codigos = new StringBuilder();
                StringBuilder ub_ids = new StringBuilder();

                //Recolección de códigos de productos y ub_id en forma de cadenas.
                cont += 1;
                // The new movement id is the stored counter plus one; for example, a stored 57
                // gives 58. The header and every detail row get the same id. A document number of
                // "-1" is replaced by that id, and detail rows are also replaced when the number
                // is empty.
                tblCABdocumento.Rows[0]["id_movimiento"] = cont;
                if (tblCABdocumento.Rows[0]["abu_numero_documento"].ToString().Equals("-1"))
                    tblCABdocumento.Rows[0]["abu_numero_documento"] = cont; 
                foreach (DataRow dr in tblArtAux.Rows)
                {
                    dr["id_movimiento"] = cont;
                    if (dr["abu_numero_documento"].ToString().Equals("-1") || dr["abu_numero_documento"].ToString().Equals(""))
                        dr["abu_numero_documento"] = cont;
                    // Codes are wrapped in single quotes with inner quotes doubled, so a code like
                    // O'B becomes 'O''B' in the IN list. ub_id goes through LiteralNumerico.
                    codigos.Append("'" + dr["codigo"].ToString().Replace("'", "''") + "',");
                    ub_ids.Append(LiteralNumerico(dr["ub_id"]) + ",");
                }
                // Each loop pass leaves a trailing comma, so one final item is appended to each
                // list. This keeps both IN lists well formed, even when there are no detail rows.
                codigos.Append("''");
                ub_ids.Append("-1");

                LD_EASY bodega = new LD_EASY("PLBODEGA", "BODCONEASY");
                DataTable tblStockPOS = new DataTable("tblArtEasy");
                // A null value means no server has answered yet. The first server's result is
                // copied as the base at the check further down.
                tblStockPOS = null;
                DataTable tblStockServidor;
                // busco empresas
                string strSQL = @"
                    select 
                    case when e.pem_codigo in (select pem_codigo  from pv_ipservidor) then 'PRINCIPAL' else 'SECUNDARIO' end tipoEmpresa,
                    ei.* from [dbo].[GE_PAR_Empresas] e
                    inner join [GE_PAR_EmpresasIpServicios] ei on
                    e.pem_codigo = ei.pem_codigo
                    where pem_estado = 'ACTIVO'
                    and pes_nombre = 'ws_bodega'
                ";
                ComandoSelect = CrearComando(consulta, CommandType.Text);
                // Each returned row is an active company that exposes the ws_bodega service.
                // tipoEmpresa is PRINCIPAL when its pem_codigo appears in pv_ipservidor, otherwise
                // SECUNDARIO, and that value decides how its stock is read.
                DataTable tblServidores = bodega.EjecutarSQL(strSQL);

                foreach (DataRow dr in tblServidores.Rows)
                {
                    // Fetches existencias and the pack factors valor_pos and valor_proveedor for
                    // each requested code in bodega '001'. The same query text is sent to every
                    // server.
                    consulta = "select distinct ar.codigo, bp.existencias, valor_pos,valor_proveedor from tbl_bodegaproducto bp inner join tbl_articulos ar on bp.codigo = ar.codigo where idbodega = '001' and ar.codigo in (" + codigos + ")";
                    ComandoSelect = CrearComando(consulta, CommandType.Text);
                    if (dr["tipoEmpresa"].ToString().Equals("PRINCIPAL"))
                    {
                        // The principal company is queried directly through the LD_EASY instance.
                        tblStockServidor = bodega.EjecutarSQL(consulta);
                    }
                    else
                    {
                        // Other companies are reached through ejecutarSQLWebService, loaded from
                        // the DLL in rutaPL, once per process, and called with the company's
                        // pes_ip_url. Loading from bytes leaves the DLL file unlocked. The method
                        // must take two strings and return a DataTable, or the cast throws.
                        Assembly asm = CargarLogicaNegocios(rutaPL);
                        Type tipo2 = asm.GetType("Bodega.LogicaNegocios.LN_EASY");
                        Object instancia = Activator.CreateInstance(tipo2);
                        MethodInfo metodoMostrarTablaEasy = tipo2.GetMethod("ejecutarSQLWebService");
                        Object resultado = metodoMostrarTablaEasy.Invoke(instancia, new Object[] { consulta, dr["pes_ip_url"].ToString() });
                        tblStockServidor = (DataTable)resultado;
                    }
                    // Servers are folded into one table per code. The first result is copied
                    // whole. From each later result, a code already present has its existencias
                    // added, and a new code is appended. For example, 10 units on one server and 5
                    // on another give 15.
                    if (tblStockPOS == null)
                        tblStockPOS = tblStockServidor.Copy();
                    else
                    {
                        foreach (DataRow drs in tblStockServidor.Rows)
                        {
                            DataRow[] drsp = tblStockPOS.Select("codigo = '" + drs["codigo"].ToString() + "'");
                            if (drsp != null && drsp.Length >= 1)
                            {
                                // Compute sums every row with this code. With one row per code
                                // this is that row's existencias, so the new total is the earlier
                                // total plus this server's amount.
                                decimal stock = Convert.ToDecimal(tblStockPOS.Compute("sum(existencias)", "codigo = '" + drs["codigo"].ToString() + "'"));
                                drsp[0]["existencias"] = stock + Convert.ToDecimal(drs["existencias"]);
                            }
                            else
                                tblStockPOS.Rows.Add(drs.ItemArray);
                        }
                    }
                }

                DataTable tblUbAux = new DataTable("ABASTESIMIENTO_UBICACION");
                // Returns the latest ABASTESIMIENTO_UBICACION row (highest id_movimiento) for each
                // code and ub_id pair. Codes and ub_ids are filtered as separate lists, so
                // unrelated pairs can also come back. The lookups below filter on both columns.
                consulta = @"SELECT * FROM dbo.ABASTESIMIENTO_UBICACION ud INNER JOIN ( SELECT codigo,ub_id,MAX(id_movimiento)AS id_movimiento FROM dbo.ABASTESIMIENTO_UBICACION WHERE codigo IN (" + codigos + ") AND ub_id IN (" + ub_ids + ") GROUP BY codigo,ub_id ) AS um ON ud.id_movimiento = um.id_movimiento AND ud.codigo = um.codigo AND ud.ub_id = um.ub_id ";
                ComandoSelect = CrearComando(consulta, CommandType.Text);
                Recuperar(tblUbAux);

                DataTable tblPlHijoAux = new DataTable("PL_BODEGA");
                // Loads PL_BODEGA rows for the requested codes at every location. These rows are
                // edited in memory and saved later.
                consulta = "select * from PL_BODEGA where pr_cod in (" + codigos + ")";
                ComandoSelect = CrearComando(consulta, CommandType.Text);
                Recuperar(tblPlHijoAux);

                DataRow[] dr2 = null;
                DataRow[] dr3 = null;
                DataRow[] dr4 = null;
                DataRow[] dr5 = null;
                decimal stockpulmon = 0;
                DataTable tblArtAux2 = tblArtAux.Copy();
                DataRow[] drHijoU = null;
                DataRow drs2 = null;
                // The loop walks a copy, while dr3 selects the matching rows in tblArtAux.
                // Balances written through dr3 therefore land in the table that is saved
                // afterwards. dr2[0] and dr4[0] are read without checks. A code missing from the
                // combined stock or from tblBodegProd throws, which rolls everything back.
                foreach (DataRow dr1 in tblArtAux2.Rows)
                {
                    dr3 = tblArtAux.Select("codigo = '" + dr1["codigo"].ToString() + "' and ub_id = " + dr1["ub_id"].ToString());
                    dr5 = tblPlHijoAux.Select("pr_cod = '" + dr1["codigo"].ToString() + "' and ub_id = " + dr1["ub_id"].ToString());
                    dr2 = tblStockPOS.Select("codigo = '" + dr1["codigo"].ToString() + "'");
                    dr4 = tblBodegProd.Select("pr_cod = '" + dr1["codigo"].ToString() + "'");
                    // Convert.ToInt32 rounds a fractional existencias to the nearest integer, with
                    // halves going to the even number. Everything after this works in whole units.
                    int st = Convert.ToInt32(dr2[0]["existencias"]);
                    int stockdet = Convert.ToInt32(dr4[0]["stockdet"]);
                    int max = Convert.ToInt32(dr4[0]["max"]);
                    int stockpulmon2 = Convert.ToInt32(dr4[0]["stockpulmon"]);
                    // Only the row's tipo decides the branch: ENTRADA, SALIDA, SALIDA BAP or
                    // SALIDA_PICKING. Any other tipo leaves the row and the stock tables
                    // untouched.
                    int faltanteocu = max - stockdet;
                    if (dr3[0]["tipo"].ToString().Equals("ENTRADA"))
                    {
                        //Entradas al pulmón desde POS/MAX
                        drs2 = tblArtAux.NewRow();
                        drs2.ItemArray = dr3[0].ItemArray;
                        // The buffer quantity starts as the sum of all ENTRADA rows for this code
                        // in this call. If the product already sits at this location, the
                        // PL_BODEGA stock for the code at all locations is added, read before this
                        // row is applied.
                        stockpulmon = Convert.ToDecimal(tblArtAux.Compute("SUM(stock)", "codigo = '" + dr1["codigo"].ToString() + "' and tipo = 'ENTRADA'"));
                        if (dr5.Length != 0) //Si existe el producto en la bodega
                        {
                            stockpulmon += Convert.ToDecimal(tblPlHijoAux.Compute("SUM(stock)", "pr_cod = '" + dr1["codigo"].ToString() + "'"));
                            // Location stock grows by the entry quantity. stock_proveedor grows by
                            // that quantity divided by valor_proveedor in integer arithmetic; for
                            // example, 25 units with a factor of 12 add 2. A factor of 0 throws
                            // and rolls back.
                            dr5[0]["stock"] = Convert.ToInt32(dr5[0]["stock"]) + Convert.ToInt32(dr1["stock"]);
                            dr5[0]["stock_proveedor"] = Convert.ToInt32(dr5[0]["stock_proveedor"]) + Convert.ToInt32(dr1["stock"]) / Convert.ToInt32(dr2[0]["valor_proveedor"]);
                            if (Convert.ToInt32(dr5[0]["stock"]) < 0)
                                throw new Exception("El producto " + dr1["codigo"].ToString() + " se va a quedar en negativo, verifique por favor...");
                        }
                        // Total stock is converted to POS packs by integer division; for example,
                        // 100 units with valor_pos 6 give 16. stockpulmon receives packs minus the
                        // buffer quantity, and stockcaja receives the buffer quantity itself.
                        st /= Convert.ToInt32(dr2[0]["valor_pos"]);
                        int stockpulmon_final = st - Convert.ToInt32(stockpulmon);
                        dr4[0]["stockpulmon"] = st - stockpulmon;
                        dr4[0]["stockcaja"] = stockpulmon;
                        drHijoU = tblUbAux.Select("codigo = '" + dr1["codigo"].ToString() + "' and ub_id =" + dr3[0]["ub_id"].ToString());
                        // The new kardex balance is the previous balance for this code and
                        // location plus the entry; for example, 40 and 10 give 50. Without a
                        // previous row, the entry quantity becomes the balance.
                        if (drHijoU.Length != 0) //Ingreso a kardex, se actualiza el saldo de las existencias que vienen de POS/MAX
                            dr3[0]["abu_saldo"] = Convert.ToInt32(dr3[0]["stock"]) + Convert.ToInt32(drHijoU[0]["abu_saldo"]);
                        else
                            dr3[0]["abu_saldo"] = Convert.ToInt32(dr3[0]["stock"]);
                    }
                    else if (dr3[0]["tipo"].ToString().Equals("SALIDA"))
                    {
                        // dr3 is narrowed to this code's SALIDA rows at this location. The buffer
                        // quantity is the PL_BODEGA total for the code minus all SALIDA quantities
                        // in this call.
                        dr3 = tblArtAux.Select("codigo = '" + dr1["codigo"].ToString() + "' and tipo = 'SALIDA' and ub_id =" + dr1["ub_id"].ToString());
                        dr4 = tblBodegProd.Select("pr_cod = '" + dr1["codigo"].ToString() + "'");
                        stockpulmon = Convert.ToDecimal(tblPlHijoAux.Compute("SUM(stock)", "pr_cod = '" + dr1["codigo"].ToString() + "'"));
                        stockpulmon -= Convert.ToDecimal(tblArtAux.Compute("SUM(stock)", "codigo = '" + dr1["codigo"].ToString() + "' and tipo = 'SALIDA'"));
                        if (dr5.Length != 0) //Si existe el producto en la bodega
                        {
                            // The location row only changes when the product exists at this
                            // location, and the change may not drive its stock below zero. Without
                            // a location row, nothing is subtracted there.
                            dr5[0]["stock"] = Convert.ToInt32(dr5[0]["stock"]) - Convert.ToInt32(dr1["stock"]);
                            dr5[0]["stock_proveedor"] = Convert.ToInt32(dr5[0]["stock_proveedor"]) - Convert.ToInt32(dr1["stock"]) / Convert.ToInt32(dr2[0]["valor_proveedor"]);
                            if (Convert.ToInt32(dr5[0]["stock"]) < 0)
                                throw new Exception("El producto " + dr1["codigo"].ToString() + " se va a quedar en negativo, verifique por favor...");
                        }
                        st /= Convert.ToInt32(dr2[0]["valor_pos"]);
                        dr4[0]["stockcaja"] = stockpulmon;
                        dr4[0]["stockpulmon"] = st - stockpulmon;
                        drHijoU = tblUbAux.Select("codigo = '" + dr1["codigo"].ToString() + "' and ub_id =" + dr3[0]["ub_id"].ToString());
                        // An exit subtracts from the previous kardex balance. With no earlier
                        // movement for this code and location there is no balance to subtract
                        // from, so the whole save is aborted.
                        if (drHijoU.Length != 0) //Ingreso a kardex, se actualiza el saldo de las existencias que vienen de POS/MAX
                            dr3[0]["abu_saldo"] = Convert.ToInt32(drHijoU[0]["abu_saldo"]) - Convert.ToInt32(dr3[0]["stock"]);
                        else
                            throw new Exception("El producto " + dr1["codigo"].ToString() + " se va a quedar en negativo en el kardex, verifique por favor...");
                    }
                    else if (dr3[0]["tipo"].ToString().Equals("SALIDA BAP"))
                    {
                        // Same arithmetic as SALIDA, but only SALIDA BAP rows are selected and
                        // summed.
                        dr3 = tblArtAux.Select("codigo = '" + dr1["codigo"].ToString() + "' and tipo = 'SALIDA BAP' and ub_id =" + dr1["ub_id"].ToString());
                        dr4 = tblBodegProd.Select("pr_cod = '" + dr1["codigo"].ToString() + "'");
                        stockpulmon = Convert.ToDecimal(tblPlHijoAux.Compute("SUM(stock)", "pr_cod = '" + dr1["codigo"].ToString() + "'"));
                        stockpulmon -= Convert.ToDecimal(tblArtAux.Compute("SUM(stock)", "codigo = '" + dr1["codigo"].ToString() + "' and tipo = 'SALIDA BAP'"));
                        if (dr5.Length != 0) //Si existe el producto en la bodega
                        {
                            dr5[0]["stock"] = Convert.ToInt32(dr5[0]["stock"]) - Convert.ToInt32(dr1["stock"]);
                            dr5[0]["stock_proveedor"] = Convert.ToInt32(dr5[0]["stock_proveedor"]) - Convert.ToInt32(dr1["stock"]) / Convert.ToInt32(dr2[0]["valor_proveedor"]);
                            if (Convert.ToInt32(dr5[0]["stock"]) < 0)
                                throw new Exception("El producto " + dr1["codigo"].ToString() + " se va a quedar en negativo, verifique por favor...");
                        }
                        st /= Convert.ToInt32(dr2[0]["valor_pos"]);
                        dr4[0]["stockcaja"] = stockpulmon;
                        dr4[0]["stockpulmon"] = st - stockpulmon;
                        drHijoU = tblUbAux.Select("codigo = '" + dr1["codigo"].ToString() + "' and ub_id =" + dr3[0]["ub_id"].ToString());
                        if (drHijoU.Length != 0) //Ingreso a kardex, se actualiza el saldo de las existencias que vienen de POS/MAX
                            dr3[0]["abu_saldo"] = Convert.ToInt32(drHijoU[0]["abu_saldo"]) - Convert.ToInt32(dr3[0]["stock"]);
                        else
                            throw new Exception("El producto " + dr1["codigo"].ToString() + " se va a quedar en negativo en el kardex, verifique por favor...");
                    }
                    else if (dr3[0]["tipo"].ToString().Equals("SALIDA_PICKING"))
                    {
                        // Picking changes neither location stock nor the kardex. It only
                        // recomputes stockcaja and stockpulmon. Here the POS factor comes from the
                        // first PL_BODEGA row for the code at any location, so a code with no
                        // PL_BODEGA row throws.
                        dr3 = tblArtAux.Select("codigo = '" + dr1["codigo"].ToString() + "' and tipo = 'SALIDA_PICKING' and ub_id =" + dr1["ub_id"].ToString());
                        dr4 = tblBodegProd.Select("pr_cod = '" + dr1["codigo"].ToString() + "'");
                        dr5 = tblPlHijoAux.Select("pr_cod = '" + dr1["codigo"].ToString() + "'");
                        stockpulmon = Convert.ToDecimal(tblPlHijoAux.Compute("SUM(stock)", "pr_cod = '" + dr1["codigo"].ToString() + "'"));

                        st /= Convert.ToInt32(dr5[0]["valor_pos"]);
                        dr4[0]["stockcaja"] = stockpulmon;
                        dr4[0]["stockpulmon"] = st - stockpulmon;
                    }
                }

                // AcceptChanges followed by setting the incremented id marks the counter row as
                // modified. Grabar then stores the new value.
                tblContador.AcceptChanges();
                tblContador.Rows[0]["contador"] = cont;
                Grabar(tblContador);

                tblCABdocumento.TableName = "ABASTESIMIENTO_UBICACION_CAB";
                tblCABdocumento.PrimaryKey = new DataColumn[] { tblCABdocumento.Columns["id_movimiento"] };
                // Each table gets its name and primary key before Grabar. The detail is keyed by
                // movement id and item, and the PL_BODEGA tables by location and product.
                tblArtAux.PrimaryKey = new DataColumn[] { tblArtAux.Columns["id_movimiento"], tblArtAux.Columns["item"] };
                tblPlHijoAux.PrimaryKey = new DataColumn[] { tblPlHijoAux.Columns["UB_ID"], tblPlHijoAux.Columns["PR_COD"] };
                tblBodegProd.PrimaryKey = new DataColumn[] { tblBodegProd.Columns["UB_ID"], tblBodegProd.Columns["PR_COD"] };
                if (tblPlHijo != null)
                {
                    tblPlHijo.PrimaryKey = new DataColumn[] { tblPlHijo.Columns["ID"], tblPlHijo.Columns["ITEM"], tblPlHijo.Columns["PR_COD"] };
                    
                }
                // Parent rows are merged into the loaded PL_BODEGA rows by UB_ID and PR_COD, so
                // they are saved together. With preserveChanges set, rows already edited in the
                // loop keep their current values.
                tblPlHijoAux.Merge(tblPlPadre, true);
                // Header, detail, location stock and bodega-product stock are saved in this order.
                // Child PL rows are saved last, only when supplied.
                Grabar(tblCABdocumento);
                Grabar(tblArtAux);
                Grabar(tblPlHijoAux);
                Grabar(tblBodegProd);
                if (tblPlHijo != null)
                    Grabar(tblPlHijo);
                if (tipo == "E")
                {//cuando es de entrada
                    // For an entry, each lot is looked up by code, BAP location, BAP lot and
                    // expiry date. Existing lots get an UPDATE of lu_stock added to one batch. New
                    // lots are collected in a clone and inserted by Grabar.
                    if (tblLotesUP != null && tblLotesUP.Rows.Count > 0)
                    {
                        string consulta2 = "";
                        DataTable tblLotesAct = tblLotesUP.Clone();
                        foreach (DataRow drw in tblLotesUP.Rows)
                        {
                            DataTable tblRes2 = new DataTable("Resp");
                            string consulta3 = "select * from PL_Lote_Ub where lu_codigo= '" + drw["lu_codigo"].ToString().Replace("'", "''") + "' and lu_ubicacion_bap= '" + drw["lu_ubicacion_bap"].ToString().Replace("'", "''") + "' and lu_lote_bap= '" + drw["lu_lote_bap"].ToString().Replace("'", "''") + "' and lu_fecha_cad='" + drw["lu_fecha_cad"].ToString().Replace("'", "''") + "'";
                          
                            ComandoSelect = CrearComando(consulta3, CommandType.Text);
                            Recuperar(tblRes2);
                            
                            if (tblRes2 != null && tblRes2.Rows.Count > 0)
                            {
                                
                                // Each UPDATE starts on a new line of the same batch, and all of
                                // them run in one call further down.
                                consulta2 = consulta2 + "\nupdate PL_Lote_Ub set lu_stock= " + LiteralNumerico(drw["lu_stock"]) + " where lu_codigo= '" + drw["lu_codigo"].ToString().Replace("'", "''") + "' and lu_ubicacion_bap= '" + drw["lu_ubicacion_bap"].ToString().Replace("'", "''") + "' and lu_lote_bap= '" + drw["lu_lote_bap"].ToString().Replace("'", "''") + "' and lu_fecha_cad='" + drw["lu_fecha_cad"].ToString().Replace("'", "''") + "'";
                                
                            }
                            else
                            {
                                tblLotesAct.Rows.Add(drw.ItemArray);
                            }
                        }
                        tblLotesUP = tblLotesAct;
                        tblLotesUP.PrimaryKey = new DataColumn[] { tblLotesUP.Columns["lu_codigo"], tblLotesUP.Columns["lu_fecha_cad"], tblLotesUP.Columns["lu_ubicacion_bap"], tblLotesUP.Columns["lu_lote_bap"] };
                        tblLotesUP.TableName = "PL_Lote_Ub";
                        DataTable tblRes = new DataTable("registro"); string consulta1 = "Select max(pm_registro)registro from PL_PerchadoMovil";
                        
                        ComandoSelect = CrearComando(consulta1, CommandType.Text);
                        Recuperar(tblRes);
                        // Every PerchadoMovil row of this call shares one register, max + 1. For
                        // example, max 120 gives 121. An empty table yields NULL, so the register
                        // starts at 1.
                        int reg = 1 + (tblRes.Rows[0]["registro"] == DBNull.Value ? 0 : int.Parse(tblRes.Rows[0]["registro"].ToString()));
                        // Every PerchadoMovil row is stamped with the shared register and copied
                        // into a fresh clone. The clone is saved with its key on register, code
                        // and date.
                        DataTable tblPMAct = tblPerchadoMovil.Clone();
                        foreach (DataRow drw in tblPerchadoMovil.Rows)
                        {
                            drw["pm_registro"] = reg;
                            tblPMAct.Rows.Add(drw.ItemArray);
                        }
                        tblPerchadoMovil = tblPMAct;
                        tblPerchadoMovil.PrimaryKey = new DataColumn[] { tblPerchadoMovil.Columns["pm_registro"], tblPerchadoMovil.Columns["pm_codigo"], tblPerchadoMovil.Columns["pm_fecha"] };
                        tblPerchadoMovil.TableName = "PL_PerchadoMovil";

                        // The UPDATE batch runs only when at least one lot already existed. Grabar
                        // then adds the new lots and the PerchadoMovil rows.
                        if (consulta2.Length > 0)
                        {
                            ComandoUpdate = CrearComando(consulta2, CommandType.Text);
                            EjecutarNoQuery(ComandoUpdate);
                        }
                        
                        Grabar(tblLotesUP.Copy());
                        Grabar(tblPerchadoMovil.Copy());
                    }
                }
                if (tipo == "S")
                {
                    // For an exit, PerchadoMovil rows are only written when lot rows were also
                    // supplied. With no lots, this whole step is skipped.
                    if (tblLotesUP != null && tblLotesUP.Rows.Count > 0)
                    {

                        DataTable tblRes = new DataTable("registro"); string consulta1 = "Select max(pm_registro)registro from PL_PerchadoMovil";
                       
                        ComandoSelect = CrearComando(consulta1, CommandType.Text);
                        Recuperar(tblRes);
                        // The register is again the current maximum plus one, shared by all rows
                        // of this call.
                        int reg1 = 1 + int.Parse(tblRes.Rows[0]["registro"].ToString());
                        
                        tblPerchadoMovil.AcceptChanges();
                        DataTable tblPMAct = tblPerchadoMovil.Clone(); string consulta2 = ""; string consulta3 = "";
                        consulta3 = chk;
                        foreach (DataRow drw in tblPerchadoMovil.Rows)
                        {
                            
                            // Each row becomes a positional INSERT in one batch. Text values have
                            // their quotes doubled, and numbers go through LiteralNumerico. The
                            // server's getdate() fills the date column, and chk fills the last
                            // column of every row.
                            consulta2 = consulta2 + "\n insert into PL_PerchadoMovil values(" + reg1.ToString() + ",'" + drw["pm_codigo"].ToString().Replace("'", "''") + "','" + drw["pm_descripcion"].ToString().Replace("'", "''") + "','" + drw["pm_ubicacion"].ToString().Replace("'", "''") + "'," + LiteralNumerico(drw["pm_stock"]) + ",'" + drw["pm_bodega"].ToString().Replace("'", "''") + "'," + LiteralNumerico(drw["pm_cantidad"]) + "," + LiteralNumerico(drw["pm_valor_proveedor"]) + ",'" + drw["pm_lote_asignado"].ToString().Replace("'", "''") + "','" + drw["pm_lote_producto"].ToString().Replace("'", "''") + "','" + drw["pm_fecha_caducidad"].ToString().Replace("'", "''") + "','" + drw["pm_fecha_elaboracion"].ToString().Replace("'", "''") + "','" + drw["pm_perchador"].ToString().Replace("'", "''") + "',getdate(),'" + drw["pm_tiempo"].ToString().Replace("'", "''") + "','" + drw["pm_observacion"].ToString().Replace("'", "''") + "','" + (consulta3 ?? "").Replace("'", "''") + "')";

                        }
                        tblPerchadoMovil = tblPMAct;
                        tblPerchadoMovil.PrimaryKey = new DataColumn[] { tblPerchadoMovil.Columns["pm_registro"], tblPerchadoMovil.Columns["pm_codigo"], tblPerchadoMovil.Columns["pm_fecha"] };
                        tblPerchadoMovil.TableName = "PL_PerchadoMovil";
                        consulta = "";
                        // Every supplied lot is updated in place by code, BAP location, expiry
                        // date and BAP lot. Exits create no new lot rows.
                        foreach (DataRow drw2 in tblLotesUP.Rows)
                        {

                            consulta = consulta + "\nupdate  PL_Lote_Ub set lu_stock=" + LiteralNumerico(drw2["lu_stock"]) + " where lu_codigo='" + drw2["lu_codigo"].ToString().Replace("'", "''") + "' and lu_ubicacion_bap='" + drw2["lu_ubicacion_bap"].ToString().Replace("'", "''") + "' and lu_fecha_cad='" + drw2["lu_fecha_cad"].ToString().Replace("'", "''")  + "'and lu_lote_bap='" + drw2["lu_lote_bap"].ToString().Replace("'", "''") + "'";
                        }
                        
                        // The PerchadoMovil inserts run before the lot updates, both inside the
                        // same transaction.
                        if (consulta2.Length > 0)
                        {
                            ComandoInsert = CrearComando(consulta2, CommandType.Text);
                            EjecutarNoQuery(ComandoInsert);
                        }

                        if (consulta.Length > 0)
                        {
                            ComandoUpdate = CrearComando(consulta, CommandType.Text);
                            EjecutarNoQuery(ComandoUpdate);
                        }

                    }
                }

                // Reached only after every save and batch has succeeded. Any exception before this
                // point lands in the catch block instead.
                Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                // The transaction is rolled back and the exception's message is returned, so
                // callers see the error text rather than an exception.
                if (Transaccion != null)
                    Transaccion.Rollback();
                return ex.Message;
            }
        }
        #endregion
    }
}
