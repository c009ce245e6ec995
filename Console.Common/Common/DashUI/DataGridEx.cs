using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Console.Common.Common;

namespace Console.Common.DashUI
{
    /// <summary>
    /// Grid that hides its own scroll bars and uses a vertical bar for paging and a horizontal bar
    /// for sideways scrolling. The bars are added to the parent, not to the grid, so Init must run
    /// after the grid has been placed.
    /// </summary>
    public class DataGridEx : DataGrid, IDataGridEx, IControl, IBase
    {
        /// <summary>
        /// -1 before any key has been released. DataGridRowSelect sets it to -2, which never equals
        /// a row index.
        /// </summary>
        int m_prevKeyDownIndex = -1;
        /// <summary>
        /// Number of rows in one page. A down-arrow on row MAX_ROWS-1 asks for the next page.
        /// </summary>
        const int MAX_ROWS = 10;
        VGridBar m_vGridBar = null;
        HGridBar m_hGridBar = null;
        HScrollBar m_hScrollBar = null;
        Size m_gridSize;
        Point m_gridLocation;

        public bool IsFocused { get { return Focused; } }
        public bool IsRowSelected { get { return CurrentRowIndex >= 0; } }
        public int PrevKeyDownIndex
        {
            get { return m_prevKeyDownIndex; }
            set { m_prevKeyDownIndex = value; }
        }

        /// <summary>
        /// The selection highlight colour
        /// </summary>
        System.Drawing.Color RGBSelect
        {
            get;
            set;
        }

        /// <summary>
        /// The DataTable that is loaded into this control.
        /// </summary>
        DataTable DT
        {
            get;
            set;
        }
        /// <summary>
        /// The use of this delegate requires the calling method to return 'true'
        /// when the data table has been reloaded from the database with values
        /// other than the default ones that this control loads on initialization.
        /// The character argument is the action that's requested:
        ///     'T ' - go to the first record in the DT.
        ///     'U ' - load the last 10 records in the DT.
        ///     'D ' - load the first 10 records in the DT.
        ///     'B ' - go to the last record in the DT.
        /// </summary>
        Func<char, bool> ReloadDataTable
        {
            get;
            set;
        }

        /// <summary>
        /// This delegate gets hooked up to the appropriate method by a caller
        /// of this control.
        /// </summary>
        public Action UpdateRecordCount
        {
            get;
            set;
        }

        /// <param name="select">The selection highlight colour</param>
        public void Init(IControl parent, Color select, object dt, Func<char, bool> reloadDT)
        {
            DT = dt as DataTable;
            ReloadDataTable = reloadDT;
            // The grid starts with a plain white selection. The highlight colour only shows once
            // DataGridRowSelect runs.
            SelectionBackColor = Color.White;
            SelectionForeColor = Color.Black;
            RGBSelect = select;
            this.KeyUp += new KeyEventHandler(DataGridEx_KeyUp);
            for (int i = 0; i < this.Controls.Count; ++i)
            {
                if (Controls[i] is VScrollBar)
                {
                    // A width of zero hides the built-in vertical scroll bar. It stays in
                    // Controls, so the grid still works.
                    Controls[i].Width = 0;  // Shoot the scroll bar
                }
                else if (Controls[i] is HScrollBar)
                {
                    // Kept with a height of zero so the horizontal bar's clicks can still change
                    // its Value to scroll sideways.
                    m_hScrollBar = Controls[i] as HScrollBar;
                    m_hScrollBar.Height = 0;
                }
            }
            // The size and place before expanding, put back when the grid collapses.
            m_gridLocation = Location;
            m_gridSize = Size;
            // Same place and size that DataGridExpand uses for the expanded grid, so the bars sit
            // on its right and bottom edges.
            m_vGridBar = new VGridBar(new Point(5, 25), new Size(201, 201));
            m_hGridBar = new HGridBar(new Point(5, 25), new Size(201, 201));
            m_vGridBar.MouseUp += new MouseEventHandler(m_vGridBar_MouseUp);
            m_hGridBar.MouseUp += new MouseEventHandler(m_hGridBar_MouseUp);
            Control p = parent as Control;
            p.Controls.Add(m_vGridBar);
            p.Controls.Add(m_hGridBar);
            m_vGridBar.Hide();
            m_hGridBar.Hide();
            InitDataGridStyles();
            AutosizeGridColumns();
        }

