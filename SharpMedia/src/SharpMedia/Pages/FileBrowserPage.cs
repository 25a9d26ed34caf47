/*
 * A HUD page for browsing folders and starting playback, split into a quicklinks pane (configured
 * links, then ready drives) and a file pane (subfolders plus files that MediaUtil classifies as
 * video or music). The state field decides which pane gets Up, Down, PageUp, PageDown and Select,
 * and where the single shared highlight sits. Left or Right swaps the active pane. Choosing a
 * folder rebuilds the file pane through PopulateList. Choosing a file collects every file row into
 * a VideoList and navigates to a PlayerPage. Each change to a selected index or to list contents
 * is followed by UpdateSelection so the highlight matches.
 */
using System;
using System.IO;
using Velravan.SimpleHUD;
using Velravan.Media;
using Velravan.Utilities.Net;
using SharpMedia.Pages;


namespace SharpMedia.Pages
{
    public class FileBrowserPage : MediaPage
    {
        // components
        HUDContainerSimple mainBrowser;
        HUDContainerSimple quickLinks;
        /// <summary>
        /// File pane rows, whose Tag is a FileSystemInfo: a DirectoryInfo for "..", otherwise the
        /// listed entry itself. Select casts the Tag back to FileSystemInfo.
        /// </summary>
        HUDMoveList list;
        /// <summary>
        /// Quicklink rows; Select casts each Tag to string and the path constructor calls ToString
        /// on it, so every entry carries a directory path.
        /// </summary>
        HUDMoveList linkList;
        /// <summary>
        /// One highlight image shared by both panes. It is added to the page itself rather than to
        /// a pane, so UpdateSelection places it by adding the pane, list and row locations
        /// together.
        /// </summary>
        HUDImage selection;
        /// <summary>
        /// Null until PopulateList first succeeds. After that it is the folder being shown, and
        /// Back climbs from it through Parent.
        /// </summary>
        DirectoryInfo currentDir;
        HUDLabel fileHead;
        /// <summary>
        /// Starts as Favorites, which the parameterless constructor keeps; the path constructor
        /// switches it to FileBrowser.
        /// </summary>
        State state = State.Favorites;
        // --------------------

        public FileBrowserPage(HUDPage parent, string dir)
            : base(parent)
        {
            InitializeComponents();
            
            // The state is switched before both populate calls, so the UpdateSelection each one
            // makes targets the file pane. If dir does not exist, PopulateList returns false, the
            // file list stays empty and the highlight stays hidden at alpha 0.
            state = State.FileBrowser;
            PopulateQuickLinks();
            PopulateList(dir);

            // Marks the quicklink whose Tag exactly equals dir, using a case-sensitive comparison,
            // with the last match winning. The highlight is not moved here because it already sits
            // on the file pane.
            for (int i = 0; i < linkList.Count; i++)
                if (linkList[i].Tag.ToString() == dir)
                    linkList.SelectedIndex = i;
        }

        /// <summary>
        /// Keeps the Favorites state and opens the first quicklink. Configured links are added
        /// before drives, so that is the first setting link if one exists, else the first ready
        /// drive, else the working directory.
        /// </summary>
        public FileBrowserPage(HUDPage parent)
            : base(parent)
        {
            InitializeComponents();
            PopulateQuickLinks();

            if (linkList.Count > 0)
                PopulateList((string)linkList[0].Tag);
            else
                PopulateList(Directory.GetCurrentDirectory());
        }

