//------------------------------------------------------------------------------
// Referencia de servicio IntegracionSAPTraspasos (servicio de integracion con SAP):
// cliente WCF con los tipos de datos y las dos operaciones que usa LD_EASY.
// El punto final se toma del archivo de configuracion (endpoint "IntegracionSAPTraspasos.ServicioConsumoSoap").
//------------------------------------------------------------------------------

namespace Bodega.LogicaDatos.IntegracionSAPTraspasos
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract(Name = "I117Datos", Namespace = "http://tempuri.org/")]
    public partial class I117Datos
    {
        /// <summary>
        /// Members carry no DataMember Name or Order, so each property name is its XML element name
        /// and the serializer writes them in alphabetical order; renaming a property changes what
        /// the service receives.
        /// </summary>
        [DataMember] public string Sociedad { get; set; }
        [DataMember] public string OrganizacionCompras { get; set; }
        [DataMember] public string GrupoCompras { get; set; }
        [DataMember] public string ClaseDocumento { get; set; }
        [DataMember] public string CentroSuministrados { get; set; }
        [DataMember] public string CentroDistribucionItem { get; set; }
        /// <summary>
        /// The dates travel as plain strings, so their format is whatever the caller writes;
        /// nothing here checks it.
        /// </summary>
        [DataMember] public string FechaDocumento { get; set; }
        [DataMember] public string FechaContabilizacion { get; set; }
        [DataMember] public string Texto { get; set; }
        /// <summary>
        /// The lines of the request; each PosicionPedido117 carries its own centre and source and
        /// destination storage locations.
        /// </summary>
        [DataMember] public List<PosicionPedido117> Posicion { get; set; }
    }

    [DataContract(Name = "PosicionPedido117", Namespace = "http://tempuri.org/")]
    public partial class PosicionPedido117
    {
        [DataMember] public int PosicionItem { get; set; }
        [DataMember] public string Material { get; set; }
        [DataMember] public int Cantidad { get; set; }
        [DataMember] public string Centro { get; set; }
        [DataMember] public string AlmacenOrigen { get; set; }
        [DataMember] public string AlmacenDestino { get; set; }
        [DataMember] public string UnidadDeMedida { get; set; }
        [DataMember] public string Lote { get; set; }
        [DataMember] public string Motivo { get; set; }
    }

    [DataContract(Name = "I117Respuesta", Namespace = "http://tempuri.org/")]
    public partial class I117Respuesta
    {
        /// <summary>
        /// Resultado is the service's success flag, with its text messages in Mensajes and a string
        /// answer in Xml.
        /// </summary>
        [DataMember] public bool Resultado { get; set; }
        [DataMember] public List<string> Mensajes { get; set; }
        [DataMember] public string Xml { get; set; }
    }

    [DataContract(Name = "I52Datos", Namespace = "http://tempuri.org/")]
    public partial class I52Datos
    {
        /// <summary>
        /// Pairs a list of distribution centres with one order, whose header and lines sit in
        /// ArticulosPedido.
        /// </summary>
        [DataMember] public List<CentroDistribucion> CentroDistribucion { get; set; }
        [DataMember] public ArticulosPedido Articulos { get; set; }
    }

    [DataContract(Name = "CentroDistribucion", Namespace = "http://tempuri.org/")]
    public partial class CentroDistribucion
    {
        [DataMember] public string CentroDistribucionItem { get; set; }
        [DataMember] public string Texto { get; set; }
    }

    [DataContract(Name = "ArticulosPedido", Namespace = "http://tempuri.org/")]
    public partial class ArticulosPedido
    {
        [DataMember] public string ItemId { get; set; }
        [DataMember] public CabeceraPedido Cabecera { get; set; }
        [DataMember] public List<PosicionPedido> Posicion { get; set; }
    }

    [DataContract(Name = "CabeceraPedido", Namespace = "http://tempuri.org/")]
    public partial class CabeceraPedido
    {
        [DataMember] public string Sociedad { get; set; }
        [DataMember] public string OrganizacionCompras { get; set; }
        [DataMember] public string GrupoCompras { get; set; }
        [DataMember] public string ClaseDocumento { get; set; }
        [DataMember] public string CentroSuministrados { get; set; }
        [DataMember] public string FechaDocumento { get; set; }
        [DataMember] public string FechaContabilizacion { get; set; }
    }

    [DataContract(Name = "PosicionPedido", Namespace = "http://tempuri.org/")]
    public partial class PosicionPedido
    {
        /// <summary>
        /// PosicionPedido has the same members as PosicionPedido117 but a different contract name,
        /// so the two are not interchangeable on the wire.
        /// </summary>
        [DataMember] public int PosicionItem { get; set; }
        [DataMember] public string Material { get; set; }
        [DataMember] public int Cantidad { get; set; }
        [DataMember] public string Centro { get; set; }
        [DataMember] public string AlmacenOrigen { get; set; }
        [DataMember] public string AlmacenDestino { get; set; }
        [DataMember] public string UnidadDeMedida { get; set; }
        [DataMember] public string Lote { get; set; }
        [DataMember] public string Motivo { get; set; }
    }

    [DataContract(Name = "I52Respuesta", Namespace = "http://tempuri.org/")]
    public partial class I52Respuesta
    {
        [DataMember] public bool Resultado { get; set; }
        [DataMember] public List<string> Mensajes { get; set; }
        [DataMember] public string Numero_Pedido_SAP { get; set; }
    }

    /// <summary>
    /// ConfigurationName is the contract name that endpoint elements in the configuration file must
    /// use; changing it breaks the endpoint lookup.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://tempuri.org/", ConfigurationName = "IntegracionSAPTraspasos.ServicioConsumoSoap")]
    public interface ServicioConsumoSoap
    {
        /// <summary>
        /// Action is the SOAP action sent with the request; ReplyAction "*" lets the client accept
        /// a reply whatever its action.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/GenerarRegistroPedidoTrasladosPedido", ReplyAction = "*")]
        I117Respuesta GenerarRegistroPedidoTrasladosPedido(I117Datos datos);

        [System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/RegistroPedidoTrasladosOrdenConsumo", ReplyAction = "*")]
        I52Respuesta RegistroPedidoTrasladosOrdenConsumo(I52Datos datos);
    }

    public partial class ServicioConsumoSoapClient : System.ServiceModel.ClientBase<ServicioConsumoSoap>, ServicioConsumoSoap
    {
        /// <summary>
        /// With no arguments ClientBase takes its binding and address from the endpoint configured
        /// for this contract name.
        /// </summary>
        public ServicioConsumoSoapClient()
        {
        }

        public I117Respuesta GenerarRegistroPedidoTrasladosPedido(I117Datos datos)
        {
            // The call goes through the channel ClientBase creates; transport and SOAP faults come
            // back to the caller as exceptions.
            return base.Channel.GenerarRegistroPedidoTrasladosPedido(datos);
        }

        public I52Respuesta RegistroPedidoTrasladosOrdenConsumo(I52Datos datos)
        {
            // Same pass-through for the I52 request.
            return base.Channel.RegistroPedidoTrasladosOrdenConsumo(datos);
        }
    }
}
