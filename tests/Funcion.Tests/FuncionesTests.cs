/*
 * Unit tests for Funcion's helpers that need no database: the check digit, QR image generation,
 * colour parsing, date text formats and the Sistema path helpers.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;
using ZXing;

namespace Funcion.Tests
{
    public class FuncionesTests
    {
        private readonly Funcion funcion = new Funcion();

        [Fact]
        public void DigitoVerificadorDelRuc()
        {
            Assert.Equal("9", funcion.getDV("1234567"));
            // B is replaced by its ASCII code 66, so both inputs are checked as the same digits.
            Assert.Equal(funcion.calcular("1234566", 11), funcion.getDV("12345B"));
            Assert.Equal("0", funcion.getDV("0"));
        }

        [Fact]
        public void CodigoQrDeUnEnlace()
        {
            // generar returns PNG bytes typed object, and decoding the 1000-pixel image with ZXing
            // must give back the input text.
            byte[] png = (byte[])funcion.generar("https://ekuatia.set.gov.py/consultas?id=1");
            using (Bitmap imagen = new Bitmap(new MemoryStream(png)))
            {
                Assert.Equal(1000, imagen.Width);
                Assert.Equal("https://ekuatia.set.gov.py/consultas?id=1", new BarcodeReader().Decode(imagen).Text);
            }
        }

        [Fact]
        public void PartesDeUnColor()
        {
            // Colours are "red,green,blue" text, and each method returns one part.
            Assert.Equal(12, funcion.ColorRed("12,34,56"));
            Assert.Equal(34, funcion.ColorGreen("12,34,56"));
            Assert.Equal(56, funcion.ColorBlue("12,34,56"));
        }

        [Fact]
        public void FechasComoTexto()
        {
            Assert.Equal("25/12/2026", funcion.ddMMyyyy("2026-12-25"));
            Assert.Equal("12/25/2026", funcion.MMddyyyy("2026-12-25"));
            DateTime antes = DateTime.Now;
            // fechahora gives local time as day/month/year hour:minute:second; the window starts
            // one second before the call because seconds are truncated.
            DateTime fecha = DateTime.ParseExact(funcion.fechahora(), "d/M/yyyy H:m:s", null);
            Assert.InRange(fecha, antes.AddSeconds(-1), DateTime.Now);
        }

        [Fact]
        public void RutasDelProgramaYLaLibreria()
        {
            Sistema sistema = new Sistema();
            Assert.Equal("Funcion.dll", sistema.DLLName());
            Assert.Equal(Path.GetDirectoryName(typeof(Sistema).Assembly.Location), sistema.DLLPath());
            Assert.Equal(Path.GetFileName(typeof(FuncionesTests).Assembly.Location), sistema.AppExeName());
            Assert.EndsWith(@"\", sistema.AppPath(true));
        }
    }
}
