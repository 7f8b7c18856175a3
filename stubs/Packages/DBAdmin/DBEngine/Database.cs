// A stand-in of Microsoft ASP.NET Web Matrix: its database engine, doing the work on a PostgreSQL database through Npgsql.
using Npgsql;

namespace Microsoft.Matrix.Packages.DBAdmin.DBEngine
{
	public class Database
	{
		public Database(string connectionString)
		{
			_connection = new NpgsqlConnection(connectionString);
		}

		#region Properties

		public TableCollection Tables
		{
			get
			{
				TableCollection tables = new TableCollection();

				using (NpgsqlCommand command = CreateCommand("SELECT table_name FROM information_schema.tables WHERE table_schema = current_schema() AND table_type = 'BASE TABLE' ORDER BY table_name"))
				using (NpgsqlDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
						tables.Add(new Table(this, reader.GetString(0)));
				}

				return tables;
			}
		}

		#endregion

		#region Public Methods

		public void Connect()
		{
			if (_connectCount++ == 0)
				_connection.Open();
		}

		public void Disconnect()
		{
			if (--_connectCount == 0)
				_connection.Close();
		}

		#endregion

		#region Internal Methods

		internal NpgsqlCommand CreateCommand(string commandText, params object[] values)
		{
			NpgsqlCommand command = new NpgsqlCommand(commandText, _connection);

			for (int i = 0; i < values.Length; i++)
				command.Parameters.AddWithValue("p" + i, values[i]);

			return command;
		}

		internal void ExecuteNonQuery(string commandText)
		{
			using (NpgsqlCommand command = CreateCommand(commandText))
				command.ExecuteNonQuery();
		}

		internal static string QuoteIdentifier(string name)
		{
			return "\"" + name.Replace("\"", "\"\"") + "\"";
		}

		#endregion

		#region Private Fields

		NpgsqlConnection _connection;
		int _connectCount;

		#endregion
	}
}
