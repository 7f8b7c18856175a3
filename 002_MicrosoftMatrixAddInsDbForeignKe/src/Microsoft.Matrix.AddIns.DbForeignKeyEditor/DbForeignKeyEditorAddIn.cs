/*
 * Supplies a document add-in whose form edits a table's foreign keys, built only when the current
 * document is a table document; for any other document it reports an error through the UI service
 * and builds no form.
 */
using System.Windows.Forms;
using Microsoft.Matrix.UIComponents;
using Microsoft.Matrix.Core.Plugins;
using Microsoft.Matrix.Packages.DBAdmin.Documents;

namespace Microsoft.Matrix.AddIns.DbForeignKeyEditor
{
    [Plugin("データベース 外部キー エディタ",
            "テーブルの外部キーの作成と編集を支援します。",
            "Plugin Author",
            "author@mail.example"
           )]
    public class DbForeignKeyEditorAddIn : DocumentAddIn
    {
        #region Protected Methods (1) 

        /// <summary>
        /// Creates the add-in form for the open table document.
        /// </summary>
        protected override AddInForm CreateAddInForm()
        {
            TableDocument tableDocument = Document as TableDocument;
            // The as cast gives null for any document that is not a TableDocument, including a
            // null Document.
            if (tableDocument == null)
            {
                IMxUIService messageService = (IMxUIService)ServiceProvider.GetService(typeof(IMxUIService));
                messageService.ReportError("アドイン「DbForeignKeyEditor」はテーブルを表示したときにしか利用できません。", "DbForeignKeyEditor", true);
                return null;
            }

            // The form gets this add-in and the table of the open document.
            return new DbForeignKeyEditorForm(this, tableDocument.Table);
        }

        #endregion Protected Methods 
    }
}
