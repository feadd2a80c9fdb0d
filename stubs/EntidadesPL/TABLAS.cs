// Stand-in for EntidadesPL.TABLAS.UBICACION_BAP (outside library EntidadesPL), written from its only
// caller, LN_GENERAL.obtenerUbicacionesBap: one BAP location row.
namespace EntidadesPL.TABLAS
{
    public class UBICACION_BAP
    {
        public int UB_ID { get; set; }
        public string NOMBRE { get; set; }
        public string ESTADO { get; set; }
    }
}
