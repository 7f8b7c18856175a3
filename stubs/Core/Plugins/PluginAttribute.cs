// A stand-in of Microsoft ASP.NET Web Matrix: the attribute that marks the class an add-in assembly offers the host.
using System;

namespace Microsoft.Matrix.Core.Plugins
{
	[AttributeUsage(AttributeTargets.Class)]
	public class PluginAttribute : Attribute
	{
		public PluginAttribute(string name, string description, string author, string email)
		{
		}
	}
}
