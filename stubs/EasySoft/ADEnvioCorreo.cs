// Stand-in for EasySoft.LogicaDatos.ADEnvioCorreo (outside library EasySoft), written from its
// caller LD_Articulos.guardarTransferenciaKardex (LD_Articulos.Transferencias.cs), which sets servidorcorreos and
// calls EnviarCorreo(de, para, copia, asunto, cuerpo, adjunto) with "" for copia and adjunto.
// Sends with System.Net.Mail. When appSettings has "ADEnvioCorreo.CarpetaRecogida", the mail is
// written as a .eml file to that folder (SpecifiedPickupDirectory) instead of going to the server.
using System;
using System.Configuration;
using System.IO;
using System.Net.Mail;
using System.Text;

namespace EasySoft.LogicaDatos
{
    public class ADEnvioCorreo
    {
        /// <summary>Servidor SMTP (nombre o IP) al que se envían los correos.</summary>
        public string servidorcorreos;

        /// <summary>
        /// Envía un correo de texto. para y copia admiten varias direcciones separadas por ';' o ',';
        /// adjunto es la ruta de un archivo. copia y adjunto vacíos se omiten.
        /// </summary>
        public void EnviarCorreo(string de, string para, string copia, string asunto, string cuerpo, string adjunto)
        {
            using (MailMessage mensaje = new MailMessage())
            {
                mensaje.From = new MailAddress(de);
                agregarDirecciones(mensaje.To, para);
                agregarDirecciones(mensaje.CC, copia);
                mensaje.Subject = asunto ?? "";
                mensaje.Body = cuerpo ?? "";
                mensaje.SubjectEncoding = Encoding.UTF8;
                mensaje.BodyEncoding = Encoding.UTF8;
                mensaje.IsBodyHtml = false;
                if (!string.IsNullOrWhiteSpace(adjunto))
                    mensaje.Attachments.Add(new Attachment(adjunto));

                using (SmtpClient cliente = new SmtpClient())
                {
                    string carpetaRecogida = ConfigurationManager.AppSettings["ADEnvioCorreo.CarpetaRecogida"];
                    if (!string.IsNullOrWhiteSpace(carpetaRecogida))
                    {
                        // The pickup folder must be an absolute path; a relative one is taken from
                        // the program's folder.
                        string carpeta = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, carpetaRecogida));
                        Directory.CreateDirectory(carpeta);
                        cliente.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                        cliente.PickupDirectoryLocation = carpeta;
                    }
                    else
                    {
                        if (string.IsNullOrWhiteSpace(servidorcorreos))
                            throw new Exception("ADEnvioCorreo: no se indicó el servidor de correos (servidorcorreos).");
                        cliente.Host = servidorcorreos;
                        cliente.DeliveryMethod = SmtpDeliveryMethod.Network;
                    }
                    cliente.Send(mensaje);
                }
            }
        }

        private static void agregarDirecciones(MailAddressCollection destino, string direcciones)
        {
            if (string.IsNullOrWhiteSpace(direcciones))
                return;
            foreach (string direccion in direcciones.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (direccion.Trim().Length > 0)
                    destino.Add(new MailAddress(direccion.Trim()));
            }
        }
    }
}
