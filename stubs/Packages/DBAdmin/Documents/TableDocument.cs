// A stand-in of Microsoft ASP.NET Web Matrix: the document of a table being viewed.
using Microsoft.Matrix.Packages.DBAdmin.DBEngine;

namespace Microsoft.Matrix.Packages.DBAdmin.Documents
{
	public class TableDocument
	{
		public TableDocument(Table table)
		{
			_table = table;
		}

		#region Properties

		public Table Table
		{
			get { return _table; }
		}

		#endregion

		#region Private Fields

		Table _table;

		#endregion
	}
}
