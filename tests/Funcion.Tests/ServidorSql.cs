/*
 * Collection fixture for the BD tests: it starts a stub SQL server process on the port from the
 * "BD" connection string and waits until the process accepts TCP connections. It then loads the
 * schema script through Funcion.Insertar and kills the process on Dispose.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Funcion.Tests
{
    public sealed class ServidorSql : IDisposable
    {
        private readonly Process servidor;

        public ServidorSql()
        {
            DirectoryInfo salida = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            // The repository root is five folders above the output folder, whose parent name picks
            // the matching stub build.
            string raiz = salida.Parent.Parent.Parent.Parent.Parent.FullName;
            string puerto = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["BD"].ConnectionString).DataSource.Split(',')[1];
            string dll = Path.Combine(raiz, "stubs", "SqlServer", "bin", salida.Parent.Name, "net10.0", "SqlServer.dll");
            servidor = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + puerto) { UseShellExecute = false });
            // Up to 100 failed connects are retried 200 ms apart, and the filter then lets the
            // next failure escape and fail the fixture.
            for (int intento = 0; ; intento++)
            {
                try
                {
                    new TcpClient("127.0.0.1", int.Parse(puerto)).Close();
                    break;
                }
                catch (SocketException) when (intento < 100)
                {
                    Thread.Sleep(200);
                }
            }
            Assert.True(new Funcion().Insertar(File.ReadAllText(Path.Combine(salida.FullName, "BD", "Esquema.sql"))));
        }

        public void Dispose()
        {
            servidor.Kill();
        }
    }

    [CollectionDefinition("BD")]
    public class ColeccionBD : ICollectionFixture<ServidorSql>
    {
    }
}
