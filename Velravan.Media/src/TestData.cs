/*
 * Defines the catalogue as a DataSet built in code: four tables with their columns and keys, and
 * four relations. The relations link titles to files and to episodes, and episodes to files
 * through EpisodeFiles. Typed row classes read and write columns by name and follow the relations
 * to parent and child rows. AcceptChanges first keeps the pending changes in LastChanges and then
 * accepts them.
 */
using System;
using System.Data;

namespace Velravan.Media {
	/// <summary>
	/// The media catalogue: titles, their files, their episodes and which files hold which
	/// episode. Stored in SQLite by SQLiteTypedDBTestThing.
	/// </summary>
	[Serializable]
	public class TestData : DataSet {
		/// <summary>
		/// Callers lock on this object through LockObject; nothing in this class takes the lock
		/// itself.
		/// </summary>
		[NonSerialized]
		object lockObject = new object();

		/// <summary>
		/// Held while the catalogue is read or changed from another thread.
		/// </summary>
		public object LockObject {
			get { return lockObject; }
		}

		/// <summary>
		/// The changes that the last AcceptChanges accepted, or null when there were none.
		/// </summary>
		public TestData LastChanges { get; private set; }

		/// <summary>
		/// Each getter looks its table up by name and casts it, so the table added under that name
		/// must be the typed one.
		/// </summary>
		public TitlesDataTable Titles { get { return (TitlesDataTable)Tables["Titles"]; } }
		public FilesDataTable Files { get { return (FilesDataTable)Tables["Files"]; } }
		public EpisodesDataTable Episodes { get { return (EpisodesDataTable)Tables["Episodes"]; } }
		public EpisodeFilesDataTable EpisodeFiles { get { return (EpisodeFilesDataTable)Tables["EpisodeFiles"]; } }

		public TestData() {
			DataSetName = "TestData";
			Tables.Add(new TitlesDataTable());
			Tables.Add(new FilesDataTable());
			Tables.Add(new EpisodesDataTable());
			Tables.Add(new EpisodeFilesDataTable());
			// Tables are added before relations because the relations look up their columns.
			// Adding a relation this way also puts a unique constraint on the parent columns and a
			// foreign key on the child columns, whose default delete rule cascades: deleting a
			// title deletes its files and episodes, and those in turn delete their EpisodeFiles
			// rows.
			Relations.Add("Titles_Files", Titles.Columns["Id"], Files.Columns["TitleId"]);
			Relations.Add("Titles_Episodes", Titles.Columns["Id"], Episodes.Columns["TitleId"]);
			Relations.Add("Episodes_EpisodeFiles", Episodes.Columns["Id"], EpisodeFiles.Columns["EpisodeId"]);
			// Files has no Id, so a file is linked by its two-column key, Volume and Path, in the
			// same order on both sides.
			Relations.Add("Files_EpisodeFiles", new[] { Files.Columns["Volume"], Files.Columns["Path"] },
				new[] { EpisodeFiles.Columns["Volume"], EpisodeFiles.Columns["Path"] });
		}

		/// <summary>
		/// Keeps the change set in LastChanges, so it can be committed after it is accepted here.
		/// </summary>
		public new void AcceptChanges() {
			// GetChanges must come first, because after base.AcceptChanges every row is unchanged
			// and it would return null. When nothing is pending, LastChanges becomes null.
			LastChanges = (TestData)GetChanges();
			base.AcceptChanges();
		}

		static DataColumn Column(DataTable table, string name, Type type) {
			// Every column refuses DBNull, so adding a row with any column unset fails, and the
			// typed getters can cast without a null check.
			DataColumn c = table.Columns.Add(name, type);
			c.AllowDBNull = false;
			return c;
		}

		static DataColumn Id(DataTable table) {
			// Ids start at 1 and step by 1, so the first three titles get 1, 2 and 3; this column
			// is also the table's only key.
			DataColumn c = Column(table, "Id", typeof(int));
			c.AutoIncrement = true;
			c.AutoIncrementSeed = 1;
			table.PrimaryKey = new[] { c };
			return c;
		}

		public class TitlesDataTable : System.Data.TypedTableBase<TitlesRow> {
			public TitlesDataTable() {
				TableName = "Titles";
				Id(this);
				Column(this, "Name", typeof(string));
				Column(this, "Type", typeof(string));
				Column(this, "Description", typeof(string));
			}

			/// <summary>
			/// NewRow already fills Id from the auto-increment, so only the other three columns are
			/// set.
			/// </summary>
			public TitlesRow AddTitlesRow(string Name, string Type, string Description) {
				TitlesRow row = (TitlesRow)NewRow();
				row.Name = Name;
				row.Type = Type;
				row.Description = Description;
				Rows.Add(row);
				return row;
			}

			/// <summary>
			/// These overrides make NewRow, Rows and GetChildRows give typed rows, which the casts
			/// in the row classes rely on.
			/// </summary>
			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new TitlesRow(builder); }
			protected override Type GetRowType() { return typeof(TitlesRow); }
		}

		public class FilesDataTable : System.Data.TypedTableBase<FilesRow> {
			public FilesDataTable() {
				TableName = "Files";
				// A file is keyed by volume and path together: adding the same pair twice throws,
				// while the same path on another volume is a new row.
				PrimaryKey = new[] { Column(this, "Volume", typeof(string)), Column(this, "Path", typeof(string)) };
				Column(this, "TitleId", typeof(int));
				Column(this, "DateAdded", typeof(long));
				Column(this, "LastModified", typeof(long));
			}