        /// <summary>
        /// The arguments are not read. The row is assumed to be in DT already, and only the columns
        /// are resized and the first row selected.
        /// </summary>
        public void AddRow(Int32 rowid, List<ICaptureField> values)
        {
            AutosizeGridColumns();
            MoveToAndSelectFirstRow();
        }

        public void DeleteSelectedRow()
        {
            AutosizeGridColumns();
            MoveToAndSelectFirstRow();
        }

        public void UpdateSelectedRow(List<ICaptureField> values)
        {
            AutosizeGridColumns();
        }

        /// <summary>
        /// Collapsing sets the bars to zero size and goes back to the first page. Expanding gives
        /// the bars their size and covers the fixed 201x201 area at (5,25).
        /// </summary>
        public void DataGridExpand(bool expand)
        {
            if (!expand) // collapsing the grid
            {
                m_hGridBar.Height = 0;
                m_vGridBar.Width = 0;
                Location = m_gridLocation;
                Size = m_gridSize;
                // manage the data table
                if (ReloadDataTable != null && ReloadDataTable('T'))
                {
                    AutosizeGridColumns();
                    MoveToAndSelectFirstRow();
                }
            }
            else // expanding the grid
            {
                // The horizontal bar uses the vertical bar's thickness so both match. The vertical
                // bar is 2 pixels wider.
                m_hGridBar.Height = m_vGridBar.m_expandWidth;
                m_vGridBar.Width = m_vGridBar.m_expandWidth + 2;
                m_hGridBar.BringToFront();
                m_vGridBar.BringToFront();
                Location = new Point(5, 25);
                Size = new Size(201, 201);
                AutosizeGridColumns();
                Focus();
            }
        }
        public void HideGrid()
        {
            Hide();
            m_hGridBar.Hide();
            m_vGridBar.Hide();
        }
        /// <summary>
        /// Call first when this grid is displayed
        /// </summary>
        public void MoveToAndSelectFirstRow()
        {
            // select the first row
            if (DT.Rows.Count > 0)
            {
                // If row 0 is already current, setting CurrentRowIndex raises no cell-change
                // event, so the highlight and record count are updated here by hand. Otherwise
                // OnCurrentCellChanged does it.
                if (CurrentRowIndex == 0)
                {
                    CurrentRowIndex = 0;
                    DataGridRowSelect();
                    if(UpdateRecordCount != null)
                    {
                        UpdateRecordCount();
                    }
                }
                CurrentRowIndex = 0;
            }
        }
        /// <summary>
        /// Makes the first row current and highlights it, without giving this control focus.
        /// </summary>
        public void SetFirstSelected()
        {
            if (DT.Rows.Count > 0)
            {
                CurrentRowIndex = 0;
                DataGridRowSelect();
            }
        }
        /// <summary>
        /// Select the record with the colors I want but do not give this control
        /// Focus.
        /// </summary>
        public void DataGridRowSelect()
        {
            if (CurrentRowIndex != -1)
            {
                // painting is done by this holy method only.
                SelectionBackColor = RGBSelect;
                SelectionForeColor = Color.White;
                Select(CurrentRowIndex);
                m_prevKeyDownIndex = -2;
                // workaround, prevents a 'move to next row then move to first row'.
                // the keydown method has the method below if statement.
            }
        }
        public void MoveToAndSelectNext()
        {
            // Stops one row before the last. The last row is only reached through
            // MoveToAndSelectLastRow.
            if (CurrentRowIndex < DT.Rows.Count - 2)
            {
                CurrentRowIndex += 1;
            }
        }
        /// <summary>
        /// This moves us to the row and selects it. Not sure
        /// if we even need that if the scroll is always moved to the
        /// record when Current Index is set.
        /// </summary>
        public void MoveToAndSelectPrev()
        {
            if (CurrentRowIndex > 0)
            {
                CurrentRowIndex -= 1;
            }
        }
        /// <summary>
        /// This moves us to the last row on the data table.
        /// </summary>
        public void MoveToAndSelectLastRow()
        {
            if (DT.Rows.Count > 0)
            {
                // Clears the highlight on the old row first. OnCurrentCellChanged then highlights
                // the new row.
                DataGridRowDeselect();
                CurrentRowIndex = DT.Rows.Count-1;
            }
        }
        public void DataGridFocus()
        {
            m_vGridBar.Show();
            m_vGridBar.BringToFront();
            m_hGridBar.Show();
            m_hGridBar.BringToFront();
            Show();
            BringToFront();
            Focus();
        }

