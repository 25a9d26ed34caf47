/*
 * Fills a two-column table of labelled controls from SharpMedia.Settings when the form is built.
 * Save copies every field back into that same settings object, rebuilding the scraper and quick
 * link lists from the grids, and writes the object with XmlSettings.saveXml. Cancel, or closing
 * the window any other way, leaves both the object and the file untouched.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Velravan.SimpleHUD;
using Velravan.Utilities;

namespace SharpMedia
{
    /// <summary>
    /// Edits SharpMedia.Settings and saves them to the settings file that is loaded next time.
    /// </summary>
    public class SettingsForm : Form
    {
        ComboBox windowMode = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// Minimum stays at the default 0; assigning a stored size outside 0 to 10000 to Value
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        NumericUpDown width = new NumericUpDown { Maximum = 10000 };
        NumericUpDown height = new NumericUpDown { Maximum = 10000 };
        TextBox mountProgram = new TextBox();
        TextBox mountArguments = new TextBox();
        TextBox mountDrive = new TextBox();
        /// <summary>
        /// Field initializers run before the constructor body, so both grids exist by the time it
        /// fills their rows.
        /// </summary>
        DataGridView scrapers = Grid("Type", "Scraper");
        DataGridView quickLinks = Grid("Directory", "Title", "Subtitle", "Image");

        public SettingsForm()
        {
            Settings s = SharpMedia.Settings;
            Text = "SharpMedia Settings";
            ClientSize = new Size(560, 520);

            // The items are the enum values themselves, so SelectedItem matches the stored mode by
            // equality and Save can cast it back.
            windowMode.Items.AddRange(new object[] { WindowMode.Windowed, WindowMode.BorderlessWindow, WindowMode.Fullscreen, WindowMode.ExclusiveFullscreen });
            windowMode.SelectedItem = s.WindowedMode;
            width.Value = (decimal)s.WindowSize.Width;
            height.Value = (decimal)s.WindowSize.Height;
            mountProgram.Text = s.MountProgramPath;
            mountArguments.Text = s.MountProgramArguments;
            mountDrive.Text = s.MountDrive;
            foreach (Settings.ScraperSettings scraper in s.Scrapers)
                scrapers.Rows.Add(scraper.Type, scraper.ScraperType);
            foreach (QuickLink link in s.QuickLinks)
                quickLinks.Rows.Add(link.Directory, link.Title, link.Subtitle, link.Image);

            Button browse = new Button { Text = "...", Width = 30 };
            browse.Click += delegate
            {
                // The dialog opens on the current path, and only OK replaces it.
                using (OpenFileDialog d = new OpenFileDialog { FileName = mountProgram.Text })
                    if (d.ShowDialog(this) == DialogResult.OK) mountProgram.Text = d.FileName;
            };
            Button save = new Button { Text = "Save" };
            save.Click += delegate { Save(); Close(); };
            Button cancel = new Button { Text = "Cancel" };
            cancel.Click += delegate { Close(); };
            // Enter saves and Escape cancels.
            AcceptButton = save;
            CancelButton = cancel;

            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            // Labels take their natural width and the controls take the rest.
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            Row(table, "Window mode", windowMode);
            Row(table, "Window size", Flow(width, new Label { Text = "x", AutoSize = true }, height));
            Row(table, "Mount program", Flow(mountProgram, browse));
            Row(table, "Mount arguments ({0} = image)", mountArguments);
            Row(table, "Mount drive", mountDrive);
            Row(table, "Scraper per media type", scrapers);
            Row(table, "Quick links", quickLinks);
            // The empty label keeps the buttons in the second column.
            Row(table, "", Flow(save, cancel));
            mountProgram.Width = 300;
            Controls.Add(table);
        }

        static DataGridView Grid(params string[] columns)
        {
            DataGridView grid = new DataGridView { Dock = DockStyle.Fill, Height = 120, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            foreach (string c in columns)
                grid.Columns.Add(c, c);
            return grid;
        }

        static FlowLayoutPanel Flow(params Control[] controls)
        {
            FlowLayoutPanel flow = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill };
            flow.Controls.AddRange(controls);
            return flow;
        }

        static void Row(TableLayoutPanel table, string label, Control control)
        {
            // With ColumnCount 2 the table fills cells left to right, so each call adds one row:
            // the label, then the control.
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            table.Controls.Add(control);
        }

        /// <summary>
        /// Writes the fields back into the settings, one scraper a media type, and saves them.
        /// </summary>
        void Save()
        {
            Settings s = SharpMedia.Settings;
            s.WindowedMode = (WindowMode)windowMode.SelectedItem;
            s.WindowSize = new SizeS((float)width.Value, (float)height.Value);
            s.MountProgramPath = mountProgram.Text;
            s.MountProgramArguments = mountArguments.Text;
            s.MountDrive = mountDrive.Text;
            // A duplicate type keeps only its first row, and a row with a blank type is dropped:
            // rows (movies, A), (movies, B) and ( , C) save one scraper, movies with A.
            s.Scrapers.Clear();
            foreach (DataGridViewRow row in scrapers.Rows)
            {
                string type = Cell(row, 0);
                if (type != "" && !s.Scrapers.Exists(x => x.Type == type))
                    s.Scrapers.Add(new Settings.ScraperSettings(type, Cell(row, 1)));
            }
            s.QuickLinks.Clear();
            foreach (DataGridViewRow row in quickLinks.Rows)
            {
                // Links without a directory are dropped; their other cells may be empty.
                if (Cell(row, 0) != "")
                    s.QuickLinks.Add(new QuickLink(Cell(row, 0), Cell(row, 1), Cell(row, 2), Cell(row, 3)));
            }
            XmlSettings.saveXml(s, SharpMedia.SettingsFile);
        }

        static string Cell(DataGridViewRow row, int i)
        {
            // The grid's row for new entries and empty cells both read as empty, and other values
            // are trimmed, so a type typed as " tv " is stored as tv.
            return row.IsNewRow || row.Cells[i].Value == null ? "" : row.Cells[i].Value.ToString().Trim();
        }
    }
}
