// A stand-in of Microsoft ASP.NET Web Matrix: the host's IMxUIService, showing each error in a message box.
using System;
using System.Windows.Forms;

namespace Microsoft.Matrix.UIComponents
{
	public class MxUIService : IMxUIService
	{
		public void ReportError(string message, string caption, bool isWarning)
		{
			MessageBox.Show(message, caption, MessageBoxButtons.OK, isWarning ? MessageBoxIcon.Warning : MessageBoxIcon.Error);
		}

		public void ReportError(Exception e, string caption, bool isWarning)
		{
			ReportError(e.Message, caption, isWarning);
		}
	}
}