        /// <summary>
        /// Lays out both panes from the page Bounds, which the base constructor has already set.
        /// For example, a 1280x720 page gives a file pane at (250,80) of 980x610 and a quicklinks
        /// pane at (25,80) of 200x610.
        /// </summary>
        void InitializeComponents()
        {
            mainBrowser = new HUDContainerSimple();
            mainBrowser.Bounds = new RectangleS(250, 80, Bounds.Width - 300, Bounds.Height - 110);
            mainBrowser.Anchor = Anchor.Top | Anchor.Left | Anchor.Right | Anchor.Bottom;
            quickLinks = new HUDContainerSimple();
            quickLinks.Bounds = new RectangleS(25, 80, 200, Bounds.Height - 110);
            quickLinks.Anchor = Anchor.Top | Anchor.Left | Anchor.Bottom;
            // Starts at the file pane width and 20 tall, one file row; UpdateSelection resizes it
            // per pane.
            selection = new HUDImage("white.png");
            selection.Size = new SizeS(mainBrowser.Size.Width, 20);
            selection.Anchor = Anchor.Top | Anchor.Left | Anchor.Right;
            selection.ConstrainProportions = false;
            selection.Alpha = 127;
            selection.Color = ColorS.Black;
            selection.MovementSpeed = 10f;
            selection.ScaleSpeed = 10f;

            Add(selection);
            Add(mainBrowser);
            Add(quickLinks);

            // main file container setup
            HUDImage overlay = new HUDImage("white.png");
            // A black backdrop at alpha 127 of 255 covering the whole pane, anchored on all sides
            // so it resizes with the pane.
            overlay.Size = mainBrowser.Size;
            overlay.ConstrainProportions = false;
            overlay.Color = ColorS.Black;
            overlay.Anchor = Anchor.Top | Anchor.Left | Anchor.Right | Anchor.Bottom;
            overlay.Alpha = 127;

            mainBrowser.Add(overlay);

            // A 32-high header bar; the file list is placed at its Bottom, so its rows begin below
            // the column titles.
            HUDImage sHead = new HUDImage("white.png");
            sHead.Size = new SizeS(mainBrowser.Size.Width, 32);
            sHead.Anchor = Anchor.Top | Anchor.Left | Anchor.Right;
            sHead.ConstrainProportions = false;
            sHead.Color = ColorS.Black;
            mainBrowser.Add(sHead);

            // Shows "Filename" only until PopulateList overwrites it with the full path of the
            // current folder.
            fileHead = new HUDLabel("Filename", "tahoma23b");
            fileHead.Bounds = new RectangleS(25, 0, sHead.Size.Width - 25, sHead.Size.Height);
            fileHead.Alignment = Alignment.Left;
            mainBrowser.Add(fileHead);

            HUDLabel sizeHead = new HUDLabel("Size", "tahoma23b");
            // Header columns use the same offsets as MakeFileEntry (size at width-120, type at
            // width-220), so titles sit over their columns and follow the right edge on resize.
            sizeHead.Bounds = new RectangleS(sHead.Size.Width - 120, 0, 90, sHead.Size.Height);
            sizeHead.Alignment = Alignment.Right;
            sizeHead.Anchor = Anchor.Right;
            mainBrowser.Add(sizeHead);

            HUDLabel typeHead = new HUDLabel("Type", "tahoma23b");
            typeHead.Bounds = new RectangleS(sHead.Size.Width - 220, 0, 100, sHead.Size.Height);
            typeHead.Alignment = Alignment.Center;
            typeHead.Anchor = Anchor.Right;
            mainBrowser.Add(typeHead);


            // quicklinks container setup
            overlay = new HUDImage("white.png");
            overlay.Size = quickLinks.Size;
            overlay.ConstrainProportions = false;
            overlay.Color = ColorS.Black;
            overlay.Anchor = Anchor.Top | Anchor.Left | Anchor.Right | Anchor.Bottom;
            overlay.Alpha = 127;

            quickLinks.Add(overlay);

            HUDImage qHead = new HUDImage("white.png");
            qHead.Size = new SizeS(quickLinks.Size.Width, 32);
            qHead.Anchor = Anchor.Top | Anchor.Left | Anchor.Right;
            qHead.ConstrainProportions = false;
            qHead.Color = ColorS.Black;
            quickLinks.Add(qHead);

            HUDLabel textHead = new HUDLabel("Quicklinks", "tahoma23b");
            textHead.Bounds = new RectangleS(10, 0, qHead.Size.Width - 25, qHead.Size.Height);
            textHead.Alignment = Alignment.Left;
            quickLinks.Add(textHead);

            // Row height 64 matches the containers from MakeLinkEntry and the 64-high highlight
            // used for the Favorites state.
            linkList = new HUDMoveList(new SizeS(qHead.Size.Width, 64), false);
            linkList.Size = new SizeS(qHead.Size.Width, quickLinks.Size.Height - qHead.Size.Height);
            linkList.Location = new PointS(0, qHead.Bounds.Bottom);
            linkList.Anchor = Anchor.Top | Anchor.Left | Anchor.Right | Anchor.Bottom;
            quickLinks.Add(linkList);

            // file list setup
            list = new HUDMoveList(new SizeS(sHead.Size.Width, 20), false);
            list.Size = new SizeS(mainBrowser.Size.Width, mainBrowser.Size.Height - sHead.Size.Height);
            list.Location = new PointS(0, sHead.Bounds.Bottom);
            list.Anchor = Anchor.Top | Anchor.Left | Anchor.Right | Anchor.Bottom;
            mainBrowser.Add(list);
        }

