// Stand-in for SQL Server: answers the TDS requests that SqlClient sends on 127.0.0.1
// and hands their SQL to one SQLite database in memory, shared by every connection while it runs.
// Usage: dotnet run --project stubs/SqlServer -- PORT
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

// The shared in-memory SQLite database lives only while some connection to it is open, and guardia
// keeps one open. Its data is lost when the process ends, unlike SQL Server, which keeps data on
// disk.
const string BaseDeDatos = "Data Source=Funcion;Mode=Memory;Cache=Shared";
using var guardia = new SqliteConnection(BaseDeDatos);
guardia.Open();
var escucha = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
escucha.Start();
Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + args[0]);
while (true)
{
    var cliente = escucha.AcceptTcpClient();
    new Thread(() => new Sesion(cliente, BaseDeDatos).Atender()) { IsBackground = true }.Start();
}

class Sesion(TcpClient cliente, string baseDeDatos)
{
    static readonly byte[] Colacion = [0x09, 0x04, 0xD0, 0x00, 0x34];
    readonly NetworkStream red = cliente.GetStream();
    readonly SqliteConnection bd = new(baseDeDatos);
    SqliteTransaction? transaccion;
    long numeroTransaccion;
    int tamanoPaquete = 4096;

    public void Atender()
    {
        using (cliente)
        using (bd)
        {
            bd.Open();
            try
            {
                while (true)
                {
                    var (tipo, datos) = Leer();
                    var respuesta = new BinaryWriter(new MemoryStream());
                    Responder(tipo, datos, respuesta);
                    Enviar(((MemoryStream)respuesta.BaseStream).ToArray());
                }
            }
            catch (EndOfStreamException) { }
            catch (IOException) { }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }
    }

    (byte, byte[]) Leer()
    {
        var datos = new MemoryStream();
        byte[] cabecera = new byte[8];
        do
        {
            red.ReadExactly(cabecera);
            byte[] parte = new byte[(cabecera[2] << 8 | cabecera[3]) - 8];
            red.ReadExactly(parte);
            datos.Write(parte);
        } while ((cabecera[1] & 1) == 0);
        return (cabecera[0], datos.ToArray());
    }

    void Enviar(byte[] datos)
    {
        int maximo = tamanoPaquete - 8;
        byte numero = 1;
        int inicio = 0;
        do
        {
            int largo = Math.Min(maximo, datos.Length - inicio);
            bool ultimo = inicio + largo == datos.Length;
            red.Write([4, (byte)(ultimo ? 1 : 0), (byte)((largo + 8) >> 8), (byte)(largo + 8), 0, 0, numero++, 0]);
            red.Write(datos, inicio, largo);
            inicio += largo;
        } while (inicio < datos.Length);
    }

    void Responder(byte tipo, byte[] datos, BinaryWriter r)
    {
        int pos = tipo is 0x01 or 0x03 or 0x0E ? BitConverter.ToInt32(datos, 0) : 0;
        switch (tipo)
        {
            case 0x12:
                r.Write([0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2]);
                break;
            // Any login is accepted without checking the user name or password it carries; SQL
            // Server would verify them.
            case 0x10:
                tamanoPaquete = BitConverter.ToInt32(datos, 8);
                CambioDeEntorno(r, 4, Texto(tamanoPaquete.ToString()), Texto("4096"));
                CambioDeEntorno(r, 7, [5, .. Colacion], [0]);
                Token(r, 0xAD, w => { w.Write([1, 0x74, 0, 0, 4]); w.Write(Texto("SQL Server")); w.Write([16, 0, 0, 0]); });
                Fin(r, 0, 0);
                break;
            case 0x01:
                Ejecutar(r, Encoding.Unicode.GetString(datos, pos, datos.Length - pos), []);
                break;
            case 0x03:
                pos += BitConverter.ToUInt16(datos, pos) == 0xFFFF ? 4 : 2 + 2 * BitConverter.ToUInt16(datos, pos);
                pos += 2;
                var valores = new List<(string, object)>();
                while (pos < datos.Length)
                    valores.Add(Parametro(datos, ref pos));
                Ejecutar(r, (string)valores[0].Item2, valores.Skip(2).ToDictionary());
                break;
            case 0x0E:
                Transaccion(r, BitConverter.ToUInt16(datos, pos));
                break;
            // An attention request is acknowledged with nothing to stop, because each request here
            // runs to its end before the next one is read; SQL Server cancels the running batch.
            case 0x06:
                Fin(r, 0x20, 0);
                break;
        }
    }

