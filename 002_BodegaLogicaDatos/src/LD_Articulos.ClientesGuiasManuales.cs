/*
 * Data-access methods on a partial class build SQL text or parameterized commands, run them
 * through base-class helpers, and return either a DataTable or a status string. The sales report
 * parses a pipe-separated list of month-year pairs into up to six month slots, checks the months,
 * quotes the aisle and shelf lists, and picks one of two query shapes depending on whether every
 * month shares the first year. Each write method calls CrearTransaccion first, then assigns the
 * inherited ComandoSelect or ComandoUpdate and calls EjecutarNoQuery or Grabar, then commits. On
 * any exception it rolls back and returns the exception message instead of "OK", so callers must
 * compare the returned string. Several writes read an id from CONTADORES or from a MAX over the
 * history table, stamp it on the incoming rows, and advance it.
 */
using System;
using System.Data;
using EasySoft.LogicaDatos;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Reflection.Emit;
using System.Resources;
using System.Data.OleDb;

namespace Bodega.LogicaDatos
{
    public partial class LD_Articulos : ADGenerico
    {

        /// <summary>
        /// meses holds items of the form "mes-anio" separated by '|', for example "11-7|12-7|1-8".
        /// The first item fills slot 1, and items two to six fill slots 2 to 6. Any later item
        /// still joins the month filter lists but gets no column. The result has one row per
        /// product and location: total outflow in TotalSalidas and six monthly columns named by
        /// rep_obtenerNombreColumna.
        /// </summary>
        public DataTable rep_ObtenerVentasTotales(string pasillos, string estantes, string meses)
        {
            string dtDatos = "";            
            int i;
            int anio;
            int anio_c;
            // A slot that meses does not fill keeps year "1900" and month "-1". These literals are
            // still passed to the SQL functions for that slot's column.
            string anio_1 = "1900";
            string anio_2 = "1900";
            string anio_3 = "1900";
            string anio_4 = "1900";
            string anio_5 = "1900";
            string anio_6 = "1900";
            string mes1 = "-1";
            string mes2 = "-1";
            string mes3 = "-1";
            string mes4 = "-1";
            string mes5 = "-1";
            string mes6 = "-1";
            // These default aliases remain as the column headers of any slot left unfilled.
            string col1 = "Mes1";
            string col2 = "Mes2";
            string col3 = "Mes3";
            string col4 = "Mes4";
            string col5 = "Mes5";
            string col6 = "Mes6";
            // me1 collects quoted months that share the first year, and me2 collects months from
            // any other year. me3 is the quoted first year, and me4 is the quoted year of the last
            // other-year item read.
            string me1 = "";
            string me2 = "";
            string me3 = "";
            string me4 = "";
            bool banderaOtroAnio = false;
            // meses must not be null. Its first item must contain '-', or mes_anio[1] throws
            // IndexOutOfRangeException. A non-numeric year makes int.Parse throw FormatException.
            string[] meses_an = meses.Split('|');
            string[] mes_anio = meses_an[0].Split('-');
            // The month is checked before it is spliced into SQL text. Only the year, through
            // int.Parse, and the month, through this check, are validated.
            rep_ValidarNumero(mes_anio[0]);
            anio = int.Parse(mes_anio[1]);
            // Slot 1 stores its month and year already quoted ("3" becomes "'3'"), while slots 2
            // to 6 below store the raw text. The query uses both forms as literals.
            me1 = "'" + mes_anio[0] + "'";
            me3 = "'" + mes_anio[1] + "'";
            mes1 = me1;
            anio_1 = me3;
            col1 = rep_obtenerNombreColumna(mes_anio[0], mes_anio[1]);
            // The loop starts at index 1 because the first item was handled above and set anio,
            // the year every later item is compared against.
            for (i = 1; i < meses_an.Length; i++)
            {
                mes_anio = meses_an[i].Split('-');
                rep_ValidarNumero(mes_anio[0]);
                anio_c = int.Parse(mes_anio[1]);
                // The index picks the slot. An index of 6 or more matches no case, so those items
                // only affect the filter lists below.
                switch (i)
                {
                    case 1:
                        mes2 = mes_anio[0];
                        anio_2 = mes_anio[1];
                        col2 = rep_obtenerNombreColumna(mes2, anio_2);
                        break;
                    case 2:
                        mes3 = mes_anio[0];
                        anio_3 = mes_anio[1];
                        col3 = rep_obtenerNombreColumna(mes3, anio_3);
                        break;
                    case 3:
                        mes4 = mes_anio[0];
                        anio_4 = mes_anio[1];
                        col4 = rep_obtenerNombreColumna(mes4, anio_4);
                        break;
                    case 4:
                        mes5 = mes_anio[0];
                        anio_5 = mes_anio[1];
                        col5 = rep_obtenerNombreColumna(mes5, anio_5);
                        break;
                    case 5:
                        mes6 = mes_anio[0];
                        anio_6 = mes_anio[1];
                        col6 = rep_obtenerNombreColumna(mes6, anio_6);
                        break;
                }
                // For "11-7|12-7|1-8" this gives me1 "'11','12'", me2 "'1'", me4 "'8'" and sets
                // banderaOtroAnio. me1 is already set before the loop, so the append branch is the
                // one taken.
                if (anio == anio_c)
                {
                    if (me1 == "")
                    {
                        me1 = "'" + mes_anio[0] + "'";                        
                    }
                    else
                    {
                        me1 = me1 + ",'" + mes_anio[0] + "'";                        
                    }
                }
                else
                {
                    // The flag selects the second query shape, whose date filter also accepts
                    // months from me2 in year me4. me4 is overwritten by each such item, so only
                    // the last differing year is kept.
                    banderaOtroAnio = true;
                    me4 = "'" + mes_anio[1] + "'";
                    if (me2 == "")
                    {
                        me2 = "'" + mes_anio[0] + "'";
                    }
                    else
                    {
                        me2 = me2 + ",'" + mes_anio[0] + "'";
                    }
                }
            }

            // Copies are taken before pasillos and estantes are rewritten by rep_ListaValores
            // below. The copies get a trailing comma, doubled quotes and outer quotes, so "A,B"
            // becomes the single literal "'A,B,'" passed to the SQL functions.
            string psll = pasillos;
            string estn = estantes;
            psll += ",";
            estn += ",";
            psll = psll.Replace("'", "''");
            psll = "'" + psll + "'";
            estn = estn.Replace("'", "''");
            estn = "'" + estn + "'";
            // The same lists become IN lists: "A,B" becomes "'A','B'", and all-digit items stay
            // unquoted.
            pasillos = rep_ListaValores(pasillos);
            estantes = rep_ListaValores(estantes);
            // Single-year shape: both halves filter on months in me1 and the year in anio_1.
            if (banderaOtroAnio == false)
            {
                // The inner query joins movement lines to their location and article, once for
                // transfers and once for orders, and stacks them with UNION ALL. The outer query
                // sums quantities and monthly values per product and location. A location matches
                // when the first character of UB_DETAL is in the aisle list and characters 3 and 4
                // are in the shelf list. SET LANGUAGE english runs in the same batch.
                dtDatos = " SET LANGUAGE english SELECT f.PR_COD AS Codigo,ISNULL(SUM(cantidad),0) AS TotalSalidas, "+
                    " SUM(Mes1) AS "+col1+", SUM(Mes2) AS "+col2+", SUM(Mes3) AS "+col3+", SUM(Mes4) AS "+col4+", SUM(Mes5) AS "+col5+", SUM(Mes6) AS "+col6+",f.PR_NOMBRE,f.UB_DETAL,f.pasillo,f.MIN as CMEA "+
                    " FROM  (SELECT art.PR_COD,ISNULL(SUM((d.TRD_CANF)+d.TRD_CANFF),0) AS cantidad, "+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasTraspasos("+psll+","+estn+","+mes1+","+anio_1+",art.PR_COD) AS Mes1,"+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasTraspasos(" + psll + "," + estn + "," + mes2 + "," + anio_1 + ",art.PR_COD) AS Mes2,"+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasTraspasos(" + psll+","+estn+"," + mes3 + "," + anio_1 + ",art.PR_COD) AS Mes3, "+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasTraspasos(" + psll+","+estn+","+mes4+"," + anio_1 + ",art.PR_COD) AS Mes4, "+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasTraspasos(" + psll+","+estn+","+mes5 + "," + anio_1 + ",art.PR_COD) AS Mes5, "+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasTraspasos("+psll+","+estn+"," + mes6 + "," + anio_1 + ",art.PR_COD) AS Mes6, "+
                    " art.PR_NOMBRE,u.UB_DETAL ,SUBSTRING(u.UB_DETAL,1,1) AS pasillo,u.Max as MIN "+
                    " FROM dbo.TRASPASOCAB AS c WITH(NOLOCK) "+
                    " INNER JOIN "+
                    " dbo.TRASPASODET AS d WITH(NOLOCK) ON c.TR_FOL = d.TR_FOL AND c.TR_TIPOMOV = d.TR_TIPOMOV "+
                    " INNER JOIN dbo.UBICACION AS u WITH(NOLOCK) ON d.UB_ID = u.UB_ID "+
                    " INNER JOIN dbo.ARTICULO AS art WITH(NOLOCK) ON u.PR_COD = art.PR_COD "+
                    " WHERE SUBSTRING(u.ub_detal,1,1)IN(" + pasillos + ") AND SUBSTRING(ub_detal,3,2) IN(" + estantes + ") "+
                    " AND MONTH(c.TR_FECEM) IN(" + me1 + ") AND YEAR(c.TR_FECEM)IN(" + anio_1 + ") "+
                    " AND (d.TRD_CANF+d.TRD_CANFF)>0 "+
                    " GROUP BY art.PR_COD,art.PR_NOMBRE,u.UB_DETAL,u.Max "+
                    " UNION ALL"+
                    " SELECT art.PR_COD,ISNULL(SUM((d.P_CANFACTUR)),0)AS cantidad, "+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasPedidos("+psll+","+estn+","+mes1 + "," + anio_1 + ",art.PR_COD) AS Mes1, "+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasPedidos("+psll+","+estn+"," + mes2 +"," + anio_2 + ",art.PR_COD) AS Mes2, "+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasPedidos(" + psll+","+estn+","+mes3+","+anio_3+",art.PR_COD) AS Mes3, "+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasPedidos("+psll+","+estn+","+mes4+","+anio_4+",art.PR_COD) AS Mes4, "+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasPedidos("+psll+","+estn+","+mes5+"," + anio_5 + ",art.PR_COD) AS Mes5, "+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasPedidos(" + psll+","+estn+"," + mes6 + "," + anio_6 + ",art.PR_COD) AS Mes6, "+
                    " art.PR_NOMBRE,u.UB_DETAL ,SUBSTRING(u.UB_DETAL,1,1) AS pasillo,u.Max as MIN "+
                    " FROM dbo.PEDIDO_CAB AS c WITH(NOLOCK) " +
                    " INNER JOIN dbo.PEDIDO_DET AS d WITH(NOLOCK) ON c.PC_COD = d.PC_COD "+
                    " INNER JOIN dbo.UBICACION AS u WITH(NOLOCK) ON d.UB_ID = u.UB_ID " +
                    " INNER JOIN dbo.ARTICULO AS art WITH(NOLOCK) ON u.PR_COD = art.PR_COD "+
                    " WHERE SUBSTRING(u.UB_DETAL,1,1)IN(" + pasillos + ")AND SUBSTRING(u.ub_detal,3,2) IN(" + estantes + ") " +
                    " AND MONTH(c.PC_FECELAB) IN(" + me1 + ") AND YEAR(c.PC_FECELAB)IN(" + anio_1 + ") AND d.P_CANFACTUR>0 "+
                    " GROUP BY art.PR_COD,art.PR_NOMBRE,u.UB_DETAL,u.Max)F "+
                    " GROUP BY f.PR_COD,f.PR_NOMBRE,f.UB_DETAL,f.pasillo,f.MIN";
            }
            else
            {
                // Multi-year shape: rows match either months in me1 within anio_1 or months in me2
                // within me4. Every slot passes its own year to the functions.
                dtDatos = " SET LANGUAGE english SELECT f.PR_COD AS Codigo,ISNULL(SUM(cantidad),0) AS TotalSalidas, "+
                    "SUM(Mes1) AS "+col1+", SUM(Mes2) AS "+col2+", SUM(Mes3) AS "+col3+", SUM(Mes4) AS "+col4+", SUM(Mes5) AS "+col5+", SUM(Mes6) AS "+col6+",f.PR_NOMBRE,f.UB_DETAL,f.pasillo,f.MIN as CMEA "+
                    " FROM  (SELECT art.PR_COD,ISNULL(SUM((d.TRD_CANF)+d.TRD_CANFF),0) AS cantidad, "+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasTraspasos(" + psll+","+estn+","+mes1+","+anio_1+",art.PR_COD) AS Mes1,"+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasTraspasos(" + psll + "," + estn + "," + mes2 + "," + anio_2 + ",art.PR_COD) AS Mes2,"+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasTraspasos(" + psll+","+estn+"," + mes3 + "," + anio_3 +",art.PR_COD) AS Mes3, "+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasTraspasos(" + psll+","+estn+"," + mes4 + "," + anio_4 + ",art.PR_COD) AS Mes4, "+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasTraspasos(" + psll+","+estn+"," + mes5 + "," + anio_5 + ",art.PR_COD) AS Mes5, "+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasTraspasos("+psll+","+estn+"," + mes6 + "," + anio_6 +",art.PR_COD) AS Mes6, "+
                    " art.PR_NOMBRE,u.UB_DETAL ,SUBSTRING(u.UB_DETAL,1,1) AS pasillo,u.Max as MIN "+
                    " FROM dbo.TRASPASOCAB AS c WITH(NOLOCK) "+
                    " INNER JOIN "+
                    " dbo.TRASPASODET AS d WITH(NOLOCK) ON c.TR_FOL = d.TR_FOL AND c.TR_TIPOMOV = d.TR_TIPOMOV "+
                    " INNER JOIN dbo.UBICACION AS u WITH(NOLOCK) ON d.UB_ID = u.UB_ID "+
                    " INNER JOIN dbo.ARTICULO AS art WITH(NOLOCK) ON u.PR_COD = art.PR_COD "+
                    " WHERE SUBSTRING(u.ub_detal,1,1)IN(" + pasillos + ") AND SUBSTRING(ub_detal,3,2) IN(" + estantes + ") "+
                    " AND ((MONTH(c.TR_FECEM) IN(" + me1 + ") AND YEAR(c.TR_FECEM)IN(" + anio_1 + "))" +
                    "OR(MONTH(c.TR_FECEM) IN(" + me2 + ") AND YEAR(c.TR_FECEM)IN(" + me4 + "))) "+
                    " AND (d.TRD_CANF+d.TRD_CANFF)>0 "+
                    " GROUP BY art.PR_COD,art.PR_NOMBRE,u.UB_DETAL,u.Max " +
                    " UNION ALL"+
                    " SELECT art.PR_COD,ISNULL(SUM((d.P_CANFACTUR)),0)AS cantidad, "+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasPedidos(" + psll+","+estn+"," + mes1 + "," + anio_1 + ",art.PR_COD) AS Mes1, "+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasPedidos(" + psll+","+estn+"," + mes2 + "," + anio_2 + ",art.PR_COD) AS Mes2, "+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasPedidos(" + psll+","+estn+"," + mes3 + "," + anio_3 + ",art.PR_COD) AS Mes3, "+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasPedidos(" + psll+","+estn+"," + mes4 + "," + anio_4 + ",art.PR_COD) AS Mes4, "+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasPedidos(" + psll+","+estn+","+mes5+","+anio_5+",art.PR_COD) AS Mes5, "+
                    " dbo.FN_PL_ObtenerUnidadesProcesadasPedidos("+psll+","+estn+","+mes6+","+anio_6+",art.PR_COD) AS Mes6, "+
                    " art.PR_NOMBRE,u.UB_DETAL ,SUBSTRING(u.UB_DETAL,1,1) AS pasillo,u.Max as MIN "+
                    " FROM dbo.PEDIDO_CAB AS c WITH(NOLOCK) " +
                    " INNER JOIN dbo.PEDIDO_DET AS d WITH(NOLOCK) ON c.PC_COD = d.PC_COD "+
                    " INNER JOIN dbo.UBICACION AS u WITH(NOLOCK) ON d.UB_ID = u.UB_ID " +
                    " INNER JOIN dbo.ARTICULO AS art WITH(NOLOCK) ON u.PR_COD = art.PR_COD "+
                    " WHERE SUBSTRING(u.UB_DETAL,1,1)IN("+pasillos+")AND SUBSTRING(u.ub_detal,3,2) IN(" + estantes + ") " +
                    " AND ((MONTH(c.PC_FECELAB) IN(" + me1 + ") AND YEAR(c.PC_FECELAB)IN(" + anio_1 + "))" +
                    "OR(MONTH(c.PC_FECELAB) IN(" + me2 + ") AND YEAR(c.PC_FECELAB)IN(" + me4 + "))) AND d.P_CANFACTUR>0 "+
                    " GROUP BY art.PR_COD,art.PR_NOMBRE,u.UB_DETAL,u.Max " +
                    " )F GROUP BY f.PR_COD,f.PR_NOMBRE,f.UB_DETAL,f.pasillo,f.MIN";
            }

            // CommandTimeout is in seconds, so 1200 allows the batch up to twenty minutes before
            // the command is cancelled.
            DataTable dtConsulta = new DataTable();
            // The query goes in ComandoSelect before Recuperar is called with the empty table, and
            // that table is what the method returns.
            this.ComandoSelect = CrearComando(dtDatos, CommandType.Text);
            this.ComandoSelect.CommandTimeout = 1200;
            Recuperar(dtConsulta);
            return dtConsulta;
        }

