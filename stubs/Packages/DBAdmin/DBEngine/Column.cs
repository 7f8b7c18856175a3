// A stand-in of Microsoft ASP.NET Web Matrix: a column of a table.
namespace Microsoft.Matrix.Packages.DBAdmin.DBEngine
{
	public class Column
	{
		internal Column(string name)
		{
			_name = name;
		}

		#region Properties

		public string Name
		{
			get { return _name; }
		}

		#endregion

		#region Private Fields

		string _name;

		#endregion
	}
}
