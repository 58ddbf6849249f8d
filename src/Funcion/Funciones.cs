/*
 * Queries SQL Server for form lookups (a configurable search grid, single descriptions, timbrado
 * numbers, system data and small Nombre/Codigo lists) and computes a modulus-11 check digit
 * without the database. The methods share instance fields (ser, cnn, sql, da, ds, dr, cmd and the
 * grid's dt), so each call overwrites what the last one left. Some methods assign a new ABD to
 * ser, while others reuse the one it already holds. Connections come from ABD.Abrir and go back
 * through Cerrar, except in FechaSistema, where closing the returned reader is what closes the
 * connection.
 */
using BD;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace Funcion
{
    public partial class Funcion
    {
        /// <summary>
        /// Builds a SELECT from caller-supplied SQL fragments: CODIGO, NUMCODIGO, trimmed
        /// DESCRIPCION, optional CAMPO1 to CAMPO4, and always TC.NUMTIPOCOMPRO as CAMPO5, so
        /// nombre_tabla must include a source aliased TC. It fills the shared dt, so every call
        /// returns the same table instance.
        /// </summary>
        public DataTable CargarBuscadorGrilla_Dig(string nombre_tabla, string nombre_codigo, string nombre_numcodigo, string nombre_descripcion, string EmpCodigo, int Orden, string sentencia_where = "", string groupby = "", string having = "", string ordenby = "", string Campo1 = "", string Campo2 = "", string Campo3 = "", string Campo4 = "")
        {
            try
            {
                // Only rows are cleared, so columns from earlier calls stay, and Fill adds any new
                // alias such as CAMPO1 to the schema.
                dt.Rows.Clear();
                ser = new ABD();
                cnn = ser.Abrir();
                sql = "";
                sql = "SELECT "+ nombre_codigo + " AS CODIGO, "+ nombre_numcodigo + " AS NUMCODIGO,  RTRIM(" + nombre_descripcion + ") " +
                    "AS DESCRIPCION";
                
                if ((Campo1.Trim()) != "") sql = (sql + ", " + Campo1.Trim() + " AS CAMPO1 ");
                if ((Campo2.Trim()) != "") sql = (sql + ", " + Campo2.Trim() + " AS CAMPO2 ");
                if ((Campo3.Trim()) != "") sql = (sql + ", " + Campo3.Trim() + " AS CAMPO3 ");
                if ((Campo4.Trim()) != "") sql = (sql + ", " + Campo4.Trim() + " AS CAMPO4 ");

                sql += ", TC.NUMTIPOCOMPRO AS CAMPO5 ";

                sql = (sql + " FROM " + nombre_tabla + " ");

                // A non-empty sentencia_where must end in an open comparison, because EmpCodigo is
                // appended after it: "D.CODCOMPROBANTE = 2 AND CODEMPRESA =" with "2" filters
                // company 2.
                if ((sentencia_where.Trim()) == "")
                    sql = (sql + " WHERE CODEMPRESA =" + EmpCodigo + " ");
                else
                {
	                sql = (sql + " WHERE " + sentencia_where + " " + EmpCodigo + " ");
                }
                    

                if ((groupby.Trim()) != "")
                    sql = (sql + " GROUP BY " + groupby);
                if ((having.Trim()) != "")
                    sql = (sql + " HAVING " + having);
                if ((ordenby.Trim()) != "")
                    sql = (sql + " ORDER BY " + ordenby);
                da = new SqlDataAdapter(sql, cnn);
                da.SelectCommand.CommandTimeout = 100000000;                
                da.Fill(dt);
                return dt;


            }
            catch (Exception ex)
            {

                Interaction.MsgBox(ex.ToString());
            }
            finally
            {
                ser.Cerrar(ref cnn);
            }
            // Reached only after a failure, whose exception text has already been shown.
            return null;
        }

        /// <summary>
        /// Returns the trimmed nombre_campo of the first row whose campo_buscado equals
        /// variable_ingresada, or "0" when no row matches or reading fails; only the value travels
        /// as a parameter.
        /// </summary>
        public string Descripcion_Tabla_sin_Empresa(string nombre_campo, string nombre_tabla, string campo_buscado, string variable_ingresada)
        {
            ser = new ABD();
            cnn = ser.Abrir();
            sql = "";
            sql = "SELECT RTRIM(" + nombre_campo + ") AS DESCRIPCION FROM " + nombre_tabla + " WHERE " + campo_buscado + " = @valor";
            try
            {
                cmd = new SqlCommand(sql, cnn);
                // Null is sent as an empty string so the parameter always carries a value.
                cmd.Parameters.AddWithValue("@valor", variable_ingresada ?? "");
                dr = cmd.ExecuteReader();
                try
                {
                    // The first row returns at once; with no rows, control falls through to the
                    // final "0".
                    while (dr.Read())
                    {
                        return Convert.ToString(dr["DESCRIPCION"]);
                    }
                }
                catch (Exception ex)
                {
                    return "0";
                }
                finally
                {
                    dr.Close();
                    ser.Cerrar(ref cnn);
                }

            }
            catch (Exception ex)
            {

                Interaction.MsgBox(ex.ToString());

            }
            finally { ser.Cerrar(ref cnn); }
            return "0";
        }

        /// <summary>
        /// Builds the identification types as Nombre/Codigo plus a "NO ASIGNADO" row with code 0,
        /// in one table of a new DataSet. It does not create ser, so ser must already hold an ABD.
        /// </summary>
        public DataSet TipoIdentificacion()
        {

            DataTable dt = new DataTable("Table");
            cnn = ser.Abrir();
            sql = "";
            sql = "select rtrim(DESCRIPCION) as Nombre, CODIDENTIFICACION as Codigo from TIPOIDENTIFICACION  ORDER BY CODIGO";
            da = new SqlDataAdapter(sql, cnn);
            ds = new DataSet();
            da.Fill(dt);
            DataRow fila = dt.NewRow();
            fila["Nombre"] = "NO ASIGNADO";
            fila["Codigo"] = "0";
            dt.Rows.Add(fila);
            // Sorting the view and copying it with ToTable moves the placeholder into code order,
            // and that sorted copy is what the DataSet receives.
            dt.DefaultView.Sort = "Codigo";
            dt = dt.DefaultView.ToTable();
            ds.Tables.Add(dt.Copy());
            ser.Cerrar(ref cnn);
            return ds;

        }

        public string getDV(string RUC)
        {
            return calcular(RUC, 11);
        }

        /// <summary>
        /// Non-digits are replaced by the ASCII code of their upper-case form ("B" becomes 66),
        /// then digits are weighted from the right by 2 up to basemax, wrapping back to 2. For
        /// "1234567": 7·2+6·3+5·4+4·5+3·6+2·7+1·8 = 112, 112 mod 11 = 2, so the result is 11 − 2 =
        /// "9"; remainders 0 and 1 give "0".
        /// </summary>
        public string calcular(string numero, int basemax)
        {
            long k;
            string numeroAux = default;
            string caracter;
            long codigo;
            long total;
            long modulo;
            for (int i = 1; i <= Strings.Len(numero); i++)
            {
                caracter = Strings.Mid(numero, i, 1);
                k = Strings.Asc(Strings.UCase(caracter));
                if ((k < 48L) | (k > 57L))
                {
                    numeroAux += Conversions.ToString(k);
                }
                else
                {
                    numeroAux += caracter;
                }
            }
            codigo = 2;
            total = 0;
            for (int i = Strings.Len(numeroAux); i >= 1; i--)
            {
                if (codigo > basemax)
                    codigo = 2;
                total += (long)Conversion.Val(Strings.Mid(numeroAux, i, 1)) * codigo;
                codigo++;
            }
            modulo = total % 11;
            if (modulo > 1)
            {
                return Conversions.ToString(11 - modulo);
            }
            else
            {
                return "0";
            }
        }

        /// <summary>
        /// Opens its own connection and returns the reader over the SISTEMAS row for
        /// Codigo_De_Sistemas; with CommandBehavior.CloseConnection, the connection closes only
        /// when the caller closes or disposes the reader.
        /// </summary>
        public SqlDataReader FechaSistema(long Codigo_De_Sistemas, long CODEMPRESA)
        {
            var cmdfecha = new SqlCommand();
            var cnnfecha = new SqlConnection();
            ser.Abrir(ref cnnfecha);
            try
            {
                sql = "";
                // The date columns lie inside a SQL block comment, so only number, name and
                // version are selected.
                sql = "SELECT RTRIM(S.NUMSISTEMAS) AS NUMSISTEMAS, RTRIM(S.DESSISTEMAS) AS DESSISTEMAS, S.VERSION AS NROVERSION /*,  " + " CONVERT(DATE,S.FECHAACTUALIZACION,103) AS FECHA, CONVERT(DATETIME,S.FECHAACTUALIZACION,103) AS HORA,  S.FECHAACTUALIZACION*/  " + " FROM SISTEMAS S" + " WHERE " + " S.CODSISTEMAS = " + Conversions.ToString(Codigo_De_Sistemas) + " ";
                cmdfecha.Connection = cnnfecha;
                cmdfecha.CommandText = sql;
                dr = cmdfecha.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                Interaction.MsgBox(ex.ToString());
            }
            return dr;
        }
        /// <summary>
        /// Same placeholder-and-sort pattern as TipoIdentificacion, over TIPOPAGODE.
        /// </summary>
        public DataSet TipoPagoDE()
        {

            DataTable dt = new DataTable("Table");
            cnn = ser.Abrir();
            sql = "";
            sql = "select rtrim(DESTIPOPAGODE) as Nombre, CODTIPOPAGODE as Codigo from TIPOPAGODE  ORDER BY CODIGO";
            da = new SqlDataAdapter(sql, cnn);
            ds = new DataSet();
            da.Fill(dt);
            DataRow fila = dt.NewRow();
            fila["Nombre"] = "NO ASIGNADO";
            fila["Codigo"] = "0";
            dt.Rows.Add(fila);
            dt.DefaultView.Sort = "Codigo";
            dt = dt.DefaultView.ToTable();
            ds.Tables.Add(dt.Copy());
            ser.Cerrar(ref cnn);
            return ds;

        }

        /// <summary>
        /// Same pattern, over TIPOTARJETADE.
        /// </summary>
        public DataSet TarjetaDE()
        {

            DataTable dt = new DataTable("Table");
            cnn = ser.Abrir();
            sql = "";
            sql = "select rtrim(DESTIPOTARJETADE) as Nombre, CODTIPOTARJETADE as Codigo from TIPOTARJETADE  ORDER BY CODIGO";
            da = new SqlDataAdapter(sql, cnn);
            ds = new DataSet();
            da.Fill(dt);
            DataRow fila = dt.NewRow();
            fila["Nombre"] = "NO ASIGNADO";
            fila["Codigo"] = "0";
            dt.Rows.Add(fila);
            dt.DefaultView.Sort = "Codigo";
            dt = dt.DefaultView.ToTable();
            ds.Tables.Add(dt.Copy());
            ser.Cerrar(ref cnn);
            return ds;

        }


        /// <summary>
        /// Same pattern, over PROCESADORATARJETA.
        /// </summary>
        public DataSet Procesadora()
        {

            DataTable dt = new DataTable("Table");
            cnn = ser.Abrir();
            sql = "";
            sql = "select rtrim(DESPROCESADORATARJETA) as Nombre, CODPROCESADORATARJETA as Codigo from PROCESADORATARJETA  ORDER BY CODIGO";
            da = new SqlDataAdapter(sql, cnn);
            ds = new DataSet();
            da.Fill(dt);
            DataRow fila = dt.NewRow();
            fila["Nombre"] = "NO ASIGNADO";
            fila["Codigo"] = "0";
            dt.Rows.Add(fila);
            dt.DefaultView.Sort = "Codigo";
            dt = dt.DefaultView.ToTable();
            ds.Tables.Add(dt.Copy());
            ser.Cerrar(ref cnn);
            return ds;

        }

        /// <summary>
        /// Returns the DETPC timbrado for a company, branch, comprobante and machine IP, with the
        /// company code as the last argument. A NULL timbrado becomes 0 through ISNULL. A missing
        /// row also gives 0, since Read returns false, the indexer throws and the inner catch
        /// returns 0.
        /// </summary>
        public long recuperarTimbrado(string codSucursal, string codComprobante, string ipMaq, string codigo_empresa)
        {
            ser = new ABD();
            cnn = ser.Abrir();
            sql = "";
            sql = "SELECT ISNULL(NROTIMBRADO,0)AS TIMBRADO FROM DETPC WHERE CODEMPRESA = @empresa"
                + " AND CODSUCURSAL= @sucursal"
                + " AND CODCOMPROBANTE = @comprobante"
                + " AND IP = @ip";
            try
            {
                cmd = new SqlCommand(sql, cnn);
                cmd.Parameters.AddWithValue("@empresa", codigo_empresa ?? "");
                cmd.Parameters.AddWithValue("@sucursal", codSucursal ?? "");
                cmd.Parameters.AddWithValue("@comprobante", codComprobante ?? "");
                cmd.Parameters.AddWithValue("@ip", ipMaq ?? "");
                cmd.CommandTimeout = 3000000;
                dr = cmd.ExecuteReader();
                try
                {
                    dr.Read();

                    return Convert.ToInt64(dr["TIMBRADO"]);

                }
                catch (Exception ex)
                {
                    return 0;
                }
                finally
                {
                    dr.Close();
                    ser.Cerrar(ref cnn);
                }

            }
            finally { ser.Cerrar(ref cnn); }
        }


        /// <summary>
        /// Returns only motives with CODTIPOMOTIVO 7, as a plain DataTable typed object, without a
        /// placeholder or re-sort; the local table keeps repeated calls from accumulating rows.
        /// </summary>
        public object MotivoEmision()
        {
            DataTable dt = new DataTable("Table");
            cnn = ser.Abrir();
            sql = "";
            sql = "select rtrim(DESMOTIVOEMISION) as Nombre, CODMOTIVOEMISION as Codigo from MOTIVOEMISION WHERE CODTIPOMOTIVO = 7 ORDER BY CODIGO";
            da = new SqlDataAdapter(sql, cnn);
            da.Fill(dt);
            ser.Cerrar(ref cnn);
            return dt;
        }
    }
}