        /// <summary>
        /// This is true only for a non-empty string made entirely of the ASCII digits 0 to 9. "12"
        /// passes, while "-1", "" and "1 " fail.
        /// </summary>
        private static bool rep_EsNumero(string valor)
        {
            if (string.IsNullOrEmpty(valor))
                return false;
            foreach (char c in valor)
            {
                if (c < '0' || c > '9')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The value is trimmed before the check, so " 3" passes. Null or any non-digit text throws
        /// FormatException with the value appended to the message.
        /// </summary>
        private static void rep_ValidarNumero(string valor)
        {
            if (valor == null || !rep_EsNumero(valor.Trim()))
                throw new FormatException("Valor de mes no válido: " + valor);
        }

        /// <summary>
        /// Null comes back unchanged. Empty and all-digit items keep their original text, including
        /// surrounding spaces. Other items are trimmed, stripped of outer quotes if they have them
        /// (doubled quotes inside are undone), then re-quoted with inner quotes doubled. So " x ,
        /// 'y' ,3" becomes "'x','y',3", and an item is never double-wrapped.
        /// </summary>
        private static string rep_ListaValores(string lista)
        {
            if (lista == null)
                return lista;
            string[] valores = lista.Split(',');
            for (int j = 0; j < valores.Length; j++)
            {
                string valor = valores[j].Trim();
                if (valor.Length == 0 || rep_EsNumero(valor))
                    continue;
                if (valor.Length >= 2 && valor.StartsWith("'") && valor.EndsWith("'"))
                    valor = valor.Substring(1, valor.Length - 2).Replace("''", "'");
                valores[j] = "'" + valor.Replace("'", "''") + "'";
            }
            return string.Join(",", valores);
        }

        /// <summary>
        /// The parameter comes from the command itself, so it matches whatever provider
        /// CrearComando uses. A null value is replaced by DBNull.Value, which is how ADO.NET sends
        /// SQL NULL.
        /// </summary>
        private static void AgregarParametro(IDbCommand comando, string nombre, object valor)
        {
            IDbDataParameter parametro = comando.CreateParameter();
            parametro.ParameterName = nombre;
            parametro.Value = valor ?? DBNull.Value;
            comando.Parameters.Add(parametro);
        }

        /// <summary>
        /// This matches only "1" to "12" with no leading zero. Month "3" with anio "7" gives
        /// "MAR_7", while "03" matches no case and gives "_7". The result is used as a bare column
        /// alias in the report SQL.
        /// </summary>
        private string rep_obtenerNombreColumna(string mes, string anio)
        {
            string col="";
            switch (mes)
            {
                case "1":
                    col = "ENE";
                    break;
                case "2":
                    col = "FEB";
                    break;
                case "3":
                    col = "MAR";
                    break;
                case "4":
                    col = "ABR";
                    break;
                case "5":
                    col = "MAY";
                    break;
                case "6":
                    col = "JUN";
                    break;
                case "7":
                    col = "JUL";
                    break;
                case "8":
                    col = "AGO";
                    break;
                case "9":
                    col = "SEP";
                    break;
                case "10":
                    col = "OCT";
                    break;
                case "11":
                    col = "NOV";
                    break;
                case "12":
                    col = "DIC";
                    break;
            }
            col = col+"_"+anio;
            return col;
        }

        /// <summary>
        /// The steps run in this order inside one transaction: read the counter, stamp it on every
        /// history row, set state 'C' on the formula named by the first history row, store the
        /// counter plus one, save the history, then update UBICACION once per row of
        /// dtTablaActualizar. An empty dtHistorico makes Rows[0] throw, and the caught message is
        /// returned.
        /// </summary>
        public string rep_GuardarCalculo(DataTable dtHistorico, DataTable dtTablaActualizar)
        {
            string dtDatos = "";
            this.Transaccion = CrearTransaccion();
            try
            {
                long id;
                DataTable dtContador = new DataTable();
                int i;
                // The counter row is looked up by NombreTabla alone, while the update further down
                // also requires tipo='Calculo reposicion'.
                dtDatos = "select * from CONTADORES where NombreTabla = 'PL_HIS_CalculoFormulaReposicion'";
                this.ComandoSelect = CrearComando(dtDatos, CommandType.Text);
                Recuperar(dtContador);

                // Without a counter row no id can be assigned, so the method throws. The catch
                // then rolls back and returns this message.
                if (dtContador.Rows.Count == 0)
                    throw new Exception("No se ha encontrado el contador para la tabla PL_PAR_ReposicionBapFormula");
                // If the counter holds 41, every history row gets 41 and the counter is stored as
                // 42.
                id = Convert.ToInt64(dtContador.Rows[0]["contador"]);
                for (i = 0; i < dtHistorico.Rows.Count; i++)
                {
                    dtHistorico.Rows[i]["ppc_id_codigo"] = id;
                }
                // The formula code is taken from the first row only, so all history rows are
                // expected to belong to one formula.
                object codFormula = dtHistorico.Rows[0]["ppr_codigo_formula"];
                dtDatos = "UPDATE dbo.PL_PAR_ReposicionBapFormula SET ppr_estado='C' WHERE ppr_codigo_formula=@codigo";
                this.ComandoUpdate = CrearComando(dtDatos, CommandType.Text);
                AgregarParametro(this.ComandoUpdate, "@codigo", codFormula);
                EjecutarNoQuery(this.ComandoUpdate);

                id = id + 1;

                dtDatos = "UPDATE CONTADORES SET CONTADOR=" + id.ToString() + " WHERE NombreTabla='PL_HIS_CalculoFormulaReposicion' and tipo='Calculo reposicion'";
                this.ComandoUpdate = CrearComando(dtDatos, CommandType.Text);
                EjecutarNoQuery(this.ComandoUpdate);

                dtHistorico.TableName = "PL_HIS_CalculoFormulaReposicion";
                // With a composite key of id and product, each product may appear once per
                // calculation. Setting PrimaryKey on a DataTable whose rows repeat a key throws,
                // and the catch turns that into the returned message.
                dtHistorico.PrimaryKey = new DataColumn[] { dtHistorico.Columns["ppc_id_codigo"]
                    ,dtHistorico.Columns["ppc_codigo_producto"]};
                Grabar(dtHistorico);

                // Each UPDATE is matched by pr_cod, so every UBICACION row carrying that product
                // code is changed.
                for (i = 0; i < dtTablaActualizar.Rows.Count; i++)
                {
                    dtDatos = "  UPDATE dbo.UBICACION SET max=@max" +
                        ",  Porcentaje=@porcentaje" +
                        ",  min=@min" +
                        " WHERE pr_cod=@codigo";
                    this.ComandoUpdate = CrearComando(dtDatos, CommandType.Text);
                    AgregarParametro(this.ComandoUpdate, "@max", dtTablaActualizar.Rows[i]["Min"]);
                    AgregarParametro(this.ComandoUpdate, "@porcentaje", dtTablaActualizar.Rows[i]["Porcentaje"]);
                    AgregarParametro(this.ComandoUpdate, "@min", dtTablaActualizar.Rows[i]["Max"]);
                    AgregarParametro(this.ComandoUpdate, "@codigo", dtTablaActualizar.Rows[i]["Codigo"].ToString());
                    EjecutarNoQuery(this.ComandoUpdate);
                }
                Transaccion.Commit();

                return "OK";
            }
            catch (Exception ex)
            {
                // Any failure, including one in Commit, undoes every step above. The message is
                // returned rather than rethrown.
                if (Transaccion != null)
                    Transaccion.Rollback();

                return ex.Message;
            }

        }

        /// <summary>
        /// Sets state 'I' on the formula instead of deleting it. The result is "OK" or the
        /// exception message after a rollback.
        /// </summary>
        public string rep_EliminarFormula(string codigo)
        {
            string dtDatos = "";
            this.Transaccion = CrearTransaccion();
            try
            {
                dtDatos = "update PL_PAR_ReposicionBapFormula set ppr_estado='I' WHERE ppr_codigo_formula=@codigo";
                this.ComandoUpdate = CrearComando(dtDatos, CommandType.Text);
                AgregarParametro(this.ComandoUpdate, "@codigo", codigo);
                EjecutarNoQuery(this.ComandoUpdate);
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
        /// The first half lists offices from the linked server's table that have migrada = 1 and a
        /// zone assignment. The second half adds a fixed set of office codes straight from the
        /// assignment table. sel is the text 'True' or 'False'; a null flag counts as 'N' and gives
        /// 'False'. UNION ALL keeps duplicates if an office appears in both halves.
        /// </summary>
        public DataTable clie_obtenerFarmacias()
        {
            DataTable dtResultado = new DataTable();
            string sentSQL = "SELECT o.oficina,op.AZT_NOMBRE AS nombre,CASE WHEN ISNULL(azt_es_especial, 'N') = 'N' " +
                            "THEN 'False'  ELSE 'True' END AS sel FROM BDGENERAL.bdgeneral.dbo.OFICINA_IP_SERVER AS o WITH(NOLOCK) "+
                            "INNER JOIN dbo.ASIGNACION_ZONA_TRASPASOS AS op WITH(NOLOCK)ON o.oficina = op.AZT_OFICINA "+
                            "AND o.migrada = 1 union all select AZT_OFICINA as oficina, AZT_NOMBRE as nombre, " +
                            "CASE WHEN ISNULL(azt_es_especial, 'N') = 'N' " +
                            "THEN 'False'  ELSE 'True' END AS sel " +
                            " FROM dbo.ASIGNACION_ZONA_TRASPASOS where AZT_OFICINA in " +
                            "('144', '104', '147', '067', '046', '105', '143')order by AZT_NOMBRE asc";
            ComandoSelect = CrearComando(sentSQL, CommandType.Text);
            Recuperar(dtResultado);
            return dtResultado;            
        }

        /// <summary>
        /// Returns every column of users whose us_estado is 'N' and whose validator flag is 'S'.
        /// </summary>
        public DataTable clie_obtenerUsuariosValidadores()
        {
            DataTable dtResultado = new DataTable();
            string sentSQL = " SELECT * FROM USUARIO AS u with (nolock) WHERE us_estado='N' and us_clave_usuario_validador='S'";
            ComandoSelect = CrearComando(sentSQL, CommandType.Text);
            Recuperar(dtResultado);
            return dtResultado;
        }

        /// <summary>
        /// tipo 1: nombre
        /// tipo 2: razon social
        /// tipo 3: codigo
        /// tipo 4: ruc
        /// </summary>
        public DataTable clie_obtenerClientes(string criterio, string tipo)
        {
            // Quotes in criterio are doubled before splicing. Types 1 and 2 match anywhere in the
            // text, and types 3 and 4 need an exact match. Any other tipo adds no WHERE clause and
            // returns every client. A null criterio concatenates as empty, so types 1 and 2 then
            // become LIKE '%%'.
            DataTable dtResultado = new DataTable();
            string sentSQL = "SELECT c.CLI_RUC,c.CLI_RAZON,c.CLI_NOMBFAN,"+
                "CASE 	WHEN ISNULL(c.cli_es_especial,'N')='N' THEN 'False'  ELSE 'True' END AS sel "+
                "FROM dbo.CLIENTE AS c WITH(NOLOCK) ";
            if (criterio != null)
                criterio = criterio.Replace("'", "''");
            switch (tipo)
            {
                case "1":
                    sentSQL = sentSQL + " WHERE c.CLI_NOMBFAN LIKE '%" + criterio + "%'";
                    break;
                case "2":
                    sentSQL = sentSQL + " WHERE c.CLI_RAZON LIKE '%" + criterio + "%'";
                    break;
                case "3":
                    sentSQL = sentSQL + " WHERE c.COD_CLI='" + criterio + "'";
                    break;
                case "4":
                    sentSQL = sentSQL + " WHERE c.CLI_RUC = '" + criterio +  "'";
                    break;
            }
            ComandoSelect = CrearComando(sentSQL, CommandType.Text);
            Recuperar(dtResultado);
            return dtResultado;
        }

        /// <summary>
        /// The MAX is read before the updates. Each row sets cli_es_especial on the client whose
        /// RUC matches ceh_codigo_cliente, then all rows are saved as one history batch sharing a
        /// single new id.
        /// </summary>
        public string clie_guardarClienteEspecial(DataTable dtClientes)
        {
            DataTable dtResultado = new DataTable();
            long id = 0;
            int i;
            // ISNULL makes an empty history table act like a maximum of 1. The first batch
            // therefore gets id 2, and a table whose maximum is 10 gives 11.
            string sentSQL = " SELECT ISNULL(MAX(ceh_id_codigo),1) AS codigo FROM PL_HIS_ClienteEspecial";
            Transaccion = CrearTransaccion();
            try
            {
                ComandoSelect = CrearComando(sentSQL, CommandType.Text);
                Recuperar(dtResultado);
                for (i = 0; i < dtClientes.Rows.Count; i++)
                {
                    sentSQL = " update dbo.CLIENTE SET cli_es_especial=@estado" +
                        "  WHERE CLI_RUC = @codigo";
                    ComandoUpdate = CrearComando(sentSQL, CommandType.Text);
                    AgregarParametro(ComandoUpdate, "@estado", dtClientes.Rows[i]["ceh_estado_actual"].ToString());
                    AgregarParametro(ComandoUpdate, "@codigo", dtClientes.Rows[i]["ceh_codigo_cliente"].ToString());
                    EjecutarNoQuery(ComandoUpdate);
                }

                // Every row shares this id, so ceh_codigo_cliente must be unique within dtClientes
                // for the composite key set below.
                id = long.Parse(dtResultado.Rows[0]["codigo"].ToString());
                id = id + 1;

                for (i = 0; i < dtClientes.Rows.Count; i++)
                {
                    dtClientes.Rows[i]["ceh_id_codigo"] = id;
                }

                dtClientes.TableName = "PL_HIS_ClienteEspecial";
                dtClientes.PrimaryKey = new DataColumn[] { dtClientes.Columns["ceh_id_codigo"]
                    ,dtClientes.Columns["ceh_codigo_cliente"]};
                Grabar(dtClientes);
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
        /// This follows the same steps as clie_guardarClienteEspecial, but it flags offices in
        /// ASIGNACION_ZONA_TRASPASOS. It draws from the same id sequence and writes to the same
        /// history table as clients.
        /// </summary>
        public string clie_guardarFarmaciaEspecial(DataTable dtClientes)
        {
            DataTable dtResultado = new DataTable();
            long id = 0;
            int i;
            string sentSQL = " SELECT ISNULL(MAX(ceh_id_codigo),1) AS codigo FROM PL_HIS_ClienteEspecial";
            Transaccion = CrearTransaccion();
            try
            {
                ComandoSelect = CrearComando(sentSQL, CommandType.Text);
                Recuperar(dtResultado);
                for (i = 0; i < dtClientes.Rows.Count; i++)
                {
                    sentSQL = " UPDATE dbo.ASIGNACION_ZONA_TRASPASOS SET azt_es_especial=@estado" +
                        "  WHERE AZT_OFICINA=@codigo ";

                    ComandoUpdate = CrearComando(sentSQL, CommandType.Text);
                    AgregarParametro(ComandoUpdate, "@estado", dtClientes.Rows[i]["ceh_estado_actual"].ToString());
                    AgregarParametro(ComandoUpdate, "@codigo", dtClientes.Rows[i]["ceh_codigo_cliente"].ToString());
                    EjecutarNoQuery(ComandoUpdate);
                }

                // As with clients, an empty history table gives id 2, otherwise the maximum plus
                // one. The id is shared by every row.
                id = long.Parse(dtResultado.Rows[0]["codigo"].ToString());
                id = id + 1;

                for (i = 0; i < dtClientes.Rows.Count; i++)
                {
                    dtClientes.Rows[i]["ceh_id_codigo"] = id;
                }

                dtClientes.TableName = "PL_HIS_ClienteEspecial";
                dtClientes.PrimaryKey = new DataColumn[] { dtClientes.Columns["ceh_id_codigo"]
                    ,dtClientes.Columns["ceh_codigo_cliente"]};
                Grabar(dtClientes);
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
        /// Saves the table as PL_TraspasosPedidosValidados, keyed by movement code and movement
        /// type. Rows repeating that pair make the PrimaryKey assignment throw, and the message is
        /// returned.
        /// </summary>
        public string clie_guardarMovimientoValidado(DataTable dtMovimiento)
        {
            Transaccion = CrearTransaccion();
            try
            {
                dtMovimiento.TableName = "PL_TraspasosPedidosValidados";
                dtMovimiento.PrimaryKey = new DataColumn[] { dtMovimiento.Columns["ptp_codigo_movimiento"]
                    ,dtMovimiento.Columns["ptp_tipo_movimiento"]};
                Grabar(dtMovimiento);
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
        /// This has the same shape as the validated save, but it targets the schema-qualified table
        /// pl.tbl_TraspasosPedidosAuditados, keyed by the tpa_ columns.
        /// </summary>
        public string clie_guardarMovimientoAuditado(DataTable dtMovimiento)
        {
            Transaccion = CrearTransaccion();
            try
            {
                dtMovimiento.TableName = "pl.tbl_TraspasosPedidosAuditados";
                dtMovimiento.PrimaryKey = new DataColumn[] { dtMovimiento.Columns["tpa_codigo_movimiento"]
                    ,dtMovimiento.Columns["tpa_tipo_movimiento"]};
                Grabar(dtMovimiento);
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
        /// Each row updates the validator flag of the user whose US_LOGIN matches. All rows commit
        /// together or none do.
        /// </summary>
        public string clie_guardarClaveValidador(DataTable dtUsuarios)
        {
            Transaccion = CrearTransaccion();
            try
            {
                string dtDatos = "";
                for (int i = 0; i < dtUsuarios.Rows.Count; i++)
                {
                    dtDatos = "UPDATE USUARIO SET us_clave_usuario_validador=@validador" +
                        " WHERE US_LOGIN=@login" +
                        " ";
                    ComandoUpdate = CrearComando(dtDatos, CommandType.Text);
                    AgregarParametro(ComandoUpdate, "@validador", dtUsuarios.Rows[i]["us_clave_usuario_validador"].ToString());
                    AgregarParametro(ComandoUpdate, "@login", dtUsuarios.Rows[i]["US_LOGIN"].ToString());
                    EjecutarNoQuery(ComandoUpdate);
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
        /// Quotes are doubled before the office code is spliced in. Every join is LEFT, so the
        /// assignment row is returned even without a matching office, city, zone or locality. Under
        /// SQL Server's default null concatenation, a null Telefono1 or Telefono2 makes telefono
        /// null.
        /// </summary>
        public DataTable guiasm_DatosOficina(string oficina)
        {
            if (oficina != null)
                oficina = oficina.Replace("'", "''");
            string sentSQL=" SELECT z.*,zn.*,loc.*,c.descripcion,o.Telefono1 +' ext:'+o.Telefono2 as telefono " +
                " FROM dbo.ASIGNACION_ZONA_TRASPASOS AS z WITH(NOLOCK) " +
                "   LEFT JOIN easy.EasyGestionEmpresarial.dbo.Oficina AS o WITH(NOLOCK) " +
                "ON o.Oficina=z.AZT_OFICINA COLLATE Modern_Spanish_CI_AS " +
                " LEFT JOIN easy.EasyGestionEmpresarial.dbo.tbl_ciudad AS c WITH(NOLOCK) " +
                "ON c.ciudad=o.canton " +
                " LEFT JOIN dbo.ZONA AS zn WITH(NOLOCK) " +
                "ON z.AZT_ZONA=zn.ID_ZONA "+
                " LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK) " +
                "ON loc.id=z.id_localidad "+
                "WHERE AZT_OFICINA='"+oficina+"'";
            ComandoSelect = CrearComando(sentSQL, CommandType.Text);
            DataTable dtResultado = new DataTable();
            Recuperar(dtResultado);
            return dtResultado;
        }




        /// <summary>
        /// An empty string skips a filter. A null is not "", so it adds the filter with an empty
        /// value, and a null numero_id becomes COD_CLI=''. Failures do not throw: the table comes
        /// back named dtDatos with columns idError and Error and one row holding "-2" and the
        /// message, so callers must check for idError.
        /// </summary>
        public DataTable guiasm_ObtenerCliente(string tipo_id, string numero_id, string Nombre)
        {
            DataTable dtResultado = new DataTable("dtDatos");
            try
            {
                string sentSQL = " SELECT d.DIR_CIUDAD,d.ID_DIR AS id_direccion, c.cod_cli AS numero_idcliente,c.CLI_NOMBFAN AS nombre_comercial,"+
                    "c.CLI_RAZON AS nombre_razon,d.DIR_DETALL AS direccion,d.ID_ZONA,z.Z_TRANSPORTE,loc.*,d.DIR_TELFCTO AS telefono "+
                    "FROM dbo.CLIENTE AS c WITH(NOLOCK)  "+
                    "INNER JOIN dbo.DIR_CLI AS d WITH(NOLOCK) "+
                    "  ON c.COD_CLI = d.COD_CLI  "+
                    "LEFT JOIN dbo.ZONA AS z WITH(NOLOCK)  "+
                    "ON d.ID_ZONA = z.ID_ZONA  "+
                    "lEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK) "+
                    "ON loc.id=d.id_localidad";
                if (numero_id != "")
                {
                    sentSQL = sentSQL + " WHERE c.COD_CLI='" + (numero_id ?? "").Replace("'", "''") + "' ";
                }
                if (Nombre != "")
                {
                    sentSQL = sentSQL + " WHERE c.CLI_NOMBFAN LIKE '%" + (Nombre ?? "").Replace("'", "''") + "%'";
                }
                ComandoSelect = CrearComando(sentSQL, CommandType.Text);
                Recuperar(dtResultado);
                return dtResultado;
            }
            catch (Exception ex)
            {
                dtResultado.Columns.Add("idError");
                dtResultado.Columns.Add("Error");
                dtResultado.Rows.Add("-2", ex.Message);
                dtResultado.TableName = "dtDatos";
                return dtResultado;
            }
        }

        /// <summary>
        /// Saves whatever TableName and PrimaryKey the caller has already set on dtTabla, in its
        /// own transaction.
        /// </summary>
        public string guiasm_GuardarTabla(DataTable dtTabla)
        {
            Transaccion = CrearTransaccion();
            try
            {
                Grabar(dtTabla);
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
        /// Returns only rows whose pag_estado is 'A', ordered by article name.
        /// </summary>
        public DataTable guiasm_ObtenerTiposArticulos()
        {
            string sentSQL = "SELECT * " +
                    " FROM PL_PAR_ArticulosGuiaManual AS p(NOLOCK)" +
                    "WHERE pag_estado='A' order by pag_nombre_articulo";
            ComandoSelect = CrearComando(sentSQL, CommandType.Text);
            DataTable dtResultado = new DataTable();
            Recuperar(dtResultado);
            return dtResultado;
        }


        /// <summary>
        /// Only the first row of dtTabla is used. The date is bound as text, so the SET LANGUAGE
        /// english prefix fixes how SQL Server interprets it when it converts that text to a date.
        /// </summary>
        public string guiasm_UpdateTiposArticulos(DataTable dtTabla)
        {
            Transaccion = CrearTransaccion();
            try
            {
                string dtDatos = " set language english UPDATE PL_PAR_ArticulosGuiaManual SET pag_nombre_articulo=@nombre" +
                    ",  pag_estado=@estado" +
                    ",pag_usuario_modifica=@usuario" +
                    ", pag_fecha_modifica=@fecha" +
                    "  WHERE pag_codigo_articulo=@codigo";
                ComandoUpdate = CrearComando(dtDatos, CommandType.Text);
                AgregarParametro(ComandoUpdate, "@nombre", dtTabla.Rows[0]["pag_nombre_articulo"].ToString());
                AgregarParametro(ComandoUpdate, "@estado", dtTabla.Rows[0]["pag_estado"].ToString());
                AgregarParametro(ComandoUpdate, "@usuario", dtTabla.Rows[0]["pag_usuario_modifica"].ToString());
                AgregarParametro(ComandoUpdate, "@fecha", dtTabla.Rows[0]["pag_fecha_modifica"].ToString());
                AgregarParametro(ComandoUpdate, "@codigo", dtTabla.Rows[0]["pag_codigo_articulo"]);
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
        /// Only the first row receives an id. If the counter holds 7, the row gets 7, the counter
        /// is stored as 8, and the method returns "OK|7". Callers split the result on '|' to get
        /// the new code.
        /// </summary>
        public string guiasm_GuardarDespacho(DataTable dtTabla)
        {
            Transaccion = CrearTransaccion();
            try
            {
                long id;
                DataTable dtContador = new DataTable();
                string dtDatos = "";
                dtDatos = "select * from CONTADORES where NombreTabla = 'PL_SolicitudDespacho'";
                this.ComandoSelect = CrearComando(dtDatos, CommandType.Text);
                Recuperar(dtContador);

                // The exception message names a different table from the counter being read.
                // Callers only see it as the returned string.
                if (dtContador.Rows.Count == 0)
                    throw new Exception("No se ha encontrado el contador para la tabla DEVOLUCIONES");
                id = Convert.ToInt64(dtContador.Rows[0]["contador"]);

                dtTabla.Rows[0]["psd_codigo"] = id;
                id = id + 1;

                dtDatos = "UPDATE CONTADORES SET CONTADOR=" + id.ToString() +
                    " WHERE NombreTabla='PL_SolicitudDespacho'";
                this.ComandoUpdate = CrearComando(dtDatos, CommandType.Text);
                EjecutarNoQuery(this.ComandoUpdate);

                dtTabla.TableName = "PL_SolicitudDespacho";
                dtTabla.PrimaryKey = new DataColumn[] { 
                    dtTabla.Columns["psd_codigo"]
                };
                Grabar(dtTabla);
                Transaccion.Commit();
                // Undoes the earlier increment so the reply carries the id actually written to
                // psd_codigo.
                id = id - 1;
                return "OK|" + id.ToString();
            }
            catch (Exception ex)
            {
                if (Transaccion != null)
                    Transaccion.Rollback();

                return ex.Message;
            }
        }


    }
}
