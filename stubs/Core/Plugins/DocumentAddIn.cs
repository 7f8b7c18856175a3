// A stand-in of Microsoft ASP.NET Web Matrix: an add-in that the host runs on the document being viewed.
using System;

namespace Microsoft.Matrix.Core.Plugins
{
	public abstract class DocumentAddIn
	{
		#region Properties

		public object Document
		{
			get { return _document; }
		}

		public IServiceProvider ServiceProvider
		{
			get { return _serviceProvider; }
		}

		#endregion

		#region Public Methods

		public void Run(object document, IServiceProvider serviceProvider)
		{
			_document = document;
			_serviceProvider = serviceProvider;

			AddInForm form = CreateAddInForm();

			if (form == null)
				return;

			using (form)
				form.ShowDialog();
		}

		#endregion

		#region Protected Methods

		protected abstract AddInForm CreateAddInForm();

		#endregion

		#region Private Fields

		object _document;
		IServiceProvider _serviceProvider;

		#endregion
	}
}
