/*
 * Reads and changes transport data in a SQL database for a warehouse system: route guide details,
 * control movements, printed label sequences, zones, incident records (novedades), owners,
 * drivers, vehicles, localities and route reports. Each method builds SQL text and creates a
 * command with the base class's CrearComando. Each call overwrites the shared ComandoSelect or
 * ComandoUpdate field with that command, then hands a named DataTable to Recuperar or runs
 * EjecutarNoQuery. Most text filters are placed in the SQL as quoted literals after EscaparTexto
 * doubles their quotes. The movement deletions instead bind values as parameters through
 * AgregarParametro. The deletion and save methods open a transaction in base.Transaccion, commit
 * after their last statement, and roll back and return the exception message on failure.
 */
using EasySoft.LogicaDatos;
using System;
using System.Data;

namespace Bodega.LogicaDatos
{
   /// <summary>
   /// Data access class for transport tables, built on ADGenerico's command, transaction and save
   /// members.
   /// </summary>
   public class LD_Transporte : ADGenerico
    {
        #region constructor
        /// <summary>
        /// Passes App and Clave unchanged to the ADGenerico constructor; nothing else is set up
        /// here.
        /// </summary>
        public LD_Transporte(string App, string Clave)
            : base(App, Clave)
        {

        }
        #endregion

