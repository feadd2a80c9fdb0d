/*
 * Checks LN_Usuario's lookups and its bulk counter update against three seeded users, two of whom
 * also appear in USER_DESPACHO.
 */
using System.Linq;
using Bodega.LogicaNegocios;
using Xunit;

namespace Bodega.Tests
{
    public class UsuariosTests
    {
        public UsuariosTests()
        {
            Datos.Bodega.Ejecutar("DELETE FROM USUARIO", "DELETE FROM USER_DESPACHO",
                "INSERT INTO USUARIO (US_LOGIN, US_NOMBRE, US_CARGO, nopedidos, notraspasos) VALUES ('ana', 'Ana', 'PICKING', 1, 1)",
                "INSERT INTO USUARIO (US_LOGIN, US_NOMBRE, US_CARGO, nopedidos, notraspasos) VALUES ('luis', 'Luis', 'CHOFER', 1, 1)",
                "INSERT INTO USUARIO (US_LOGIN, US_NOMBRE, US_CARGO, nopedidos, notraspasos) VALUES ('eva', 'Eva', 'picking', 1, 1)",
                "INSERT INTO USER_DESPACHO (US_LOGIN, US_NOMBRE) VALUES ('ana', 'Ana')",
                "INSERT INTO USER_DESPACHO (US_LOGIN, US_NOMBRE) VALUES ('eva', 'Eva')");
        }

        [Fact]
        public void USR()
        {
            var ln = new LN_Usuario();
            Assert.Single(ln.ObtenerUsuarios("TOP 1", "").Rows);
            // "EVA" finds the login stored as eva, so the filter compares without case.
            Assert.Equal("Eva", ln.ObtenerUsuarios("", "US_LOGIN = 'EVA'").Rows[0]["US_NOMBRE"]);
            // All three USUARIO rows are returned, not only the two listed in USER_DESPACHO.
            Assert.Equal(3, ln.ObtenerUsuariosSistema("", "").Rows.Count);
            // The cargo compares without case, as on SQL Server.
            Assert.Equal(new[] { "ana", "eva" }, ln.ObtenerUsuariosPicking().Rows.Cast<System.Data.DataRow>().Select(r => (string)r["US_LOGIN"]).OrderBy(x => x));
            // Both counts are passed as text and written to every user row.
            Assert.Equal("OK", ln.UpdateUsuarios("4", "7"));
            var usuarios = Datos.Bodega.Consulta("SELECT nopedidos, notraspasos FROM USUARIO");
            Assert.All(usuarios.Rows.Cast<System.Data.DataRow>(), r => Assert.Equal(new object[] { 4, 7 }, new[] { r[0], r[1] }));
        }

        [Fact]
        public void UpdateUsuariosSinFilasDiceCuantas()
        {
            Datos.Bodega.Ejecutar("DELETE FROM USUARIO");
            // With no rows to change, the method reports the affected count instead of OK.
            Assert.Equal("se han afectado 0 filas", new LN_Usuario().UpdateUsuarios("1", "1"));
        }
    }
}
