using System;
using System.ComponentModel.Design;
using System.Reflection;

using Microsoft.Matrix.Core.Plugins;
using Microsoft.Matrix.Packages.DBAdmin.DBEngine;
using Microsoft.Matrix.Packages.DBAdmin.Documents;
using Microsoft.Matrix.UIComponents;

namespace Microsoft.Matrix.AddIns.Example
{
	/// <summary>
	/// Does the host's part: runs an add-in on a table of a PostgreSQL database.
	/// </summary>
	public class Program
	{
		#region Public Methods

		[STAThread]
		public static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: example <add-in assembly> <connection string> [table]");
				return 2;
			}

			RunAddIn(args[0], args[1], args.Length > 2 ? args[2] : null, new MxUIService());
			return 0;
		}

		/// <summary>
		/// Runs the add-in of the assembly on the table, or with no table being viewed when there is no such table.
		/// </summary>
		public static void RunAddIn(string addInPath, string connectionString, string tableName, IMxUIService uiService)
		{
			DocumentAddIn addIn = LoadAddIn(addInPath);
			TableDocument document = null;

			if (tableName != null)
			{
				Database database = new Database(connectionString);

				database.Connect();

				try
				{
					Table table = database.Tables[tableName];

					if (table != null)
						document = new TableDocument(table);
				}
				finally
				{
					database.Disconnect();
				}
			}

			ServiceContainer serviceProvider = new ServiceContainer();
			serviceProvider.AddService(typeof(IMxUIService), uiService);

			addIn.Run(document, serviceProvider);
		}

		#endregion

		#region Private Methods

		static DocumentAddIn LoadAddIn(string addInPath)
		{
			foreach (Type type in Assembly.LoadFrom(addInPath).GetTypes())
			{
				if (type.IsDefined(typeof(PluginAttribute), false))
					return (DocumentAddIn) Activator.CreateInstance(type);
			}

			throw new ArgumentException("The assembly holds no class marked [Plugin].", "addInPath");
		}

		#endregion
	}
}
