// Stand-in for Registro_EventLog.MensajeLog (outside library Registro_EventLog), written from its
// callers in LD_EASY, LD_Traspasos.Modificar.cs and LN_EASY. The real one writes to the Windows event log;
// this one appends one line per entry (timestamp, tipo, origen, mensaje, tab-separated) to a file:
// appSettings "MensajeLog.Archivo", else Bodega.log in the program's folder. It never throws.
using System;
using System.Configuration;
using System.IO;
using System.Text;

namespace Registro_EventLog
{
    public class MensajeLog
    {
        public enum EventLogEntryType
        {
            Error,
            Warning,
            Information,
            SuccessAudit,
            FailureAudit
        }

        private static readonly object bloqueo = new object();

        /// <summary>Agrega una línea al archivo de registro. Los errores al escribir se ignoran.</summary>
        public static void Mensaje(string origen, string mensaje, EventLogEntryType tipo)
        {
            try
            {
                string linea = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + tipo + "\t" +
                    unaLinea(origen) + "\t" + unaLinea(mensaje) + Environment.NewLine;
                string archivo = rutaArchivo();
                lock (bloqueo)
                {
                    string carpeta = Path.GetDirectoryName(archivo);
                    if (!string.IsNullOrEmpty(carpeta))
                        Directory.CreateDirectory(carpeta);
                    File.AppendAllText(archivo, linea, Encoding.UTF8);
                }
            }
            catch
            {
                // Logging must never break the caller.
            }
        }

        private static string rutaArchivo()
        {
            string archivo = null;
            try
            {
                archivo = ConfigurationManager.AppSettings["MensajeLog.Archivo"];
            }
            catch
            {
                archivo = null;
            }
            if (string.IsNullOrWhiteSpace(archivo))
                archivo = "Bodega.log";
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, archivo));
        }

        // Keeps one entry on one line.
        private static string unaLinea(string texto)
        {
            return (texto ?? "").Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
        }
    }
}
