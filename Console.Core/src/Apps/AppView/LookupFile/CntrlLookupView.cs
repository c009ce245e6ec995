/*
 * Shows the current app's lookup file, lets the user pick which input field is matched against
 * which column of that file, and previews the file's rows. Static wrappers route outside calls to
 * the most recently constructed instance. UpdateLookupInfo first resets every control, then fills
 * the preview grid from the SQLite file, the column list and the match-field list. While it fills
 * them, m_ignoreEvents is set so the selection handlers do not fire. A user's selection is written
 * into the field's DefaultValType and DefaultValue, and choosing a column also rebuilds the file's
 * index. The grid is sized to its contents, within the spare space recorded in its Tag at
 * construction.
 */
using Console.Common;
using Console.Common.Database2;
using Console.Controls;
using Console.Core.Properties;
using Console.Core.Sync;
using Console.Core.Sync.Tools;
using Console.Core.Sync.SubControls;
using Console.Model;
using Console.MessageForm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Console.Core.Apps.AppView.LookupFile
{
  internal partial class CntrlLookupView : CntrlSubTabView
  {
    /// <summary>
    /// Set by the constructor, so a later instance replaces an earlier one. Each static helper
    /// below does nothing while this is null.
    /// </summary>
    private static CntrlLookupView m_thisInstance = null;
    public const string TAB_NAME = "Lookup";

    /// <summary>
    /// Lookup file on display, or null when the app has none. PopulateSearchColumnBox dereferences
    /// it, so it is only called after a non-null file is assigned.
    /// </summary>
    private LookupFileEx m_currentLookupFile = null;
    /// <summary>
    /// True while controls are filled or cleared in code, so the SelectedIndexChanged handlers
    /// return early instead of rewriting field defaults or rebuilding the index.
    /// </summary>
    private bool m_ignoreEvents = false;

    public static void _SetApp(string subTabName)
    {
      if (null != m_thisInstance) m_thisInstance.SetApp(subTabName);
    }
    public static void _Reset(string subTabName)
    {
      if (null != m_thisInstance) m_thisInstance.Reset(subTabName);
    }
    internal static void _UpdateMatchFields()
    {
      // Refreshes only the match-field list, without the full reset that UpdateLookupInfo
      // performs.
      if (null != m_thisInstance) m_thisInstance.cmbMatchField.SetFields(Manager.CurrentAppInfo.Fields7);
    }
    internal static void _UpdateLookupInfo(LookupFileEx file)
    {
      if (null != m_thisInstance) m_thisInstance.UpdateLookupInfo(file, TAB_NAME);
    }

    public CntrlLookupView(CntrlPaletteBase palette) : base(TAB_NAME, palette)
    {
      this.InitializeComponent();

      // The labels are AutoSize, so their widths are known only after InitializeComponent; each
      // help icon is placed right after its label's text.
      this.pbxQuestion1.Left = this.lblMatchField.Left + this.lblMatchField.Width;
      this.pbxQuestion2.Left = this.lblSearchColumn.Left + this.lblSearchColumn.Width;

      // Remember max amount of space apart from grid being visible
      this.dataGridView1.Tag = new Size(this.Width - this.dataGridView1.Width, this.Height - this.dataGridView1.Height);

      // The Tag read in ResizeDataGrid is already stored, so the resize handler can run from here
      // on.
      m_thisInstance = this;
    }

    public override void Init(bool init)
    {
      // Field-based disabling is not checked for Device suites or when no app is loaded.
      if (init && null != Manager.CurrentAppInfo && Manager.SuiteType != SuiteType.Device)
      {
        HandleDisablingOptions();
      }
    }

    #region -- Reset and Update Controls --

    private void Reset(string subTabName)
    {
      // Clearing the combo boxes below would otherwise raise their selection handlers.
      m_ignoreEvents = true;

      m_currentLookupFile = null;
      this.cmbMatchField.ClearFields();
      this.cmbSearchColumn.Items.Clear();
      GHelp.ResetChildControls(this, true);

      this.lbl_DataGridMsg.Text = "";
      this.cmbSearchColumn.Enabled = false;
      this.cmbMatchField.Enabled = false;
      this.tbxLookupFile.Enabled = false;

      // Determine what tab is being thrown at us.
      if (null != Manager.CurrentAppInfo)
      {
        bool isForbidden = false;

        // Editing restrictions are only re-evaluated when this tab is the one being shown.
        if (subTabName == TAB_NAME && Manager.SuiteType != SuiteType.Device)
        {
          isForbidden = HandleDisablingOptions();
        }

        // Reveal all the controls, unless editing got disabled.
        if (!isForbidden)
          foreach (Control control in this.Controls) 
            control.Visible = true;

        // Hide the DataGridView because, the Current App, probably just
        // got swapped out. No point in prematurely popping it open.
        this.dataGridView1.Visible = false;
      }

      // Don't show a thing.
      else
      {
        foreach (Control control in this.Controls) 
          control.Visible = false;
      }

      m_ignoreEvents = false;
    }
    /// <summary>
    /// Returns true after hiding every control and turning suite editing off; Reset uses that
    /// result so it does not make the controls visible again.
    /// </summary>
    private bool HandleDisablingOptions()
    {
      AppInfo info = Manager.CurrentAppInfo;

      // If the app can't use standard fields or is a DC uplink app,
      // disable all editing operations for duration of this respective App.
      if (!info.CanUseStandardFields || info.isDCUplink())
      {
        DC.EnableSuiteEditing(false);
        foreach (Control control in this.Controls) 
          control.Visible = false;
        return true;
      }

      // We didn't disable anything, so unlock suite editing.
      else
      {
        DC.EnableSuiteEditing(true);
        return false;
      }
    }

    // Change Tabs / Apps
    private void SetApp(string subTabName)
    {
      // Only the first lookup file of the app is shown; with none, the view stays reset and
      // disabled.
      LookupFileEx file = null;
      if (Manager.CurrentAppInfo.LookupFiles.Count > 0)
        file = Manager.CurrentAppInfo.LookupFiles[0];

      UpdateLookupInfo(file, subTabName);
    }
    private void UpdateLookupInfo(LookupFileEx file, string subTabName)
    {
      // Reset clears m_currentLookupFile, so the file must be assigned after it and before the
      // fills that read it.
      this.Reset(subTabName);
      this.m_currentLookupFile = file;

      if (null != file)
      {
        m_ignoreEvents = true;
        this.cmbMatchField.Enabled = true;
        this.cmbSearchColumn.Enabled = true;
        this.tbxLookupFile.Enabled = true;
        // The original file name is fitted to the box width rather than left to overflow.
        GHelp.SetTextToWidth(this.tbxLookupFile, file.OrigFileName, this.tbxLookupFile.Width, false);

        // Show the contents, the search columns and the match fields
        this.PopulateDataGridView();
        // Runs before SetFields because it may rewrite the match field's DefaultValue to a column
        // that exists in this file.
        this.PopulateSearchColumnBox();
        this.cmbMatchField.SetFields(Manager.CurrentAppInfo.Fields7);
        m_ignoreEvents = false;
      }
    }
    #endregion

    #region -- Event Handlers --

    private void btnLookupFile_Click(object sender, EventArgs e)
    {
      List<FieldInfo> fields = Manager.CurrentAppInfo.Fields7;

      // Both checks run over the whole field list separately, so they need not be met by the same
      // field.
      bool populated_fields_found = fields.Where(x => x.AllowedInput != 0).Count() > 0;
      if (populated_fields_found)
      {
        bool lookup_capable_fields_found = fields.Where(x => x.CanUseLookupData()).Count() > 0;
        if (lookup_capable_fields_found)
        {
          CntrlLookupFileProps._Show(m_currentLookupFile);
          return;
        }
      }

      // Let the user know the current App does not have any Input Field/s to lookup against.
      StringBuilder msg = new StringBuilder();
      msg.Append("Lookup file requires current app to have at least one Input Field.");
      VALBERIOMsgBox.ShowInfo(msg.ToString(), "Lookup File Requirements", false);
    }
    private void cmbMatchField_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (m_ignoreEvents)
        return;

      FieldInfo matchField = cmbMatchField.GetSelectedField();
      if (null != matchField)
      {
        string columnName = "";
        // With no column selected the new match field gets an empty column name.
        if (this.cmbSearchColumn.SelectedIndex >= 0)
          columnName = this.cmbSearchColumn.Items[this.cmbSearchColumn.SelectedIndex] as string;

        this.SetMatchField(matchField, columnName);
      }
    }
    internal void SetMatchField(FieldInfo matchField, string columnName)
    {
      // The comparison is by reference; picking the field that is already the match field changes
      // nothing.
      FieldInfo matchFieldCurrent = Manager.CurrentAppInfo.GetMatchField();
      if (matchFieldCurrent != matchField)
      {
        // Reset the default value and type of the current match field
        if (null != matchFieldCurrent)
        {
          // Clearing the old field's lookup default keeps only one field tied to the lookup
          // column.
          matchFieldCurrent.DefaultValType = DefaultValType.None;
          matchFieldCurrent.DefaultValue = "";
        }

        // Assign the lookup file to the new match field
        matchField.DefaultValType = DefaultValType.LookupFileCol;
        matchField.DefaultValue = columnName;
      }
    }
    private void cmbSearchColumn_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (m_ignoreEvents)
        return;

      // A negative index (empty or cleared list) leaves the field and index untouched.
      if (this.cmbSearchColumn.SelectedIndex >= 0)
        this.SetMatchFieldColumnName(this.cmbSearchColumn.Items[this.cmbSearchColumn.SelectedIndex] as string);
    }
    #endregion

    #region -- Sub Handlers / Workers --

    // Populate Stuff
    public void PopulateSearchColumnBox()
    {
      // Selects the column equal to the match field's DefaultValue. If none matches, it falls back
      // to the first column and writes that back. For example, columns {Id, Name} with
      // DefaultValue "Code" leave "Id" selected and stored; a file with no columns stores "".
      // Setting SelectedIndex here raises the handler, which m_ignoreEvents normally mutes.
      FieldInfo fi = Manager.CurrentAppInfo.GetMatchField();

      string[] cols = m_currentLookupFile.GetColumnsAsArray();
      bool matchFieldFound = false;
      for(int i = 0; i < cols.Length; i++)
      {
        this.cmbSearchColumn.Items.Add(cols[i]);
        if (null != fi && fi.DefaultValue == cols[i])
        {
          this.cmbSearchColumn.SelectedIndex = this.cmbSearchColumn.Items.Count - 1;
          matchFieldFound = true;
        }
      }
      if (null != fi && !matchFieldFound)
      {
        if (this.cmbSearchColumn.Items.Count > 0)
        {
          fi.DefaultValue = this.cmbSearchColumn.Items[0] as string;
          this.cmbSearchColumn.SelectedIndex = 0;
        }
        else
        {
          fi.DefaultValue = "";
        }
      }
    }

    /// <summary>
    /// Returns true only when the grid was filled. A missing file or a null file returns false
    /// without touching the grid, and any exception is reported before false is returned.
    /// </summary>
    public bool PopulateDataGridView()
    {
      DataTable dt = null;
      try
      {
        if (this.m_currentLookupFile != null && this.dataGridView1 != null)
        {
          // The table inside the file has the same name as TAB_NAME.
          string fullFile = Const.APP_STORAGE_DIR + this.m_currentLookupFile.RealFileName;
          if (File.Exists(fullFile))
          {
            using (SQLiteHandler sqlite = new SQLiteHandler())
            {
              sqlite.DataSource = fullFile;
              sqlite.Open();

              // Get count of lookup table
              StringBuilder query = new StringBuilder("SELECT count(*) FROM ");
              query.Append(TAB_NAME).Append(";");
              int totalrows;
              try
              {
                totalrows = Convert.ToInt32(sqlite.ExecuteScalar(query.ToString()));
              }
              catch
              {
                // Probably doesn't have a lookup table
                totalrows = -1;
              }

              // Retrieve the 100 row data
              query.Length = 0;
              // Only the first 100 rows are loaded for the preview, while totalrows holds the full
              // count.
              query.Append("SELECT * FROM ").Append(TAB_NAME).Append(" LIMIT 100;");
              using (var reader = sqlite.GetDataReader(query.ToString()))
              {
                dt = new DataTable();
                dt.Load(reader);
                dt.AcceptChanges();
              }
              // The old table is disposed before being replaced so each reload does not keep it
              // alive.
              DataTable prevDt = this.dataGridView1.DataSource as DataTable;
              if (null != prevDt)
                prevDt.Dispose();
              this.dataGridView1.DataSource = dt;
              this.dataGridView1.Columns[0].Visible = false;
              this.dataGridView1.Visible = true;
              // AllCells must be set before ResizeDataGrid, which sums the column widths it
              // produces.
              this.dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
              this.ResizeDataGrid(totalrows);
              return true;
            }
          }
        }
      }
      catch (Exception ex)
      {
        if (null != dt)
          dt.Dispose();
        MessageForm.MessageForm.ShowError(ex, null, null, false);
      }
      return false;
    }

    // Set Stuff
    public void SetMatchFieldColumnName(string colName)
    {
      FieldInfo fi = Manager.CurrentAppInfo.GetMatchField();
      if (null != fi)
      {
        fi.DefaultValue = colName;
      }

      // The progress report opened here is closed by DoneAppend at the end of SetDatabaseIndex,
      // which runs even when the index work fails.
      TaskReport.Begin("Creating new index...", null);
      GHelp.DoUIActionLater(this, delegate() { this.SetDatabaseIndex(colName); }, 1);
    }
    private void SetDatabaseIndex(string colName)
    {
      try
      {
        if (null != this.m_currentLookupFile)
        {
          using (SQLiteHandler sqlite = new SQLiteHandler()
          {
            DataSource = Const.APP_STORAGE_DIR + this.m_currentLookupFile.RealFileName,
          })
          {
            // Existing indexes are dropped first, so the file ends up with a single index named
            // index_0 on the chosen column.
            sqlite.Open();

            // Destroy the pre-existing/old index prior to setting another new one
            // so we don't keep dragging around a bunch of useless and bloated indexes.
            sqlite.DropAllIndexes();
            sqlite.CreateIndex(CntrlLookupView.TAB_NAME, "index_0", colName);
          }
        }
      }
      catch (Exception ex)
      {
        // Errors go into the progress report instead of a dialog, so a failed index does not
        // interrupt the user.
        TaskReport.AddItem(ex.Message);
      }
      TaskReport.DoneAppend("Done.");
    }
    #endregion

    #region -- Verbose Help --
    private void pbxQuestion1_Click(object sender, EventArgs e)
    {
      StringBuilder msg = new StringBuilder();
      msg.Append("The Input Field you will want to match against your lookup data.");
      VALBERIOMsgBox.ShowInfo(msg.ToString(), this.lblMatchField.Text, false);
    }
    private void pbxQuestion2_Click(object sender, EventArgs e)
    {
      StringBuilder msg = new StringBuilder();
      msg.Append("The lookup data column your '");
      msg.Append(this.lblMatchField.Text);
      msg.Append("' will compare against.");
      VALBERIOMsgBox.ShowInfo(msg.ToString(), this.lblSearchColumn.Text, false);
    }
    #endregion

    #region -- Resize Data Grid --

    private void CntrlLookupView_SizeChanged(object sender, EventArgs e)
    {
      // Resizing passes -2, which leaves the row message and column mode as they were.
      ResizeDataGrid();
    }
    private void ResizeDataGrid()
    {
      ResizeDataGrid(-2);
    }
    /// <summary>
    /// The Tag holds the space that must stay free around the grid. With the designer sizes 868x385
    /// and 725x136 that is 143x249, so the grid grows to at most 725 wide and 136 high. Its width
    /// is the sum of the visible column widths plus 3, and its height is the row heights plus the
    /// header plus 2.
    /// </summary>
    private void ResizeDataGrid(int totalRows)
    {
      if (this.dataGridView1.Visible)
      {
        var givenSize = (Size)this.dataGridView1.Tag;
        var newSize = this.dataGridView1.Size;

        // Width Calc
        int width = this.dataGridView1.Columns.Cast<DataGridViewColumn>().Sum(x => x.Visible ? x.Width : 0) + 3;
        if (-2 != totalRows)
        {
          int rows = this.dataGridView1.Rows.Count;
          StringBuilder sb = new StringBuilder();
          // For example, 100 loaded rows of 2500 give "Top 100 of 2500 rows shown".
          if (totalRows > rows)
            sb.Append("Top ");
          sb.Append(rows).Append(" of ").Append(totalRows).Append(" rows shown");
          this.lbl_DataGridMsg.Text = sb.ToString();

          // When the content is no wider than the minimum width, Fill stretches the columns, and
          // the AllCells width branch below is then skipped.
          if (width <= this.dataGridView1.MinimumSize.Width)
            this.dataGridView1.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        }
        
        if (this.dataGridView1.AutoSizeColumnsMode == DataGridViewAutoSizeColumnsMode.AllCells)
        {
          // For example, with a control width of 868 and content 900 wide, 868-900 is below 143,
          // so the width is capped at 725; content 600 wide keeps 600.
          if (this.Width - width < givenSize.Width)
            newSize.Width = this.Width - givenSize.Width;
          else
            newSize.Width = width;
        }

        // Height Calc
        int height = this.dataGridView1.Rows.Cast<DataGridViewRow>().Sum(x => x.Height) 
             + this.dataGridView1.ColumnHeadersHeight + 2;

        // The same cap applies to height: with the designer height of 385, the grid height is
        // limited to 385-249 = 136.
        if (this.Height - height < givenSize.Height)
          newSize.Height = this.Height - givenSize.Height;
        else
          newSize.Height = height;

        this.dataGridView1.Size = newSize;
      }
    }
    #endregion
  }
}
