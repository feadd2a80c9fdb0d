/*
 * Business-layer facade for user data: each method passes its arguments unchanged to one shared
 * LD_Usuarios instance and returns that call's result.
 */
using Bodega.LogicaNegocios.ws_bodega;
using System.Data;
using Bodega.LogicaDatos;
using System.Windows;
using Newtonsoft.Json.Linq;
using System.Net.Mail;
using Bodega.LogicaDatos.Properties;



namespace Bodega.LogicaNegocios
{
    public class LN_Usuario : iLN_Usuario
    {
        /// <summary>
        /// Created once per LN_Usuario with two fixed string arguments, and shared by all its
        /// methods.
        /// </summary>
        private LD_Usuarios objUsu = new LD_Usuarios("PLBODEGA", "BODCONPL");

        public DataTable ObtenerUsuarios(string TOP, string Where)
        {
            return objUsu.ObtenerUsuarios(TOP, Where);
        }

        public DataTable ObtenerUsuariosSistema(string TOP, string Where)
        {
            return objUsu.ObtenerUsuariosSistema(TOP, Where);
        }

        /// <summary>
        /// iLN_Usuario does not declare this method, so callers can reach it only through the
        /// concrete class.
        /// </summary>
        public DataTable ObtenerUsuariosPicking()
        {
            return objUsu.ObtenerUsuariosPicking();
        }
  
        //Sección de update
        public string UpdateUsuarios(string nopedidos, string notraspasos)
        {
           return objUsu.UpdateUsuarios(nopedidos, notraspasos);
        }

    }
}
