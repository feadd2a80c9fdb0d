// Stand-in for the ws_bodega SOAP service of a company (http://<ip>/WS_BODEGA/ws_bodega.asmx), which
// LN_EASY and LN_Articulos call through the client in 001_BodegaLogicaNegocios/src/ws_bodega. A WCF
// ServiceHost (BasicHttpBinding) on 127.0.0.1 with the operations the code calls, run by LD_EASY on the
// stand-in EASY database of the company it serves, i.e. the connection (App, Clave) names.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Bodega.LogicaDatos;

namespace Bodega.Stubs.Servicios
{
    [ServiceContract(Namespace = "http://localhost/ws_bodega/")]
    public interface IWsBodega
    {
        [OperationContract(Action = "http://localhost/ws_bodega/EjecutarConsulta", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        DataTable EjecutarConsulta(string sql);

        [OperationContract(Action = "http://localhost/ws_bodega/GrabarTablas_Easy", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        string GrabarTablas_Easy(DataSet tablas);

        [OperationContract(Action = "http://localhost/ws_bodega/reservarArticulos_Easy", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        string reservarArticulos_Easy(DataTable dtDevolucionDet, string bodegaOrigen);
    }

    /// <summary>One instance per company database; calls are served one at a time.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class WsBodega : IWsBodega
    {
        private readonly LD_EASY easy;

        public WsBodega(string app, string clave) { easy = new LD_EASY(app, clave); }

        public DataTable EjecutarConsulta(string sql) { return easy.EjecutarSQL(sql); }

        public string GrabarTablas_Easy(DataSet tablas)
        {
            return easy.GrabarTablas(tablas.Tables.Cast<DataTable>().ToArray<object>());
        }

        public string reservarArticulos_Easy(DataTable dtDevolucionDet, string bodegaOrigen)
        {
            return easy.reservarArticulos_Easy(dtDevolucionDet, bodegaOrigen);
        }
    }

    /// <summary>Starts the stand-ins' service hosts (ws_bodega, SAP) on 127.0.0.1, once per process.</summary>
    public static class Servidores
    {
        private static readonly Dictionary<string, string> iniciados = new Dictionary<string, string>();
        private static readonly List<ServiceHost> hosts = new List<ServiceHost>();

        /// <summary>
        /// Starts (once) a ws_bodega serving the EASY database of connection (App, Clave) on a free port and
        /// returns its "ip" as the code puts it into http://{ip}/WS_BODEGA/ws_bodega.asmx: "127.0.0.1:port".
        /// </summary>
        public static string WsBodega(string app = "PLBODEGA", string clave = "BODCONEASY")
        {
            lock (hosts)
            {
                string ip;
                if (!iniciados.TryGetValue(app + "." + clave, out ip))
                {
                    ip = "127.0.0.1:" + PuertoLibre();
                    Abrir(new WsBodega(app, clave), typeof(IWsBodega), new Uri("http://" + ip + "/WS_BODEGA/ws_bodega.asmx"));
                    iniciados[app + "." + clave] = ip;
                }
                return ip;
            }
        }

        /// <summary>
        /// Starts (once) the SAP stand-in on a free port of 127.0.0.1 and points the client endpoint of the SAP
        /// service in the program's config file there (the client, new ServicioConsumoSoapClient(), reads it).
        /// </summary>
        public static void Sap()
        {
            lock (hosts)
                if (!iniciados.ContainsKey("SAP"))
                {
                    var direccion = new UriBuilder(Servicios.Sap.Direccion()) { Host = "127.0.0.1", Port = PuertoLibre() }.Uri;
                    Abrir(new Servicios.Sap(), typeof(Bodega.LogicaDatos.IntegracionSAPTraspasos.ServicioConsumoSoap), direccion);
                    Servicios.Sap.Direccion(direccion);
                    iniciados["SAP"] = direccion.ToString();
                }
        }

        private static int PuertoLibre()
        {
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto;
        }

        internal static void Abrir(object servicio, Type contrato, Uri direccion)
        {
            var host = new ServiceHost(servicio, direccion);
            var enlace = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
            enlace.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            enlace.ReaderQuotas.MaxArrayLength = int.MaxValue;
            host.AddServiceEndpoint(contrato, enlace, "");
            host.Open();
            // Mono's ServiceHost.Open leaves an ambient System.Transactions transaction on the opening thread,
            // which the SQLite connections opened later on it would enlist in (and never commit).
            System.Transactions.Transaction.Current = null;
            hosts.Add(host);   // they end with the process
        }
    }
}
