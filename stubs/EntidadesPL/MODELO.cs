// Stand-in for EntidadesPL.MODELO.ModeloGeneral (outside library EntidadesPL), written from its only
// caller, LN_GENERAL.cs: the request/response model of the handheld methods, with public properties
// for exactly the members LN_GENERAL reads or assigns, with the types it assigns.
namespace EntidadesPL.MODELO
{
    public class ModeloGeneral
    {
        public string codigoUnificadoBarra { get; set; }
        public string ubicacionBap { get; set; }
        public string articuloBap { get; set; }
        public string descripcionBap { get; set; }
        public string loteasignado { get; set; }
        public string lote { get; set; }
        public int upa { get; set; }
        public int cantidad { get; set; }
        public string caducidad { get; set; }
        public string elaboracion { get; set; }
        public string codBarra { get; set; }
        public string ubOrigen { get; set; }
        public string ubDestino { get; set; }
        public int cantidadPicking { get; set; }
        public string usuario { get; set; }
        public string idbodega { get; set; }
        public string bodega { get; set; }
    }
}
