/*
 * A tabbed container with a top strip of clickable labels, one per sub-view, over a filler panel
 * where all sub-views are stacked with fill docking. Selecting a tab colours its label and calls
 * Init(false) on the other views as they go to the back. It then calls Init(true) on the chosen
 * view and switches palettes across every handler constructed, since each constructor registers
 * itself in a static list. The first handler also stores its border panel's left and width in
 * static fields that sub-views use for layout. The title label gets a leading '*' while the
 * modified flag is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Console.Common
{
    public class CntrlTabHandler : UserControl
    {
        /// <summary>
        /// Handlers are added here and never removed. SetSubMode walks all of them, so palettes
        /// belonging to other handlers are deactivated as well.
        /// </summary>
        private static List<CntrlTabHandler> MainViews;

        /// <summary>
        /// Both fields are set from the first handler's panelBorder while both are still zero, and
        /// later handlers reuse them.
        /// </summary>
        public static int _BorderPadding;
        public static int _BorderWidth;

        readonly Color SELECT_COLOR;
        readonly Color INACTIVE_COLOR;
        readonly int SPACE_BETWEEN_LABELS;

        public readonly string MODE;

        protected Dictionary<string, Label> _labels;
        /// <summary>
        /// Mode key of the selected tab; it is null until a tab has been selected.
        /// </summary>
        protected string _lastSelected;

        private System.ComponentModel.IContainer components;
        private DoubleBuffPanel panelTop;
        private DoubleBuffPanel panelFiller;
        private DoubleBuffPanel panelBorder;
        private System.Windows.Forms.Label lblAppName;
        private System.Windows.Forms.PictureBox pbx_Lock;

        public Dictionary<string, CntrlSubTabView> SubViews { get; set; }

        public CntrlSubTabView LastSelectedSubTab
        {
            get
            {
                // Throws while no tab has been selected, because the key is still null.
                return SubViews[_lastSelected];
            }
        }
        private bool m_modified;

        public virtual bool UseLeftPanel
        {
            get { return false; }
        }

        /// <summary>
        /// labelSpacer is the pixel gap between adjacent tab labels.
        /// </summary>
        public CntrlTabHandler(string mode, int labelSpacer = 6)
        {
            InitializeComponent();
            lblAppName.Text = "";
            // This is the space between the labels
            SPACE_BETWEEN_LABELS = labelSpacer;
            SELECT_COLOR = Color.Gray;
            INACTIVE_COLOR = Color.Gainsboro;

            MODE = mode;

            panelBorder.BackColor = SELECT_COLOR;
            panelTop.BackColor = Color.White;

            _labels = new Dictionary<string, Label>();
            SubViews = new Dictionary<string, CntrlSubTabView>();

            this.Dock = DockStyle.Fill;
            if ((_BorderPadding == 0) && (_BorderWidth == 0))
            {
                _BorderPadding = panelBorder.Left;
                _BorderWidth = panelBorder.Width;
            }

            if (MainViews == null)
            {
                MainViews = new List<CntrlTabHandler>();
            }
            MainViews.Add(this);
        }

        public void SelectFirstTab()
        {
            // Reselects the previous tab if its label still exists, otherwise the first label in
            // the dictionary. First() throws when no tabs have been added.
            if ((_lastSelected != null) && (_labels.ContainsKey(_lastSelected)))
            {
                SelectTab(_labels[_lastSelected]);
            }
            else
            {
                SelectTab(_labels.Values.First());
            }
        }

        public void SelectTab(string label)
        {
            SelectTab(_labels[label]);
        }

        /// <summary>
        /// label must be one of this handler's labels, since its Mode key is also used to look up
        /// SubViews, which Add keeps in step. If label is not found, lastSelected stays null.
        /// </summary>
        protected void SelectTab(Label label)
        {
            CntrlSubTabView lastSelected = null;
            foreach (var kvp in _labels)
            {
                var lbl = kvp.Value;
                var tabName = kvp.Key;
                CntrlSubTabView cv = SubViews[tabName];
                if (lbl != label)
                {
                    lbl.BackColor = INACTIVE_COLOR;
                    cv.SendToBack();
                    cv.Init(false);
                }
                else
                {
                    lbl.BackColor = SELECT_COLOR;
                    _lastSelected = tabName;
                    lastSelected = cv;
                }
            }
            // Runs only after every other view has received Init(false).
            lastSelected.Init(true);

            SetSubMode(lastSelected);
        }

        /// <summary>
        /// Deactivates every palette of every handler except the new view's own. sentToBack makes
        /// sure a palette shared by several views is handled once. A view without a palette leaves
        /// all palettes inactive.
        /// </summary>
        internal void SetSubMode(CntrlSubTabView subView)
        {
            var lastPalette = subView.Palette;
            var sentToBack = new List<CntrlPaletteBase>();
            foreach (var mainView in MainViews)
            {
                foreach (var kvp in mainView.SubViews)
                {
                    var p = kvp.Value.Palette;
                    if ((p != null) && (p != lastPalette) && (!sentToBack.Contains(p)))
                    {
                        p.SendToBack();
                        p.Init(false);
                        sentToBack.Add(p);
                    }
                }
            }

            if (lastPalette != null)
            {
                lastPalette.Init(true);
            }
        }

        private void label_Click(object sender, EventArgs e)
        {
            var lbl = sender as Label;
            // Selection is read from the label colour, so a click on the current tab does nothing.
            if (lbl.BackColor == SELECT_COLOR)
            {
                return;
            }
            SelectTab(lbl);
        }

        public virtual bool OkToLeaveTab()
        {
            return true;
        }

        public Label Add(CntrlSubTabView tabView)
        {
            return Add(tabView, -1, true);
        }
        /// <summary>
        /// A negative left places the label after the last one plus SPACE_BETWEEN_LABELS, or at 50
        /// for the first label. Example: the second label after one at 50 with width 110 and spacer
        /// 6 lands at 166.
        /// </summary>
        public Label Add(CntrlSubTabView tabView, int left, bool visible)
        {
            tabView.TabHandler = this;

            Label lbl = new Label();
            if (left < 0)
            {
                if (SubViews.Count > 0)
                {
                    Label last = _labels.Values.Last();
                    left = last.Location.X + last.Width + SPACE_BETWEEN_LABELS;
                }
                else
                {
                    left = 50;
                }
            }

            {
                lbl.Visible = visible;
                lbl.Location = new System.Drawing.Point(left, 0);
                lbl.Size = new System.Drawing.Size(110, 32);
                lbl.BackColor = INACTIVE_COLOR;
                lbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                lbl.ForeColor = System.Drawing.Color.White;
                lbl.Text = tabView.Mode;
                lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                lbl.Click += new System.EventHandler(label_Click);
                panelTop.Controls.Add(lbl);
            }

            {
                // All views share panelFiller, and z-order decides which one shows.
                tabView.Size = panelFiller.Size;
                panelFiller.Controls.Add(tabView);
                tabView.Dock = System.Windows.Forms.DockStyle.Fill;
            }

            // Mode must be unique within a handler: Add throws on a duplicate after the label and
            // view are already in the panels.
            _labels.Add(tabView.Mode, lbl);
            SubViews.Add(tabView.Mode, tabView);

            // This is true after the Add above, so each new view goes to the back and the
            // first-added view stays in front until a tab is selected.
            if (SubViews.Count > 0)
            {
                tabView.SendToBack();
            }
            return lbl;
        }

        public void EnableFillerPanel(Image img)
        {
            // A non-null image disables the page area and shows the image in the lock box; null
            // re-enables the area and clears the image.
            panelFiller.Enabled = img == null;
            pbx_Lock.Image = img;
        }

        public void ShowControls(bool show)
        {
            panelFiller.Visible = show;
            lblAppName.Visible = show; 
            pbx_Lock.Visible = show;
        }

        public void Modified(bool modified)
        {
            // The title is reapplied only when the flag changes, so that the '*' prefix is added
            // or removed.
            if (m_modified != modified)
            {
                m_modified = modified;
                SetTitleLblTxt(lblAppName.Text);
            }
        }

        public void SetTitleLblTxt(string txt)
        {
            if (this.InvokeRequired)
            {
                // This marshals to the UI thread and returns without waiting.
                this.BeginInvoke(new Action<string>(SetTitleLblTxt), txt);
                return;
            }
            // A leading '*' is stripped when not modified and added when modified, and other text
            // is used as is. Example: "App" with modified set becomes "*App", and "*App" without
            // it becomes "App".
            if (txt.Length > 0)
            {
                if (txt[0] == '*')
                {
                    if (!m_modified)
                    {
                        lblAppName.Text = txt.Remove(0, 1);
                        return;
                    }
                }
                else
                {
                    if (m_modified)
                    {
                        lblAppName.Text = "*" + txt;
                        return;
                    }
                }
            }
            lblAppName.Text = txt;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// panelBorder starts at X 20, which the first handler stores as _BorderPadding.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelTop = new DoubleBuffPanel();
            this.pbx_Lock = new System.Windows.Forms.PictureBox();
            this.lblAppName = new System.Windows.Forms.Label();
            this.panelBorder = new DoubleBuffPanel();
            this.panelFiller = new DoubleBuffPanel();
            this.panelTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbx_Lock)).BeginInit();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            this.panelTop.BackColor = System.Drawing.Color.White;
            this.panelTop.Controls.Add(this.pbx_Lock);
            this.panelTop.Controls.Add(this.lblAppName);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(868, 32);
            this.panelTop.TabIndex = 1;
            // 
            // pbx_Lock
            // 
            this.pbx_Lock.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pbx_Lock.Location = new System.Drawing.Point(830, 10);
            this.pbx_Lock.Name = "pbx_Lock";
            this.pbx_Lock.Size = new System.Drawing.Size(16, 16);
            this.pbx_Lock.TabIndex = 1;
            this.pbx_Lock.TabStop = false;
            // 
            // lblAppName
            // 
            this.lblAppName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblAppName.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAppName.Location = new System.Drawing.Point(515, 2);
            this.lblAppName.Name = "lblAppName";
            this.lblAppName.Size = new System.Drawing.Size(312, 30);
            this.lblAppName.TabIndex = 0;
            this.lblAppName.Text = "App Name";
            this.lblAppName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // panelBorder
            // 
            this.panelBorder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelBorder.Location = new System.Drawing.Point(20, 32);
            this.panelBorder.Name = "panelBorder";
            this.panelBorder.Size = new System.Drawing.Size(828, 2);
            this.panelBorder.TabIndex = 3;
            // 
            // panelFiller
            // 
            this.panelFiller.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelFiller.Location = new System.Drawing.Point(0, 34);
            this.panelFiller.Name = "panelFiller";
            this.panelFiller.Size = new System.Drawing.Size(868, 383);
            this.panelFiller.TabIndex = 2;
            // 
            // CntrlTabHandler
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.panelBorder);
            this.Controls.Add(this.panelFiller);
            this.Controls.Add(this.panelTop);
            this.ForeColor = System.Drawing.Color.Black;
            this.Name = "CntrlTabHandler";
            this.Size = new System.Drawing.Size(868, 417);
            this.panelTop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbx_Lock)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
