/*
 * Gets the database ready for the Funcion library and prints some of its results to the console. A
 * first query acts as a probe: if it raises a SqlException, the script BD/Esquema.sql in the
 * executable's folder is run through Insertar to create the schema. Three tables are then emptied
 * and filled with the same fixed rows. Finally, several of the library's lookups run against those
 * rows, and each result is printed with a Spanish label.
 */
using System;
using System.Data.SqlClient;
using System.IO;

namespace Ejemplo
{
    internal static class Programa
    {
        private static void Main()
        {
            Funcion.Funcion funcion = new Funcion.Funcion();
            try
            {
                funcion.Cantidad_De_Registros_Sin_Empresa("*");
            }
            catch (SqlException)
            {
                funcion.Insertar(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BD", "Esquema.sql")));
            }
            // The DELETE statements run before the INSERTs. Because of this, every run starts from
            // the same rows in TIPOCOMPROBANTE, DETPC and CONPARAMETRO, and earlier runs don't
            // leave extra rows behind.
            funcion.Insertar("DELETE FROM TIPOCOMPROBANTE; DELETE FROM DETPC; DELETE FROM CONPARAMETRO; " +
                "INSERT INTO TIPOCOMPROBANTE VALUES (1, 101, 1, 0, 0, 1), (2, 102, 0, 0, 0, 1); " +
                "INSERT INTO DETPC VALUES (1, 1, 'CAJA1', 1, 'EPSON', 41, 12345678), (1, 1, 'CAJA1', 2, 'EPSON', 17, 12345678); " +
                "INSERT INTO CONPARAMETRO VALUES (1, '2026-01-01', '2026-12-31')");
            Console.WriteLine("DV del RUC 80012345: " + funcion.getDV("80012345"));
            Console.WriteLine("Comprobante 1 a credito: " + funcion.esCredito(1) + ", comprobante 2 a credito: " + funcion.esCredito(2));
            Console.WriteLine("Proximo numero del comprobante 1 en CAJA1: " + funcion.ultimoNumeroComprobanteMasUno(1, "CAJA1", 1));
            Console.WriteLine("Impresora del comprobante 2 en CAJA1: " + funcion.recuperarImpresora(2, "CAJA1"));
            Console.WriteLine("Mayor numero de DETPC: " + funcion.Maximo("ULTIMO", "DETPC"));
            Console.WriteLine("Periodo contable: " + funcion.Periodo_Fecha_Inicio(1) + " - " + funcion.Periodo_Fecha_Fin(1));
        }
    }
}
