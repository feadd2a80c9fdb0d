/*
 * Builds SQL text for article, barcode, location, inventory and return tables and runs it through
 * the inherited ADGenerico helpers, returning the rows as DataTables. It also saves two
 * caller-supplied DataTables through Grabar under fixed table names. Each query method builds a
 * base SELECT and appends the caller's filter clause when that string is not empty. It then
 * assigns CrearComando's result to the shared ComandoSelect field before calling Recuperar, so
 * that field is reused by every query and must be set first. Some query methods turn failures into
 * an empty table named Error or VACIO, while others let exceptions reach the caller.
 */
using System;
using System.Linq;
using EasySoft.LogicaDatos;
using System.Data;
using LogicaNegociosRecepcionProxy;

namespace Bodega.LogicaDatos
{
    public partial class LD_Articulos : ADGenerico
    {
        KardexProxy krdex;
        /// <summary>
        /// Passes App and Clave unchanged to the ADGenerico constructor; no further setup happens
        /// here.
        /// </summary>
        public LD_Articulos(string App,string Clave)
            :base(App, Clave)
        {

        }


        /// <summary>
        /// Returns one row per article with the summed STOCK and stock_proveedor and the highest
        /// VALOR_POS and VALOR_PROVEEDOR over its PL_BODEGA rows. The LEFT JOIN keeps articles with
        /// no PL_BODEGA row, and ISNULL turns their missing aggregates into 0, except the summed
        /// STOCK, which stays NULL.
        /// </summary>
        public DataTable ObtenerArticulosBap(string Where)
        {
            try
            {
                string sSQL = "SELECT a.*,SUM(STOCK)AS stock, isnull(SUM(stock_proveedor),0) AS stock_proveedor, isnull(MAX(VALOR_POS),0) AS VALOR_POS, isnull(MAX(VALOR_PROVEEDOR),0) AS VALOR_PROVEEDOR  FROM dbo.ARTICULO a LEFT JOIN dbo.PL_BODEGA pb ON a.PR_COD = pb.PR_COD GROUP BY a.PR_COD,\tPR_PRESEN,\tPR_NOMBRE,\tPR_UMORIG,\tPR_CANTUMORIG,\tPR_UMCONVERT ";
                // Where lands after GROUP BY, so it becomes a HAVING clause and may only use
                // grouped columns or aggregates. A null Where throws inside the try and produces
                // the Error table.
                if (!Where.Equals(""))
                    sSQL = sSQL + " having " + Where;

                DataTable dtT = new DataTable("ARTICULO");
                ComandoSelect = CrearComando(sSQL, System.Data.CommandType.Text);
                Recuperar(dtT);
                return dtT;
            }
            catch
            {
                // Any failure becomes an empty table named Error instead of an exception, so
                // TableName is the only sign that the query failed.
                return new DataTable("Error");
            }
        }

        public DataTable ObtenerArticulosUbicacionBap(string Where)
        {
            try
            {
                // Nothing is aggregated here, so an article stored in three PL_BODEGA rows appears
                // three times, each with its UBICACION_BAP name and ub_id, or NULLs when no
                // location matches.
                string sSQL = "SELECT a.*,STOCK, stock_proveedor,VALOR_POS, VALOR_PROVEEDOR,u.nombre, u.ub_id FROM dbo.ARTICULO a LEFT JOIN dbo.PL_BODEGA pb ON a.PR_COD = pb.PR_COD left join UBICACION_BAP u on pb.ub_id = u.ub_id ";
                if (!Where.Equals(""))
                    sSQL = sSQL + " where " + Where;

                DataTable dtT = new DataTable("ARTICULO");
                ComandoSelect = CrearComando(sSQL, System.Data.CommandType.Text);
                Recuperar(dtT);
                return dtT;
            }
            catch
            {
                return new DataTable("Error");
            }
        }

