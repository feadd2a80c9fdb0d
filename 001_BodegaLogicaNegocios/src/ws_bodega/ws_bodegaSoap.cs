namespace Bodega.LogicaNegocios.ws_bodega
{
    using System.Data;
    using System.ServiceModel;
    
    
    /// <summary>
    /// Representa al servicio con el que está conectado a un SOAP endpoint.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://localhost/ws_bodega/", ConfigurationName="ws_bodega.ws_bodegaSoap")]
    public interface ws_bodegaSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/TraspasoVirtual", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Bodega.LogicaNegocios.ws_bodega.TraspasoVirtualResponse TraspasoVirtual(Bodega.LogicaNegocios.ws_bodega.TraspasoVirtualRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/TraspasoCabeceraVirtual", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Data.DataTable TraspasoCabeceraVirtual(string TOP, string Where);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/TraspasoDetalleVirtual", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Data.DataTable TraspasoDetalleVirtual(string TOP, string Where);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/ModificarTraspasoVirtualKardex", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        object ModificarTraspasoVirtualKardex(System.Data.DataTable TraspasoCab, System.Data.DataTable TraspasoDet, string Tipo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/ModificarTraspasoVirtual", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        object ModificarTraspasoVirtual(System.Data.DataTable TraspasoCab, System.Data.DataTable TraspasoDet);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/sacarIART", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Data.DataTable sacarIART(string numeroID, string tipoDocumento);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/sacarFPRE", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Data.DataTable sacarFPRE(string numeroID, string tipoDocumento);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/ObtenerFecha", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        object ObtenerFecha();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/sacarMailsOficinas", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Data.DataTable sacarMailsOficinas(string oficina, string sucursal);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/sacarTraspaso", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Data.DataTable sacarTraspaso(string numeroID, string tipoDocumento);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/getOficinas", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Data.DataTable getOficinas(string @where);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/EjecutarSQL", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Data.DataTable EjecutarSQL(string sql);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/GrabarTabla", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GrabarTabla(System.Data.DataTable tabla);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/EjecutarConsulta", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Data.DataTable EjecutarConsulta(string sql);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/ModificarTraspasoVirtualFarmaciaMatriz", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        object ModificarTraspasoVirtualFarmaciaMatriz(System.Data.DataTable TraspasoCab, System.Data.DataTable TraspasoDet, System.Data.DataTable dtGEN_MovTraspasosDevoluciones_Cab, System.Data.DataTable dtGEN_MovTraspasosDevoluciones_Det);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/generarKardexFarmaciaMatriz", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        object generarKardexFarmaciaMatriz(System.Data.DataTable dtCab, System.Data.DataTable dtDet, System.Data.DataTable dtParametros);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/GrabarLOG_Easy", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GrabarLOG_Easy(System.Data.DataTable dtDatosLog, string usuario, string estacionId, string Tipo, string numfact, string oficina, string sucursal, string tipoDoc, string aplicacion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/GrabarTablas_Easy", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GrabarTablas_Easy(System.Data.DataSet tablas);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/reservarArticulos_Easy", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string reservarArticulos_Easy(System.Data.DataTable dtDevolucionDet, string bodegaOrigen);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/ObtenerArticulos_Easy", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Data.DataTable ObtenerArticulos_Easy(string TOP, string Where);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/GrabarTraspasoFarmacia", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GrabarTraspasoFarmacia(System.Data.DataSet dsTablas, System.Data.DataSet dsKardex, string DatosGuia, string xmlGuiaCab, string xmlGuiaDet);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/guiasm_ObtenerOficinas", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Data.DataTable guiasm_ObtenerOficinas();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/guiasm_ObtenerSucursales", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Data.DataTable guiasm_ObtenerSucursales(string strSucursales);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/ws_bodega/guiasm_ObtenerCentroCostos", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Data.DataTable guiasm_ObtenerCentroCostos(string strOficinas);
    }
}
