// Stand-in for EasySoft.LogicaDatos.ADGenerico, the outside data-access base class of every LD_* class.
// The original speaks to SQL Server; this one runs the same T-SQL on SQLite (Mono.Data.Sqlite): one file
// per SQL Server database, the connection's own database as main and the others attached under their names.
// The connection is the one EasySoft.Util.AccessPoint.GetParametro(App, Clave) names in the program's config,
// e.g. "Data Source=datos/Tranporte.db"; the other databases are the files beside it, one per schema script
// db/<Database>.sql, created from that script when the file is new. T-SQL is rewritten by TSql.Reescribir.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using EasySoft.Util;
using Mono.Data.Sqlite;

namespace EasySoft.LogicaDatos
{
    public class ADGenerico
    {
        private static readonly object candado = new object();
        private readonly string rutaBase;
        private SqliteConnection conexion;
        private TransaccionSql transaccion;

        public IDbCommand ComandoSelect { get; set; }
        public IDbCommand ComandoUpdate { get; set; }
        public IDbCommand ComandoInsert { get; set; }
        public IDbCommand ComandoDelete { get; set; }

        public IDbTransaction Transaccion
        {
            get { return transaccion; }
            set { transaccion = value as TransaccionSql; }
        }

        protected ADGenerico(string App, string Clave)
        {
            string cadena = AccessPoint.GetParametro(App, Clave);
            var partes = new SqliteConnectionStringBuilder(cadena);
            rutaBase = partes.DataSource;
            if (!Path.IsPathRooted(rutaBase))
                rutaBase = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, rutaBase);
        }

        /// <summary>Name of this instance's own database (the file name without extension).</summary>
        internal string BaseDatos { get { return Path.GetFileNameWithoutExtension(rutaBase); } }

        public IDbCommand CrearComando(string sql)
        {
            return CrearComando(sql, CommandType.Text);
        }

        public IDbCommand CrearComando(string sql, CommandType tipo)
        {
            return new ComandoSql { CommandText = sql, CommandType = tipo };
        }

        /// <summary>
        /// Deferred, as on SQL Server a transaction locks only what its statements touch: a PL and an EASY
        /// instance (each with the other's file attached) can both hold one open.
        /// </summary>
        public IDbTransaction CrearTransaccion()
        {
            transaccion = new TransaccionSql(Conexion().BeginTransaction(true));
            lock (conTransaccion)
            {
                QuitarTerminadas();
                conTransaccion.Add(new WeakReference(this));
            }
            return transaccion;
        }

        private static readonly List<WeakReference> conTransaccion = new List<WeakReference>();

        private static void QuitarTerminadas()
        {
            conTransaccion.RemoveAll(r => { var a = r.Target as ADGenerico; return a == null || a.TransaccionActiva() == null; });
        }

        /// <summary>
        /// The latest instance of this process with an open transaction on this one's database file, else this one.
        /// An outside component that writes to a database while its caller holds a transaction there (the guide
        /// writer LD_EASY calls) writes through it: SQLite lets one connection at a time write a file, where SQL
        /// Server locks only the rows.
        /// </summary>
        internal ADGenerico ConTransaccionAbierta()
        {
            lock (conTransaccion)
            {
                QuitarTerminadas();
                var abierta = conTransaccion.Select(r => r.Target as ADGenerico)
                    .LastOrDefault(a => a != null && string.Equals(a.rutaBase, rutaBase, StringComparison.OrdinalIgnoreCase));
                return abierta ?? this;
            }
        }

        public void Recuperar(DataTable tabla)
        {
            DataTable resultado = Ejecutar(ComandoSelect, true).Item1;
            if (resultado != null)
                tabla.Merge(resultado, false, MissingSchemaAction.Add);
        }

        public int EjecutarNoQuery(IDbCommand comando)
        {
            return Ejecutar(comando, false).Item2;
        }

        protected object EjecutarEscalar(IDbCommand comando)
        {
            DataTable resultado = Ejecutar(comando, true).Item1;
            if (resultado == null || resultado.Rows.Count == 0 || resultado.Columns.Count == 0)
                return null;
            return resultado.Rows[0][0];
        }

