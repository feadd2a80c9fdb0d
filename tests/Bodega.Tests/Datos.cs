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

        /// <summary>Runs each statement (T-SQL, as the code writes it).</summary>
        public Datos Ejecutar(params string[] sentencias)
        {
            foreach (string sql in sentencias)
                EjecutarNoQuery(CrearComando(sql, CommandType.Text));
            return this;
        }

        public DataTable Consulta(string sql)
        {
            ComandoSelect = CrearComando(sql, CommandType.Text);
            var tabla = new DataTable();
            Recuperar(tabla);
            return tabla;
        }
    }
}
