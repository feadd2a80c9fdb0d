// Part of the SQL Server stand-in (see ADGenerico.cs): the stored procedures the jobs call, written in C# from
// their names, their parameters and what the callers read back. Each runs on the connection and transaction of
// the ADGenerico that executes the EXEC.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace EasySoft.LogicaDatos
{
    internal static class Procedimientos
    {
        private delegate DataTable Procedimiento(ADGenerico ad, List<object> args, List<IDataParameter> parametros);

        private static readonly Dictionary<string, Procedimiento> Todos = new Dictionary<string, Procedimiento>(StringComparer.OrdinalIgnoreCase)
        {
            { "LG_modificarTabla", ModificarTabla },
        };

        public static bool EsLlamada(string sentencia)
        {
            return Regex.IsMatch(sentencia, @"^\s*EXEC(UTE)?\s", RegexOptions.IgnoreCase);
        }

        public static DataTable Ejecutar(ADGenerico ad, string sentencia, List<IDataParameter> parametros)
        {
            var m = Regex.Match(sentencia, @"^\s*EXEC(UTE)?\s+(\S+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            string nombre = m.Groups[2].Value.Split('.').Last().Trim('[', ']');
            Procedimiento proc;
            if (!Todos.TryGetValue(nombre, out proc))
                throw new InvalidOperationException("No existe el procedimiento almacenado '" + nombre + "'.");
            var args = new List<object>();
            foreach (Match a in Regex.Matches(m.Groups[3].Value, @"'((?:[^']|'')*)'|(@\w+)|(-?[\d.]+)"))
            {
                if (a.Groups[1].Success) args.Add(a.Groups[1].Value.Replace("''", "'"));
                else if (a.Groups[2].Success) args.Add(Parametro(parametros, a.Groups[2].Value));
                else args.Add(a.Groups[3].Value);
            }
            return proc(ad, args, parametros);
        }

        private static object Parametro(List<IDataParameter> parametros, string nombre)
        {
            var p = parametros.FirstOrDefault(x => string.Equals(x.ParameterName.TrimStart('@'), nombre.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
            return p == null ? null : p.Value;
        }

        private static DataTable Escalar(string columna, object valor)
        {
            var t = new DataTable();
            t.Columns.Add(columna, valor == null ? typeof(string) : valor.GetType());
            t.Rows.Add(valor);
            return t;
        }

        /// <summary>
        /// LG_modificarTabla @xml, @tabla: applies the rows of the XML (DocumentElement/row, each with its rowstate)
        /// to the table the descriptor "Name-[TABLA]-col type ,...-[WHERE]-@tblorg.K = @tbltmp.K and ...-[SET]-C= @tbltmp.C,..."
        /// names: Added rows are inserted, Modified rows updated. Answers 'OK', or the error text.
        /// </summary>
        private static DataTable ModificarTabla(ADGenerico ad, List<object> args, List<IDataParameter> parametros)
        {
            string xml = Convert.ToString(args.ElementAtOrDefault(0) ?? "");
            string descriptor = Convert.ToString(args.ElementAtOrDefault(1) ?? "");
            if (xml.Trim() == "" && descriptor.Trim() == "")
                return Escalar("resultado", "OK");
            try
            {
                string[] partes = descriptor.Split(new[] { "-[TABLA]-", "-[WHERE]-", "-[SET]-" }, StringSplitOptions.None);
                string destino = TSql.NombreTabla(partes[0].Trim(), ad.BaseDatos);
                var columnas = new List<KeyValuePair<string, string>>();
                foreach (string definicion in partes[1].Split(','))
                {
                    string[] cd = definicion.Trim().Split(new[] { ' ' }, 2);
                    if (cd[0] != "" && !cd[0].Equals("rowstate", StringComparison.OrdinalIgnoreCase))
                        columnas.Add(new KeyValuePair<string, string>(cd[0], cd.Length > 1 ? cd[1].Trim().ToLowerInvariant() : "varchar(max)"));
                }
                string donde = Regex.Replace(partes[2], @"@tblorg\.(\w+)", "[$1]");
                donde = Regex.Replace(donde, @"@tbltmp\.(\w+)", "@$1");
                string asignar = partes.Length > 3 ? Regex.Replace(partes[3], @"@tbltmp\.(\w+)", "@$1") : "";
                var doc = new XmlDocument();
                doc.LoadXml(xml);
                foreach (XmlNode fila in doc.DocumentElement.ChildNodes)
                {
                    var valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    string estado = "";
                    foreach (XmlNode celda in fila.ChildNodes)
                    {
                        string nombre = XmlConvert.DecodeName(celda.Name);
                        if (nombre.Equals("rowstate", StringComparison.OrdinalIgnoreCase)) estado = celda.InnerText;
                        else valores[nombre] = celda.InnerText;
                    }
                    var orden = columnas.Select(c => c.Key).ToList();
                    object[] datos = columnas.Select(c => Tipar(valores.ContainsKey(c.Key) ? valores[c.Key] : null, c.Value)).ToArray();
                    Func<string, string> numerar = texto => Regex.Replace(texto, @"@(\w+)", x => "@p" + orden.FindIndex(c => c.Equals(x.Groups[1].Value, StringComparison.OrdinalIgnoreCase)));
                    if (estado.Equals("Added", StringComparison.OrdinalIgnoreCase))
                        ad.Consultar("INSERT INTO " + destino + " (" + string.Join(",", orden.Select(c => "[" + c + "]")) + ") VALUES (" +
                                     string.Join(",", orden.Select((c, i) => "@p" + i)) + ")", datos);
                    else if (estado.Equals("Modified", StringComparison.OrdinalIgnoreCase) && asignar.Trim() != "")
                        ad.Consultar("UPDATE " + destino + " SET " + numerar(asignar) + " WHERE " + numerar(donde), datos);
                }
                return Escalar("resultado", "OK");
            }
            catch (Exception ex)
            {
                return Escalar("resultado", ex.Message);
            }
        }

        private static object Tipar(object valor, string tipo)
        {
            if (valor == null) return DBNull.Value;
            string texto = valor.ToString();
            if (tipo.StartsWith("datetime") || tipo == "date")
                return Funciones.Iso(DateTime.Parse(texto, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
            if (tipo == "bit") return texto.Equals("true", StringComparison.OrdinalIgnoreCase) || texto == "1";
            if (tipo.Contains("int")) return long.Parse(texto, CultureInfo.InvariantCulture);
            if (tipo.StartsWith("decimal") || tipo == "float" || tipo == "real")
                return decimal.Parse(texto, NumberStyles.Float, CultureInfo.InvariantCulture);
            return texto;
        }
    }
}
