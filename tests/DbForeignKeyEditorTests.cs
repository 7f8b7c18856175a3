using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

using Microsoft.Matrix.AddIns.Example;
using Microsoft.Matrix.UIComponents;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Microsoft.Matrix.AddIns.DbForeignKeyEditor.Tests
{
	/// <summary>
	/// Runs each add-in as the host does, on a table of the PostgreSQL database that FK_EDITOR_CONNECTION names,
	/// and drives its dialog through its controls.
	/// </summary>
	public class DbForeignKeyEditorTests
	{
		public DbForeignKeyEditorTests()
		{
			Execute("DROP SCHEMA IF EXISTS fk_editor_test CASCADE; CREATE SCHEMA fk_editor_test; " +
				File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.sql")));
		}

		#region Tests

		[Theory]
		[InlineData("DbForeignKeyEditor")]
		[InlineData("DbForeignKeyEditor.ja")]
		public void OpenOnTableListsItsSingleColumnForeignKeys(string addIn)
		{
			RunEditor(addIn, "orders", delegate(Form form)
			{
				Assert.Equal("orders", Find<TextBox>(form, "_relatedTableNameTextBox").Text);
				Assert.Equal(new[] { "orders_customer_fk", "orders_product_fk" }, Items(form, "_foreignKeysComboBox"));
				AssertShows(form, "orders_customer_fk", "customers", "customer_id", "id");
				Assert.Equal(new[] { "customers", "orders", "products", "regions" }, Items(form, "_primaryTableComboBox"));
				Assert.Equal(new[] { "id", "customer_id", "product_sku", "seller_id", "region_code", "region_country" }, Items(form, "_relatedTableFieldComboBox"));
			});
		}

		#endregion

		#region Helpers

		static string ConnectionString
		{
			get { return Environment.GetEnvironmentVariable("FK_EDITOR_CONNECTION") + ";Search Path=fk_editor_test"; }
		}

		static void Execute(string commandText)
		{
			using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
			{
				connection.Open();

				using (NpgsqlCommand command = new NpgsqlCommand(commandText, connection))
					command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// The foreign keys of the table in the database, each as its name and definition.
		/// </summary>
		static string[] ForeignKeys(string table)
		{
			List<string> keys = new List<string>();

			using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
			{
				connection.Open();

				using (NpgsqlCommand command = new NpgsqlCommand("SELECT conname || ' ' || pg_get_constraintdef(oid) FROM pg_constraint " +
					"WHERE conrelid = @table::regclass AND contype = 'f' ORDER BY conname", connection))
				{
					command.Parameters.AddWithValue("table", table);

					using (NpgsqlDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
							keys.Add(reader.GetString(0));
					}
				}
			}

			return keys.ToArray();
		}

		/// <summary>
		/// Runs the add-in as the host does, drives its dialog once it shows, then closes it.
		/// Says whether the dialog opened, which it must when there is a drive.
		/// </summary>
		bool RunEditor(string addIn, string table, Action<Form> drive)
		{
			bool opened = false;
			Exception failure = null;

			using (Timer timer = new Timer())
			{
				timer.Interval = 50;
				timer.Tick += delegate
				{
					Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "DbForeignKeyEditorForm" && f.Visible);

					if (form == null)
						return;

					timer.Stop();
					opened = true;

					try
					{
						drive(form);
					}
					catch (Exception ex)
					{
						failure = ex;
					}
					finally
					{
						Answer(DialogResult.Yes, form.Close);
					}
				};
				timer.Start();

				Program.RunAddIn(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, addIn + ".dll"), ConnectionString, table, _uiService);
			}

			if (failure != null)
				ExceptionDispatchInfo.Capture(failure).Throw();

			if (drive != null)
				Assert.True(opened, "The dialog did not open.");

			return opened;
		}

		/// <summary>
		/// Does the action, answering the message box that it shows. Gives that box's caption, or null when none showed.
		/// </summary>
		static string Answer(DialogResult answer, Action action)
		{
			string caption = null;

			using (Timer timer = new Timer())
			{
				timer.Interval = 50;
				timer.Tick += delegate
				{
					Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name != "DbForeignKeyEditorForm" && f.Visible);

					if (box == null)
						return;

					caption = box.Text;
					box.DialogResult = answer;
				};
				timer.Start();
				action();
			}

			return caption;
		}

		static T Find<T>(Form form, string name) where T : Control
		{
			return (T) form.Controls.Find(name, true).Single();
		}

		static string[] Items(Form form, string comboBoxName)
		{
			return Find<ComboBox>(form, comboBoxName).Items.Cast<string>().ToArray();
		}

		static void AssertShows(Form form, string key, string primaryTable, string field, string primaryTableField)
		{
			Assert.Equal(key, Find<ComboBox>(form, "_foreignKeysComboBox").SelectedItem);
			Assert.Equal(primaryTable, Find<ComboBox>(form, "_primaryTableComboBox").SelectedItem);
			Assert.Equal(field, Find<ComboBox>(form, "_relatedTableFieldComboBox").SelectedItem);
			Assert.Equal(primaryTableField, Find<ComboBox>(form, "_primaryTableFieldComboBox").SelectedItem);
		}

		#endregion

		#region Private Fields

		RecordingUIService _uiService = new RecordingUIService();

		class RecordingUIService : IMxUIService
		{
			public List<string> Errors = new List<string>();

			public void ReportError(string message, string caption, bool isWarning)
			{
				Errors.Add(message);
			}

			public void ReportError(Exception e, string caption, bool isWarning)
			{
				Errors.Add(e.Message);
			}
		}

		#endregion
	}
}
