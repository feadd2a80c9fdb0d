// Stand-in for EasySoft.Util.AccessPoint (outside library EasySoft), written from its caller
// LD_GENERAL.getParametroAccesPoint and from ADGenerico, which takes its connection from it.
// The real one reads the EasySoft configuration store; this one reads the appSettings of the
// running program's config file, key "<App>.<Clave>" (for example "PLBODEGA.BODCONPL").
using System;
using System.Configuration;

namespace EasySoft.Util
{
    public static class AccessPoint
    {
        /// <summary>
        /// Devuelve el valor del parámetro Clave de la aplicación App, leído de la clave
        /// "App.Clave" de appSettings. Lanza una excepción si la clave no existe.
        /// </summary>
        public static string GetParametro(string App, string Clave)
        {
            string nombreClave = App + "." + Clave;
            string valor = ConfigurationManager.AppSettings[nombreClave];
            if (valor == null)
            {
                throw new Exception("AccessPoint: no existe el parámetro '" + nombreClave +
                    "' en appSettings del archivo de configuración del programa.");
            }
            return valor;
        }
    }
}
