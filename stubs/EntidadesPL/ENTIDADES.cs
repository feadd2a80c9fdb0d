// Stand-in for the entity classes of EntidadesPL.ENTIDADES (outside library EntidadesPL), written
// from their only caller, LN_GENERAL.cs: public properties for exactly the members it uses, with the
// types it assigns. LN_GENERAL serializes lists of them to JSON.
using System;
using System.Collections.Generic;

namespace EntidadesPL.ENTIDADES
{
    public class ArticuloUbicacion
    {
        public string codigo { get; set; }
        public string descripcion { get; set; }
        public string upa { get; set; }
        public string ubicacion { get; set; }
        public string N_Etiq { get; set; }
        public string lote { get; set; }
        public int stock { get; set; }
        public bool lectura { get; set; }
        public DateTime elaboracion { get; set; }
        public DateTime caducidad { get; set; }
        public string unificadoBarra { get; set; }
    }

    public class ExtraordinariasPendientesDetalle
    {
        public string usuario { get; set; }
        public string solicitud { get; set; }
        public string producto { get; set; }
        public int cantidad { get; set; }
        public List<SolicitudDetalle> SolicitudDetalles { get; set; }
    }

    public class SolicitudDetalle
    {
        public string lote { get; set; }
        public int actual { get; set; }
        public string lote_producto { get; set; }
        public string fecha_caducidad { get; set; }
        public string fecha_elaboracion { get; set; }
        public string fecha { get; set; }
        public string codunif { get; set; }
        public int stock { get; set; }
        public string ean { get; set; }
        public string estado { get; set; }
        public string descripcion { get; set; }
        public int cantidad { get; set; }
        public string codigo { get; set; }
        public int valor_proveedor { get; set; }
        public string ub_bap { get; set; }
        public string ub_picking { get; set; }
    }

    public class UnificacionDetalle
    {
        public string lote_asignado { get; set; }
        public string fecha_caducidad { get; set; }
        public string fecha_elaboracion { get; set; }
        public int stock { get; set; }
        public int cantidad { get; set; }
    }

    public class UnificacionUbicacionesDetalle
    {
        public string usuario { get; set; }
        public bool modificar { get; set; }
        public string codigo { get; set; }
        public string ubOrigen { get; set; }
        public string ubDestino { get; set; }
        public string codunif { get; set; }
        public string ean { get; set; }
        public string descripcion { get; set; }
        public int valor_proveedor { get; set; }
        public List<UnificacionDetalle> UnificacionDetalles { get; set; }
    }
}
