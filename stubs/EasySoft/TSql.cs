// Part of the SQL Server stand-in (see ADGenerico.cs): the one T-SQL to SQLite rewrite, applied when a
// command runs. It splits a batch into statements and, in each, drops table hints, COLLATE and SET LANGUAGE,
// maps server/database/schema prefixes to the attached databases, moves TOP to LIMIT (wrapping UNION
// branches that carry their own TOP), turns T-SQL built-ins into the functions of Funciones.cs, string +
// into ||, GETDATE() +/- n into dateadd, and DELETE t WHERE into DELETE FROM t WHERE.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace EasySoft.LogicaDatos
{
    internal static class TSql
    {
        private enum Tipo { Palabra, Cadena, Numero, Simbolo }

        private sealed class Tok
        {
            public Tipo Tipo;
            public string Texto;
            public List<string> Partes;   // the parts of a (multi-part) name, without brackets
            public bool Citado;           // a [bracketed] or "quoted" name is never a keyword

            public bool Es(string palabra)
            {
                return Tipo == Tipo.Palabra && !Citado && Partes.Count == 1 && string.Equals(Partes[0], palabra, StringComparison.OrdinalIgnoreCase);
            }

            public bool EsSimbolo(string s) { return Tipo == Tipo.Simbolo && Texto == s; }
        }

        private static readonly string[] Esquemas = { "dbo", "pl", "sap", "par", "inv", "abst" };
        private static readonly string[] Inicios = { "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "EXEC", "EXECUTE", "CREATE", "DROP", "DECLARE", "WITH", "TRUNCATE" };

        /// <summary>The statements, in SQLite, of a T-SQL command.</summary>
        public static IEnumerable<string> Reescribir(string sql, CommandType tipo, string baseDatos)
        {
            if (tipo == CommandType.StoredProcedure)
                return new[] { "EXEC " + sql };
            var resultado = new List<string>();
            foreach (var sentencia in Dividir(QuitarSugerencias(Tokens(sql))))
            {
                if (sentencia.Count == 0) continue;
                if (sentencia[0].Es("SET") && sentencia.Count > 1 && (sentencia[1].Es("LANGUAGE") || sentencia[1].Es("DATEFORMAT") || sentencia[1].Es("NOCOUNT")))
                    continue;
                if (sentencia[0].Es("EXEC") || sentencia[0].Es("EXECUTE"))
                {
                    resultado.Add(Texto(sentencia, baseDatos));
                    continue;
                }
                Funciones(sentencia);
                Top(sentencia);
                Operadores(sentencia);
                if (sentencia[0].Es("DELETE") && sentencia.Count > 1 && !sentencia[1].Es("FROM"))
                    sentencia.Insert(1, Palabra("FROM"));
                resultado.Add(global::EasySoft.LogicaDatos.Funciones.Expandir(Texto(sentencia, baseDatos)));
            }
            return resultado;
        }

        /// <summary>The SQLite name of a table as a DataTable's TableName or the SQL writes it.</summary>
        public static string NombreTabla(string nombre, string baseDatos)
        {
            var toks = Tokens(nombre);
            return Nombre(toks[0].Partes, baseDatos, true);
        }

        /// <summary>The value a parameter binds: SQLite has no char and keeps dates as ISO text.</summary>
        public static object Valor(object valor)
        {
            if (valor == null) return DBNull.Value;
            if (valor is char) return valor.ToString();
            if (valor is DateTime) return ((DateTime)valor).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            return valor;
        }

        /// <summary>
        /// The statements of a schema script (T-SQL CREATE TABLE, separated by GO or ';'), for SQLite: text
        /// compares without case, IDENTITY becomes AUTOINCREMENT, and the tables go to the named attached database.
        /// </summary>
        public static IEnumerable<string> Esquema(string script, string alias)
        {
            foreach (string bloque in Regex.Split(script, @"^\s*GO\s*$|;", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                var toks = Tokens(bloque);
                if (toks.Count < 3 || !toks[0].Es("CREATE")) continue;
                var texto = new StringBuilder();
                bool nombrado = false;
                foreach (var t in toks)
                {
                    if (!nombrado && t.Tipo == Tipo.Palabra && !t.Es("CREATE") && !t.Es("TABLE") && !t.Es("VIEW"))
                    {
                        texto.Append((alias == null ? "" : "[" + alias + "].") + Nombre(t.Partes, null, true)).Append(' ');
                        nombrado = true;
                    }
                    else
                        texto.Append(t.Texto).Append(' ');
                }
                string sql = Regex.Replace(texto.ToString(), @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s*(NOT\s+NULL\s+)?PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
                sql = Regex.Replace(sql, @"\bIDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "", RegexOptions.IgnoreCase);
                sql = Regex.Replace(sql, @"\b(n?varchar|n?char|n?text)\b(\s*\(\s*(\d+|max)\s*\))?", "$0 COLLATE NOCASE", RegexOptions.IgnoreCase);
                yield return sql;
            }
        }

        private static Tok Palabra(string texto)
        {
            return new Tok { Tipo = Tipo.Palabra, Texto = texto, Partes = new List<string> { texto } };
        }

        private static List<Tok> Tokens(string sql)
        {
            var toks = new List<Tok>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && sql[i + 1] == '-') { while (i < n && sql[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && sql[i + 1] == '*') { int f = sql.IndexOf("*/", i + 2, StringComparison.Ordinal); i = f < 0 ? n : f + 2; continue; }
                if ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\'') { i++; continue; }
                if (c == '\'')
                {
                    int j = i + 1;
                    while (j < n && !(sql[j] == '\'' && (j + 1 >= n || sql[j + 1] != '\''))) j += sql[j] == '\'' ? 2 : 1;
                    toks.Add(new Tok { Tipo = Tipo.Cadena, Texto = sql.Substring(i, Math.Min(j + 1, n) - i) });
                    i = j + 1;
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    int j = i;
                    while (j < n && (char.IsDigit(sql[j]) || sql[j] == '.')) j++;
                    toks.Add(new Tok { Tipo = Tipo.Numero, Texto = sql.Substring(i, j - i) });
                    i = j;
                    continue;
                }
                if (EmpiezaNombre(c))
                {
                    var tok = new Tok { Tipo = Tipo.Palabra, Partes = new List<string>() };
                    while (true)
                    {
                        tok.Citado |= sql[i] == '[' || sql[i] == '"';
                        tok.Partes.Add(Parte(sql, ref i));
                        if (i < n && sql[i] == '.' && i + 1 < n && (EmpiezaNombre(sql[i + 1]) || sql[i + 1] == '.' || sql[i + 1] == '*'))
                        {
                            i++;
                            while (i < n && sql[i] == '.') { tok.Partes.Add(""); i++; }
                            if (sql[i] == '*') { tok.Partes.Add("*"); i++; break; }
                            continue;
                        }
                        break;
                    }
                    tok.Texto = string.Join(".", tok.Partes.Select(p => p == "*" || p == "" ? p : (p.StartsWith("@") ? p : "[" + p + "]")));
                    if (tok.Partes.Count == 1 && !tok.Citado) tok.Texto = tok.Partes[0];
                    toks.Add(tok);
                    continue;
                }
                string[] dobles = { "<=", ">=", "<>", "!=", "||" };
                string doble = i + 1 < n ? sql.Substring(i, 2) : "";
                if (dobles.Contains(doble)) { toks.Add(new Tok { Tipo = Tipo.Simbolo, Texto = doble }); i += 2; continue; }
                toks.Add(new Tok { Tipo = Tipo.Simbolo, Texto = c.ToString() });
                i++;
            }
            return toks;
        }

        private static bool EmpiezaNombre(char c)
        {
            return char.IsLetter(c) || c == '_' || c == '#' || c == '@' || c == '[' || c == '"';
        }

        private static string Parte(string sql, ref int i)
        {
            char c = sql[i];
            if (c == '[' || c == '"')
            {
                char fin = c == '[' ? ']' : '"';
                int f = sql.IndexOf(fin, i + 1);
                if (f < 0) f = sql.Length;
                string parte = sql.Substring(i + 1, f - i - 1);
                i = f + 1;
                return parte;
            }
            int j = i;
            while (j < sql.Length && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_' || sql[j] == '#' || sql[j] == '@' || sql[j] == '$')) j++;
            string p = sql.Substring(i, j - i);
            i = j;
            return p;
        }

        /// <summary>Drops WITH(NOLOCK) and (NOLOCK), also glued to a name, and COLLATE x.</summary>
        private static List<Tok> QuitarSugerencias(List<Tok> toks)
        {
            string[] sugerencias = { "NOLOCK", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "READUNCOMMITTED" };
            for (int i = 0; i < toks.Count; i++)
            {
                int inicio = toks[i].Es("WITH") && i + 1 < toks.Count && toks[i + 1].EsSimbolo("(") ? i + 1 : i;
                if (toks[inicio].EsSimbolo("(") && inicio + 2 < toks.Count && sugerencias.Any(s => toks[inicio + 1].Es(s)) && toks[inicio + 2].EsSimbolo(")"))
                {
                    toks.RemoveRange(i, inicio + 3 - i);
                    i--;
                }
                else if (toks[i].Es("COLLATE") && i + 1 < toks.Count)
                {
                    toks.RemoveRange(i, 2);
                    i--;
                }
            }
            return toks;
        }

        /// <summary>Splits a batch into statements: T-SQL needs no separator between them.</summary>
        private static List<List<Tok>> Dividir(List<Tok> toks)
        {
            var sentencias = new List<List<Tok>>();
            var actual = new List<Tok>();
            int nivel = 0;
            bool conSelect = false;
            foreach (var t in toks)
            {
                if (t.EsSimbolo("(")) nivel++;
                if (t.EsSimbolo(")")) nivel--;
                if (t.EsSimbolo(";") && nivel == 0)
                {
                    sentencias.Add(actual);
                    actual = new List<Tok>();
                    continue;
                }
                bool nueva = false;
                if (nivel == 0 && actual.Count > 0 && t.Tipo == Tipo.Palabra && Inicios.Any(t.Es))
                {
                    var previo = actual[actual.Count - 1];
                    var primero = actual[0];
                    if (t.Es("SELECT"))
                        nueva = !(previo.Es("UNION") || previo.Es("ALL") || previo.Es("EXCEPT") || previo.Es("INTERSECT"))
                                && !((primero.Es("INSERT") || primero.Es("WITH") || primero.Es("CREATE")) && !conSelect);
                    else if (t.Es("SET"))
                        nueva = !primero.Es("UPDATE");
                    else if (t.Es("WITH") || t.Es("DECLARE"))
                        nueva = true;
                    else
                        nueva = !(primero.Es("CREATE") || primero.Es("DROP"));
                }
                if (nueva)
                {
                    sentencias.Add(actual);
                    actual = new List<Tok>();
                    conSelect = false;
                }
                if (nivel == 0 && t.Es("SELECT")) conSelect = true;
                actual.Add(t);
            }
            sentencias.Add(actual);
            return sentencias;
        }

        private static int Cierre(List<Tok> toks, int abre)
        {
            int nivel = 0;
            for (int i = abre; i < toks.Count; i++)
            {
                if (toks[i].EsSimbolo("(")) nivel++;
                if (toks[i].EsSimbolo(")") && --nivel == 0) return i;
            }
            return toks.Count - 1;
        }

        /// <summary>
        /// Built-ins: ISNULL becomes IFNULL, a qualified function loses its schema, the type or unit argument of
        /// CONVERT, DATEPART, DATEADD and DATEDIFF becomes a string, and GETDATE() +/- n days becomes dateadd.
        /// </summary>
        private static void Funciones(List<Tok> toks)
        {
            for (int i = 0; i + 1 < toks.Count; i++)
            {
                var t = toks[i];
                if (t.Tipo != Tipo.Palabra || !toks[i + 1].EsSimbolo("(") || (i > 0 && (toks[i - 1].Es("INTO") || toks[i - 1].Es("TABLE") || toks[i - 1].Es("EXISTS"))))
                    continue;
                string nombre = t.Partes[t.Partes.Count - 1].ToLowerInvariant();
                if (t.Partes.Count == 1 && !t.Citado && Inicios.Concat(new[] { "IN", "VALUES", "AS", "ON", "AND", "OR", "NOT", "WHERE", "FROM", "JOIN", "OVER", "THEN", "ELSE", "WHEN", "UNION", "ALL", "BY", "HAVING", "SELECT" }).Any(t.Es))
                    continue;
                if (t.Partes.Count == 1 && !Funciones_EsConocida(nombre) && i > 0 && (toks[i - 1].Es("FROM") || toks[i - 1].Es("JOIN") || toks[i - 1].Es("UPDATE")))
                    continue;
                if (nombre == "isnull") nombre = "ifnull";
                toks[i] = Palabra(nombre);
                if (nombre == "convert" || nombre == "datepart" || nombre == "dateadd" || nombre == "datediff")
                {
                    int j = i + 2, nivel = 0;
                    var arg = new StringBuilder();
                    while (j < toks.Count && !(nivel == 0 && (toks[j].EsSimbolo(",") || toks[j].EsSimbolo(")"))))
                    {
                        if (toks[j].EsSimbolo("(")) nivel++;
                        if (toks[j].EsSimbolo(")")) nivel--;
                        arg.Append(toks[j].Tipo == Tipo.Palabra ? string.Join(".", toks[j].Partes) : toks[j].Texto);
                        j++;
                    }
                    toks.RemoveRange(i + 2, j - i - 2);
                    toks.Insert(i + 2, new Tok { Tipo = Tipo.Cadena, Texto = "'" + arg.ToString().ToLowerInvariant() + "'" });
                }
                if (nombre == "getdate" && i + 4 < toks.Count && toks[i + 2].EsSimbolo(")") && (toks[i + 3].EsSimbolo("-") || toks[i + 3].EsSimbolo("+")) && toks[i + 4].Tipo == Tipo.Numero)
                {
                    string dias = (toks[i + 3].Texto == "-" ? "-" : "") + toks[i + 4].Texto;
                    toks.RemoveRange(i, 5);
                    toks.InsertRange(i, Tokens("dateadd('day', " + dias + ", getdate())"));
                }
            }
        }

        private static bool Funciones_EsConocida(string nombre)
        {
            return global::EasySoft.LogicaDatos.Funciones.EsConocida(nombre);
        }

        /// <summary>
        /// TOP n (or TOP (expr)) becomes LIMIT at the end of the same SELECT. A UNION branch with its own TOP or
        /// ORDER BY is wrapped as SELECT * FROM (branch), since SQLite orders and limits only a whole compound.
        /// </summary>
        private static void Top(List<Tok> toks)
        {
            for (int i = 0; i < toks.Count; i++)
            {
                if (!toks[i].Es("SELECT")) continue;
                int j = i + 1;
                if (j < toks.Count && (toks[j].Es("DISTINCT") || toks[j].Es("ALL"))) j++;
                List<Tok> limite = null;
                if (j < toks.Count && toks[j].Es("TOP"))
                {
                    int fin = j + 1;
                    if (fin < toks.Count && toks[fin].EsSimbolo("(")) fin = Cierre(toks, fin);
                    limite = toks.GetRange(j + 1, fin - j);
                    if (fin + 1 < toks.Count && toks[fin + 1].Es("PERCENT")) { fin++; limite = null; }
                    toks.RemoveRange(j, fin - j + 1);
                }
                int nivel = 0, k = i + 1;
                bool ordenado = false;
                for (; k < toks.Count; k++)
                {
                    if (toks[k].EsSimbolo("(")) nivel++;
                    if (toks[k].EsSimbolo(")") && --nivel < 0) break;
                    if (nivel == 0 && (toks[k].Es("UNION") || toks[k].Es("EXCEPT") || toks[k].Es("INTERSECT"))) break;
                    if (nivel == 0 && toks[k].Es("ORDER")) ordenado = true;
                }
                bool rama = (k < toks.Count && !toks[k].EsSimbolo(")")) || (i > 0 && (toks[i - 1].Es("UNION") || toks[i - 1].Es("ALL") || toks[i - 1].Es("EXCEPT")));
                if (limite == null && !(rama && ordenado)) continue;
                var cola = new List<Tok>();
                if (limite != null) { cola.Add(Palabra("LIMIT")); cola.AddRange(limite); }
                if (rama && (ordenado || limite != null))
                {
                    cola.Add(new Tok { Tipo = Tipo.Simbolo, Texto = ")" });
                    toks.InsertRange(k, cola);
                    toks.InsertRange(i, Tokens("SELECT * FROM ("));
                    i += 4;
                }
                else
                    toks.InsertRange(k, cola);
            }
        }

        /// <summary>String + becomes ||: when a string literal or a CONVERT to text stands beside it.</summary>
        private static void Operadores(List<Tok> toks)
        {
            for (int i = 1; i + 1 < toks.Count; i++)
            {
                if (!toks[i].EsSimbolo("+")) continue;
                bool texto = toks[i - 1].Tipo == Tipo.Cadena || toks[i + 1].Tipo == Tipo.Cadena || EsTextoConvertido(toks, i + 1);
                if (!texto && toks[i - 1].EsSimbolo(")"))
                {
                    int nivel = 0, a = i - 1;
                    for (; a >= 0; a--)
                    {
                        if (toks[a].EsSimbolo(")")) nivel++;
                        if (toks[a].EsSimbolo("(") && --nivel == 0) break;
                    }
                    texto = a > 0 && EsTextoConvertido(toks, a - 1);
                }
                if (texto) toks[i] = new Tok { Tipo = Tipo.Simbolo, Texto = "||" };
            }
        }

        private static bool EsTextoConvertido(List<Tok> toks, int i)
        {
            return i + 2 < toks.Count && toks[i].Es("convert") && toks[i + 2].Tipo == Tipo.Cadena && toks[i + 2].Texto.Contains("char");
        }

        private static string Texto(List<Tok> toks, string baseDatos)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < toks.Count; i++)
            {
                var t = toks[i];
                bool funcion = i + 1 < toks.Count && toks[i + 1].EsSimbolo("(");
                bool nombre = t.Tipo == Tipo.Palabra && (t.Partes.Count > 1 || t.Citado || t.Partes[0].StartsWith("#")) && !funcion;
                sb.Append(nombre ? Nombre(t.Partes, baseDatos, false) : t.Texto);
                sb.Append(' ');
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// server.database.schema.object or database..object: the database becomes the attached one (none for
        /// this instance's own), dbo goes, another schema joins the name ([pl.tbl_x]). A two-part name whose first
        /// part is no schema is alias.column and stays.
        /// </summary>
        private static string Nombre(List<string> partes, string baseDatos, bool tabla)
        {
            int n = partes.Count;
            if (partes[n - 1] == "*" || partes[0].StartsWith("@")) return string.Join(".", partes);
            if (n == 1) return "[" + partes[0] + "]";
            if (n == 2 && !tabla && !Esquemas.Contains(partes[0], StringComparer.OrdinalIgnoreCase))
                return "[" + partes[0] + "].[" + partes[1] + "]";
            string esquema = partes[n - 2];
            string nombre = esquema == "" || esquema.Equals("dbo", StringComparison.OrdinalIgnoreCase) ? partes[n - 1] : esquema.ToLowerInvariant() + "." + partes[n - 1];
            string bd = n >= 3 ? partes[n - 3] : "";
            bool propia = bd == "" || baseDatos == null || bd.Equals(baseDatos, StringComparison.OrdinalIgnoreCase);
            return (propia ? "" : "[" + bd + "].") + "[" + nombre + "]";
        }
    }
}