    static (string, object) Parametro(byte[] datos, ref int pos)
    {
        string nombre = Encoding.Unicode.GetString(datos, pos + 1, 2 * datos[pos]);
        pos += 1 + 2 * datos[pos] + 1;
        byte tipo = datos[pos];
        // Only nvarchar and nchar parameters are read, and any other type ends the session through
        // this exception; SQL Server accepts every parameter type.
        if (tipo is not (0xE7 or 0xEF))
            throw new NotSupportedException("Parameter type 0x" + tipo.ToString("X2"));
        pos += 10;
        int largo = BitConverter.ToUInt16(datos, pos - 2);
        object valor = largo == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(datos, pos, largo);
        pos += largo == 0xFFFF ? 0 : largo;
        return (nombre, valor);
    }

    void Transaccion(BinaryWriter r, int pedido)
    {
        byte[] descriptor = [8, .. BitConverter.GetBytes(numeroTransaccion)];
        if (pedido == 5)
        {
            transaccion = bd.BeginTransaction();
            descriptor = [8, .. BitConverter.GetBytes(++numeroTransaccion)];
            CambioDeEntorno(r, 8, descriptor, [0]);
        }
        else
        {
            if (pedido == 7)
                transaccion?.Commit();
            else
                transaccion?.Rollback();
            transaccion = null;
            CambioDeEntorno(r, (byte)(pedido == 7 ? 9 : 10), [0], descriptor);
        }
        Fin(r, 0, 0);
    }

    void Ejecutar(BinaryWriter r, string sql, Dictionary<string, object> variables)
    {
        var inicio = r.BaseStream.Position;
        try
        {
            if (Regex.IsMatch(sql, @"^\s*DECLARE\s", RegexOptions.IgnoreCase))
                sql = Guion(sql, variables);
            using var comando = Comando(sql, variables);
            using var lector = comando.ExecuteReader();
            do
            {
                if (lector.FieldCount > 0)
                    Resultado(r, lector);
            } while (lector.NextResult());
            Fin(r, lector.RecordsAffected < 0 ? 0 : 0x10, Math.Max(lector.RecordsAffected, 0));
        }
        catch (Exception e)
        {
            r.BaseStream.SetLength(inicio);
            // Every failure is sent as error 50000 with severity 16 and SQLite's own message; SQL
            // Server reports each error's real number and severity.
            Token(r, 0xAA, w =>
            {
                w.Write(50000);
                w.Write((byte)1);
                w.Write((byte)16);
                w.Write((ushort)e.Message.Length);
                w.Write(Encoding.Unicode.GetBytes(e.Message));
                w.Write(Texto("SQL Server"));
                w.Write((byte)0);
                w.Write(1);
            });
            Fin(r, 2, 0);
        }
    }