        /// <summary>
        /// Writes the Added, Modified and Deleted rows of the table into the table its TableName names,
        /// matching rows by the DataTable's PrimaryKey (else the table's own key), in the current
        /// transaction or on its own; AutoIncrement columns are left to the database.
        /// </summary>
        public void Grabar(DataTable tabla)
        {
            string destino = TSql.NombreTabla(tabla.TableName, BaseDatos);
            List<string> columnasDestino;
            List<string> claveDestino;
            ColumnasDe(destino, out columnasDestino, out claveDestino);
            var columnas = tabla.Columns.Cast<DataColumn>()
                .Where(c => columnasDestino.Contains(c.ColumnName, StringComparer.OrdinalIgnoreCase)).ToList();
            var clave = tabla.PrimaryKey.Length > 0
                ? tabla.PrimaryKey.ToList()
                : columnas.Where(c => claveDestino.Contains(c.ColumnName, StringComparer.OrdinalIgnoreCase)).ToList();
            foreach (DataRow fila in tabla.Rows.Cast<DataRow>().ToList())
            {
                var cmd = (SqliteCommand)Conexion().CreateCommand();
                cmd.Transaction = TransaccionActiva();
                if (fila.RowState == DataRowState.Added)
                {
                    var insertar = columnas.Where(c => !c.AutoIncrement).ToList();
                    cmd.CommandText = "INSERT INTO " + destino + " (" + string.Join(",", insertar.Select(c => "[" + c.ColumnName + "]")) +
                        ") VALUES (" + string.Join(",", insertar.Select((c, i) => "@v" + i)) + ")";
                    for (int i = 0; i < insertar.Count; i++)
                        cmd.Parameters.Add(new SqliteParameter("@v" + i, TSql.Valor(fila[insertar[i]])));
                }
                else if (fila.RowState == DataRowState.Modified || fila.RowState == DataRowState.Deleted)
                {
                    if (clave.Count == 0)
                        throw new InvalidOperationException("La tabla " + tabla.TableName + " no tiene clave primaria.");
                    string donde = string.Join(" AND ", clave.Select((c, i) => "[" + c.ColumnName + "] = @k" + i));
                    for (int i = 0; i < clave.Count; i++)
                        cmd.Parameters.Add(new SqliteParameter("@k" + i, TSql.Valor(fila[clave[i], DataRowVersion.Original])));
                    if (fila.RowState == DataRowState.Deleted)
                        cmd.CommandText = "DELETE FROM " + destino + " WHERE " + donde;
                    else
                    {
                        var cambiar = columnas.Where(c => !c.AutoIncrement).ToList();
                        cmd.CommandText = "UPDATE " + destino + " SET " +
                            string.Join(",", cambiar.Select((c, i) => "[" + c.ColumnName + "] = @v" + i)) + " WHERE " + donde;
                        for (int i = 0; i < cambiar.Count; i++)
                            cmd.Parameters.Add(new SqliteParameter("@v" + i, TSql.Valor(fila[cambiar[i]])));
                    }
                }
                else
                    continue;
                cmd.ExecuteNonQuery();
            }
            tabla.AcceptChanges();
        }

        private void ColumnasDe(string destino, out List<string> columnas, out List<string> clave)
        {
            columnas = new List<string>();
            clave = new List<string>();
            int punto = destino.LastIndexOf("].[", StringComparison.Ordinal);
            string esquema = punto > 0 ? destino.Substring(0, punto + 1) + "." : "";
            string nombre = punto > 0 ? destino.Substring(punto + 2) : destino;
            var cmd = (SqliteCommand)Conexion().CreateCommand();
            cmd.Transaction = TransaccionActiva();
            cmd.CommandText = "PRAGMA " + esquema + "table_info(" + nombre + ")";
            using (var lector = cmd.ExecuteReader())
                while (lector.Read())
                {
                    columnas.Add(lector.GetString(1));
                    if (Convert.ToInt32(lector.GetValue(5)) > 0) clave.Add(lector.GetString(1));
                }
            if (columnas.Count == 0)
                throw new InvalidOperationException("No existe la tabla " + destino + ".");
        }

