/*
 * Lists the current app's capturable fields and lets the user rename or reorder their capture
 * columns. m_fields holds the same fields as the list box, index for index, so the selected index
 * maps straight to its field. Each edit goes through Changed, which renumbers the capture order,
 * marks the app modified and rebuilds the list with the edited field reselected. The list is also
 * rebuilt whenever Manager loads an app.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Console.Common;
using Console.Model;

namespace Console.Core.Apps.AppView.CaptureField
{
    /// <summary>
    /// The capture columns of the app: which fields are saved to the data file, under what column
    /// name and in what order. An empty column name leaves the field out.
    /// </summary>
    internal class CntrlCaptureView : CntrlSubTabView
    {
        public const string TAB_NAME = "Capture";

        private readonly ListBox lbxCols = new ListBox();
        private readonly TextBox tbxCol = new TextBox();
        /// <summary>
        /// Rebuilt by Fill in list order; empty until an app is loaded.
        /// </summary>
        private FieldInfo[] m_fields = new FieldInfo[0];

        public CntrlCaptureView(CntrlPaletteBase palette) : base(TAB_NAME, palette)
        {
            lbxCols.Location = new Point(20, 10);
            lbxCols.Size = new Size(300, 300);
            lbxCols.SelectedIndexChanged += (s, e) => tbxCol.Text = Selected == null ? "" : Selected.CaptureName;
            Controls.Add(lbxCols);

            Controls.Add(new Label { Text = "Column Name", Location = new Point(340, 13), AutoSize = true });
            tbxCol.Location = new Point(340, 35);
            tbxCol.Width = 200;
            Controls.Add(tbxCol);

            AddButton("Set Column", 340, 70, SetColumn);
            AddButton("Up", 340, 100, () => Move(-1));
            AddButton("Down", 340, 130, () => Move(1));

            Manager.OnLoadApp += (s, e) => Fill(null);
        }

        public override void Init(bool init)
        {
            if (init) Fill(null);
        }

        private FieldInfo Selected
        {
            get { return lbxCols.SelectedIndex < 0 ? null : m_fields[lbxCols.SelectedIndex]; }
        }

        private void AddButton(string text, int x, int y, Action click)
        {
            var b = new Button { Text = text, Location = new Point(x, y), Size = new Size(100, 26) };
            b.Click += (s, e) => click();
            Controls.Add(b);
        }

        /// <summary>
        /// Captured fields first in capture order, then the fields that could be captured.
        /// </summary>
        private void Fill(FieldInfo select)
        {
            AppInfo app = Manager.CurrentAppInfo;
            foreach (Control c in Controls) c.Visible = app != null;
            lbxCols.Items.Clear();
            if (app == null) return;

            app.ResolveCaptureFieldOrder(true);
            // Sorting on the empty-name test puts false before true, so named columns come first;
            // e.g. A (order 2), B (no name) and C (order 1) list as C, A, B.
            m_fields = app.Fields7.Where(x => x.CanBeCaptured())
                .OrderBy(x => string.IsNullOrEmpty(x.CaptureName)).ThenBy(x => x.CaptureOrder).ToArray();
            foreach (var f in m_fields)
                lbxCols.Items.Add(string.IsNullOrEmpty(f.CaptureName) ? f.DisplayName + "  (not captured)" : f.CaptureOrder + ". " + f.CaptureName + "  (" + f.DisplayName + ")");
            // The field to reselect is found by reference; setting SelectedIndex raises
            // SelectedIndexChanged, which puts its name in the text box.
            if (m_fields.Length > 0)
                lbxCols.SelectedIndex = select == null ? 0 : Array.IndexOf(m_fields, select);
        }

        internal void SetColumn()
        {
            FieldInfo f = Selected;
            if (f == null) return;
            string name = tbxCol.Text.Trim();
            // Unchanged text makes no change, with a null name counting as empty.
            if (name == (f.CaptureName ?? "")) return;
            // A field gaining its first column name gets the highest byte order, so it sorts after
            // every captured field.
            if (name != "" && string.IsNullOrEmpty(f.CaptureName))
                f.CaptureOrder = byte.MaxValue;
            f.CaptureName = name;
            Changed(f);
        }

        private void Move(int step)
        {
            FieldInfo f = Selected;
            int j = lbxCols.SelectedIndex + step;
            // Moves only between two named columns; as named columns come first, a captured field
            // cannot swap with an uncaptured one below it.
            if (f == null || string.IsNullOrEmpty(f.CaptureName) || j < 0 || j >= m_fields.Length || string.IsNullOrEmpty(m_fields[j].CaptureName))
                return;
            // Swaps the two capture orders; e.g. orders 1 and 2 become 2 and 1, and the moved
            // field stays selected.
            byte order = f.CaptureOrder;
            f.CaptureOrder = m_fields[j].CaptureOrder;
            m_fields[j].CaptureOrder = order;
            Changed(f);
        }

        private void Changed(FieldInfo select)
        {
            Manager.CurrentAppInfo.ResolveCaptureFieldOrder(false);
            Manager.currentAppInfo_Modified(null, null);
            Fill(select);
        }
    }
}
