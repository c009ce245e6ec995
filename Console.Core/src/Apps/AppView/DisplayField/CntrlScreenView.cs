/*
 * Lists the current app's fields in display order and edits them one at a time. Selecting a field
 * shows the single property panel PanelFor picks and loads the field into it; Apply has that panel
 * commit into a deep copy and copies back only when something differs. Adding, deleting, moving
 * and applying all end in Changed, which marks the app modified, rebuilds the list with a field
 * reselected and regenerates the app preview. SetApp recreates the four property panels for each
 * app.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Console.Common;
using Console.Core.Apps.SubControls;
using Console.Model;

namespace Console.Core.Apps.AppView.DisplayField
{
    /// <summary>
    /// The fields of the app's screen in display order. The selected field is edited in the
    /// property panel of its kind and written back by Apply.
    /// </summary>
    internal class CntrlScreenView : CntrlSubTabView
    {
        public const string TAB_NAME = "Screen";
        private static CntrlScreenView m_thisInstance;

        private readonly ListBox lbxFields = new ListBox();
        private readonly TextBox tbxName = new TextBox();
        private readonly Panel pnlProps = new Panel();
        private readonly Panel pnlPreview = new Panel();
        /// <summary>
        /// Same fields in the same order as the list box items, so a selected index maps straight
        /// to its field.
        /// </summary>
        private List<FieldInfo> m_fields = new List<FieldInfo>();
        /// <summary>
        /// Four panels in a fixed order (text box, radio buttons, text-only, time stamp); PanelFor
        /// picks them by these positions.
        /// </summary>
        private IFieldProperties[] m_props;
        private IFieldProperties m_shown;
        /// <summary>
        /// The selected field, null when none; AddField clears it so its name is not skipped.
        /// </summary>
        private FieldInfo m_field;

        public static void _SetApp(string subMode)
        {
            if (m_thisInstance != null) m_thisInstance.SetApp();
        }

        public static void _Reset(string subMode)
        {
            if (m_thisInstance != null) m_thisInstance.SetApp();
        }

        /// <summary>
        /// The prefix with the lowest number no other field of the app is named with, e.g.
        /// "Field3" when "Field1" and "Field2" are taken. The field being edited does not count.
        /// </summary>
        public static string _GetNextDefaultDisplayName(string prefix)
        {
            var app = Manager.CurrentAppInfo;
            FieldInfo current = m_thisInstance == null ? null : m_thisInstance.m_field;
            // Ends because the app has finitely many fields; with no app the first name, prefix
            // plus 1, is returned.
            for (int n = 1; ; n++)
            {
                string name = prefix + n;
                // The field being edited is excluded by reference, so renaming it can keep its own
                // name.
                if (app == null || !app.Fields7.Any(x => x != current && x.DisplayName == name))
                    return name;
            }
        }

        public CntrlScreenView(CntrlPaletteBase palette) : base(TAB_NAME, palette)
        {
            lbxFields.Location = new Point(20, 10);
            lbxFields.Size = new Size(180, 120);
            lbxFields.SelectedIndexChanged += (s, e) => ShowField();
            Controls.Add(lbxFields);

            AddButton("Text / Scan", 210, 10, () => AddField(ControlType.TextBox));
            AddButton("Radio Buttons", 210, 40, () => AddField(ControlType.RadioButtons));
            AddButton("Label", 210, 70, () => AddField(ControlType.TextOnly));
            AddButton("Time Stamp", 210, 100, () => AddField(ControlType.Normal));
            AddButton("Up", 320, 10, () => Move(-1));
            AddButton("Down", 320, 40, () => Move(1));
            AddButton("Delete", 320, 70, DeleteField);
            AddButton("Apply", 320, 100, () => Apply());

            Controls.Add(new Label { Text = "Field Name", Location = new Point(430, 13), AutoSize = true });
            tbxName.Location = new Point(430, 35);
            tbxName.Width = 160;
            Controls.Add(tbxName);

            pnlProps.Location = new Point(0, 135);
            pnlProps.Size = new Size(629, 246);
            Controls.Add(pnlProps);

            pnlPreview.Location = new Point(620, 10);
            pnlPreview.Size = new Size(248, 310);
            Controls.Add(pnlPreview);

            m_thisInstance = this;
        }

        public override void Init(bool init)
        {
            if (init) CntrlAppPreview._Attach(pnlPreview);
        }

        private void AddButton(string text, int x, int y, Action click)
        {
            var b = new Button { Text = text, Location = new Point(x, y), Size = new Size(100, 26) };
            b.Click += (s, e) => click();
            Controls.Add(b);
        }

        private void SetApp()
        {
            AppInfo app = Manager.CurrentAppInfo;
            foreach (Control c in Controls) c.Visible = app != null;

            // The panels read the app's lookup columns when they are made, so each app gets new
            // ones.
            pnlProps.Controls.Clear();
            // Each panel is cast to Control, so every IFieldProperties used here must be a
            // Control.
            if (m_props != null)
                foreach (Control p in m_props) p.Dispose();
            m_props = null;
            m_shown = null;
            m_field = null;
            if (app == null)
            {
                lbxFields.Items.Clear();
                return;
            }

            // This order must match the indexes PanelFor uses.
            m_props = new IFieldProperties[] { new CntrlTextBoxProps(), new CntrlRadioBtnProps(), new CntrlTextOnlyProps(), new CntrlTimeStampProps() };
            foreach (Control p in m_props)
            {
                p.Visible = false;
                pnlProps.Controls.Add(p);
            }
            FillList(null);
        }

        private void FillList(FieldInfo select)
        {
            AppInfo app = Manager.CurrentAppInfo;
            // The app's own list is sorted before copying, so a list index equals the field's
            // display position.
            app.SortFieldsByDisplayOrder();
            m_fields = app.Fields7.ToList();
            lbxFields.Items.Clear();
            foreach (var f in m_fields) lbxFields.Items.Add(f.DisplayName ?? "");
            // Setting SelectedIndex raises ShowField; with no fields ShowField is called directly
            // to clear the name and hide the panel.
            if (m_fields.Count > 0)
                lbxFields.SelectedIndex = select == null ? 0 : m_fields.IndexOf(select);
            else
                ShowField();
        }

        private IFieldProperties PanelFor(FieldInfo f)
        {
            // Control type is tested before default type, so a radio or text-only field with a
            // time stamp default still gets its own panel; any other field gets the text box
            // panel.
            if (f.CntrlType == ControlType.RadioButtons) return m_props[1];
            if (f.CntrlType == ControlType.TextOnly) return m_props[2];
            if (f.DefaultValType == DefaultValType.TimeStamp) return m_props[3];
            return m_props[0];
        }

        private void ShowField()
        {
            int i = lbxFields.SelectedIndex;
            m_field = i < 0 ? null : m_fields[i];
            if (m_shown != null) m_shown.Visible = false;
            m_shown = null;
            tbxName.Text = m_field == null ? "" : m_field.DisplayName;
            if (m_field == null) return;

            m_shown = PanelFor(m_field);
            m_shown.SetIncomingFieldProps(m_field);
            m_shown.Visible = true;
        }

        /// <summary>
        /// The panel writes into a copy first, so a panel that refuses its values leaves the field
        /// as it was.
        /// </summary>
        internal bool Apply()
        {
            if (m_field == null) return false;

            FieldInfo copy = new FieldInfo();
            m_field.DeepCopyTo(copy);
            copy.DisplayName = tbxName.Text;
            // The copy is passed by ref, so the panel may hand back a different object, and the
            // checks below use whatever it returns.
            if (!m_shown.CommitFieldProps(ref copy)) return false;

            // With no difference the app is not marked modified and the list is not rebuilt.
            if (!copy.Same(m_field))
            {
                copy.DeepCopyTo(m_field);
                Changed(m_field);
            }
            return true;
        }

        private void Changed(FieldInfo select)
        {
            Manager.currentAppInfo_Modified(null, null);
            FillList(select);
            CntrlAppPreview._GeneratePreview();
        }

        private void AddField(ControlType type)
        {
            AppInfo app = Manager.CurrentAppInfo;
            if (app == null) return;
            // The limit is checked before any field is made, so a refused add leaves the app
            // untouched.
            if (app.Fields7.Count >= AppInfo.MAX_FIELD_COUNT)
            {
                // Shown with async false, so the warning stays modal until the user closes it.
                VALBERIOMsgBox.ShowWarning("An app can have at most " + AppInfo.MAX_FIELD_COUNT + " fields.", "Add Field", false);
                return;
            }

            var f = new FieldInfo(app);
            string prefix = DFHelper.INPUT_FIELD_DEFAULT_NAME;
            if (type == ControlType.TextBox)
            {
                CntrlTextBoxProps.InitField(f);
            }
            else if (type == ControlType.RadioButtons)
            {
                prefix = DFHelper.RADIO_DEFAULT_NAME;
                f.MaxLength = 2;
                // Radio options start as one string with parts split by "|".
                f.DefaultValue = "Yes|Y|No|N";
            }
            else if (type == ControlType.TextOnly)
            {
                prefix = DFHelper.LABEL_DEFAULT_NAME;
                f.MaxLength = 2;
                f.MinLength = 14;
                f.DefaultValue = "Label";
            }
            else
            {
                prefix = DFHelper.TIMESTAMP_DEFAULT_NAME;
                f.DefaultValType = DefaultValType.TimeStamp;
                // Time stamp fields keep their date and time pattern as the default value, the
                // same pattern Device.DtNow uses.
                f.DefaultValue = "yyyy-MM-dd HH:mm:ss";
            }
            f.CntrlType = type;

            // Cleared so the name search does not skip the selected field; with Field1 selected
            // and taken, it would otherwise hand out Field1 again.
            m_field = null;
            f.DisplayName = _GetNextDefaultDisplayName(prefix);
            // Labels are not captured, so they get an empty column name and order 0; other fields
            // get order 255 to sort after the existing columns.
            bool capture = type != ControlType.TextOnly;
            f.CaptureName = capture ? f.DisplayName : "";
            f.CaptureOrder = (byte)(capture ? 255 : 0);
            // One past the current count, e.g. a third field after two gets display order 3.
            f.DisplayOrder = (byte)(m_fields.Count + 1);
            app.AddField(f);
            app.ResolveCaptureFieldOrder(false);

            // The field's panel sets the rest of its values, as for an edited field.
            FillList(f);
            // FillList selects the new field, so ShowField loads it into its panel before Apply
            // commits that panel's values; Changed then runs whether or not Apply found a
            // difference, so the new field is always marked and shown.
            Apply();
            Changed(f);
        }

        private void DeleteField()
        {
            if (m_field == null) return;
            AppInfo app = Manager.CurrentAppInfo;
            // Removed by reference; Changed(null) then reselects the first field.
            app.Fields7.Remove(m_field);
            app.SortFieldsByDisplayOrder();
            app.ResolveCaptureFieldOrder(false);
            Changed(null);
        }

        private void Move(int step)
        {
            int i = lbxFields.SelectedIndex;
            int j = i + step;
            // Only a selected field that has a neighbour in the step's direction moves.
            if (i < 0 || j < 0 || j >= m_fields.Count) return;
            // Swaps the two display orders; e.g. orders 2 and 3 become 3 and 2, and Changed
            // reselects the moved field at its new place.
            byte order = m_fields[i].DisplayOrder;
            m_fields[i].DisplayOrder = m_fields[j].DisplayOrder;
            m_fields[j].DisplayOrder = order;
            Changed(m_fields[i]);
        }
    }
}
