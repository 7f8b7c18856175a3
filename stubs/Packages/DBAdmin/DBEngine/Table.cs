// A stand-in of Microsoft ASP.NET Web Matrix: a table of a database, with its columns and keys.
using System.Collections;
using Npgsql;

namespace Microsoft.Matrix.Packages.DBAdmin.DBEngine
{
	public class Table
	{
		internal Table(Database database, string name)
		{
			_database = database;
			_name = name;
		}

		#region Properties

		public string Name
		{
			get { return _name; }
		}

		public Database Database
		{
			get { return _database; }
		}

		public ICollection Columns
		{
			get
			{
				if (_columns == null)
					ReadColumns();

				return _columns;
			}
		}

		public ICollection Keys
		{
			get
			{
				if (_keys == null)
					ReadKeys();

				return _keys;
			}
		}

		#endregion

		#region Public Methods

		public void CreateKey(Key key)
		{
			string[] columns = new string[key.ReferencedColumns.Count];
			string[] referencedColumns = new string[columns.Length];

			for (int i = 0; i < columns.Length; i++)
			{
				columns[i] = Database.QuoteIdentifier(key.ReferencedColumns.GetKey(i));
				referencedColumns[i] = Database.QuoteIdentifier(key.ReferencedColumns[i]);
			}

			_database.ExecuteNonQuery(string.Format("ALTER TABLE {0} ADD FOREIGN KEY ({1}) REFERENCES {2} ({3})",
				Database.QuoteIdentifier(_name), string.Join(", ", columns),
				Database.QuoteIdentifier(key.ReferencedTableName), string.Join(", ", referencedColumns)));
		}

		public void Refresh()
		{
			ReadColumns();
			ReadKeys();
		}

		#endregion

		#region Private Methods

		void ReadColumns()
		{
			ArrayList columns = new ArrayList();

			using (NpgsqlCommand command = _database.CreateCommand(ColumnsQuery, _name))
			using (NpgsqlDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
					columns.Add(new Column(reader.GetString(0)));
			}

			_columns = columns;
		}

		void ReadKeys()
		{
			ArrayList keys = new ArrayList();
			Key key = null;

			using (NpgsqlCommand command = _database.CreateCommand(KeysQuery, _name))
			using (NpgsqlDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					if (key == null || key.Name != reader.GetString(0))
					{
						key = new Key(this);
						key.Name = reader.GetString(0);
						key.KeyType = GetKeyType(reader.GetString(1));
						key.ReferencedTableName = reader.IsDBNull(2) ? null : reader.GetString(2);
						keys.Add(key);
					}

					key.ReferencedColumns.Add(reader.GetString(3), reader.IsDBNull(4) ? null : reader.GetString(4));
				}
			}

			_keys = keys;
		}

		static KeyType GetKeyType(string constraintType)
		{
			switch (constraintType)
			{
				case "p":
					return KeyType.PrimaryKey;
				case "u":
					return KeyType.UniqueKey;
				default:
					return KeyType.ForeignKey;
			}
		}

		#endregion

		#region Private Fields

		const string ColumnsQuery =
			"SELECT column_name FROM information_schema.columns " +
			"WHERE table_schema = current_schema() AND table_name = @p0 ORDER BY ordinal_position";

		// Every primary, unique and foreign key of the table, a row for each of its columns in key order,
		// with the referenced table and column of a foreign key.
		const string KeysQuery =
			"SELECT c.conname, c.contype::text, r.relname, a.attname, ra.attname " +
			"FROM pg_constraint c " +
			"JOIN pg_class t ON t.oid = c.conrelid " +
			"JOIN pg_namespace n ON n.oid = t.relnamespace " +
			"CROSS JOIN LATERAL unnest(c.conkey) WITH ORDINALITY AS k(attnum, position) " +
			"JOIN pg_attribute a ON a.attrelid = c.conrelid AND a.attnum = k.attnum " +
			"LEFT JOIN pg_class r ON r.oid = c.confrelid " +
			"LEFT JOIN pg_attribute ra ON ra.attrelid = c.confrelid AND ra.attnum = c.confkey[k.position] " +
			"WHERE n.nspname = current_schema() AND t.relname = @p0 AND c.contype IN ('p', 'u', 'f') " +
			"ORDER BY c.conname, k.position";

		Database _database;
		string _name;
		ArrayList _columns;
		ArrayList _keys;

		#endregion
	}
}
