/*
 * Keeps an ordered list of equally sized pages at one x position and switches which one is shown.
 * GetPanel creates the pages and tags each with its list index. When animating, pages after the
 * first wait below the view, and a shared timer slides pairs of pages upward or downward one page
 * at a time until the requested index is on top. Without a timer, switching just sends every other
 * page to the back. EnablePages returns the layout to page 0.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Console.Common.Common;

namespace Console.Common.DashUI
{
    public class PanelManager
    {
        const int ANIM_STEP = 50;
        // x position of pannels
        readonly int CNTRL_LEFT_MOST;
        /// <summary>
        /// Width given to every page that GetPanel creates.
        /// </summary>
        readonly int CNTRL_MAX_WIDTH;

        private List<IPanelEx> m_panelPages = new List<IPanelEx>();
        /// <summary>
        /// During a slide these are the page moving out and the page moving in; both are reassigned
        /// as each page in between is passed.
        /// </summary>
        private IPanelEx m_currentPanel, m_nextPanel;
        private int m_currentPanelIndex;
        private Timer m_animTimer;
        /// <summary>
        /// Signed count of pages still to pass. A positive count slides forward, with pages moving
        /// up; a negative count slides back.
        /// </summary>
        private int m_animCount;
        /// <summary>
        /// I typed _animate here because apparently the name
        /// animate is used somewhere else.
        /// </summary>
        private bool _animate = true;

        public List<IPanelEx> PanelPages
        {
            get { return m_panelPages; }
        }

        public int PageCount
        {
            get { return m_panelPages.Count; }
        }

        public PanelManager(int left, int width)
        {
            CNTRL_LEFT_MOST = left;
            CNTRL_MAX_WIDTH = width;
        }

        // creates a control based on the position I pass in.
        public IPanelEx GetPanel(IControl parent, Double position)
        {
            IPanelEx p;
            // A position of 1 creates and registers a new page; any other value returns the most
            // recently created page.
            if(position == 1)
            {
                p = new PanelEx();
                p.BackColor = Color.WhiteSmoke;
                p.Size = new Size(CNTRL_MAX_WIDTH, 172);
                // The tag holds the page's list index, which the timer tick reads back to find the
                // neighbouring page.
                p.Tag = m_panelPages.Count;
                // The first page, and every page when not animating, goes straight to y = 20;
                // later animated pages wait at y = 259 until slid up.
                if(m_panelPages.Count > 0 && _animate)
                    p.Location = new Point(CNTRL_LEFT_MOST, ACTIVE_PAGE_BOTTOM);
                else
                    p.Location = new Point(CNTRL_LEFT_MOST, ACTIVE_PAGE_yLOC);
                p.MouseMove += new MouseEventHandler(panel_MouseMove);
                m_panelPages.Add(p);
                // The timer is made once, when the second page is added. A single page therefore
                // never animates, and MoveToPage takes the send-to-back branch.
                if(m_panelPages.Count > 1 && _animate && m_animTimer == null)
                {
                    // last panel created, create the timer thinger
                    m_animTimer = new Timer();
                    m_animTimer.Interval = 1;
                    m_animTimer.Tick += new EventHandler(m_animTimer_Tick);
                }
                CntlHelp.Add(parent, p);
            }
            else
            {
                p = m_panelPages[m_panelPages.Count - 1];
            }
            return p;
        }

        const int ACTIVE_PAGE_yLOC = 20;
        const int ACTIVE_PAGE_BOTTOM = 259;

        public void MoveToPage(int nextPageIndex)
        {
            if (m_currentPanelIndex != nextPageIndex)
            {
                if (m_animTimer != null)
                {
                    // prevent button presses while animating
                    Delay.SuperYes = 1;

                    // For example, moving from page 0 to page 3 sets the count to 3 and pairs page
                    // 0 with page 1 for the first slide.
                    m_animCount = nextPageIndex - m_currentPanelIndex;
                    m_currentPanel = m_panelPages[m_currentPanelIndex];
                    if(m_currentPanelIndex < nextPageIndex)
                    {
                        m_nextPanel = m_panelPages[m_currentPanelIndex + 1];
                    }
                    else
                    {
                        m_nextPanel = m_panelPages[m_currentPanelIndex - 1];
                    }
                    m_animTimer.Enabled = true;
                }
                else
                {
                    // move the non-animate page to the front
                    for (int j = 0; j < m_panelPages.Count; ++j)
                        if (j != nextPageIndex)
                            m_panelPages[j].SendToBack();
                    m_currentPanelIndex = nextPageIndex;
                }
            }
        }
        /// <summary>
        /// Tick for each animation step
        /// </summary>
        private void m_animTimer_Tick(object sender, EventArgs e)
        {
            if(m_animCount > 0)
            {
                // Both pages move 50 per tick until the incoming page is above 70, then one step
                // of diff lands it exactly at 20. Starting from 259 that gives 209, 159, 109 and
                // 59, then 39 more; the outgoing page goes from 20 to -219.
                if (m_nextPanel.Location.Y < 70)
                {
                    Int32 diff = m_nextPanel.Location.Y - ACTIVE_PAGE_yLOC;
                    m_currentPanel.Location =
                        new Point(m_currentPanel.Location.X, m_currentPanel.Location.Y - diff);
                    m_nextPanel.Location =
                        new Point(m_nextPanel.Location.X, m_nextPanel.Location.Y - diff);
                    if (m_animCount != 1)
                    {
                        // With more pages to pass, the page that just landed becomes the outgoing
                        // one, and the next index, still waiting at 259, becomes the incoming one.
                        m_currentPanel = m_nextPanel;
                        m_nextPanel = m_panelPages[(Int32)m_nextPanel.Tag + 1];
                        m_animCount--;
                    }
                    else
                    {
                        m_animTimer.Enabled = false;
                        // Only at the last page does the slide stop, and the current index is read
                        // from that page's tag.
                        m_currentPanelIndex = (Int32)m_nextPanel.Tag;
                        Delay.SuperYes = 0;
                    }
                }
                else
                {
                    m_currentPanel.Location =
                        new Point(m_currentPanel.Location.X, m_currentPanel.Location.Y - ANIM_STEP);
                    m_nextPanel.Location =
                        new Point(m_nextPanel.Location.X, m_nextPanel.Location.Y - ANIM_STEP);
                }
            }
            else if (m_animCount < 0)
            {
                // Mirrors the forward case: pages move down 50 per tick until the incoming page is
                // below -30. From -219 that gives -169, -119, -69 and -19, then 39 more lands it
                // at 20 and sends the outgoing page back to 259.
                if (m_nextPanel.Location.Y > -30)
                {
                    Int32 diff = ACTIVE_PAGE_yLOC - m_nextPanel.Location.Y;
                    m_currentPanel.Location =
                        new Point(m_currentPanel.Location.X, m_currentPanel.Location.Y + diff);
                    m_nextPanel.Location =
                        new Point(m_nextPanel.Location.X, m_nextPanel.Location.Y + diff);
                    if (m_animCount != -1)
                    {
                        m_currentPanel = m_nextPanel;
                        m_nextPanel = m_panelPages[(Int32)m_nextPanel.Tag - 1];
                        m_animCount++;
                    }
                    else
                    {
                        m_animTimer.Enabled = false;
                        m_currentPanelIndex = (Int32)m_nextPanel.Tag;
                        Delay.SuperYes = 0;
                    }
                }
                else
                {
                    m_currentPanel.Location =
                        new Point(m_currentPanel.Location.X, m_currentPanel.Location.Y + ANIM_STEP);
                    m_nextPanel.Location =
                        new Point(m_nextPanel.Location.X, m_nextPanel.Location.Y + ANIM_STEP);
                }
            }
            else
            {
                // Reached only if the timer ticks with no pages left to pass.
                throw new Exception("Huh?");
            }
        }
        /// <summary>
        /// Puts every page back in its starting position and makes the first page current.
        /// </summary>
        private void ResetFields()
        {
            if (m_panelPages.Count < 2)
                return;
            m_currentPanelIndex = 0;
            if (_animate)
            {
                // Restores the layout GetPanel first produced: page 0 at y = 20 and every other
                // page at the waiting position 259.
                for (int j = 1; j < m_panelPages.Count; ++j)
                    m_panelPages[j].Location = new Point(CNTRL_LEFT_MOST, ACTIVE_PAGE_BOTTOM);
                m_panelPages[0].Location = new Point(CNTRL_LEFT_MOST, ACTIVE_PAGE_yLOC);
            }
            else
            {
                for (int j = 1; j < m_panelPages.Count; ++j)
                    m_panelPages[j].SendToBack();
            }
        }

        public void EnablePages(bool enable)
        {
            for (int j = 0; j < m_panelPages.Count; ++j)
                m_panelPages[j].Enabled = enable;
            // Pages return to page 0 only when they are enabled; disabling leaves their positions
            // alone.
            if (enable)
                ResetFields();
        }

        private void panel_MouseMove(object sender, MouseEventArgs e)
        {
            // Any mouse movement over a page clears the shared Delay.Btn flag, and
            // DataGridEx.OnMouseUp ignores a release while that flag is 0.
            if (Delay.Btn == 0)
                return;
            Delay.Btn = 0;
        }

        public static void _MoveToPage(int nextPageIndex)
        {
        }
    }
}
