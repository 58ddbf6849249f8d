/*
 * Opens and closes SqlClient connections using the connection string named BD in the application
 * configuration. The parameterless Abrir returns a connection that is already open, and the caller
 * must close it.
 */
using System.Configuration;
using System.Data.SqlClient;

namespace BD
{
	public class ABD
	{
		public SqlConnection Abrir()
		{
			SqlConnection cnn = new SqlConnection();
			Abrir(ref cnn);
			return cnn;
		}

		public void Abrir(ref SqlConnection cnn)
		{
			cnn.ConnectionString = ConfigurationManager.ConnectionStrings["BD"].ConnectionString;
			cnn.Open();
		}

		public void Cerrar(ref SqlConnection cnn)
		{
			cnn.Close();
		}
	}

	public class BDDIG
	{
	}

	public class BDIMAGEN
	{
	}
}
