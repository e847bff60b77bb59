/*
 * Opens a form holding a single MultiSelectFileTreeView that fills it, rooted at the first
 * command-line argument or at the default roots, and shows the control's message when populating
 * fails.
 */
using System;
using System.Windows.Forms;

namespace Allavo.Controls.Example
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Form form = new Form();
            form.Text = "MultiSelectFileTreeView";
            MultiSelectFileTreeView treeView = new MultiSelectFileTreeView();
            treeView.Dock = DockStyle.Fill;
            form.Controls.Add(treeView);
            bool populated = args.Length > 0 ? treeView.PopulateAtPath(args[0]) : treeView.Populate();
            if (!populated)
            {
                MessageBox.Show(treeView.Message);
            }
            Application.Run(form);
        }
    }
}
