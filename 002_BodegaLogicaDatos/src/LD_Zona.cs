/*
 * Builds SQL text for lookups of zones, offices, clients and transport guides, and runs it through
 * the ADGenerico base. Each reader assigns a command from CrearComando to ComandoSelect and then
 * fills a new DataTable with Recuperar, so ComandoSelect is shared state that every method
 * overwrites before it reads. String values are wrapped in quotes after EscaparTexto doubles their
 * apostrophes, and comma lists of transaction types go through EscaparLista; the TOP and Where
 * arguments of the generic readers are inserted as given. GrabarGuiaTransporte is the only writer
 * with a transaction: it numbers the new route from CONTADORES and saves three tables before
 * committing. AnularGuiaManual refuses to cancel a movement that is already on a route sheet.
 */
#region Librerias
using System;
using System.Linq;
using System.Data;

using Microsoft.VisualBasic; 
using EasySoft.LogicaDatos;

#endregion

namespace Bodega.LogicaDatos 
{
    public class LD_Zona: ADGenerico
    {
        /// <summary>
        /// App and Clave are passed unchanged to the ADGenerico constructor, and this class adds no
        /// state of its own.
        /// </summary>
        public LD_Zona(string App, string Clave)
            : base(App, Clave)
        {
        }

        /// <summary>
        /// Doubles every apostrophe so the value can sit between single quotes in SQL text, for
        /// example O'Neil becomes O''Neil. Null stays null, and concatenating null into a query
        /// adds nothing, which leaves an empty quoted literal.
        /// </summary>
        private static string EscaparTexto(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma-separated list into a quoted SQL IN list. Each item is trimmed, one pair
        /// of surrounding quotes is stripped and its doubled apostrophes are undone, then it is
        /// escaped and quoted again, so input that is already quoted is not quoted twice. Example:
        /// P, 'OC' gives 'P','OC'. Null returns null.
        /// </summary>
        private static string EscaparLista(string lista)
        {
            if (lista == null) return null;
            return string.Join(",", lista.Split(',').Select(item =>
            {
                string valor = item.Trim();
                // The Length >= 2 test keeps a lone apostrophe from counting as both the opening
                // and the closing quote, which would make Substring(1, -1) throw.
                if (valor.Length >= 2 && valor.StartsWith("'") && valor.EndsWith("'"))
                    valor = valor.Substring(1, valor.Length - 2).Replace("''", "'");
                return "'" + EscaparTexto(valor) + "'";
            }));
        }

        /// <summary>
        /// TOP is placed verbatim between select and *, so it must be empty or a full clause such
        /// as top 10. Where is appended as raw SQL when it is not empty. With TOP = top 5 and Where
        /// = ID_ZONA = '3', the text becomes select top 5 * from ZONA (nolock)  Where ID_ZONA =
        /// '3'. A null Where throws NullReferenceException at Equals.
        /// </summary>
        public DataTable ObtenerZona(string TOP, string Where)
        {


            string cmdtxt = "select " + TOP + " * from ZONA (nolock) ";
            if (!Where.Equals("")) { cmdtxt = cmdtxt + " Where " + Where; }

            DataTable Tbl = new DataTable("ZONA");
            // ComandoSelect must be assigned before Recuperar, which fills Tbl from it; every
            // reader in this class ends with this same pair of steps.
            ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
            Recuperar(Tbl);

            return Tbl;

        }

        /// <summary>
        /// Same pattern as ObtenerZona, run against ASIGNACION_ZONA_TRASPASOS, the table that
        /// ObtenerOficinas also searches; TOP and Where are raw SQL fragments.
        /// </summary>
        public DataTable ObtenerZonasOficinas(string TOP, string Where)
        {


            string cmdtxt = "select " + TOP + " * from dbo.ASIGNACION_ZONA_TRASPASOS (nolock) ";
            if (!Where.Equals("")) { cmdtxt = cmdtxt + " where " + Where; }

            DataTable Tbl = new DataTable("ASIGNACION_ZONA_TRASPASOS");
            ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
            Recuperar(Tbl);

            return Tbl;

        }

        /// <summary>
        /// Lists every zone with a selected bit. The LEFT JOIN keeps zones that have no
        /// ETIQUETAS_GUIAS_ZONAS row and marks them 0; a joined row with estado INACTIVO also gives
        /// 0, and any other joined row gives 1. A zone with several label rows appears once per
        /// row. Where is appended raw and may use the aliases z and az.
        /// </summary>
        public DataTable ObtenerZonaGuias_etiquetas(string Where)
        {


            string cmdtxt = "SELECT z.*, CONVERT(BIT, CASE "+
   "WHEN az.id_zona IS NULL THEN 0 " +
   "WHEN az.estado = 'INACTIVO' THEN 0 " +
   "ELSE 1 END) AS selected FROM dbo.ZONA z WITH(NOLOCK) LEFT JOIN ETIQUETAS_GUIAS_ZONAS az WITH(nolock) ON z.ID_ZONA = az.id_zona ";
            if (!Where.Equals("")) { cmdtxt = cmdtxt + " Where " + Where; }

            DataTable Tbl = new DataTable("ZONA");
            ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
            Recuperar(Tbl);

            return Tbl;

        }

        
        /// <summary>
        /// Builds an optional filter in which code and name are ORed and zone is ANDed onto that
        /// pair. If all three are empty, no WHERE is added and every row is returned. Null
        /// arguments throw NullReferenceException at Equals.
        /// </summary>
        public DataTable ObtenerOficinas(string codigo, string nombre, string zona)
        {


            string cmdtxt = "SELECT * FROM dbo.ASIGNACION_ZONA_TRASPASOS WITH(nolock) ";
            string where = "";

            // An empty code or name is replaced by 1=0, so the OR stays well formed without
            // matching anything. Example: empty codigo with nombre nor gives 1=0 OR AZT_NOMBRE
            // LIKE '%nor%'; codigo 015 with empty nombre gives azt_oficina = '015' OR 1=0.
            if (!codigo.Equals("") || !nombre.Equals("")) {
                where = (codigo.Equals("") ? " 1=0" : " azt_oficina = '" + EscaparTexto(codigo) + "'") + (nombre.Equals("") ? " OR 1=0 " : " OR AZT_NOMBRE LIKE '%" + EscaparTexto(nombre) + "%' ");
            }
            

                // The parentheses keep the OR inside the zone condition; without them AND would
                // bind first, and a name match from another zone would pass. A zone on its own
                // gives only the AZT_ZONA test.
                if (!zona.Equals("")  && !where.Equals(""))
                {
                    where = " (" + where + ") and  AZT_ZONA = '" + EscaparTexto(zona) + "' ";
                }else if (!zona.Equals(""))
                {
                    where = " AZT_ZONA = '" + EscaparTexto(zona) + "' " ;
                }
            

                if(!where.Equals("")) cmdtxt = cmdtxt + " where " + where;

            DataTable Tbl = new DataTable("oficinas");
            ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
            Recuperar(Tbl);

            return Tbl;

        }
        /// <summary>
        /// Uses the same filter scheme as ObtenerOficinas over clients joined to their addresses,
        /// so each client appears once per matching DIR_CLI row.
        /// </summary>
        public DataTable ObtenerClientes(string codigo, string nombre, string zona)
        {


            string cmdtxt = "SELECT c.COD_CLI AS CODIGO,c.CLI_RAZON AS NOMBRE," +
                            "dc.DIR_DETALL AS DIRECCION,ID_ZONA AS ZONA, dc.ID_DIR " +
                            " FROM dbo.CLIENTE c WITH(NOLOCK) " +
                                " INNER JOIN dbo.DIR_CLI dc WITH(NOLOCK) " +
                                    " ON c.COD_CLI = dc.COD_CLI ";
            string where = "";

            // The code is a prefix match (LIKE 'code%'), while the name is searched anywhere in
            // either CLI_NOMBFAN or CLI_RAZON; for example, codigo 12 matches 12, 120 and 12A.
            if (!codigo.Equals("") || !nombre.Equals(""))
            {
                where = (codigo.Equals("") ? " 1=0" : " c.COD_CLI LIKE '" + EscaparTexto(codigo) + "%'") + (nombre.Equals("") ? " OR 1=0 " : " OR CLI_NOMBFAN LIKE '%" + EscaparTexto(nombre) + "%' OR CLI_RAZON LIKE '%" + EscaparTexto(nombre) + "%'  ");
            }


            // As in ObtenerOficinas, the parentheses keep the code/name OR from escaping the zone
            // filter.
            if (!zona.Equals("") && !where.Equals(""))
            {
                where = " (" + where + ") and  ID_ZONA = '" + EscaparTexto(zona) + "' ";
            }
            else if (!zona.Equals(""))
            {
                where = " ID_ZONA = '" + EscaparTexto(zona) + "' ";
            }


            if (!where.Equals("")) cmdtxt = cmdtxt + " where " + where;

            DataTable Tbl = new DataTable("oficinas");
            ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
            Recuperar(Tbl);

            return Tbl;

        }

        /// <summary>
        /// Saves a route in four steps: it reads the TRST_DATOSRUTA counter and adds one, writes
        /// that number into the transport row whose codigo is -1, saves the counter, the guide
        /// detail and the transport data with Grabar, and then commits. It returns OK on success.
        /// On any exception it rolls the transaction back and returns the exception message
        /// instead, so callers must compare the result with OK.
        /// </summary>
        public string GrabarGuiaTransporte(DataTable tblguiadetalle, DataTable tbldatostransporte )
        {
            Transaccion = CrearTransaccion();
            try
            {
                string cmdtxt = "SELECT * FROM dbo.CONTADORES WHERE NombreTabla = 'TRST_DATOSRUTA'";
                ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
                DataTable tblcontadores = new DataTable("CONTADORES");
                Recuperar(tblcontadores);

                // Example: a stored contador of 41 becomes 42, and 42 is both written back to
                // CONTADORES and given to the new transport row. If there is no counter row,
                // Rows[0] throws and the method ends in the rollback branch.
                Int64 contador = Convert.ToInt64(tblcontadores.Rows[0]["contador"]);
                contador += 1;
                tblcontadores.Rows[0]["contador"] = contador;
                // The row with codigo -1 marks the record still to be numbered. Only the first
                // such row gets the number, and if there is none, rows[0] throws and everything is
                // rolled back.
                DataRow[] rows = tbldatostransporte.Select("codigo = '-1'");
                rows[0]["codigo"] = contador;
                
                
                // Grabar receives the counter table with NombreTabla and Tipo declared as its
                // primary key.
                tblcontadores.PrimaryKey = new DataColumn[] { tblcontadores.Columns["NombreTabla"],
                                                              tblcontadores.Columns["Tipo"]};

                // The counter is saved first, then the detail, then the transport data. One Commit
                // follows all three, and an exception from any of them skips it and goes to the
                // rollback.
                Grabar(tblcontadores);
                Grabar(tblguiadetalle);
                Grabar(tbldatostransporte);



                Transaccion.Commit();

                return "OK";
            }
            catch (Exception ex)
            {
                if (Transaccion != null)
                { Transaccion.Rollback(); }
                return ex.Message;
            }

        }

        /// <summary>
        /// Returns a client's orders that sit on a guide whose G_ESTADO is E or T, together with
        /// vehicle, driver and owner data. tipo is always P, and selected becomes 1 once
        /// fecha_hora_ingreso is set. The inner joins drop any order that lacks a guide detail, a
        /// guide, a vehicle, a driver matching both owner and chf_cod, or an owner. Column names
        /// and order match those of TraspasosTransporte.
        /// </summary>
        public DataTable PedidosTransporte(string idcliente)
        {
            string cmdtxt = "SELECT pc.PC_COD AS movimiento,pc.COD_CLI AS cliente,pc.PC_NCAJAS AS cajas,PC_NFUNDAS AS fundas,'P' as tipo, PC_NPACAS AS pacas, g.G_COD AS guia,v.v_placa,ch.chf_nombre,p.p_nombre," +
                            "v.v_cod,p.p_cod,ch.chf_cod,  convert(bit,case when fecha_hora_ingreso is null then 0 else 1 end) as selected" +
                            ", ID_ZONA ,DIR_CIUDAD AS ciudad" +
                            " FROM dbo.PEDIDO_CAB pc WITH(NOLOCK) " +
                                "INNER JOIN dbo.CLIENTE cli with(NOLOCK) " +
                                    "ON pc.COD_CLI = cli.COD_CLI "+
                                    "INNER JOIN dbo.DIR_CLI dcli with(NOLOCK) " +
		                                "ON cli.COD_CLI = dcli.COD_CLI "  +
                                        "AND pc.PC_DIRCOD = dcli.ID_DIR "  +
                                "INNER JOIN dbo.TRST_GUIADET gd WITH(nolock)  " +
			                        "ON pc.PC_COD = gd.TRST_MOV  " +
                                    "AND gd.TRST_TRANSACCION = 'P' " +
                                "INNER JOIN dbo.TRST_GUIA g WITH(nolock)  " +
                                    "ON gd.G_COD = g.G_COD " +
                                "INNER JOIN dbo.TRST_VEHICULOS v WITH(NOLOCK) " +
                                    "ON g.V_COD = v.v_cod " +
                                "INNER JOIN dbo.TRST_CHOFERES ch WITH(NOLOCK) " +
                                    "ON v.p_cod = ch.p_cod " +
                                    "AND g.CHF_COD = ch.chf_cod " +
                                "INNER JOIN dbo.TRST_PROPIETARIOS p WITH(nolock) " +
                                    "ON ch.p_cod = p.p_cod " +
                            "WHERE pc.COD_CLI = '" + EscaparTexto(idcliente) + "' " + 
                            "AND g.G_ESTADO in ('E','T') ";


            DataTable Tbl = new DataTable("Pedidos");
            ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
            Recuperar(Tbl);

            return Tbl;

        }

        /// <summary>
        /// Combines two sources with UNION ALL into the same shape that PedidosTransporte returns.
        /// The first branch takes transfers from TRASPASOCAB whose ID_BODEGA equals idcliente, on
        /// guides in state E, with the guide detail matched on the transfer's own TR_TIPOMOV. The
        /// second takes consumption orders whose cost center belongs to office idcliente, on guides
        /// in state E or T, typed OC. That branch reads through four-part names on the EASY linked
        /// server, and its COLLATE clauses give its text columns explicit collations for the UNION.
        /// UNION ALL keeps duplicates.
        /// </summary>
        public DataTable TraspasosTransporte(string idcliente)
        {
            string cmdtxt = "SELECT " +
                                    "tc.TR_FOL AS movimiento," +
                                    "tc.ID_BODEGA AS cliente," +
                                    "TR_CAJA AS cajas," +
                                    "TR_FUNDA AS fundas, " +
                                    "TR_TIPOMOV as tipo, " +
                                    "TR_PACA AS pacas, " +
                                    "g.G_COD AS guia,v.v_placa,ch.chf_nombre,p.p_nombre," +
                                    "v.v_cod,p.p_cod,ch.chf_cod, " +
                                    "convert(bit,case when fecha_hora_ingreso is null then 0 else 1 end) as selected," +
                                    "id_zona, " +
                                    "TR_CIUDAD AS ciudad " +
                            "FROM dbo.TRASPASOCAB tc WITH(NOLOCK) " +
                                "INNER JOIN dbo.TRST_GUIADET gd WITH(nolock) " +
                                    "ON tc.TR_FOL = gd.TRST_MOV " +
                                    "AND gd.TRST_TRANSACCION = tc.TR_TIPOMOV " +
                                "INNER JOIN dbo.TRST_GUIA g WITH(nolock) " +
                                    "ON gd.G_COD = g.G_COD " +
                                "INNER JOIN dbo.TRST_VEHICULOS v WITH(NOLOCK) " +
                                    "ON g.V_COD = v.v_cod " +
                                "INNER JOIN dbo.TRST_CHOFERES ch WITH(NOLOCK) " +
                                    "ON v.p_cod = ch.p_cod " +
                                    "AND g.CHF_COD = ch.chf_cod " +
                                "INNER JOIN dbo.TRST_PROPIETARIOS p WITH(nolock) " +
                                    "ON ch.p_cod = p.p_cod " +
                            "WHERE tc.ID_BODEGA = '" + EscaparTexto(idcliente) + "' " +
                            "AND g.G_ESTADO = 'E' " +

                            " UNION ALL " +

                            "SELECT " +
                               "tc.NUMERO_ORDEN AS movimiento," +
                               "ct.oficina COLLATE SQL_Latin1_General_CP1_CI_AS AS cliente," +
                               "tc.cajas AS cajas," +
		                       "fundas AS fundas, " +
                               "'OC' as tipo, " +
		                       " pacas AS pacas, " +
	                           "g.G_COD AS guia, " +
                               "v.v_placa, " +
                               "ch.chf_nombre, " +
                               "p.p_nombre, " +
                               "v.v_cod, " +
                               "p.p_cod, " +
                               "ch.chf_cod, " +
			                    " convert(bit,case when fecha_hora_ingreso is null then 0 else 1 end) as selected," +
			                    "zona COLLATE Modern_Spanish_CI_AS as id_zona, " +
                                "ciudad COLLATE Modern_Spanish_CI_AS " +
                            "FROM EASY.EasyGestionEmpresarial.dbo.TBL_ORDENCONSUMO tc WITH(NOLOCK) " + 
							    "INNER JOIN  EASY.EasyContabilidad.dbo.CTCOSTO ct WITH(NOLOCK) ON tc.CENTRO_GESTION = ct.ctcosto  "+
                                "INNER JOIN dbo.TRST_GUIADET gd WITH(nolock) ON " +
                                "tc.NUMERO_ORDEN = gd.TRST_MOV AND gd.TRST_TRANSACCION = 'OC' " +
                                "INNER JOIN dbo.TRST_GUIA g WITH(nolock) ON " +
                                "gd.G_COD = g.G_COD  " +
                                "INNER JOIN dbo.TRST_VEHICULOS v WITH(NOLOCK) ON " +
                                "g.V_COD = v.v_cod  " +
                                "INNER JOIN dbo.TRST_CHOFERES ch WITH(NOLOCK) ON " +
                                "v.p_cod = ch.p_cod  AND g.CHF_COD = ch.chf_cod  " +
                                "INNER JOIN dbo.TRST_PROPIETARIOS p WITH(nolock) ON " +
                                "ch.p_cod = p.p_cod  " +
                            "WHERE ct.oficina = '" + EscaparTexto(idcliente) + "' " +
                            "AND g.G_ESTADO in ('E','T') "+
                            " AND gd.TRST_TRANSACCION = 'OC' ";


            DataTable Tbl = new DataTable("Traspasos");
            ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
            Recuperar(Tbl);

            return Tbl;

        }

        /// <summary>
        /// Finds the guides that hold one movement. tipo is a comma list of transaction types that
        /// passes through EscaparLista, for example 'OC','P'. Here the owner is reached through the
        /// vehicle and the driver only by chf_cod, unlike the two-column driver join in
        /// PedidosTransporte.
        /// </summary>
        public DataTable TraspasoPedido_Transporte(string tipo, string movimiento)
        {
            string cmdtxt = "";


            cmdtxt = "SELECT g.G_COD,gd.TRST_MOV,gd.TRST_TRANSACCION,v.v_placa, p.p_nombre,ch.chf_nombre" +
                            " FROM dbo.TRST_GUIADET gd WITH(NOLOCK) " +
                                " INNER JOIN dbo.TRST_GUIA g WITH(NOLOCK) " +
                                    "ON gd.G_COD = g.G_COD "+
                                " INNER JOIN dbo.TRST_VEHICULOS v WITH(NOLOCK)" +
                                    "ON g.V_COD = v.v_cod " +
                                " INNER JOIN dbo.TRST_PROPIETARIOS p WITH(NOLOCK) " +
                                    "ON v.p_cod = p.p_cod " +
                                " INNER JOIN dbo.TRST_CHOFERES ch WITH(NOLOCK) " +
			                        "ON g.CHF_COD = ch.chf_cod "+
                            " WHERE gd.TRST_MOV = '" + EscaparTexto(movimiento) + "' " +
                            "AND TRST_TRANSACCION in (" + EscaparLista(tipo) + ")";

            DataTable Tbl = new DataTable("Traspasos");
            ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
            Recuperar(Tbl);

            return Tbl;

        }

        /// <summary>
        /// Builds a two-column table of milestone dates (NombreFecha, and fecha as text) for one
        /// movement. It runs up to five single-value queries in turn and adds a row only for those
        /// that return data, so missing steps are simply absent. Rows are named FechaCreacion,
        /// FechaPicking, FechaDespacho, FechaTransporte and FechaCamion, in that order.
        /// </summary>
        public DataTable ObtenerFechasPedidoTraspasos(string codigoMovimiento,string tipo)
        {
            DataTable tblfechas = new DataTable();
            tblfechas.Columns.Add("NombreFecha");
            tblfechas.Columns.Add("fecha");
            DataRow drfecha;
            string cmdtxt = "";
            DataTable tblresultado = new DataTable();
            // The unescaped value is kept for the switch before tipo is rewritten into an IN list.
            // codigoMovimiento is quoted here because the queries below append it without quotes.
            string tipoMovimiento = tipo;
            codigoMovimiento = "'" + EscaparTexto(codigoMovimiento) + "'";
            tipo = EscaparLista(tipo);

            switch (tipoMovimiento)
            {
                // The switch tests the raw tipo, so it must carry its quotes: 'OC' matches here,
                // while OC without quotes falls through to the transfer branch in default.
                case "'OC'":

                    cmdtxt = "	SELECT p.oco_fecha_ingreso AS fecha" +
                              " FROM [pl].[tbl_ordenconsumoCab] AS p WITH(NOLOCK)" +
                              " WHERE p.oco_numero_orden=" + codigoMovimiento;

                    ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
                    Recuperar(tblresultado);

                    if (tblresultado.Rows.Count > 0)
                    {
                        drfecha = tblfechas.NewRow();
                        drfecha["NombreFecha"] = "FechaCreacion";
                        // Only the first row is used. fecha is stored through ToString, so a NULL
                        // date becomes an empty string and a date is formatted with the current
                        // culture.
                        drfecha["fecha"] = tblresultado.Rows[0]["fecha"].ToString();
                        tblfechas.Rows.Add(drfecha);

                    }

                    // tblresultado is reused for every query, so its rows are cleared first and
                    // Rows[0] then comes from the next query; each query names its column fecha.
                    tblresultado.Rows.Clear();

                    // In every branch, picking dates match P_FOL and P_TIPO against the same
                    // quoted type list.
                    cmdtxt = "SELECT p.P_FECHAINI AS fecha" +
                                                " FROM dbo.PICKING AS p WITH(NOLOCK) " +
                                                " WHERE P_FOL=" + codigoMovimiento + " AND p.P_TIPO in(" + tipo + ")";

                    ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
                    Recuperar(tblresultado);

                    if (tblresultado.Rows.Count > 0)
                    {
                        drfecha = tblfechas.NewRow();
                        drfecha["NombreFecha"] = "FechaPicking";
                        drfecha["fecha"] = tblresultado.Rows[0]["fecha"].ToString();
                        tblfechas.Rows.Add(drfecha);

                    }

                    tblresultado.Rows.Clear();

                    cmdtxt = "	SELECT cp.co_fecha_INI AS fecha" +
                                          " FROM pl.tbl_controlOrden AS cp WITH(NOLOCK) " +
                                          "		 WHERE cp.co_numero_orden=" + codigoMovimiento;

                    ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
                    Recuperar(tblresultado);

                    if (tblresultado.Rows.Count > 0)
                    {
                        drfecha = tblfechas.NewRow();
                        drfecha["NombreFecha"] = "FechaDespacho";
                        drfecha["fecha"] = tblresultado.Rows[0]["fecha"].ToString();
                        tblfechas.Rows.Add(drfecha);

                    }

                    tblresultado.Rows.Clear();

                    cmdtxt = "	SELECT ct.TRST_FECHA AS fecha" +
                                          " FROM dbo.CONTROL_TRST AS ct WITH(NOLOCK) " +
                                          "		 WHERE ct.TRST_MOV=" + codigoMovimiento +
                                          " AND ct.TRST_TRANSACCION in(" + tipo + ")";

                    ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
                    Recuperar(tblresultado);

                    if (tblresultado.Rows.Count > 0)
                    {
                        drfecha = tblfechas.NewRow();
                        drfecha["NombreFecha"] = "FechaTransporte";
                        drfecha["fecha"] = tblresultado.Rows[0]["fecha"].ToString();
                        tblfechas.Rows.Add(drfecha);

                    }

                    tblresultado.Rows.Clear();

                    // GROUP BY merges guides that share the same opening/closing date. If the
                    // movement sits on guides with different dates, only the first row returned is
                    // kept, and with no ORDER BY that row is not fixed.
                    cmdtxt = "	SELECT tg.tg_fecha_apertura_cierre AS fecha" +
                                          " FROM dbo.TRST_GUIADET AS dt WITH(NOLOCK) " +
                                          "		 INNER JOIN dbo.TRST_GUIA AS tg WITH(NOLOCK)" +
                                          "			ON dt.G_COD=tg.G_COD " +
                                          "		 WHERE dt.TRST_MOV=" + codigoMovimiento +
                                          " AND dt.TRST_TRANSACCION in(" + tipo + ") " +
                                          "	GROUP BY tg.tg_fecha_apertura_cierre";

                    ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
                    Recuperar(tblresultado);

                    if (tblresultado.Rows.Count > 0)
                    {
                        drfecha = tblfechas.NewRow();
                        drfecha["NombreFecha"] = "FechaCamion";
                        drfecha["fecha"] = tblresultado.Rows[0]["fecha"].ToString();
                        tblfechas.Rows.Add(drfecha);

                    }


                    break;
                // Orders follow the same five steps, with creation read from PEDIDO_CAB and
                // dispatch from CONTROL_PED.
                case "'P'":

                    cmdtxt = "	SELECT p.PC_FECELAB AS fecha" +
                                          " FROM dbo.PEDIDO_CAB AS p WITH(NOLOCK) " +
                                          "		 WHERE p.PC_COD=" + codigoMovimiento;

                    ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
                    Recuperar(tblresultado);

                    if (tblresultado.Rows.Count > 0)
                    {
                        drfecha = tblfechas.NewRow();
                        drfecha["NombreFecha"] = "FechaCreacion";
                        drfecha["fecha"] = tblresultado.Rows[0]["fecha"].ToString();
                        tblfechas.Rows.Add(drfecha);

                    }

                    tblresultado.Rows.Clear();

                    cmdtxt = "SELECT p.P_FECHAINI AS fecha" +
                                         " FROM dbo.PICKING AS p WITH(NOLOCK) " +
                                         " WHERE P_FOL=" + codigoMovimiento + " AND p.P_TIPO in(" + tipo + ")";

                    ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
                    Recuperar(tblresultado);

                    if (tblresultado.Rows.Count > 0)
                    {
                        drfecha = tblfechas.NewRow();
                        drfecha["NombreFecha"] = "FechaPicking";
                        drfecha["fecha"] = tblresultado.Rows[0]["fecha"].ToString();
                        tblfechas.Rows.Add(drfecha);

                    }

                    tblresultado.Rows.Clear();

                    cmdtxt = "	SELECT cp.FEC_INI AS fecha" +
                                          " FROM dbo.CONTROL_PED AS cp WITH(NOLOCK) " +
                                          "		 WHERE cp.PC_COD=" + codigoMovimiento;

                    ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
                    Recuperar(tblresultado);

                    if (tblresultado.Rows.Count > 0)
                    {
                        drfecha = tblfechas.NewRow();
                        drfecha["NombreFecha"] = "FechaDespacho";
                        drfecha["fecha"] = tblresultado.Rows[0]["fecha"].ToString();
                        tblfechas.Rows.Add(drfecha);

                    }

                    tblresultado.Rows.Clear();

                    cmdtxt = "	SELECT ct.TRST_FECHA AS fecha" +
                                          " FROM dbo.CONTROL_TRST AS ct WITH(NOLOCK) " +
                                          "		 WHERE ct.TRST_MOV=" + codigoMovimiento +
                                          " AND ct.TRST_TRANSACCION in(" + tipo + ")";

                    ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
                    Recuperar(tblresultado);

                    if (tblresultado.Rows.Count > 0)
                    {
                        drfecha = tblfechas.NewRow();
                        drfecha["NombreFecha"] = "FechaTransporte";
                        drfecha["fecha"] = tblresultado.Rows[0]["fecha"].ToString();
                        tblfechas.Rows.Add(drfecha);

                    }

                    tblresultado.Rows.Clear();

                    cmdtxt = "	SELECT tg.tg_fecha_apertura_cierre AS fecha" +
                                          " FROM dbo.TRST_GUIADET AS dt WITH(NOLOCK) " +
                                          "		 INNER JOIN dbo.TRST_GUIA AS tg WITH(NOLOCK)" +
                                          "			ON dt.G_COD=tg.G_COD " +
                                          "		 WHERE dt.TRST_MOV=" + codigoMovimiento +
                                          " AND dt.TRST_TRANSACCION in(" + tipo + ") " +
                                          "	GROUP BY tg.tg_fecha_apertura_cierre";

                    ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
                    Recuperar(tblresultado);

                    if (tblresultado.Rows.Count > 0)
                    {
                        drfecha = tblfechas.NewRow();
                        drfecha["NombreFecha"] = "FechaCamion";
                        drfecha["fecha"] = tblresultado.Rows[0]["fecha"].ToString();
                        tblfechas.Rows.Add(drfecha);

                    }


                    break;
                // Transfers take creation from TRASPASOCAB and dispatch from CONTROL_TRA, and both
                // are also filtered by the transfer type list.
                default:

                    tblresultado.Rows.Clear();

                    cmdtxt = "	SELECT tc.TR_FECEM AS fecha" +
                                          " FROM dbo.TRASPASOCAB AS tc WITH(NOLOCK)" +

                                          " WHERE TR_FOL=" + codigoMovimiento + " AND TR_tipomov in(" + tipo + ")";

                    ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
                    Recuperar(tblresultado);

                    if (tblresultado.Rows.Count > 0)
                    {
                        drfecha = tblfechas.NewRow();
                        drfecha["NombreFecha"] = "FechaCreacion";
                        drfecha["fecha"] = tblresultado.Rows[0]["fecha"].ToString();
                        tblfechas.Rows.Add(drfecha);

                    }

                    tblresultado.Rows.Clear();

                    cmdtxt = "SELECT p.P_FECHAINI AS fecha" +
                                                                        " FROM dbo.PICKING AS p WITH(NOLOCK) " +
                                                                        " WHERE P_FOL=" + codigoMovimiento + " AND p.P_TIPO in(" + tipo + ")";

                    ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
                    Recuperar(tblresultado);

                    if (tblresultado.Rows.Count > 0)
                    {
                        drfecha = tblfechas.NewRow();
                        drfecha["NombreFecha"] = "FechaPicking";
                        drfecha["fecha"] = tblresultado.Rows[0]["fecha"].ToString();
                        tblfechas.Rows.Add(drfecha);

                    }

                    tblresultado.Rows.Clear();

                    cmdtxt = "	SELECT ct.FEC_INI AS fecha" +
                                          " FROM dbo.CONTROL_TRA AS ct WITH(NOLOCK) " +
                                          "		 WHERE ct.TR_FOL=" + codigoMovimiento +
                                          " AND ct.TR_TIPOMOV in(" + tipo + ")";

                    ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
                    Recuperar(tblresultado);

                    if (tblresultado.Rows.Count > 0)
                    {
                        drfecha = tblfechas.NewRow();
                        drfecha["NombreFecha"] = "FechaDespacho";
                        drfecha["fecha"] = tblresultado.Rows[0]["fecha"].ToString();
                        tblfechas.Rows.Add(drfecha);

                    }

                    tblresultado.Rows.Clear();

                    cmdtxt = "	SELECT ct.TRST_FECHA AS fecha" +
                                          " FROM dbo.CONTROL_TRST AS ct WITH(NOLOCK) " +
                                          "		 WHERE ct.TRST_MOV=" + codigoMovimiento +
                                          " AND ct.TRST_TRANSACCION in(" + tipo + ")";

                    ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
                    Recuperar(tblresultado);

                    if (tblresultado.Rows.Count > 0)
                    {
                        drfecha = tblfechas.NewRow();
                        drfecha["NombreFecha"] = "FechaTransporte";
                        drfecha["fecha"] = tblresultado.Rows[0]["fecha"].ToString();
                        tblfechas.Rows.Add(drfecha);

                    }

                    tblresultado.Rows.Clear();

                    cmdtxt = "	SELECT "+
                                        "tg.tg_fecha_apertura_cierre AS fecha" +
                                          " FROM dbo.TRST_GUIADET AS dt WITH(NOLOCK) " +
                                          "		 INNER JOIN dbo.TRST_GUIA AS tg WITH(NOLOCK)" +
                                          "			ON dt.G_COD=tg.G_COD " +
                                          "		 WHERE dt.TRST_MOV=" + codigoMovimiento +
                                          " AND dt.TRST_TRANSACCION in(" + tipo + ") " +
                                          "	GROUP BY "+
                                            " tg.tg_fecha_apertura_cierre";

                    ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
                    Recuperar(tblresultado);

                    if (tblresultado.Rows.Count > 0)
                    {
                        drfecha = tblfechas.NewRow();
                        drfecha["NombreFecha"] = "FechaCamion";
                        drfecha["fecha"] = tblresultado.Rows[0]["fecha"].ToString();
                        tblfechas.Rows.Add(drfecha);

                    }

                  
                    break;
            }
            return tblfechas;

        }

        /// <summary>
        /// Cancels a manual dispatch request by setting psd_estado to A in PL_SolicitudDespacho. It
        /// first refuses, naming the route sheet number, if the movement of that type already has a
        /// TRST_GUIADET row. It returns OK only when the read-back finds the request in state A. If
        /// no request matches it returns the generic error text, and any exception returns its
        /// message.
        /// </summary>
        public string AnularGuiaManual(string numeroMovimiento, string tipoMovimiento)
        {
            try
            {
                DataTable tbldatos = new DataTable();
                string cmdtxt = @"select G_COD,TRST_MOV,TRST_TRANSACCION
                               from trst_guiadet with(nolock)
                               where trst_mov = '" + EscaparTexto(numeroMovimiento) + "' and trst_transaccion = '" + EscaparTexto(tipoMovimiento) + "'";

                ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
                Recuperar(tbldatos);

                if (tbldatos.Rows.Count > 0)
                {
                    return "El movimiento se encuentra ingresada en la hoja de ruta No [" + tbldatos.Rows[0]["g_cod"]?.ToString() + "]";
                }

                // The UPDATE and the SELECT go in one batch through ComandoSelect, so Recuperar
                // both changes the row and reads it back. tbldatos had no rows after the check
                // above, so Rows[0] is the re-read request.
                cmdtxt = @"update PL_SolicitudDespacho set psd_estado = 'A'
                               where psd_codigo='" + EscaparTexto(numeroMovimiento) + "' and "+
                               @"	psd_tipo_documento = '" + EscaparTexto(tipoMovimiento) + @"' 
                               select psd_codigo,psd_tipo_documento,psd_estado from PL_SolicitudDespacho
                               where psd_codigo='" + EscaparTexto(numeroMovimiento) + "' and "+
                               @"	psd_tipo_documento = '" + EscaparTexto(tipoMovimiento) + "'";

                ComandoSelect = CrearComando(cmdtxt, CommandType.Text);
                Recuperar(tbldatos);

                if (tbldatos.Rows.Count > 0)
                {
                    // Only the first returned request is checked.
                    if (tbldatos.Rows[0]["psd_estado"].ToString().Equals("A"))
                    {
                        return "OK";
                    }
                }

                return "Error al intentar cambiar de estado a la guía manual...";
            }
            catch (Exception ex) {
                return ex.Message;
            }
        }
   }
}
