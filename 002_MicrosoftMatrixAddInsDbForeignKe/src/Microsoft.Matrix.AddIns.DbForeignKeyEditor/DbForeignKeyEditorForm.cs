/*
 * Shows the single-column foreign keys of one database table in a dialog and lets the user view,
 * create, edit and delete them. On load it opens the table's database, fills the key list, the
 * list of all tables and this table's own columns, then disconnects. The handlers that talk to the
 * database connect before their work and disconnect in a finally block, showing a wait cursor
 * meanwhile. Picking a key fills its referenced table and local column, and that reloads the
 * primary table's column list. SetEditMode switches between browsing and editing by swapping the
 * Edit and Save buttons and locking the key list and Close button. Editing saves by creating the
 * new key first and then deleting the old one.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Matrix.Core.Plugins;
using DBEngine = Microsoft.Matrix.Packages.DBAdmin.DBEngine;
using Microsoft.Matrix.UIComponents;

using DBTable = Microsoft.Matrix.Packages.DBAdmin.DBEngine.Table;

#endregion

namespace Microsoft.Matrix.AddIns.DbForeignKeyEditor
{
	/// <summary>
	/// Main user interface.
	/// </summary>
	public class DbForeignKeyEditorForm : AddInForm
	{
		#region UI Elements

		private MxLabel			foreignKeysLabel;
		private MxComboBox		foreignKeysComboBox;
		private MxButton		deleteForeignKeyButton;
		private MxButton		newForeignKeyButton;
		private MxGroupBox		foreignKeyPropertiesGroupBox;
		private MxButton		closeButton;
		private MxComboBox		primaryTableComboBox;
		private MxLabel			primaryTableFieldLabel;
		private MxComboBox		primaryTableFieldComboBox;
		private MxLabel			relatedTableFieldLabel;
		private MxComboBox		relatedTableFieldComboBox;
		private MxButton		saveForeignKeyButton;
		private MxButton		cancelForeignKeyEditButton;
		private MxButton		editForeignKeyButton;
		private MxLabel		relatedTableLabel;
		private MxTextBox		relatedTableNameTextBox;
		private MxLabel			primaryTableLabel;

		#endregion

		#region enum EditMode

		/// <summary>
		/// Represents the possible edit modes.
		/// </summary>
		private enum EditMode
		{
			None,
			Edit,
			New
		}

		#endregion

		/// <summary>
		/// None while browsing, and Edit or New while the properties can be changed. OnClosing
		/// reads it to decide whether to warn. The primary table handler reads it to choose between
		/// the key's stored column and the first column.
		/// </summary>
		private EditMode		currentEditMode		= EditMode.None;
		
		/// <summary>
		/// While true, OnForeignKeysComboBoxSelectedIndexChanged returns at once. CreateKey sets it
		/// only around its SelectedIndex change when autoSelect is false, and clears it right
		/// after.
		/// </summary>
		private bool			doNotUpdateKey		= false;

		/// <summary>
		/// The table whose keys are listed. Its Database supplies the connection and the candidate
		/// primary tables.
		/// </summary>
		private DBTable			table				= null;

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="DbForeignKeyEditorForm"/> class.
		/// </summary>
		/// <param name="addIn">Pointer to the add-in.</param>
		public DbForeignKeyEditorForm(DbForeignKeyEditorAddIn addIn, DBTable table) : 
			base(addIn)
		{
			InitializeComponent();

			this.table			= table;
		}

		#endregion

		#region InitializeComponent

		/// <summary>
		/// Creates and lays out the controls of the form.
		/// </summary>
		private void InitializeComponent() 
		{
			this.foreignKeysLabel				= new MxLabel();
			this.foreignKeysComboBox			= new MxComboBox();
			this.deleteForeignKeyButton			= new MxButton();
			this.newForeignKeyButton			= new MxButton();
			this.relatedTableLabel				= new MxLabel();
			this.closeButton					= new MxButton();
			this.primaryTableLabel				= new MxLabel();
			this.primaryTableComboBox			= new MxComboBox();
			this.primaryTableFieldLabel			= new MxLabel();
			this.primaryTableFieldComboBox		= new MxComboBox();
			this.relatedTableFieldLabel			= new MxLabel();
			this.relatedTableFieldComboBox		= new MxComboBox();
			this.foreignKeyPropertiesGroupBox	= new MxGroupBox();
			this.editForeignKeyButton			= new MxButton();
			this.saveForeignKeyButton			= new MxButton();
			this.cancelForeignKeyEditButton		= new MxButton();
			this.relatedTableNameTextBox		= new MxTextBox();
			this.foreignKeyPropertiesGroupBox.SuspendLayout();
			this.SuspendLayout();

			//
			// foreignKeysLabel.
			//
			this.foreignKeysLabel.FlatStyle	= FlatStyle.System;
			this.foreignKeysLabel.Location	= new System.Drawing.Point(8, 108);
			this.foreignKeysLabel.Name		= "_foreignKeysLabel";
			this.foreignKeysLabel.Text		= "外部キー(&K):";
			this.foreignKeysLabel.Size		= new System.Drawing.Size(84, 16);
			this.foreignKeysLabel.TabIndex	= 30;

			//
			// foreignKeysComboBox.
			//
			this.foreignKeysComboBox.AlwaysShowFocusCues= false;
			this.foreignKeysComboBox.Anchor			= (AnchorStyles.Top | AnchorStyles.Right) | AnchorStyles.Left;
            this.foreignKeysComboBox.DropDownStyle	= ComboBoxStyle.DropDownList;
			this.foreignKeysComboBox.FlatAppearance	= false;
			this.foreignKeysComboBox.Location		= new System.Drawing.Point(8, 124);
			this.foreignKeysComboBox.Name			= "_foreignKeysComboBox";
			this.foreignKeysComboBox.Size			= new System.Drawing.Size(316, 21);
			this.foreignKeysComboBox.TabIndex		= 40;
			this.foreignKeysComboBox.SelectedIndexChanged += new EventHandler(OnForeignKeysComboBoxSelectedIndexChanged);

			//
			// deleteForeignKeyButton
			//
			this.deleteForeignKeyButton.Anchor		= (AnchorStyles.Top | AnchorStyles.Right);
            this.deleteForeignKeyButton.FlatStyle   = FlatStyle.System;
			this.deleteForeignKeyButton.Location	= new System.Drawing.Point(332, 124);
			this.deleteForeignKeyButton.Name		= "_deleteForeignKeyButton";
			this.deleteForeignKeyButton.TabIndex	= 50;
			this.deleteForeignKeyButton.Text		= "削除(&D)...";
			this.deleteForeignKeyButton.Click		+= new EventHandler(OnDeleteForeignKeyButtonClick);

			//
			// newForeignKeyButton
			//
			this.newForeignKeyButton.Anchor		= (AnchorStyles.Top | AnchorStyles.Right);
            this.newForeignKeyButton.FlatStyle  = FlatStyle.System;
			this.newForeignKeyButton.Location	= new System.Drawing.Point(412, 124);
			this.newForeignKeyButton.Name		= "_newForeignKeyButton";
			this.newForeignKeyButton.TabIndex	= 60;
			this.newForeignKeyButton.Text		= "新規(&N)...";
			this.newForeignKeyButton.Click		+= new EventHandler(OnNewForeignKeyButtonClick);

			//
			// relatedTableLabel
			//
			this.relatedTableLabel.FlatStyle	= FlatStyle.System;
			this.relatedTableLabel.Location		= new System.Drawing.Point(8, 64);
			this.relatedTableLabel.Name			= "_relatedTableLabel";
			this.relatedTableLabel.Text			= "現在のテーブル(&C):";
			this.relatedTableLabel.Size			= new System.Drawing.Size(120, 16);
			this.relatedTableLabel.TabIndex		= 10;

			//
			// closeButton.
			//
			this.closeButton.Anchor				= (AnchorStyles.Bottom | AnchorStyles.Right);
            this.closeButton.DialogResult       = DialogResult.Cancel;
            this.closeButton.FlatStyle          = FlatStyle.System;
			this.closeButton.Location			= new System.Drawing.Point(412, 268);
			this.closeButton.Name				= "_closeButton";
			this.closeButton.TabIndex			= 170;
			this.closeButton.Text				= "閉じる(&L)";

			//
			// primaryTableLabel
			//
			this.primaryTableLabel.FlatStyle	= FlatStyle.System;
			this.primaryTableLabel.Location		= new System.Drawing.Point(12, 52);
			this.primaryTableLabel.Name			= "_primaryTableLabel";
			this.primaryTableLabel.Text			= "主テーブル(&T):";
			this.primaryTableLabel.Size			= new System.Drawing.Size(112, 16);
			this.primaryTableLabel.TabIndex		= 100;

			//
			// primaryTableComboBox
			//
			this.primaryTableComboBox.AlwaysShowFocusCues= false;
			this.primaryTableComboBox.Anchor			= (AnchorStyles.Top | AnchorStyles.Right) | AnchorStyles.Left;
            this.primaryTableComboBox.DropDownStyle		= ComboBoxStyle.DropDownList;
			this.primaryTableComboBox.FlatAppearance	= false;
			this.primaryTableComboBox.Location			= new System.Drawing.Point(128, 48);
			this.primaryTableComboBox.Name				= "_primaryTableComboBox";
			this.primaryTableComboBox.Size				= new System.Drawing.Size(180, 21);
			this.primaryTableComboBox.TabIndex			= 120;
			this.primaryTableComboBox.SelectedIndexChanged += new EventHandler(OnPrimaryTableComboBoxSelectedIndexChanged);

			//
			// primaryTableFieldLabel
			//
			this.primaryTableFieldLabel.FlatStyle		= FlatStyle.System;
			this.primaryTableFieldLabel.Location		= new System.Drawing.Point(12, 80);
			this.primaryTableFieldLabel.Name			= "_primaryTableFieldLabel";
			this.primaryTableFieldLabel.Text			= "主テーブルの列(&P):";
			this.primaryTableFieldLabel.Size			= new System.Drawing.Size(112, 16);
			this.primaryTableFieldLabel.TabIndex		= 130;

			//
			// primaryTableFieldComboBox
			//
			this.primaryTableFieldComboBox.AlwaysShowFocusCues= false;
			this.primaryTableFieldComboBox.DropDownStyle	= ComboBoxStyle.DropDownList;
			this.primaryTableFieldComboBox.FlatAppearance	= false;
			this.primaryTableFieldComboBox.Location			= new System.Drawing.Point(128, 76);
			this.primaryTableFieldComboBox.Name				= "_primaryTableFieldComboBox";
			this.primaryTableFieldComboBox.Size				= new System.Drawing.Size(180, 21);
			this.primaryTableFieldComboBox.TabIndex			= 140;

			//
			// relatedTableFieldLabel
			//
			this.relatedTableFieldLabel.FlatStyle		= FlatStyle.System;
			this.relatedTableFieldLabel.Location		= new System.Drawing.Point(12, 24);
			this.relatedTableFieldLabel.Name			= "_relatedTableFieldLabel";
			this.relatedTableFieldLabel.Text			= "外部キーの列(&F):";
			this.relatedTableFieldLabel.Size			= new System.Drawing.Size(112, 16);
			this.relatedTableFieldLabel.TabIndex		= 80;

			//
			// relatedTableFieldComboBox
			//
			this.relatedTableFieldComboBox.AlwaysShowFocusCues= false;
			this.relatedTableFieldComboBox.DropDownStyle	= ComboBoxStyle.DropDownList;
			this.relatedTableFieldComboBox.FlatAppearance	= false;
			this.relatedTableFieldComboBox.Location			= new System.Drawing.Point(128, 20);
			this.relatedTableFieldComboBox.Name				= "_relatedTableFieldComboBox";
			this.relatedTableFieldComboBox.Size				= new System.Drawing.Size(180, 21);
			this.relatedTableFieldComboBox.TabIndex			= 90;

			//
			// foreignKeyPropertiesGroupBox.
			//
			this.foreignKeyPropertiesGroupBox.Anchor		= ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Right) | AnchorStyles.Left;
			this.foreignKeyPropertiesGroupBox.Controls.AddRange(new Control[] {this.editForeignKeyButton, this.saveForeignKeyButton, this.primaryTableComboBox, this.relatedTableFieldLabel, this.primaryTableFieldLabel, this.primaryTableLabel, this.relatedTableFieldComboBox, this.primaryTableFieldComboBox, this.cancelForeignKeyEditButton});
            this.foreignKeyPropertiesGroupBox.FlatStyle     = FlatStyle.System;
			this.foreignKeyPropertiesGroupBox.Location		= new System.Drawing.Point(8, 152);
			this.foreignKeyPropertiesGroupBox.Name			= "_foreignKeyPropertiesGroupBox";
			this.foreignKeyPropertiesGroupBox.Size			= new System.Drawing.Size(480, 108);
			this.foreignKeyPropertiesGroupBox.TabStop		= false;
			this.foreignKeyPropertiesGroupBox.Text			= "外部キーのプロパティ";
			this.foreignKeyPropertiesGroupBox.TabIndex		= 70;

			//
			// editForeignKeyButton.
			//
			this.editForeignKeyButton.Anchor		= (AnchorStyles.Bottom | AnchorStyles.Right);
            this.editForeignKeyButton.FlatStyle     = FlatStyle.System;
			this.editForeignKeyButton.Location		= new System.Drawing.Point(316, 76);
			this.editForeignKeyButton.Name			= "_editForeignKeyButton";
			this.editForeignKeyButton.Text			= "編集(&E)";
			this.editForeignKeyButton.TabIndex		= 150;
			this.editForeignKeyButton.Click			+= new EventHandler(OnEditForeignKeyButtonClick);

			//
			// saveForeignKeyButton.
			//
			this.saveForeignKeyButton.Anchor		= (AnchorStyles.Bottom | AnchorStyles.Right);
            this.saveForeignKeyButton.FlatStyle     = FlatStyle.System;
			this.saveForeignKeyButton.Location		= new System.Drawing.Point(316, 76);
			this.saveForeignKeyButton.Name			= "_saveForeignKeyButton";
			this.saveForeignKeyButton.Visible		= false;
			this.saveForeignKeyButton.Text			= "保存(&S)";
			this.saveForeignKeyButton.TabIndex		= 150;
			this.saveForeignKeyButton.Click			+= new EventHandler(OnSaveForeignKeyButtonClick);

			//
			// cancelForeignKeyEditButton.
			//
			this.cancelForeignKeyEditButton.Anchor		= (AnchorStyles.Bottom | AnchorStyles.Right);
            this.cancelForeignKeyEditButton.FlatStyle   = FlatStyle.System;
			this.cancelForeignKeyEditButton.Location	= new System.Drawing.Point(396, 76);
			this.cancelForeignKeyEditButton.Name		= "_cancelForeignKeyEditButton";
			this.cancelForeignKeyEditButton.Text		= "キャンセル(&C)";
			this.cancelForeignKeyEditButton.TabIndex	= 160;
			this.cancelForeignKeyEditButton.Click		+= new EventHandler(OnCancelForeignKeyEditButtonClick);

			//
			// relatedTableNameTextBox.
			//
			this.relatedTableNameTextBox.Anchor			= (AnchorStyles.Top | AnchorStyles.Right) | AnchorStyles.Left;
			this.relatedTableNameTextBox.Location		= new System.Drawing.Point(8, 80);
			this.relatedTableNameTextBox.Name			= "_relatedTableNameTextBox";
			this.relatedTableNameTextBox.ReadOnly		= true;
			this.relatedTableNameTextBox.Size			= new System.Drawing.Size(480, 20);
			this.relatedTableNameTextBox.TabIndex		= 20;
			this.relatedTableNameTextBox.Text			= "";

			//
			// Form level.
			//
			this.AutoScaleBaseSize						= new System.Drawing.Size(5, 13);
			this.CancelButton							= this.closeButton;
			this.ClientSize								= new System.Drawing.Size(494, 296);
			this.Controls.AddRange(new Control[] {this.relatedTableNameTextBox, this.foreignKeyPropertiesGroupBox, this.closeButton, this.relatedTableLabel, this.newForeignKeyButton, this.deleteForeignKeyButton, this.foreignKeysComboBox, this.foreignKeysLabel});
			this.FormBorderStyle						= System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox							= false;
			this.MinimizeBox							= false;
			this.Name									= "DbForeignKeyEditorForm";
			this.ShowInTaskbar							= false;
			this.StartPosition							= FormStartPosition.CenterParent;
			this.TaskCaption							= "データベース 外部キー エディタ";
			this.TaskDescription						= "現在のテーブルの外部キーの作成と編集を支援します。";
			this.Text									= "データベース 外部キー エディタ";
			this.foreignKeyPropertiesGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region Properties

		private IMxUIService UIService
		{
			get
			{
				// Looked up from the service provider on every access and used only for error
				// reports.
				return (IMxUIService)ServiceProvider.GetService(typeof(IMxUIService));
			}
		}

		#endregion

		#region Event Handlers

		#region OnCancelForeignKeyEditButtonClick

		private void OnCancelForeignKeyEditButtonClick(object sender, EventArgs e)
		{
			// Dropping back to browsing and then reloading from the selected key discards whatever
			// the user picked in the property combo boxes.
			SetEditMode(EditMode.None);
			OnForeignKeysComboBoxSelectedIndexChanged(null, new EventArgs());
		}

		#endregion

		#region OnClosing

		/// <summary>
		/// Closing the dialog.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			if (this.currentEditMode != EditMode.None)
			{
				// The default button is No, so pressing Enter keeps the dialog open. Any answer
				// other than Yes cancels the close.
				DialogResult result = MessageBox.Show("外部キーが更新されています。このまま終了すると更新内容は失われます。終了しますか？", "Db Foreign Key Editor", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

				if (result != DialogResult.Yes)
				{
					e.Cancel = true;
				}
			}

			base.OnClosing (e);
		}

		#endregion

		#region OnDeleteForeignKeyButtonClick

		private void OnDeleteForeignKeyButtonClick(object sender, EventArgs e)
		{
			DBEngine.Key key = GetSelectedKey();

			if (key == null)
			{
				return;
			}

			// In the format string, {0} is the key name and {1} is the table name.
			DialogResult result = MessageBox.Show(string.Format("テーブル「{1}」の外部キー「{0}」を削除してもよろしいですか？", key.Name, this.table.Name), "外部キーの削除", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

			if (result == DialogResult.Yes)
			{
				Cursor currentCursor = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;

				try
				{
					this.table.Database.Connect();

					// The return sits inside try, so the finally block still disconnects and
					// restores the cursor.
					if (!key.Delete())
					{
						UIService.ReportError("外部キーの削除時にエラーが発生しました。", "外部キーの削除エラー", false);
						return;
					}

					// The list holds key names as strings, so the item is removed by name.
					this.foreignKeysComboBox.Items.Remove(key.Name);

					if (this.foreignKeysComboBox.Items.Count > 0)
					{
						this.foreignKeysComboBox.SelectedIndex = 0;
					}

					// Called directly because an emptied list sets no index and so raises no
					// event. The handler's empty branch then disables the properties and the
					// delete button.
					OnForeignKeysComboBoxSelectedIndexChanged(null, new EventArgs());
				}
				catch (Exception exception)
				{
					UIService.ReportError(exception, "外部キーの削除エラー", false);
				}
				finally
				{
					this.table.Database.Disconnect();
					Cursor.Current = currentCursor;
				}
			}
		}

		#endregion

		#region OnEditForeignKeyButtonClick

		private void OnEditForeignKeyButtonClick(object sender, EventArgs e)
		{
			SetEditMode(EditMode.Edit);
		}
		
		#endregion

		#region OnForeignKeysComboBoxSelectedIndexChanged

		private void OnForeignKeysComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.doNotUpdateKey)
			{
				return;
			}

			// No keys listed: lock and clear the properties so nothing stale is shown or
			// deletable.
			if (this.foreignKeysComboBox.Items.Count == 0)
			{
				this.foreignKeyPropertiesGroupBox.Enabled		= false;
			
				this.primaryTableComboBox.SelectedItem			= null;
				this.relatedTableFieldComboBox.SelectedItem		= null;
				this.primaryTableFieldComboBox.SelectedItem		= null;

				this.deleteForeignKeyButton.Enabled				= false;

				return;
			}

			Cursor currentCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			try
			{
				this.table.Database.Connect();

				DBEngine.Key key = GetSelectedKey();

				if (key == null)
				{
					return;
				}

				this.foreignKeyPropertiesGroupBox.Enabled		= true;
			
				this.primaryTableComboBox.SelectedItem			= key.ReferencedTableName;
				// Keys[0] is the local column, which CreateKey stores as the first argument of
				// ReferencedColumns.Add. Only keys with exactly one column pair get listed, so
				// index 0 exists.
				this.relatedTableFieldComboBox.SelectedItem		= key.ReferencedColumns.Keys[0];

				// Called explicitly so the primary column list is reloaded and selected even when
				// the table selection above did not change.
				OnPrimaryTableComboBoxSelectedIndexChanged(null, new EventArgs());

				this.deleteForeignKeyButton.Enabled				= true;
			}
			catch (Exception exception)
			{
				UIService.ReportError(exception, "キー情報の更新エラー", false);
			}
			finally
			{
				this.table.Database.Disconnect();
				Cursor.Current = currentCursor;
			}
		}
		
		#endregion

		#region OnLoad

		/// <summary>
		/// Raises the Load event.
		/// </summary>
		/// <param name="e">A EventArgs that contains the event data.</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			// Everything stays disabled until the lists are filled.
			this.foreignKeyPropertiesGroupBox.Enabled	= false;
			this.deleteForeignKeyButton.Enabled			= false;
			this.newForeignKeyButton.Enabled			= false;
			this.foreignKeysComboBox.Enabled = false;

			Cursor currentCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			try
			{
				this.table.Database.Connect();
				this.table.Refresh();

				this.relatedTableNameTextBox.Text = this.table.Name;

				foreach (DBEngine.Key key in this.table.Keys)
				{
					if (IsValidForeignKey(key))
					{
						this.foreignKeysComboBox.Items.Add(key.Name);
					}
				}

				// Every table in the database is offered as a primary table, including this table
				// itself.
				foreach (DBEngine.Table table in this.table.Database.Tables)
				{
					this.primaryTableComboBox.Items.Add(table.Name);
				}

				this.relatedTableFieldComboBox.Items.Clear();

				foreach (DBEngine.Column column in this.table.Columns)
				{
					this.relatedTableFieldComboBox.Items.Add(column.Name);
				}

				SetEditMode(EditMode.None);
			}
			catch (Exception exception)
			{
				UIService.ReportError(exception, "キーエディタの開始エラー", false);
			}
			finally
			{
				// The New button is enabled even if loading failed. The key list is enabled and
				// its first entry selected only when at least one key was found.
				this.newForeignKeyButton.Enabled = true;

				if (this.foreignKeysComboBox.Items.Count > 0)
				{
					this.foreignKeysComboBox.Enabled = true;
					this.foreignKeysComboBox.SelectedIndex = 0;
				}

				// The explicit refresh also covers the empty list, where no index is set and no
				// event fires.
				OnForeignKeysComboBoxSelectedIndexChanged(null, new EventArgs());

				this.table.Database.Disconnect();
				Cursor.Current = currentCursor;
			}
		}

		#endregion

		#region OnNewForeignKeyButtonClick

		private void OnNewForeignKeyButtonClick(object sender, EventArgs e)
		{
			SetEditMode(EditMode.New);

			// Setting -1 and then 0 forces two real index changes, so the handler runs even if
			// index 0 was already selected. The -1 pass clears the column selection. The 0 pass,
			// in New mode, loads the first table's columns and selects the first one.
			this.primaryTableComboBox.SelectedIndex = -1;
			this.primaryTableComboBox.SelectedIndex = 0;
		}
		
		#endregion

		#region OnPrimaryTableComboBoxSelectedIndexChanged

		private void OnPrimaryTableComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.primaryTableComboBox.SelectedItem == null)
			{
				this.primaryTableFieldComboBox.SelectedIndex = -1;

				return;
			}

			Cursor currentCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			try
			{
				this.table.Database.Connect();

				// Looks the table up by the displayed name. A null result means no table of that
				// name was found.
				DBEngine.Table primaryTable = this.table.Database.Tables[(string)this.primaryTableComboBox.SelectedItem];

				if (primaryTable == null)
				{
					MessageBox.Show("この外部キーの主テーブルが見つかりませんでした。", "外部キーエラー");
					return;
				}

				this.primaryTableFieldComboBox.Items.Clear();

				foreach (DBEngine.Column column in primaryTable.Columns)
				{
					this.primaryTableFieldComboBox.Items.Add(column.Name);
				}

				// When browsing or editing, the stored column of the selected key is shown. When
				// creating, the first column is chosen.
				if (this.currentEditMode != EditMode.New)
				{
					DBEngine.Key key = GetSelectedKey();

					if (key != null)
					{
						this.primaryTableFieldComboBox.SelectedItem		= key.ReferencedColumns[0];
					}
				}
				else
				{
					if (this.primaryTableComboBox.Items.Count > 0)
					{
						this.primaryTableFieldComboBox.SelectedIndex = 0;
					}
				}
			}
			catch (Exception exception)
			{
				UIService.ReportError(exception, "キー情報の更新エラー", false);
			}
			finally
			{
				this.table.Database.Disconnect();
				Cursor.Current = currentCursor;
			}
		}

		#endregion

		#region OnSaveForeignKeyButtonClick

		private void OnSaveForeignKeyButtonClick(object sender, EventArgs e)
		{
			// All three selections are required, because CreateKey casts each one to a string for
			// the new column pair.
			if (this.primaryTableComboBox.SelectedItem == null ||
				this.primaryTableFieldComboBox.SelectedItem == null ||
				this.relatedTableFieldComboBox.SelectedItem == null)
			{
				MessageBox.Show("外部キーを保存できませんでした。主テーブルと現在のテーブルの両方のフィールドを選択していることを確認してください。", "Db Foreign Key Editor");
				return;
			}

			if (this.currentEditMode == EditMode.New)
			{
				Cursor currentCursor = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;

				try
				{
					this.table.Database.Connect();

					// CreateKey adds the new key's name to the list and selects it before the mode
					// is reset.
					CreateKey();
					SetEditMode(EditMode.None);

					OnForeignKeysComboBoxSelectedIndexChanged(null, new EventArgs());
				}
				catch (Exception exception)
				{
					UIService.ReportError(exception, "キーの新規作成エラー", false);
				}
				finally
				{
					this.table.Database.Disconnect();
					Cursor.Current = currentCursor;
				}
			}
			else if (this.currentEditMode == EditMode.Edit)
			{
				Cursor currentCursor = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;

				DBEngine.Key oldKey = null;

				try
				{
					this.table.Database.Connect();

					// The old key is captured before CreateKey changes the list selection to the
					// new key's name.
					oldKey = GetSelectedKey();
										
					// Creating before deleting means a failed create throws into the catch with
					// the old key untouched, and the mode stays Edit.
					CreateKey();

					if (oldKey != null &&
						oldKey.Delete())
					{
						this.foreignKeysComboBox.Items.Remove(oldKey.Name);
						OnForeignKeysComboBoxSelectedIndexChanged(null, new EventArgs());

						SetEditMode(EditMode.None);
					}
					else
					{
						// Reached when the old key was not found or its delete failed. The new key
						// is already listed, and the mode stays Edit.
						UIService.ReportError("外部キーの削除時にエラーが発生しました。", "外部キーの削除エラー", false);
					}
				}
				catch (Exception exception)
				{
					UIService.ReportError(exception, "キーの編集エラー", false);
				}
				finally
				{
					this.table.Database.Disconnect();
					Cursor.Current = currentCursor;
				}
			}
		}
		
		#endregion
		#endregion

		#region CreateKey

		/// <summary>
		/// Creates a new foreign key.
		/// </summary>
		private void CreateKey()
		{
			// Builds a foreign key on this table that references the chosen primary table, with
			// one pair mapping the local column to the primary column.
			DBEngine.Key newKey = new DBEngine.Key(this.table);
			newKey.KeyType = DBEngine.KeyType.ForeignKey;
			newKey.ReferencedTableName = (string)this.primaryTableComboBox.SelectedItem;
			newKey.ReferencedColumns.Add((string)this.relatedTableFieldComboBox.SelectedItem, (string)this.primaryTableFieldComboBox.SelectedItem);

			CreateKey(newKey, true);
		}

		/// <summary>
		/// Creates a new key.
		/// </summary>
		private void CreateKey(DBEngine.Key newKey, bool autoSelect)
		{
			this.table.CreateKey(newKey);

			// Refresh reloads Keys so the stored key, under the name it was given, can be found.
			this.table.Refresh();

			// The new key is taken to be the first valid foreign key whose name is not yet listed.
			// break adds at most one. If none qualifies, the list is left unchanged.
			foreach (DBEngine.Key key in this.table.Keys)
			{
				if (IsValidForeignKey(key) &&
					!this.foreignKeysComboBox.Items.Contains(key.Name))
				{
					int index = this.foreignKeysComboBox.Items.Add(key.Name);

					// With autoSelect false, the selection moves without reloading the properties.
					// The only caller here passes true.
					if (!autoSelect)
					{
						this.doNotUpdateKey = true;
					}

					this.foreignKeysComboBox.SelectedIndex = index;
					this.doNotUpdateKey = false;

					break;
				}
			}
		}
		#endregion

		#region GetSelectedKey

		/// <summary>
		/// Linear search by name among foreign keys. Returns null when nothing is selected, no key
		/// matches, or reading Keys throws, which is also reported. Unlike the list filling, it
		/// does not check the column count.
		/// </summary>
		private DBEngine.Key GetSelectedKey()
		{
			if (this.foreignKeysComboBox.SelectedItem == null)
			{
				return null;
			}

			try
			{
				DBEngine.Key selectedKey = null;

				foreach (DBEngine.Key key in this.table.Keys)
				{
					if (key.KeyType == DBEngine.KeyType.ForeignKey &&
						key.Name == (string)this.foreignKeysComboBox.SelectedItem)
					{
						selectedKey = key;
						break;
					}
				}

				return selectedKey;
			}
			catch (Exception exception)
			{
				UIService.ReportError(exception, "キー情報の取得時にエラーが発生しました。", false);

				return null;
			}
		}
		#endregion

		#region IsValidForeignKey

		private bool IsValidForeignKey(DBEngine.Key key)
		{
			// Only keys with exactly one column pair are shown, since the form edits a single
			// pair. For example, a two-column foreign key returns false and is never listed.
			return key.KeyType == DBEngine.KeyType.ForeignKey && key.ReferencedColumns.Count == 1;
		}
		
		#endregion

		#region SetEditMode

		/// <summary>
		/// Sets the edit mode.
		/// </summary>
		/// <param name="editMode">A value from the EditMode enum.</param>
		private void SetEditMode(EditMode editMode)
		{
			currentEditMode = editMode;

			switch (editMode)
			{
				case EditMode.None:
				{
					// The group stays enabled if a key is selected. The delete button is left as
					// the key refresh set it.
					if (this.foreignKeysComboBox.SelectedItem == null)
					{
						this.foreignKeyPropertiesGroupBox.Enabled		= false;
					}

					this.editForeignKeyButton.Visible				= true;

					this.saveForeignKeyButton.Visible				= false;
					this.cancelForeignKeyEditButton.Enabled			= false;

					this.closeButton.Enabled						= true;

					this.foreignKeysComboBox.Enabled				= true;
					this.newForeignKeyButton.Enabled				= true;

					this.primaryTableComboBox.Enabled				= false;
					this.primaryTableFieldComboBox.Enabled			= false;
					this.relatedTableFieldComboBox.Enabled			= false;

					break;
				}
				case EditMode.Edit:
				case EditMode.New:
				{
					this.foreignKeyPropertiesGroupBox.Enabled			= true;
					
					this.editForeignKeyButton.Visible						= false;

					this.saveForeignKeyButton.Visible						= true;
					this.cancelForeignKeyEditButton.Enabled					= true;
					
					// Locking the key list, New, Delete and Close keeps the selection fixed while
					// an edit is open. Save and Cancel are the only ways out apart from closing
					// with confirmation.
					this.closeButton.Enabled								= false;

					this.foreignKeysComboBox.Enabled						= false;
					this.newForeignKeyButton.Enabled						= false;
					this.deleteForeignKeyButton.Enabled						= false;

					this.primaryTableComboBox.Enabled						= true;
					this.primaryTableFieldComboBox.Enabled					= true;
					this.relatedTableFieldComboBox.Enabled					= true;

					break;
				}
			}
		}
		
		#endregion
	}
}
