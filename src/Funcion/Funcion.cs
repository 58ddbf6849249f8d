/*
 * Gathers database and formatting helpers for the rest of the program. Most query methods open a
 * connection through the ABD helper's Abrir, run one SQL statement, read a single value and close
 * it again in a finally block with Cerrar; exceptions are often swallowed and turned into a
 * fallback such as 0, "0" or an empty string. The connection, command, reader and SQL text live in
 * instance fields that every call reassigns, so each method leaves them pointing at its own last
 * query. The class also renders QR codes as PNG bytes, reformats date strings, and splits
 * comma-separated colour triples.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using ZXing;

namespace Funcion
{
	public partial class Funcion
	{
		/// <summary>
		/// Source of connections: Abrir hands out an open SqlConnection and Cerrar closes the one
		/// passed by reference; several methods replace this instance before use.
		/// </summary>
		private BD.ABD ser = new BD.ABD();

		private string sql;

		private SqlCommand cmd;

		private DataSet ds;

		private SqlDataReader dr;

		private SqlDataAdapter da;

		/// <summary>
		/// Overwritten by every database method with a freshly opened connection, so its value
		/// between calls is whatever the last method left.
		/// </summary>
		private SqlConnection cnn = new SqlConnection();

		private string a;

		private string b;

		private string c;

		private BD.BDDIG serDig = new BD.BDDIG();

		private BD.BDIMAGEN serImagen = new BD.BDIMAGEN();

		private string strFecha;

		/// <summary>
		/// Paraguayan Spanish culture used by Insertar to format and reparse the current time.
		/// </summary>
		private CultureInfo formato = new CultureInfo("es-PY", true);

		private DateTime fecha;

		private DateTime bb;

		private int temp;

		private int cual;

		/// <summary>
		/// A1, A2 and A3 hold the first, second and third numbers parsed by the Color methods;
		/// cual, temp and cargando are that parser's state.
		/// </summary>
		private int A1;

		private int A2;

		private int A3;

		private string cargando;

		private string TextoCuenta1;

		private string TextoCuenta2;

		private DataTable dt = new DataTable("dtResultado");

		/// <summary>
		/// Runs the caller's complete SQL text as one statement inside a read-committed transaction
		/// named "InsertarGlobal". It returns true after commit. On any failure it shows the
		/// exception in a message box, attempts a rollback, and returns false whether or not the
		/// rollback succeeds. The connection is closed in every case.
		/// </summary>
		public bool Insertar(string String_Global)
		{
			cnn = ser.Abrir();
			SqlCommand sqlCommand = cnn.CreateCommand();
			b = Conversions.ToString(DateTime.Parse(DateAndTime.Now.ToString(formato), formato));
			strFecha = b;
			SqlTransaction sqlTransaction = cnn.BeginTransaction(IsolationLevel.ReadCommitted, "InsertarGlobal");
			sqlCommand.Connection = cnn;
			sqlCommand.Transaction = sqlTransaction;
			try
			{
				sql = "";
				sql = String_Global;
				sqlCommand.CommandText = sql;
				sqlCommand.ExecuteNonQuery();
				sqlTransaction.Commit();
				return true;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Interaction.MsgBox(ex.ToString(), MsgBoxStyle.OkOnly, null);
				try
				{
					// A rollback that itself fails with a SqlException is absorbed here, so the
					// caller only ever sees false.
					sqlTransaction.Rollback("InsertarGlobal");
				}
				catch (SqlException ex3)
				{
					ProjectData.SetProjectError(ex3);
					if (sqlTransaction.Connection != null)
					{
						ProjectData.ClearProjectError();
						return false;
					}
					ProjectData.ClearProjectError();
				}
				ProjectData.ClearProjectError();
				return false;
			}
			finally
			{
				ser.Cerrar(ref cnn);
			}
		}

		/// <summary>
		/// Opens a connection, attaches the optional parameters and returns the first column of the
		/// first row as a string; the connection is closed even when the query throws, but the
		/// exception still reaches the caller.
		/// </summary>
		private string ExecuteScalar(string sql, params SqlParameter[] parametros)
		{
			cnn = ser.Abrir();
			try
			{
				cmd = new SqlCommand(sql, cnn);
				cmd.Parameters.AddRange(parametros);
				return Conversions.ToString(cmd.ExecuteScalar());
			}
			finally
			{
				ser.Cerrar(ref cnn);
			}
		}

		/// <summary>
		/// Encodes the text as a 1000x1000 QR code with the highest error-correction level (H) and
		/// returns the PNG bytes as a byte array typed as object.
		/// </summary>
		public object generar(string enlace)
		{
			BarcodeWriter barcodeWriter = new BarcodeWriter();
			ZXing.Common.EncodingOptions encodingOptions = new ZXing.Common.EncodingOptions
			{
				Width = 1000,
				Height = 1000
			};
			encodingOptions.Hints.Add(EncodeHintType.ERROR_CORRECTION, ZXing.QrCode.Internal.ErrorCorrectionLevel.H);
			barcodeWriter.Renderer = new ZXing.Rendering.BitmapRenderer();
			barcodeWriter.Options = encodingOptions;
			barcodeWriter.Format = ZXing.BarcodeFormat.QR_CODE;
			System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
			// The bitmap is disposed as soon as it has been written to the stream; ToArray then
			// copies the stream's contents, so the returned bytes stay valid.
			using (System.Drawing.Bitmap bitmap = barcodeWriter.Write(enlace))
			{
				bitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
			}
			return memoryStream.ToArray();
		}

		/// <summary>
		/// True only when MODALIDADPAGO for the voucher type is exactly the string "1" (ordinal
		/// comparison); a NULL column becomes 0 and yields false.
		/// </summary>
		public bool esCredito(int codcomprobante)
		{
			if (Operators.CompareString(ExecuteScalar("SELECT ISNULL(MODALIDADPAGO,0) FROM TIPOCOMPROBANTE WHERE CODCOMPROBANTE = " + Conversions.ToString(codcomprobante)), "1", TextCompare: false) == 0)
			{
				return true;
			}
			return false;
		}

		public string VerificarComprobante(string codcomprobante1)
		{
			return ExecuteScalar("DECLARE @CODCOMPROBANTE AS INT,@ELECTRONICO AS INT, @ESREMISION AS INT,@CODELECTRONICO AS INT \r\nSET @CODCOMPROBANTE = @codigo\r\nSET @ELECTRONICO = (SELECT ELECTRONICO FROM TIPOCOMPROBANTE WHERE CODCOMPROBANTE = @CODCOMPROBANTE) \r\nSET @ESREMISION = (SELECT REMISION FROM TIPOCOMPROBANTE WHERE CODCOMPROBANTE = @CODCOMPROBANTE) \r\nSET @CODELECTRONICO = (SELECT MAX(D.CODCOMPROBANTE) \r\n                    FROM DETPC D \r\n                    INNER JOIN TIPOCOMPROBANTE TP ON TP.CODCOMPROBANTE = D.CODCOMPROBANTE \r\n                    WHERE ISNULL(TP.ELECTRONICO,0) = 1 AND ISNULL(TP.REMISION,0) = 1 \r\n                    GROUP BY TP.ELECTRONICO, TP.REMISION) \r\nSELECT CASE WHEN ISNULL(@ELECTRONICO,0) = 1 AND ISNULL(@ESREMISION,0) = 1 THEN \r\n@CODELECTRONICO ELSE @CODCOMPROBANTE END AS COMPROBANTE ", new SqlParameter("@codigo", codcomprobante1));
		}

		/// <summary>
		/// Looks up the printer configured in DETPC for this voucher type and machine IP; any
		/// failure, including a missing row, returns "".
		/// </summary>
		public string recuperarImpresora(int codcomprobante, string dirip)
		{
			try
			{
				// Single quotes in the IP are doubled so the value stays inside the SQL string
				// literal.
				string sql = "SELECT IMPRESORA FROM DETPC WHERE CODCOMPROBANTE = " + Conversions.ToString(codcomprobante) + " AND IP = '" + Strings.Replace(dirip, "'", "''") + "'";
				return ExecuteScalar(sql);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				ProjectData.ClearProjectError();
				return "";
			}
		}

		/// <summary>
		/// Computes the next number for a voucher type on one machine and branch. When the type is
		/// both electronic and a sales type, the counter is ULTIMO of the highest electronic sales
		/// type configured for that IP. Otherwise it is the type's own ULTIMO row. Example: ULTIMO
		/// 41 gives 42.
		/// </summary>
		public int ultimoNumeroComprobanteMasUno(int codcomprobante, string ip, int codsucursal)
		{
			string sql = "DECLARE @ELECTRONICO AS INT, @CODCOMPROBANTE AS INT, @COMPROBANTE AS INT, @ESVENTA AS INT, @ULTIMONUM AS INT, @ULTIMO1 AS INT, @IP AS VARCHAR(25), @ULTIMOELECTRONICO AS INT, @CODSUCURSAL AS INT \r\nSET @CODCOMPROBANTE = " + Conversions.ToString(codcomprobante) + "\r\nSET @IP = '" + Strings.Replace(ip, "'", "''") + "' \r\nSET @CODSUCURSAL = " + Conversions.ToString(codsucursal) + "\r\nSET @COMPROBANTE = (SELECT MAX(D.CODCOMPROBANTE) \r\n                    FROM DETPC D \r\n                    INNER JOIN TIPOCOMPROBANTE TP ON TP.CODCOMPROBANTE = D.CODCOMPROBANTE \r\n                    WHERE ISNULL(TP.ELECTRONICO,0) = 1 AND ISNULL(TP.VENTAS,0) = 1 AND IP = @IP \r\n                    GROUP BY TP.ELECTRONICO, TP.VENTAS) \r\nSET @ULTIMOELECTRONICO = (SELECT ULTIMO FROM DETPC WHERE CODCOMPROBANTE = @COMPROBANTE AND IP = @IP AND CODSUCURSAL = @CODSUCURSAL) \r\nSET @ULTIMO1 = (SELECT ULTIMO FROM DETPC WHERE CODCOMPROBANTE = @CODCOMPROBANTE AND IP = @IP AND CODSUCURSAL = @CODSUCURSAL) \r\nSET @ELECTRONICO = (SELECT ISNULL(ELECTRONICO,0) FROM TIPOCOMPROBANTE WHERE CODCOMPROBANTE = @CODCOMPROBANTE) \r\nSET @ESVENTA = (SELECT VENTAS FROM TIPOCOMPROBANTE WHERE CODCOMPROBANTE = @CODCOMPROBANTE) \r\nSET @ULTIMONUM = (SELECT CASE WHEN @ELECTRONICO = 1 AND @ESVENTA = 1 THEN @ULTIMOELECTRONICO ELSE @ULTIMO1 END AS ULTIMO) \r\nSELECT @ULTIMONUM AS ULTIMO";
			// Checked arithmetic makes an ULTIMO of int.MaxValue throw OverflowException instead
			// of wrapping; int.Parse also throws if the scalar isn't an integer string.
			checked
			{
				return int.Parse(ExecuteScalar(sql)) + 1;
			}
		}

		/// <summary>
		/// Same mapping as VerificarComprobante but keyed on the VENTAS flag: an electronic sales
		/// type is replaced by the highest electronic sales type code in DETPC, any other type is
		/// returned unchanged.
		/// </summary>
		public int codcomprobante(int codcomprobante1)
		{
			return Conversions.ToInteger(ExecuteScalar("DECLARE @CODCOMPROBANTE AS INT,@ELECTRONICO AS INT, @ESVENTA AS INT,@CODELECTRONICO AS INT \r\nSET @CODCOMPROBANTE = " + Conversions.ToString(codcomprobante1) + "\r\nSET @ELECTRONICO = (SELECT ELECTRONICO FROM TIPOCOMPROBANTE WHERE CODCOMPROBANTE = @CODCOMPROBANTE) \r\nSET @ESVENTA = (SELECT VENTAS FROM TIPOCOMPROBANTE WHERE CODCOMPROBANTE = @CODCOMPROBANTE) \r\nSET @CODELECTRONICO = (SELECT MAX(D.CODCOMPROBANTE) \r\n                    FROM DETPC D \r\n                    INNER JOIN TIPOCOMPROBANTE TP ON TP.CODCOMPROBANTE = D.CODCOMPROBANTE \r\n                    WHERE ISNULL(TP.ELECTRONICO,0) = 1 AND ISNULL(TP.VENTAS,0) = 1 \r\n                    GROUP BY TP.ELECTRONICO, TP.VENTAS) \r\nSELECT CASE WHEN ISNULL(@ELECTRONICO,0) = 1 AND ISNULL(@ESVENTA,0) = 1 THEN \r\n@CODELECTRONICO ELSE @CODCOMPROBANTE END AS COMPROBANTE "));
		}

		/// <summary>
		/// Returns the highest sales voucher type configured in DETPC for the IP and branch whose
		/// ELECTRONICO flag matches the PC row for that same IP and branch, with NULL on either
		/// side counting as 0.
		/// </summary>
		public int codcomprobante_2(string IP, int sucursal)
		{
			return Conversions.ToInteger(ExecuteScalar("SELECT MAX(TC.CODCOMPROBANTE) FROM DETPC D JOIN TIPOCOMPROBANTE TC ON TC.CODCOMPROBANTE = D.CODCOMPROBANTE\r\nWHERE D.IP = '" + Strings.Replace(IP, "'", "''") + "' AND \r\nCODSUCURSAL = " + Conversions.ToString(sucursal) + " AND\r\nISNULL(TC.VENTAS,0) = 1 AND \r\nISNULL((SELECT ELECTRONICO FROM PC WHERE IP = D.IP AND CODSUCURSAL = D.CODSUCURSAL),0) = ISNULL(TC.ELECTRONICO,0)\r\n"));
		}

		/// <summary>
		/// The scalar arrives as a string such as "1" or "0", which Conversions.ToBoolean maps to
		/// true or false respectively.
		/// </summary>
		public bool esElectronico(int codcomprobante)
		{
			if (Conversions.ToBoolean(ExecuteScalar("SELECT ISNULL(ELECTRONICO,0) FROM TIPOCOMPROBANTE WHERE CODCOMPROBANTE = " + Conversions.ToString(codcomprobante))))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Parses the text with the current culture and rebuilds it month first with zero-padded
		/// two-digit month and day and a four-digit year; unparseable text throws.
		/// </summary>
		public string MMddyyyy(string fecha_como_string)
		{
			return Strings.Format(Conversions.ToDate(fecha_como_string), "MM") + "/" + Strings.Format(Conversions.ToDate(fecha_como_string), "dd") + "/" + Strings.Format(Conversions.ToDate(fecha_como_string), "yyyy");
		}

		/// <summary>
		/// Same as MMddyyyy but day first; the input is parsed three times, once per component.
		/// </summary>
		public string ddMMyyyy(string fecha_como_string)
		{
			return Strings.Format(Conversions.ToDate(fecha_como_string), "dd") + "/" + Strings.Format(Conversions.ToDate(fecha_como_string), "MM") + "/" + Strings.Format(Conversions.ToDate(fecha_como_string), "yyyy");
		}

		/// <summary>
		/// Builds "day/month/year hour:minute:second" without zero padding, e.g. 9:05:03 becomes
		/// "9:5:3". Each part reads the clock separately, and the result is also left in fields a,
		/// b and c.
		/// </summary>
		public string fechahora()
		{
			b = Conversions.ToString(DateAndTime.Now.Hour) + ":" + Conversions.ToString(DateAndTime.Now.Minute) + ":" + Conversions.ToString(DateAndTime.Now.Second);
			a = Conversions.ToString(DateAndTime.Now.Day) + "/" + Conversions.ToString(DateAndTime.Now.Month) + "/" + Conversions.ToString(DateAndTime.Now.Year);
			c = a + " " + b;
			return c;
		}

		/// <summary>
		/// Returns MAX of the named column over the whole table. The names are concatenated into
		/// the SQL as given. A conversion failure inside the read, such as an empty table, yields 0
		/// silently. A failure opening or executing shows a message box and also yields 0.
		/// </summary>
		public long Maximo(string nombre_campo, string nombre_tabla)
		{
			ser = new BD.ABD();
			cnn = ser.Abrir();
			try
			{
				sql = "";
				sql = "SELECT MAX(" + nombre_campo + ") AS MAXIMO FROM " + nombre_tabla;
				cmd = new SqlCommand(sql, cnn);
				dr = cmd.ExecuteReader();
				try
				{
					while (dr.Read())
					{
						// Only the first row is read; the loop body returns immediately, and the 0
						// after the loop covers a result with no rows.
						return Conversions.ToLong(dr["MAXIMO"]);
					}
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					ProjectData.ClearProjectError();
					return 0L;
				}
				finally
				{
					dr.Close();
					ser.Cerrar(ref cnn);
				}
				return 0L;
			}
			catch (Exception ex2)
			{
				ProjectData.SetProjectError(ex2);
				Interaction.MsgBox(ex2.ToString(), MsgBoxStyle.OkOnly, null);
				ProjectData.ClearProjectError();
				return 0L;
			}
			finally
			{
				ser.Cerrar(ref cnn);
			}
		}

		public string UltimoAsiento(string nombre_campo_a_buscar_maximo, string nombre_tabla, string codigo_empresa, string nombre_campo_empresa = "CODEMPRESA")
		{
			ser = new BD.ABD();
			cnn = ser.Abrir();
			sql = "";
			sql = "SELECT MAX(" + nombre_campo_a_buscar_maximo + ") AS maximo FROM " + nombre_tabla + " WHERE  " + nombre_campo_empresa + " = @empresa";
			cmd = new SqlCommand(sql, cnn);
			cmd.Parameters.AddWithValue("@empresa", codigo_empresa ?? "");
			dr = cmd.ExecuteReader();
			try
			{
				dr.Read();
				return Conversions.ToString(dr["maximo"]);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				ProjectData.ClearProjectError();
				return "0";
			}
			finally
			{
				dr.Close();
				ser.Cerrar(ref cnn);
			}
		}

		/// <summary>
		/// True when the date lies within the company's period from CONPARAMETRO, with both ends
		/// inclusive; all three values are converted with Conversions.ToDate.
		/// </summary>
		public bool FechaEnPeriodo(string Fecha_A_Analizar, long Codigo_Empresa)
		{
			DateTime inicio = Conversions.ToDate(Periodo_Fecha_Inicio(Codigo_Empresa));
			DateTime fin = Conversions.ToDate(Periodo_Fecha_Fin(Codigo_Empresa));
			DateTime fechaAnalizada = Conversions.ToDate(Fecha_A_Analizar);
			if (DateTime.Compare(fechaAnalizada, inicio) >= 0 && DateTime.Compare(fechaAnalizada, fin) <= 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Runs the MAX query on the caller's connection numcnn, which stays open, and returns that
		/// value plus one. It starts at 1 and returns that if reading or conversion throws. It also
		/// opens and closes a separate connection through ser.
		/// </summary>
		public long MaximoMas1(string nombre_campo, string nombre_tabla, SqlConnection numcnn)
		{
			long siguiente = 1L;
			ser = new BD.ABD();
			cnn = ser.Abrir();
			sql = "";
			sql = "SELECT MAX(" + nombre_campo + ") AS maximo FROM " + nombre_tabla;
			cmd = new SqlCommand(sql, numcnn);
			dr = cmd.ExecuteReader();
			try
			{
				dr.Read();
				siguiente = Conversions.ToLong(Operators.AddObject(dr["maximo"], 1));
				return siguiente;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				ProjectData.ClearProjectError();
				return siguiente;
			}
			finally
			{
				dr.Close();
				ser.Cerrar(ref cnn);
			}
		}

		/// <summary>
		/// Tells whether an accounting entry belongs to purchases or sales. It checks CONCOMPRAS
		/// first, then CONVENTAS, for the company and entry number. The labels it returns carry a
		/// leading space; it gives " " if the outer block fails and null when neither check
		/// returns.
		/// </summary>
		public string AsientoDeDonde(long Codigo_De_Empresa, long Codigo_De_Asiento)
		{
			ser = new BD.ABD();
			cnn = ser.Abrir();
			try
			{
				try
				{
					sql = "";
					sql = "select isnull(COM.CODconCOMPRA, 0) AS Resultado from concompras com where  com.codempresa = " + Conversions.ToString(Codigo_De_Empresa) + " AND com.CODASIENTO = " + Conversions.ToString(Codigo_De_Asiento);
					cmd = new SqlCommand(sql, cnn);
					dr = cmd.ExecuteReader();
					try
					{
						dr.Read();
						string resultado = Conversions.ToString(dr["Resultado"]);
						if (Operators.CompareString(resultado, "", TextCompare: false) != 0 | !(Conversions.ToDouble(resultado) == 0.0))
						{
							return " Compras";
						}
					}
					catch (Exception ex)
					{
						ProjectData.SetProjectError(ex);
						dr.Close();
						ProjectData.ClearProjectError();
					}
					sql = "";
					sql = "select isnull(CON.CODCONVENTA, 0) AS Resultado from CONVENTAS CON where  CON.CODEMPRESA = " + Conversions.ToString(Codigo_De_Empresa) + " AND CON.CODASIENTO = " + Conversions.ToString(Codigo_De_Asiento);
					cmd = new SqlCommand(sql, cnn);
					dr = cmd.ExecuteReader();
					try
					{
						dr.Read();
						string resultado = Conversions.ToString(dr["Resultado"]);
						if (Operators.CompareString(resultado, "", TextCompare: false) != 0 | !(Conversions.ToDouble(resultado) == 0.0))
						{
							return " Ventas";
						}
					}
					catch (Exception ex2)
					{
						ProjectData.SetProjectError(ex2);
						dr.Close();
						ProjectData.ClearProjectError();
					}
				}
				catch (Exception ex3)
				{
					ProjectData.SetProjectError(ex3);
					ProjectData.ClearProjectError();
					return " ";
				}
			}
			finally
			{
				ser.Cerrar(ref cnn);
			}
			return null;
		}

		/// <summary>
		/// Returns an open reader over the user row matching name, password and company; the name
		/// and password are parameters, while the company code is embedded as a quoted literal.
		/// Because of CloseConnection, the caller must close the reader to release the connection.
		/// </summary>
		public SqlDataReader usuario(string nombre_usuario, string password, long codigo_empresa)
		{
			ser = new BD.ABD();
			cnn = ser.Abrir();
			sql = "";
			sql = "SELECT CODUSUARIO AS codigo, CODEMPRESA AS empresa, rtrim(DESUSUARIO) AS usuario, rtrim(PASSUSUARIO) as password, NIVELCUENTA as nivel FROM USUARIO WHERE DESUSUARIO = @usuario AND PASSUSUARIO = @password AND CODEMPRESA = '" + Conversions.ToString(codigo_empresa) + "'";
			cmd = new SqlCommand(sql, cnn);
			cmd.Parameters.AddWithValue("@usuario", nombre_usuario ?? "");
			cmd.Parameters.AddWithValue("@password", password ?? "");
			dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
			return dr;
		}

		/// <summary>
		/// Returns MAX of nombre_campo over the rows where campo_buscado equals the value given;
		/// any exception while reading or converting returns 0.
		/// </summary>
		public long Validar_Tabla_Sin_Empresa(string nombre_campo, string nombre_tabla, string campo_buscado, string variable_ingresada)
		{
			ser = new BD.ABD();
			cnn = ser.Abrir();
			sql = "";
			sql = "SELECT MAX(" + nombre_campo + ") AS maximo FROM " + nombre_tabla + " where " + campo_buscado + " = @valor";
			cmd = new SqlCommand(sql, cnn);
			cmd.Parameters.AddWithValue("@valor", variable_ingresada ?? "");
			dr = cmd.ExecuteReader();
			try
			{
				dr.Read();
				return Conversions.ToLong(dr["maximo"]);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				ProjectData.ClearProjectError();
				return 0L;
			}
			finally
			{
				dr.Close();
				ser.Cerrar(ref cnn);
			}
		}

		/// <summary>
		/// Reads the period start (INICIO) from CONPARAMETRO for the company; a missing row or read
		/// error returns "0".
		/// </summary>
		public string Periodo_Fecha_Inicio(long Codigo_de_Empresa)
		{
			ser = new BD.ABD();
			cnn = ser.Abrir();
			sql = "";
			sql = "SELECT INICIO AS valor FROM CONPARAMETRO WHERE CODEMPRESA = " + Conversions.ToString(Codigo_de_Empresa);
			cmd = new SqlCommand(sql, cnn);
			dr = cmd.ExecuteReader();
			try
			{
				dr.Read();
				return Conversions.ToString(dr["valor"]);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				ProjectData.ClearProjectError();
				return "0";
			}
			finally
			{
				dr.Close();
				ser.Cerrar(ref cnn);
			}
		}

		/// <summary>
		/// Reads the period end (Fin) the same way as Periodo_Fecha_Inicio, with "0" on failure.
		/// </summary>
		public string Periodo_Fecha_Fin(long Codigo_de_Empresa)
		{
			ser = new BD.ABD();
			cnn = ser.Abrir();
			sql = "";
			sql = "SELECT Fin AS valor FROM CONPARAMETRO WHERE CODEMPRESA = " + Conversions.ToString(Codigo_de_Empresa);
			cmd = new SqlCommand(sql, cnn);
			dr = cmd.ExecuteReader();
			try
			{
				dr.Read();
				return Conversions.ToString(dr["valor"]);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				ProjectData.ClearProjectError();
				return "0";
			}
			finally
			{
				dr.Close();
				ser.Cerrar(ref cnn);
			}
		}

		/// <summary>
		/// COUNT of the given expression over SISTEMAS, so a column name counts only its non-null
		/// values; errors return "0".
		/// </summary>
		public string Cantidad_De_Registros_Sin_Empresa(string Campo_a_Buscar_Cantidad)
		{
			ser = new BD.ABD();
			cnn = ser.Abrir();
			sql = "";
			sql = "SELECT COUNT(" + Campo_a_Buscar_Cantidad + ") as CANTIDAD FROM SISTEMAS";
			cmd = new SqlCommand(sql, cnn);
			dr = cmd.ExecuteReader();
			try
			{
				dr.Read();
				return Conversions.ToString(dr["CANTIDAD"]);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				ProjectData.ClearProjectError();
				return "0";
			}
			finally
			{
				dr.Close();
				ser.Cerrar(ref cnn);
			}
		}

		/// <summary>
		/// Parses a "r,g,b" string into A1, A2 and A3 and returns the first. The state is reset
		/// first, so the three Color methods are independent of call order. Empty or null input
		/// returns 0. If a part isn't a valid integer, or a comma is last, the exception is caught
		/// and A1 is returned as parsed so far.
		/// </summary>
		public int ColorRed(string objeto)
		{
			try
			{
				A1 = 0;
				A2 = 0;
				A3 = 0;
				cual = 1;
				cargando = "";
				checked
				{
					temp = 0;
					int ultimo = Strings.Len(objeto) - 1;
					while (temp <= ultimo)
					{
						// A comma stores the pending digits and then skips past itself, so the
						// character appended next is the first digit of the following number.
						// Tracing "10,20,30": the comma at index 2 sets A1 = 10, the one at 5 sets
						// A2 = 20, and index 7 sets A3 = 30.
						if (Operators.CompareString(objeto.Substring(temp, 1), ",", TextCompare: false) == 0)
						{
							switch (cual)
							{
							case 2:
								A2 = Conversions.ToInteger(cargando);
								cargando = "";
								cual = 3;
								temp++;
								break;
							case 1:
								A1 = Conversions.ToInteger(cargando);
								cargando = "";
								cual = 2;
								temp++;
								break;
							}
						}
						cargando += objeto.Substring(temp, 1);
						// Reaching the last character finishes the third number; the extra
						// increment just ends the loop.
						if (temp == Strings.Len(objeto) - 1)
						{
							A3 = Conversions.ToInteger(cargando);
							cargando = "";
							cual = 0;
							temp++;
						}
						temp++;
					}
					return A1;
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				ProjectData.ClearProjectError();
				return A1;
			}
		}

		/// <summary>
		/// Same parse as ColorRed, returning the second number, A2; e.g. "10,20,30" gives 20.
		/// </summary>
		public int ColorGreen(string objeto)
		{
			try
			{
				A1 = 0;
				A2 = 0;
				A3 = 0;
				cual = 1;
				cargando = "";
				checked
				{
					temp = 0;
					int ultimo = Strings.Len(objeto) - 1;
					while (temp <= ultimo)
					{
						if (Operators.CompareString(objeto.Substring(temp, 1), ",", TextCompare: false) == 0)
						{
							switch (cual)
							{
							case 2:
								A2 = Conversions.ToInteger(cargando);
								cargando = "";
								cual = 3;
								temp++;
								break;
							case 1:
								A1 = Conversions.ToInteger(cargando);
								cargando = "";
								cual = 2;
								temp++;
								break;
							}
						}
						cargando += objeto.Substring(temp, 1);
						if (temp == Strings.Len(objeto) - 1)
						{
							A3 = Conversions.ToInteger(cargando);
							cargando = "";
							cual = 0;
							temp++;
						}
						temp++;
					}
					return A2;
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				ProjectData.ClearProjectError();
				return A2;
			}
		}

		/// <summary>
		/// Same parse as ColorRed, returning the third number, A3. A3 is assigned only when the
		/// last character is reached, so any earlier failure returns 0.
		/// </summary>
		public int ColorBlue(string objeto)
		{
			try
			{
				A1 = 0;
				A2 = 0;
				A3 = 0;
				cual = 1;
				cargando = "";
				checked
				{
					temp = 0;
					int ultimo = Strings.Len(objeto) - 1;
					while (temp <= ultimo)
					{
						if (Operators.CompareString(objeto.Substring(temp, 1), ",", TextCompare: false) == 0)
						{
							switch (cual)
							{
							case 2:
								A2 = Conversions.ToInteger(cargando);
								cargando = "";
								cual = 3;
								temp++;
								break;
							case 1:
								A1 = Conversions.ToInteger(cargando);
								cargando = "";
								cual = 2;
								temp++;
								break;
							}
						}
						cargando += objeto.Substring(temp, 1);
						if (temp == Strings.Len(objeto) - 1)
						{
							A3 = Conversions.ToInteger(cargando);
							cargando = "";
							cual = 0;
							temp++;
						}
						temp++;
					}
					return A3;
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				ProjectData.ClearProjectError();
				return A3;
			}
		}
	}
}