        public DataTable ObtenerPasillosUbicacionBap()
        {
            try
            {
                // Takes the first character of each UBICACION_BAP name as the pasillo: names A01,
                // A02 and B07 give two rows, A and B, sorted by that column.
                string sSQL = "SELECT DISTINCT(SUBSTRING(nombre,1,1)) AS pasillo FROM dbo.UBICACION_BAP ORDER BY 1";

                DataTable dtT = new DataTable("ARTICULO");
                ComandoSelect = CrearComando(sSQL, System.Data.CommandType.Text);
                Recuperar(dtT);
                return dtT;
            }
            catch
            {
                return new DataTable("Error");
            }
        }
        public DataTable ObtenerArticulos(string TOP, string Where)
        {
            try
            {
                // TOP is inserted verbatim between select and *, so it must be empty or a full
                // clause such as TOP 10. The (nolock) hint reads without waiting on locks and can
                // return uncommitted rows.
                string sSQL = "select " + TOP + " * from ARTICULO (nolock) ";
                if (!Where.Equals(""))
                    sSQL = sSQL + " Where " + Where;

                DataTable dtT = new DataTable("ARTICULO");
                ComandoSelect = CrearComando(sSQL, System.Data.CommandType.Text);
                Recuperar(dtT);
                return dtT;
            }
            catch
            {
                return new DataTable("Error");
            }
        }