        public void DataGridRowDeselect()
        {
            if (CurrentRowIndex != -1)
            {
                // painting is done by this holy method only.
                SelectionBackColor = Color.White;
                SelectionForeColor = Color.Black;
                UnSelect(CurrentRowIndex);
            }
        }

        void m_hGridBar_MouseUp(object sender, MouseEventArgs e)
        {
            int x = e.X, y = e.Y;
            if (m_hGridBar.LeftPressed(x, y))
            {
                // LargeChange moves one page sideways. HScrollBar throws if Value goes outside
                // Minimum..Maximum.
                m_hScrollBar.Value = Math.Max(m_hScrollBar.Minimum, m_hScrollBar.Value - m_hScrollBar.LargeChange);
            }
            else if (m_hGridBar.RightPressed(x, y))
            {
                m_hScrollBar.Value = Math.Min(m_hScrollBar.Maximum, m_hScrollBar.Value + m_hScrollBar.LargeChange);
            }
        }

        /// <summary>
        /// The bar's four zones map to reload actions. 'T' and 'B' always move the selection. 'U'
        /// and 'D' only move it when the table was reloaded.
        /// </summary>
        void m_vGridBar_MouseUp(object sender, MouseEventArgs e)
        {
            if (ReloadDataTable == null)
                return;
            char c = m_vGridBar.GetReloadAction(e.X, e.Y);
            switch (c)
            {
                case 'T': // top top top top
                    ReloadDataTable(c);
                    MoveToAndSelectFirstRow();
                    break;
                case 'U': // Up Up Up Up
                    if (ReloadDataTable(c))
                    {
                        MoveToAndSelectFirstRow();
                    }
                    break;
                case 'D': // Down Down Down Down
                    if (ReloadDataTable(c))
                    {
                        MoveToAndSelectFirstRow();
                    }
                    break;
                case 'B': // bottom bottom bottom bottom
                    ReloadDataTable(c);
                    MoveToAndSelectLastRow();
                    break;
            }
        }

        void DataGridEx_KeyUp(object sender, KeyEventArgs e)
        {
            // Paging by arrow keys only works while the grid is expanded, when the vertical bar
            // has a width.
            if (m_vGridBar.Width == 0)
                return;
            switch (e.KeyValue)
            {
                case 38: // 'UP ARROW'
                    // The previous release was also on row 0, so this is a second up-arrow at the
                    // top: load the previous page and go to its last row. Nothing happens when
                    // ReloadDataTable is null.
                    if (m_prevKeyDownIndex == CurrentRowIndex && CurrentRowIndex == 0)
                    {
                        if (ReloadDataTable != null && ReloadDataTable.Invoke('U'))
                        {
                            MoveToAndSelectLastRow();
                        }
                    }
                    m_prevKeyDownIndex = CurrentRowIndex;
                    break;
                case 40: // 'DOWN ARROW
                    // Same for down-arrow on the last row of a page: load the next page and go to
                    // its first row.
                    if (m_prevKeyDownIndex == CurrentRowIndex && CurrentRowIndex == MAX_ROWS - 1)
                    {
                        if (ReloadDataTable != null && ReloadDataTable.Invoke('D'))
                        {
                            MoveToAndSelectFirstRow();
                        }
                    }
                    m_prevKeyDownIndex = CurrentRowIndex;
                    break;
            }
        }

        public string GetSelectedRowValue(int columnIndex)
        {
            // Reads the cell from the current row. Throws when no row is selected (-1).
            return this[this.CurrentRowIndex, columnIndex].ToString();
        }

