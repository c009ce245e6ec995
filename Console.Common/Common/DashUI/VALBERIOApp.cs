/*
 * Builds a dashboard app view that lays out controls for each entry of app.Fields7 on pages
 * supplied by a PanelManager, above a row of three VALBERIOButtons. CreateNewControls builds the
 * layout on its first call only. It walks the fields in order, and SetNewControl carries a running
 * grid slot (nextPosition) through a two-column, three-row grid. For each control type it decides
 * how many slots the field takes, snapping to the left column and restarting at slot 1 when the
 * field won't fit. SetTopLeftPositions turns a slot into pixel offsets, and the Set...Field
 * helpers create the controls and add them to the panel. Until CreateNewControls has run, PM is
 * null and the paging overrides do nothing or return 0.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Console.Common.Common;
using Console.Model;
using AllowedChars = Console.Model.AllowedCharType;

#endregion

namespace Console.Common.DashUI
{
    public partial class VALBERIOApp : AppViewBase
    {
        #region Private Fields

        /// <summary>
        /// Created on the first CreateNewControls call and never replaced. Its being non-null marks
        /// the view as already built, and every paging method checks it before use.
        /// </summary>
        PanelManager PM;
        /// <summary>
        /// Left margin and content width: 12 + 216 + 12 fills the 240-pixel view, and full-width
        /// fields use the whole 216.
        /// </summary>
        const int CNTRL_LEFT_MOST = 12;
        const int CNTRL_MAX_WIDTH = 216; //240 is actual form width

        #endregion Private Fields

        #region Public Constructors

        public VALBERIOApp()
        {
            InitializeComponent();
            // Set after InitializeComponent so this bold 12-point font replaces whatever the
            // designer gave the title.
            lblTitle.Font = Draw.GetFont(12.0f, FontStyle.Bold);
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Returns zero before CreateNewControls has created the PanelManager.
        /// </summary>
        public override int PageCount()
        {
            if (PM != null)
            {
                return PM.PageCount;
            }
            return 0;
        }

        public override void EnablePages(bool enable)
        {
            if (PM != null)
            {
                PM.EnablePages(enable);
            }
        }

        /// <summary>
        /// Accepts either an IFocusField, in which case the Tag of what CntlHelp.GetParent returns
        /// for it is cast to the page number, or a boxed int page number. Any exception from the
        /// casts or from MoveToPage is discarded.
        /// </summary>
        public override void MoveTo(object o)
        {
            if (PM != null)
            {
                try
                {
                    IFocusField f = o as IFocusField;
                    int newPage = f != null ? (int)CntlHelp.GetParent(f).Tag : (int)o;
                    PM.MoveToPage(newPage);
                }
                catch { }
            }
        }

        #endregion Public Methods

        #region Private Methods

        protected virtual void VALBERIOApp_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }

        /// <summary>
        /// Asks the PanelManager for the panel that holds a grid slot, numbered 1 to 6 as in
        /// SetNewControl.
        /// </summary>
        private IPanelEx GetPanel(double position) { return PM.GetPanel(this, position); }

        public Label TitleLabel
        {
            get { return lblTitle; }
        }

        public VALBERIOButton VALBERIOButton1
        {
            get { return valberioButton1; }
        }

        public VALBERIOButton VALBERIOButton2
        {
            get { return valberioButton2; }
        }

        public VALBERIOButton VALBERIOButton3
        {
            get { return valberioButton3; }
        }

        /// <summary>
        /// Sets the captions of the three bottom buttons, which the designer places left to right
        /// at x 0, 80 and 160.
        /// </summary>
        public void SetVALBERIOBtnNames(string n1, string n2, string n3)
        {
            this.valberioButton1.Text = n1;
            this.valberioButton2.Text = n2;
            this.valberioButton3.Text = n3;
        }

        /// <summary>
        /// Only the first call builds anything. Later calls return at once even when given a
        /// different AppInfo, so the dynamic fields always reflect the first app passed.
        /// </summary>
        public override void CreateNewControls(AppInfo app)
        {
            if (PM != null)
            {
                //already set up, so do not refresh dynamic fields
                return;
            }

            PM = new PanelManager(CNTRL_LEFT_MOST, CNTRL_MAX_WIDTH);

            // Slot counter shared with every SetNewControl call through ref. It starts at the
            // top-left slot, and after the loop it holds the slot after the last field placed, at
            // most 7.
            int nextPosition = 1;

            for (int i=0; i < app.Fields7.Count; i++)
            {
                SetNewControl(app.Fields7[i], ref nextPosition, i);
            }

            // Without valid capture fields no grid is added, and the panels keep the size the
            // PanelManager gave them.
            if (!app.HasValidCaptureFields)
            {
                return;
            }

            // The default grid placement is a strip from y 195 to 252, just above the buttons at y
            // 259.
            IDataGridEx dgv = new DataGridEx();
            dgv.BackgroundColor = Draw.FromRgb(128, 128, 128);
            dgv.Location = new Point(CNTRL_LEFT_MOST, 195);
            dgv.RowHeadersVisible = false;
            dgv.Size = new Size(CNTRL_MAX_WIDTH, 57);
            dgv.TabIndex = 30;
            dgv.TabStop = false;
            CntlHelp.Add(this, dgv);

            // This branch covers a single page whose fields used only the top row (nextPosition 1
            // to 3). The page is cut to 60 pixels high and the grid grows to fill y 102 to 249.
            if (PM.PanelPages.Count == 1 && nextPosition < 4)
            {
                dgv.Location = new Point(CNTRL_LEFT_MOST, 102);
                dgv.Size = new Size(CNTRL_MAX_WIDTH, 147);
                this.PM.PanelPages[0].Size = new Size(CNTRL_MAX_WIDTH, 60);
                return;
            }

            // This branch covers a single page using two rows (nextPosition 4 or 5). The page is
            // cut to 120 high and the grid fills y 155 to 248. With three rows used, or more than
            // one page, the default strip stays.
            if (PM.PanelPages.Count == 1 && nextPosition < 6)
            {
                dgv.Location = new Point(CNTRL_LEFT_MOST, 155);
                dgv.Size = new Size(CNTRL_MAX_WIDTH, 93);
                this.PM.PanelPages[0].Size = new Size(CNTRL_MAX_WIDTH, 120);
            }
        }

        /// <summary>
        /// Slots run 1 to 6, left to right and then top to bottom, with odd slots in the left
        /// column. A row is 55 pixels, so a 23-pixel label plus a box of 29, 84 or 139 fills one,
        /// two or three rows. Full-width types first move an even slot to the next odd one, then
        /// restart at slot 1 if the rows they need aren't left; half-width Number types take one
        /// slot. Example: a Number at 1 leaves 2; an Email then moves to 3 (y 61) and leaves 5; a
        /// BigBox next would restart at 1.
        /// </summary>
        private void SetNewControl(FieldInfo fieldInfo, ref int nextPosition, int appFieldIndex)
        {
            IPanelEx panel = null;
            int x = 0;
            int y = 0;

            switch (fieldInfo.CntrlType)
            {
                case ControlType.CapturePrice:
                    // Price needs all three rows, so any slot past 1 restarts the grid.
                    if (nextPosition % 2 == 0) { nextPosition = nextPosition + 1; }
                    if (nextPosition > 1) { nextPosition = 1; }
                    panel = GetPanel(nextPosition);
                    SetTopLeftPositions(ref x, ref y, nextPosition);
                    SetTextBoxField(fieldInfo, panel, x, y, CNTRL_MAX_WIDTH, 139, appFieldIndex);
                    nextPosition = nextPosition + 6; //full width
                    break;
                case ControlType.CaptureBigBox:
                    if (nextPosition % 2 == 0) { nextPosition = nextPosition + 1; }
                    // Two rows fit only from slot 1 or 3.
                    if (nextPosition > 3) { nextPosition = 1; }
                    panel = GetPanel(nextPosition);
                    SetTopLeftPositions(ref x, ref y, nextPosition);
                    SetTextBoxField(fieldInfo, panel, x, y, CNTRL_MAX_WIDTH, 84, appFieldIndex);
                    nextPosition = nextPosition + 4; //full width
                    break;
                case ControlType.Email:
                    if (nextPosition % 2 == 0) { nextPosition = nextPosition + 1; }
                    // One full-width row fits from slot 1, 3 or 5.
                    if (nextPosition > 5) { nextPosition = 1; }
                    panel = GetPanel(nextPosition);
                    SetTopLeftPositions(ref x, ref y, nextPosition);
                    SetTextBoxField(fieldInfo, panel, x, y, CNTRL_MAX_WIDTH, 29, appFieldIndex);
                    nextPosition = nextPosition + 2; //full width
                    break;
                case ControlType.Number:
                    // Slot 7 means every slot is taken.
                    if (nextPosition > 6) { nextPosition = 1; }
                    panel = GetPanel(nextPosition);
                    SetTopLeftPositions(ref x, ref y, nextPosition);
                    SetTextBoxField(fieldInfo, panel, x, y, 102, 29, appFieldIndex);
                    nextPosition = nextPosition + 1;
                    break;
                case ControlType.RBtns:
                    if (nextPosition % 2 == 0) { nextPosition = nextPosition + 1; }
                    // MaxLength sets the number of radio rows. Up to 2 takes one grid row, 3 or 4
                    // take two, and 5 or more take three, matching the group heights in
                    // SetNewRadioBtnField.
                    if (nextPosition > 5 || // need 2 lines max
                        (nextPosition == 5 && fieldInfo.MaxLength > 2) || // only 1 line left
                        (nextPosition == 3 && fieldInfo.MaxLength > 4)) { // only 2 lines left
                        nextPosition = 1;
                    }
                    panel = GetPanel(nextPosition);
                    SetTopLeftPositions(ref x, ref y, nextPosition);
                    SetNewRadioBtnField(fieldInfo, panel, x, y, appFieldIndex);
                    if (fieldInfo.MaxLength > 4)
                    {
                        nextPosition = nextPosition + 6; //3 rows
                    }
                    else if (fieldInfo.MaxLength > 2)
                    {
                        nextPosition = nextPosition + 4; //2 rows
                    }
                    else
                    {
                        nextPosition = nextPosition + 2; //1 row
                    }
                    break;
                case ControlType.LabelPrice:
                    if (nextPosition % 2 == 0) { nextPosition = nextPosition + 1; }
                    if (nextPosition > 1) { nextPosition = 1; }
                    panel = GetPanel(nextPosition);
                    SetTopLeftPositions(ref x, ref y, nextPosition);
                    SetLabelField(fieldInfo, panel, x, y, CNTRL_MAX_WIDTH, 139, appFieldIndex);
                    nextPosition = nextPosition + 6; //full width
                    break;
                case ControlType.LabelBigBox:
                    if (nextPosition % 2 == 0) { nextPosition = nextPosition + 1; }
                    if (nextPosition > 3) { nextPosition = 1; }
                    panel = GetPanel(nextPosition);
                    SetTopLeftPositions(ref x, ref y, nextPosition);
                    SetLabelField(fieldInfo, panel, x, y, CNTRL_MAX_WIDTH, 84, appFieldIndex);
                    nextPosition = nextPosition + 4; //full width
                    break;
                case ControlType.LabelEmail:
                    if (nextPosition % 2 == 0) { nextPosition = nextPosition + 1; }
                    if (nextPosition > 5) { nextPosition = 1; }
                    panel = GetPanel(nextPosition);
                    SetTopLeftPositions(ref x, ref y, nextPosition);
                    SetLabelField(fieldInfo, panel, x, y, CNTRL_MAX_WIDTH, 29, appFieldIndex);
                    nextPosition = nextPosition + 2; //full width
                    break;
                case ControlType.LabelNumber:
                    if (nextPosition > 6) { nextPosition = 1; }
                    panel = GetPanel(nextPosition);
                    SetTopLeftPositions(ref x, ref y, nextPosition);
                    SetLabelField(fieldInfo, panel, x, y, 102, 29, appFieldIndex);
                    nextPosition = nextPosition + 1;
                    break;
                case ControlType.LabelText:
                    if (nextPosition % 2 == 0) { nextPosition = nextPosition + 1; }
                    // Uses the same fit rule and row counts as RBtns, with heights matching the
                    // bands in SetTextOnlyField.
                    if (nextPosition > 5 || // need 2 lines max
                        (nextPosition == 5 && fieldInfo.MaxLength > 2) || // only 1 line left
                        (nextPosition == 3 && fieldInfo.MaxLength > 4)) { // only 2 lines left
                        nextPosition = 1;
                    }
                    panel = GetPanel(nextPosition);
                    SetTopLeftPositions(ref x, ref y, nextPosition);
                    SetTextOnlyField(fieldInfo, panel, x, y, appFieldIndex);
                    if (fieldInfo.MaxLength > 4)
                    {
                        nextPosition = nextPosition + 6; //3 rows
                    }
                    else if (fieldInfo.MaxLength > 2)
                    {
                        nextPosition = nextPosition + 4; //2 rows
                    }
                    else
                    {
                        nextPosition = nextPosition + 2; //1 row
                    }
                    break;
                // Any other control type adds nothing and leaves the slot unchanged.
                default:
                    break;
            }
        }

        /// <summary>
        /// Places a 23-pixel caption label with a LabelPlus of the given size under it, both tagged
        /// with the field index plus one. The LabelPlus default is the field's DefaultValue for
        /// NewValue or CurrentVal types; otherwise it is the allowed format for Variable fields,
        /// and otherwise null.
        /// </summary>
        private void SetLabelField(FieldInfo fieldInfo, IPanelEx panel, int left, int top, int width, int height, int appFieldIndex)
        {
            string allowedFormat = null;
            if (fieldInfo.DefaultValType == DefaultValType.NewValue || fieldInfo.DefaultValType == DefaultValType.CurrentVal)
            {
                allowedFormat = fieldInfo.DefaultValue;
            }
            else if (fieldInfo.AllowedChars == AllowedChars.Variable)
            {
                allowedFormat = fieldInfo.GetAllowedFormat();
            }

            ILabelEx lbl = new LabelEx();
            Font font = Draw.GetFont(14.0f, FontStyle.Regular);
            lbl.Font = font;
            lbl.Location = new Point(left, top);
            lbl.Size = new Size(width, 23);
            lbl.Tag = appFieldIndex + 1; //do not use 0 to identify panel

            ILabelPlus lbl2 = new LabelPlus();
            lbl2.Font = font;
            lbl2.BackColor = this.BackColor;
            lbl2.Tag = appFieldIndex + 1; //do not use 0 to identify panel
            lbl2.Location = new Point(left, top + lbl.Height);
            lbl2.Size = new Size(width, height);
            lbl2.DefaultValue = allowedFormat;

            CntlHelp.Add(panel, lbl);
            CntlHelp.Add(panel, lbl2);
        }

        /// <summary>
        /// Height follows the same MaxLength bands as radio groups: below 3 gives 52 pixels, 3 or 4
        /// gives 107, and 5 or more gives 162.
        /// </summary>
        private void SetTextOnlyField(FieldInfo fieldInfo, IPanelEx panel, int left, int top, int appFieldIndex)
        {
            Size size;
            if (fieldInfo.MaxLength < 3)
            {
                size = new Size(CNTRL_MAX_WIDTH, 52);
            }
            else if (fieldInfo.MaxLength < 5)
            {
                size = new Size(CNTRL_MAX_WIDTH, 107);
            }
            else
            {
                size = new Size(CNTRL_MAX_WIDTH, 162);
            }

            // MinLength is used as the font size in points here.
            float fontSize = fieldInfo.MinLength;

            ITextOnlyPlus tb = new TextOnlyPlus();
            tb.Font = Draw.GetFont(fontSize, FontStyle.Regular);
            tb.Tag = appFieldIndex + 1; //do not use 0 to identify panel
            tb.Location = new Point(left, top);
            tb.BackColor = panel.BackColor;
            tb.Size = size;
            CntlHelp.Add(panel, tb);
        }

        /// <summary>
        /// Builds a caption label over a TextBoxPlus. The box is multiline only for heights above
        /// 30, which are the BigBox and Price sizes; Email and Number boxes of 29 stay single-line.
        /// </summary>
        private void SetTextBoxField(FieldInfo fieldInfo, IPanelEx panel, int left, int top, int tbxWidth, int tbxHeight, int appFieldIndex)
        {
            string allowedFormat = null;
            if (fieldInfo.DefaultValType == DefaultValType.NewValue ||
                fieldInfo.DefaultValType == DefaultValType.CurrentVal)
            {
                allowedFormat = fieldInfo.DefaultValue;
            }
            else if (fieldInfo.AllowedChars == AllowedChars.Variable)
            {
                allowedFormat = fieldInfo.GetAllowedFormat();
            }

            bool hasLock = (fieldInfo.LockType != LockType.None);

            ILabelEx lbl = new LabelEx();
            Font font = Draw.GetFont(14.0f, FontStyle.Regular);
            lbl.Font = font;
            lbl.Location = new Point(left, top);
            lbl.Size = new Size(tbxWidth, 23);
            lbl.Tag = appFieldIndex + 1; //do not use 0 to identify panel

            ITextBoxPlus tb = new TextBoxPlus();
            tb.Font = font;
            tb.Location = new Point(left, top + lbl.Height);
            tb.Tag = appFieldIndex + 1; //do not use 0 to identify panel
            if (tbxHeight > 30)
            {
                tb.Multiline = true;
            }
            // A null format leaves the text box's own DefaultValue as it was.
            if (allowedFormat != null)
            {
                tb.DefaultValue = allowedFormat;
            }

            IPictureBoxPlus pic = null;
            // A locked field gives up 42 pixels of box width to a 42 by 30 picture box placed
            // right of the box at the same top, so the pair still spans tbxWidth.
            if (hasLock)
            {
                tb.Size = new Size(tbxWidth - 42, tbxHeight);
                pic = new PictureBoxPlus();
                pic.Size = new Size(42, 30);
                pic.Location = new Point(left + tb.Width, tb.Location.Y);
                pic.Tag = appFieldIndex + 1; //do not use 0 to identify panel
            }
            else
            {
                tb.Size = new Size(tbxWidth, tbxHeight);
            }

            CntlHelp.Add(panel, lbl);
            CntlHelp.Add(panel, tb);
            if (pic != null) { CntlHelp.Add(panel, pic); }
        }

        /// <summary>
        /// Builds a full-width group of MaxLength radio buttons, with the group height set by the
        /// same bands as SetTextOnlyField.
        /// </summary>
        private void SetNewRadioBtnField(FieldInfo fieldInfo, IPanelEx panel, int left, int top, int appFieldIndex)
        {
            int min = fieldInfo.MinLength;
            int max = fieldInfo.MaxLength;
            RBtnGroupBox grp = new RBtnGroupBox();
            grp.Location = new Point(left, top);
            grp.BackColor = this.BackColor;
            grp.Tag = appFieldIndex + 1; //do not use 0 to identify panel
            // MinLength is passed to the group unchanged.
            grp.MinLength = min;
            if (max < 3)
            {
                grp.Size = new Size(CNTRL_MAX_WIDTH, 52);
            }
            else if (max < 5)
            {
                grp.Size = new Size(CNTRL_MAX_WIDTH, 107);
            }
            else
            {
                grp.Size = new Size(CNTRL_MAX_WIDTH, 162);
            }

            List<IRadioButtonPlus> rbList = new List<IRadioButtonPlus>();
            RadioButtonPlus rb;
            int localTop = 0;
            Font font = Draw.GetFont(14.0f, FontStyle.Regular);
            for (int i = 0; i < max; i++)
            {
                rb = new RadioButtonPlus();
                rb.Font = font;
                rb.Location = new Point(0, localTop);
                // Each button is made 3 pixels taller than its initial height. localTop then
                // advances by that new height, so the next button starts right below it.
                rb.Size = new Size(CNTRL_MAX_WIDTH, rb.Height + 3);
                localTop += (rb.Height);
                rbList.Add(rb);
            }
            grp.SetRadioButtons(rbList);

            CntlHelp.Add(panel, grp);
        }

        /// <summary>
        /// Maps a slot to a control's offset in its panel: column x 0 or 114, and row top 6, 61 or
        /// 116. Any slot outside 1 to 6 throws.
        /// </summary>
        private void SetTopLeftPositions(ref int x, ref int y, int posOrder)
        {
            x = 0;
            y = 6;

            switch (posOrder)
            {
                case 1: //x & y are defaults
                    break;
                case 2:
                    x = x + 114;
                    break;
                case 3:
                    y = y + 55;
                    break;
                case 4:
                    x = x + 114;
                    y = y + 55;
                    break;
                case 5:
                    y = y + 110;
                    break;
                case 6:
                    x = x + 114;
                    y = y + 110;
                    break;
                default:
                    throw (new Exception("Invalid App Panel position!"));
            }
        }

        #endregion Private Methods
    }
}
