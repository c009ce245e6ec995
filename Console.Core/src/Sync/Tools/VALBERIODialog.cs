/*
 * Shows a folder picker owned by the given control and returns the chosen path, or null when the
 * user cancels or the selected path is empty.
 */
using System;
using Console.Common;
using Console.Model;
using Console.Controls;
using System.Windows.Forms;
using Console.Core.Sync.Tools;
using Console.Common.Dashboard;

namespace Console.Core.Sync.Tools
{
    internal static class VALBERIODialog
    {
        public static string GetFolderPath(Control owner, string description)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.Description = description;

            // Passing owner makes the picker modal to that control's window.
            if (fbd.ShowDialog(owner) == DialogResult.OK)
            {
                var targetPath = fbd.SelectedPath;

                if (!string.IsNullOrEmpty(targetPath))
                {
                    return targetPath;
                }
            }

            return null;
        }
    }
}
