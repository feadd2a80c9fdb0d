// Stand-in for the SAP integration service (service reference IntegracionSAPTraspasos, ServicioConsumo.asmx) that
// LD_EASY asks for a transfer purchase order: GenerarRegistroPedidoTrasladosPedido (head-office transfers) and
// RegistroPedidoTrasladosOrdenConsumo (warehouse to pharmacy). A WCF ServiceHost on a free port of 127.0.0.1
// (Servidores.Sap() points the client endpoint "IntegracionSAPTraspasos.ServicioConsumoSoap" of the program's config
// there), answering from the request.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using Bodega.LogicaDatos.IntegracionSAPTraspasos;

namespace Bodega.Stubs.Servicios
{
    /// <summary>
    /// An order is refused with "Número de Factura Ya registrado" when its text (TA-/TF-number) was registered before,
    /// with "Stock no disponible en material M" when a position asks for more units of M than Stock holds (materials
    /// not in Stock have enough), and when it has no positions; else registered under SAP order number 45 followed by the
    /// text's digits in eight places (TF-701: 4500000701).
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class Sap : ServicioConsumoSoap
    {
        /// <summary>SAP's stock of a material (units); a material not listed has enough.</summary>
        public static readonly Dictionary<string, int> Stock = new Dictionary<string, int>();
        /// <summary>The requests received (I117Datos or I52Datos), in order.</summary>
        public static readonly List<object> Recibidos = new List<object>();
        private static readonly HashSet<string> registrados = new HashSet<string>();

        public I117Respuesta GenerarRegistroPedidoTrasladosPedido(I117Datos datos)
        {
            lock (Recibidos) Recibidos.Add(datos);
            var errores = Errores(datos.Texto, (datos.Posicion ?? new List<PosicionPedido117>()).Select(p => Tuple.Create(p.Material, p.Cantidad)));
            return new I117Respuesta { Resultado = errores.Count == 0, Mensajes = errores, Xml = errores.Count == 0 ? "<Pedido>" + Numero(datos.Texto) + "</Pedido>" : "" };
        }

        public I52Respuesta RegistroPedidoTrasladosOrdenConsumo(I52Datos datos)
        {
            lock (Recibidos) Recibidos.Add(datos);
            string texto = datos.CentroDistribucion == null ? "" : string.Join(",", datos.CentroDistribucion.Select(c => c.Texto));
            var posiciones = datos.Articulos == null || datos.Articulos.Posicion == null ? new List<PosicionPedido>() : datos.Articulos.Posicion;
            var errores = Errores(texto, posiciones.Select(p => Tuple.Create(p.Material, p.Cantidad)));
            return new I52Respuesta { Resultado = errores.Count == 0, Mensajes = errores, Numero_Pedido_SAP = errores.Count == 0 ? Numero(texto) : "" };
        }

        private static List<string> Errores(string texto, IEnumerable<Tuple<string, int>> posiciones)
        {
            var errores = new List<string>();
            var lista = posiciones.ToList();
            if (lista.Count == 0) errores.Add("El pedido no tiene posiciones");
            foreach (var p in lista)
            {
                int stock;
                if (Stock.TryGetValue(p.Item1, out stock) && p.Item2 > stock)
                    errores.Add("Stock no disponible en material " + p.Item1);
            }
            lock (registrados)
            {
                if (errores.Count == 0 && !registrados.Add(texto))
                    errores.Add("Número de Factura Ya registrado " + texto);
            }
            return errores;
        }

        private static string Numero(string texto)
        {
            return "45" + new string((texto ?? "").Where(char.IsDigit).ToArray()).PadLeft(8, '0');
        }

        private const string Contrato = "IntegracionSAPTraspasos.ServicioConsumoSoap";

        /// <summary>The address of the client endpoint of the SAP service in the program's config.</summary>
        internal static Uri Direccion()
        {
            var clientes = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
            return clientes.Endpoints.Cast<ChannelEndpointElement>().First(e => e.Contract == Contrato).Address;
        }

        /// <summary>
        /// Points that endpoint at another address: in the loaded configuration (Mono lets it change), else in the
        /// program's config file, reloading the section.
        /// </summary>
        internal static void Direccion(Uri direccion)
        {
            var cargado = ((ClientSection)ConfigurationManager.GetSection("system.serviceModel/client")).Endpoints.Cast<ChannelEndpointElement>().First(e => e.Contract == Contrato);
            if (!cargado.IsReadOnly())
            {
                cargado.Address = direccion;
                return;
            }
            var mapa = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            var config = ConfigurationManager.OpenMappedExeConfiguration(mapa, ConfigurationUserLevel.None);
            ((ClientSection)config.GetSection("system.serviceModel/client")).Endpoints.Cast<ChannelEndpointElement>().First(e => e.Contract == Contrato).Address = direccion;
            config.Save(ConfigurationSaveMode.Minimal);
            ConfigurationManager.RefreshSection("system.serviceModel/client");
        }
    }
}
