/*
 * Builds the suite settings tab in code and keeps its controls in step with
 * Manager.CurrentSuiteInfo. Reset copies the suite's values into the controls while m_ignoreEvents
 * is set, so the change events those assignments raise are not taken as edits. After that, each
 * control's handler passes its change through Edit, which writes the suite, marks the ADMIN view
 * modified and refreshes the dashboard preview. The Uplink check box skips Edit and calls
 * Manager.AddRemoveDCUplink directly. The static _Reset reaches the most recently built tab
 * through m_thisInstance.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Console.Common;
using Console.Core.Apps;
using Console.Core.Apps.SubControls;
using Console.Model;

namespace Console.Core.Admin
{
    /// <summary>
    /// Edits Manager.CurrentSuiteInfo (apps per page, logo and settings images, back colour,
    /// settings buttons) and adds or removes the DC Uplink app. Chosen images are copied into the
    /// suite storage folder, so the saved .suite file carries them.
    /// </summary>
    internal class CntrlAdminView : CntrlSubTabView
    {
        public const string TAB_NAME = "Suite";
        /// <summary>
        /// Set by the constructor to the last instance built; until then _Reset does nothing.
        /// </summary>
        private static CntrlAdminView m_thisInstance;

        private readonly NumericUpDown nudAppsPerPage = new NumericUpDown { Minimum = 1, Maximum = 9 };
        private readonly TextBox tbxLogo = new TextBox { ReadOnly = true };
        private readonly TextBox tbxSettingsImage = new TextBox { ReadOnly = true };
        private readonly Button btnBackColor = new Button { FlatStyle = FlatStyle.Flat };
        private readonly DataGridView dgvSettingsBtns = new DataGridView();
        private readonly CheckBox cbxUplink = new CheckBox { Text = "DC Uplink app", AutoSize = true };
        private readonly Panel pnlPreview = new Panel();
        /// <summary>
        /// Checked by Edit and by the Uplink handler, so values loaded by Reset never write back or
        /// mark the suite modified.
        /// </summary>
        private bool m_ignoreEvents;

        public static void _Reset()
        {
            if (m_thisInstance != null) m_thisInstance.Reset();
        }

        public CntrlAdminView(CntrlPaletteBase palette) : base(TAB_NAME, palette)
        {
            // The four label and control rows sit 30 pixels apart from y=20 (at 20, 50, 80 and
            // 110), so y ends at 140, where the Uplink check box goes with the grid below it.
            int y = 20;
            foreach (var pair in new[] { Tuple.Create("Apps per Page", (Control)nudAppsPerPage), Tuple.Create("Logo Image", (Control)tbxLogo),
                Tuple.Create("Settings Image", (Control)tbxSettingsImage), Tuple.Create("Back Colour", (Control)btnBackColor) })
            {
                Controls.Add(new Label { Text = pair.Item1, Location = new Point(20, y + 3), AutoSize = true });
                pair.Item2.Location = new Point(140, y);
                pair.Item2.Width = 200;
                Controls.Add(pair.Item2);
                y += 30;
            }
            // The Browse buttons at y 50 and 80 line up with the second and third rows, Logo Image
            // and Settings Image.
            AddButton("Browse", 350, 50, () => PickImage(true));
            AddButton("Browse", 350, 80, () => PickImage(false));
            cbxUplink.Location = new Point(140, y);
            Controls.Add(cbxUplink);

            dgvSettingsBtns.Location = new Point(20, y + 30);
            dgvSettingsBtns.Size = new Size(420, 150);
            dgvSettingsBtns.Columns.Add("Name", "Settings Button");
            dgvSettingsBtns.Columns.Add("Link", "Link");
            dgvSettingsBtns.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            Controls.Add(dgvSettingsBtns);

            pnlPreview.Location = new Point(600, 10);
            pnlPreview.Size = new Size(250, 310);
            Controls.Add(pnlPreview);
            CntrlDashPreview._Attach(pnlPreview);

            // The box's Minimum and Maximum keep AppsPerPage in 1 to 9.
            nudAppsPerPage.ValueChanged += (s, e) => Edit(si => si.AppsPerPage = (int)nudAppsPerPage.Value);
            btnBackColor.Click += (s, e) =>
            {
                // The dialog opens on the button's current colour; on OK one assignment chain sets
                // both the button and the suite's BackColor.
                using (var dlg = new ColorDialog { Color = btnBackColor.BackColor })
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                        Edit(si => si.BackColor = btnBackColor.BackColor = dlg.Color);
                }
            };
            // Editing any cell or removing any row rebuilds the whole SettingsBtns list from the
            // grid rather than patching one entry.
            dgvSettingsBtns.CellValueChanged += (s, e) => SetSettingsBtns();
            dgvSettingsBtns.RowsRemoved += (s, e) => SetSettingsBtns();
            cbxUplink.CheckedChanged += (s, e) =>
            {
                // Not routed through Edit, so it acts even with no current suite and does not
                // itself mark the view modified.
                if (!m_ignoreEvents) Manager.AddRemoveDCUplink(cbxUplink.Checked);
            };

            m_thisInstance = this;
        }

        public override void Init(bool init)
        {
            if (init) Reset();
        }

        private void AddButton(string text, int x, int y, Action click)
        {
            var b = new Button { Text = text, Location = new Point(x, y), Size = new Size(80, 24) };
            b.Click += (s, e) => click();
            Controls.Add(b);
        }

        private void Edit(Action<SuiteInfo> edit)
        {
            // With no suite loaded, the edit is dropped and nothing is marked or refreshed.
            if (m_ignoreEvents || Manager.CurrentSuiteInfo == null) return;
            edit(Manager.CurrentSuiteInfo);
            DC.ShowModifiedStatus(true, "ADMIN");
            CntrlDashPreview._Refresh();
        }

        private void SetSettingsBtns()
        {
            // Rows with a blank name, including the grid's new-row placeholder, are skipped; e.g.
            // rows ("Help", a link) and ("", a link) give one button. Link stays null when its
            // cell is empty.
            Edit(si => si.SettingsBtns = dgvSettingsBtns.Rows.Cast<DataGridViewRow>()
                .Where(r => !r.IsNewRow && !string.IsNullOrWhiteSpace(r.Cells[0].Value as string))
                .Select(r => new SettingsBtn((string)r.Cells[0].Value) { Link = r.Cells[1].Value as string }).ToList());
        }

        /// <summary>
        /// Cancel in the dialog clears the image.
        /// </summary>
        private void PickImage(bool logo)
        {
            // Stays empty unless a file is picked, so the empty name is what reaches the text box
            // and the suite.
            string name = "";
            using (var dlg = new OpenFileDialog { Filter = "Images (*.bmp;*.png;*.jpg;*.gif)|*.bmp;*.png;*.jpg;*.gif", Title = logo ? "Logo Image" : "Settings Image" })
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    name = Path.GetFileName(dlg.FileName);
                    // Only the file name is kept and the copy overwrites a same-named file, so two
                    // images of the same name from different folders end up sharing one stored
                    // copy.
                    File.Copy(dlg.FileName, Path.Combine(Const.APP_STORAGE_DIR, name), true);
                }
            }
            (logo ? tbxLogo : tbxSettingsImage).Text = name;
            Edit(si =>
            {
                if (logo) si.LogoImage = name;
                else si.SettingsImage = name;
            });
        }

        private void Reset()
        {
            SuiteInfo si = Manager.CurrentSuiteInfo;
            // With no suite, every control is hidden and nothing else is loaded.
            foreach (Control c in Controls) c.Visible = si != null;
            if (si == null) return;

            m_ignoreEvents = true;
            // Clamped because NumericUpDown throws for a Value outside Minimum and Maximum; e.g.
            // an AppsPerPage of 0 shows as 1, and the suite keeps 0 since events are ignored here.
            nudAppsPerPage.Value = Math.Max(1, Math.Min(9, si.AppsPerPage));
            tbxLogo.Text = si.LogoImage;
            tbxSettingsImage.Text = si.SettingsImage;
            btnBackColor.BackColor = si.BackColor;
            dgvSettingsBtns.Rows.Clear();
            foreach (var b in si.SettingsBtns) dgvSettingsBtns.Rows.Add(b.Name, b.Link);
            // DCSX is checked for null before HasDCUplink is asked.
            cbxUplink.Checked = Manager.DCSX != null && Manager.HasDCUplink();
            m_ignoreEvents = false;

            // Freshly loaded values count as unmodified.
            DC.ShowModifiedStatus(false, "ADMIN");
            // File suites show their display name as the title; other suite types show the type's
            // name.
            SetTitle(Manager.SuiteType == SuiteType.File ? Manager.DisplayName : Manager.SuiteType.ToString());
            CntrlDashPreview._Refresh();
        }
    }
}
