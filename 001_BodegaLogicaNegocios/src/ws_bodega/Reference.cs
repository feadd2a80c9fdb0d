namespace Bodega.LogicaNegocios.ws_bodega {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.ServiceModel;
    using System.Data;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="TraspasoVirtual", WrapperNamespace="http://localhost/ws_bodega/", IsWrapped=true)]
    public partial class TraspasoVirtualRequest {

        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://localhost/ws_bodega/", Order=0)]
        public string TOP;

        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://localhost/ws_bodega/", Order=1)]
        public string Where;

        /// <remarks/>
        public TraspasoVirtualRequest() {
        }

        public TraspasoVirtualRequest(string TOP, string Where) {
            this.TOP = TOP;
            this.Where = Where;
        }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="TraspasoVirtualResponse", WrapperNamespace="http://localhost/ws_bodega/", IsWrapped=true)]
    public partial class TraspasoVirtualResponse {

        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://localhost/ws_bodega/", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("DataTable")]
        public System.Data.DataTable[] TraspasoVirtualResult;

        /// <remarks/>
        public TraspasoVirtualResponse() {
        }

        public TraspasoVirtualResponse(System.Data.DataTable[] TraspasoVirtualResult) {
            this.TraspasoVirtualResult = TraspasoVirtualResult;
        }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ws_bodegaSoapClient : System.ServiceModel.ClientBase<ws_bodegaSoap>, ws_bodegaSoap {
        
        /// <remarks/>
        public ws_bodegaSoapClient() {
        }
        
        /// <remarks/>
        public ws_bodegaSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <remarks/>
        public ws_bodegaSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public ws_bodegaSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public ws_bodegaSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TraspasoVirtualResponse ws_bodega.ws_bodegaSoap.TraspasoVirtual(TraspasoVirtualRequest request) {
            return base.Channel.TraspasoVirtual(request);
        }
        
        public System.Data.DataTable[] TraspasoVirtual(string TOP, string Where) {
            TraspasoVirtualRequest inValue = new TraspasoVirtualRequest();
            inValue.TOP = TOP;
            inValue.Where = Where;
            TraspasoVirtualResponse retVal = ((ws_bodegaSoap)(this)).TraspasoVirtual(inValue);
            return retVal.TraspasoVirtualResult;
        }
        
        public System.Data.DataTable TraspasoCabeceraVirtual(string TOP, string Where) {
            return base.Channel.TraspasoCabeceraVirtual(TOP, Where);
        }
        
        public System.Data.DataTable TraspasoDetalleVirtual(string TOP, string Where) {
            return base.Channel.TraspasoDetalleVirtual(TOP, Where);
        }
        
        public object ModificarTraspasoVirtualKardex(System.Data.DataTable TraspasoCab, System.Data.DataTable TraspasoDet, string Tipo) {
            return base.Channel.ModificarTraspasoVirtualKardex(TraspasoCab, TraspasoDet, Tipo);
        }
        
        public object ModificarTraspasoVirtual(System.Data.DataTable TraspasoCab, System.Data.DataTable TraspasoDet) {
            return base.Channel.ModificarTraspasoVirtual(TraspasoCab, TraspasoDet);
        }

        public System.Data.DataTable sacarIART(string numeroID, string tipoDocumento)
        {
            return base.Channel.sacarIART(numeroID, tipoDocumento);
        }

        public System.Data.DataTable sacarFPRE(string numeroID, string tipoDocumento)
        {
            return base.Channel.sacarFPRE(numeroID, tipoDocumento);
        }

        public object ObtenerFecha() 
        {
            return base.Channel.ObtenerFecha();
        }
        
        public System.Data.DataTable sacarMailsOficinas(string oficina, string sucursal) {
            return base.Channel.sacarMailsOficinas(oficina, sucursal);
        }
        
        public System.Data.DataTable sacarTraspaso(string numeroID, string tipoDocumento) {
            return base.Channel.sacarTraspaso(numeroID, tipoDocumento);
        }
        
        public System.Data.DataTable getOficinas(string @where) {
            return base.Channel.getOficinas(@where);
        }
        
        public System.Data.DataTable EjecutarSQL(string sql) {
            return base.Channel.EjecutarSQL(sql);
        }
        
        public string GrabarTabla(System.Data.DataTable tabla) {
            return base.Channel.GrabarTabla(tabla);
        }
        
        public System.Data.DataTable EjecutarConsulta(string sql) {
            return base.Channel.EjecutarConsulta(sql);
        }
        
        public object ModificarTraspasoVirtualFarmaciaMatriz(System.Data.DataTable TraspasoCab, System.Data.DataTable TraspasoDet, System.Data.DataTable dtGEN_MovTraspasosDevoluciones_Cab, System.Data.DataTable dtGEN_MovTraspasosDevoluciones_Det) {
            return base.Channel.ModificarTraspasoVirtualFarmaciaMatriz(TraspasoCab, TraspasoDet, dtGEN_MovTraspasosDevoluciones_Cab, dtGEN_MovTraspasosDevoluciones_Det);
        }
        
        public object generarKardexFarmaciaMatriz(System.Data.DataTable dtCab, System.Data.DataTable dtDet, System.Data.DataTable dtParametros) {
            return base.Channel.generarKardexFarmaciaMatriz(dtCab, dtDet, dtParametros);
        }
        
        public string GrabarLOG_Easy(System.Data.DataTable dtDatosLog, string usuario, string estacionId, string Tipo, string numfact, string oficina, string sucursal, string tipoDoc, string aplicacion) {
            return base.Channel.GrabarLOG_Easy(dtDatosLog, usuario, estacionId, Tipo, numfact, oficina, sucursal, tipoDoc, aplicacion);
        }
        
        public string GrabarTablas_Easy(System.Data.DataSet tablas) {
            return base.Channel.GrabarTablas_Easy(tablas);
        }
        
        public string reservarArticulos_Easy(System.Data.DataTable dtDevolucionDet, string bodegaOrigen) {
            return base.Channel.reservarArticulos_Easy(dtDevolucionDet, bodegaOrigen);
        }
        
        public System.Data.DataTable ObtenerArticulos_Easy(string TOP, string Where) {
            return base.Channel.ObtenerArticulos_Easy(TOP, Where);
        }
        
        public string GrabarTraspasoFarmacia(System.Data.DataSet dsTablas, System.Data.DataSet dsKardex, string DatosGuia, string xmlGuiaCab, string xmlGuiaDet) {
            return base.Channel.GrabarTraspasoFarmacia(dsTablas, dsKardex, DatosGuia, xmlGuiaCab, xmlGuiaDet);
        }
        
        public System.Data.DataTable guiasm_ObtenerOficinas() {
            return base.Channel.guiasm_ObtenerOficinas();
        }
        
        public System.Data.DataTable guiasm_ObtenerSucursales(string strSucursales) {
            return base.Channel.guiasm_ObtenerSucursales(strSucursales);
        }
        
        public System.Data.DataTable guiasm_ObtenerCentroCostos(string strOficinas) {
            return base.Channel.guiasm_ObtenerCentroCostos(strOficinas);
        }
    }
}
