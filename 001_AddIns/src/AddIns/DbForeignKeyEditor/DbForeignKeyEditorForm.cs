/*
 * A Windows Forms dialog for viewing, creating, replacing and deleting the single-column foreign
 * keys of one database table. OnLoad connects to the table's database and fills three lists: the
 * table's valid foreign keys, every table in the database as a possible primary table, and the
 * current table's columns. Choosing a key runs OnForeignKeysComboBoxSelectedIndexChanged, which
 * copies the key into the property controls and then calls
 * OnPrimaryTableComboBoxSelectedIndexChanged to load the primary table's columns. SetEditMode
 * switches the controls between browsing and editing. _currentEditMode decides what Save does and
 * whether closing the form asks for confirmation. Each handler that reads the database wraps its
 * work in Connect and Disconnect and shows a wait cursor meanwhile.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Microsoft.Matrix.UIComponents;
using Microsoft.Matrix.Core.Plugins;
using Microsoft.Matrix.Packages.DBAdmin.DBEngine;

namespace Microsoft.Matrix.AddIns.DbForeignKeyEditor
{
	public class DbForeignKeyEditorForm : AddInForm
	{
		public DbForeignKeyEditorForm(DbForeignKeyEditorAddIn addIn, Table table) :
			base(addIn)
		{
			InitializeComponent();

			// The table is first used in OnLoad, so it must be non-null by the time the form is
			// shown.
			_table = table;
		}

		#region Properties

		IMxUIService UIService
		{
			// Resolved from ServiceProvider on every access; it is used only to report errors.
			get { return (IMxUIService) ServiceProvider.GetService(typeof(IMxUIService)); }
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Leaves edit mode, then reloads the selected key's stored values, which discards any
		/// choices made in the property controls.
		/// </summary>
		private void OnCancelForeignKeyEditButtonClick(object sender, EventArgs e)
		{
			SetEditMode(EditMode.None);
			OnForeignKeysComboBoxSelectedIndexChanged(null, EventArgs.Empty);
		}

		private void OnDeleteForeignKeyButtonClick(object sender, System.EventArgs e)
		{
			Key selectedKey = GetSelectedKey();

			if (selectedKey == null)
				return;
			else
			{
				// Button2 makes No the default, so pressing Enter does not delete the key.
				DialogResult result = MessageBox.Show(
					string.Format("Are you sure you want to delete the foreign key '{0}' in table '{1}'?", selectedKey.Name, _table.Name),
					"Delete Foreign Key",
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Question,
					MessageBoxDefaultButton.Button2);

				if (result == DialogResult.Yes)
				{
					Cursor oldCursor = Cursor.Current;
					Cursor.Current = Cursors.WaitCursor;

					try
					{
						_table.Database.Connect();

						if (!selectedKey.Delete())
						{
							UIService.ReportError("There was an unknown error deleting ths foreign key.", "Error deleting foreign key", false);
							// The finally block still disconnects and restores the cursor after
							// this early return.
							return;
						}

						_foreignKeysComboBox.Items.Remove(selectedKey.Name);

						// When the list is now empty, SelectedIndex is not set and no selection
						// event fires. The explicit call below disables the group box and the
						// delete button in that case.
						if (_foreignKeysComboBox.Items.Count > 0)
							_foreignKeysComboBox.SelectedIndex = 0;

						OnForeignKeysComboBoxSelectedIndexChanged(null, EventArgs.Empty);
					}
					catch (Exception ex)
					{
						UIService.ReportError(ex, "Error deleting foreign key", false);
					}
					finally
					{
						_table.Database.Disconnect();
						Cursor.Current = oldCursor;
					}
				}
			}
		}

		private void OnEditForeignKeyButtonClick(object sender, System.EventArgs e)
		{
			SetEditMode(EditMode.Edit);
		}

		private void OnForeignKeysComboBoxSelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Set only inside CreateKey(Key, bool) when autoSelect is false, so that programmatic
			// selection does not reload the controls.
			if (_doNotUpdateKey)
				return;

			if (_foreignKeysComboBox.Items.Count == 0)
			{
				_foreignKeyPropertiesGroupBox.Enabled = false;
				_primaryTableComboBox.SelectedItem = null;
				_relatedTableFieldComboBox.SelectedItem = null;
				_primaryTableFieldComboBox.SelectedItem = null;
				
				_deleteForeignKeyButton.Enabled = false;
			}
			else
			{
				Cursor oldCursor = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;

				try
				{
					_table.Database.Connect();

					Key key = GetSelectedKey();

					if (key == null)
						return;

					_foreignKeyPropertiesGroupBox.Enabled = true;
					_primaryTableComboBox.SelectedItem = key.ReferencedTableName;
					// IsValidForeignKey only lists keys with exactly one column pair, so index 0
					// is the only entry. Its key is this table's column, as CreateKey adds it.
					_relatedTableFieldComboBox.SelectedItem = key.ReferencedColumns.Keys[0];
					// Called directly because assigning the same SelectedItem again does not raise
					// SelectedIndexChanged. Without this call, the primary field list would keep
					// the columns of the previously viewed table.
					OnPrimaryTableComboBoxSelectedIndexChanged(null, EventArgs.Empty);

					_deleteForeignKeyButton.Enabled = true;
				}
				catch (Exception ex)
				{
					UIService.ReportError(ex, "Error updating key information", false);
				}
				finally
				{
					_table.Database.Disconnect();
					Cursor.Current = oldCursor;
				}
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			if (_currentEditMode != EditMode.None)
			{
				DialogResult result = MessageBox.Show(
					"A foreign key is currently being edited, are you sure you want to exit? All changes will be lost.",
					"Db Foreign Key Editor",
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Exclamation,
					MessageBoxDefaultButton.Button2);

				// No is the default button. Any answer other than Yes cancels the close and keeps
				// the edit.
				if (result != DialogResult.Yes)
					e.Cancel = true;
			}

			base.OnClosing(e);
		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);
			
			// Controls start disabled, so nothing can be used while loading or after a failed
			// load.
			_foreignKeyPropertiesGroupBox.Enabled = false;
			_deleteForeignKeyButton.Enabled = false;
			_newForeignKeyButton.Enabled = false;
			_foreignKeysComboBox.Enabled = false;

			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			try
			{
				_table.Database.Connect();

				_table.Refresh();
				_relatedTableNameTextBox.Text = _table.Name;

				foreach (Key key in _table.Keys)
				{
					if (IsValidForeignKey(key))
						_foreignKeysComboBox.Items.Add(key.Name);
                }

				foreach (Table table in _table.Database.Tables)
					_primaryTableComboBox.Items.Add(table.Name);

				_relatedTableFieldComboBox.Items.Clear();

				foreach (Column column in _table.Columns)
					_relatedTableFieldComboBox.Items.Add(column.Name);
				
				SetEditMode(EditMode.None);
			}
			catch (Exception ex)
			{
				UIService.ReportError(ex, "Error opening key editor", false);
			}
			finally
			{
				// Runs even if loading threw, so New stays usable. Setting SelectedIndex to 0
				// fires the selection handler. The explicit call that follows covers an empty
				// list, where no event fires.
				_newForeignKeyButton.Enabled = true;

				if (_foreignKeysComboBox.Items.Count > 0)
				{
					_foreignKeysComboBox.Enabled = true;
					_foreignKeysComboBox.SelectedIndex = 0;
				}

				OnForeignKeysComboBoxSelectedIndexChanged(null, EventArgs.Empty);

				_table.Database.Disconnect();
				Cursor.Current = oldCursor;
			}
		}

		private void OnNewForeignKeyButtonClick(object sender, System.EventArgs e)
		{
			SetEditMode(EditMode.New);
			// Going to -1 and then to 0 guarantees a SelectedIndexChanged event even when index 0
			// was already selected. The field list is then reloaded and, in New mode, its first
			// column is chosen.
			_primaryTableComboBox.SelectedIndex = -1;
			_primaryTableComboBox.SelectedIndex = 0;
		}

		private void OnPrimaryTableComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			// Clearing the field selection keeps it from pointing at a column of a table that is
			// no longer chosen.
			if (_primaryTableComboBox.SelectedItem == null)
			{
				_primaryTableFieldComboBox.SelectedIndex = -1;
				return;
			}

			Cursor oldCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			
			try
			{
				_table.Database.Connect();

				Table primaryTable = _table.Database.Tables[(string) _primaryTableComboBox.SelectedItem];

				if (primaryTable == null)
				{
					MessageBox.Show("The primary table for this foreign key could not be found in the database.", "Foreign Key Error");
					return;
				}

				// The list is rebuilt from scratch for each primary table, so it never mixes
				// columns from two tables.
				_primaryTableFieldComboBox.Items.Clear();

				foreach (Column column in primaryTable.Columns)
					_primaryTableFieldComboBox.Items.Add(column.Name);

				// While browsing or editing, the stored key's referenced column is shown. For a
				// new key, the first column is preselected.
				if (_currentEditMode != EditMode.New)
				{
					Key key = GetSelectedKey();

					if (key != null)
						_primaryTableFieldComboBox.SelectedItem = key.ReferencedColumns[0];
				}
				else if (_primaryTableComboBox.Items.Count > 0)
					_primaryTableFieldComboBox.SelectedIndex = 0;
			}
			catch (Exception ex)
			{
				UIService.ReportError(ex, "Error updating key information", false);
			}
			finally
			{
				_table.Database.Disconnect();
				Cursor.Current = oldCursor;
			}
		}

		private void OnSaveForeignKeyButtonClick(object sender, System.EventArgs e)
		{
			// All three selections are required because CreateKey casts each of them into the new
			// key's single column pair.
			if (_primaryTableComboBox.SelectedItem == null ||
				_primaryTableFieldComboBox.SelectedItem == null ||
				_relatedTableFieldComboBox.SelectedItem == null)
			{
				MessageBox.Show("The foreign key cannot be saved. Check and make sure that you have selected a table field for both the primary table and the current table.",
					"Db Foreign Key Editor");
				return;
			}

			if (_currentEditMode == EditMode.New)
			{
				Cursor oldCursor = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;
				
				try
				{
					_table.Database.Connect();

					CreateKey();

					// CreateKey has already added and selected the new key, and SetEditMode(None)
					// leaves the delete button as it was. The explicit refresh reloads the
					// controls and re-enables Delete.
					SetEditMode(EditMode.None);
					OnForeignKeysComboBoxSelectedIndexChanged(null, EventArgs.Empty);
				}
				catch (Exception ex)
				{
					UIService.ReportError(ex, "Error creating new key", false);
				}
				finally
				{
					_table.Database.Disconnect();
					Cursor.Current = oldCursor;
				}
			}
			else if (_currentEditMode == EditMode.Edit)
			{
				Cursor oldCursor = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;

				Key oldKey = null;

				try
				{
					_table.Database.Connect();

					// The old key is captured before CreateKey changes the list's selection to the
					// new key.
					oldKey = GetSelectedKey();

					CreateKey();

					// The replacement is created before the old key is deleted, so the old key is
					// removed only after a new one exists. If deletion fails, an error is reported
					// and the form stays in edit mode.
					if (oldKey != null && oldKey.Delete())
					{
						_foreignKeysComboBox.Items.Remove(oldKey.Name);
						OnForeignKeysComboBoxSelectedIndexChanged(null, EventArgs.Empty);
						SetEditMode(EditMode.None);
					}
					else
					{
						UIService.ReportError("There was an unknown error deleting ths foreign key.", "Error deleting foreign key", false);
					}
				}
				catch (Exception ex)
				{
					UIService.ReportError(ex, "Error editing key.", false);
				}
				finally
				{
					_table.Database.Disconnect();
					Cursor.Current = oldCursor;
				}
			}
		}

		#endregion

		#region Private Methods

		private void InitializeComponent()
		{
			this._foreignKeysLabel = new Microsoft.Matrix.UIComponents.MxLabel();
			this._foreignKeysComboBox = new Microsoft.Matrix.UIComponents.MxComboBox();
			this._deleteForeignKeyButton = new Microsoft.Matrix.UIComponents.MxButton();
			this._newForeignKeyButton = new Microsoft.Matrix.UIComponents.MxButton();
			this._relatedTableLabel = new Microsoft.Matrix.UIComponents.MxLabel();
			this._closeButton = new Microsoft.Matrix.UIComponents.MxButton();
			this._primaryTableLabel = new Microsoft.Matrix.UIComponents.MxLabel();
			this._primaryTableComboBox = new Microsoft.Matrix.UIComponents.MxComboBox();
			this._primaryTableFieldLabel = new Microsoft.Matrix.UIComponents.MxLabel();
			this._primaryTableFieldComboBox = new Microsoft.Matrix.UIComponents.MxComboBox();
			this._relatedTableFieldLabel = new Microsoft.Matrix.UIComponents.MxLabel();
			this._relatedTableFieldComboBox = new Microsoft.Matrix.UIComponents.MxComboBox();
			this._foreignKeyPropertiesGroupBox = new Microsoft.Matrix.UIComponents.MxGroupBox();
			this._editForeignKeyButton = new Microsoft.Matrix.UIComponents.MxButton();
			this._saveForeignKeyButton = new Microsoft.Matrix.UIComponents.MxButton();
			this._cancelForeignKeyEditButton = new Microsoft.Matrix.UIComponents.MxButton();
			this._relatedTableNameTextBox = new Microsoft.Matrix.UIComponents.MxTextBox();
			this._foreignKeyPropertiesGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// _foreignKeysLabel
			// 
			this._foreignKeysLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._foreignKeysLabel.Location = new System.Drawing.Point(8, 108);
			this._foreignKeysLabel.Name = "_foreignKeysLabel";
			this._foreignKeysLabel.Size = new System.Drawing.Size(84, 16);
			this._foreignKeysLabel.TabIndex = 30;
			this._foreignKeysLabel.Text = "Foreign &keys:";
			// 
			// _foreignKeysComboBox
			// 
			this._foreignKeysComboBox.AlwaysShowFocusCues = false;
			this._foreignKeysComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this._foreignKeysComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._foreignKeysComboBox.FlatAppearance = false;
			this._foreignKeysComboBox.Location = new System.Drawing.Point(8, 124);
			this._foreignKeysComboBox.Name = "_foreignKeysComboBox";
			this._foreignKeysComboBox.Size = new System.Drawing.Size(316, 21);
			this._foreignKeysComboBox.TabIndex = 40;
			this._foreignKeysComboBox.SelectedIndexChanged += new System.EventHandler(this.OnForeignKeysComboBoxSelectedIndexChanged);
			// 
			// _deleteForeignKeyButton
			// 
			this._deleteForeignKeyButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this._deleteForeignKeyButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._deleteForeignKeyButton.Location = new System.Drawing.Point(332, 124);
			this._deleteForeignKeyButton.Name = "_deleteForeignKeyButton";
			this._deleteForeignKeyButton.TabIndex = 50;
			this._deleteForeignKeyButton.Text = "&Delete...";
			this._deleteForeignKeyButton.Click += new System.EventHandler(this.OnDeleteForeignKeyButtonClick);
			// 
			// _newForeignKeyButton
			// 
			this._newForeignKeyButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this._newForeignKeyButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._newForeignKeyButton.Location = new System.Drawing.Point(412, 124);
			this._newForeignKeyButton.Name = "_newForeignKeyButton";
			this._newForeignKeyButton.TabIndex = 60;
			this._newForeignKeyButton.Text = "&New...";
			this._newForeignKeyButton.Click += new System.EventHandler(this.OnNewForeignKeyButtonClick);
			// 
			// _relatedTableLabel
			// 
			this._relatedTableLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._relatedTableLabel.Location = new System.Drawing.Point(8, 64);
			this._relatedTableLabel.Name = "_relatedTableLabel";
			this._relatedTableLabel.Size = new System.Drawing.Size(84, 16);
			this._relatedTableLabel.TabIndex = 10;
			this._relatedTableLabel.Text = "&Current table:";
			// 
			// _closeButton
			// 
			this._closeButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this._closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._closeButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._closeButton.Location = new System.Drawing.Point(412, 268);
			this._closeButton.Name = "_closeButton";
			this._closeButton.TabIndex = 170;
			this._closeButton.Text = "Close";
			// 
			// _primaryTableLabel
			// 
			this._primaryTableLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._primaryTableLabel.Location = new System.Drawing.Point(12, 52);
			this._primaryTableLabel.Name = "_primaryTableLabel";
			this._primaryTableLabel.Size = new System.Drawing.Size(112, 16);
			this._primaryTableLabel.TabIndex = 100;
			this._primaryTableLabel.Text = "Primary &table:";
			// 
			// _primaryTableComboBox
			// 
			this._primaryTableComboBox.AlwaysShowFocusCues = false;
			this._primaryTableComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this._primaryTableComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._primaryTableComboBox.FlatAppearance = false;
			this._primaryTableComboBox.Location = new System.Drawing.Point(128, 48);
			this._primaryTableComboBox.Name = "_primaryTableComboBox";
			this._primaryTableComboBox.Size = new System.Drawing.Size(180, 21);
			this._primaryTableComboBox.TabIndex = 120;
			this._primaryTableComboBox.SelectedIndexChanged += new System.EventHandler(this.OnPrimaryTableComboBoxSelectedIndexChanged);
			// 
			// _primaryTableFieldLabel
			// 
			this._primaryTableFieldLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._primaryTableFieldLabel.Location = new System.Drawing.Point(12, 80);
			this._primaryTableFieldLabel.Name = "_primaryTableFieldLabel";
			this._primaryTableFieldLabel.Size = new System.Drawing.Size(112, 16);
			this._primaryTableFieldLabel.TabIndex = 130;
			this._primaryTableFieldLabel.Text = "&Primary table field:";
			// 
			// _primaryTableFieldComboBox
			// 
			this._primaryTableFieldComboBox.AlwaysShowFocusCues = false;
			this._primaryTableFieldComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._primaryTableFieldComboBox.FlatAppearance = false;
			this._primaryTableFieldComboBox.Location = new System.Drawing.Point(128, 76);
			this._primaryTableFieldComboBox.Name = "_primaryTableFieldComboBox";
			this._primaryTableFieldComboBox.Size = new System.Drawing.Size(180, 21);
			this._primaryTableFieldComboBox.TabIndex = 140;
			// 
			// _relatedTableFieldLabel
			// 
			this._relatedTableFieldLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._relatedTableFieldLabel.Location = new System.Drawing.Point(12, 24);
			this._relatedTableFieldLabel.Name = "_relatedTableFieldLabel";
			this._relatedTableFieldLabel.Size = new System.Drawing.Size(112, 16);
			this._relatedTableFieldLabel.TabIndex = 80;
			this._relatedTableFieldLabel.Text = "&Foreign key field:";
			// 
			// _relatedTableFieldComboBox
			// 
			this._relatedTableFieldComboBox.AlwaysShowFocusCues = false;
			this._relatedTableFieldComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._relatedTableFieldComboBox.FlatAppearance = false;
			this._relatedTableFieldComboBox.Location = new System.Drawing.Point(128, 20);
			this._relatedTableFieldComboBox.Name = "_relatedTableFieldComboBox";
			this._relatedTableFieldComboBox.Size = new System.Drawing.Size(180, 21);
			this._relatedTableFieldComboBox.TabIndex = 90;
			// 
			// _foreignKeyPropertiesGroupBox
			// 
			this._foreignKeyPropertiesGroupBox.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this._foreignKeyPropertiesGroupBox.Controls.AddRange(new System.Windows.Forms.Control[] {
																										this._editForeignKeyButton,
																										this._saveForeignKeyButton,
																										this._primaryTableComboBox,
																										this._relatedTableFieldLabel,
																										this._primaryTableFieldLabel,
																										this._primaryTableLabel,
																										this._relatedTableFieldComboBox,
																										this._primaryTableFieldComboBox,
																										this._cancelForeignKeyEditButton});
			this._foreignKeyPropertiesGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._foreignKeyPropertiesGroupBox.Location = new System.Drawing.Point(8, 152);
			this._foreignKeyPropertiesGroupBox.Name = "_foreignKeyPropertiesGroupBox";
			this._foreignKeyPropertiesGroupBox.Size = new System.Drawing.Size(480, 108);
			this._foreignKeyPropertiesGroupBox.TabIndex = 70;
			this._foreignKeyPropertiesGroupBox.TabStop = false;
			this._foreignKeyPropertiesGroupBox.Text = "Foreign key properties";
			// 
			// _editForeignKeyButton
			// 
			this._editForeignKeyButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this._editForeignKeyButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._editForeignKeyButton.Location = new System.Drawing.Point(316, 76);
			this._editForeignKeyButton.Name = "_editForeignKeyButton";
			this._editForeignKeyButton.TabIndex = 150;
			this._editForeignKeyButton.Text = "&Edit";
			this._editForeignKeyButton.Click += new System.EventHandler(this.OnEditForeignKeyButtonClick);
			// 
			// _saveForeignKeyButton
			// 
			this._saveForeignKeyButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this._saveForeignKeyButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._saveForeignKeyButton.Location = new System.Drawing.Point(316, 76);
			this._saveForeignKeyButton.Name = "_saveForeignKeyButton";
			this._saveForeignKeyButton.TabIndex = 150;
			this._saveForeignKeyButton.Text = "&Save";
			this._saveForeignKeyButton.Visible = false;
			this._saveForeignKeyButton.Click += new System.EventHandler(this.OnSaveForeignKeyButtonClick);
			// 
			// _cancelForeignKeyEditButton
			// 
			this._cancelForeignKeyEditButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this._cancelForeignKeyEditButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this._cancelForeignKeyEditButton.Location = new System.Drawing.Point(396, 76);
			this._cancelForeignKeyEditButton.Name = "_cancelForeignKeyEditButton";
			this._cancelForeignKeyEditButton.TabIndex = 160;
			this._cancelForeignKeyEditButton.Text = "&Cancel";
			this._cancelForeignKeyEditButton.Click += new System.EventHandler(this.OnCancelForeignKeyEditButtonClick);
			// 
			// _relatedTableNameTextBox
			// 
			this._relatedTableNameTextBox.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this._relatedTableNameTextBox.Location = new System.Drawing.Point(8, 80);
			this._relatedTableNameTextBox.Name = "_relatedTableNameTextBox";
			this._relatedTableNameTextBox.ReadOnly = true;
			this._relatedTableNameTextBox.Size = new System.Drawing.Size(480, 20);
			this._relatedTableNameTextBox.TabIndex = 20;
			this._relatedTableNameTextBox.Text = "";
			// 
			// DbForeignKeyEditorForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this._closeButton;
			this.ClientSize = new System.Drawing.Size(494, 296);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this._relatedTableNameTextBox,
																		  this._foreignKeyPropertiesGroupBox,
																		  this._closeButton,
																		  this._relatedTableLabel,
																		  this._newForeignKeyButton,
																		  this._deleteForeignKeyButton,
																		  this._foreignKeysComboBox,
																		  this._foreignKeysLabel});
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DbForeignKeyEditorForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.TaskCaption = "Db Foreign Key Editor";
			this.TaskDescription = "Create and modify foreign keys in the current table.";
			this.Text = "Db Foreign Key Editor";
			this._foreignKeyPropertiesGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Builds a foreign key from the three selections. The current table's column is the
		/// entry's key and the primary table's column is its value.
		/// </summary>
		void CreateKey()
		{
			Key newKey = new Key(_table);

			newKey.KeyType = KeyType.ForeignKey;
			newKey.ReferencedTableName = (string) _primaryTableComboBox.SelectedItem;
			newKey.ReferencedColumns.Add((string) _relatedTableFieldComboBox.SelectedItem, (string) _primaryTableFieldComboBox.SelectedItem);

			CreateKey(newKey, true);
		}

		/// <summary>
		/// Refreshing the table lets Keys include the new key. The first valid foreign key whose
		/// name is not yet listed is taken to be the new one, then added and selected. Selecting it
		/// raises the selection handler unless autoSelect is false. Only one name is added per
		/// call.
		/// </summary>
		void CreateKey(Key newKey, bool autoSelect)
		{
			_table.CreateKey(newKey);
			_table.Refresh();

			foreach (Key key in _table.Keys)
			{
				if (IsValidForeignKey(key))
				{
					if (_foreignKeysComboBox.Items.Contains(key.Name))
						continue;

					int newKeyIndex = _foreignKeysComboBox.Items.Add(key.Name);

					if (!autoSelect)
						_doNotUpdateKey = true;

					_foreignKeysComboBox.SelectedIndex = newKeyIndex;
					_doNotUpdateKey = false;

					break;
				}
			}
		}

		Key GetSelectedKey()
		{
			// Returns null when nothing is selected, when no foreign key has the selected name, or
			// when enumeration throws; the error is reported first.
			if (_foreignKeysComboBox.SelectedItem == null)
				return null;

			try
			{
				Key selectedKey = null;

				foreach (Key key in _table.Keys)
				{
					if (key.KeyType == KeyType.ForeignKey &&
						key.Name == (string) _foreignKeysComboBox.SelectedItem)
					{
						selectedKey = key;
						break;
					}
				}

				return selectedKey;
			}
			catch (Exception ex)
			{
				UIService.ReportError(ex, "Error retrieving key information", false);
				
				return null;
			}
		}

		bool IsValidForeignKey(Key key)
		{
			// Only one column pair can be shown and edited, so multi-column foreign keys and keys
			// of other types are left out of the list.
			return (key.KeyType == KeyType.ForeignKey &&
				key.ReferencedColumns.Count == 1);
		}

		void SetEditMode(EditMode editMode)
		{
			_currentEditMode = editMode;

			switch (editMode)
			{
				case EditMode.None:

					// In browse mode the group box stays enabled while a key is selected so its
					// values can be read. The delete button is left as the selection handler set
					// it.
					if (_foreignKeysComboBox.SelectedItem == null)
						_foreignKeyPropertiesGroupBox.Enabled = false;
					_editForeignKeyButton.Visible = true;
					_saveForeignKeyButton.Visible = false;
					_cancelForeignKeyEditButton.Enabled = false;

					_closeButton.Enabled = true;
					_foreignKeysComboBox.Enabled = true;
					_newForeignKeyButton.Enabled = true;

					_primaryTableComboBox.Enabled = false;
					_primaryTableFieldComboBox.Enabled = false;
					_relatedTableFieldComboBox.Enabled = false;

					break;
				case EditMode.Edit:
				case EditMode.New:

					// Locking the key list, New, Delete and Close keeps the selection from
					// changing until Save or Cancel.
					_foreignKeyPropertiesGroupBox.Enabled = true;
					_editForeignKeyButton.Visible = false;
					_saveForeignKeyButton.Visible = true;
					_cancelForeignKeyEditButton.Enabled = true;

					_closeButton.Enabled = false;
					_foreignKeysComboBox.Enabled = false;
					_newForeignKeyButton.Enabled = false;
					_deleteForeignKeyButton.Enabled = false;

					_primaryTableComboBox.Enabled = true;
					_primaryTableFieldComboBox.Enabled = true;
					_relatedTableFieldComboBox.Enabled = true;

					break;
			}
		}

		#endregion

		#region Private Fields

		Table _table;
		/// <summary>
		/// Starts as None, the enum's default value.
		/// </summary>
		EditMode _currentEditMode;

		MxLabel _foreignKeysLabel;
		MxComboBox _foreignKeysComboBox;
		MxButton _deleteForeignKeyButton;
		MxButton _newForeignKeyButton;
		MxGroupBox _foreignKeyPropertiesGroupBox;
		MxButton _closeButton;
		MxComboBox _primaryTableComboBox;
		MxLabel _primaryTableFieldLabel;
		MxComboBox _primaryTableFieldComboBox;
		MxLabel _relatedTableFieldLabel;
		MxComboBox _relatedTableFieldComboBox;
		MxButton _saveForeignKeyButton;
		MxButton _cancelForeignKeyEditButton;
		MxButton _editForeignKeyButton;
		MxLabel _relatedTableLabel;
		MxTextBox _relatedTableNameTextBox;
		MxLabel _primaryTableLabel;

		/// <summary>
		/// Is true only briefly inside CreateKey(Key, bool).
		/// </summary>
		bool _doNotUpdateKey;

		enum EditMode { None, Edit, New }

		#endregion
	}
}
