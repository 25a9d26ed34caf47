/*
 * Mirrors a typed DataSet T against a SQLite file. Connect opens the file and, when it did not
 * exist, creates one table per DataTable in T. LoadData then reads every table into a fresh T,
 * parent tables first, and registers one adapter per table. Commit pushes a changes set through
 * those adapters in one transaction and raises MediaChanged. Connect must run before LoadData, and
 * Commit only reaches tables registered by the last load.
 */
using System.Linq;
using System.Data;
using System.Data.SQLite;
using System.Data.Common;
using System.Collections.Generic;
using System.IO;

namespace MediaData {
	public class SQLiteTypedDBTestThing<T> where T : DataSet, new() {
		private string database;
		private SQLiteConnection connection;
		public T Data{ get; private set; }
		/// <summary>
		/// Keyed by table name; filled by FillTable and emptied by DisposeAdapters.
		/// </summary>
		private Dictionary<string,SQLiteDataAdapter> dataAdapters = new Dictionary<string, SQLiteDataAdapter>();
		private List<string> filledTables = new List<string> ();

		public SQLiteTypedDBTestThing(string database) {
			this.database = database;
			Data = new T ();
		}
		public bool Connect() {
			// Checked before opening, because opening with New=True creates the file; only a new
			// file gets the schema.
			bool newDB = !File.Exists (database);
			string cString = "Data Source=" + database + ";Version=3;New=" + (newDB ? "True" : "False") + ";";
			connection = new SQLiteConnection (cString);
			connection.Open ();

			if (newDB) {
				CreateTables ();
			}

			return true;
		}

		private void CreateTables() {
			using (var command = connection.CreateCommand()) {
				foreach (DataTable table in Data.Tables) {
					command.CommandText = SimpleCreateTable(table);
					command.ExecuteNonQuery ();
				}
			}
		}

		public ConnectionState State {
			get {
				if (connection == null) {
					return ConnectionState.Closed;
				}
				return connection.State;
			}
		}

		public void CloseConnection() {
			lock(this) {
				DisposeAdapters();
				if (connection != null) {
					try {
						connection.Dispose ();
					} catch (System.Exception) {}
				}
			}
		}

		private void DisposeAdapters() {
			foreach (var adapter in dataAdapters.Values) {
				adapter.Dispose ();
			}
			dataAdapters.Clear ();
		}

		private void Fill(DataSet set, string table, SQLiteCommand command) {
			// Values are added by position, so the SELECT * column order must match the
			// DataTable's columns, as it does for tables made by SimpleCreateTable.
			var reader = command.ExecuteReader ();
			var target = set.Tables [table];
			while (reader.Read ()) {
				var row = new object[reader.FieldCount];
				reader.GetValues (row);
				target.Rows.Add (row);
			}
			reader.Dispose ();
			command.Dispose ();
		}

		public void LoadData() {
			// Replaces Data with an empty set so rows from an earlier load are not kept alongside
			// the new ones.
			Data = new T ();
			DisposeAdapters ();
			filledTables.Clear ();
			foreach (DataTable table in Data.Tables) {
				FillTable (table);
			}
			// Marks all loaded rows as unchanged, so later change tracking covers only edits made
			// after loading.
			Data.AcceptChanges ();
		}

		public void FillTable(DataTable table) {
			if (filledTables.Contains(table.TableName)) {
				return;
			}
			// Parents are filled first so child rows can be added without breaking relation
			// constraints.
			foreach (DataRelation relation in table.ParentRelations) {
				FillTable (relation.ParentTable);
			}
			if (filledTables.Contains (table.TableName)) {
				return;
			}
			{
				var adapter = new SQLiteDataAdapter ("SELECT * FROM " + table.TableName, connection);
				dataAdapters.Add (table.TableName, adapter);
				// The command builder gives the adapter the insert, update and delete commands
				// that Commit's Update relies on.
				var builder = new SQLiteCommandBuilder (adapter);
				Fill(Data, table.TableName, new SQLiteCommand("SELECT * FROM " + table.TableName, connection));
				filledTables.Add(table.TableName);
			}
		}

		/// <summary>
		/// Example: table Titles with a non-null int key Id and a nullable string Name gives
		/// "CREATE TABLE `Titles` (`Id` int NOT NULL,`Name` text,PRIMARY KEY  (`Id`));".
		/// </summary>
		public string SimpleCreateTable(DataTable table) {
			var primaryKeys = new List<string> ();
			var columns = new List<string> ();
			foreach (DataColumn key in table.PrimaryKey) {
				primaryKeys.Add("`" + key.ColumnName + "`");
			}
			foreach (DataColumn column in table.Columns) {
				string type = "";
				if (column.DataType == typeof(int)) {
					type = "int";
				}else if (column.DataType == typeof(long)) {
					type = "bigint";
				}else if (column.DataType == typeof(string)) {
					type = "text";
				}
				columns.Add(string.Format ("`{0}` {1}{2}", column.ColumnName, type, column.AllowDBNull ? "" : " NOT NULL"));
			}
			if (primaryKeys.Count > 0) {
				columns.Add ("PRIMARY KEY  (" + string.Join(",", primaryKeys.ToArray()) + ")");
			}
			return "CREATE TABLE `" + table.TableName + "` (" + 
				string.Join(",", columns.ToArray()) + 
				");";
		}

		public bool Commit(T changes) {
			if (changes == null) {
				return false;
			}
			using (var tx = connection.BeginTransaction ()) {

				if (changes != null) {
					// Each adapter writes only the table of its own name from the changes set.
					foreach (var adapter in dataAdapters) {
						adapter.Value.Update (changes, adapter.Key);
					}

					// The event fires only after the transaction has committed.
					tx.Commit ();
					if(MediaChanged != null) {
						MediaChanged(changes);
					}
					return true;
				}

			}
			return false;
		}

		public event System.Action<DataSet> MediaChanged;

		/// <summary>
		/// Closes the connection and disposes the adapters when the instance is finalized.
		/// </summary>
		~SQLiteTypedDBTestThing() {
			CloseConnection ();
		}
	}
}