    // A T-SQL script of DECLARE, SET and a last SELECT: its variables become SQLite parameters.
    string Guion(string sql, Dictionary<string, object> variables)
    {
        string[] partes = Regex.Split(sql.Trim(), @"(?m)^(?=SET\s|SELECT\s)", RegexOptions.IgnoreCase);
        foreach (Match variable in Regex.Matches(partes[0], @"@\w+"))
            variables[variable.Value] = DBNull.Value;
        foreach (string parte in partes[1..^1])
        {
            var asignacion = Regex.Match(parte.Trim(), @"^SET\s+(@\w+)\s*=\s*(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            using var comando = Comando("SELECT " + asignacion.Groups[2].Value, variables);
            variables[asignacion.Groups[1].Value] = comando.ExecuteScalar() ?? DBNull.Value;
        }
        return partes[^1];
    }

    SqliteCommand Comando(string sql, Dictionary<string, object> variables)
    {
        var comando = bd.CreateCommand();
        // Only ISNULL is translated, and all other T-SQL reaches SQLite unchanged, so syntax that
        // SQLite lacks fails here even though SQL Server would run it.
        comando.CommandText = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
        comando.Transaction = transaccion;
        foreach (var (nombre, valor) in variables)
            comando.Parameters.AddWithValue(nombre, valor);
        return comando;
    }

    static void Resultado(BinaryWriter r, SqliteDataReader lector)
    {
        int columnas = lector.FieldCount;
        var declarados = Enumerable.Range(0, columnas).Select(lector.GetDataTypeName).ToArray();
        var filas = new List<object[]>();
        while (lector.Read())
        {
            var fila = new object[columnas];
            lector.GetValues(fila);
            filas.Add(fila);
        }
        byte[] tipos = new byte[columnas];
        for (int i = 0; i < columnas; i++)
        {
            var valores = filas.Select(f => f[i]).Where(v => v is not DBNull).ToList();
            // Column types come from the values rather than the declaration, except for a declared
            // type containing DATE. All-integer columns send 64-bit integers, other numeric
            // columns send doubles, and anything else, including an all-null column, sends text.
            // SQL Server sends the declared types.
            tipos[i] = declarados[i].Contains("DATE", StringComparison.OrdinalIgnoreCase) ? (byte)0x6F
                : valores.Count > 0 && valores.All(v => v is long) ? (byte)0x26
                : valores.Count > 0 && valores.All(v => v is long or double) ? (byte)0x6D
                : (byte)0xE7;
        }
        r.Write((byte)0x81);
        r.Write((ushort)columnas);
        for (int i = 0; i < columnas; i++)
        {
            r.Write(0);
            r.Write((ushort)1);
            r.Write(tipos[i]);
            if (tipos[i] == 0xE7)
            {
                r.Write((ushort)8000);
                r.Write(Colacion);
            }
            else
                r.Write((byte)8);
            r.Write(Texto(lector.GetName(i)));
        }
        foreach (var fila in filas)
        {
            r.Write((byte)0xD1);
            for (int i = 0; i < columnas; i++)
            {
                object valor = fila[i];
                if (tipos[i] == 0xE7)
                {
                    byte[] texto = valor is DBNull ? [] : Encoding.Unicode.GetBytes(Convert.ToString(valor, System.Globalization.CultureInfo.InvariantCulture)!);
                    r.Write(valor is DBNull ? (ushort)0xFFFF : (ushort)texto.Length);
                    r.Write(texto);
                }
                else if (valor is DBNull)
                    r.Write((byte)0);
                else
                {
                    r.Write((byte)8);
                    if (tipos[i] == 0x26)
                        r.Write((long)valor);
                    else if (tipos[i] == 0x6D)
                        r.Write(Convert.ToDouble(valor));
                    else
                    {
                        var fecha = DateTime.Parse((string)valor, System.Globalization.CultureInfo.InvariantCulture);
                        r.Write((fecha.Date - new DateTime(1900, 1, 1)).Days);
                        r.Write((int)Math.Round(fecha.TimeOfDay.TotalMilliseconds * 0.3));
                    }
                }
            }
        }
        Fin(r, 0x11, filas.Count);
    }

    static void CambioDeEntorno(BinaryWriter r, byte tipo, byte[] nuevo, byte[] anterior)
    {
        Token(r, 0xE3, w => { w.Write(tipo); w.Write(nuevo); w.Write(anterior); });
    }

    static void Token(BinaryWriter r, byte tipo, Action<BinaryWriter> cuerpo)
    {
        var contenido = new BinaryWriter(new MemoryStream());
        cuerpo(contenido);
        byte[] bytes = ((MemoryStream)contenido.BaseStream).ToArray();
        r.Write(tipo);
        r.Write((ushort)bytes.Length);
        r.Write(bytes);
    }

    static void Fin(BinaryWriter r, int estado, long filas)
    {
        r.Write((byte)0xFD);
        r.Write((ushort)estado);
        r.Write((ushort)0);
        r.Write(filas);
    }

    static byte[] Texto(string texto) => [(byte)texto.Length, .. Encoding.Unicode.GetBytes(texto)];
}