        public string guardarTablaContenedor(DataTable Contenedor)
        {
            try
            {
                // Renames the caller's table and replaces its key in place, so the passed
                // DataTable keeps these changes after the call. Setting the four tcm_ columns as
                // PrimaryKey throws if existing rows repeat a key, and that error comes back as
                // the returned message.
                Contenedor.TableName = "[pl].[tbl_ContenedorArticulosCertificadoMovil]";
                Contenedor.PrimaryKey = new DataColumn[]{ Contenedor.Columns["tcm_codigo_movimiento"], 
                Contenedor.Columns["tcm_tipo_movimiento"],Contenedor.Columns["tcm_contenedor_articulo"],Contenedor.Columns["tcm_codigo_articulo"]};
                Grabar(Contenedor);
                return "OK";
            }
            catch (Exception e)
            {
                // Errors come back as the exception text instead of being thrown, so a caller
                // detects success only by comparing the result with OK.
                return e.Message;
            }
        }
        public string guardarTabla(DataTable PrioridadPorPasilloImpresion)
        {
            try
            {
                // Same pattern as guardarTablaContenedor, with ppi_id, ppi_id_bodega and
                // ppi_pasillos as the key that Grabar receives along with the target name.
                PrioridadPorPasilloImpresion.TableName = "[pl].[tbl_PrioridadPorPasilloImpresion]";
                PrioridadPorPasilloImpresion.PrimaryKey = new DataColumn[]{ PrioridadPorPasilloImpresion.Columns["ppi_id"], 
                PrioridadPorPasilloImpresion.Columns["ppi_id_bodega"],PrioridadPorPasilloImpresion.Columns["ppi_pasillos"]};
                Grabar(PrioridadPorPasilloImpresion);
                return "OK";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        public string expr_VerificarUsuarioMovil(string usuario)
        {
            try
            {
                // Single quotes in the login are doubled before it is quoted, so ab'c becomes
                // 'ab''c' in the SQL literal.
                string sSQL = "select us_usuario_movil as Movil from dbo.USUARIO as u with(nolock)" +
                      "where u.us_login='" + usuario.Replace("'", "''") + "'";

                ComandoSelect = CrearComando(sSQL, System.Data.CommandType.Text);
                DataTable dtT = new DataTable();
                Recuperar(dtT);
                // Only the first row's Movil value counts, and only an exact S returns S. No row,
                // any other value, a NULL (which converts to an empty string) or any exception all
                // return N.
                if (dtT != null && dtT.Rows.Count > 0)
                {
                    if (dtT.Rows[0]["Movil"].ToString() == "S")
                    {
                        return  "S";
                    }
                    else
                    {
                        return "N";
                    }
                }
                else
                {
                    return "N";
                }
            }
            catch (Exception)
            {
                return "N";
            }
        }

        /// <summary>
        /// Has no try/catch, so database errors reach the caller, unlike ObtenerArticulos; TOP and
        /// Where follow the same verbatim rules.
        /// </summary>
        public DataTable ObtenerCodigoBarra(string TOP, string Where)
        {
            string sSQL = "select " + TOP + " * from ARTCODB (nolock) ";
            if (!Where.Equals(""))
                sSQL = sSQL + " Where " + Where;

            DataTable dtT = new DataTable("ARTCODB");
            ComandoSelect = CrearComando(sSQL, System.Data.CommandType.Text);
            Recuperar(dtT);
            return dtT;
        }

        public DataTable ObtenerUbicacion(string TOP, string Where)
        {
            string sSQL = "select " + TOP + " * from UBICACION (nolock) ";
            if (!Where.Equals(""))
                sSQL = sSQL + " Where " + Where;

            DataTable dtT = new DataTable("UBICACION");
            ComandoSelect = CrearComando(sSQL, System.Data.CommandType.Text);
            Recuperar(dtT);
            return dtT;
        }
        public DataTable ObtenerUbicacionProducto(string ubicacion, string articulo)
        {
            string sSQL = "SELECT u.*,ar.PR_NOMBRE FROM dbo.UBICACION u WITH(NOLOCK) INNER JOIN dbo.ARTICULO ar WITH(NOLOCK)ON u.PR_COD = ar.PR_COD ";
            // Builds an optional filter: ubicacion must match the start of ub_detal, and articulo
            // the start of pr_cod or any part of pr_nombre. The two conditions are ANDed when both
            // are given.
            string sWHEREPLUS = "";
            if (!ubicacion.Equals(""))
                sWHEREPLUS = " ub_detal like '" + ubicacion.Replace("'", "''") + "%' ";
            // With ubicacion A1 and articulo PAR the filter is ub_detal like 'A1%' and (ar.pr_cod
            // like 'PAR%' or pr_nombre like '%PAR%'). With only articulo, the parenthesised part
            // stands alone. With both empty, no WHERE is added and every located article is
            // returned.
            if (!articulo.Equals("") && !sWHEREPLUS.Equals(""))
                sWHEREPLUS = sWHEREPLUS + " and (ar.pr_cod like '" + articulo.Replace("'", "''") + "%' or pr_nombre like '%" + articulo.Replace("'", "''") + "%')";
            else
            if (!(articulo.Equals("")))
                sWHEREPLUS = " (ar.pr_cod like '" + articulo.Replace("'", "''") + "%' or pr_nombre like '%" + articulo.Replace("'", "''") + "%')";
            if (!sWHEREPLUS.Equals(""))
                sSQL = sSQL + "where " + sWHEREPLUS;
            DataTable dtT = new DataTable("UBICACION");
            ComandoSelect = CrearComando(sSQL, System.Data.CommandType.Text);
            Recuperar(dtT);
            return dtT;
        }

        public DataTable ObtenerInventario(string TOP, string Where)
        {
            string sSQL = "select " + TOP + " * from INVENTARIO (nolock) ";
            if (!Where.Equals(""))
                sSQL = sSQL + " Where " + Where;

            DataTable dtT = new DataTable("INVENTARIO");
            ComandoSelect = CrearComando(sSQL, System.Data.CommandType.Text);
            Recuperar(dtT);
            return dtT;
        }

        /// <summary>
        /// Inner joins drop articles without a location or a barcode and multiply the rest: two
        /// locations and three barcodes yield six rows.
        /// </summary>
        public System.Data.DataTable ObtnerArticulosDevolucion(string Where)
        {
            string sSQL = "select art.pr_cod, art.pr_nombre,ub_id, ub_detal, ub_caja, stockdet,stockcaja,min,max,cb.pr_codb from articulo art (nolock) inner join ubicacion ub (nolock) on art.pr_cod = ub.pr_cod inner join dbo.ARTCODB cb (nolock) on art.pr_cod = cb.pr_cod";
            if (!Where.Equals(""))
                sSQL = sSQL + " Where " + Where;

            DataTable dtT = new DataTable("TBL_ARTDEV");
            ComandoSelect = CrearComando(sSQL, System.Data.CommandType.Text);
            Recuperar(dtT);
            return dtT;
        }

        /// <summary>
        /// Like ObtenerDevolucionDet, this reads the header table with no error handling and
        /// inserts TOP and Where verbatim.
        /// </summary>
        public System.Data.DataTable ObtenerDevolucionCab(string TOP, string Where)
        {
            string sSQL = "select " + TOP + " * from devolucion_cab (NOLOCK)";
            if (!Where.Equals(""))
                sSQL = sSQL + " Where " + Where;

            DataTable dtT = new DataTable("devolucion_cab");
            ComandoSelect = CrearComando(sSQL, System.Data.CommandType.Text);
            Recuperar(dtT);
            return dtT;
        }

        public System.Data.DataTable ObtenerDevolucionDet(string TOP, string Where)
        {
            string sSQL = "select " + TOP + " * from devolucion_det (NOLOCK)";
            if (!Where.Equals(""))
                sSQL = sSQL + " Where " + Where;

            DataTable dtT = new DataTable("devolucion_det");
            ComandoSelect = CrearComando(sSQL, System.Data.CommandType.Text);
            Recuperar(dtT);
            return dtT;
        }

        public DataTable ObtenerDatosArticulosMasRotados(string FechaDesde, string FechaHasta, string TOP)
        {
            try
            {
                // An empty TOP becomes TOP 30, which limits each of the two halves separately, so
                // up to 60 rows can return. A non-empty TOP is also required for the ORDER BY
                // inside the CTE and the subquery to be accepted.
                if (TOP.Equals(""))
                    TOP = "TOP 30";
                DataTable tblArticulos = new DataTable("tblArticulos");
                // The first half sums P_CANFACTUR per article and location over orders confirmed
                // in the range, and the second sums TRD_CANF over transfers issued in it. Each
                // keeps totals above 50 and skips names starting with +++IESS+++. UNION ALL can
                // list an article once per source. Dates are compared as style 111 text
                // (yyyy/mm/dd), so the parameters must use that format for BETWEEN to order
                // correctly.
                String sSQL = "WITH Pedidos AS (SELECT       " + TOP + " SUM(pd.P_CANFACTUR) AS cantidad, ub.UB_ID, art.PR_NOMBRE, art.PR_COD, ub.UB_DETAL FROM            PEDIDO_CAB AS pc WITH (Nolock) INNER JOIN PEDIDO_DET AS pd WITH (nolock) ON pc.PC_COD = pd.PC_COD INNER JOIN ARTICULO AS art WITH (nolock) ON pd.PR_COD = art.PR_COD INNER JOIN UBICACION AS ub WITH (nolock) ON pd.UB_ID = ub.UB_ID WHERE        (CONVERT(varchar, pc.PC_FECCONF, 111) BETWEEN @fechadesde AND @fechahasta) AND PR_NOMBRE not like '+++IESS+++%' GROUP BY ub.UB_DETAL, art.PR_NOMBRE, art.PR_COD,ub.UB_ID  HAVING         (SUM(pd.P_CANFACTUR) > 50) ORDER BY cantidad DESC) SELECT        cantidad, UB_ID, PR_NOMBRE, PR_COD, UB_DETAL FROM            Pedidos AS Pedidos_1 UNION ALL SELECT * FROM (SELECT        " + TOP + "  SUM(pd.TRD_CANF) AS cantidad, ub.UB_ID, art.PR_NOMBRE, art.PR_COD, ub.UB_DETAL FROM            TRASPASOCAB AS pc WITH (Nolock) INNER JOIN TRASPASODET AS pd WITH (nolock) ON pc.TR_FOL = pd.TR_FOL INNER JOIN ARTICULO AS art WITH (nolock) ON pd.PR_COD = art.PR_COD INNER JOIN UBICACION AS ub WITH (nolock) ON pd.UB_ID = ub.UB_ID WHERE        (CONVERT(varchar, pc.TR_FECEM, 111) BETWEEN @fechadesde AND @fechahasta) AND PR_NOMBRE not like '+++IESS+++%' GROUP BY ub.UB_DETAL, art.PR_NOMBRE, art.PR_COD,ub.UB_ID HAVING        (SUM(pd.TRD_CANF) > 50) ORDER BY cantidad DESC) AS Traspasos ORDER BY cantidad DESC";
                ComandoSelect = CrearComando(sSQL, System.Data.CommandType.Text);
                // Parameters attach to the ComandoSelect just created, so they must be added after
                // CrearComando and before Recuperar.
                AgregarParametroFecha("@fechadesde", FechaDesde);
                AgregarParametroFecha("@fechahasta", FechaHasta);
                this.Recuperar(tblArticulos);
                return tblArticulos;
            }
            catch
            {
                // Failures here return an empty table named VACIO, not Error as in the other
                // methods.
                return new DataTable("VACIO");
            }
        }

        /// <summary>
        /// Adds a string parameter to the current ComandoSelect. The value is trimmed of whitespace
        /// and then of single quotes at either end, so " 'x' " becomes x. A space inside the quotes
        /// survives, because the whitespace trim runs before the quotes are removed.
        /// </summary>
        private void AgregarParametroFecha(string nombre, string fecha)
        {
            var parametro = ComandoSelect.CreateParameter();
            parametro.ParameterName = nombre;
            parametro.DbType = DbType.String;
            parametro.Value = fecha.Trim().Trim('\'');
            ComandoSelect.Parameters.Add(parametro);
        }
    }
}