        /// <summary>
        /// Used to initialize the column names with the database's column names
        /// </summary>
        public void InitDataGridStyles()
        {
            this.DataSource = DT;

            DataGridTableStyle TableStyle = new DataGridTableStyle();
            // The style's MappingName must equal the table name, or the grid will not use these
            // columns.
            TableStyle.MappingName = DT.TableName;

            for (int i = 0; i < DT.Columns.Count; ++i)
            {
                DataColumn c = DT.Columns[i];
                DataGridTextBoxColumn stylecol = new DataGridTextBoxColumn();
                stylecol.MappingName = c.ColumnName;
                // Uses the column name when the caption is null or empty.
                stylecol.HeaderText = (string.IsNullOrEmpty(c.Caption)) ? c.ColumnName : c.Caption;
                // -1 leaves the width to the grid's default until AutosizeGridColumns sets it.
                stylecol.Width = -1;
                TableStyle.GridColumnStyles.Add(stylecol);
            }
            // Only one style is kept, so TableStyles[0] in AutosizeGridColumns is this one.
            TableStyles.Clear();
            this.TableStyles.Add(TableStyle);
        }

        /// <summary>
        /// Resize column widths, we must allow for a +3 character padding
        /// when trimmed at work.
        /// </summary>
        public void AutosizeGridColumns()
        {
            DataTable dt = this.DataSource as DataTable;

            int noOfColumns = dt.Columns.Count;
            Font f = this.Font;
            int totalWidth = 0;
            using (Font font = Draw.GetFontNoRef(f.Size, FontStyle.Bold))
            using (Graphics g = this.CreateGraphics())
            {

                // Starts at 1, so the first column is not measured.
                for (int i = 1; i < noOfColumns; ++i)
                {
                    //first check which is the longest column
                    string strMappingName = dt.Columns[i].ColumnName;
                    DataGridColumnStyle colstyle =
                        TableStyles[0].GridColumnStyles[strMappingName];
                    int colStyleIndex = TableStyles[0].GridColumnStyles.IndexOf(colstyle);

                    // The header is the first guess for the longest text. It is measured in bold,
                    // and the cells in the normal font.
                    string longestColValue = TableStyles[0].GridColumnStyles[strMappingName].HeaderText;
                    SizeF longest = g.MeasureString(longestColValue, font);
                    int longestLen = longestColValue.Length;

                    int rowCount = 0;
                    for (int j = 0; j < dt.Rows.Count; ++j)
                    {
                        string currCol = dt.Rows[j].ItemArray[i].ToString();
                        // Skips measuring values that are clearly too short, to save MeasureString
                        // calls.
                        if (ValueCannotBeLongest(currCol, longestLen))
                        {
                            rowCount++;
                            continue;
                        }
                        SizeF _tmp = g.MeasureString(currCol, f);
                        if (_tmp.Width > longest.Width)
                        {
                            longest = _tmp;
                            longestLen = currCol.Length;
                        }
                        rowCount++;
                    }

                    // 5 pixels of padding. For example, text 42.7 wide gives a column width of 47.
                    int width = (int)longest.Width + 5;
                    totalWidth += width;
                    // If the columns do not fill the grid, the last column takes the rest of the
                    // width, less 5. For example, a grid 201 wide with earlier columns totalling
                    // 150 gives a last column of 46.
                    if (i == noOfColumns - 1 &&
                        totalWidth < this.Width)
                    {
                        // Set the last column to fill the total width.
                        // When we resize the width of the table, this == false
                        width = this.Width - (totalWidth - width) - 5;
                    }
                    TableStyles[0].GridColumnStyles[colStyleIndex].Width = width;
                }
            }
        }

        /// <summary>
        /// True for empty text, or for text more than 3 characters shorter than the longest so far.
        /// For example, with a maximum of 10, a length of 6 is skipped and a length of 7 is
        /// measured.
        /// </summary>
        private static bool ValueCannotBeLongest(string value, int maxLength)
        {
            return value.Length == 0 || value.Length + 3 < maxLength;
        }

        protected override void Dispose(bool disposing)
        {
            // The bars live on the parent, not in this grid, so they are disposed here by hand.
            base.Dispose(disposing);
            if (m_vGridBar != null)
            {
                m_vGridBar.Dispose();
                m_vGridBar = null;
            }
            if (m_hGridBar != null)
            {
                m_hGridBar.Dispose();
                m_hGridBar = null;
            }
            if (m_hScrollBar != null)
            {
                m_hScrollBar.Dispose();
                m_hScrollBar = null;
            }
        }