        /// <summary>
        /// Fades the page to full opacity (255) with a step argument of 6, then lets the base show
        /// it.
        /// </summary>
        public override void Show()
        {
            Fade(255, 6);

            base.Show();
        }

        public override void Activate()
        {
            Fade(255, 6);

            base.Activate();
        }
        
        public override void Deactivate()
        {
            base.Deactivate();
        }

        /// <summary>
        /// Starts a fade to transparent before the base closes the page.
        /// </summary>
        public override void Close()
        {
            Fade(0, 6);

            base.Close();
        }

        /// <summary>
        /// Populate the quicklinks frame.
        /// </summary>
        /// <returns>True if successful.</returns>
        public bool PopulateQuickLinks()
        {
            // Rebuilds from scratch, so calling this again leaves no duplicates. Configured links
            // come first, then drives.
            linkList.Clear();

            foreach (QuickLink link in SharpMedia.Settings.QuickLinks)
                linkList.Add(MakeLinkEntry(link.Title, link.Subtitle, link.Image, link.Directory));

            // Only network drives are probed, with 1000 passed as the timeout argument, because
            // the || short-circuits for other types. Drives that are not ready, such as an empty
            // optical drive, are skipped.
            foreach (DriveInfo info in DriveInfo.GetDrives())
                if (info.DriveType != DriveType.Network || NetworkDrive.IsNetworkDriveOnline(info.RootDirectory.FullName, 1000))
                    if (info.IsReady)
                        linkList.Add(MakeLinkEntry(info.Name, info.VolumeLabel, "harddisk.png", info.RootDirectory.FullName));

            linkList.MoveItems(true);
            // Snaps the highlight without animation; in the FileBrowser state this places it on
            // the file pane instead.
            UpdateSelection(false);

            return true;
        }

        /// <summary>
        /// Builds one 64-high quicklink row: a 64x64 icon at the left, the title at x=70 and the
        /// subtitle below it at x=75, y=30. The tag is stored on the container, where Select reads
        /// it.
        /// </summary>
        public HUDControl MakeLinkEntry(string filename, string subtitle, string imagePath, object tag)
        {
            HUDContainerSimple container = new HUDContainerSimple();
            container.Size = new SizeS(quickLinks.Size.Width, 64);
            container.Anchor = Anchor.Top | Anchor.Left | Anchor.Right;
            container.Tag = tag;

            HUDImage image = new HUDImage(imagePath);
            image.Bounds = new RectangleS(0, 0, 64, 64);

            container.Add(image);

            HUDLabel filenameText = new HUDLabel(filename, "tahoma23b");
            filenameText.Bounds = new RectangleS(70, 5, container.Size.Width - 20, 25);
            filenameText.Alignment = Alignment.TopLeft;

            container.Add(filenameText);

            HUDLabel sizeText = new HUDLabel(subtitle, "tahoma14b");
            sizeText.Bounds = new RectangleS(75, 30, container.Size.Width - 90, 20);
            sizeText.Alignment = Alignment.TopLeft;
            sizeText.Anchor = Anchor.Right;

            container.Add(sizeText);

            return container;
        }

