using System;
using System.Data;
using System.IO;
using EasySoft.LogicaDatos;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bodega.Tests
{
    /// <summary>Puts the test's own rows into the stand-in databases (fresh files for each test run).</summary>
    public sealed class Datos : ADGenerico
    {
        static Datos()
        {
            string carpeta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos-pruebas");
            if (Directory.Exists(carpeta)) Directory.Delete(carpeta, true);
        }

        private Datos(string clave) : base("PLBODEGA", clave) { }

        public static readonly Datos Bodega = new Datos("BODCONPL");
        public static readonly Datos Easy = new Datos("BODCONEASY");
        /// <summary>The EASY database of another company, the one the ws_bodega stand-in serves.</summary>
        public static readonly Datos EasyRemota = new Datos("BODCONEASYREMOTA");

        /// <summary>Runs each statement (T-SQL, as the code writes it).</summary>
        public Datos Ejecutar(params string[] sentencias)
        {
            foreach (string sql in sentencias)
                EjecutarNoQuery(CrearComando(sql, CommandType.Text));
            return this;
        }

        /// <summary>Empties the table and puts in the rows: columnas "a, b", each fila "(1, 'x')".</summary>
        public Datos Llenar(string tabla, string columnas, params string[] filas)
        {
            Ejecutar("DELETE FROM " + tabla);
            return filas.Length == 0 ? this : Ejecutar("INSERT INTO " + tabla + " (" + columnas + ") VALUES " + string.Join(", ", filas));
        }

        public DataTable Consulta(string sql)
        {
            ComandoSelect = CrearComando(sql, CommandType.Text);
            var tabla = new DataTable();
            Recuperar(tabla);
            return tabla;
        }

        /// <summary>A table as a caller builds it: the columns (names split by spaces) typed by the first row, the rows Added.</summary>
        public static DataTable Tabla(string nombre, string columnas, params object[][] filas)
        {
            var t = new DataTable(nombre);
            string[] nombres = columnas.Split(' ');
            for (int i = 0; i < nombres.Length; i++)
                t.Columns.Add(nombres[i], filas.Length > 0 && filas[0][i] != null ? filas[0][i].GetType() : typeof(string));
            foreach (var fila in filas) t.Rows.Add(fila);
            return t;
        }
    }
}
