// A stand-in of Microsoft ASP.NET Web Matrix: the host's service that reports errors to the user.
using System;

namespace Microsoft.Matrix.UIComponents
{
	public interface IMxUIService
	{
		void ReportError(string message, string caption, bool isWarning);

		void ReportError(Exception e, string caption, bool isWarning);
	}
}