        /// <summary>
        /// Populate the file frame.
        /// </summary>
        /// <param name="filePath">Path to the directory.</param>
        /// <returns>True if successful.</returns>
        public bool PopulateList(string filePath)
        {
            if (!Directory.Exists(filePath))
                return false;

            // A folder that may not be read is left the same way, before the list is touched.
            FileSystemInfo[] entries;
            try
            {
                entries = new DirectoryInfo(filePath).GetFileSystemInfos();
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }

            // Engine.Wait and Resume bracket the rebuild of the list. An early return on a missing
            // or unreadable directory happens before Wait, so it never leaves the engine waiting.
            SharpMedia.Engine.Wait();
            list.Clear();
            // The folder being left is kept so that, once it appears in the new listing, its row
            // can be reselected.
            DirectoryInfo oldInfo = currentDir;
            currentDir = new DirectoryInfo(filePath);

            // No ".." row at a drive root, where Parent is null. Its Tag is a DirectoryInfo, so
            // Select treats it as a folder.
            if (currentDir.Parent != null)
                list.Add(MakeFileEntry("..", "", "<DIR>", currentDir.Parent));

            // Defaults to the first row, which is ".." or else the first entry. For an empty drive
            // root the list has no rows and UpdateSelection hides the highlight.
            list.SelectedIndex = 0;
            fileHead.Text = currentDir.FullName;
            foreach (FileSystemInfo f in entries)
            {
                // Folders are always listed; files only when MediaUtil reports Video or Music.
                // Names go through GetFileNameWithoutExtension, so a folder "Season.1" shows as
                // "Season". Sizes are bytes divided by 1048576 and passed to Math.Round, which
                // rounds halves to even: 2,621,440 bytes is 2.5 and shows "2 MB".
                if ((f.Attributes & FileAttributes.Directory) == FileAttributes.Directory || MediaUtil.GetFiletype(f.FullName) == MediaUtil.FileType.Video || MediaUtil.GetFiletype(f.FullName) == MediaUtil.FileType.Music)
                {
                    list.Add(MakeFileEntry(
                        Path.GetFileNameWithoutExtension(f.Name),
                        (f.Attributes & FileAttributes.Directory) == FileAttributes.Directory ? "" : Path.GetExtension(f.FullName),
                        (f.Attributes & FileAttributes.Directory) == FileAttributes.Directory ? "<DIR>" : Math.Round(((FileInfo)f).Length / 1048576f).ToString() + " MB",
                        f));

                    // When the folder just left is listed here (going up with Back, or choosing
                    // ".."), it is highlighted.
                    if (oldInfo != null && oldInfo.FullName.ToLower() == f.FullName.ToLower())
                        list.SelectedIndex = list.Count - 1;
                }
            }
            // Scrolls so the reselected row is in view. For example, SelectedIndex 30 with 25
            // VisibleItems gives StartIndex 5; any SelectedIndex at or below VisibleItems gives 0.
            list.StartIndex = list.SelectedIndex - list.VisibleItems > 0 ? list.SelectedIndex - list.VisibleItems : 0;

            list.MoveItems(true);
            UpdateSelection(false);

            SharpMedia.Engine.Resume();

            return true;
        }

