/*
 * Keeps a typed DataSet in step with an SQLite file. Connect opens the file and creates one table
 * per DataSet table when the file did not exist yet. LoadData refills a fresh DataSet, loading
 * parent tables before children and keeping one command-built adapter per table. Commit pushes a
 * change set through those adapters in one transaction and raises MediaChanged. Connect must run
 * before LoadData, and Commit writes only tables loaded this way.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace Velravan.Media {
	public class SQLiteTypedDBTestThing<T> where T : DataSet, new() {

		private string database;

		public T Data { get; private set; }
		private SQLiteConnection connection;

		public SQLiteTypedDBTestThing(string database) {
			this.database = database;
			Data = new T();
		}

		public bool Connect() {
			bool empty = !File.Exists(database);

			// New=True is set only when the file is missing, so the schema is created just for a
			// new database.
			string connstr = "Data Source=" + database + ";Version=3;New=" + (empty ? "True" : "False") + ";";
			connection = new SQLiteConnection(connstr);
			connection.Open();

			if (empty)
				CreateTables();

			return true;
		}

		private void CreateTables() {
			using (var command = connection.CreateCommand()) {
				foreach (DataTable t in Data.Tables) {
					command.CommandText = SimpleCreateTable(t);
					command.ExecuteNonQuery();
				}
			}
		}

		public ConnectionState State {
			get {
				if (connection == null)
					return System.Data.ConnectionState.Closed;
				return connection.State;
			}
		}

		public void CloseConnection() {
			lock (this) {
				DisposeAdapters();

				if (connection != null) {
					try {
						connection.Dispose();
					} catch (Exception) {
					}
				}
			}
		}

		private void DisposeAdapters() {
			foreach (var v in dataAdapters.Values) {
				v.Dispose();
			}
			dataAdapters.Clear();
		}

		private void Fill(DataSet set, string table, SQLiteCommand command) {
			var reader = command.ExecuteReader();
			var target = set.Tables[table];
			// Rows are added by position, so the column order that SELECT * returns must match the
			// DataTable's column order.
			while (reader.Read()) {
				var row = new object[reader.FieldCount];
				reader.GetValues(row);
				target.Rows.Add(row);
			}
			reader.Dispose();
			command.Dispose();
		}

		private Dictionary<string, SQLiteDataAdapter> dataAdapters = new Dictionary<string, SQLiteDataAdapter>();
		private List<string> filledTables = new List<string>();

		public void LoadData() {
			this.Data = new T();
			DisposeAdapters();
			filledTables.Clear();

			foreach (DataTable tbl in this.Data.Tables) {
				FillTable(tbl);
			}
			// Marks every loaded row unchanged, so a later Update sends only edits made after
			// loading.
			this.Data.AcceptChanges();
		}

		public void FillTable(DataTable table) {
			if (filledTables.Contains(table.TableName)) {
				// already filled
				return;
			}

			// fill all parent tables
			foreach (DataRelation rel in table.ParentRelations) {
				FillTable(rel.ParentTable);
			}

			// another call with the "table.tablename" might have filled this table already 
			// as we might need it for the parent-relations
			if (filledTables.Contains(table.TableName)) {
				return;
			}

			var adapter = new SQLiteDataAdapter("SELECT * FROM "+table.TableName, connection);
			// The filledTables checks above keep this Add from seeing a table name twice until
			// LoadData clears both collections.
			dataAdapters.Add(table.TableName, adapter);
			// The builder attaches to the adapter and supplies the insert, update and delete
			// commands that Update in Commit relies on.
			new SQLiteCommandBuilder(adapter);
			Fill(Data, table.TableName, new SQLiteCommand("SELECT * FROM " + table.TableName, connection));
			filledTables.Add(table.TableName);
		}

		public string SimpleCreateTable(DataTable table) {
			var keys = new List<string>();
			var columns = new List<string>();
			foreach (DataColumn k in table.PrimaryKey) {
				keys.Add("`" + k.ColumnName + "`");
			}
			foreach (DataColumn c in table.Columns) {
				string type = "";
				if (c.DataType == typeof(int))
					type = "int";
				else if (c.DataType == typeof(long))
					type = "bigint";
				else if (c.DataType == typeof(string))
					type = "text";

				// Example: a non-null int column id and a nullable string column name, with id as
				// key, give CREATE TABLE `t` (`id` int NOT NULL,`name` text,PRIMARY KEY  (`id`));
				// other CLR types get no declared type.
				columns.Add(string.Format("`{0}` {1}{2}", c.ColumnName, type, c.AllowDBNull ? "" : " NOT NULL"));
			}

			if (keys.Count > 0) {
				columns.Add("PRIMARY KEY  (" + string.Join(",", keys.ToArray()) + ")");
			}
			return "CREATE TABLE `" + table.TableName + "` (" + string.Join(",", columns.ToArray()) + ");";
		}

		public bool Commit(T changes) {
			if (changes == null)
				return false;

			using (SQLiteTransaction t = connection.BeginTransaction()) {
				if (changes != null) {
					foreach (var v in dataAdapters) {
						// Each adapter writes only its own table from the change set; if any
						// Update throws, the transaction is disposed without Commit and its writes
						// roll back.
						v.Value.Update(changes, v.Key);
					}

					t.Commit();
					if (mediaChanged != null) {
						mediaChanged(changes);
					}
					return true;
				}
				return false;
			}
		}

		private Action<DataSet> mediaChanged;
		public event Action<DataSet> MediaChanged {
			add {
				lock (this) {
					mediaChanged += value;
				}
			}
			remove {
				lock (this) {
					mediaChanged -= value;
				}
			}
		}

		~SQLiteTypedDBTestThing() {
			CloseConnection();
		}
	}
}
