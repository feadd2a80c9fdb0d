// Part of the SQL Server stand-in (see ADGenerico.cs): the one T-SQL to SQLite rewrite, applied when a
// command runs. It splits a batch into statements and, in each, drops table hints, COLLATE and SET LANGUAGE,
// maps server/database/schema prefixes to the attached databases, moves TOP to LIMIT (wrapping UNION
// branches that carry their own TOP), turns T-SQL built-ins into the functions of Funciones.cs, string +
// into ||, GETDATE() +/- n into dateadd, DELETE t WHERE into DELETE FROM t WHERE, DELETE x FROM with joins
// into a DELETE by rowid, and INSERT t without INTO into INSERT INTO t. Scalar @variables of a batch give way to
// their values, SELECT ... INTO #t makes a temporary table, UPDATE ... FROM with the target among the joins updates
// that row source only, and a join nested without parentheses gets them. DECLARE @t TABLE makes a temporary
// table, IF (cond) SELECT ... ELSE SELECT ... becomes one SELECT, and (SELECT x ... FOR XML PATH('')) a group_concat.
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
        private static readonly string[] Inicios = { "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "EXEC", "EXECUTE", "CREATE", "DROP", "DECLARE", "WITH", "TRUNCATE", "IF" };

        /// <summary>The statements, in SQLite, of a T-SQL command.</summary>
        public static IEnumerable<string> Reescribir(string sql, CommandType tipo, string baseDatos)
        {
            if (tipo == CommandType.StoredProcedure)
                return new[] { "EXEC " + sql };
            var resultado = new List<string>();
            bool mdy = LeeMdy(sql);
            foreach (var sentencia in Variables(Condicionales(Dividir(VariablesTabla(QuitarSugerencias(Tokens(sql)))))))
            {
                if (sentencia.Count == 0) continue;
                if (mdy)
                    foreach (var tok in sentencia.Where(t => t.Tipo == Tipo.Cadena && t.Texto.Length > 2))
                    {
                        object fecha = FechaMdy(tok.Texto.Substring(1, tok.Texto.Length - 2));
                        if (fecha is DateTime) tok.Texto = "'" + Valor(fecha) + "'";
                    }
                if (sentencia[0].Es("SET") && sentencia.Count > 1 && (sentencia[1].Es("LANGUAGE") || sentencia[1].Es("DATEFORMAT") || sentencia[1].Es("NOCOUNT")))
                    continue;
                if (sentencia[0].Es("EXEC") || sentencia[0].Es("EXECUTE"))
                {
                    resultado.Add(Texto(sentencia, baseDatos));
                    continue;
                }
                if (sentencia[0].Es("INSERT") && sentencia.Count > 1 && !sentencia[1].Es("INTO"))
                    sentencia.Insert(1, Palabra("INTO"));
                XmlPath(sentencia);
                ActualizarDesde(sentencia);
                BorrarDesde(sentencia);
                JoinsAnidados(sentencia);
                string temporal = SeleccionarEn(sentencia);
                if (temporal != null) resultado.Add("DROP TABLE IF EXISTS " + temporal);
                Funciones(sentencia);
                TextoComoNumero(sentencia);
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

        /// <summary>
        /// SET LANGUAGE english (or us_english, quoted or not) in a batch: SQL Server then reads text dates, parameters
        /// and literals alike, as month/day/year.
        /// </summary>
        public static bool LeeMdy(string sql)
        {
            return Regex.IsMatch(sql ?? "", @"\bSET\s+LANGUAGE\s+['\[]?(us_)?english\b", RegexOptions.IgnoreCase);
        }

        /// <summary>Text holding a month/day/year date (as DateTime.ToString() writes it) as that date; anything else as it is.</summary>
        public static object FechaMdy(object valor)
        {
            DateTime fecha;
            string texto = valor as string;
            if (texto != null && DateTime.TryParseExact(texto.Trim(), new[] { "M/d/yyyy H:mm:ss", "M/d/yyyy h:mm:ss tt", "M/d/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out fecha))
                return fecha;
            return valor;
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

        /// <summary>Drops WITH(NOLOCK) and (NOLOCK), also glued to a name, or a list such as WITH(UPDLOCK, HOLDLOCK),
        /// the (MAX) of a type such as nvarchar(max), and COLLATE x.</summary>
        private static List<Tok> QuitarSugerencias(List<Tok> toks)
        {
            string[] sugerencias = { "NOLOCK", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "READUNCOMMITTED" };
            for (int i = 0; i < toks.Count; i++)
            {
                int inicio = toks[i].Es("WITH") && i + 1 < toks.Count && toks[i + 1].EsSimbolo("(") ? i + 1 : i;
                int fin = inicio + 1;
                while (fin + 2 < toks.Count && sugerencias.Any(s => toks[fin].Es(s)) && toks[fin + 1].EsSimbolo(",")) fin += 2;
                if (toks[inicio].EsSimbolo("(") && fin + 1 < toks.Count && sugerencias.Any(s => toks[fin].Es(s)) && toks[fin + 1].EsSimbolo(")"))
                {
                    toks.RemoveRange(i, fin + 2 - i);
                    i--;
                }
                else if (i > 0 && toks[i].EsSimbolo("(") && i + 2 < toks.Count && toks[i + 1].Es("MAX") && toks[i + 2].EsSimbolo(")") && toks[i - 1].Texto.ToLowerInvariant().Contains("var"))
                {
                    toks.RemoveRange(i, 3);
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

        /// <summary>DECLARE @t TABLE (...) becomes a temporary table [@t], made anew by each batch that declares it.</summary>
        private static List<Tok> VariablesTabla(List<Tok> toks)
        {
            for (int i = 0; i + 3 < toks.Count; i++)
            {
                if (!(toks[i].Es("DECLARE") && toks[i + 1].Tipo == Tipo.Palabra && toks[i + 1].Partes[0].StartsWith("@") && toks[i + 2].Es("TABLE") && toks[i + 3].EsSimbolo("(")))
                    continue;
                string nombre = toks[i + 1].Partes[0];
                for (int j = i + 1; j < toks.Count; j++)
                    if (toks[j].Tipo == Tipo.Palabra && toks[j].Partes.Count == 1 && toks[j].Partes[0].Equals(nombre, StringComparison.OrdinalIgnoreCase))
                        toks[j] = new Tok { Tipo = Tipo.Palabra, Texto = "[" + nombre + "]", Partes = new List<string> { nombre } };
                toks.Insert(Cierre(toks, i + 3) + 1, new Tok { Tipo = Tipo.Simbolo, Texto = ";" });
                var tabla = toks[i + 1];
                toks.RemoveRange(i, 3);
                var crear = Tokens("DROP TABLE IF EXISTS temp.[" + nombre + "] ; CREATE TEMP TABLE");
                crear.Add(tabla);
                toks.InsertRange(i, crear);
            }
            return toks;
        }

        /// <summary>
        /// IF (cond) SELECT a [ELSE SELECT b] becomes one SELECT: SELECT * FROM (a) WHERE (cond) UNION ALL
        /// SELECT * FROM (b) WHERE NOT (cond).
        /// </summary>
        private static List<List<Tok>> Condicionales(List<List<Tok>> sentencias)
        {
            var resultado = new List<List<Tok>>();
            for (int i = 0; i < sentencias.Count; i++)
            {
                var si = sentencias[i];
                if (si.Count == 0 || !si[0].Es("IF")) { resultado.Add(si); continue; }
                var entonces = i + 1 < sentencias.Count ? sentencias[++i] : new List<Tok>();
                List<Tok> sino = null;
                if (i + 2 < sentencias.Count && sentencias[i + 1].Count == 1 && sentencias[i + 1][0].Es("ELSE"))
                {
                    sino = sentencias[i + 2];
                    i += 2;
                }
                if (entonces.Count == 0 || !entonces[0].Es("SELECT") || (sino != null && !sino[0].Es("SELECT")))
                    throw new NotSupportedException("IF sin SELECT en sus ramas.");
                Func<List<Tok>, string, List<Tok>> rama = (select, filtro) =>
                {
                    var r = Tokens("SELECT * FROM (");
                    r.AddRange(select);
                    r.AddRange(Tokens(") WHERE " + filtro + " ("));
                    r.AddRange(si.Skip(1));
                    r.Add(new Tok { Tipo = Tipo.Simbolo, Texto = ")" });
                    return r;
                };
                var union = rama(entonces, "");
                if (sino != null)
                {
                    union.AddRange(Tokens("UNION ALL"));
                    union.AddRange(rama(sino, "NOT"));
                }
                resultado.Add(union);
            }
            return resultado;
        }

        /// <summary>(SELECT x FROM ... FOR XML PATH('')) becomes (SELECT group_concat(x, '') FROM ...): the rows' text run together.</summary>
        private static void XmlPath(List<Tok> toks)
        {
            for (int i = 0; i + 3 < toks.Count; i++)
            {
                if (!(toks[i].Es("FOR") && toks[i + 1].Es("XML") && toks[i + 2].Es("PATH"))) continue;
                toks.RemoveRange(i, Cierre(toks, i + 3) - i + 1);
                int nivel = 0, select = i - 1;
                for (; select >= 0 && !(nivel == 0 && toks[select].Es("SELECT")); select--)
                {
                    if (toks[select].EsSimbolo(")")) nivel++;
                    if (toks[select].EsSimbolo("(")) nivel--;
                }
                int desde = select + 1;
                for (nivel = 0; desde < i && !(nivel == 0 && toks[desde].Es("FROM")); desde++)
                {
                    if (toks[desde].EsSimbolo("(")) nivel++;
                    if (toks[desde].EsSimbolo(")")) nivel--;
                }
                toks.InsertRange(desde, Tokens(", '')"));
                toks.InsertRange(select + 1, Tokens("group_concat("));
            }
        }

        /// <summary>Splits a batch into statements: T-SQL needs no separator between them.</summary>
        private static List<List<Tok>> Dividir(List<Tok> toks)
        {
            var sentencias = new List<List<Tok>>();
            var actual = new List<Tok>();
            int nivel = 0, casos = 0;
            bool conSelect = false;
            foreach (var t in toks)
            {
                if (t.EsSimbolo("(")) nivel++;
                if (t.EsSimbolo(")")) nivel--;
                if (t.Es("CASE")) casos++;
                if (t.Es("END") && casos > 0) casos--;
                if (t.EsSimbolo(";") && nivel == 0)
                {
                    sentencias.Add(actual);
                    actual = new List<Tok>();
                    continue;
                }
                bool nueva = nivel == 0 && casos == 0 && actual.Count > 0 && t.Es("ELSE");   // the ELSE of an IF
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

        private static readonly string[] Uniones = { "INNER", "LEFT", "RIGHT", "FULL", "OUTER", "CROSS", "JOIN" };
        private static readonly string[] Reservadas = Uniones.Concat(new[] { "ON", "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "SET", "FROM", "AS", "WITH" }).ToArray();

        private static bool EsAlias(Tok t)
        {
            return t.Tipo == Tipo.Palabra && t.Partes.Count == 1 && (t.Citado || !Reservadas.Any(t.Es));
        }

        private static bool EsVariable(Tok t)
        {
            return t.Tipo == Tipo.Palabra && t.Partes.Count == 1 && t.Partes[0].StartsWith("@");
        }

        /// <summary>
        /// DECLARE @v type [= expr] and SET @v = expr leave the batch: each later @v of it becomes (expr), NULL
        /// while it has no value.
        /// </summary>
        private static List<List<Tok>> Variables(List<List<Tok>> sentencias)
        {
            var valores = new Dictionary<string, List<Tok>>(StringComparer.OrdinalIgnoreCase);
            var resultado = new List<List<Tok>>();
            Func<IEnumerable<Tok>, List<Tok>> sustituir = toks => toks.SelectMany(t => EsVariable(t) && valores.ContainsKey(t.Partes[0])
                ? new[] { new Tok { Tipo = Tipo.Simbolo, Texto = "(" } }.Concat(valores[t.Partes[0]]).Concat(new[] { new Tok { Tipo = Tipo.Simbolo, Texto = ")" } })
                : new[] { t }).ToList();
            foreach (var s in sentencias)
            {
                if (s.Count > 1 && (s[0].Es("DECLARE") || s[0].Es("SET")) && EsVariable(s[1]))
                {
                    int igual = s.FindIndex(t => t.EsSimbolo("="));
                    valores[s[1].Partes[0]] = igual > 0 ? sustituir(s.Skip(igual + 1)) : Tokens("NULL");
                    continue;
                }
                resultado.Add(sustituir(s));
            }
            return resultado;
        }

        /// <summary>
        /// SELECT ... INTO #t FROM ... becomes CREATE TEMP TABLE #t AS SELECT ... FROM ...; returns the name of the
        /// temporary table (to drop first: each batch makes it anew), else null.
        /// </summary>
        private static string SeleccionarEn(List<Tok> toks)
        {
            if (!toks[0].Es("SELECT")) return null;
            int nivel = 0;
            for (int i = 1; i + 1 < toks.Count; i++)
            {
                if (toks[i].EsSimbolo("(")) nivel++;
                if (toks[i].EsSimbolo(")")) nivel--;
                if (nivel == 0 && toks[i].Es("FROM")) return null;
                if (nivel != 0 || !toks[i].Es("INTO") || toks[i + 1].Tipo != Tipo.Palabra || !toks[i + 1].Partes[0].StartsWith("#")) continue;
                var tabla = toks[i + 1];
                toks.RemoveRange(i, 2);
                toks.InsertRange(0, Tokens("CREATE TEMP TABLE"));
                toks.Insert(3, tabla);
                toks.Insert(4, Palabra("AS"));
                return "temp.[" + tabla.Partes[0] + "]";
            }
            return null;
        }

        /// <summary>
        /// UPDATE t SET t.col = ... loses the t. before the column. UPDATE x SET ... FROM ... JOIN ..., where x is an
        /// alias or a table of the FROM list (T-SQL updates that row source), becomes UPDATE table AS alias SET ...
        /// FROM (the other sources) WHERE (their ON conditions) AND (the WHERE): SQLite would join the target with
        /// its own copy and update every row.
        /// </summary>
        private static void ActualizarDesde(List<Tok> toks)
        {
            if (toks.Count < 4 || !toks[0].Es("UPDATE") || !toks[2].Es("SET")) return;
            var destino = toks[1];
            int desde = -1, donde = toks.Count, nivel = 0;
            for (int i = 3; i < toks.Count; i++)
            {
                if (toks[i].EsSimbolo("(")) nivel++;
                if (toks[i].EsSimbolo(")")) nivel--;
                if (nivel != 0) continue;
                if (desde < 0 && toks[i].Es("FROM")) desde = i;
                else if (toks[i].Es("WHERE")) { donde = i; break; }
            }
            for (int i = 3; i < (desde < 0 ? donde : desde); i++)   // SQLite takes no table or alias before a column to set
            {
                if (toks[i].EsSimbolo("(")) nivel++;
                if (toks[i].EsSimbolo(")")) nivel--;
                if (nivel == 0 && (i == 3 || toks[i - 1].EsSimbolo(",")) && toks[i].Tipo == Tipo.Palabra && toks[i].Partes.Count == 2)
                    toks[i] = Palabra(toks[i].Partes[1]);
            }
            if (desde < 0) return;
            // The FROM list's sources: where each starts (join words included), its alias and its ON.
            var fuentes = new List<int[]>();   // start, name, alias (-1), ON (-1), end
            for (int i = desde + 1; i < donde; )
            {
                int inicio = i;
                while (i < donde && (toks[i].EsSimbolo(",") || Uniones.Any(toks[i].Es))) i++;
                int nombre = i, alias = -1, on = -1;
                i = toks[i].EsSimbolo("(") ? Cierre(toks, i) + 1 : i + 1;
                if (i < donde && toks[i].Es("AS")) i++;
                if (i < donde && EsAlias(toks[i])) alias = i++;
                for (nivel = 0; i < donde; i++)
                {
                    if (toks[i].EsSimbolo("(")) nivel++;
                    if (toks[i].EsSimbolo(")")) nivel--;
                    if (nivel == 0 && toks[i].Es("ON") && on < 0) on = i;
                    else if (nivel == 0 && (toks[i].EsSimbolo(",") || Uniones.Any(toks[i].Es))) break;
                }
                fuentes.Add(new[] { inicio, nombre, alias, on, i });
            }
            string objetivo = destino.Partes[destino.Partes.Count - 1];
            int k = fuentes.FindIndex(f => f[2] >= 0 && destino.Partes.Count == 1 && toks[f[2]].Partes[0].Equals(objetivo, StringComparison.OrdinalIgnoreCase));
            if (k < 0)
                k = fuentes.FindIndex(f => toks[f[1]].Tipo == Tipo.Palabra && toks[f[1]].Partes.Last().Equals(objetivo, StringComparison.OrdinalIgnoreCase));
            if (k < 0) return;
            Func<int[], List<Tok>> condicion = f => f[3] < 0 ? new List<Tok>() : toks.GetRange(f[3] + 1, f[4] - f[3] - 1);
            var condiciones = new List<List<Tok>> { condicion(fuentes[k]) };
            var resto = new List<Tok>();
            for (int f = 0; f < fuentes.Count; f++)
            {
                if (f == k) continue;
                int inicio = fuentes[f][0], fin = fuentes[f][4];
                if (resto.Count == 0)   // the new first source: no join words, its ON goes to the WHERE
                {
                    inicio = fuentes[f][1];
                    condiciones.Add(condicion(fuentes[f]));
                    if (fuentes[f][3] >= 0) fin = fuentes[f][3];
                }
                resto.AddRange(toks.GetRange(inicio, fin - inicio));
            }
            if (donde < toks.Count) condiciones.Add(toks.GetRange(donde + 1, toks.Count - donde - 1));
            var asignaciones = toks.GetRange(3, desde - 3);
            var nueva = new List<Tok> { toks[0], toks[fuentes[k][1]] };
            if (fuentes[k][2] >= 0) { nueva.Add(Palabra("AS")); nueva.Add(toks[fuentes[k][2]]); }
            nueva.Add(toks[2]);
            nueva.AddRange(asignaciones);
            if (resto.Count > 0) { nueva.Add(Palabra("FROM")); nueva.AddRange(resto); }
            condiciones.RemoveAll(c => c.Count == 0);
            for (int c = 0; c < condiciones.Count; c++)
            {
                nueva.AddRange(Tokens(c == 0 ? "WHERE (" : "AND ("));
                nueva.AddRange(condiciones[c]);
                nueva.Add(new Tok { Tipo = Tipo.Simbolo, Texto = ")" });
            }
            toks.Clear();
            toks.AddRange(nueva);
        }

        /// <summary>
        /// DELETE x FROM ... JOIN ... [WHERE ...], where x is an alias or a table of the FROM list, becomes DELETE
        /// FROM that table WHERE rowid IN (SELECT x.rowid FROM ... JOIN ... [WHERE ...]): SQLite deletes unjoined.
        /// </summary>
        private static void BorrarDesde(List<Tok> toks)
        {
            if (toks.Count < 4 || !toks[0].Es("DELETE") || toks[1].Es("FROM") || !toks[2].Es("FROM") || toks[1].Partes.Count != 1) return;
            string objetivo = toks[1].Partes[0];
            Tok tabla = null;
            for (int i = 3; i < toks.Count && tabla == null; i++)
            {
                if (toks[i].Tipo != Tipo.Palabra || !(toks[i - 1].Es("FROM") || toks[i - 1].Es("JOIN"))) continue;
                int a = i + 1 < toks.Count && toks[i + 1].Es("AS") ? i + 2 : i + 1;
                bool alias = a < toks.Count && EsAlias(toks[a]);
                if (alias ? toks[a].Partes[0].Equals(objetivo, StringComparison.OrdinalIgnoreCase) : toks[i].Partes.Last().Equals(objetivo, StringComparison.OrdinalIgnoreCase))
                    tabla = toks[i];
            }
            if (tabla == null) return;
            var nueva = Tokens("DELETE FROM");
            nueva.Add(tabla);
            nueva.AddRange(Tokens("WHERE rowid IN ( SELECT"));
            nueva.Add(new Tok { Tipo = Tipo.Palabra, Texto = objetivo + ".rowid", Partes = new List<string> { objetivo, "rowid" } });
            nueva.AddRange(toks.Skip(2));
            nueva.Add(new Tok { Tipo = Tipo.Simbolo, Texto = ")" });
            toks.Clear();
            toks.AddRange(nueva);
        }

        /// <summary>
        /// A join nested without parentheses, JOIN a [AS x] JOIN b ON c1 ON c2 (SQL Server pairs the ONs from the
        /// inside out), becomes JOIN (a [AS x] JOIN b ON c1) ON c2, which SQLite reads.
        /// </summary>
        private static void JoinsAnidados(List<Tok> toks)
        {
            for (int i = 0; i + 2 < toks.Count; i++)
            {
                if (!toks[i].Es("JOIN") || toks[i + 1].Tipo != Tipo.Palabra) continue;
                int k = i + 2;
                if (k < toks.Count && toks[k].Es("AS")) k++;
                if (k < toks.Count && EsAlias(toks[k])) k++;
                if (k >= toks.Count || !Uniones.Any(toks[k].Es)) continue;
                int nivel = 0, pendientes = 0, m = k;
                for (; m < toks.Count && nivel >= 0; m++)
                {
                    if (toks[m].EsSimbolo("(")) nivel++;
                    if (toks[m].EsSimbolo(")")) nivel--;
                    if (nivel != 0) continue;
                    if (toks[m].Es("JOIN")) pendientes++;
                    else if (toks[m].Es("ON") && pendientes-- == 0) break;
                    else if (toks[m].Es("WHERE") || toks[m].Es("GROUP") || toks[m].Es("ORDER") || toks[m].Es("UNION")) { m = toks.Count; break; }
                }
                if (m >= toks.Count || nivel < 0) continue;
                toks.Insert(m, new Tok { Tipo = Tipo.Simbolo, Texto = ")" });
                toks.Insert(i + 1, new Tok { Tipo = Tipo.Simbolo, Texto = "(" });
            }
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

        /// <summary>
        /// A string function compared with number literals (SUBSTRING(x, 3, 2) IN (01, 03), LEFT(x, 2) = 5) compares
        /// as a number, as SQL Server converts the string to int: the call becomes cast(... as numeric).
        /// </summary>
        private static void TextoComoNumero(List<Tok> toks)
        {
            string[] texto = { "substring", "substr", "left", "right", "ltrim", "rtrim" };
            for (int i = 0; i + 1 < toks.Count; i++)
            {
                if (!texto.Any(toks[i].Es) || !toks[i + 1].EsSimbolo("(")) continue;
                int fin = Cierre(toks, i + 1), j = fin + 1;
                bool numeros = j + 1 < toks.Count && toks[j].EsSimbolo("=") && toks[j + 1].Tipo == Tipo.Numero;
                if (j + 2 < toks.Count && toks[j].Es("IN") && toks[j + 1].EsSimbolo("("))
                {
                    int cierre = Cierre(toks, j + 1);
                    numeros = cierre > j + 2 && toks.Skip(j + 2).Take(cierre - j - 2).All(t => t.Tipo == Tipo.Numero || t.EsSimbolo(","));
                }
                if (!numeros) continue;
                toks.InsertRange(fin + 1, Tokens("as numeric )"));
                toks.InsertRange(i, Tokens("cast ("));
                i += 2;
            }
        }

        private static bool Funciones_EsConocida(string nombre)
        {
            return global::EasySoft.LogicaDatos.Funciones.EsConocida(nombre);
        }

        /// <summary>
        /// TOP n (or TOP (expr)) becomes LIMIT at the end of the same SELECT. A UNION branch with its own TOP is
        /// wrapped as SELECT * FROM (branch), since SQLite orders and limits only a whole compound; the ORDER BY of
        /// the last branch stays outside the wrap, for the whole compound as in T-SQL. An ORDER BY in a branch
        /// before UNION is refused, as SQL Server refuses it.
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
                int orden = -1;
                for (; k < toks.Count; k++)
                {
                    if (toks[k].EsSimbolo("(")) nivel++;
                    if (toks[k].EsSimbolo(")") && --nivel < 0) break;
                    if (nivel == 0 && (toks[k].Es("UNION") || toks[k].Es("EXCEPT") || toks[k].Es("INTERSECT"))) break;
                    if (nivel == 0 && toks[k].Es("ORDER")) orden = k;
                }
                bool ordenado = orden >= 0;
                bool rama = (k < toks.Count && !toks[k].EsSimbolo(")")) || (i > 0 && (toks[i - 1].Es("UNION") || toks[i - 1].Es("ALL") || toks[i - 1].Es("EXCEPT")));
                bool ultima = k >= toks.Count || toks[k].EsSimbolo(")");   // the ORDER BY of a last branch orders the whole compound
                if (ordenado && !ultima) throw new InvalidOperationException("Incorrect syntax near the keyword 'UNION'.");   // as SQL Server: only the last branch orders
                if (limite == null && (!(rama && ordenado) || ultima)) continue;
                var cola = new List<Tok>();
                if (limite != null) { cola.Add(Palabra("LIMIT")); cola.AddRange(limite); }
                if (rama && (ordenado || limite != null))
                {
                    cola.Add(new Tok { Tipo = Tipo.Simbolo, Texto = ")" });
                    toks.InsertRange(ultima && ordenado ? orden : k, cola);   // the last branch's ORDER BY stays outside: it orders the whole compound, not the TOP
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
                bool funcion = i + 1 < toks.Count && toks[i + 1].EsSimbolo("(") && !(i > 0 && (toks[i - 1].Es("INTO") || toks[i - 1].Es("TABLE")));
                bool nombre = t.Tipo == Tipo.Palabra && (t.Partes.Count > 1 || t.Citado || t.Partes[0].StartsWith("#")) && !funcion;
                sb.Append(nombre ? Nombre(t.Partes, baseDatos, false) : t.Texto);
                sb.Append(' ');
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// server.database.schema.object or database..object: the database becomes the attached one (none for
        /// this instance's own), dbo goes, another schema joins the name ([pl.tbl_x]). A two-part name whose first
        /// part is no schema is alias.column and stays; schema.table.column keeps the table's name and the column.
        /// </summary>
        private static string Nombre(List<string> partes, string baseDatos, bool tabla)
        {
            int n = partes.Count;
            if (partes[n - 1] == "*" || partes[0].StartsWith("@")) return string.Join(".", partes);
            if (n == 1) return "[" + partes[0] + "]";
            if (n == 2 && !tabla && !Esquemas.Contains(partes[0], StringComparer.OrdinalIgnoreCase))
                return "[" + partes[0] + "].[" + partes[1] + "]";
            if (n == 3 && !tabla && Esquemas.Contains(partes[0], StringComparer.OrdinalIgnoreCase))
                return Nombre(partes.GetRange(0, 2), null, true) + ".[" + partes[2] + "]";   // schema.table.column
            string esquema = partes[n - 2];
            string nombre = esquema == "" || esquema.Equals("dbo", StringComparison.OrdinalIgnoreCase) ? partes[n - 1] : esquema.ToLowerInvariant() + "." + partes[n - 1];
            string bd = n >= 3 ? partes[n - 3] : "";
            bool propia = bd == "" || baseDatos == null || bd.Equals(baseDatos, StringComparison.OrdinalIgnoreCase);
            return (propia ? "" : "[" + bd + "].") + "[" + nombre + "]";
        }
    }
}