        /// <summary>
        /// Make an entry to be used in the file frame.
        /// </summary>
        /// <param name="filename">The displayed filename. (usually the, well, filename.)</param>
        /// <param name="ext">The file extension.</param>
        /// <param name="size">The displayed file size.</param>
        /// <param name="tag">A place to store an arbitrary object.</param>
        /// <returns>File entry.</returns>
        public HUDControl MakeFileEntry(string filename, string ext, string size, object tag)
        {
            // Builds one 20-high row with right-anchored columns: the name from x=25 up to
            // width-220, the type from width-220 and the size from width-120, matching the
            // headers.
            HUDContainerSimple container = new HUDContainerSimple();
            container.Size = new SizeS(mainBrowser.Size.Width, 20);
            container.Anchor = Anchor.Top | Anchor.Left | Anchor.Right;
            container.Tag = tag;

            HUDLabel sizeText = new HUDLabel(size, "tahoma20b");
            sizeText.Bounds = new RectangleS(container.Size.Width - 120, 0, 95, container.Size.Height);
            sizeText.Alignment = Alignment.Right;
            sizeText.Anchor = Anchor.Right;
            sizeText.CharacterOffset = new PointS(0, -3);

            container.Add(sizeText);

            HUDLabel extText = new HUDLabel(ext, "tahoma20b");
            extText.Bounds = new RectangleS(container.Size.Width - 220, 0, 100, container.Size.Height);
            // Drops the first character, the dot that Path.GetExtension includes, so ".mkv" shows
            // as "mkv". The empty extension given for folders is left alone.
            if (!string.IsNullOrEmpty(extText.Text)) extText.Text = extText.Text.Substring(1);
            extText.Alignment = Alignment.Left;
            extText.Anchor = Anchor.Right;
            extText.CharacterOffset = new PointS(0, -3);

            container.Add(extText);

            HUDLabel filenameText = new HUDLabel(filename, "tahoma20b");
            filenameText.Bounds = new RectangleS(25, 0, container.Size.Width - 245, container.Size.Height);
            // Every label in the row shifts its glyphs 3 units up inside the 20-high row.
            filenameText.CharacterOffset = new PointS(0, -3);
            filenameText.Alignment = Alignment.Left;
            container.Add(filenameText);

            return container;
        }

        /// <summary>
        /// Places the highlight over the selected row of the active pane, in page coordinates
        /// (pane, plus list, plus row location). With animate set, only Destination and
        /// DestinationSize change, so it glides there at its MovementSpeed and ScaleSpeed. Without
        /// it, the current values are set too, so it jumps at once. When the active pane is empty,
        /// it is faded or set to alpha 0.
        /// </summary>
        public void UpdateSelection(bool animate)
        {
            switch (state)
            {
                case State.FileBrowser:
                    if (list.Count > 0)
                    {
                        if (animate)
                        {
                            selection.Destination = mainBrowser.Location + list.Location + list.Selection.Location;
                            selection.DestinationSize = new SizeS(mainBrowser.Bounds.Width, 20);
                        }
                        else
                        {
                            selection.Location = selection.Destination =
                                mainBrowser.Location + list.Location + list.Selection.Location;
                            selection.Size = selection.DestinationSize =
                                new SizeS(mainBrowser.Bounds.Width, 20);
                        }

                        if (animate)
                            selection.Fade(127, 6);
                        else
                            selection.Alpha = 127;
                    }
                    else
                    {
                        if (animate)
                            selection.Fade(0, 6);
                        else
                            selection.Alpha = 0;
                    }
                    break;

                case State.Favorites:
                    if (linkList.Count > 0)
                    {
                        if (animate)
                        {
                            selection.Destination = quickLinks.Location + linkList.Location + linkList.Selection.Location;
                            selection.DestinationSize = new SizeS(quickLinks.Bounds.Width, 64);
                        }
                        else
                        {
                            selection.Location = selection.Destination =
                                quickLinks.Location + linkList.Location + linkList.Selection.Location;
                            selection.Size = selection.DestinationSize =
                                new SizeS(quickLinks.Bounds.Width, 64);
                        }

                        if (animate)
                            selection.Fade(127, 6);
                        else
                            selection.Alpha = 127;
                    }
                    else
                    {
                        if (animate)
                            selection.Fade(0, 6);
                        else
                            selection.Alpha = 0;
                    }
                    break;
            }


        }