        protected override void OnMouseUp(MouseEventArgs mea)
        {
            // The base handler only runs when Delay.Btn is not zero, and the flag is cleared so it
            // runs once.
            if (Delay.Btn == 0)
                return;
            Delay.Btn = 0;
            base.OnMouseUp(mea);
        }
        protected override void OnMouseMove(MouseEventArgs mea)
        {
            base.OnMouseMove(mea);
        }

        protected override void OnCurrentCellChanged(EventArgs e)
        {
            base.OnCurrentCellChanged(e);
            // Every change of row repaints the highlight and updates the record count.
            DataGridRowSelect();
            if(UpdateRecordCount != null)
            {
                UpdateRecordCount();
            }
        }

        #region IDataGridEx Members


        int IDataGridEx.CurrentRowIndex
        {
            get { return this.CurrentRowIndex; }
            set { this.CurrentRowIndex = value; }
        }

        object IDataGridEx.DataSource
        {
            get { return this.DataSource; }
            set { this.DataSource = value; }
        }

        Color IDataGridEx.BackgroundColor
        {
            get { return this.BackgroundColor; }
            set { this.BackgroundColor = value; }
        }

        bool IDataGridEx.RowHeadersVisible
        {
            get { return this.RowHeadersVisible; }
            set { this.RowHeadersVisible = value; }
        }

        event EventHandler IDataGridEx.CurrentCellChanged
        {
            add { this.CurrentCellChanged += value; }
            remove { this.CurrentCellChanged -= value; }
        }

        void IDataGridEx.Select(int row)
        {
            Select(row);
        }

        #endregion

        #region IControl Members

        bool IControl.Enabled  
        {
            get { return Enabled; }
            set { Enabled = value; }
        }

        int IControl.Height
        {
            get { return this.Height; }
            set { this.Height = value; }
        }

        int IControl.Width
        {
            get { return this.Width; }
            set { this.Width = value; }
        }

        Point IControl.Location
        {
            get { return this.Location; }
            set { this.Location = value; }
        }

        Size IControl.Size
        {
            get { return this.Size; }
            set { this.Size = value; }
        }

        int IControl.TabIndex
        {
            get { return this.TabIndex; }
            set { this.TabIndex = value; }
        }

        bool IControl.TabStop
        {
            get { return this.TabStop; }
            set { this.TabStop = value; }
        }

        bool IControl.Visible
        {
            get { return this.Visible; }
            set { this.Visible = value; }
        }

        event EventHandler IControl.Click
        {
            add { this.Click += value; }
            remove { this.Click -= value; }
        }

        event EventHandler IControl.DoubleClick
        {
            add { this.DoubleClick += value; }
            remove { this.DoubleClick -= value; }
        }

        event EventHandler IControl.GotFocus
        {
            add { this.GotFocus += value; }
            remove { this.GotFocus -= value; }
        }

        event EventHandler IControl.LostFocus
        {
            add { this.LostFocus += value; }
            remove { this.LostFocus -= value; }
        }

        event KeyPressEventHandler IControl.KeyPress
        {
            add { this.KeyPress += value; }
            remove { this.KeyPress -= value; }
        }

        event KeyEventHandler IControl.KeyUp
        {
            add { this.KeyUp += value; }
            remove { this.KeyUp -= value; }
        }

        event MouseEventHandler IControl.MouseMove
        {
            add { this.MouseMove += value; }
            remove { this.MouseMove -= value; }
        }

        event MouseEventHandler IControl.MouseUp
        {
            add { this.MouseUp += value; }
            remove { this.MouseUp -= value; }
        }

        IAsyncResult IControl.BeginInvoke(Delegate method)
        {
            return this.BeginInvoke(method);
        }

        void IControl.BringToFront()
        {
            this.BringToFront();
        }

        bool IControl.Focus()
        {
            return this.Focus();
        }

        void IControl.Hide()
        {
            this.Hide();
        }

        void IControl.SendToBack()
        {
            this.SendToBack();
        }

        void IControl.Show()
        {
            this.Show();
        }

        #endregion

        #region IBase Members

        object IBase.Tag
        {
            get { return Tag; }
            set { Tag = value; }
        }

        #endregion
    }
}
