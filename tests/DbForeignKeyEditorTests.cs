/*
 * Each test first rebuilds the fk_editor_test schema from sample.sql, then runs an add-in assembly
 * through Program.RunAddIn, the same path the host takes, handing it a service that records errors
 * instead of showing them. Because the add-in's dialog is modal and blocks that call, Windows
 * Forms timers ticking inside the dialog's message loop find the open editor and drive it, or
 * answer the message boxes it shows. An exception thrown while driving is held until the dialog
 * has closed and is then rethrown. Each test checks both the dialog's controls and the foreign
 * keys that PostgreSQL reports. Tests run one at a time because they share one schema and the
 * application's open forms.
 */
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
		/// <summary>
		/// xUnit builds a new instance for each test, so every test starts from the sample tables
		/// and keys. sample.sql is read from the output folder and runs on a connection whose
		/// search path names the new schema.
		/// </summary>
		public DbForeignKeyEditorTests()
		{
			Execute("DROP SCHEMA IF EXISTS fk_editor_test CASCADE; CREATE SCHEMA fk_editor_test; " +
				File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.sql")));
		}

		#region Tests

		/// <summary>
		/// Every theory runs once for each of these assemblies, and each is loaded as addIn +
		/// ".dll" from the output folder.
		/// </summary>
		public static readonly TheoryData<string> AddIns = new TheoryData<string> { "DbForeignKeyEditor", "DbForeignKeyEditor.ja" };

		[Theory]
		[MemberData(nameof(AddIns))]
		public void OpenOnTableListsItsSingleColumnForeignKeys(string addIn)
		{
			RunEditor(addIn, "orders", delegate(Form form)
			{
				Assert.Equal("orders", Find<TextBox>(form, "_relatedTableNameTextBox").Text);
				// orders_region_fk is in the database too (see RegionKey), but it spans two
				// columns, so it is not expected in this list.
				Assert.Equal(new[] { "orders_customer_fk", "orders_product_fk" }, Items(form, "_foreignKeysComboBox"));
				AssertShows(form, "orders_customer_fk", "customers", "customer_id", "id");
				Assert.Equal(new[] { "customers", "orders", "products", "regions" }, Items(form, "_primaryTableComboBox"));
				Assert.Equal(new[] { "id", "customer_id", "product_sku", "seller_id", "region_code", "region_country" }, Items(form, "_relatedTableFieldComboBox"));
			});
		}

		[Theory]
		[MemberData(nameof(AddIns))]
		public void RefusedWithoutTable(string addIn)
		{
			// With no table, RunAddIn passes a null document. The add-in must report exactly one
			// error and not open its dialog, so no drive is given and the result is false.
			Assert.False(RunEditor(addIn, null, null));
			Assert.Contains("DbForeignKeyEditor", _uiService.Errors.Single());
		}

		[Theory]
		[MemberData(nameof(AddIns))]
		public void BrowseShowsChosenKey(string addIn)
		{
			RunEditor(addIn, "orders", delegate(Form form)
			{
				Choose(form, "_foreignKeysComboBox", "orders_product_fk");

				AssertShows(form, "orders_product_fk", "products", "product_sku", "sku");
				// These are the columns of products in ordinal order. The list follows the chosen
				// primary table.
				Assert.Equal(new[] { "id", "sku" }, Items(form, "_primaryTableFieldComboBox"));
			});
		}

		[Theory]
		[MemberData(nameof(AddIns))]
		public void NewCreatesKey(string addIn)
		{
			RunEditor(addIn, "orders", delegate(Form form)
			{
				// The new key is given no name here, so the database names it from the table and
				// column (orders_seller_id_fkey). That name sorts after the two existing keys.
				SaveNewKey(form, "customers", "id", "seller_id");

				// ForeignKeys reads the database in conname order, so SellerKey comes last.
				Assert.Equal(new[] { CustomerKey, ProductKey, RegionKey, SellerKey }, ForeignKeys("orders"));
				Assert.Equal(new[] { "orders_customer_fk", "orders_product_fk", "orders_seller_id_fkey" }, Items(form, "_foreignKeysComboBox"));
				AssertShows(form, "orders_seller_id_fkey", "customers", "seller_id", "id");
				AssertViewMode(form);
			});
		}

		[Theory]
		[MemberData(nameof(AddIns))]
		public void NewShowsSavedPrimaryTableFieldThatIsNotTheFirst(string addIn)
		{
			RunEditor(addIn, "customers", delegate(Form form)
			{
				SaveNewKey(form, "products", "sku", "code");

				// sku is the second field of products, so this fails if the dialog shows the first
				// field after saving instead of the one that was saved.
				AssertShows(form, "customers_code_fkey", "products", "code", "sku");
			});
		}

		[Theory]
		[MemberData(nameof(AddIns))]
		public void NewWithFieldLeftEmptyIsNotSaved(string addIn)
		{
			RunEditor(addIn, "products", delegate(Form form)
			{
				Click(form, "_newForeignKeyButton");

				// Saving with nothing chosen must show a box captioned as the editor. The box is
				// answered OK, and nothing reaches the database.
				Assert.Equal("Db Foreign Key Editor", Answer(DialogResult.OK, delegate { Click(form, "_saveForeignKeyButton"); }));
				Assert.Empty(ForeignKeys("products"));
				Assert.Empty(Items(form, "_foreignKeysComboBox"));
			});
		}

		[Theory]
		[MemberData(nameof(AddIns))]
		public void NewRefusedByDatabaseIsReported(string addIn)
		{
			RunEditor(addIn, "orders", delegate(Form form)
			{
				// The database refuses this key. The refusal must come back as one error through
				// the UI service, leaving both the database and the list unchanged.
				SaveNewKey(form, "customers", "code", "seller_id");

				Assert.Single(_uiService.Errors);
				Assert.Equal(new[] { CustomerKey, ProductKey, RegionKey }, ForeignKeys("orders"));
				Assert.Equal(new[] { "orders_customer_fk", "orders_product_fk" }, Items(form, "_foreignKeysComboBox"));
			});
		}

		[Theory]
		[MemberData(nameof(AddIns))]
		public void EditReplacesKey(string addIn)
		{
			RunEditor(addIn, "orders", delegate(Form form)
			{
				// Edit works on the key shown when the dialog opens, orders_customer_fk. After
				// saving, that key is gone and a key with the database-chosen name takes its
				// place.
				Click(form, "_editForeignKeyButton");
				Choose(form, "_relatedTableFieldComboBox", "seller_id");
				Click(form, "_saveForeignKeyButton");

				Assert.Equal(new[] { ProductKey, RegionKey, SellerKey }, ForeignKeys("orders"));
				Assert.Equal(new[] { "orders_product_fk", "orders_seller_id_fkey" }, Items(form, "_foreignKeysComboBox"));
				AssertShows(form, "orders_seller_id_fkey", "customers", "seller_id", "id");
				AssertViewMode(form);
			});
		}

		[Theory]
		[MemberData(nameof(AddIns))]
		public void DeleteDropsKeyWhenAnsweredYes(string addIn)
		{
			RunEditor(addIn, "orders", delegate(Form form)
			{
				// Answer gives a non-null caption only if a box showed, which proves that delete
				// asks first. Answering No must leave every key in place.
				Assert.NotNull(Answer(DialogResult.No, delegate { Click(form, "_deleteForeignKeyButton"); }));
				Assert.Equal(new[] { CustomerKey, ProductKey, RegionKey }, ForeignKeys("orders"));
				Assert.Equal(new[] { "orders_customer_fk", "orders_product_fk" }, Items(form, "_foreignKeysComboBox"));

				Assert.NotNull(Answer(DialogResult.Yes, delegate { Click(form, "_deleteForeignKeyButton"); }));
				Assert.Equal(new[] { ProductKey, RegionKey }, ForeignKeys("orders"));
				Assert.Equal(new[] { "orders_product_fk" }, Items(form, "_foreignKeysComboBox"));
				AssertShows(form, "orders_product_fk", "products", "product_sku", "sku");

				// This leaves only the two-column RegionKey, which the editor does not list, so
				// the list is empty and the key's group and delete button turn off. New must still
				// work.
				Answer(DialogResult.Yes, delegate { Click(form, "_deleteForeignKeyButton"); });
				Assert.Equal(new[] { RegionKey }, ForeignKeys("orders"));
				Assert.Empty(Items(form, "_foreignKeysComboBox"));
				Assert.False(Find<GroupBox>(form, "_foreignKeyPropertiesGroupBox").Enabled);
				Assert.False(Find<Button>(form, "_deleteForeignKeyButton").Enabled);

				Click(form, "_newForeignKeyButton");
				Assert.True(Find<Button>(form, "_saveForeignKeyButton").Visible);
			});
		}

		[Theory]
		[MemberData(nameof(AddIns))]
		public void CancelPutsBackSelectedKey(string addIn)
		{
			RunEditor(addIn, "orders", delegate(Form form)
			{
				Choose(form, "_foreignKeysComboBox", "orders_product_fk");
				Click(form, "_editForeignKeyButton");
				Choose(form, "_primaryTableComboBox", "customers");
				Choose(form, "_relatedTableFieldComboBox", "seller_id");
				// Cancel must bring back the key that was selected before Edit, even after both
				// the table and the field were changed. It must do the same after New.
				Click(form, "_cancelForeignKeyEditButton");

				AssertShows(form, "orders_product_fk", "products", "product_sku", "sku");
				AssertViewMode(form);

				Click(form, "_newForeignKeyButton");
				Click(form, "_cancelForeignKeyEditButton");

				AssertShows(form, "orders_product_fk", "products", "product_sku", "sku");
				AssertViewMode(form);
				Assert.Equal(new[] { CustomerKey, ProductKey, RegionKey }, ForeignKeys("orders"));
			});
		}

		[Theory]
		[MemberData(nameof(AddIns))]
		public void ClosingWhileEditingAsksFirst(string addIn)
		{
			RunEditor(addIn, "orders", delegate(Form form)
			{
				Click(form, "_editForeignKeyButton");

				// form.Close runs on the dialog's thread, inside a tick. Answering No to its
				// question must keep the editor open, and Yes must close it.
				Assert.Equal("Db Foreign Key Editor", Answer(DialogResult.No, form.Close));
				Assert.True(form.Visible);

				Assert.Equal("Db Foreign Key Editor", Answer(DialogResult.Yes, form.Close));
				Assert.False(form.Visible);
			});
		}

		#endregion

		#region Helpers

		static string ConnectionString
		{
			// FK_EDITOR_CONNECTION must be set. The appended search path points both these helpers
			// and the add-in's own connection at the test schema.
			get { return Environment.GetEnvironmentVariable("FK_EDITOR_CONNECTION") + ";Search Path=fk_editor_test"; }
		}

		static void Execute(string commandText)
		{
			// Each call opens a connection of its own, apart from the one the add-in's Database
			// holds.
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

				// pg_get_constraintdef gives the definition text that the key constants compare
				// against. The ::regclass cast resolves the table name through the search path.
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
			// The timer is created on this thread, so it only ticks while a message loop runs
			// here, which is while RunAddIn waits in ShowDialog. Each tick, every 50 ms, looks for
			// the visible editor. If the dialog never shows, RunAddIn returns with opened still
			// false.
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

					// The timer is stopped before driving, so a tick that comes during a nested
					// message box cannot start the drive again.
					timer.Stop();
					opened = true;

					try
					{
						drive(form);
					}
					catch (Exception ex)
					{
						// Catching here keeps the exception out of the dialog's message loop. It
						// is rethrown once RunAddIn has returned.
						failure = ex;
					}
					finally
					{
						// A drive may already have closed the form. Otherwise closing goes through
						// Answer, so that a question about unsaved edits is answered Yes rather
						// than left blocking.
						if (form.Visible)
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
			// Any message box that the action shows runs its own message loop, and this timer
			// ticks inside it. The timer takes any visible open form other than the editor to be
			// that box, keeps its caption, and closes it by setting DialogResult. If no box shows,
			// the action just returns and the result stays null.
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

		static void Click(Form form, string buttonName)
		{
			Button button = Find<Button>(form, buttonName);

			// This check makes a step that the dialog should not allow fail here, instead of
			// clicking a button the user could not click.
			Assert.True(button.Visible && button.Enabled, buttonName + " cannot be clicked.");
			button.PerformClick();
		}

		static void Choose(Form form, string comboBoxName, string item)
		{
			ComboBox comboBox = Find<ComboBox>(form, comboBoxName);

			Assert.True(comboBox.Enabled, comboBoxName + " cannot be chosen from.");
			// Setting SelectedItem raises the combo box's selection events, as a user's choice
			// would.
			comboBox.SelectedItem = item;
		}

		static void SaveNewKey(Form form, string primaryTable, string primaryTableField, string field)
		{
			Click(form, "_newForeignKeyButton");
			Choose(form, "_primaryTableComboBox", primaryTable);
			Choose(form, "_primaryTableFieldComboBox", primaryTableField);
			Choose(form, "_relatedTableFieldComboBox", field);
			Click(form, "_saveForeignKeyButton");
		}

		static void AssertViewMode(Form form)
		{
			Assert.True(Find<Button>(form, "_editForeignKeyButton").Visible);
			Assert.False(Find<Button>(form, "_saveForeignKeyButton").Visible);
			Assert.True(Find<ComboBox>(form, "_foreignKeysComboBox").Enabled);
		}

		static T Find<T>(Form form, string name) where T : Control
		{
			// The search goes into nested controls. Single fails the test if no control, or more
			// than one, has that name.
			return (T) form.Controls.Find(name, true).Single();
		}

		static string[] Items(Form form, string comboBoxName)
		{
			// The cast assumes the combo boxes hold plain strings.
			return Find<ComboBox>(form, comboBoxName).Items.Cast<string>().ToArray();
		}

		/// <summary>
		/// The argument order is key, primary table, this table's field, then the primary table's
		/// field, which differs from the order SaveNewKey takes.
		/// </summary>
		static void AssertShows(Form form, string key, string primaryTable, string field, string primaryTableField)
		{
			Assert.Equal(key, Find<ComboBox>(form, "_foreignKeysComboBox").SelectedItem);
			Assert.Equal(primaryTable, Find<ComboBox>(form, "_primaryTableComboBox").SelectedItem);
			Assert.Equal(field, Find<ComboBox>(form, "_relatedTableFieldComboBox").SelectedItem);
			Assert.Equal(primaryTableField, Find<ComboBox>(form, "_primaryTableFieldComboBox").SelectedItem);
		}

		#endregion

		#region Private Fields

		/// <summary>
		/// Each constant is a key's name followed by its definition, as ForeignKeys returns them.
		/// They are compared in name order.
		/// </summary>
		const string CustomerKey = "orders_customer_fk FOREIGN KEY (customer_id) REFERENCES customers(id)";
		const string ProductKey = "orders_product_fk FOREIGN KEY (product_sku) REFERENCES products(sku)";
		const string RegionKey = "orders_region_fk FOREIGN KEY (region_code, region_country) REFERENCES regions(code, country)";
		const string SellerKey = "orders_seller_id_fkey FOREIGN KEY (seller_id) REFERENCES customers(id)";

		/// <summary>
		/// A new recorder comes with each test instance, so Errors starts empty in every test.
		/// </summary>
		RecordingUIService _uiService = new RecordingUIService();

		class RecordingUIService : IMxUIService
		{
			/// <summary>
			/// Only the messages are kept. Captions and the warning flag are dropped.
			/// </summary>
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
