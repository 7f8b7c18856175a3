// A stand-in of Microsoft ASP.NET Web Matrix: the dialog of an add-in, with its task shown in a band above its controls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.Matrix.Core.Plugins
{
	public class AddInForm : Form
	{
		public AddInForm(DocumentAddIn addIn)
		{
			_addIn = addIn;
		}

		#region Properties

		public IServiceProvider ServiceProvider
		{
			get { return _addIn.ServiceProvider; }
		}

		public string TaskCaption { get; set; }

		public string TaskDescription { get; set; }

		#endregion

		#region Protected Methods

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			e.Graphics.FillRectangle(SystemBrushes.Window, 0, 0, ClientSize.Width, TaskBandHeight);

			using (Font captionFont = new Font(Font, FontStyle.Bold))
				e.Graphics.DrawString(TaskCaption, captionFont, SystemBrushes.WindowText, 8, 8);

			e.Graphics.DrawString(TaskDescription, Font, SystemBrushes.WindowText, 16, 28);
		}

		#endregion

		#region Private Fields

		const int TaskBandHeight = 56;

		DocumentAddIn _addIn;

		#endregion
	}
}
