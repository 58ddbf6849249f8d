/*
 * Integration tests that run Funcion's database methods against the local server started by the BD
 * collection fixture. Each test first empties and reseeds the tables it reads through
 * Funcion.Insertar, which takes several statements in one string and returns true on success. The
 * tests then check results that can be traced by hand from those rows. Comprobantes seeds the
 * shared comprobante setup used by the grid and per-machine tests.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xunit;

namespace Funcion.Tests
{
    /// <summary>
    /// Joining the BD collection shares one server fixture, and xUnit runs the collection's tests
    /// one at a time, which these delete-and-reinsert seeds rely on.
    /// </summary>
    [Collection("BD")]
    public class BaseDeDatosTests
    {
        private readonly Funcion funcion = new Funcion();

        private void Comprobantes()
        {
            // DETPC values are company, branch, machine IP, comprobante, printer, last number and
            // timbrado, as the grid and timbrado assertions read them back; company 1 has three
            // rows on CAJA1 and company 2 has one on CAJA2.
            Assert.True(funcion.Insertar("DELETE FROM TIPOCOMPROBANTE; DELETE FROM DETPC; DELETE FROM PC; " +
                "INSERT INTO TIPOCOMPROBANTE VALUES (1, 101, 1, 0, 0, 1), (2, 102, 0, 0, 0, 1), (3, 103, 0, 1, 0, 1), (4, 104, 0, 1, 1, 0), (6, 106, 0, 1, 0, 1), (7, 107, 0, 1, 1, 0); " +
                "INSERT INTO DETPC VALUES (1, 1, 'CAJA1', 2, 'EPSON ', 40, 111), (1, 1, 'CAJA1', 7, 'PDF', 5, 777), (1, 1, 'CAJA1', 6, 'PDF', 80, 666), " +
                "(2, 1, 'CAJA2', 2, 'OKI', 9, 222); " +
                "INSERT INTO PC VALUES ('CAJA1', 1, 1), ('CAJA2', 1, 0)"));
        }

        [Fact]
        public void InsertarConfirmaLaSentencia()
        {
            Assert.True(funcion.Insertar("DELETE FROM PC; INSERT INTO PC VALUES ('CAJA9', 3, 1)"));
            // A second connection reads the row back, so the insert must already be committed when
            // Insertar returns.
            using (SqlConnection cnn = new BD.ABD().Abrir())
                Assert.Equal(3L, Convert.ToInt64(new SqlCommand("SELECT CODSUCURSAL FROM PC WHERE IP = 'CAJA9'", cnn).ExecuteScalar()));
            CultureInfo cultura = CultureInfo.CurrentCulture;
            // The same call must also succeed under the en-US culture, and the previous culture is
            // restored in finally so later tests on this thread keep it.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                Assert.True(funcion.Insertar("DELETE FROM PC"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultura;
            }
        }

        [Fact]
        public void MaximoYSiguienteCodigo()
        {
            Assert.True(funcion.Insertar("DELETE FROM CONCOMPRAS; DELETE FROM CONVENTAS; INSERT INTO CONCOMPRAS VALUES (5, 1, 10), (9, 1, 11), (7, 2, 12)"));
            // From rows with codes 5, 9 and 7, Maximo gives 9, UltimoAsiento picks code 7 for the
            // value 2 in the second column, and Validar_Tabla_Sin_Empresa returns CODASIENTO 11 of
            // code 9.
            Assert.Equal(9L, funcion.Maximo("CODCONCOMPRA", "CONCOMPRAS"));
            Assert.Equal("7", funcion.UltimoAsiento("CODCONCOMPRA", "CONCOMPRAS", "2"));
            Assert.Equal(11L, funcion.Validar_Tabla_Sin_Empresa("CODASIENTO", "CONCOMPRAS", "CODCONCOMPRA", "9"));
            using (SqlConnection cnn = new BD.ABD().Abrir())
            {
                // MaximoMas1 works on the caller's connection: 9 + 1 gives 10, and the empty
                // CONVENTAS table gives 1.
                Assert.Equal(10L, funcion.MaximoMas1("CODCONCOMPRA", "CONCOMPRAS", cnn));
                Assert.Equal(1L, funcion.MaximoMas1("CODCONVENTA", "CONVENTAS", cnn));
            }
            // Empty tables and absent codes give 0 or "0" rather than errors.
            Assert.Equal(0L, funcion.Maximo("CODCONVENTA", "CONVENTAS"));
            Assert.Equal("0", funcion.UltimoAsiento("CODCONVENTA", "CONVENTAS", "1"));
            Assert.Equal(0L, funcion.Validar_Tabla_Sin_Empresa("CODASIENTO", "CONCOMPRAS", "CODCONCOMPRA", "8"));
        }

        [Fact]
        public void DescripcionDeUnCodigo()
        {
            Assert.True(funcion.Insertar("DELETE FROM TIPOIDENTIFICACION; INSERT INTO TIPOIDENTIFICACION VALUES (1, 'CEDULA   '), (2, 'RUC')"));
            // Trailing spaces are cut by the RTRIM in the query, and an absent code yields "0".
            Assert.Equal("CEDULA", funcion.Descripcion_Tabla_sin_Empresa("DESCRIPCION", "TIPOIDENTIFICACION", "CODIDENTIFICACION", "1"));
            Assert.Equal("0", funcion.Descripcion_Tabla_sin_Empresa("DESCRIPCION", "TIPOIDENTIFICACION", "CODIDENTIFICACION", "5"));
        }

        [Fact]
        public void ListasParaSelectores()
        {
            Assert.True(funcion.Insertar("DELETE FROM TIPOIDENTIFICACION; DELETE FROM TIPOPAGODE; DELETE FROM TIPOTARJETADE; DELETE FROM PROCESADORATARJETA; DELETE FROM MOTIVOEMISION; " +
                "INSERT INTO TIPOIDENTIFICACION VALUES (1, 'CEDULA '); INSERT INTO TIPOPAGODE VALUES (1, 'EFECTIVO'); " +
                "INSERT INTO TIPOTARJETADE VALUES (1, 'VISA'); INSERT INTO PROCESADORATARJETA VALUES (1, 'BANCARD'); " +
                "INSERT INTO MOTIVOEMISION VALUES (1, 'DEVOLUCION ', 7), (2, 'DESCUENTO', 5)"));
            DataSet[] listas = { funcion.TipoIdentificacion(), funcion.TipoPagoDE(), funcion.TarjetaDE(), funcion.Procesadora() };
            string[] nombres = { "CEDULA", "EFECTIVO", "VISA", "BANCARD" };
            for (int i = 0; i < listas.Length; i++)
            {
                // Rows are sorted before comparing, so the check holds wherever the placeholder
                // row lands.
                var filas = listas[i].Tables[0].Rows.Cast<DataRow>().Select(f => f["Nombre"] + "=" + f["Codigo"]).OrderBy(f => f);
                Assert.Equal(new[] { "NO ASIGNADO=0", nombres[i] + "=1" }.OrderBy(f => f), filas);
            }
            // Three calls on one instance must each return exactly the one type-7 motive, trimmed,
            // so results must not build up across calls.
            for (int i = 0; i < 3; i++)
                Assert.Equal("DEVOLUCION", Assert.Single(((DataTable)funcion.MotivoEmision()).Rows.Cast<DataRow>())["Nombre"]);
        }

        [Fact]
        public void BuscadorDeRegistrosDeUnaEmpresa()
        {
            Comprobantes();
            const string tabla = "DETPC D JOIN TIPOCOMPROBANTE TC ON TC.CODCOMPROBANTE = D.CODCOMPROBANTE";
            // A first call without Campo1 runs before the one under test, which must still return
            // only its own rows while the shared table is reused.
            funcion.CargarBuscadorGrilla_Dig(tabla, "D.CODCOMPROBANTE", "D.ULTIMO", "D.IMPRESORA", "1", 0);
            DataTable grilla = funcion.CargarBuscadorGrilla_Dig(tabla, "D.CODCOMPROBANTE", "D.ULTIMO", "D.IMPRESORA", "1", 0, Campo1: "D.IP");
            // Each line is code, last number, trimmed printer, IP, and CAMPO5 from the joined
            // TIPOCOMPROBANTE; company 2's row is excluded by the default CODEMPRESA = 1 filter.
            Assert.Equal(new[] { "2 40 EPSON CAJA1 102", "6 80 PDF CAJA1 106", "7 5 PDF CAJA1 107" },
                grilla.Rows.Cast<DataRow>().Select(f => string.Join(" ", f["CODIGO"], f["NUMCODIGO"], f["DESCRIPCION"], f["CAMPO1"], f["CAMPO5"])).OrderBy(f => f));
            // Here EmpCodigo completes the open comparison at the end of the filter, selecting
            // company 2's single row.
            grilla = funcion.CargarBuscadorGrilla_Dig(tabla, "D.CODCOMPROBANTE", "D.ULTIMO", "D.IMPRESORA", "2", 0, "D.CODCOMPROBANTE = 2 AND CODEMPRESA =");
            Assert.Equal("OKI", Assert.Single(grilla.Rows.Cast<DataRow>())["DESCRIPCION"]);
        }

        [Fact]
        public void ConfiguracionDeComprobantesDeUnaMaquina()
        {
            Comprobantes();
            Assert.True(funcion.esCredito(1));
            Assert.False(funcion.esCredito(2));
            Assert.True(funcion.esElectronico(4));
            Assert.False(funcion.esElectronico(1));
            Assert.Equal(6, funcion.codcomprobante(3));
            Assert.Equal(2, funcion.codcomprobante(2));
            Assert.Equal("7", funcion.VerificarComprobante("4"));
            Assert.Equal("3", funcion.VerificarComprobante("3"));
            Assert.Equal(6, funcion.codcomprobante_2("CAJA1", 1));
            Assert.Equal(2, funcion.codcomprobante_2("CAJA2", 1));
            // The printer name comes back untrimmed, trailing space included.
            Assert.Equal("EPSON ", funcion.recuperarImpresora(2, "CAJA1"));
            // The arguments are branch 1, comprobante 2, CAJA2 and company 2, matching the only
            // company-2 row, whose timbrado is 222.
            Assert.Equal(222L, funcion.recuperarTimbrado("1", "2", "CAJA2", "2"));
            // Next numbers are the last number plus one: comprobante 2 on CAJA1 has 40, giving 41,
            // and 3 yields 81, matching comprobante 6 (codcomprobante(3) above), whose last number
            // is 80.
            Assert.Equal(41, funcion.ultimoNumeroComprobanteMasUno(2, "CAJA1", 1));
            Assert.Equal(81, funcion.ultimoNumeroComprobanteMasUno(3, "CAJA1", 1));
        }

        [Fact]
        public void VersionDelSistema()
        {
            Assert.True(funcion.Insertar("DELETE FROM SISTEMAS; INSERT INTO SISTEMAS VALUES (1, 'S01 ', 'CONTABILIDAD ', '2.5'), (2, 'S02', 'VENTAS', '1.0')"));
            // There are three rounds, each disposing its reader and with it the connection
            // FechaSistema opened.
            for (int i = 0; i < 3; i++)
                using (SqlDataReader lector = funcion.FechaSistema(1, 1))
                {
                    Assert.True(lector.Read());
                    Assert.Equal("S01 CONTABILIDAD 2.5", string.Join(" ", lector["NUMSISTEMAS"], lector["DESSISTEMAS"], lector["NROVERSION"]));
                    Assert.False(lector.Read());
                }
            // Two SISTEMAS rows were seeded, and the count comes back as the string "2".
            Assert.Equal("2", funcion.Cantidad_De_Registros_Sin_Empresa("CODSISTEMAS"));
        }

        [Fact]
        public void PeriodoContable()
        {
            Assert.True(funcion.Insertar("DELETE FROM CONPARAMETRO; INSERT INTO CONPARAMETRO VALUES (1, '2026-01-01', '2026-12-31'), (2, '2025-01-01', '2025-12-31')"));
            // Period bounds come back as text that DateTime.Parse reads; FechaEnPeriodo takes a
            // day/month/year string and is true only inside the period of the given code.
            Assert.Equal(new DateTime(2026, 1, 1), DateTime.Parse(funcion.Periodo_Fecha_Inicio(1)));
            Assert.Equal(new DateTime(2026, 12, 31), DateTime.Parse(funcion.Periodo_Fecha_Fin(1)));
            Assert.True(funcion.FechaEnPeriodo("15/06/2026", 1));
            Assert.False(funcion.FechaEnPeriodo("15/06/2026", 2));
        }

        [Fact]
        public void OrigenDeUnAsiento()
        {
            Assert.True(funcion.Insertar("DELETE FROM CONCOMPRAS; DELETE FROM CONVENTAS; INSERT INTO CONCOMPRAS VALUES (5, 1, 10); INSERT INTO CONVENTAS VALUES (3, 1, 20)"));
            // The results carry a leading space, and an asiento in neither table gives null.
            Assert.Equal(" Compras", funcion.AsientoDeDonde(1, 10));
            Assert.Equal(" Ventas", funcion.AsientoDeDonde(1, 20));
            Assert.Null(funcion.AsientoDeDonde(1, 30));
        }

        [Fact]
        public void IngresoDeUnUsuario()
        {
            Assert.True(funcion.Insertar("DELETE FROM USUARIO; INSERT INTO USUARIO VALUES (4, 1, 'ANA', 'clave', 2)"));
            // Readers are disposed through using, and wrong credentials give a reader with no rows
            // rather than null.
            using (SqlDataReader lector = funcion.usuario("ANA", "clave", 1))
            {
                Assert.True(lector.Read());
                Assert.Equal("4 1 ANA 2", string.Join(" ", lector["codigo"], lector["empresa"], lector["usuario"], lector["nivel"]));
            }
            using (SqlDataReader lector = funcion.usuario("ANA", "otra", 1))
                Assert.False(lector.Read());
        }
    }
}
