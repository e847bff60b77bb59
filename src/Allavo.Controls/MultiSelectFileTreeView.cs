/*
 * A Windows Forms tree of drives, folders and files that reads each folder's contents only when it
 * is first expanded and lets the user mark several nodes at once. Marks are held in each node's
 * Checked flag with the check boxes hidden. The check handler paints marked nodes in the selection
 * colours and expands marked folders and drives. A click's modifier keys decide whether the
 * selection handler replaces, toggles or extends the marks, using the node recorded just before
 * the selection changed. Callers fill the top level with Populate or PopulateAtPath, and every
 * method catches its own exceptions rather than throwing, most of them keeping the text in
 * Message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualBasic.FileIO;

namespace Allavo.Controls
{
    /// <summary>
    /// Default image-list positions for the four node kinds; the constructor copies them into
    /// ImageIndexes under the same names.
    /// </summary>
    public enum MultiSelectImageIndexes
    {
        HardDrive = 0,
        CDROM = 1,
        Folder = 2,
        File = 3,
    }

    public class MultiSelectFileTreeView : TreeView
    {
        /// <summary>
        /// Text of the last caught exception or of a missing root path; PopulateAtPath and Populate
        /// reset it to empty, the handlers only overwrite it.
        /// </summary>
        private string _message;
        /// <summary>
        /// Node that was selected before the current selection, recorded by the before-select
        /// handler and used as one end of a shift range.
        /// </summary>
        private TreeNode _prevNode;
        private ContextMenuStrip _nodeMenu;

        public string Message { get { return _message; } }
        public Color SelectedBackColor { get; set; }
        public Color SelectedForeColor { get; set; }
        /// <summary>
        /// Name-to-index map read whenever nodes are built; a replacement dictionary must hold the
        /// keys HardDrive, CDROM, Folder and File, or building nodes fails with a caught lookup
        /// error.
        /// </summary>
        public Dictionary<string, int> ImageIndexes { get; set; }

        public MultiSelectFileTreeView()
        {
            try
            {
                SelectedBackColor = SystemColors.Highlight;
                SelectedForeColor = SystemColors.HighlightText;
                ToolStripMenuItem fileContextSelect = new ToolStripMenuItem();
                fileContextSelect.Text = "Select All Files";
                fileContextSelect.Click += Context_Click;
                ToolStripMenuItem fileContextDeSelect = new ToolStripMenuItem();
                fileContextDeSelect.Text = "Deselect All Files";
                fileContextDeSelect.Click += Context_Click;
                _nodeMenu = new ContextMenuStrip();
                _nodeMenu.Items.Add(fileContextSelect);
                _nodeMenu.Items.Add(fileContextDeSelect);

                ImageIndexes = new Dictionary<string, int>();
                ImageIndexes["HardDrive"] = (int)MultiSelectImageIndexes.HardDrive;
                ImageIndexes["CDROM"] = (int)MultiSelectImageIndexes.CDROM;
                ImageIndexes["Folder"] = (int)MultiSelectImageIndexes.Folder;
                ImageIndexes["File"] = (int)MultiSelectImageIndexes.File;

                BeforeExpand += MultiSelectFileTreeView_BeforeExpand;
                MouseDown += MultiSelectFileTreeView_MouseDown;
                AfterCheck += MultiSelectFileTreeView_AfterCheck;
                BeforeSelect += MultiSelectFileTreeView_BeforeSelect;
                AfterSelect += MultiSelectFileTreeView_AfterSelect;
                // Check boxes stay hidden because Checked serves as the multi-selection mark and
                // is shown only through the colours set in the check handler.
                CheckBoxes = false;
            }
            catch (Exception ex)
            {
                _message = ex.Message;
            }
        }

        protected void MultiSelectFileTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                //Check to see if the users is holding down ctrl + shift
                bool ctrlPlusShift = Control.ModifierKeys == (Keys.Shift | Keys.Control);
                //Check to see if the user is holding down the ctrl key
                bool ctrl = Control.ModifierKeys == (Keys.Control);
                //Check to see if the user is holding down only the shift key
                bool shift = Control.ModifierKeys == (Keys.Shift);

                // The key tests compare the whole modifier state, so a click with Alt added to any
                // combination matches none of them and is handled as a plain click that replaces
                // all marks.
                if (!(ctrlPlusShift) && !(ctrl) && !(shift))
                {
                    // Clearing every mark first means a plain click always leaves exactly one
                    // marked node.
                    ClearChecksRecursive(Nodes);
                    e.Node.Checked = true;
                    SelectedNode = e.Node;
                }
                else if (ctrl)
                {
                    // Ctrl toggles only the clicked node and leaves every other mark as it is.
                    e.Node.Checked = !e.Node.Checked;
                    SelectedNode = e.Node;
                }
                else if (shift || ctrlPlusShift)
                {
                    if (shift)
                    {
                        //if its not ctrl+shift then clear the checks
                        ClearChecksRecursive(Nodes);
                    }

                    //start node is the beginning node in the selection
                    TreeNode startNode = new TreeNode();
                    //endnode is the end node in the selection
                    TreeNode endNode = new TreeNode();
                    //siblings are the nodes beside the selected node, the tree's own nodes at the top
                    TreeNodeCollection siblings = (SelectedNode.Parent != null) ? SelectedNode.Parent.Nodes : Nodes;

                    // A range needs the previous node among the same siblings; otherwise it runs
                    // from the first sibling to the clicked node.
                    if (_prevNode == null || _prevNode.Parent != SelectedNode.Parent)
                    {
                        startNode = siblings[0];
                        endNode = e.Node;
                    }
                    else
                    {
                        // The two ends are ordered by index so the loop always counts upward; for
                        // example, previous index 5 and clicked index 2 give start 2 and end 5,
                        // marking siblings 2 through 5.
                        startNode = (_prevNode.Index < SelectedNode.Index) ? _prevNode : SelectedNode;
                        endNode = (SelectedNode.Index > _prevNode.Index) ? SelectedNode : _prevNode;
                    }

                    for (int i = startNode.Index; i <= endNode.Index; i++)
                    {
                        TreeNode selNode = siblings[i];
                        selNode.Checked = true;
                        // Marking a folder or drive expands it through the check handler, so range
                        // members that are not files are collapsed again right after being marked.
                        if (selNode.Tag.GetType() != typeof(FileInfo))
                        {
                            selNode.Collapse();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _message = ex.Message;
            }
        }

        protected void MultiSelectFileTreeView_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            try
            {
                // This runs before the selection moves, so SelectedNode still holds the old node
                // here; it is null when nothing was selected yet.
                _prevNode = this.SelectedNode;
            }
            catch (Exception ex)
            {
                _message = ex.Message;
            }
        }

        protected void MultiSelectFileTreeView_AfterCheck(object sender, TreeViewEventArgs e)
        {
            try
            {
                e.Node.BackColor = e.Node.Checked ? this.SelectedBackColor : this.BackColor;
                e.Node.ForeColor = e.Node.Checked ? this.SelectedForeColor : this.ForeColor;
                if (e.Node.Checked)
                {
                    // Expanding here runs the before-expand handler, so marking a folder or drive
                    // also reads its contents; the Desktop node, whose tag stays a string until it
                    // is first read, is not expanded.
                    Type tagType = e.Node.Tag.GetType();
                    if (tagType == typeof(DirectoryInfo) || tagType == typeof(DriveInfo))
                    {
                        e.Node.Expand();
                    }
                }
            }
            catch (Exception ex)
            {
                _message = ex.Message;
            }
        }
        /// <summary>
        /// Recursively Clears Node Checks
        /// </summary>
        /// <param name="nodes"></param>
        protected void ClearChecksRecursive(TreeNodeCollection nodes)
        {
            try
            {

                // Walks the whole tree depth-first, placeholder children included, so one call
                // removes every mark at every level.
                foreach (TreeNode node in nodes)
                {
                    node.Checked = false;
                    ClearChecksRecursive(node.Nodes);
                }
            }
            catch (Exception ex)
            {
                _message = ex.Message;
            }
        }

        protected void Context_Click(object sender, EventArgs e)
        {
            try
            {
                // Acts on the selected node, which the right-click handler sets just before
                // showing this menu; expanding first reads the folder so its children are real
                // nodes rather than the placeholder.
                TreeNode selNode = this.SelectedNode;
                selNode.Expand();
                // The cases are the lower-cased menu texts set in the constructor, so renaming a
                // menu item needs the matching case changed here.
                switch (sender.ToString().ToLower())
                {
                    case "select all files":
                        // Only direct file children are marked and deeper levels are left alone,
                        // while deselect clears every direct child, folders included.
                        foreach (TreeNode node in selNode.Nodes)
                        {
                            if (node.Tag is FileInfo)
                            {
                                node.Checked = true;
                            }
                        }
                        break;
                    case "deselect all files":
                        foreach (TreeNode node in selNode.Nodes)
                        {
                            node.Checked = false;
                        }
                        break;
                    default:
                        break;
                }

            }
            catch (Exception ex)
            {
                _message = ex.Message;
            }
        }

        protected void MultiSelectFileTreeView_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right)
                {
                    Point point = new Point(e.X, e.Y);
                    // On empty space GetNodeAt returns null, the tag test throws, and the handler
                    // ends in its catch without showing a menu.
                    TreeNode node = this.GetNodeAt(point);
                    // Files get no menu; a folder, drive or Desktop node is marked and selected
                    // first so the menu commands act on it, and selecting runs the select
                    // handlers, which without modifier keys clear the other marks as a left click
                    // would.
                    if (node.Tag.GetType() != typeof(FileInfo)) //This is the context menu for folders
                    {
                        node.Checked = true;
                        this.SelectedNode = node;
                        _nodeMenu.Show(this, new Point(e.X, e.Y));
                    }
                }
            }
            catch (Exception ex)
            {
                string exMessage = ex.Message;
            }
        }

        public bool PopulateAtPath(string path)
        {
            _message = "";
            bool rslt = false;
            try
            {
                DirectoryInfo rootDir = new DirectoryInfo(path);
                if (rootDir.Exists)
                {
                    // The root shows its full path and holds its DirectoryInfo; the empty child is
                    // the placeholder that makes it expandable and tells the before-expand handler
                    // it is still unread.
                    TreeNode rootNode = new TreeNode();
                    rootNode.Name = rootDir.Name;
                    rootNode.Text = rootDir.FullName;
                    rootNode.Tag = rootDir;
                    rootNode.Nodes.Add("");
                    // The node is added beside any existing top-level nodes; nothing is cleared
                    // first.
                    this.Nodes.Add(rootNode);
                    rslt = true;
                }
                else
                {
                    _message = "Root Path Sepcified Does Not Exist :" + path;
                    return false;
                }
            }
            catch (Exception ex)
            {
                _message = ex.Message;
                return false;
            }
            return rslt;
        }

        public bool Populate()
        {
            bool rslt = false;
            _message = "";
            try
            {
                // The Desktop node's text is what EnumerateDirectory recognises to resolve the
                // real desktop folder, since its string tag points to no folder.
                TreeNode desktopNode = new TreeNode();
                desktopNode.Text = "Desktop";
                desktopNode.Tag = "Desktop";
                desktopNode.Nodes.Add("");
                desktopNode.ImageIndex = -1;
                desktopNode.Checked = false;
                desktopNode.Name = "desktop";
                this.Nodes.Add(desktopNode);
                // The result turns true only once a drive node is added, so with no drives the
                // call returns false even though the Desktop node is already in the tree.
                foreach (DriveInfo Drive in DriveInfo.GetDrives())
                {
                    TreeNode node = new TreeNode();
                    // Drive types other than CD-ROM and fixed keep the node's default image.
                    if (Drive.DriveType == DriveType.CDRom)
                    {
                        node.ImageIndex = ImageIndexes["CDROM"];
                        node.SelectedImageIndex = ImageIndexes["CDROM"];
                    }
                    else if (Drive.DriveType == DriveType.Fixed)
                    {
                        node.ImageIndex = ImageIndexes["HardDrive"];
                        node.SelectedImageIndex = ImageIndexes["HardDrive"];
                    }
                    node.Text = Drive.Name;
                    node.Name = Drive.Name;
                    node.Tag = Drive;
                    node.Nodes.Add("");
                    this.Nodes.Add(node);
                    rslt = true;
                }
            }
            catch (Exception ex)
            {
                _message = ex.Message;
                rslt = false;
            }
            return rslt;
        }
        /// <summary>
        /// Returns a populated node.
        /// </summary>
        /// <param name="parentNode"></param>
        /// <returns></returns>
        protected TreeNode EnumerateDirectory(TreeNode parentNode)
        {
            DirectoryInfo dir;
            try
            {
                char[] split = { '\\' };
                // FullPath joins the node texts with the tree's PathSeparator, a backslash by
                // default, so splitting on it gives each node's text from the top level down.
                string[] pathElements = parentNode.FullPath.Split(split);
                string path = "";
                // Under the Desktop node the path is rebuilt from the real desktop folder: for
                // FullPath Desktop\Projects\Docs the result is the desktop folder followed by
                // Projects\Docs\ with a trailing separator.
                if (pathElements[0] == "Desktop")
                {
                    path = SpecialDirectories.Desktop + Path.DirectorySeparatorChar;
                    for (int i = 1; i < pathElements.Length; i++)
                    {
                        path = path + pathElements[i] + Path.DirectorySeparatorChar;
                    }
                    dir = new DirectoryInfo(path);
                }
                else
                {
                    // Other nodes hold either a DirectoryInfo or a DriveInfo, whose root directory
                    // is used.
                    dir = parentNode.Tag as DirectoryInfo ?? ((DriveInfo)parentNode.Tag).RootDirectory;
                }
                // Replacing the tag with the resolved folder means the Desktop node, once read,
                // counts as a folder in the check handler and expands when marked.
                parentNode.Tag = dir;
                // Folders are added before files, each folder with its own placeholder; files get
                // none and so cannot be expanded.
                foreach (DirectoryInfo subDir in dir.GetDirectories())
                {
                    TreeNode subNode = new TreeNode();
                    subNode.ImageIndex = ImageIndexes["Folder"];
                    subNode.SelectedImageIndex = ImageIndexes["Folder"];
                    subNode.Text = subDir.Name;
                    subNode.Tag = subDir;
                    subNode.Name = subDir.FullName;
                    subNode.Nodes.Add("");
                    parentNode.Nodes.Add(subNode);
                }
                foreach (FileInfo file in dir.GetFiles())
                {
                    TreeNode fileNode = new TreeNode();
                    fileNode.Name = file.FullName;
                    fileNode.Text = file.Name;
                    fileNode.ImageIndex = ImageIndexes["File"];
                    fileNode.SelectedImageIndex = ImageIndexes["File"];
                    fileNode.Tag = file;
                    parentNode.Nodes.Add(fileNode);
                }
                //the placeholder goes once the folder is read, so a folder that could not be read is tried again
                parentNode.Nodes[0].Remove();
            }
            catch (Exception ex)
            {
                _message = ex.Message;
                // A null result makes the before-expand handler cancel the expansion, with Message
                // holding the reason, such as a folder the user may not read.
                return null;
            }
            return parentNode;
        }

        #region Event Handlers

        private void MultiSelectFileTreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            try
            {
                // Only a node whose first child has empty text is still unread; nodes already read
                // expand without touching the disk.
                if (e.Node.Nodes[0].Text == "")
                {
                    e.Cancel = EnumerateDirectory(e.Node) == null;
                }
            }
            catch (Exception ex)
            {
                _message = ex.Message;
            }
        }
        #endregion Event Handlers

    }
}