        /// <summary>
        /// Routes HUD input to the pane chosen by state. Index changes are not range-checked here,
        /// and each is followed by an animated UpdateSelection. Commands not handled here go to the
        /// parent page.
        /// </summary>
        public override void Command(HUDCommands command, object tag)
        {
            switch (command)
            {
                case HUDCommands.Up:
                    if (state == State.FileBrowser)
                        list.SelectedIndex--;
                    else
                        linkList.SelectedIndex--;
                    UpdateSelection(true);
                    break;

                case HUDCommands.Down:
                    if (state == State.FileBrowser)
                        list.SelectedIndex++;
                    else
                        linkList.SelectedIndex++;
                    UpdateSelection(true);
                    break;

                case HUDCommands.Left:
                // Both directions toggle between the two panes; neither one picks a pane by
                // direction.
                case HUDCommands.Right:
                    if (state == State.FileBrowser)
                        state = State.Favorites;
                    else
                        state = State.FileBrowser;

                    UpdateSelection(true);
                    break;

                case HUDCommands.PageUp:
                    if (state == State.FileBrowser)
                        list.SelectedIndex -= 10;
                    else
                        linkList.SelectedIndex -= 10;
                    UpdateSelection(true);
                    break;

                case HUDCommands.PageDown:
                    if (state == State.FileBrowser)
                        list.SelectedIndex += 10;
                    else
                        linkList.SelectedIndex += 10;
                    UpdateSelection(true);
                    break;

                case HUDCommands.Select:
                    if (state == State.FileBrowser)
                    {
                        if (list.SelectedControl != null)
                        {
                            FileSystemInfo info = (FileSystemInfo)list.SelectedControl.Tag;

                            if ((info.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                                PopulateList(info.FullName);
                            else
                            {
                                // Plays the chosen file in the context of its folder. Every
                                // FileInfo row, music included, joins the playlist in list order;
                                // folder rows and ".." are skipped. For rows "..", "A", "a.mkv"
                                // and "b.mp3", choosing b.mp3 gives two items with SelectedIndex
                                // 1.
                                VideoList vl = new VideoList();
                                foreach (HUDControl a in list)
                                {
                                    FileSystemInfo f = (FileSystemInfo)a.Tag;
                                    if (f is FileInfo)
                                    {
                                        vl.Add(new VideoSource(f.Name, f.FullName));
                                        if (a == list.SelectedControl)
                                            vl.SelectedIndex = vl.Count - 1;
                                    }
                                }

                                // This page is passed as the player's parent page.
                                PlayerPage pp = new PlayerPage(this, vl);
                                SharpMedia.Navigate(pp);
                            }
                        }
                    }
                    else
                    {
                        if (linkList.SelectedControl != null)
                        {
                            // Loads the link's folder into the file pane while the state stays
                            // Favorites, so the highlight remains on the quicklinks pane until
                            // Left or Right is pressed.
                            string dir = (string)linkList.SelectedControl.Tag;

                            if (Directory.Exists(dir))
                                PopulateList(dir);
                        }
                    }
                    break;

                case HUDCommands.Back:
                    // In the file pane, Back climbs one level and does nothing at a drive root.
                    // From the quicklinks pane it leaves this page.
                    if (state == State.FileBrowser && currentDir != null && currentDir.Parent != null)
                        PopulateList(currentDir.Parent.FullName);
                    else if (state == State.Favorites)
                        SharpMedia.Back();
                    break;

                default:
                    if (this.parent != null)
                        this.parent.Command(command, tag);
                    break;
            }
        }

        /// <summary>
        /// Only compared by name here; the numeric values are not read anywhere in this page.
        /// </summary>
        enum State
        {
            FileBrowser = 0, Favorites = 1
        }
    }
}
