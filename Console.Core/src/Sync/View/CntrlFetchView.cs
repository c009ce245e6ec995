/*
 * Shows UsbManager's data file list in a checked list view: one row per file with its name, app
 * and status. Ticking a row writes Selected back to the file object kept in the row's Tag. Other
 * code triggers a rebuild through the static methods. These reach the last view made and queue the
 * rebuild on its UI thread. While a rebuild sets rows' Checked from the files, _filling stops
 * those changes from being written back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Console.Common;
using Console.Core.Sync.ComPort;

namespace Console.Core.Sync.View
{
    /// <summary>
    /// Lists the data files found on the USB device. A ticked file is selected for the next fetch;
    /// after a fetch each file shows its result.
    /// </summary>
    internal class CntrlFetchView : CntrlSubTabView
    {
        /// <summary>
        /// Set by the constructor. Until a view exists, the static methods do nothing.
        /// </summary>
        private static CntrlFetchView _this;
        private readonly ListView lvw_DataFiles = new ListView();
        private bool _filling;

        public static void _RefreshDataFileDisplay()
        {
            _this?.UiLater(_this.RefreshDataFileDisplay);
        }

        public static void _DisplayFetchReport()
        {
            // Runs the same rebuild as _RefreshDataFileDisplay; each file's fetch result appears
            // through its Message.
            _this?.UiLater(_this.RefreshDataFileDisplay);
        }

        public CntrlFetchView(CntrlPaletteBase palette)
            : base("USB", palette)
        {
            lvw_DataFiles.CheckBoxes = true;
            lvw_DataFiles.FullRowSelect = true;
            lvw_DataFiles.View = System.Windows.Forms.View.Details;
            lvw_DataFiles.Font = new Font("Microsoft Sans Serif", 9.75F);
            lvw_DataFiles.Location = new Point(25, 20);
            // Sized from the view's size at construction, with 25 px side and 20 px top and bottom
            // margins that the anchors keep on resize.
            lvw_DataFiles.Size = new Size(Width - 50, Height - 40);
            lvw_DataFiles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lvw_DataFiles.Columns.Add("Data File", 220);
            lvw_DataFiles.Columns.Add("App", 150);
            lvw_DataFiles.Columns.Add("Status", 420);
            lvw_DataFiles.ItemChecked += lvw_DataFiles_ItemChecked;
            Controls.Add(lvw_DataFiles);
            _this = this;
        }

        public override void Init(bool init)
        {
            if (init)
                RefreshDataFileDisplay();
        }

        private void UiLater(Action action)
        {
            // BeginInvoke needs a window handle. Before the handle exists the request is dropped,
            // not queued.
            if (IsHandleCreated)
                BeginInvoke(action);
        }

        private void RefreshDataFileDisplay()
        {
            DCDataFileList files = UsbManager.GetDataFiles();
            _filling = true;
            lvw_DataFiles.BeginUpdate();
            lvw_DataFiles.Items.Clear();
            for (int i = 0; i < files.Count; i++)
            {
                UsbDCDataFile f = files[i];
                // The status column shows the file's Message when it has one, else a text made
                // from its state.
                var item = new ListViewItem(new[] { f.FriendlyName, f.AssociatedApp, f.Message ?? StateText(f.State) });
                item.Tag = f;
                item.Checked = f.Selected;
                lvw_DataFiles.Items.Add(item);
            }
            lvw_DataFiles.EndUpdate();
            _filling = false;
        }

        private static string StateText(UsbDataFileState state)
        {
            switch (state)
            {
                case UsbDataFileState.InPCStorage:
                    return "Copied to PC.";
                case UsbDataFileState.SavedOnPC:
                    return "Saved.";
                // Any state other than the two above reads "On device."
                default:
                    return "On device.";
            }
        }

        private void lvw_DataFiles_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (!_filling)
                ((UsbDCDataFile)e.Item.Tag).Selected = e.Item.Checked;
        }
    }
}
