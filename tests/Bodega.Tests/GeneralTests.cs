/*
 * Checks LN_GENERAL's generic SQL, saving and server-time helpers, plus a few LN_Articulos and
 * LN_EASY calls, against the PLBODEGA database. Each test starts from CONTADORES reset to two
 * known counters. Saves go one of two ways: through GrabarTabla with keyed DataTables, or through
 * ln_procesos.TablasProcedure_List, whose XML strings and table descriptors
 * modificar_procedimiento merges. The failure tests expect that one bad table undoes the whole
 * batch and that errors come back as values, not exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Bodega.LogicaDatos;
using Bodega.LogicaNegocios;
using Xunit;

namespace Bodega.Tests
{
    public class GeneralTests
    {
        public GeneralTests()
        {
            // Resets TRASPASOCAB/TF to 41 and PEDIDO_CAB/PE to 7, so every count and value below
            // starts from known numbers.
            Datos.Bodega.Ejecutar("DELETE FROM CONTADORES",
                "INSERT INTO CONTADORES VALUES ('TRASPASOCAB', 'TF', 41)",
                "INSERT INTO CONTADORES VALUES ('PEDIDO_CAB', 'PE', 7)");
        }

        /// <summary>
        /// Returns an empty table shaped like CONTADORES, keyed on NombreTabla and Tipo.
        /// </summary>
        private static DataTable Contadores()
        {
            var t = new DataTable("CONTADORES");
            t.Columns.Add("NombreTabla", typeof(string));
            t.Columns.Add("Tipo", typeof(string));
            t.Columns.Add("Contador", typeof(long));
            t.PrimaryKey = new[] { t.Columns[0], t.Columns[1] };
            return t;
        }

        [Fact(DisplayName = "GEN-SQL")]
        public void GEN_SQL()
        {
            var gen = new LN_GENERAL();
            Assert.Equal(2, gen.EjecutarConsulta("select * from contadores with(nolock)").Rows.Count);
            // The update raises 41 to 42, which the next line reads back.
            Assert.True(gen.ejecutarUpdate("update CONTADORES set Contador = Contador + 1 where NombreTabla = 'TRASPASOCAB'"));
            Assert.Equal(42L, Convert.ToInt64(gen.EjecutarConsultaTimeout("select top 1 Contador from dbo.CONTADORES (nolock) where Tipo = 'TF'").Rows[0][0]));
            Assert.Equal(7L, Convert.ToInt64(gen.getContador("PEDIDO_CAB", "PE").Rows[0]["Contador"]));

            // GrabarTabla writes new and changed rows by the table's name and key.
            var t = gen.getContador("PEDIDO_CAB", "PE");
            // Changing 7 to 8 and adding a third counter leaves 3 rows after the save.
            t.PrimaryKey = new[] { t.Columns["NombreTabla"], t.Columns["Tipo"] };
            t.Rows[0]["Contador"] = 8;
            t.Rows.Add("DEVOLUCION_CAB", "TR", 1);
            Assert.Equal("OK", gen.GrabarTabla(new object[] { t }));
            Assert.Equal(3, gen.EjecutarConsulta("select * from CONTADORES").Rows.Count);
            Assert.Equal(8L, Convert.ToInt64(gen.getContador("PEDIDO_CAB", "PE").Rows[0]["Contador"]));

            // modificar_procedimiento merges the XML that ln_procesos builds through LG_modificarTabla.
            var c = Contadores();
            c.Rows.Add("TRASPASOCAB", "TF", 42);
            // AcceptChanges makes the row Unchanged, so setting 50 marks it Modified and the merge
            // updates it instead of inserting it. The ORDEN_CONSUMO row stays Added.
            c.AcceptChanges();
            c.Rows[0]["Contador"] = 50;
            c.Rows.Add("ORDEN_CONSUMO", "OC", 3);
            var ds = new DataSet();
            ds.Tables.Add(c);
            object[] listas = ln_procesos.TablasProcedure_List(ds);
            Assert.Equal("OK", gen.modificar_procedimiento((List<string>)listas[0], (List<string>)listas[1]));
            Assert.Equal(50L, Convert.ToInt64(gen.getContador("TRASPASOCAB", "TF").Rows[0]["Contador"]));
            Assert.Equal(3L, Convert.ToInt64(gen.getContador("ORDEN_CONSUMO", "OC").Rows[0]["Contador"]));

            var art = new LN_Articulos();
            // The merge added one row to the three, which gives 4.
            Assert.Equal(4, art.ejecutarConsulta("select * from CONTADORES").Rows.Count);
            var estructuras = art.obtenerEstructuraTablas(new[] { "CONTADORES", "dbo.USUARIO" });
            // Structure tables come back with columns but no rows. A schema-prefixed name keeps
            // the prefix as its table name.
            Assert.Equal(0, estructuras.Tables["CONTADORES"].Rows.Count);
            Assert.Contains("US_LOGIN", estructuras.Tables["dbo.USUARIO"].Columns.Cast<DataColumn>().Select(x => x.ColumnName));
            var estructura = art.obtenerEstructuraTabla("CONTADORES");
            Assert.Equal("CONTADORES", estructura.TableName);
            Assert.Equal(3, estructura.Columns.Count);
            // A row deleted from the dataset is deleted from the table.
            var borrar = Contadores();
            borrar.Rows.Add("ORDEN_CONSUMO", "OC", 3);
            // AcceptChanges comes first so that Delete marks the row Deleted. Without it, Delete
            // would simply drop an Added row and nothing would reach the database.
            borrar.AcceptChanges();
            borrar.Rows[0].Delete();
            ds = new DataSet();
            ds.Tables.Add(borrar);
            listas = ln_procesos.TablasProcedure_List(ds);
            Assert.Equal("OK", gen.modificar_procedimiento((List<string>)listas[0], (List<string>)listas[1]));
            Assert.Empty(gen.getContador("ORDEN_CONSUMO", "OC").Rows);
        }

        [Fact]
        public void ErroresDelSqlGenerico()
        {
            var gen = new LN_GENERAL();
            // Failures come back as an empty table, false, or a table with no columns, not as
            // exceptions.
            Assert.Equal(0, gen.EjecutarConsulta("select * from NO_EXISTE").Columns.Count);
            Assert.False(gen.ejecutarUpdate("update NO_EXISTE set x = 1"));
            Assert.Equal(0, new LN_Articulos().obtenerEstructuraTabla("NO_EXISTE").Columns.Count);
            // A failed save rolls the whole transaction back.
            var t = Contadores();
            t.Rows.Add("NUEVO", "N", 1);
            var otra = new DataTable("NO_EXISTE");
            otra.Columns.Add("x");
            otra.Rows.Add("1");
            // The NUEVO counter is not kept, because the missing table fails the same transaction.
            Assert.NotEqual("OK", gen.GrabarTabla(new object[] { t, otra }));
            Assert.Equal(0, gen.getContador("NUEVO", "N").Rows.Count);
        }

        [Fact]
        public void ModificarProcedimientoDevuelveElErrorYDeshace()
        {
            var c = Contadores();
            c.Rows.Add("TRASPASOCAB", "TF", 42);
            c.AcceptChanges();
            c.Rows[0]["Contador"] = 99;
            var ds = new DataSet();
            ds.Tables.Add(c);
            object[] listas = ln_procesos.TablasProcedure_List(ds);
            var xml = (List<string>)listas[0];
            var tablas = (List<string>)listas[1];
            // Appends a hand-built XML and descriptor, in the format TablasProcedure_List
            // produces, for a table that does not exist. The counter stays at 41, so the valid
            // change to 99 was undone too.
            xml.Add("<DocumentElement><row><x>1</x><rowstate>Added</rowstate></row></DocumentElement>");
            tablas.Add("NO_EXISTE-[TABLA]-x int ,rowstate varchar(MAX) -[WHERE]-@tblorg.x = @tbltmp.x -[SET]-");
            var gen = new LN_GENERAL();
            Assert.NotEqual("OK", gen.modificar_procedimiento(xml, tablas));
            Assert.Equal(41L, Convert.ToInt64(gen.getContador("TRASPASOCAB", "TF").Rows[0]["Contador"]));
        }

        [Fact(DisplayName = "GEN-SERVER")]
        public void GEN_SERVER()
        {
            var gen = new LN_GENERAL();
            Assert.InRange(gen.FechaServer(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.InRange(gen.ObtenerFecha(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.InRange(new LN_Articulos().fechaActualServidor25(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            // A known pair gives its connection string. An unknown pair gives text that still
            // contains both values joined by a dot.
            Assert.Equal("Data Source=datos-pruebas/Tranporte.db", gen.getParametroAccesPoint("PLBODEGA", "BODCONPL"));
            Assert.Contains("NO.EXISTE", gen.getParametroAccesPoint("NO", "EXISTE"));

            string carpeta = Path.Combine(Path.GetTempPath(), "bodega-archivos-" + Guid.NewGuid().ToString("N"));
            var easy = new LN_EASY();
            // A missing folder gives null. The write that follows succeeds without the test
            // creating the folder, so this call leaves the folder in place.
            Assert.Null(easy.archivossistemas(carpeta));
            File.WriteAllText(Path.Combine(carpeta, "guia.pdf"), "x");
            File.SetLastWriteTime(Path.Combine(carpeta, "guia.pdf"), new DateTime(2024, 3, 5, 10, 11, 12));
            // The listing shows the file name and last write time with the seconds as 00: 10:11:12
            // is listed as 10:11:00.
            Assert.Equal("guia.pdf|2024/03/05 10:11:00", easy.archivossistemas(carpeta));
            Directory.Delete(carpeta, true);
        }
    }
}
