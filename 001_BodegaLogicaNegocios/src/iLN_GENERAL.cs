/*
 * Contract for shared helpers: server time, parameter lookup, raw queries, table saving, counters
 * and guide storage, mostly based on strings and DataTables.
 */
using System;
using System.Data;

namespace Bodega.LogicaNegocios
{
    public interface iLN_GENERAL
    {
        String getParametroAccesPoint(string App, string Clave);
        DateTime FechaServer();
        DataTable EjecutarConsulta(string sql);
        String GrabarTabla(Object[] Tables);
        DataTable getContador(string nombretabla, string tipo);
        string GuardarGuia(DataTable dtGuiaDet);
    }
}
