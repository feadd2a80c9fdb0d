/*
 * Resets a local data folder, then drives the LN_ business classes end to end. LN_GENERAL inserts
 * two users and a TRASPASOCAB/TF counter row with raw SQL, then prints the server date. LN_Usuario
 * lists picking users and sets two quota values. The counter row is read back, and LN_EASY sends a
 * one-row article table to the ws_bodega address, then asks that address for the article's POS
 * value.
 */
using System;
using System.Data;
using System.IO;
using Bodega.LogicaNegocios;

namespace Bodega.Ejemplo
{
    /// <summary>
    /// Sets up the stand-in databases, puts in a few rows and calls some jobs through the LN_* classes.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            string datos = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos-ejemplo");
            // Deleting the folder with its contents before any LN_ object is created means a rerun
            // starts without the previous run's files.
            if (Directory.Exists(datos)) Directory.Delete(datos, true);

            var general = new LN_GENERAL();
            general.ejecutarUpdate("INSERT INTO USUARIO (US_LOGIN, US_NOMBRE, US_CARGO) VALUES ('ana', 'Ana', 'PICKING')");
            general.ejecutarUpdate("INSERT INTO USUARIO (US_LOGIN, US_NOMBRE, US_CARGO) VALUES ('luis', 'Luis', 'CHOFER')");
            general.ejecutarUpdate("INSERT INTO CONTADORES VALUES ('TRASPASOCAB', 'TF', 41)");

            Console.WriteLine("Fecha del servidor: " + general.FechaServer().ToString("yyyy-MM-dd HH:mm"));

            var usuarios = new LN_Usuario();
            Console.WriteLine("Usuarios de picking:");
            foreach (DataRow fila in usuarios.ObtenerUsuariosPicking().Rows)
                Console.WriteLine("  " + fila["US_LOGIN"] + " " + fila["US_NOMBRE"]);
            // Quotas are passed as strings: 5 for orders, 3 for transfers.
            Console.WriteLine("Cupos de pedidos y traspasos: " + usuarios.UpdateUsuarios("5", "3"));

            DataTable contador = general.getContador("TRASPASOCAB", "TF");
            Console.WriteLine("Contador de traspasos TF: " + contador.Rows[0]["Contador"]);

            // A company's EASY database through its ws_bodega SOAP service (the stand-in, on 127.0.0.1).
            string ip = Bodega.Stubs.Servicios.Servidores.WsBodega();
            var easy = new LN_EASY();
            var articulos = new DataTable("tbl_articulos");
            articulos.Columns.Add("codigo");
            articulos.Columns.Add("descripcion");
            articulos.Columns.Add("valor_POS", typeof(int));
            articulos.Rows.Add("A1", "Paracetamol 500 mg", 10);
            Console.WriteLine("Articulo grabado por ws_bodega (" + ip + "): " + easy.guardarTablasWebService(new object[] { articulos }, ip));
            Console.WriteLine("Valor POS de A1 leido por ws_bodega: " + easy.valor_Pos_ArticuloRemoto("A1", ip));
        }
    }
}
