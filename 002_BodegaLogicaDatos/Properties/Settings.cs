namespace Bodega.LogicaDatos.Properties
{
    /// <summary>
    /// Configuracion de la capa de datos: las direcciones de los servidores que el codigo usaba fijas.
    /// Se cambian en la seccion applicationSettings del archivo de configuracion del programa.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>Servidor SQL Server de la bodega (carga masiva de lotes).</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("192.168.238.25")]
        public string ServidorSqlBodega
        {
            get { return ((string)(this["ServidorSqlBodega"])); }
        }

        /// <summary>Usuario de SQL Server para la carga masiva de lotes.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("pl")]
        public string UsuarioSqlBodega
        {
            get { return ((string)(this["UsuarioSqlBodega"])); }
        }

        /// <summary>Clave de ese usuario.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PASSWORD_PLACEHOLDER")]
        public string ClaveSqlBodega
        {
            get { return ((string)(this["ClaveSqlBodega"])); }
        }

        /// <summary>Servidor SMTP para los avisos de transferencias.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("192.168.238.87")]
        public string ServidorCorreos
        {
            get { return ((string)(this["ServidorCorreos"])); }
        }
    }
}
