/*
 * Builds and runs the left frame's vertical list of app buttons, with a top button that opens the
 * suite selector. A static pointer to the last constructed instance lets other code call
 * _SetupAppSuite, _ResetButton and _Refresh. _SetupAppSuite moves to the UI thread before
 * rebuilding. SetupAppSuite swaps in a new scrolling panel with one button per AppInfo, then
 * selects the button whose AppOrder matches the requested one. Mouse down, move and up on a button
 * share the drag state fields. A short press loads that app through Manager. A vertical drag of 15
 * px or more, allowed only for File suites, reorders the buttons and saves the order on release.
 */
using Console.Common;
using Console.Controls;
using Console.Core.Apps.AppView;
using Console.Core.Apps.SubControls;
using Console.Core.DashUI;
using Console.Core.Sync;
using Console.Core.Sync.Tools;
using Console.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Console.Core.Apps
{
    /// <summary>
    /// Only the instance stored in m_thisInstance is reached by the static helpers, so they act on
    /// a single frame.
    /// </summary>
    internal class CntrlLeftFrame : UserControl
    {
        #region .: Members :.
        #region .: Static Methods :.
        /// <summary>
        /// Rebuilds the list from appBtnInfo and selects the app whose AppOrder equals appOrder.
        /// Does nothing before a frame exists. Calls from another thread are run synchronously on
        /// the UI thread through Invoke.
        /// </summary>
        internal static void _SetupAppSuite(List<AppInfo> appBtnInfo, Byte appOrder)
        {
            if (m_thisInstance != null)
            {
                if (m_thisInstance.InvokeRequired)
                {
                    m_thisInstance.Invoke(new Action(() => m_thisInstance.SetupAppSuite(appBtnInfo, appOrder)));
                    return;
                }
                m_thisInstance.SetupAppSuite(appBtnInfo, appOrder);
            }
        }
        /// <summary>
        /// Restores the plain arrow that button1_MouseDown swapped for the pressed one; the
        /// selector calls this when it closes.
        /// </summary>
        public static void _ResetButton()
        {
            if (m_thisInstance != null)
            {
                m_thisInstance.button1.Image = SLIDER_EXPAND_ARROW;
            }
        }
        /// <summary>
        /// Repaints the list panel so the highlight box is redrawn; m_appListPanel exists only
        /// after SetupAppSuite has run once.
        /// </summary>
        public static void _Refresh()
        {
            if (m_thisInstance != null)
            {
                m_thisInstance.m_appListPanel.Invalidate();
            }
        }
        #endregion
        /// <summary>
        /// Assigned in the constructor; a later instance replaces it.
        /// </summary>
        private static CntrlLeftFrame m_thisInstance = null;

        /// <summary>
        /// AppBtnClicked and AppBtnSwap index this list by AppOrder - 1, so it must stay sorted by
        /// AppOrder; SetupAppSuite adds buttons in the order of appBtnInfo.
        /// </summary>
        private List<CntrlAppButton> m_appButtons = new List<CntrlAppButton>();
        /// <summary>
        /// Button outlined by PaintWhiteBox; cleared when the list is rebuilt.
        /// </summary>
        private CntrlAppButton m_selectedAppBtn = null;
        private System.Windows.Forms.Panel m_appListPanel;
        private static readonly Image SLIDER_EXPAND_ARROW = Properties.Resources.slider_expand_just_arrow_174x73;
        private static readonly Image SLIDER_EXPAND_ARROW_DOWN = Properties.Resources.slider_expand_just_arrow_down_174x73;
        /// <summary>
        /// Turns true only after the pointer moves 15 px vertically from the press point; while
        /// true the highlight is hidden, and a release saves the order instead of loading the app.
        /// </summary>
        private bool m_isDragging = false;
        /// <summary>
        /// Stops a second MouseDown before MouseUp from resetting the drag state.
        /// </summary>
        private bool m_mouseDown = false;
        /// <summary>
        /// Set on press, only for File suites, and cleared on release.
        /// </summary>
        private bool m_canDrag = false;
        /// <summary>
        /// Top where the dragged button lands on release: starts at its own top and takes each
        /// swapped neighbour's old top.
        /// </summary>
        private Int32 m_dropPosY = 0;
        /// <summary>
        /// Press point in button coordinates; MouseMove subtracts it so the button moves with the
        /// pointer without jumping.
        /// </summary>
        private Int32 m_clickY = 0;

        private System.Windows.Forms.Button button1;
        #endregion
        #region .: Constructor :.
        /// <summary>
        /// Registers as the static instance only after the designer controls exist.
        /// </summary>
        public CntrlLeftFrame()
        {
            InitializeComponent();
            button1.BackgroundImage = ButtonImages.GetButtonUpImage(TwoStateBtn.LoadPredefined);
            m_thisInstance = this;
        }
        #endregion
        #region .: Methods :.
        /// <summary>
        /// Any previous panel is kept as trashPanel and removed and disposed only in a deferred
        /// action, so the old list stays behind the new one until then.
        /// </summary>
        private void SetupAppSuite(List<AppInfo> appBtnInfo, Byte appOrder)
        {
            this.SuspendLayout();

            Panel trashPanel = null;
            if (m_appListPanel != null)
            {
                m_selectedAppBtn = null;
                m_appButtons.Clear();
                trashPanel = m_appListPanel;
            }
            // The panel starts 3 px below button1 and 22 px from the left, and ends 4 px before
            // the right edge (Width - 26).
            m_appListPanel = new DoubleBuffPanel();
            m_appListPanel.AutoScroll = true;
            m_appListPanel.BackColor = this.BackColor;
            m_appListPanel.Location = new Point(22, button1.Top + button1.Height + 3);
            m_appListPanel.Name = "m_appListPanel";
            m_appListPanel.Size = new System.Drawing.Size(this.Width - 26, this.Height - 79); 
            m_appListPanel.TabIndex = 0;

            m_appListPanel.Paint += m_appListPanel_Paint;
            m_appListPanel.MouseHover += m_appListPanel_MouseHover;
            this.Controls.Add(m_appListPanel);
            m_appListPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom; 

            CntrlAppButton appBtn;
            int spaceLeft = 10;
            int spaceTop = 6;
            CntrlAppButton appBtnSelected = null;
            // A null list throws; an empty list yields an empty panel and no selection.
            if (appBtnInfo == null)
            {
                throw new ApplicationException(@"Left Frame SetupAppSuite app info is missing.");
            }
            for (int i = 0; i < appBtnInfo.Count; i++)
            {
                AppInfo info = appBtnInfo[i];
                // Uplink apps get the dedicated subclass, always marked licensed.
                if (info.isDCUplink())
                {
                    appBtn = new AppButtonDCUplink();
                    ((AppButtonDCUplink)appBtn).Licensed = true;
                }
                else
                {
                    appBtn = new CntrlAppButton();
                }
                appBtn.AppInfo = info;
                // The loop index is passed to Init; AppOrder itself comes from info.
                appBtn.Init(info.FriendlyName, info.RGBSecond, info.RGBMain, info.AppName, i);
                appBtn.Size = new System.Drawing.Size(72, 68);
                appBtn.FontSize = 8F;
                appBtn.ReInit();
                appBtn.Enabled = true;
                appBtn.Name = "appButton" + (i + 1).ToString();

                appBtn.MouseUp += appBtn_MouseUp;
                appBtn.MouseDown += appBtn_MouseDown;
                appBtn.MouseMove += appBtn_MouseMove;
                appBtn.MouseHover += appBtn_MouseHover;
  
                // Buttons stack with 10 px gaps: 68 px tall with the first top at 6 gives tops 6,
                // 84, 162 and so on.
                appBtn.Location = new Point(spaceLeft, spaceTop);
                spaceTop = spaceTop + appBtn.Height + 10;
                m_appButtons.Add(appBtn);
                m_appListPanel.Controls.Add(appBtn);
                appBtn.Show();
                appBtn.BringToFront();
                // If several infos match appOrder the last one is selected; if none match, no app
                // is loaded.
                if (appOrder == appBtn.AppInfo.AppOrder)
                {
                    appBtnSelected = appBtn;
                }
            }
            // The scroll extent is the preferred size plus a 10 px bottom margin below the last
            // button.
            m_appListPanel.AutoScrollMinSize = new Size(m_appListPanel.PreferredSize.Width, m_appListPanel.PreferredSize.Height + 10);

            //Set the label name and button graphic with the current suite type
            button1.Image = SLIDER_EXPAND_ARROW;
            // Device and Factory suites show the text of their preset button image; any other
            // suite type shows Manager.DisplayName.
            ButtonTwoState bti;
            if (Manager.SuiteType == SuiteType.Device)
            {
                bti = ButtonImages.GetButtonTwoState(TwoStateBtn.LoadDevice);
                GHelp.SetTextToWidth(button1, bti.Text, button1.Width - 8, true);
            }
            else if (Manager.SuiteType == SuiteType.Factory)
            {
                bti = ButtonImages.GetButtonTwoState(TwoStateBtn.LoadPredefined);
                GHelp.SetTextToWidth(button1, bti.Text, button1.Width - 8, true);
            }
            else
            {
                bti = ButtonImages.GetButtonTwoState(TwoStateBtn.LoadBlank);
                GHelp.SetTextToWidth(button1, Manager.DisplayName, button1.Width - 8, true);
            }
            button1.BackgroundImage = bti.Up;

            // The dashboard preview is rebuilt from the same list before the selected app is
            // loaded.
            CntrlDashPreview._GeneratePreview(appBtnInfo);

            // AppBtnClicked declines when the current app has unsaved changes, leaving nothing
            // selected because m_selectedAppBtn was cleared above.
            if (appBtnSelected != null)
            {
                AppBtnClicked(appBtnSelected);
            }
            // Captured now, so the deferred palette update uses the suite type in effect during
            // this rebuild.
            SuiteType type = Manager.SuiteType;

            // The old panel goes behind the new one and is removed only after the palette settings
            // are applied.
            if (trashPanel != null)
            {
                trashPanel.SendToBack();
                GHelp.DoUIActionLater(this, new Action(() =>
                {
                    CntrlAppPalette2._SetSuiteSettings(type, appBtnInfo.Count);
                    if (trashPanel != null)
                    {
                        this.Controls.Remove(trashPanel);
                        trashPanel.Dispose();
                    }
                }));
            }
            else
            {
                GHelp.DoUIActionLater(this, new Action(() =>
                {
                    CntrlAppPalette2._SetSuiteSettings(type, appBtnInfo.Count);
                }));
            }
            // Suite editing is turned off only for Device suites.
            DC.EnableSuiteEditing(Manager.SuiteType != SuiteType.Device);
            this.ResumeLayout();
        }
        #endregion

        #region .: Events :.
        #region .: Mouse Events :.
        private void m_appListPanel_MouseHover(Object sender, EventArgs e)
        {
            if (!m_appListPanel.Focused)
            {
                m_appListPanel.Focus();
            }
        }
        private void appBtn_MouseHover(Object sender, EventArgs e)
        {
            if (!m_appListPanel.Focused)
            {
                m_appListPanel.Focus();
            }
        }
        /// <summary>
        /// Nothing moves until the pointer is 15 px from the press point vertically. Then the new
        /// top is top + e.Y - m_clickY; for example, a press at y 20 with the pointer now at 50 on
        /// a button at top 84 gives 114.
        /// </summary>
        private void appBtn_MouseMove(Object sender, MouseEventArgs e)
        {
            if (m_canDrag)
            {
                if (!m_isDragging)
                {
                    if (System.Math.Abs(m_clickY - e.Y) < 15)
                    {
                        return;
                    }
                    Cursor.Current = Cursors.Hand;
                    m_isDragging = true;
                    // Repaint hides the highlight box for the rest of the drag.
                    m_appListPanel.Invalidate();
                }
                CntrlAppButton appBtn = sender as CntrlAppButton;
                Int32 y = appBtn.Top + e.Y - m_clickY;
                appBtn.Location = new Point(appBtn.Location.X, y); 
                AppBtnSwap(appBtn);
            }
        }
        /// <summary>
        /// The dragged button swaps with another when their tops are less than half a button height
        /// apart (68 / 2 = 34 px). Only a neighbour in AppOrder may swap. A non-neighbour inside
        /// that range is skipped. After a swap, the list is re-sorted so that m_appButtons[k] always
        /// holds AppOrder k + 1.
        /// </summary>
        private void AppBtnSwap(CntrlAppButton appBtn)
        {
            Int32 switchRange = appBtn.Height / 2;
            CntrlAppButton testBtn;
            // AppOrder is 1-based, so this is the dragged button's index in m_appButtons.
            Int32 appOrderIndex = appBtn.AppInfo.AppOrder - 1;
            for (int i = 0; i < m_appButtons.Count; i++)
            {
                if (appOrderIndex != i)
                {
                    testBtn = m_appButtons[i];
                    if (System.Math.Abs(appBtn.Location.Y - testBtn.Location.Y) < switchRange)
                    {
                        // The neighbour moves to the dragged button's drop slot, and its old top
                        // becomes the new drop slot. Example: dragging the button from top 6 over
                        // the one at 84 moves that one to 6 and sets m_dropPosY to 84; the
                        // AppOrders are then exchanged.
                        if (System.Math.Abs(appOrderIndex - i) == 1) //Only change 1 at a time
                        {
                            Int32 tempY = testBtn.Location.Y;
                            testBtn.Location = new Point(testBtn.Location.X, m_dropPosY);
                            m_dropPosY = tempY;
                            Byte temp = appBtn.AppInfo.AppOrder;
                            appBtn.AppInfo.AppOrder = testBtn.AppInfo.AppOrder;
                            testBtn.AppInfo.AppOrder = temp;
                        }
                        else
                        {
                            continue;
                        }
                        // After one swap the list is re-sorted and the loop stops, so each mouse
                        // move swaps at most once.
                        m_appButtons = (m_appButtons.OrderBy(x => x.AppInfo.AppOrder)).ToList();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Records the drop slot and grab offset and lifts the button above its siblings.
        /// </summary>
        private void appBtn_MouseDown(Object sender, MouseEventArgs e)
        {
            if (!m_mouseDown)
            {
                CntrlAppButton appBtn = sender as CntrlAppButton;
                m_dropPosY = appBtn.Location.Y;
                m_clickY = e.Location.Y;
                appBtn.BringToFront();
                m_isDragging = false;
                m_mouseDown = true;
                m_canDrag = (Manager.SuiteType == SuiteType.File);
            }
        }
        /// <summary>
        /// A release without a drag acts as a click. After a drag the button snaps to m_dropPosY,
        /// and the new order goes to Manager and the dashboard preview.
        /// </summary>
        private void appBtn_MouseUp(Object sender, MouseEventArgs e)
        {
            if (m_mouseDown)
            {
                m_canDrag = false;
                Cursor.Current = Cursors.Default;
                CntrlAppButton appBtn = sender as CntrlAppButton;
                if (!m_isDragging)
                {
                    AppBtnClicked(appBtn);
                    m_isDragging = false;
                }
                else
                {
                    appBtn.Location = new Point(appBtn.Location.X, m_dropPosY);
                    m_isDragging = false;
                    m_appListPanel.Invalidate();
                    Manager.SaveAppOrder(m_appButtons); 
                    CntrlDashPreview._ReorderApps(m_appButtons);
                }
                m_mouseDown = false;
            }
        }

        /// <summary>
        /// Finds the button by AppOrder - 1 instead of using appBtn, so it relies on m_appButtons
        /// being sorted. Reselecting the current button or unsaved changes leave the selection as
        /// it is. The load itself is deferred to a later UI pass.
        /// </summary>
        private void AppBtnClicked(CntrlAppButton appBtn)
        {
            Int32 index = appBtn.AppInfo.AppOrder - 1;

            if (index > -1 && index < m_appButtons.Count && m_selectedAppBtn != m_appButtons[index])
            {
                bool noMods = Manager.AppIsNotModified();
                if (!noMods)
                {
                    return;
                }
                m_selectedAppBtn = m_appButtons[index];
                m_appListPanel.Invalidate();
                if (m_thisInstance != null)
                {
                    GHelp.DoUIActionLater(m_thisInstance, new Action(() => Manager.LoadApp(m_selectedAppBtn.AppInfo)));
                }
                else
                {
                    Manager.LoadApp(m_selectedAppBtn.AppInfo);
                } 
            }
            appBtn.Focus();
        }

        private void m_appListPanel_Paint(Object sender, PaintEventArgs e)
        {
            PaintWhiteBox(e.Graphics);
        }

        /// <summary>
        /// Fills a white rectangle 6 px larger on each side, then paints the background 3 px inside
        /// it, leaving a 3 px white frame. Skipped while dragging and when DC._MainMode is ADMIN.
        /// </summary>
        private void PaintWhiteBox(Graphics g)
        {
            if (m_selectedAppBtn != null && !m_isDragging && DC._MainMode != @"ADMIN")
            {
                for (int i = 0; i < 5; i++)
                {
                    SolidBrush brush = new SolidBrush(Color.White);
                    Int32 inflate = 6;
                    int x = m_selectedAppBtn.Location.X - inflate;
                    int y = m_selectedAppBtn.Location.Y - inflate;
                    int width = m_selectedAppBtn.Width + (inflate * 2);
                    int height = m_selectedAppBtn.Height + (inflate * 2);
                    g.FillRectangle(brush, x, y, width, height);
                    brush.Color = m_appListPanel.BackColor;
                    g.FillRectangle(brush, x + (inflate / 2), y + (inflate / 2), width - inflate, height - inflate);
                    brush.Dispose();
                } 
            }
        }

        /// <summary>
        /// Opens the suite selector panel.
        /// </summary>
        private void button1_Click(Object sender, EventArgs e)
        {
            CntrlSelector._Show(true);
        }
        /// <summary>
        /// Shows the pressed arrow and flips the background to its opposite image; MouseUp flips it
        /// back.
        /// </summary>
        private void button1_MouseDown(Object sender, MouseEventArgs e)
        {
            button1.Image = SLIDER_EXPAND_ARROW_DOWN;
            button1.BackgroundImage = ButtonImages.SearchForOppositeImage(button1.BackgroundImage);
        }
        private void button1_MouseUp(Object sender, MouseEventArgs e)
        {
            button1.Image = SLIDER_EXPAND_ARROW;
            button1.BackgroundImage = ButtonImages.SearchForOppositeImage(button1.BackgroundImage);
        }
        #endregion
        #endregion

        #region Windows Form Designer generated code
        private IContainer components = null;
       /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
       /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.Color.Transparent;
            this.button1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.button1.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.button1.FlatAppearance.BorderSize = 0;
            this.button1.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.button1.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1.ForeColor = System.Drawing.Color.White;
            this.button1.Image = global::Console.Core.Properties.Resources.slider_expand_just_arrow_174x73;
            this.button1.ImageAlign = System.Drawing.ContentAlignment.BottomRight;
            this.button1.Location = new System.Drawing.Point(3, 1);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(134, 77);
            this.button1.TabIndex = 0;
            this.button1.Text = "Factory";
            this.button1.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            this.button1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.button1_MouseDown);
            this.button1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.button1_MouseUp);
            // 
            // CntrlLeftFrame
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.button1);
            this.DoubleBuffered = true;
            this.ForeColor = System.Drawing.Color.Black;
            this.Name = "CntrlLeftFrame";
            this.Size = new System.Drawing.Size(140, 445);
            this.ResumeLayout(false);

        }  
        #endregion
    }
}
