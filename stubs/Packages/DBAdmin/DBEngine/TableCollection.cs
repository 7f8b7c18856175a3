// A stand-in of Microsoft ASP.NET Web Matrix: the tables of a database, found by name.
using System.Collections;

namespace Microsoft.Matrix.Packages.DBAdmin.DBEngine
{
	public class TableCollection : ReadOnlyCollectionBase
	{
		#region Properties

		public Table this[string name]
		{
			get
			{
				foreach (Table table in InnerList)
				{
					if (table.Name == name)
						return table;
				}

				return null;
			}
		}

		#endregion

		#region Internal Methods

		internal void Add(Table table)
		{
			InnerList.Add(table);
		}

		#endregion
	}
}
