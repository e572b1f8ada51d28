// Заглушка Microsoft.ApplicationBlocks.Data.SqlHelper: библиотека в реестрах пакетов не раздаётся.
// Выполняет команду на переданном соединении (открывает его, если оно закрыто).
using System.Data;
using System.Data.SqlClient;
using System.Xml;

namespace Microsoft.ApplicationBlocks.Data
{
	public static class SqlHelper
	{
		private static SqlCommand Prepare(SqlConnection connection, CommandType commandType, string commandText, int commandTimeout)
		{
			// A connection opened here stays open afterwards in this stub; the application block
			// closes a connection it opened itself once non-XML commands end.
			if (connection.State != ConnectionState.Open)
				connection.Open();
			return new SqlCommand(commandText, connection) { CommandType = commandType, CommandTimeout = commandTimeout };
		}

		public static int ExecuteNonQuery(SqlConnection connection, CommandType commandType, string commandText, int commandTimeout)
		{
			using (SqlCommand cmd = Prepare(connection, commandType, commandText, commandTimeout))
				return cmd.ExecuteNonQuery();
		}

		public static DataSet ExecuteDataset(SqlConnection connection, CommandType commandType, string commandText, int commandTimeout)
		{
			using (SqlCommand cmd = Prepare(connection, commandType, commandText, commandTimeout))
			{
				DataSet ds = new DataSet();
				new SqlDataAdapter(cmd).Fill(ds);
				return ds;
			}
		}

		public static object ExecuteScalar(SqlConnection connection, CommandType commandType, string commandText, int commandTimeout)
		{
			using (SqlCommand cmd = Prepare(connection, commandType, commandText, commandTimeout))
				return cmd.ExecuteScalar();
		}

		public static XmlReader ExecuteXmlReader(SqlConnection connection, CommandType commandType, string commandText, int commandTimeout)
		{
			return Prepare(connection, commandType, commandText, commandTimeout).ExecuteXmlReader();
		}
	}
}