        /// <summary>
        /// Doubles every single quote so the value stays inside a '...' SQL literal, for example
        /// O'Brien becomes O''Brien; null passes through as null.
        /// </summary>
        private static string EscaparTexto(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Adds one parameter created by the command itself, so it matches the command's provider
        /// type.
        /// </summary>
        private static void AgregarParametro(IDbCommand comando, string nombre, string valor)
        {
            IDbDataParameter parametro = comando.CreateParameter();
            parametro.ParameterName = nombre;
            // A null value is stored as DBNull.Value, so the database receives SQL NULL instead of
            // a missing value.
            parametro.Value = (object)valor ?? DBNull.Value;
            comando.Parameters.Add(parametro);
        }

        /// <summary>
        /// Adds each movement of a comma list, bare or in single quotes ('P1','P2'), to the command
        /// as @mov0, @mov1, ... and @tipomov, and returns the movements' names for its IN list.
        /// </summary>
        private static string AgregarParametrosMovimientos(IDbCommand comando, string nummov, string tipomov)
        {
            // Example: "'P1', 'P2'" splits into "'P1'" and " 'P2'"; each is trimmed of spaces,
            // then of quotes, giving P1 and P2.
            string[] movimientos = nummov.Split(',');
            for (int i = 0; i < movimientos.Length; i++)
            {
                // Parameter names follow the element index, so the list "P1,P2" yields @mov0=P1
                // and @mov1=P2. An empty nummov yields a single @mov0 with an empty string.
                AgregarParametro(comando, "@mov" + i, movimientos[i].Trim().Trim('\''));
                // The array slot is reused to hold the parameter name, so it can be joined into
                // the IN list below.
                movimientos[i] = "@mov" + i;
            }
            // @tipomov is added on every call, so each command that uses this helper must come
            // fresh from CrearComando, or the name would be added twice.
            AgregarParametro(comando, "@tipomov", tipomov);
            // For the example above this returns "@mov0,@mov1", which callers place into the {0}
            // of "in({0})".
            return string.Join(",", movimientos);
        }
       



        //*****************Operador Logistico INICIO***********//

        public DataTable getSecuenciasOperadorLogistico(string numeroMovimiento, string tipoMovimiento, string tipoConsulta)
        {
            // The base select joins label rows to their owner; the WHERE clause chosen below is
            // appended to it.
            string strSQL = "";
            string strSQLTipoQuery = "";
            // gim_select is a bit column always set to 0 in each row, so the caller gets a
            // selection flag it can toggle.
            strSQL = @" select convert(bit,0) as gim_select, gim_codigo,p.p_cod,gim_secuencial,G_COD,gim_numero_movimiento,gim_tipo_movimiento,gim_id_cliente,gim_nombre_destino,gim_fecha_creacion,gim_usuario_creacion,p.p_nombre 
                        from [dbo].[PL_GuiasEtiquetasImpresas] so with(nolock) 
                        inner join trst_propietarios p with(nolock) on
                        so.p_cod = p.p_cod ";
            // tipoConsulta picks which column numeroMovimiento is matched against: S uses the
            // sequence number, HR uses G_COD, and M uses the movement number plus tipoMovimiento.
            switch (tipoConsulta)
            {
                case "S":
                    {
                        strSQLTipoQuery = @"where gim_secuencial = '" + EscaparTexto(numeroMovimiento) + @"'";
                        break;
                    }
                case "HR":
                    {
                        strSQLTipoQuery = @"where G_COD = '" + EscaparTexto(numeroMovimiento) + @"'";
                        break;
                    }
                case "M":
                    {
                        strSQLTipoQuery = @"where gim_numero_movimiento = '" + EscaparTexto(numeroMovimiento) + @"' and gim_tipo_movimiento = '" + EscaparTexto(tipoMovimiento) + @"' ";
                        break;
                    }
                default:
                    {
                        // Any other tipoConsulta returns an empty table named "Error" without
                        // running a query, so callers can check TableName.
                        return new DataTable("Error");
                    }
            }

            // The WHERE text starts with "where" and relies on the trailing space left at the end
            // of the base select.
            strSQL += strSQLTipoQuery;
            DataTable dtsOperadorLogistico = new DataTable("PL_GuiasEtiquetasImpresas");
            this.ComandoSelect = this.CrearComando(strSQL, System.Data.CommandType.Text);
            this.Recuperar(dtsOperadorLogistico);
            return dtsOperadorLogistico;
        }

        public string AnularSecuenciasOperadorLogisitico(string hojaRuta, string secuencia)
        {
            try
            {
                DataTable dtsOperadorLogistico = new DataTable("PL_GuiasEtiquetasImpresas");
                string strSQL = "";
                // One batch deletes the matching rows and then selects them again; if any row
                // survives the delete, the select returns it.
                strSQL = @"delete from  PL_GuiasEtiquetasImpresas where gim_secuencial = '" + EscaparTexto(secuencia) + "' and  g_cod= '" + EscaparTexto(hojaRuta) + @"'
                           select gim_secuencial,G_COD,gim_numero_movimiento,gim_tipo_movimiento from  PL_GuiasEtiquetasImpresas where gim_secuencial = '" + EscaparTexto(secuencia) + "' and  g_cod= '" + EscaparTexto(hojaRuta) + "' ";
                // An empty secuencia widens the delete to every sequence of the route sheet
                // hojaRuta. A null secuencia throws here, and the catch below returns that
                // message.
                if (secuencia.Equals(""))
                    strSQL = @"delete from  PL_GuiasEtiquetasImpresas where g_cod= '" + EscaparTexto(hojaRuta) + @"'
                           select gim_secuencial,G_COD,gim_numero_movimiento,gim_tipo_movimiento from  PL_GuiasEtiquetasImpresas where  g_cod= '" + EscaparTexto(hojaRuta) + "' ";

                this.ComandoSelect = this.CrearComando(strSQL, System.Data.CommandType.Text);
                this.Recuperar(dtsOperadorLogistico);
                // No rows left after the delete counts as success, and "OK" is returned. Nothing
                // in this method checks whether any row existed before the delete.
                if (dtsOperadorLogistico.Rows.Count == 0)
                {
                    return "OK";
                }

                return "No se pudo eliminar las secuencias solicitada [" + secuencia + "], verifique e intente nuevamente";
            }
            catch (Exception exmsg)
            {
                // Errors are returned as text instead of thrown, so callers must compare the
                // result with "OK".
                return exmsg.Message;
            }
        }



        //*****************Operador Logistico FIN***********//
        public DataTable getMovimientosTransporte(string tipomov, string nummov)
        {

            // The LEFT JOIN keeps movements that have no guide detail; for those, G_COD is null
            // and MOVGUIADET shows 'S/G'. Otherwise it shows the guide code converted to text.
            string strSQL = @"SELECT CONTROL_TRST.TRST_MOV, CONTROL_TRST.TRST_TRANSACCION, CONTROL_TRST.TRST_ESTADO, CONTROL_TRST.TRST_FECHA,
	                     isnull (convert(varchar,TRST_GUIADET.G_COD),'S/G') AS MOVGUIADET
	                     FROM CONTROL_TRST 
	                     LEFT JOIN TRST_GUIADET 
	                     ON CONTROL_TRST.TRST_MOV=TRST_GUIADET.TRST_MOV and CONTROL_TRST.TRST_TRANSACCION=TRST_GUIADET.TRST_TRANSACCION
                         where CONTROL_TRST.TRST_TRANSACCION= '" + EscaparTexto(tipomov) + @"'  and CONTROL_TRST.TRST_MOV = '" + EscaparTexto(nummov) + @"'";

            DataTable dtsGuiaDet = new DataTable("control_trst");
            this.ComandoSelect = this.CrearComando(strSQL, System.Data.CommandType.Text);
            this.Recuperar(dtsGuiaDet);
            return dtsGuiaDet;
        }

        public DataTable getRecuperar_ControlTrst(string tipomov, string nummov)
        {
            // Returns every column of the control rows for one movement number and transaction
            // type.
            string strSQL = @"SELECT  * FROM CONTROL_TRST
                         where CONTROL_TRST.TRST_TRANSACCION= '" + EscaparTexto(tipomov) + @"'  and CONTROL_TRST.TRST_MOV = '" + EscaparTexto(nummov) + @"'";

            DataTable dtsGuiaDet = new DataTable("control");

            this.ComandoSelect = this.CrearComando(strSQL, System.Data.CommandType.Text);
            this.Recuperar(dtsGuiaDet);
            return dtsGuiaDet;
        }

        public string getEliminar_GuiaDet(int gcod, string nummov, string tipomov)
        {
            // The transaction is opened before the try, so a failure in CrearTransaccion itself
            // reaches the caller as an exception.
            base.Transaccion = base.CrearTransaccion();
            try
            {
                DataTable dtsTrstGuiaDet;
                string strSQL;
                // Type P accepts a comma list of movements in nummov; every other type treats
                // nummov as one value.
                if (tipomov == "P")
                {
                    dtsTrstGuiaDet = new DataTable("TRST_GUIADET");

                    // gcod is an int, so it is written as a literal; the movement list goes into
                    // {0} after the parameters are created.
                    strSQL = @"delete from TRST_GUIADET
                        where TRST_GUIADET.G_COD= '" + gcod.ToString() + @"'  and TRST_GUIADET.TRST_MOV in({0}) and TRST_GUIADET.TRST_TRANSACCION = @tipomov";
                    this.ComandoSelect = this.CrearComando(strSQL, System.Data.CommandType.Text);
                    // AgregarParametrosMovimientos runs as an argument of string.Format, so the
                    // @movN and @tipomov parameters exist on the command before its text is
                    // replaced.
                    this.ComandoSelect.CommandText = string.Format(strSQL, AgregarParametrosMovimientos(this.ComandoSelect, nummov, tipomov));
                    this.EjecutarNoQuery(this.ComandoSelect);

                    DataTable dtsControl = new DataTable("control_trst");
                    // Once the guide detail rows are gone, the same movements get TRST_ESTADO 'E'
                    // in CONTROL_TRST.
                    strSQL = @"update CONTROL_TRST
                         set CONTROL_TRST.TRST_ESTADO='E'
                       where CONTROL_TRST.TRST_MOV in ({0}) and CONTROL_TRST.TRST_TRANSACCION= @tipomov";

                    // A new command is created here because the helper adds @tipomov again and
                    // needs a command without it.
                    this.ComandoSelect = this.CrearComando(strSQL, System.Data.CommandType.Text);
                    this.ComandoSelect.CommandText = string.Format(strSQL, AgregarParametrosMovimientos(this.ComandoSelect, nummov, tipomov));
                    this.EjecutarNoQuery(this.ComandoSelect);
                    // The commit comes only after both the delete and the update, so an error in
                    // either one leaves both undone.
                    this.Transaccion.Commit();
                    return "OK";
                }
                else
                {
                    dtsTrstGuiaDet = new DataTable("TRST_GUIADET");

                    // Same two steps as the P branch, but with a single @nummov parameter instead
                    // of an IN list.
                    strSQL = @"delete from TRST_GUIADET
                        where TRST_GUIADET.G_COD= '" + gcod.ToString() + @"'  and TRST_GUIADET.TRST_MOV = @nummov and TRST_GUIADET.TRST_TRANSACCION = @tipomov";
                    this.ComandoSelect = this.CrearComando(strSQL, System.Data.CommandType.Text);
                    AgregarParametro(this.ComandoSelect, "@nummov", nummov);
                    AgregarParametro(this.ComandoSelect, "@tipomov", tipomov);
                    this.EjecutarNoQuery(this.ComandoSelect);

                    DataTable dtsControl = new DataTable("control_trst");
                    strSQL = @"update CONTROL_TRST
                         set CONTROL_TRST.TRST_ESTADO='E'
                       where CONTROL_TRST.TRST_MOV = @nummov and CONTROL_TRST.TRST_TRANSACCION= @tipomov";

                    this.ComandoSelect = this.CrearComando(strSQL, System.Data.CommandType.Text);
                    AgregarParametro(this.ComandoSelect, "@nummov", nummov);
                    AgregarParametro(this.ComandoSelect, "@tipomov", tipomov);
                    this.EjecutarNoQuery(this.ComandoSelect);
                    this.Transaccion.Commit();
                    return "OK";
                }

            }
            catch (Exception xcp)
            {
                // The null check covers the case where no transaction was assigned; the exception
                // message then goes back to the caller.
                if (base.Transaccion != null)
                    base.Transaccion.Rollback();
                return xcp.Message;
            }
        }


        /// <summary>
        /// Removes the pack assignments of the given movements from pack gpack in one transaction,
        /// and returns "OK" or the error message.
        /// </summary>
        public string getEliminar_MovimientosPack(int gpack, string nummov, string tipomov)
        {
            base.Transaccion = base.CrearTransaccion();
            try
            {
                DataTable dtsTrstGuiaDet;
                string strSQL;
                // Both branches run the same delete. Whatever the type, nummov is split as a comma
                // list, so a single value becomes one @mov0.
                if (tipomov == "P")
                {
                    dtsTrstGuiaDet = new DataTable("[pl].[tbl_AsignacionMovimientosPack]");

                    strSQL = @"delete from [pl].[tbl_AsignacionMovimientosPack]
                        where tap_id = '" + gpack.ToString() + @"'  and tam_movimiento in({0}) and tam_tipo = @tipomov";
                    this.ComandoSelect = this.CrearComando(strSQL, System.Data.CommandType.Text);
                    this.ComandoSelect.CommandText = string.Format(strSQL, AgregarParametrosMovimientos(this.ComandoSelect, nummov, tipomov));
                    this.EjecutarNoQuery(this.ComandoSelect);

                    this.Transaccion.Commit();
                    return "OK";
                }
                else
                {
                    dtsTrstGuiaDet = new DataTable("[pl].[tbl_AsignacionMovimientosPack]");

                    strSQL = @"delete from [pl].[tbl_AsignacionMovimientosPack]
                        where tap_id = '" + gpack.ToString() + @"'  and tam_movimiento in({0}) and tam_tipo = @tipomov";
                    this.ComandoSelect = this.CrearComando(strSQL, System.Data.CommandType.Text);
                    this.ComandoSelect.CommandText = string.Format(strSQL, AgregarParametrosMovimientos(this.ComandoSelect, nummov, tipomov));
                    this.EjecutarNoQuery(this.ComandoSelect);

                    this.Transaccion.Commit();
                    return "OK";
                }

            }
            catch (Exception xcp)
            {
                if (base.Transaccion != null)
                    base.Transaccion.Rollback();
                return xcp.Message;
            }
        }

        public DataTable getRecuperar_GuiaDet(string tipomov, string nummov)
        {
            // Returns all guide detail rows for one transaction type and movement number.
            string strSQL = @"SELECT  * FROM TRST_GUIADET
                         where TRST_GUIADET.TRST_TRANSACCION= '" + EscaparTexto(tipomov) + @"'  and TRST_GUIADET.TRST_MOV = '" + EscaparTexto(nummov) + @"'";

            DataTable dtsGuiaDet = new DataTable("trst_guiadet");
            this.ComandoSelect = this.CrearComando(strSQL, System.Data.CommandType.Text);
            this.Recuperar(dtsGuiaDet);
            return dtsGuiaDet;
        }

        public DataTable getRecuperar_Zonas(string TOP, string Where)
        {
            // TOP and Where are placed into the SQL exactly as given, so TOP can be empty or
            // something like "TOP 10". Where must be a complete condition without the WHERE
            // keyword.
            string strSQL = "select " + TOP + " * from Zona (nolock) ";
            // An empty Where returns every zone; a null Where throws at Equals.
            if(!Where.Equals(""))
            {
                strSQL = strSQL + " Where " + Where;
            }
            
            DataTable dtsGuiaDet = new DataTable("Zona");
            this.ComandoSelect = this.CrearComando(strSQL, System.Data.CommandType.Text);
            this.Recuperar(dtsGuiaDet);
            return dtsGuiaDet;
        }

        public DataTable getGuiaCero(string zona)
        {


            // The batch builds #tmpct from movements of the last 60 days in state T whose transfer
            // or order zone is the given zone. Transfers match on their own type; orders match
            // type P.
            string strSQL = @"select ct.*
                            into #tmpct
                            from control_trst  ct
                            inner join traspasocab  t on
                            ct.trst_mov = t.tr_fol
                            and ct.trst_transaccion = t.tr_tipomov
                            where trst_fecha >= getdate()-60 and trst_estado = 'T'
                            and id_zona = '" + EscaparTexto(zona) + @"'

                            insert into #tmpct
                            select ct.*
                            from control_trst  ct
                            inner join pedido_cab  t on
                            ct.trst_mov = t.pc_cod
                            and ct.trst_transaccion = 'P'
                            where trst_fecha >= getdate()-60 and trst_estado = 'T'
                            and p_zona = '" + EscaparTexto(zona) + @"'

                            select gd.*
                            into #tmpg
                            from trst_guia g
                            inner join trst_guiadet gd on
                            g.g_cod = gd.g_cod

                            select ct.*
                            into #tmp_error
                            from #tmpct ct
                            left join #tmpg g on
                            ct.trst_mov = g.trst_mov
                            and ct.trst_transaccion = g.trst_transaccion
                            where g.g_cod is null

                            select * from #tmp_error";
            DataTable dtControl = new DataTable("control_trst");
            this.ComandoSelect = this.CrearComando(strSQL, System.Data.CommandType.Text);
            this.Recuperar(dtControl);
            return dtControl;
        }

        public DataTable getRecuperar_Controltrst(string mov)
        {
            // Matches on the movement number alone, so movements with the same number but
            // different transaction types are all returned.
            string strSQL = @"SELECT  * FROM CONTROL_TRST
                            where TRST_MOV = '" + EscaparTexto(mov) + @"'";

            DataTable dtsGuiaDet = new DataTable("control_trst");
            this.ComandoSelect = this.CrearComando(strSQL, System.Data.CommandType.Text);
            this.Recuperar(dtsGuiaDet);
            return dtsGuiaDet;
        }
        public DataTable getMovimientosValijas(string idValija, string tipovalija, string oficina)
        {
            try
            {

                // @idValija is the movement whose TRST_OBS is tipovalija followed by idValija. For
                // example, type V and id 12 match TRST_OBS 'V12', in state E within the last 20
                // days. If more than one row matches, the subquery fails.
                string strSQL = @"declare @idValija int;
                        set @idValija = (select TRST_MOV from CONTROL_TRST where TRST_TRANSACCION = '" + EscaparTexto(tipovalija) + @"' and TRST_ESTADO = 'E' and TRST_OBS = '" + EscaparTexto(tipovalija + idValija) + @"' and TRST_FECHA >= GETDATE()-20)
                        
                        select 
						TRST_MOV,l.id_zona as zona ,TRST_TRANSACCION,ofi.AZT_OFICINA as oficina, ofi.AZT_NOMBRE as nombre,ofi.AZT_DIRECCION1  AS direccion,
                        l.nombre as nombrelocalidad,z.Z_DESC as nombrezna,0 as cajas,0 as fundas,0 as pacas
                        from CONTROL_TRST c with(nolock)                       
                        inner join [dbo].[ASIGNACION_ZONA_TRASPASOS] ofi with(nolock) on
                        ofi.AZT_OFICINA = '" + EscaparTexto(oficina) + @"'
                        and ofi.ofi_empresa = 'FAR'
                        inner join tbl_localidad l with(nolock) on
                        ofi.id_localidad = l.id
                        inner join ZONA z with(nolock) on
                        l.id_zona = z.ID_ZONA
                        where TRST_MOV = @idValija and TRST_TRANSACCION = '" + EscaparTexto(tipovalija) + @"'";


                DataTable dtControl = new DataTable("tbl_envio_valija");
                this.ComandoSelect = this.CrearComando(strSQL, System.Data.CommandType.Text);
                this.Recuperar(dtControl);
                return dtControl;
            }
            catch (Exception xcp)
            {
                // Unlike most methods here, errors are rethrown wrapped, with the original
                // exception as InnerException.
                throw new Exception("Error al recuperar información de la valija", xcp);
            }
        }
        public DataTable Novedades_cabecera(string top, string where)
        {
            // With an empty where, the query has no WITH(NOLOCK) hint; the hint is added only when
            // a filter follows.
            string strsql = "SELECT "+top+" * FROM tbl_novedades_cab ";
            if (!where.Equals(""))
            {
                strsql += " with(nolock) ";
                strsql += " where " + where;
            }
            DataTable dt = new DataTable("tbl_novedades_cab");
            this.ComandoSelect = this.CrearComando(strsql, System.Data.CommandType.Text);
            this.Recuperar(dt);
            return dt;
        }
        public DataTable Novedades_detalle(string top, string where)
        {
            // Same pattern as Novedades_cabecera, applied to the detail table.
            string strsql = "SELECT " + top + " * FROM tbl_novedades_det ";
            if (!where.Equals(""))
            {
                strsql += " with(nolock) ";
                strsql += " where " + where;
            }
            DataTable dt = new DataTable("tbl_novedades_det");
            this.ComandoSelect = this.CrearComando(strsql, System.Data.CommandType.Text);
            this.Recuperar(dt);
            return dt;
        }
        /// <summary>
        /// Saves one incident header and its details under a new code taken from the tblnovedades
        /// row of CONTADORES, all in one transaction.
        /// </summary>
        public string Grabar_Novedades(DataTable tblnovedadcab, DataTable tblnovedaddet)
        {
            base.Transaccion = base.CrearTransaccion();
            try
            {
                long contador=0;
                DataTable dt = new DataTable("CONTADORES");
                this.ComandoSelect = this.CrearComando("SELECT * FROM dbo.CONTADORES WHERE NombreTabla = 'tblnovedades'", System.Data.CommandType.Text);
                this.Recuperar(dt);
                // The code is the stored counter plus one; for example, a stored 41 gives 42 to
                // the header and to every detail row. If the counter row or the header row is
                // missing, Rows[0] throws and the transaction is rolled back.
                contador = Convert.ToInt64(dt.Rows[0]["contador"]) + 1;
                dt.Rows[0]["contador"] = contador;
                tblnovedadcab.Rows[0]["codigo"] = contador;
                foreach(DataRow filadet in tblnovedaddet.Rows)
                    filadet["codigo"] = contador;
                // The key NombreTabla plus Tipo is set on the counter table before it is passed to
                // Grabar with its changed contador.
                dt.PrimaryKey = new DataColumn[2] { dt.Columns["NombreTabla"], dt.Columns["Tipo"] };
           
                // The counter is saved first, then the header, then the details, all inside the
                // same transaction.
                base.Grabar(dt);
                base.Grabar(tblnovedadcab);
                base.Grabar(tblnovedaddet);

                base.Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                if (base.Transaccion != null)
                    base.Transaccion.Rollback();
                return ex.Message;
            }
            
        }

        /// <summary>
        /// This overload also updates returned-goods route rows. It writes the counter with
        /// explicit UPDATE statements instead of Grabar.
        /// </summary>
        public string Grabar_Novedades(DataTable tblnovedadcab, DataTable tblnovedaddet, DataTable dtDevFarmaciaRuta, DataTable dtdDevCambiarEstado)
        {
            base.Transaccion = base.CrearTransaccion();
            try
            {
                long contador = 0;
                int i;
                String strsql;
                DataTable dt = new DataTable("CONTADORES");
                this.ComandoSelect = this.CrearComando("SELECT * FROM dbo.CONTADORES WHERE NombreTabla = 'tblnovedades'", System.Data.CommandType.Text);
                this.Recuperar(dt);
                dt.PrimaryKey = new DataColumn[2] { dt.Columns["NombreTabla"], dt.Columns["Tipo"] };
                // The new code is the stored counter plus one and is copied to the header and all
                // detail rows, as in the first overload.
                contador = Convert.ToInt64(dt.Rows[0]["contador"]) + 1;
                dt.Rows[0]["contador"] = contador;

                tblnovedadcab.Rows[0]["codigo"] = contador;
                foreach (DataRow filadet in tblnovedaddet.Rows)
                    filadet["codigo"] = contador;

                // Each row of dtDevFarmaciaRuta marks its matching return as RETIRADO and copies
                // its box, bale and bundle counts. The row is matched on five key columns.
                for (i = 0; i < dtDevFarmaciaRuta.Rows.Count; i++)
                {
                    // The counts and pdf_id_devolucion are inserted without quotes, so those
                    // values must already be valid numeric SQL text.
                    strsql = "UPDATE PL_DevolucionFarmaciaRuta SET pdf_estado_transporte='RETIRADO',pdf_cajas_retirados=" + dtDevFarmaciaRuta.Rows[i]["pdf_cajas_retirados"].ToString() + ", pdf_pacas_retirados=" + dtDevFarmaciaRuta.Rows[i]["pdf_pacas_retirados"].ToString() + ", pdf_bultos_retirados=" + dtDevFarmaciaRuta.Rows[i]["pdf_bultos_retirados"].ToString() + " WHERE pdf_id_devolucion=" + dtDevFarmaciaRuta.Rows[i]["pdf_id_devolucion"].ToString() + " AND pdf_id_sucursal='" + dtDevFarmaciaRuta.Rows[i]["pdf_id_sucursal"].ToString() + "'  AND pdf_id_bodega='" + dtDevFarmaciaRuta.Rows[i]["pdf_id_bodega"].ToString() + "' AND  pdf_id_causa='" + dtDevFarmaciaRuta.Rows[i]["pdf_id_causa"].ToString() + "' AND  pdf_id_tipo_movimiento='" + dtDevFarmaciaRuta.Rows[i]["pdf_id_tipo_movimiento"].ToString() + "'";
                    this.ComandoUpdate = this.CrearComando(strsql, System.Data.CommandType.Text);
                    this.EjecutarNoQuery(this.ComandoUpdate);
                }
                // Each row of dtdDevCambiarEstado sets its return back to CREADO and clears the
                // guide number to 0.
                for (i = 0; i < dtdDevCambiarEstado.Rows.Count; i++)
                {
                    strsql = "UPDATE PL_DevolucionFarmaciaRuta SET pdf_estado_transporte='CREADO',pdf_num_guia=0  WHERE pdf_id_devolucion=" + dtdDevCambiarEstado.Rows[i]["pdf_id_devolucion"].ToString() + " AND pdf_id_sucursal='" + dtdDevCambiarEstado.Rows[i]["pdf_id_sucursal"].ToString() + "'  AND pdf_id_bodega='" + dtdDevCambiarEstado.Rows[i]["pdf_id_bodega"].ToString() + "' AND  pdf_id_causa='" + dtdDevCambiarEstado.Rows[i]["pdf_id_causa"].ToString() + "' AND  pdf_id_tipo_movimiento='" + dtdDevCambiarEstado.Rows[i]["pdf_id_tipo_movimiento"].ToString() + "'";
                    this.ComandoUpdate = this.CrearComando(strsql, System.Data.CommandType.Text);
                    this.EjecutarNoQuery(this.ComandoUpdate);
                }
                // Writes the incremented counter back for each counter row read, matched on table
                // name and type.
                for(i=0;i<dt.Rows.Count;i++)
                {
                    strsql = "UPDATE CONTADORES SET CONTADOR=" + dt.Rows[i]["contador"].ToString() + " WHERE NOMBRETABLA='" + dt.Rows[i]["nombreTabla"].ToString()+"' and tipo='"+ dt.Rows[i]["tipo"].ToString()+"'";
                    this.ComandoUpdate = this.CrearComando(strsql, System.Data.CommandType.Text);
                    this.EjecutarNoQuery(this.ComandoUpdate);
                }
                // Header and details are saved only after all the updates have run; any failure
                // rolls back everything.
                base.Grabar(tblnovedadcab);
                base.Grabar(tblnovedaddet);

                base.Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                if (base.Transaccion != null)
                    base.Transaccion.Rollback();
                return ex.Message;
            }

        }
        public DataTable getPropietario(string top, string where)
        {
            // TOP and where are placed in the SQL as given; an empty where returns all owners.
            string strsql = "SELECT "+top+" * FROM TRST_PROPIETARIOS ";
            if (!where.Equals(""))
            {
                strsql += " with(nolock) ";
                strsql += " where " + where;
            }
            DataTable dt = new DataTable("TRST_PROPIETARIOS");
            this.ComandoSelect = this.CrearComando(strsql, System.Data.CommandType.Text);
            this.Recuperar(dt);
            return dt;
        }

        public DataTable getEstadosValijas()
        {
            string strsql = "SELECT 111 AS ev_codigoEstadoV, '[TODOS]' AS ev_nombreEstadoV " + " UNION ALL " + "select ev_codigoEstadoV, ev_nombreEstadoV from [dbo].[TRST_PAR_EstadoValijas] with(nolock) WHERE ev_estadoV='ACTIVO'";

            DataTable dt = new DataTable("TRST_PAR_EstadoValijas");
            this.ComandoSelect = this.CrearComando(strsql, System.Data.CommandType.Text);
            this.Recuperar(dt);
            return dt;
        }

        public DataTable getChofer(string top, string where)
        {
            // Same pattern as getPropietario, for the drivers table.
            string strsql = "SELECT "+top+" * FROM TRST_CHOFERES ";
            if (!where.Equals(""))
            {
                strsql += " with(nolock) ";
                strsql += " where " + where;
            }
            DataTable dt = new DataTable("TRST_CHOFERES");
            this.ComandoSelect = this.CrearComando(strsql, System.Data.CommandType.Text);
            this.Recuperar(dt);
            return dt;
        }

        public DataTable getVehiculo(string top, string where)
        {
            // Same pattern, for the vehicles table.
            string strsql = "SELECT " + top + " * FROM TRST_VEHICULOS ";
            if (!where.Equals(""))
            {
                strsql += " with(nolock) ";
                strsql += " where " + where;
            }
            DataTable dt = new DataTable("TRST_VEHICULOS");
            this.ComandoSelect = this.CrearComando(strsql, System.Data.CommandType.Text);
            this.Recuperar(dt);
            return dt;
        }

        public DataTable getDatosSolucion(string idpropietario, string idchofer)
        {
            // Joins each incident detail to its header on codigo, and keeps those with the given
            // owner and driver codes.
            string strsql = @"SELECT nd.*,nc.cliente FROM dbo.tbl_novedades_cab nc WITH(NOLOCK) INNER JOIN dbo.tbl_novedades_det nd WITH(nolock) ON nc.codigo = nd.codigo WHERE p_cod = '" + EscaparTexto(idpropietario) + @"' AND chf_cod = '" + EscaparTexto(idchofer) + "'";
            DataTable dt = new DataTable("tbl_novedades_det");
            this.ComandoSelect = this.CrearComando(strsql, System.Data.CommandType.Text);
            this.Recuperar(dt);
            return dt;
        }

        public DataTable getReporteRutaTransporte(string idpropietario, string fechadesde, string fechahasta, string codigo_cliente)
        {
            string where = "";
            // Groups route rows by guide: the MAX and MIN over CASE give one arrival and one
            // departure flag per guide. The earliest arrival time and the latest departure time
            // are also taken.
            string strsql = @"SELECT DISTINCT numero_guia
	 , MAX(CASE WHEN tipo = 'LLEGADA' THEN tipo ELSE '' END) llegada
	 , MAX(CASE WHEN tipo = 'SALIDA' THEN tipo ELSE '' END) salida 
	 , MIN(CASE WHEN tipo = 'LLEGADA' THEN fecha_hora ELSE NULL END) fecha_llegada
	 , MAX(CASE WHEN tipo = 'SALIDA' THEN fecha_hora ELSE NULL END) fecha_salida
	 , p.p_cod,p.p_nombre,ch.chf_cod,ch.chf_nombre
FROM dbo.TRST_DATOSRUTA dr WITH(NOLOCK) 
inner join dbo.TRST_PROPIETARIOS p WITH(NOLOCK) ON dr.propietario = p.p_cod 
INNER JOIN dbo.TRST_CHOFERES ch WITH(NOLOCK) ON dr.propietario = ch.p_cod AND dr.chofer = ch.chf_cod 
WHERE dr.estado = 'ACTIVO' and fecha_hora between '" + EscaparTexto(fechadesde) + @"' and '"+EscaparTexto(fechahasta)+@" 23:59'
@where
GROUP BY numero_guia,p.p_cod,p.p_nombre,ch.chf_cod,ch.chf_nombre";

            // Owner and client filters each start with " and ", so they can follow the fixed WHERE
            // conditions in any combination.
            if (!idpropietario.Equals(""))
                where = " and p.p_cod = '" + EscaparTexto(idpropietario) + @"'";
            if (!codigo_cliente.Equals(""))
                where = where + " and dr.cliente = '" + EscaparTexto(codigo_cliente) + @"' ";

            // Both branches replace the placeholder, so the literal text @where never reaches the
            // database.
            if (!where.Equals(""))
                strsql = strsql.Replace("@where", where);
            else
                strsql = strsql.Replace("@where", "");
            DataTable dt = new DataTable("TRST_DATOSRUTA");
            this.ComandoSelect = this.CrearComando(strsql, System.Data.CommandType.Text);
            this.Recuperar(dt);
            return dt;
        }



        public DataTable getLocalidad(string top, string where)
        {
            // Same TOP and where pattern as the other lookup methods, for the localities table.
            string strsql = "SELECT "+top+" * FROM tbl_localidad ";
            if (!where.Equals(""))
            {
                strsql += " with(nolock) ";
                strsql += " where " + where;
            }
            DataTable dt = new DataTable("tbl_localidad");
            this.ComandoSelect = this.CrearComando(strsql, System.Data.CommandType.Text);
            this.Recuperar(dt);
            return dt;
        }

        public DataTable getTipoTransporte(string top, string where)
        {
            // Same pattern, for the transport types table.
            string strsql = "SELECT "+top+" * FROM trst_tipos ";
            if (!where.Equals(""))
            {
                strsql += " with(nolock) ";
                strsql += " where " + where;
            }
            DataTable dt = new DataTable("trst_tipos");
            this.ComandoSelect = this.CrearComando(strsql, System.Data.CommandType.Text);
            this.Recuperar(dt);
            return dt;
        }
        public DataTable getdatoslocalida(string localidad,string zona,string estado)
        {
            string where = "";
            // Each weekday column of the locality is left-joined to trst_tipos by name to get that
            // day's colour. A day with no match gives a null colour but keeps the locality.
            string strsql = @"SELECT l.*,Z_DESC,
tl.color AS c_lunes,
tm.color AS c_martes,
tmi.color AS c_miercoles,
tj.color AS c_jueves,
tv.color AS c_viernes,
ts.color AS c_sabado,
td.color AS c_domingo
 FROM TBL_LOCALIDAD l WITH(NOLOCK) 
 INNER JOIN dbo.ZONA z WITH(NOLOCK) ON l.id_zona = z.ID_ZONA 

left JOIN trst_tipos tl WITH(nolock) ON l.t_lunes = tl.nombre
left JOIN trst_tipos tm WITH(nolock) ON l.t_martes = tm.nombre
left JOIN trst_tipos tmi WITH(nolock) ON l.t_miercoles = tmi.nombre
left JOIN trst_tipos tj WITH(nolock) ON l.t_jueves = tj.nombre
left JOIN trst_tipos tv WITH(nolock) ON l.t_viernes = tv.nombre
left JOIN trst_tipos ts WITH(nolock) ON l.t_sabado = ts.nombre
left JOIN trst_tipos td WITH(nolock) ON l.t_domingo = td.nombre
 ";
      
            // localidad matches either an id that starts with it or a name that contains it. The
            // two are wrapped in parentheses so a later "and" applies to both.
            if (!localidad.Equals(""))
                where = "(l.id like '" + EscaparTexto(localidad) + @"%' or l.nombre like '%"+ EscaparTexto(localidad) + @"%') ";
          
            // Each filter is prefixed with " and " only when an earlier one exists. For example,
            // zona NORTE with estado A gives "z_desc like '%NORTE%' and l.estado = 'A'".
            if (!zona.Equals("")&&!where.Equals(""))
                where = where + " and z_desc like '%" + EscaparTexto(zona) + @"%'";
            else if (!zona.Equals(""))
                where = " z_desc like '%" + EscaparTexto(zona) + @"%'";
           
            if (!estado.Equals("") && !where.Equals(""))
                where = where + " and l.estado = '" + EscaparTexto(estado) + @"'";
            else if (!estado.Equals(""))
                where = " l.estado = '"+ EscaparTexto(estado) + @"'";

            // With all three filters empty, no WHERE is added and every locality is returned.
            if (!where.Equals(""))
                strsql=strsql+" where "+where;

            DataTable dt = new DataTable("tbl_localidad");
            this.ComandoSelect = this.CrearComando(strsql, System.Data.CommandType.Text);
            this.Recuperar(dt);
            return dt;
        }
    }
}
