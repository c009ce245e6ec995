/*
 * Builds the app properties tab in code and binds its controls to Manager.CurrentAppInfo both
 * ways. SetApp loads the app's values while m_ignoreEvents is set, so the change events this
 * raises do not write back; later changes reach the app through Edit, one property at a time as
 * they happen. The constructor calls SetApp, and _SetApp and _Reset both reload from the current
 * app through the static last-built instance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Console.Common;
using Console.Core.Apps.SubControls;
using Console.Model;

namespace Console.Core.Apps.AppView.DisplayField
{
    /// <summary>
    /// The app's own properties: name, data file, save path, file type, append and column removal,
    /// its colours (CntrlColorPalette) and the app preview. Edits go straight into
    /// Manager.CurrentAppInfo.
    /// </summary>
    internal class CntrlMainView : CntrlSubTabView
    {
        public const string TAB_NAME = "Main";
        /// <summary>
        /// Set by the constructor; until then _SetApp and _Reset do nothing.
        /// </summary>
        private static CntrlMainView m_thisInstance;

        private readonly TextBox tbxName = new TextBox();
        private readonly TextBox tbxDataFile = new TextBox();
        private readonly TextBox tbxSavePath = new TextBox();
        private readonly ComboBox cmbFileType = new ComboBox();
        private readonly CheckBox cbxAppend = new CheckBox();
        private readonly CheckBox cbxColRemove = new CheckBox();
        private readonly Panel pnlPreview = new Panel();
        private bool m_ignoreEvents;

        public static void _SetApp()
        {
            if (m_thisInstance != null) m_thisInstance.SetApp();
        }

        public static void _Reset()
        {
            if (m_thisInstance != null) m_thisInstance.SetApp();
        }

        public CntrlMainView(CntrlPaletteBase palette) : base(TAB_NAME, palette)
        {
            int y = 20;
            // Each control's label sits 3 pixels lower on the same row and is kept in the
            // control's Tag, so the captions can be set after the loop; rows 30 apart from y=20
            // leave y at 140 for the check boxes.
            foreach (var c in new Control[] { tbxName, tbxDataFile, tbxSavePath, cmbFileType })
            {
                var lbl = new Label { Location = new Point(20, y + 3), AutoSize = true };
                c.Location = new Point(140, y);
                c.Width = 220;
                Controls.Add(lbl);
                Controls.Add(c);
                c.Tag = lbl;
                y += 30;
            }
            ((Label)tbxName.Tag).Text = "App Name";
            ((Label)tbxDataFile.Tag).Text = "Data File Name";
            ((Label)tbxSavePath.Tag).Text = "Save Path";
            ((Label)cmbFileType.Tag).Text = "File Type";
            cmbFileType.DropDownStyle = ComboBoxStyle.DropDownList;
            // The selected index is cast straight to DataFileType and back, so the order of these
            // entries must match that enum's values.
            cmbFileType.Items.AddRange(new object[] { "Text DB", "CSV", "CSV (no header quotes)", "TSV", "Text", "XLS" });

            cbxAppend.Text = "Append data";
            cbxAppend.Location = new Point(140, y);
            cbxColRemove.Text = "Remove columns";
            cbxColRemove.Location = new Point(260, y);
            cbxAppend.AutoSize = cbxColRemove.AutoSize = true;
            Controls.Add(cbxAppend);
            Controls.Add(cbxColRemove);

            var colors = new CntrlColorPalette();
            colors.Location = new Point(10, y + 30);
            Controls.Add(colors);

            pnlPreview.Location = new Point(600, 10);
            pnlPreview.Size = new Size(250, 310);
            Controls.Add(pnlPreview);
            CntrlAppPreview._Attach(pnlPreview);

            // Text edits reach the app on every keystroke, but the preview is regenerated only
            // when the name box loses focus.
            tbxName.TextChanged += (s, e) => Edit(a => a.FriendlyName = tbxName.Text);
            tbxName.Leave += (s, e) => CntrlAppPreview._GeneratePreview();
            tbxDataFile.TextChanged += (s, e) => Edit(a => a.DataFileName = tbxDataFile.Text);
            tbxSavePath.TextChanged += (s, e) => Edit(a => a.SavePath = tbxSavePath.Text);
            cmbFileType.SelectedIndexChanged += (s, e) => Edit(a => a.FileType = (DataFileType)cmbFileType.SelectedIndex);
            cbxAppend.CheckedChanged += (s, e) => Edit(a => a.DataAppend = cbxAppend.Checked);
            cbxColRemove.CheckedChanged += (s, e) => Edit(a => a.ColRemove = cbxColRemove.Checked);

            m_thisInstance = this;
            SetApp();
        }

        public override void Init(bool init)
        {
            if (init) CntrlAppPreview._Attach(pnlPreview);
        }

        private void Edit(Action<AppInfo> edit)
        {
            // Edits are dropped while SetApp loads values or when no app is current.
            if (!m_ignoreEvents && Manager.CurrentAppInfo != null) edit(Manager.CurrentAppInfo);
        }

        private void SetApp()
        {
            AppInfo app = Manager.CurrentAppInfo;
            foreach (Control c in Controls)
            {
                // The colour palette stays visible even with no app.
                if (!(c is CntrlColorPalette)) c.Visible = app != null;
            }
            if (app == null) return;

            m_ignoreEvents = true;
            tbxName.Text = app.FriendlyName;
            tbxDataFile.Text = app.DataFileName;
            tbxSavePath.Text = app.SavePath;
            // FileType must map to one of the six entries, since SelectedIndex throws for an index
            // outside the list.
            cmbFileType.SelectedIndex = (int)app.FileType;
            cbxAppend.Checked = app.DataAppend;
            cbxColRemove.Checked = app.ColRemove;
            m_ignoreEvents = false;
            // The title is set only once the tab has a handler.
            if (TabHandler != null) SetTitle(app.FriendlyName);
        }
    }
}
