// A stand-in of Microsoft ASP.NET Web Matrix: a primary, unique or foreign key of a table.
using System;
using System.Collections.Specialized;
using Npgsql;

namespace Microsoft.Matrix.Packages.DBAdmin.DBEngine
{
	public class Key
	{
		public Key(Table table)
		{
			_table = table;
		}

		#region Properties

		public string Name { get; internal set; }

		public KeyType KeyType { get; set; }

		public string ReferencedTableName { get; set; }

		/// <summary>
		/// This table's columns, in key order, each with the referenced table's column.
		/// </summary>
		public NameValueCollection ReferencedColumns
		{
			get { return _referencedColumns; }
		}

		#endregion

		#region Public Methods

		public bool Delete()
		{
			try
			{
				_table.Database.ExecuteNonQuery(string.Format("ALTER TABLE {0} DROP CONSTRAINT {1}",
					Database.QuoteIdentifier(_table.Name), Database.QuoteIdentifier(Name)));

				return true;
			}
			catch (PostgresException ex) when (ex.SqlState == UndefinedObject)
			{
				return false;
			}
		}

		#endregion

		#region Private Fields

		const string UndefinedObject = "42704";

		Table _table;
		NameValueCollection _referencedColumns = new NameValueCollection(StringComparer.Ordinal);

		#endregion
	}
}