			public FilesRow AddFilesRow(string Volume, string Path, TitlesRow parentTitlesRowByTitles_Files, long DateAdded, long LastModified) {
				// The values go in column order: Volume, Path, TitleId, DateAdded, LastModified.
				return (FilesRow)Rows.Add(Volume, Path, parentTitlesRowByTitles_Files.Id, DateAdded, LastModified);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new FilesRow(builder); }
			protected override Type GetRowType() { return typeof(FilesRow); }
		}

		public class EpisodesDataTable : System.Data.TypedTableBase<EpisodesRow> {
			public EpisodesDataTable() {
				TableName = "Episodes";
				Id(this);
				Column(this, "TitleId", typeof(int));
				Column(this, "Name", typeof(string));
				Column(this, "Season", typeof(int));
				Column(this, "Episode", typeof(int));
				Column(this, "Description", typeof(string));
				Column(this, "Watched", typeof(int));
			}

			public EpisodesRow AddEpisodesRow(TitlesRow parentTitlesRowByTitles_Episodes, string Name, int Season, int Episode, string Description, int Watched) {
				EpisodesRow row = (EpisodesRow)NewRow();
				// There is no typed TitleId setter, so the column is set by name.
				row["TitleId"] = parentTitlesRowByTitles_Episodes.Id;
				row.Name = Name;
				row.Season = Season;
				row.Episode = Episode;
				row.Description = Description;
				row.Watched = Watched;
				Rows.Add(row);
				return row;
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new EpisodesRow(builder); }
			protected override Type GetRowType() { return typeof(EpisodesRow); }
		}

		public class EpisodeFilesDataTable : System.Data.TypedTableBase<EpisodeFilesRow> {
			public EpisodeFilesDataTable() {
				TableName = "EpisodeFiles";
				// With the episode in the key, one file can hold several episodes and one episode
				// can sit in several files; only the exact triple is unique.
				PrimaryKey = new[] { Column(this, "EpisodeId", typeof(int)), Column(this, "Volume", typeof(string)), Column(this, "Path", typeof(string)) };
			}

			public EpisodeFilesRow AddEpisodeFilesRow(EpisodesRow parentEpisodesRowByEpisodes_EpisodeFiles, string Volume, string Path) {
				return (EpisodeFilesRow)Rows.Add(parentEpisodesRowByEpisodes_EpisodeFiles.Id, Volume, Path);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new EpisodeFilesRow(builder); }
			protected override Type GetRowType() { return typeof(EpisodeFilesRow); }
		}

		public class TitlesRow : DataRow {
			internal TitlesRow(DataRowBuilder rb) : base(rb) { }

			public int Id { get { return (int)this["Id"]; } }
			public string Name { get { return (string)this["Name"]; } set { this["Name"] = value; } }
			public string Type { get { return (string)this["Type"]; } set { this["Type"] = value; } }
			public string Description { get { return (string)this["Description"]; } set { this["Description"] = value; } }

			/// <summary>
			/// GetChildRows builds its array with the child table's row type, so the cast to a
			/// typed array holds.
			/// </summary>
			public FilesRow[] GetFilesRows() { return (FilesRow[])GetChildRows("Titles_Files"); }
			public EpisodesRow[] GetEpisodesRows() { return (EpisodesRow[])GetChildRows("Titles_Episodes"); }
		}

		public class FilesRow : DataRow {
			internal FilesRow(DataRowBuilder rb) : base(rb) { }

			public string Volume { get { return (string)this["Volume"]; } set { this["Volume"] = value; } }
			public string Path { get { return (string)this["Path"]; } set { this["Path"] = value; } }
			public long DateAdded { get { return (long)this["DateAdded"]; } set { this["DateAdded"] = value; } }
			public long LastModified { get { return (long)this["LastModified"]; } set { this["LastModified"] = value; } }
			public TitlesRow TitlesRow { get { return (TitlesRow)GetParentRow("Titles_Files"); } }

			public EpisodeFilesRow[] GetEpisodeFilesRows() { return (EpisodeFilesRow[])GetChildRows("Files_EpisodeFiles"); }
		}

		public class EpisodesRow : DataRow {
			internal EpisodesRow(DataRowBuilder rb) : base(rb) { }

			public int Id { get { return (int)this["Id"]; } }
			public string Name { get { return (string)this["Name"]; } set { this["Name"] = value; } }
			public int Season { get { return (int)this["Season"]; } set { this["Season"] = value; } }
			public int Episode { get { return (int)this["Episode"]; } set { this["Episode"] = value; } }
			public string Description { get { return (string)this["Description"]; } set { this["Description"] = value; } }
			public int Watched { get { return (int)this["Watched"]; } set { this["Watched"] = value; } }
			public TitlesRow TitlesRow { get { return (TitlesRow)GetParentRow("Titles_Episodes"); } }

			public EpisodeFilesRow[] GetEpisodeFilesRows() { return (EpisodeFilesRow[])GetChildRows("Episodes_EpisodeFiles"); }
		}

		public class EpisodeFilesRow : DataRow {
			internal EpisodeFilesRow(DataRowBuilder rb) : base(rb) { }

			public EpisodesRow EpisodesRow { get { return (EpisodesRow)GetParentRow("Episodes_EpisodeFiles"); } }
			public FilesRow FilesRowParent { get { return (FilesRow)GetParentRow("Files_EpisodeFiles"); } }
		}
	}
}
