/*
 * xUnit tests that drive MultiSelectFileTreeView against a fresh temporary folder holding a.txt
 * and the subfolders b/c. The constructor builds the folder and Dispose deletes it. Each test
 * populates and expands nodes, sets SelectedNode and reads back Checked, colours, Tag, ImageIndex
 * and Message. A held Shift key is faked by writing into Mono's X11 keyboard state through
 * reflection. Context-menu commands are reached through a subclass that calls the protected click
 * handler.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Allavo.Controls.Tests
{
    public class MultiSelectFileTreeViewTests : IDisposable
    {
        /// <summary>
        /// No menu is built: the click handler is given a new item carrying only the text, so the
        /// tests rely on that text alone to pick the command.
        /// </summary>
        private class MenuTreeView : MultiSelectFileTreeView
        {
            public void ClickMenu(string text)
            {
                Context_Click(new ToolStripMenuItem(text), EventArgs.Empty);
            }
        }

        private readonly DirectoryInfo _folder;
        private readonly MenuTreeView _tree = new MenuTreeView();

        public MultiSelectFileTreeViewTests()
        {
            // A GUID name keeps each test's folder apart from every other run.
            _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            _folder.CreateSubdirectory("b").CreateSubdirectory("c");
            // Root listing is then folder b followed by file a.txt, and b holds only c.
            File.WriteAllText(Path.Combine(_folder.FullName, "a.txt"), "");
        }

        public void Dispose()
        {
            // The key table is static, so Shift must be released before the next test runs.
            HoldShift(false);
            _tree.Dispose();
            _folder.Delete(true);
        }

        // Control.ModifierKeys reads Mono's X11 keyboard state: hold Shift down in it.
        private static void HoldShift(bool down)
        {
            // This type exists only under Mono's X11 backend; elsewhere GetType gives null and the
            // next line throws.
            Type x11 = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            object keyboard = x11.GetField("Keyboard", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            byte[] state = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(keyboard);
            // The table is indexed by virtual key code, and setting the high bit 0x80 marks the
            // key as down.
            state[(int)Keys.ShiftKey] = (byte)(down ? 0x80 : 0);
        }

        private TreeNode PopulateAndExpand()
        {
            Assert.True(_tree.PopulateAtPath(_folder.FullName));
            TreeNode root = _tree.Nodes[0];
            root.Expand();
            return root;
        }

        [Fact]
        public void PopulateAddsDesktopAndEachDriveThatExpands()
        {
            Assert.True(_tree.Populate());
            DriveInfo[] drives = DriveInfo.GetDrives();
            // One Desktop node comes first, followed by one node per drive.
            Assert.Equal(drives.Length + 1, _tree.Nodes.Count);
            Assert.Equal("desktop", _tree.Nodes[0].Name);
            // The desktop node carries a string tag rather than a DirectoryInfo.
            Assert.Equal("Desktop", _tree.Nodes[0].Tag);
            TreeNode drive = _tree.Nodes[1];
            Assert.Equal(drives[0].Name, drive.Text);
            drive.Expand();
            Assert.Equal("", _tree.Message);
            // The lookup by key matches node Name, so child nodes must be named with full paths.
            // The drive's root must hold at least one folder.
            Assert.NotNull(drive.Nodes[drives[0].RootDirectory.GetDirectories()[0].FullName]);
        }

        [Fact]
        public void PopulateAtPathAddsTheFolderOrReportsItMissing()
        {
            Assert.True(_tree.PopulateAtPath(_folder.FullName));
            TreeNode root = _tree.Nodes[0];
            Assert.Equal(_folder.FullName, root.Text);
            Assert.IsType<DirectoryInfo>(root.Tag);
            // An unexpanded folder holds one empty-text child, so it shows as expandable before it
            // is read.
            Assert.Equal("", root.Nodes[0].Text);

            string missing = Path.Combine(_folder.FullName, "missing");
            Assert.False(_tree.PopulateAtPath(missing));
            Assert.Equal("Root Path Sepcified Does Not Exist :" + missing, _tree.Message);
        }

        [Fact]
        public void ExpandingListsSubfoldersThenFiles()
        {
            TreeNode root = PopulateAndExpand();
            Assert.Equal("", _tree.Message);
            // Subfolders are listed before files.
            Assert.Equal(new[] { "b", "a.txt" }, new[] { root.Nodes[0].Text, root.Nodes[1].Text });
            Assert.Equal((int)MultiSelectImageIndexes.Folder, root.Nodes[0].ImageIndex);
            Assert.IsType<DirectoryInfo>(root.Nodes[0].Tag);
            Assert.Equal("", root.Nodes[0].Nodes[0].Text);
            Assert.Equal((int)MultiSelectImageIndexes.File, root.Nodes[1].ImageIndex);
            Assert.IsType<FileInfo>(root.Nodes[1].Tag);
        }

        [Fact]
        public void ExpandingDesktopAndItsFoldersListsTheDesktopFolder()
        {
            // The test relies on Mono resolving the Desktop folder from this variable, which makes
            // the desktop node list the temporary folder.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", _folder.FullName);
            _tree.Populate();
            TreeNode desktop = _tree.Nodes[0];
            desktop.Expand();
            // Expanding b under the desktop must list c, so desktop children expand like any
            // folder.
            desktop.Nodes[0].Expand();
            Assert.Equal("", _tree.Message);
            Assert.Equal("b", desktop.Nodes[0].Text);
            Assert.Equal("c", desktop.Nodes[0].Nodes[0].Text);
        }

        [Fact]
        public void ExpandingAFolderThatIsGoneSetsMessage()
        {
            string gone = Path.Combine(_folder.FullName, "b", "c");
            // The node is created while c exists, then the folder is removed, so expanding it must
            // fail and leave a message.
            Assert.True(_tree.PopulateAtPath(gone));
            Directory.Delete(gone);
            _tree.Nodes[0].Expand();
            Assert.NotEqual("", _tree.Message);
        }

        [Fact]
        public void SelectingANodeChecksAndPaintsItAloneAndExpandsAFolder()
        {
            TreeNode root = PopulateAndExpand();
            TreeNode folder = root.Nodes[0], file = root.Nodes[1];
            // Without Shift, selecting a node checks it and paints it in the selected colours.
            _tree.SelectedNode = file;
            Assert.True(file.Checked);
            Assert.Equal(_tree.SelectedBackColor, file.BackColor);
            Assert.Equal(_tree.SelectedForeColor, file.ForeColor);

            // A new plain selection unchecks and repaints the previous node, and selecting a
            // folder also expands it.
            _tree.SelectedNode = folder;
            Assert.False(file.Checked);
            Assert.Equal(_tree.BackColor, file.BackColor);
            Assert.True(folder.Checked);
            Assert.True(folder.IsExpanded);
            Assert.Equal("c", folder.Nodes[0].Text);
        }

        [Fact]
        public void ShiftSelectingChecksTheRunOfSiblingsOnly()
        {
            // With x.txt added, b holds two children, c and x.txt, so a run spreading past c would
            // show.
            File.WriteAllText(Path.Combine(_folder.FullName, "b", "x.txt"), "");
            TreeNode root = PopulateAndExpand();
            // A second root for b is added beside the first, making two top-level siblings.
            Assert.True(_tree.PopulateAtPath(Path.Combine(_folder.FullName, "b")));
            TreeNode other = _tree.Nodes[1];
            other.Expand();
            HoldShift(true);

            // nothing selected before, among top-level nodes
            _tree.SelectedNode = other;
            // The run takes in the first root as well as the clicked one.
            Assert.True(root.Checked && other.Checked);

            // after a node at the same depth in another folder
            _tree.SelectedNode = root.Nodes[1];
            // The previous selection, a.txt, sits at the same depth but under another parent, so
            // only c is checked.
            _tree.SelectedNode = other.Nodes[0];
            Assert.True(other.Nodes[0].Checked);
            Assert.False(other.Nodes[1].Checked || root.Nodes[1].Checked);
        }

        [Fact]
        public void MenuSelectsOnlyFilesAndDeselectsAllChildren()
        {
            TreeNode root = PopulateAndExpand();
            _tree.SelectedNode = root;
            // With the root selected, only its file child is checked and the folder b is left
            // alone.
            _tree.ClickMenu("Select All Files");
            Assert.False(root.Nodes[0].Checked);
            Assert.True(root.Nodes[1].Checked);

            // The folder is checked by hand to show that deselecting clears folders as well as
            // files.
            root.Nodes[0].Checked = true;
            _tree.ClickMenu("Deselect All Files");
            Assert.False(root.Nodes[0].Checked);
            Assert.False(root.Nodes[1].Checked);
        }
    }
}
