/*
 * Warehouse data-access methods that build SQL text, fill DataTables through the inherited
 * CrearComando/Recuperar pair, and persist DataTables with Grabar. Every query first assigns the
 * shared ComandoSelect field and then calls Recuperar, so calls on one instance must not overlap.
 * Write methods assign the shared Transaccion field before their try block. They then reserve IDs
 * from a CONTADORES row where needed, stamp those IDs onto header and detail tables, save, and
 * commit. On an exception they roll back and return the exception message as the result rather
 * than throwing, so callers test for an "OK" prefix.
 */
using System;
using System.Data;
using System.Linq;
using EasySoft.LogicaDatos;
using EasySoft.Util;

namespace Bodega.LogicaDatos
{
    public partial class LD_Articulos : ADGenerico
    {
        /// <summary>
        /// Reserves the next ABASTECIMIENTO_CAB number and saves the header and its details under
        /// that number, returning "OK|id". For example, a stored contador of 41 yields 42: the
        /// counter row is saved as 42, the first header row and every detail row get ID 42, and the
        /// result is "OK|42". tblCab needs at least one row, and both tables need an ID column;
        /// only the first header row is stamped.
        /// </summary>
        public string GuardarAbastecimientos(DataTable tblCab, DataTable tblDet)
        {
            string Mensaje = "";
            Transaccion = base.CrearTransaccion();

            try
            {
                long NuevoID = 0;

                DataTable tblContador = new DataTable();

                // updlock with holdlock keeps the counter row locked until this transaction ends,
                // so a second caller reading the same counter waits instead of getting the same
                // number.
                Mensaje = "select * from CONTADORES with(updlock, holdlock) where NombreTabla = 'ABASTECIMIENTO_CAB'";
                ComandoSelect = CrearComando(Mensaje, CommandType.Text);
                Recuperar(tblContador);

                // A missing counter row throws here; the catch turns that into the returned
                // message, and nothing is saved.
                if (tblContador.Rows.Count == 0)
                    throw (new Exception("No se ha encontrado el contador para la tabla ABASTECIMIENTO_CAB"));

                NuevoID = Convert.ToInt64(tblContador.Rows[0]["contador"]) + 1;

                tblContador.Rows[0]["contador"] = NuevoID;
                // Grabar is given the target table name and the key columns NombreTabla and Tipo
                // that identify the counter row to update.
                tblContador.TableName = "CONTADORES";
                tblContador.PrimaryKey = new DataColumn[] { tblContador.Columns["NombreTabla"], tblContador.Columns["Tipo"] };

                Grabar(tblContador);

                // IDs are assigned before any save so the header and all details carry the same
                // counter value.
                tblCab.Rows[0]["ID"] = NuevoID;

                foreach (DataRow dr in tblDet.Rows)
                    dr["ID"] = NuevoID;

                // Both saves sit inside the same try, so a failure in either one reaches the
                // rollback below.
                Grabar(tblCab);
                Grabar(tblDet);

                Transaccion.Commit();

                return "OK|" + NuevoID.ToString();

            }
            catch (Exception ex)
            {
                if (Transaccion != null) Transaccion.Rollback();

                // The bare message is returned without the "OK|" prefix, which is how callers tell
                // failure from success.
                return ex.Message;
            }

        }

        /// <summary>
        /// Splits each UB_DETAL into parts by fixed character positions: character 1 is PASILLO,
        /// characters 3–4 are estante, character 7 is fila, and characters 9–11 are columna. For a
        /// value 'A-03-12-005', this gives PASILLO 'A', estante '03', fila 2 and columna 5. CONVERT
        /// fails on any row that lacks digits at positions 7 or 9–11, so every selected row must
        /// have them. Rows starting with 'UB' and rows with an empty PR_COD are skipped.
        /// </summary>
        public  DataTable ObtenerRangoUbicacion()
        {
            string SQL = "SELECT DISTINCT  UB_DETAL,SUBSTRING(UB_DETAL,1,1) AS PASILLO,SUBSTRING(UB_DETAL,3,2) AS estante, ABS(CONVERT(INT, SUBSTRING(UB_DETAL,7,1))) AS fila,ABS(CONVERT(INT, SUBSTRING(UB_DETAL,9,3))) AS columna, pr_cod FROM dbo.UBICACION WITH(NOLOCK) WHERE UB_DETAL NOT LIKE 'UB%' AND PR_COD <> ''  ORDER BY UB_DETAL";
            DataTable rangoubicacion = new DataTable("rangoubicacion");
            ComandoSelect = CrearComando(SQL, CommandType.Text);
            Recuperar(rangoubicacion);
            return rangoubicacion;
        }

        /// <summary>
        /// Returns one row per distinct first character of UB_DETAL. Values starting with 'UB' and
        /// one fixed UB_DETAL value are excluded.
        /// </summary>
        public  DataTable ObtenerPasillosUbicacion()
        {
            string SQL = "SELECT DISTINCT SUBSTRING(UB_DETAL,1,1) AS PASILLO FROM dbo.UBICACION WITH(NOLOCK) WHERE UB_DETAL NOT LIKE 'UB%' AND UB_DETAL <> '00110-000' ORDER BY 1";
            DataTable pasilloubicacion = new DataTable("pasilloubicacion");
            ComandoSelect = CrearComando(SQL, CommandType.Text);
            Recuperar(pasilloubicacion);
            return pasilloubicacion;
        }

