/*
 * Builds the USB palette by hand, loads the saved fetch settings from DC.Cfg into its controls,
 * and writes each change back under the same keys. The Fetch button checks the save folder, stores
 * it, and hands it to UsbManager.Fetch with the three options. Refresh and Clear act on
 * UsbManager's data file list; Clear then asks CntrlFetchView to redraw it. The _ignoreEvents flag
 * stays set while the constructor loads saved values, so loading them raises no confirmation
 * prompt.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Console.Common;
using Console.Core.Sync.ComPort;
using Console.Core.Sync.Tools;

namespace Console.Core.Sync.View
{
    /// <summary>
    /// Palette of the USB view: refresh the device's data file list, clear the selection, fetch the
    /// selected files into the save folder, and the USB options.
    /// </summary>
    internal class CntrlFetchPalette : CntrlPaletteBase
    {
        private readonly FetchPaletteLogic _logic;
        /// <summary>
        /// True until the constructor's last line, so setting the saved "delete after copy" value
        /// skips both the prompt and the write back to the config.
        /// </summary>
        private bool _ignoreEvents = true;
        private readonly Button btn_Fetch = new Button();
        private readonly Button btn_Refresh = new Button();
        private readonly Button btn_Clear = new Button();
        private readonly Console.Core.Common.CogButton btn_UsbOptions = new Console.Core.Common.CogButton();
        private readonly Label lbl_SavePath = new Label();
        private readonly TextBox tbx_SaveFolderPath = new TextBox();
        private readonly Button btn_PathBrowse = new Button();
        private readonly CheckBox cbx_DeleteAfterCopy = new CheckBox();
        private readonly CheckBox cbx_AllowOverwrite = new CheckBox();
        private readonly CheckBox cbx_OverridePath = new CheckBox();

        public CntrlFetchPalette()
        {
            // The leading line breaks push the caption below the centred background image; the
            // leading spaces on Refresh and Clear push theirs to the right of it.
            AddButton(btn_Fetch, new Point(874, 10), new Size(140, 118), "\r\n\r\n\r\n\r\nFetch", Images.SYNC_FETCH_UP, Images.SYNC_FETCH_DOWN, btn_Fetch_Click);
            AddButton(btn_Refresh, new Point(10, 10), new Size(140, 57), "           Refresh", Images.SYNC_REFRESH_UP, Images.SYNC_REFRESH_DOWN, (s, e) => UsbManager.SyncFiles());
            AddButton(btn_Clear, new Point(10, 73), new Size(140, 57), "           Clear", Images.SYNC_CLEAR_UP, Images.SYNC_CLEAR_DOWN, btn_Clear_Click);
            btn_UsbOptions.Location = new Point(820, 10);
            btn_UsbOptions.Click += (s, e) => CntrlUsbOptions._Show(DC.Cfg.UseLegacyComm());
            lbl_SavePath.Text = "Default Save Path:";
            tbx_SaveFolderPath.Size = new Size(359, 20);
            btn_PathBrowse.Text = "Browse...";
            btn_PathBrowse.BackColor = SystemColors.Control;
            btn_PathBrowse.Click += (s, e) => SetDefaultSavePath();
            cbx_DeleteAfterCopy.Text = "Delete copied files from device";
            cbx_DeleteAfterCopy.CheckedChanged += cbx_DeleteAfterCopy_CheckedChanged;
            cbx_AllowOverwrite.Text = "Overwrite existing files without asking";
            cbx_AllowOverwrite.CheckedChanged += (s, e) => DC.Cfg.SetValue("FetchDoNotAskToOverwrite", cbx_AllowOverwrite.Checked);
            cbx_OverridePath.Text = "Override predefined path with default save path";
            // The five controls share x = 209 and take their y from tops by index, so the text box
            // sits at (209, 33).
            Control[] row = { lbl_SavePath, tbx_SaveFolderPath, cbx_DeleteAfterCopy, cbx_AllowOverwrite, cbx_OverridePath };
            int[] tops = { 16, 33, 62, 85, 108 };
            for (int i = 0; i < row.Length; i++)
            {
                row[i].Location = new Point(209, tops[i]);
                // The text box is black on white; the label and check boxes are white on a
                // transparent background and size themselves to their text.
                row[i].ForeColor = row[i] is TextBox ? Color.Black : Color.White;
                row[i].BackColor = row[i] is TextBox ? Color.White : Color.Transparent;
                if (!(row[i] is TextBox))
                    row[i].AutoSize = true;
            }
            // The text box runs from x = 209 to 568 (209 + 359), so Browse starts 6 px to its
            // right, level with it at y = 32.
            btn_PathBrowse.Location = new Point(574, 32);
            Controls.AddRange(new Control[] { btn_UsbOptions, btn_PathBrowse });
            Controls.AddRange(row);

            // The override check box goes to the shared logic object. This class gives it no
            // handler and loads no saved state for it; it reads its Checked only when a fetch
            // starts.
            _logic = FetchPaletteLogic.GetInstance();
            _logic.Construct(cbx_OverridePath);
            // These keys are the ones the handlers and btn_Fetch_Click write to, so a value saved
            // here is shown again on the next start.
            tbx_SaveFolderPath.Text = DC.Cfg.GetStrValue("FetchSaveDir");
            cbx_DeleteAfterCopy.Checked = DC.Cfg.GetBoolValue("FetchDeleteCopiedFilesFromDevice");
            cbx_AllowOverwrite.Checked = DC.Cfg.GetBoolValue("FetchDoNotAskToOverwrite");
            _ignoreEvents = false;
        }

        /// <summary>
        /// Makes a flat, borderless button that shows the up image and swaps to the down image
        /// while the mouse is pressed, giving a pressed look; hover and press both paint it gray.
        /// </summary>
        private void AddButton(Button btn, Point location, Size size, string text, Image up, Image down, EventHandler click)
        {
            btn.Location = location;
            btn.Size = size;
            btn.Text = text;
            btn.BackgroundImage = up;
            btn.BackgroundImageLayout = ImageLayout.Center;
            btn.BackColor = Color.Transparent;
            btn.FlatStyle = FlatStyle.Flat;
            btn.FlatAppearance.BorderSize = 0;
            btn.FlatAppearance.MouseDownBackColor = Color.Gray;
            btn.FlatAppearance.MouseOverBackColor = Color.Gray;
            btn.Font = new Font("Arial", 9.75f);
            btn.ForeColor = Color.White;
            btn.Click += click;
            btn.MouseDown += (s, e) => btn.BackgroundImage = down;
            btn.MouseUp += (s, e) => btn.BackgroundImage = up;
            Controls.Add(btn);
        }

        public override void Init(bool init)
        {
            _logic.Init(init, tbx_SaveFolderPath);
        }

        /// <summary>
        /// Every direct child is switched, including the text box, the check boxes and the options
        /// cog, not just the buttons.
        /// </summary>
        public override void EnableButtons(bool enable)
        {
            foreach (Control c in Controls)
                c.Enabled = enable;
        }

        /// <summary>
        /// The deselection changes the shared list, which the list view does not watch, so the view
        /// has to be told to redraw.
        /// </summary>
        private void btn_Clear_Click(object sender, EventArgs e)
        {
            UsbManager.GetDataFiles().DeselectAll();
            CntrlFetchView._RefreshDataFileDisplay();
        }

        private void btn_Fetch_Click(object sender, EventArgs e)
        {
            string path = tbx_SaveFolderPath.Text.Trim();
            // An empty path opens the folder picker; cancelling it cancels the fetch.
            if (string.IsNullOrEmpty(path))
                path = SetDefaultSavePath();
            // This case is reached when the picker was cancelled (null) or a typed folder does not
            // exist. Nothing is saved and no fetch starts.
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                VALBERIOMsgBox.ShowWarning("Canceled.  Default save path does not exist.", "Fetch", false);
                return;
            }
            // Only a folder that exists is stored as the new default.
            DC.Cfg.SetValue("FetchSaveDir", path);
            // The options travel in an untyped list, so their order (path, override, delete,
            // overwrite) is what gives each value its meaning.
            UsbManager.Fetch(new List<object> { path, cbx_OverridePath.Checked, cbx_DeleteAfterCopy.Checked, cbx_AllowOverwrite.Checked });
        }

        private void cbx_DeleteAfterCopy_CheckedChanged(object sender, EventArgs e)
        {
            if (_ignoreEvents)
                return;
            // Any answer but Yes unticks the box, including No, Cancel and closing the box; Cancel
            // is the default button. Unticking runs this handler again with Checked false, which
            // skips the prompt and saves false.
            if (cbx_DeleteAfterCopy.Checked && VALBERIOMsgBox.Show("After data file transfer, data files will be deleted from your device.\r\n\r\nAre you sure you want to do this?", "Delete Device Files", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button3, false) != DialogResult.Yes)
                cbx_DeleteAfterCopy.Checked = false;
            DC.Cfg.SetValue("FetchDeleteCopiedFilesFromDevice", cbx_DeleteAfterCopy.Checked);
        }

        /// <summary>
        /// Returns null when the picker is cancelled and leaves the text box as it was;
        /// btn_Fetch_Click treats that null as a cancelled fetch.
        /// </summary>
        private string SetDefaultSavePath()
        {
            string folderPath = VALBERIODialog.GetFolderPath(this, "Select a default save folder for data files.");
            if (folderPath != null)
                tbx_SaveFolderPath.Text = folderPath;
            return folderPath;
        }
    }
}
