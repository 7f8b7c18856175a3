// A stand-in of Microsoft ASP.NET Web Matrix: its controls, as the Windows Forms controls they extend.
using System.Windows.Forms;

namespace Microsoft.Matrix.UIComponents
{
	public class MxLabel : Label
	{
	}

	public class MxButton : Button
	{
	}

	public class MxGroupBox : GroupBox
	{
	}

	public class MxTextBox : TextBox
	{
	}

	public class MxComboBox : ComboBox
	{
		public bool AlwaysShowFocusCues { get; set; }

		public bool FlatAppearance { get; set; }
	}
}
