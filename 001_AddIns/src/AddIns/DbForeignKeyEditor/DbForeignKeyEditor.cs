/*
 * Registers a document add-in that, when its form is requested, opens a foreign key editor on the
 * table shown in the current document, or reports an error and returns no form when that document
 * is not a table.
 */
using System.ComponentModel;
using System.Windows.Forms;

using Microsoft.Matrix.Core;
using Microsoft.Matrix.Core.Plugins;
using Microsoft.Matrix.Packages.DBAdmin.Documents;
using Microsoft.Matrix.UIComponents;

#pragma warning disable 1591

namespace Microsoft.Matrix.AddIns.DbForeignKeyEditor
{
    [Plugin("Db Foreign Key Editor", "Creates and modifies foreign keys in tables.", "Jane Doe", "jane.doe@mail.example")]
    public class DbForeignKeyEditorAddIn : DocumentAddIn
    {
        protected override AddInForm CreateAddInForm()
        {
            // The as-cast gives null for any document that is not a TableDocument, so the check
            // below covers those documents.
            TableDocument td = Document as TableDocument;
            if (td == null)
            {
                IMxUIService uiService = (IMxUIService)ServiceProvider.GetService(typeof(IMxUIService));
                uiService.ReportError("DbForeignKeyEditor Add-in can only be used when a table is being viewed.", "DbForeignKeyEditor", true);
                return null;
            }

            return new DbForeignKeyEditorForm(this, td.Table);
        }
    }
}
