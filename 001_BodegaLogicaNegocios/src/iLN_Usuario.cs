/*
 * Contract for user lookups by TOP and Where strings, and for an update that takes two strings and
 * reports a string.
 */
using System;
using System.Data;
using Bodega.LogicaNegocios.ws_bodega;

namespace Bodega.LogicaNegocios
{
    public interface iLN_Usuario
    {
        DataTable ObtenerUsuarios(string TOP, string Where);
        DataTable ObtenerUsuariosSistema(string TOP, string Where);
        String UpdateUsuarios(string nopedidos, string notraspasos);
    }
}