        /// <summary>
        /// Returns the distinct aisle/shelf pairs, using the same positions and exclusions as
        /// ObtenerPasillosUbicacion, ordered by aisle and then shelf.
        /// </summary>
        public  DataTable ObtenerEstanteUbicacion()
        {
            string SQL = "SELECT DISTINCT  SUBSTRING(UB_DETAL,3,2) AS ESTANTE,SUBSTRING(UB_DETAL,1,1) AS PASILLO FROM dbo.UBICACION WITH(NOLOCK)  WHERE UB_DETAL NOT LIKE 'UB%' AND UB_DETAL <> '00110-000'  ORDER BY PASILLO,ESTANTE";
            DataTable pasilloubicacion = new DataTable("pasilloubicacion");
            ComandoSelect = CrearComando(SQL, CommandType.Text);
            Recuperar(pasilloubicacion);
            return pasilloubicacion;
        }

        /// <summary>
        /// Builds the aisle and shelf-range list by combining four sources with UNION ALL. The
        /// first is the active rows of tbl_UbicacionesCortes, read through a four-part name. The
        /// second is one row per aisle of tranporte.dbo.UBICACION with its minimum and maximum
        /// shelf; its rangoestante comes from LG_next_estante when that is non-empty and is
        /// "min-max" otherwise. The last two are the fixed rows VARIOS and VARIOS1 covering 00-99.
        /// Any failure returns null, so callers must check for null.
        /// </summary>
        public DataTable ObtenerAsignacionDespachoUsuario()
        {
            try
            {
                // The COLLATE clauses give the UBICACION columns a single collation so they can be
                // unioned with the columns coming from the other database.
                var SQL = "SELECT pasillo ,estanteini,estantefin, estanteini+'-'+estantefin AS rangoestante FROM \r\n"
                        + " EASY.EasyGestionEmpresarial.dbo.tbl_UbicacionesCortes WHERE estado = 'ACTIVO' UNION ALL SELECT DISTINCT  SUBSTRING(UB_DETAL,1,1) COLLATE SQL_Latin1_General_CP1_CI_AS  AS pasillo,\r\n"
                        + " MIN(SUBSTRING(UB_DETAL,3,2) COLLATE SQL_Latin1_General_CP1_CI_AS) , MAX(SUBSTRING(UB_DETAL,3,2) COLLATE SQL_Latin1_General_CP1_CI_AS), \r\n"
                        + " CASE WHEN dbo.LG_next_estante(SUBSTRING(UB_DETAL,1,1)) = '' THEN  MIN(SUBSTRING(UB_DETAL,3,2) COLLATE SQL_Latin1_General_CP1_CI_AS) +'-'+MAX(SUBSTRING(UB_DETAL,3,2) COLLATE SQL_Latin1_General_CP1_CI_AS) \r\n"
                        + " ELSE\r\n"
                        + " dbo.LG_next_estante(SUBSTRING(UB_DETAL,1,1)) END AS rangoestante FROM tranporte.dbo.UBICACION WHERE SUBSTRING(UB_DETAL,1,1) NOT IN ('0') AND SUBSTRING(UB_DETAL,3,2) \r\n"
                        + " NOT IN ('-T') GROUP BY SUBSTRING(UB_DETAL,1,1) UNION ALL select 'VARIOS' AS pasillo,'00'estanteini,'99'estantefin, '00-99' AS rangoestante UNION ALL select 'VARIOS1' AS pasillo,'00'estanteini,'99'estantefin, '00-99' AS rangoestante ";

                DataTable ubicacionUsuario = new DataTable("ubicacionUsuario");
                ComandoSelect = CrearComando(SQL, CommandType.Text);
                Recuperar(ubicacionUsuario);
                // The RowFilter drops rows whose range is '-1'. ToTable then copies only the
                // visible rows, so the returned table has no hidden filtered rows.
                ubicacionUsuario.DefaultView.RowFilter = "rangoestante not in ('-1')";
                ubicacionUsuario = ubicacionUsuario.DefaultView.ToTable();
                return ubicacionUsuario;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Sums invoiced quantity per article name for one article code, with ISNULL turning "no
        /// matching sales" into 0. Surrounding single quotes are trimmed from the dates before
        /// escaping, so callers may pass dates quoted or bare. An unknown code returns an empty
        /// table.
        /// </summary>
        public  DataTable ObtenerVentasArticulo(string pr_cod, string fechadesde, string fechahasta)
        {
            string SQL = "SELECT ISNULL(SUM(pd.P_CANFACTUR),0) AS cantidad,art.PR_NOMBRE FROM dbo.ARTICULO art WITH(nolock)  left JOIN dbo.PEDIDO_DET pd WITH(nolock) ON pd.PR_COD = art.PR_COD LEFT JOIN  dbo.PEDIDO_CAB pc WITH(nolock)"
            + " ON pc.PC_COD = pd.PC_COD AND PC_FECCONF between '" + EscaparComilla(fechadesde.Trim('\'')) + "' and '" + EscaparComilla(fechahasta.Trim('\'')) + "' WHERE art.PR_COD = '" + EscaparComilla(pr_cod) + "'"
            + " GROUP BY art.PR_NOMBRE";
            DataTable VentasArticulo = new DataTable("VentasArticulo");
            ComandoSelect = CrearComando(SQL, CommandType.Text);
            Recuperar(VentasArticulo);
            return VentasArticulo;
        }

        /// <summary>
        /// Reads only the first row of tblarticulos for the article code and its valor_proveedor.
        /// It rewrites every PL_BODEGA row of that code with this value and sets stock =
        /// stock_proveedor * value; for example, stock_proveedor 5 and value 12 give stock 60. It
        /// then saves tblarticulos through the LD_EASY instance under that object's own
        /// transaction. That transaction commits before the local one, and the catch rolls back
        /// whichever transactions exist.
        /// </summary>
        public  string CambioConvertivilidaProveedor(DataTable tblarticulos)
        {
            Transaccion = base.CrearTransaccion();
            LD_EASY x = new LD_EASY("PLBODEGA", "BODCONEASY");

            try
            {
                DataTable tblConversion = new DataTable("PL_BODEGA");
                string ArrayCodigo = tblarticulos.Rows[0]["codigo"].ToString();
                string SQL = "select * from PL_BODEGA where pr_cod ='" + EscaparComilla(ArrayCodigo) + "'";
                ComandoSelect = CrearComando(SQL, CommandType.Text);
                Recuperar(tblConversion);
                // AcceptChanges marks the loaded rows as Unchanged, so the edits below leave each
                // row Modified rather than Added.
                tblConversion.AcceptChanges();

                int stockProveedor;
                int valorabastecimiento = Convert.ToInt32(tblarticulos.Rows[0]["valor_proveedor"]);
                int totalStock;

                foreach (DataRow dr in tblConversion.Rows)
                {
                    dr["VALOR_PROVEEDOR"] = valorabastecimiento;
                    stockProveedor = Convert.ToInt32(dr["stock_proveedor"]);
                    totalStock = stockProveedor * valorabastecimiento;
                    dr["stock"] = totalStock;
                }
                tblConversion.TableName = "PL_BODEGA";
                // Rows are identified by PR_COD and UB_ID when saved.
                tblConversion.PrimaryKey = new DataColumn[] { tblConversion.Columns["PR_COD"], tblConversion.Columns["UB_ID"] };
                Grabar(tblConversion);

                x.Transaccion = x.CrearTransaccion();
                x.Grabar(tblarticulos);
                x.Transaccion.Commit();

                Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {

                if (x.Transaccion != null) x.Transaccion.Rollback();
                if (Transaccion != null) Transaccion.Rollback();

                return ex.Message;
            }

        }

        /// <summary>
        /// COUNT always returns one row, so Rows[0] exists; an unknown movement gives 0.
        /// </summary>
        public  int NoItemsDevolucion(string Movimiento)
        {
            string SQL = "SELECT COUNT(DVC_COD) AS totalitem FROM dbo.DEVOLUCION_DET WITH(NOLOCK) WHERE DVC_COD = '" + EscaparComilla(Movimiento) + "' ";
            ComandoSelect = CrearComando(SQL, CommandType.Text);
            var devolucion = new DataTable("DEVOLUCION");
            Recuperar(devolucion);
            return Convert.ToInt32(devolucion.Rows[0]["totalitem"]);
        }

        /// <summary>
        /// SUM returns NULL when there are no detail rows, and ISNULL maps that to 0 so the
        /// conversion does not fail.
        /// </summary>
        public  int NoArticulosDevolucion(string Movimiento)
        {
            string SQL = "SELECT ISNULL(SUM(CANTIDAD),0) AS totalarticulos FROM dbo.DEVOLUCION_DET WITH(NOLOCK) WHERE DVC_COD = '" + EscaparComilla(Movimiento) + "' ";
            ComandoSelect = CrearComando(SQL, CommandType.Text);
            var devolucion = new DataTable("DEVOLUCION");
            Recuperar(devolucion);
            return Convert.ToInt32(devolucion.Rows[0]["totalarticulos"]);
        }

        /// <summary>
        /// Each filter is optional, and an empty string means "not filtered". When both the return
        /// number and fechadesde are empty, every DEVOLUCION_CAB row is returned. fechahasta is
        /// used only when fechadesde is set. " 23:59" is appended to it so that day is included up
        /// to that minute. Null arguments throw, because EscaparComilla passes null through and the
        /// Equals calls run on the results.
        /// </summary>
        public  DataTable BuscarDevolucion(string fechadesde, string fechahasta, string nodevolucion)
        {
            fechadesde = EscaparComilla(fechadesde);
            fechahasta = EscaparComilla(fechahasta);
            nodevolucion = EscaparComilla(nodevolucion);

            // nombreEmpresa comes from a scalar subquery, so it needs at most one distinct company
            // name per dvc_tipo_empresa, or the query errors.
            string SQl = "SELECT *,(select distinct parm_nombre_empresa from easy.easygestionempresarial.[dbo].[VTA_PL_AmbienteEmpresa] where parm_compania=c.dvc_tipo_empresa ) as nombreEmpresa FROM dbo.DEVOLUCION_CAB as c WITH(NOLOCK) ";

            string where = "";

            if (!nodevolucion.Equals(""))
            {
                where = " DVC_COD = '" + nodevolucion + "' ";
            }


            // When a return number is already in the filter, the date range is ANDed onto it;
            // otherwise the date range becomes the whole filter.
            if (!fechadesde.Equals("") && !where.Equals(""))
            {
                where = where + " and DVC_FEC between '" + fechadesde + "' and '" + fechahasta + " 23:59' ";
            }
            else if (!fechadesde.Equals(""))
            {
                where = " DVC_FEC between '" + fechadesde + "' and '" + fechahasta + " 23:59' ";
            }



            if (!where.Equals(""))
            {
                SQl = SQl + " WHERE " + where;
            }

            ComandoSelect = CrearComando(SQl, CommandType.Text);
            var devolucion = new DataTable("DEVOLUCION");
            Recuperar(devolucion);
            return devolucion;
        }

        /// <summary>
        /// The inner joins drop detail lines whose article is missing, or whose location does not
        /// match on both PR_COD and UB_ID.
        /// </summary>
        public  DataTable getDevolucionDetalle(string nodevolucion)
        {
            string SQL = "SELECT art.PR_COD AS CODIGO,PR_NOMBRE AS ARTICULO,ub.UB_DETAL as UBICACIONDET, ub.UB_CAJA AS UBICACIONCAJA, dd.cantidad AS CANTIDAD, dd.GR_ID AS GRUPO,dd.UB_ID"
            + " FROM dbo.DEVOLUCION_DET dd WITH(NOLOCK) INNER JOIN dbo.ARTICULO art WITH(nolock) ON dd.PR_COD = art.PR_COD INNER JOIN dbo.UBICACION ub WITH(nolock) ON art.PR_COD = ub.PR_COD AND dd.UB_ID = ub.UB_ID"
            + " WHERE DVC_COD = '" + EscaparComilla(nodevolucion) + "' ";
            ComandoSelect = CrearComando(SQL, CommandType.Text);
            var devolucion = new DataTable("DEVOLUCION");
            Recuperar(devolucion);
            return devolucion;
        }

        /// <summary>
        /// The self-join on TRST_GUIADET first finds the guides that contain the given movement
        /// (gd), then lists every movement on those guides (gd1). For tipo "P", it keeps only
        /// orders from the same client as the given order. For any other tipo, it keeps transfers
        /// of an active TRASPASOS movement type from the same warehouse as the given transfer. It
        /// adds consumption orders ('OC') on the same guide whose office matches the given order's
        /// office. The date columns come from the server's current date.
        /// </summary>
        public  DataTable getGuia(String movimiento, string tipo)
        {
            movimiento = EscaparComilla(movimiento);
            tipo = EscaparComilla(tipo);

            string SQL = "";
            if (tipo.Equals("P"))
            {
                SQL = " SELECT PC_COD AS movimiento, 'P' AS tipo,dir.DIR_DETALL AS direccion, CLI_NOMBFAN AS cliente,PC_NCAJAS AS cajas,PC_NFUNDAS AS fundas,PC_NPACAS AS pacas"
            + ", YEAR(GETDATE()) AS anio, MONTH(GETDATE()) AS mes, DAY(GETDATE()) AS dia, dir.DIR_CIUDAD AS ciudad, dir.ID_ZONA AS zona,gd1.G_COD AS guia FROM dbo.TRST_GUIADET gd WITH(NOLOCK) INNER JOIN dbo.TRST_GUIADET gd1 WITH(NOLOCK)"
            + " ON gd.G_COD = gd1.G_COD AND gd.TRST_MOV = '" + movimiento + "' AND gd.TRST_TRANSACCION = '" + tipo + "' INNER JOIN"
            + " dbo.PEDIDO_CAB pc WITH(NOLOCK) ON pc.PC_COD = gd1.TRST_MOV INNER JOIN dbo.CLIENTE cli WITH(NOLOCK) ON pc.COD_CLI = cli.COD_CLI INNER JOIN dbo.DIR_CLI dir WITH(NOLOCK)"
            + " ON cli.COD_CLI = dir.COD_CLI AND dir.ID_DIR = pc.PC_DIRCOD WHERE  pc.COD_CLI = ("
            + " SELECT COD_CLI FROM dbo.PEDIDO_CAB WITH(NOLOCK) WHERE PC_COD = '" + movimiento + "' )";
            }
            else
            {
                SQL = "SELECT tc.TR_FOL AS movimiento, tc.TR_TIPOMOV AS tipo,TR_DIRBODH AS direccion,  tc.TR_NOMBODH AS cliente,tc.TR_CAJA AS cajas,tc.TR_FUNDA AS fundas,tc.TR_PACA AS pacas"
            + ", YEAR(GETDATE()) AS anio, MONTH(GETDATE()) AS mes, DAY(GETDATE()) AS dia, TR_CIUDAD AS ciudad, ID_ZONA AS zona,gd1.G_COD AS guia FROM dbo.TRST_GUIADET gd WITH(NOLOCK) INNER JOIN dbo.TRST_GUIADET gd1 WITH(NOLOCK)"
            + " ON gd.G_COD = gd1.G_COD AND gd.TRST_MOV = '" + movimiento + "' AND gd.TRST_TRANSACCION = '" + tipo + "' INNER JOIN"
            + " dbo.TRASPASOCAB tc WITH(NOLOCK) ON tc.TR_FOL = gd1.TRST_MOV AND tc.TR_TIPOMOV = gd1.TRST_TRANSACCION"
            + " WHERE tc.TR_TIPOMOV IN (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A') and tc.ID_BODEGA = ("
            + " SELECT ID_BODEGA FROM dbo.TRASPASOCAB WITH(NOLOCK) WHERE TR_FOL = '" + movimiento + "' AND TR_TIPOMOV = '" + tipo + "' )"

            + " UNION ALL SELECT tc.NUMERO_ORDEN AS movimiento, 'OC' AS tipo,ofi.Direccion1 COLLATE SQL_Latin1_General_CP1_CI_AS AS direccion,  nombre_oficina COLLATE SQL_Latin1_General_CP1_CI_AS AS cliente,cajas AS cajas,"
            + " fundas AS fundas,pacas AS pacas, YEAR(GETDATE()) AS anio, MONTH(GETDATE()) AS mes, DAY(GETDATE()) AS dia, "
            + "ciudad COLLATE SQL_Latin1_General_CP1_CI_AS AS ciudad, tc.zona ,gd1.G_COD AS guia "
            + "FROM dbo.TRST_GUIADET gd WITH(NOLOCK) "
            + "INNER JOIN dbo.TRST_GUIADET gd1 WITH(NOLOCK) ON gd.G_COD = gd1.G_COD AND gd.TRST_MOV ='" + movimiento + "' AND gd.TRST_TRANSACCION = 'OC' "
            + "INNER JOIN EASY.EasyGestionEmpresarial.dbo.TBL_ORDENCONSUMO tc WITH(NOLOCK) ON tc.NUMERO_ORDEN = gd1.TRST_MOV "
            + " INNER JOIN EASY.EasyContabilidad.dbo.CTCOSTO ctc WITH(NOLOCK) ON tc.CENTRO_GESTION = ctc.ctcosto "
            + "INNER JOIN EASY.EasyGestionEmpresarial.dbo.Oficina ofi WITH(nolock) ON ctc.oficina = ofi.oficina "
            + "WHERE ofi.Oficina = (     SELECT ctc.oficina "
        + "				 FROM EASY.EasyGestionEmpresarial.dbo.TBL_ORDENCONSUMO tc WITH(NOLOCK) "
	    + "		         INNER JOIN EASY.EasyContabilidad.dbo.CTCOSTO ctc WITH(NOLOCK) ON "
        + "      	 	tc.CENTRO_GESTION = ctc.ctcosto"
	    + "		         WHERE tc.NUMERO_ORDEN = '" + movimiento + "' )";
            }



            ComandoSelect = CrearComando(SQL, CommandType.Text);
            var main = new DataTable("GUIAS");
            Recuperar(main);
            return main;

        }

        /// <summary>
        /// top is placed verbatim after SELECT: "TOP 10" returns ten rows, and an empty string
        /// returns all. An empty guia leaves the query unfiltered, and a null guia throws on
        /// Equals.
        /// </summary>
        public  DataTable GuiaCab(string top, string guia)
        {
            string SQL = "SELECT " + top + " * FROM dbo.TRST_GUIA with(nolock) ";
            string where = "";
            if (!guia.Equals(""))
                where = "G_COD = '" + EscaparComilla(guia) + "' ";
            if (!where.Equals(""))
                where = " where " + where;


            SQL = SQL + where;
            ComandoSelect = CrearComando(SQL, CommandType.Text);
            var TABLA = new DataTable("TRST_GUIA");
            Recuperar(TABLA);
            return TABLA;
        }

        /// <summary>
        /// Works like GuiaCab, but reads TRST_GUIADET, so several rows can come back for one guide.
        /// </summary>
        public  DataTable GuiaDet(string top, string guia)
        {
            string SQL = "SELECT " + top + " * FROM dbo.TRST_GUIADET with(nolock) ";
            string where = "";
            if (!guia.Equals(""))
                where = "G_COD = '" + EscaparComilla(guia) + "' ";
            if (!where.Equals(""))
                where = " where " + where;

            SQL = SQL + where;
            ComandoSelect = CrearComando(SQL, CommandType.Text);
            var TABLA = new DataTable("TRST_GUIADET");
            Recuperar(TABLA);
            return TABLA;
        }

        /// <summary>
        /// where is raw SQL condition text appended after " where "; an empty string reads the
        /// whole table.
        /// </summary>
        public DataTable GuiaDatosRuta(string top, string where)
        {
            string SQL = "SELECT " + top + " * FROM dbo.TRST_DATOSRUTA with(nolock) ";
 
            if (!where.Equals(""))
                where = " where " + where;

            SQL = SQL + where;
            ComandoSelect = CrearComando(SQL, CommandType.Text);
            var TABLA = new DataTable("TRST_DATOSRUTA");
            Recuperar(TABLA);
            return TABLA;
        }

        public DataTable obtenerMovimientosSinImprimir(string numeroHojaRuta)
        {
            string[] hojasRuta = separarCodigos(numeroHojaRuta);
            string sql = "select * from trst_guiadet as gd with(nolock)where g_cod in(" + string.Join(",", hojasRuta.Select((c, i) => "@cod" + i)) + ") and (impreso is null or impreso='') ";

            ComandoSelect = CrearComando(sql, CommandType.Text);
            agregarParametrosCodigos(hojasRuta);
            var datos = new DataTable("dtDatosGuias");
            Recuperar(datos);
            return datos;
        }

        /// <summary>
        /// Collects the DVC_COD of every header row into a comma list; for codes 15 and 16, this
        /// gives "15,16". It takes the origin warehouse from the first header row only. It passes
        /// the details to quitarReservadosArticulos, which returns a transaction that this method
        /// commits or rolls back. It then sets DVC_ESTADO to 'R' for the listed returns. An empty
        /// header table throws on Rows[0], and the exception message is returned.
        /// </summary>
        public string quitarReservados(DataTable dtDevolucionesCab, DataTable dtDevolucionesDet)
        {
            string _Mensaje = "";
            Transaccion = CrearTransaccion();
            System.Data.IDbTransaction transaccion = null;
            try
            {
                LD_EASY _ldEasy = new LD_EASY("PLBODEGA", "BODCONEASY");

                long NuevoID = 0;
                int a = 0;
                DataTable tblContador = new DataTable();
                string DevCodigos = "";
                string DevGRIds = "";

                // a is still 0 here, so this reads the first header row.
                string ArrayCodigo = dtDevolucionesCab.Rows[a]["DVC_bodega_origen"].ToString();
                for (a = 0; a < dtDevolucionesCab.Rows.Count; a++)
                {
                    if (DevCodigos == "")
                        DevCodigos = dtDevolucionesCab.Rows[a]["DVC_COD"].ToString();
                    else
                        DevCodigos = DevCodigos + "," + dtDevolucionesCab.Rows[a]["DVC_COD"].ToString();
                }
                transaccion = _ldEasy.quitarReservadosArticulos(dtDevolucionesDet, ArrayCodigo);
                _Mensaje = "UPDATE  dbo.DEVOLUCION_CAB SET DVC_ESTADO='R'"
           + " WHERE DVC_COD IN (" + DevCodigos + ")";

                ComandoUpdate = CrearComando(_Mensaje, CommandType.Text);
                EjecutarNoQuery(ComandoUpdate);
                // The returned transaction commits before the local one; the catch rolls back both
                // when they exist.
                transaccion.Commit();
                Transaccion.Commit();
                return "OK";
            }

            catch (Exception ex)
            {
                if (Transaccion != null) Transaccion.Rollback();
                if (transaccion != null) transaccion.Rollback();

                return ex.Message;
            }
        }

        /// <summary>
        /// Deletes the stored rows for the first row's pbc_id_bodega, under fixed office '001' and
        /// branch '004', then saves the given rows in the same transaction. An empty table leaves
        /// the DELETE text empty.
        /// </summary>
        public string guardarBodegasCorreo(DataTable dtBodegaCorreo)
        {
            string _Mensaje = "";
            Transaccion = CrearTransaccion();
            try
            {
                if (dtBodegaCorreo.Rows.Count > 0)
                    _Mensaje = "Delete from PL_PAR_BodegasCorreo where pbc_codigo_oficina='001' and pbc_codigo_sucursal='004' and pbc_id_bodega='" + EscaparComilla(dtBodegaCorreo.Rows[0]["pbc_id_bodega"]?.ToString()) + "'";

                ComandoDelete = CrearComando(_Mensaje, CommandType.Text);
                EjecutarNoQuery(ComandoDelete);

                // ToTable copies only the rows visible through the current DefaultView, so any
                // RowFilter the caller set limits what is saved.
                dtBodegaCorreo = dtBodegaCorreo.DefaultView.ToTable();
                dtBodegaCorreo.TableName = "PL_PAR_BodegasCorreo";
                dtBodegaCorreo.PrimaryKey = new DataColumn[] { dtBodegaCorreo.Columns["pbc_id_bodega"], dtBodegaCorreo.Columns["pbc_codigo_oficina"], dtBodegaCorreo.Columns["pbc_codigo_sucursal"], dtBodegaCorreo.Columns["pbc_nombre_corto"] };
                Grabar(dtBodegaCorreo);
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
        /// Runs caller-supplied SQL with a 600-second timeout. A failure returns a new table with
        /// no columns instead of throwing, so callers cannot see the error.
        /// </summary>
        public DataTable ejecutarConsulta(string query)
        {
            try
            {
                ComandoSelect = CrearComando(query, CommandType.Text);
                ComandoSelect.CommandTimeout = 600;
                var tabla = new DataTable("TABLA");
                Recuperar(tabla);
                return tabla;
            }
            catch (Exception)
            {
                return new DataTable();
            }
        }

        public string clie_parametrizaciones(DataTable dtClientes)
        {
            Transaccion = CrearTransaccion();
            try
            {
                // The table name includes the pl schema; pce_codigo identifies each row for
                // Grabar.
                dtClientes.TableName = "pl.tbl_ParametrizacionClientesEspeciales";
                dtClientes.PrimaryKey = new DataColumn[] { dtClientes.Columns["pce_codigo"] };
                Grabar(dtClientes);
                Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                if (Transaccion != null) Transaccion.Rollback();
                return ex.Message;
            }
        }

        public string clie_desparametrizaciones(DataTable dtParamn)
        {
            Transaccion = CrearTransaccion();
            try
            {
                // Follows the same pattern as clie_parametrizaciones, with dpce_codigo as the key.
                dtParamn.TableName = "pl.tbl_DescripcionParametrizacionCE";
                dtParamn.PrimaryKey = new DataColumn[] { dtParamn.Columns["dpce_codigo"] };
                Grabar(dtParamn);
                Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                if (Transaccion != null) Transaccion.Rollback();
                return ex.Message;
            }
        }

        public string bodegaPasillos(DataTable dtBodegaPasillo)
        {
            Transaccion = CrearTransaccion();
            try
            {
                // Rows are identified by the main warehouse, the alternate warehouse and the aisle
                // together.
                dtBodegaPasillo.TableName = "[pl].[tbl_BodegaPasillo_Det]";
                dtBodegaPasillo.PrimaryKey = new DataColumn[] { dtBodegaPasillo.Columns["bp_id_bodega_principal"], dtBodegaPasillo.Columns["bp_id_bodega_alterna"], dtBodegaPasillo.Columns["bp_pasillos"] };
                Grabar(dtBodegaPasillo);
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
        /// Where is raw SQL appended verbatim. The inner join to ARTCODB keeps only articles that
        /// have rows there. GROUP BY collapses the duplicates that several ARTCODB rows per article
        /// would otherwise produce. cantidad starts at 0 in every row.
        /// </summary>
        public DataTable obtenerArticuloTransferir(string Where)
        {
            string SQL = "select art.pr_cod, art.pr_nombre,ub_id, ub_detal, ub_caja,0 as cantidad "
            + " from articulo art (nolock)"
            + " inner join ubicacion ub (nolock) on art.pr_cod = ub.pr_cod"
            + " inner join dbo.ARTCODB cb (nolock) on art.pr_cod = cb.pr_cod";
            if (!Where.Equals(""))
                SQL = SQL + " Where " + Where;

            SQL += " GROUP BY art.pr_cod, art.pr_nombre,ub_id, ub_detal, ub_caja";

            DataTable TBL_ARTTRANSFERIR = new DataTable("TBL_ARTTRANSFERIR");
            ComandoSelect = CrearComando(SQL, CommandType.Text);
            Recuperar(TBL_ARTTRANSFERIR);
            return TBL_ARTTRANSFERIR;
        }



        /// <summary>
        /// Works like obtenerArticuloTransferir without the ARTCODB join, and adds PR_CANTUMORIG to
        /// both the select list and the GROUP BY.
        /// </summary>
        public DataTable obtenerArticuloTransferir_Codigo(string Where)
        {
            string SQL = "select art.pr_cod, art.pr_nombre,ub_id, ub_detal, ub_caja,0 as cantidad, PR_CANTUMORIG "
            + " from articulo art (nolock)"
            + " inner join ubicacion ub (nolock) on art.pr_cod = ub.pr_cod ";
            if (!Where.Equals(""))
                SQL = SQL + " Where " + Where;

            SQL += " GROUP BY art.pr_cod, art.pr_nombre,ub_id, ub_detal, ub_caja, PR_CANTUMORIG";
            DataTable TBL_ARTTRANSFERIR = new DataTable("TBL_ARTTRANSFERIR");
            ComandoSelect = CrearComando(SQL, CommandType.Text);
            Recuperar(TBL_ARTTRANSFERIR);
            return TBL_ARTTRANSFERIR;
        }

        public DataTable obtenerBodegasFraccion()
        {
            string SQL = @"SELECT * FROM dbo.PL_PAR_BodegaFraccion AS pb WITH(NOLOCK)";
            DataTable PL_PAR_BodegaFraccion= new DataTable("PL_PAR_BodegaFraccion");
            ComandoSelect = CrearComando(SQL, CommandType.Text);
            Recuperar(PL_PAR_BodegaFraccion);
            return PL_PAR_BodegaFraccion;


        }

        /// <summary>
        /// TOP 0 returns each table's columns with no rows. Each result is renamed to the requested
        /// name, and a copy is added to the DataSet. Names are inserted into SQL as written, so
        /// they must be valid table references. A repeated name makes Tables.Add throw.
        /// </summary>
        public DataSet obtenerEstructuraTablas(string[] nombreTablas)
        {
            DataSet estructura = new DataSet("Tablas");
            DataTable temp = new DataTable();
            string consulta = "";
            for (int i = 0; i < nombreTablas.Length; i++)
            {
                temp= new DataTable();
               consulta = "SELECT TOP 0 * FROM " + nombreTablas[i];
                ComandoSelect = CrearComando(consulta, CommandType.Text);
                Recuperar(temp);
                temp.TableName =  nombreTablas[i];
                estructura.Tables.Add(temp.Copy());
            }

            return estructura;
        }

        public DateTime fechaActualServidor25()
        {

            string SQL_ = "";
            DataTable TABLA = new DataTable();
            SQL_ = "SELECT GETDATE() as Fecha";
            ComandoSelect = CrearComando(SQL_, CommandType.Text);
            Recuperar(TABLA);
            // The server time is converted to text and parsed back using the current culture.
            // Fractional seconds are lost in the default ToString format.
            return DateTime.Parse(TABLA.Rows[0]["Fecha"].ToString());
        }

        /// <summary>
        /// Incoming DVC_COD values are offsets added to the current DEVOLUCIONES counter. With
        /// counter 100 and header offsets 1 and 2, the headers become 101 and 102, and a detail row
        /// with offset 2 becomes 102. The counter is then set to the last header row's new code, so
        /// the largest offset must come last. The result here is "OK|102|101,102|&lt;GR_ID
        /// list&gt;". Non-numeric offsets make int.Parse throw, and the exception message is
        /// returned.
        /// </summary>
        public string guardarTransferenciaSinKardex_Easy(DataTable dtDevolucionesCab, DataTable dtDevolucionesDet)
        {
            string _Mensaje = "";
            Transaccion = CrearTransaccion();
            try
            {
                long NuevoID = 0;
                int a;
                DataTable tblContador = new DataTable();
                string DevCodigos = "";
                string DevGRIds = "";
                _Mensaje = "select * from CONTADORES where NombreTabla = 'DEVOLUCIONES'";
                ComandoSelect = CrearComando(_Mensaje, CommandType.Text);
                Recuperar(tblContador);

                long nuevoid = 0;
                string ArrayCodigo = "";

                if (tblContador.Rows.Count == 0)
                    throw (new Exception("No se ha encontrado el contador para la tabla DEVOLUCIONES"));
                NuevoID = Convert.ToInt64(tblContador.Rows[0]["contador"]);

                for (a = 0; a < dtDevolucionesDet.Rows.Count; a++)
                {
                    // Details are renumbered first, using the same offsets, so they stay matched
                    // to their headers.
                    dtDevolucionesDet.Rows[a]["DVC_COD"] = NuevoID + int.Parse(dtDevolucionesDet.Rows[a]["DVC_COD"].ToString());
                }


                for (a = 0; a < dtDevolucionesCab.Rows.Count; a++)
                {
                    // nuevoid keeps only the last row's value, and that value becomes the new
                    // counter.
                    nuevoid = NuevoID + int.Parse(dtDevolucionesCab.Rows[a]["DVC_COD"].ToString());
                    dtDevolucionesCab.Rows[a]["DVC_COD"] = NuevoID + int.Parse(dtDevolucionesCab.Rows[a]["DVC_COD"].ToString());
                }
                
                // The origin warehouse is read from the first header row; an empty header table
                // throws here.
                ArrayCodigo = dtDevolucionesCab.Rows[0]["DVC_bodega_origen"].ToString();
                for (a = 0; a < dtDevolucionesCab.Rows.Count; a++)
                {
                    if (DevCodigos == "")
                        DevCodigos = dtDevolucionesCab.Rows[a]["DVC_COD"].ToString();
                    else
                        DevCodigos = DevCodigos + "," + dtDevolucionesCab.Rows[a]["DVC_COD"].ToString();

                    if (DevGRIds == "")
                        DevGRIds = dtDevolucionesCab.Rows[a]["GR_ID"].ToString();
                    else
                        DevGRIds = DevGRIds + "," + dtDevolucionesCab.Rows[a]["GR_ID"].ToString();
                }

                NuevoID = nuevoid;
                tblContador.Rows[0]["contador"] = NuevoID;
                tblContador.TableName = "CONTADORES";
                tblContador.PrimaryKey = new DataColumn[] { tblContador.Columns["NombreTabla"], tblContador.Columns["Tipo"] };

                if (tblContador != null && tblContador.Rows.Count > 0)
                {
                    // A counter row whose Tipo is 'DEVOLUCIONES' is written with a direct UPDATE;
                    // any other row goes through Grabar, keyed by NombreTabla and Tipo.
                    if (tblContador.Rows[0]["Tipo"].ToString() == "DEVOLUCIONES")
                    {
                        _Mensaje = " SET LANGUAGE english update CONTADORES set Contador=" + NuevoID.ToString() + " where NombreTabla='DEVOLUCIONES' and Tipo='DEVOLUCIONES'";
                        ComandoUpdate = CrearComando(_Mensaje, CommandType.Text);
                        EjecutarNoQuery(ComandoUpdate);
                    }
                    else
                        Grabar(tblContador);
                }
                else
                    Grabar(tblContador);

              

                dtDevolucionesCab.TableName = "DEVOLUCION_CAB";
                dtDevolucionesDet.TableName = "DEVOLUCION_DET";

                // Headers are keyed by code and GR_ID, and details by item, code and GR_ID.
                dtDevolucionesCab.PrimaryKey = new DataColumn[] { dtDevolucionesCab.Columns["DVC_COD"], dtDevolucionesCab.Columns["GR_ID"] };
                dtDevolucionesDet.PrimaryKey = new DataColumn[] { dtDevolucionesDet.Columns["DVD_ITEM"], dtDevolucionesDet.Columns["DVC_COD"], dtDevolucionesDet.Columns["GR_ID"] };

                Grabar(dtDevolucionesCab);
                Grabar(dtDevolucionesDet);

                Transaccion.Commit();

                return "OK|" + NuevoID.ToString() + "|" + DevCodigos + "|" + DevGRIds;
            }
            catch (Exception ex)
            {
                if (Transaccion != null) Transaccion.Rollback();

                return ex.Message;
            }
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a SQL string literal; for example,
        /// it's becomes it''s. Null is returned as null.
        /// </summary>
        private static string EscaparComilla(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }
    }
}
