// A stand-in of Microsoft ASP.NET Web Matrix: the kinds of keys of a table.
namespace Microsoft.Matrix.Packages.DBAdmin.DBEngine
{
	public enum KeyType
	{
		PrimaryKey,
		UniqueKey,
		ForeignKey
	}
}