        /// <summary>
        /// INSERT INTO t VALUES (...) with no column list: SQL Server leaves out t's IDENTITY column (here the
        /// INTEGER PRIMARY KEY AUTOINCREMENT one), so the statement gets the list of the other columns.
        /// </summary>
        private string SinIdentidad(string sentencia)
        {
            var m = System.Text.RegularExpressions.Regex.Match(sentencia, @"^\s*insert\s+into\s+(?:(\[[^\]]+\])\.)?(\[[^\]]+\]|\w+)\s+(?=values\b)",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (!m.Success) return sentencia;
            string esquema = m.Groups[1].Success ? m.Groups[1].Value + "." : "";
            string nombre = m.Groups[2].Value.Trim('[', ']');
            var cmd = (SqliteCommand)Conexion().CreateCommand();
            cmd.Transaction = TransaccionActiva();
            cmd.CommandText = "SELECT sql FROM " + esquema + "sqlite_master WHERE type = 'table' AND name = @n COLLATE NOCASE";
            cmd.Parameters.Add(new SqliteParameter("@n", nombre));
            if (Convert.ToString(cmd.ExecuteScalar()).IndexOf("AUTOINCREMENT", StringComparison.OrdinalIgnoreCase) < 0)
                return sentencia;
            List<string> columnas, clave;
            ColumnasDe(esquema + "[" + nombre + "]", out columnas, out clave);
            return m.Value + "(" + string.Join(",", columnas.Except(clave).Select(c => "[" + c + "]")) + ") " + sentencia.Substring(m.Length);
        }

        private SqliteTransaction TransaccionActiva()
        {
            return transaccion != null && !transaccion.Terminada ? transaccion.Interna : null;
        }

        /// <summary>
        /// Runs a command's batch on this instance's connection and transaction. Returns the first result
        /// set that has columns (when asked for) and the rows the statements changed.
        /// </summary>
        private Tuple<DataTable, int> Ejecutar(IDbCommand comando, bool conResultado)
        {
            var origen = (ComandoSql)comando;
            var parametros = origen.Parameters.Cast<IDataParameter>().ToList();
            bool mdy = TSql.LeeMdy(origen.CommandText);
            DataTable resultado = null;
            int afectadas = 0;
            foreach (string sentencia in TSql.Reescribir(origen.CommandText, origen.CommandType, BaseDatos))
            {
                DataTable tabla;
                if (Procedimientos.EsLlamada(sentencia))
                    tabla = Procedimientos.Ejecutar(this, sentencia, parametros);
                else
                {
                    var cmd = (SqliteCommand)Conexion().CreateCommand();
                    cmd.Transaction = TransaccionActiva();
                    cmd.CommandText = SinIdentidad(sentencia);
                    foreach (var p in parametros)
                    {
                        string nombre = p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName;
                        if (sentencia.IndexOf(nombre, StringComparison.OrdinalIgnoreCase) >= 0)
                            cmd.Parameters.Add(new SqliteParameter(nombre, TSql.Valor(mdy ? TSql.FechaMdy(p.Value) : p.Value)));
                    }
                    if (conResultado && resultado == null)
                    {
                        tabla = new DataTable();
                        new SqliteDataAdapter(cmd).Fill(tabla);
                    }
                    else
                    {
                        afectadas += cmd.ExecuteNonQuery();
                        continue;
                    }
                }
                if (resultado == null && tabla != null && tabla.Columns.Count > 0)
                    resultado = tabla;
            }
            return Tuple.Create(resultado, afectadas);
        }

        /// <summary>Runs one already rewritten statement on this instance (for the procedures).</summary>
        internal DataTable Consultar(string sentencia, params object[] valores)
        {
            var cmd = (SqliteCommand)Conexion().CreateCommand();
            cmd.Transaction = TransaccionActiva();
            cmd.CommandText = sentencia;
            for (int i = 0; i < valores.Length; i++)
                cmd.Parameters.Add(new SqliteParameter("@p" + i, TSql.Valor(valores[i])));
            var tabla = new DataTable();
            new SqliteDataAdapter(cmd).Fill(tabla);
            return tabla;
        }

        internal SqliteConnection Conexion()
        {
            if (conexion != null)
                return conexion;
            lock (candado)
            {
                Funciones.Registrar();
                string carpeta = Path.GetDirectoryName(rutaBase);
                Directory.CreateDirectory(carpeta);
                var cn = new SqliteConnection("Data Source=" + rutaBase + ";Version=3;Journal Mode=WAL;Default Timeout=10;");
                cn.Open();
                Preparar(cn, "main", BaseDatos);
                string esquemas = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db");
                if (Directory.Exists(esquemas))
                    foreach (string script in Directory.GetFiles(esquemas, "*.sql"))
                    {
                        string nombre = Path.GetFileNameWithoutExtension(script);
                        if (nombre.Equals(BaseDatos, StringComparison.OrdinalIgnoreCase)) continue;
                        Ejecutar(cn, "ATTACH DATABASE '" + Path.Combine(carpeta, nombre + ".db").Replace("'", "''") + "' AS [" + nombre + "]");
                        Preparar(cn, nombre, nombre);
                    }
                conexion = cn;
            }
            return conexion;
        }

        /// <summary>WAL for every file, and the schema script when the database has no tables yet.</summary>
        private static void Preparar(SqliteConnection cn, string alias, string nombre)
        {
            Ejecutar(cn, "PRAGMA busy_timeout = 10000");
            Ejecutar(cn, "PRAGMA [" + alias + "].journal_mode = WAL");
            var cmd = cn.CreateCommand();
            cmd.CommandText = "SELECT count(*) FROM [" + alias + "].sqlite_master";
            if (Convert.ToInt64(cmd.ExecuteScalar()) > 0)
                return;
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db", nombre + ".sql");
            if (!File.Exists(script))
                return;
            using (var tx = cn.BeginTransaction())
            {
                foreach (string sentencia in TSql.Esquema(File.ReadAllText(script), alias == "main" ? null : alias))
                    Ejecutar(cn, sentencia);
                tx.Commit();
            }
        }

        private static void Ejecutar(SqliteConnection cn, string sql)
        {
            var cmd = cn.CreateCommand();
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>A transaction whose Commit or Rollback, once it has ended, does nothing.</summary>
    internal sealed class TransaccionSql : IDbTransaction
    {
        internal readonly SqliteTransaction Interna;
        internal bool Terminada;

        internal TransaccionSql(SqliteTransaction interna) { Interna = interna; }

        public IDbConnection Connection { get { return Interna.Connection; } }
        public IsolationLevel IsolationLevel { get { return IsolationLevel.Serializable; } }

        public void Commit()
        {
            if (Terminada) return;
            Terminada = true;
            Interna.Commit();
        }

        public void Rollback()
        {
            if (Terminada) return;
            Terminada = true;
            Interna.Rollback();
        }

        public void Dispose() { Rollback(); }
    }

    /// <summary>
    /// The command CrearComando returns: it holds the text and the parameters (SqlParameter or any other
    /// IDataParameter) and runs on the connection of the ADGenerico that executes it.
    /// </summary>
    internal sealed class ComandoSql : IDbCommand
    {
        private readonly ColeccionParametros parametros = new ColeccionParametros();

        public string CommandText { get; set; }
        public int CommandTimeout { get; set; }
        public CommandType CommandType { get; set; }
        public IDbConnection Connection { get; set; }
        public IDataParameterCollection Parameters { get { return parametros; } }
        public IDbTransaction Transaction { get; set; }
        public UpdateRowSource UpdatedRowSource { get; set; }

        public IDbDataParameter CreateParameter() { return new SqliteParameter(); }
        public void Cancel() { }
        public void Prepare() { }
        public void Dispose() { }
        public int ExecuteNonQuery() { throw new NotSupportedException("Use ADGenerico.EjecutarNoQuery."); }
        public IDataReader ExecuteReader() { throw new NotSupportedException("Use ADGenerico.Recuperar."); }
        public IDataReader ExecuteReader(CommandBehavior behavior) { return ExecuteReader(); }
        public object ExecuteScalar() { throw new NotSupportedException("Use ADGenerico.EjecutarEscalar."); }
    }

    internal sealed class ColeccionParametros : ArrayList, IDataParameterCollection
    {
        public object this[string parameterName]
        {
            get { return this[IndexOf(parameterName)]; }
            set { this[IndexOf(parameterName)] = value; }
        }

        public bool Contains(string parameterName) { return IndexOf(parameterName) >= 0; }

        public int IndexOf(string parameterName)
        {
            for (int i = 0; i < Count; i++)
                if (string.Equals(((IDataParameter)this[i]).ParameterName, parameterName, StringComparison.OrdinalIgnoreCase))
                    return i;
            return -1;
        }

        public void RemoveAt(string parameterName) { RemoveAt(IndexOf(parameterName)); }
    }
}
