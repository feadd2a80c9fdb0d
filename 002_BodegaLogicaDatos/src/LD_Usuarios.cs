/*
 * Reads the despatch and system user tables with SELECT text built from the caller's strings, and
 * sets the order and transfer counters on USUARIO.
 */
using System;
using System.Data;
using EasySoft.LogicaDatos;

namespace Bodega.LogicaDatos
{
    /// <summary>
    /// Logica de datos para el modulo de Usuarios
    /// </summary>
    public class LD_Usuarios : ADGenerico
    {
        /// <summary>
        /// Constructor de la clase LD_Usuarios, llama a su padre
        /// </summary>
        public LD_Usuarios(string App, string Clave)
            : base(App, Clave)
        {
        }

        /// <summary>
        /// A null valor is sent as DBNull.Value.
        /// </summary>
        private static void AgregarParametro(IDbCommand comando, string nombre, object valor)
        {
            IDbDataParameter parametro = comando.CreateParameter();
            parametro.ParameterName = nombre;
            parametro.Value = valor ?? DBNull.Value;
            comando.Parameters.Add(parametro);
        }

        /// <summary>
        /// Extrae los usuarios de despacho, limitados por TOP y filtrados por Where
        /// </summary>
        public DataTable ObtenerUsuarios(string TOP, string Where)
        {
            string Sql;



            // TOP and Where are spliced in exactly as given; for example, TOP "top 10" and Where
            // "1=1" produce "select top 10 * from USER_DESPACHO (nolock)  Where 1=1". An empty TOP
            // returns all rows, an empty Where adds no filter, and a null Where throws on Equals.
            Sql = "select " + TOP + " * from USER_DESPACHO (nolock) ";
            if ((!Where.Equals("")))
                Sql = Sql + " Where " + Where;


            DataTable dtgrupo;
            dtgrupo = new DataTable("USER_DESPACHO"); ;
            ComandoSelect = CrearComando(Sql, CommandType.Text);
            Recuperar(dtgrupo);

            return dtgrupo;
        }

        public DataTable ObtenerUsuariosSistema(string TOP, string Where)
        {
            string Sql;

            // Builds the query the same way as ObtenerUsuarios, against USUARIO.
            Sql = "select " + TOP + " * from USUARIO (nolock) ";
            if ((!Where.Equals("")))
                Sql = Sql + " Where " + Where;


            DataTable dtgrupo;
            dtgrupo = new DataTable("USUARIO"); ;
            ComandoSelect = CrearComando(Sql, CommandType.Text);
            Recuperar(dtgrupo);

            return dtgrupo;
        }

        public DataTable ObtenerUsuariosPicking()
        {
            string Sql;

            // Fixed filter: only users whose US_Cargo is 'PICKING'.
            Sql = "select * from USUARIO (nolock)  Where US_Cargo='PICKING'";
            

            DataTable dtgrupo;
            dtgrupo = new DataTable("USUARIO"); ;
            ComandoSelect = CrearComando(Sql, CommandType.Text);
            Recuperar(dtgrupo);

            return dtgrupo;
        }

        public String UpdateUsuarios(string nopedidos, string notraspasos)
        {
            string Sql;



            // There is no WHERE clause, so both values are written to every USUARIO row, and
            // Resultado equals the number of rows in the table.
            Sql = "update USUARIO set nopedidos = @nopedidos , notraspasos = @notraspasos";

            ComandoSelect = CrearComando(Sql, CommandType.Text);
            AgregarParametro(ComandoSelect, "@nopedidos", nopedidos);
            AgregarParametro(ComandoSelect, "@notraspasos", notraspasos);
            int Resultado = EjecutarNoQuery(ComandoSelect);
            // Returns "OK" when any row changed; an empty table gives "se han afectado 0 filas".
            if (Resultado > 0)
                return "OK";
            else
                return "se han afectado " + Resultado.ToString() + " filas";
        }
       
    }
}
