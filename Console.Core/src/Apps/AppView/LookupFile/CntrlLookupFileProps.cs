/*
 * Edits and imports the current app's lookup file from a panel shown in the animated container.
 * _Show builds a single instance, and Close collapses the container and clears that instance so a
 * later _Show can build a new one. The constructor fills the controls from the linked lookup, and
 * Browse refills them from the chosen file through SetFileType. Import builds a LookupFileEx from
 * the controls and hands it to LookupFileSync, whose callback EndImport re-enables the panel and
 * reports the result. Delete clears lookup-based defaults from the app's fields before removing
 * the app's lookup files.
 */
using Console.Common;
using Console.Core.Database2;
using Console.Core.Sync.SubControls;
using Console.Core.Sync.SyncOps;
using Console.Model;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Console.Core.Apps.AppView.LookupFile
{
  /// <summary>
  /// Lookup Settings panel, shown in the animated container: picks the CSV/TXT or Excel file, its
  /// delimiter or worksheet and the header and quote rules, then imports it into the app's SQLite
  /// lookup file. Delete unlinks the lookup file from the app.
  /// </summary>
  internal class CntrlLookupFileProps : UserControl
  {
    /// <summary>
    /// Set by _Show and cleared by Close; while it is non-null a panel is open.
    /// </summary>
    private static CntrlLookupFileProps Instance = null;

    /// <summary>
    /// One panel at a time; while it is open further calls are ignored.
    /// </summary>
    internal static void _Show(LookupFileEx current)
    {
      if (Instance == null)
      {
        Instance = new CntrlLookupFileProps(current);
        CntrlAnimatedContainer.Instance.Expand(Instance);
        Instance.Focus();
      }
    }

    // Display text and delimiter of the offered delimiters; any other single character may be typed.
    private static readonly string[][] DELIMITERS = {
      new[] { "Comma ( , )", "," }, new[] { "Tab", "\t" }, new[] { "Semicolon ( ; )", ";" }, new[] { "Pipe ( | )", "|" } };

    /// <summary>
    /// The lookup linked when the panel opened, or null. It is only read here; Import works on a
    /// copy of it.
    /// </summary>
    private readonly LookupFileEx m_current;
    private TextBox tbxFile;
    private Label lblDelimiter;
    private ComboBox cmbDelimiter;
    private CheckBox chkHeader, chkQuotes;

    private CntrlLookupFileProps(LookupFileEx current)
    {
      m_current = current;
      InitializeComponent();
      // With no linked lookup the header box starts checked and the quote box unchecked; with one,
      // each box mirrors its flag.
      chkHeader.Checked = current == null || current.FlagsExist(LookupFlags.Header_Equals_1st_Row);
      chkQuotes.Checked = current != null && current.FlagsExist(LookupFlags.IllegalLeftQuote);
      // No file is passed, so SetFileType shows the stored delimiter or worksheet name without
      // opening a file; a new lookup starts as CSV with a comma.
      SetFileType(current != null ? current.Type : LookupType.CSV, null, current != null ? current.Delimiter : ",");
    }

    /// <summary>
    /// Returns the button so callers can adjust it: Browse shrinks its height to 34, and Delete is
    /// disabled when no lookup is linked.
    /// </summary>
    private Button AddButton(string text, int x, int y, int w, EventHandler click)
    {
      var b = new Button() { Text = text, Location = new Point(x, y), Size = new Size(w, 58), BackColor = Color.Gray,
        ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = new Font("Microsoft Sans Serif", 14.25F) };
      b.FlatAppearance.BorderColor = Color.Black;
      b.Click += click;
      Controls.Add(b);
      return b;
    }

    private void InitializeComponent()
    {
      var font = new Font("Microsoft Sans Serif", 12F);
      this.SuspendLayout();
      this.AutoScaleMode = AutoScaleMode.Inherit;
      this.BackColor = Color.WhiteSmoke;
      this.Name = "CntrlLookupFileProps";
      this.Size = new Size(702, 428);
      this.Font = font;
      Controls.Add(new Label() { Text = "Lookup Settings", Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold),
        Location = new Point(135, 16), Size = new Size(430, 35), TextAlign = ContentAlignment.TopCenter });
      string orig = m_current != null ? "Current file: " + m_current.OrigFileName : "No lookup file linked.";
      Controls.Add(new Label() { Text = orig, Location = new Point(40, 60), Size = new Size(620, 24) });
      Controls.Add(new Label() { Text = "File (CSV, TXT, XLS, XLSX):", Location = new Point(40, 95), AutoSize = true });
      tbxFile = new TextBox() { Location = new Point(40, 122), Size = new Size(500, 26), ReadOnly = true, BackColor = Color.White };
      Controls.Add(tbxFile);
      AddButton("Browse...", 550, 116, 112, btnBrowse_Click).Height = 34;
      lblDelimiter = new Label() { Location = new Point(40, 165), AutoSize = true };
      Controls.Add(lblDelimiter);
      cmbDelimiter = new ComboBox() { Location = new Point(40, 192), Size = new Size(300, 28), BackColor = Color.White };
      Controls.Add(cmbDelimiter);
      chkHeader = new CheckBox() { Text = "First row holds the column names", Location = new Point(40, 238), Size = new Size(600, 26) };
      chkQuotes = new CheckBox() { Location = new Point(40, 272), Size = new Size(640, 26) };
      Controls.Add(chkHeader);
      Controls.Add(chkQuotes);
      AddButton("Import", 150, 354, 113, btnImport_Click);
      AddButton("Delete", 294, 354, 113, btnDelete_Click).Enabled = m_current != null;
      AddButton("Cancel", 438, 354, 113, (s, e) => Close());
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Only the extension decides: ".XLSX" or ".xls" gives XLS, and anything else, including ".txt"
    /// or no extension, is read as CSV.
    /// </summary>
    private static LookupType TypeOf(string file)
    {
      string ext = Path.GetExtension(file).ToLowerInvariant();
      return (ext == ".xls" || ext == ".xlsx") ? LookupType.XLS : LookupType.CSV;
    }

    /// <summary>
    /// Delimited files choose a delimiter; Excel files choose a worksheet, read from the file.
    /// </summary>
    private void SetFileType(LookupType type, string file, string selected)
    {
      // One combo box serves both modes, so its items and typed text are cleared before it is
      // refilled.
      cmbDelimiter.Items.Clear();
      cmbDelimiter.Text = "";
      if (type == LookupType.XLS)
      {
        lblDelimiter.Text = "Worksheet:";
        chkQuotes.Text = "Import cell text as shown (keeps formatting such as leading zeros)";
        cmbDelimiter.DropDownStyle = ComboBoxStyle.DropDownList;
        if (file != null)
        {
          try
          {
            // Sheet names are read only once a file has been picked. A read error is shown and
            // leaves the list empty, so no worksheet gets selected.
            using (var excel = new ExcelHandler2())
              cmbDelimiter.Items.AddRange(excel.GetSheetNames(file));
          }
          catch (Exception ex)
          {
            VALBERIOMsgBox.ShowError(ex.Message + (ex.InnerException != null ? "\r\n" + ex.InnerException.Message : ""), "Lookup File", false);
          }
          // A stored sheet name that the new file lacks gives IndexOf -1, which Math.Max turns
          // into the first sheet.
          if (cmbDelimiter.Items.Count > 0)
            cmbDelimiter.SelectedIndex = selected == null ? 0 : Math.Max(0, cmbDelimiter.Items.IndexOf(selected));
        }
        else if (!string.IsNullOrEmpty(selected))
        {
          // With no file to read, the stored worksheet name is shown as the only item.
          cmbDelimiter.Items.Add(selected);
          cmbDelimiter.SelectedIndex = 0;
        }
      }
      else
      {
        lblDelimiter.Text = "Delimiter:";
        chkQuotes.Text = "Fields may be in double quotes (RFC 4180)";
        cmbDelimiter.DropDownStyle = ComboBoxStyle.DropDown;
        // Stays 0, the comma, unless selected matches an offered delimiter.
        int index = 0;
        for (int i = 0; i < DELIMITERS.Length; i++)
        {
          cmbDelimiter.Items.Add(DELIMITERS[i][0]);
          if (DELIMITERS[i][1] == selected)
            index = i;
        }
        // A stored delimiter that is not offered, e.g. ':', is shown as typed text, but only
        // before a file is picked. After a pick, a ".txt" file selects Tab, and any other file
        // selects the matching entry or the comma.
        if (file == null && !string.IsNullOrEmpty(selected) && Array.TrueForAll(DELIMITERS, d => d[1] != selected))
          cmbDelimiter.Text = selected;
        else
          cmbDelimiter.SelectedIndex = file != null && Path.GetExtension(file).ToLowerInvariant() == ".txt" ? 1 : index;
      }
    }

    /// <summary>
    /// The chosen delimiter, or the worksheet name for Excel files; null when none is given.
    /// </summary>
    private string GetDelimiter(LookupType type)
    {
      if (type == LookupType.XLS)
        return cmbDelimiter.SelectedItem as string;
      // The text is compared with the display texts. "Semicolon ( ; )" gives index 2 and returns
      // ";". A typed ":" matches none and is returned because it is one character, while "::" or
      // empty text gives null.
      int i = cmbDelimiter.Items.IndexOf(cmbDelimiter.Text);
      if (i >= 0)
        return DELIMITERS[i][1];
      return cmbDelimiter.Text.Length == 1 ? cmbDelimiter.Text : null;
    }

    private void btnBrowse_Click(object sender, EventArgs e)
    {
      using (var dlg = new OpenFileDialog())
      {
        dlg.Title = "Select Lookup File";
        dlg.Filter = "Lookup files (*.csv;*.txt;*.xls;*.xlsx)|*.csv;*.txt;*.xls;*.xlsx|All files (*.*)|*.*";
        if (dlg.ShowDialog(this) != DialogResult.OK)
          return;
        tbxFile.Text = dlg.FileName;
        // The current lookup's delimiter or sheet name is offered as the choice to keep.
        SetFileType(TypeOf(dlg.FileName), dlg.FileName, m_current != null ? m_current.Delimiter : null);
      }
    }

    private void btnImport_Click(object sender, EventArgs e)
    {
      string file = tbxFile.Text;
      // An empty box, as before any Browse, also fails File.Exists.
      if (!File.Exists(file))
      {
        VALBERIOMsgBox.ShowWarning("Select the file to import.", "Lookup File", false);
        return;
      }
      LookupType type = TypeOf(file);
      string delimiter = GetDelimiter(type);
      if (string.IsNullOrEmpty(delimiter))
      {
        VALBERIOMsgBox.ShowWarning(type == LookupType.XLS ? "Select the worksheet to import." : "Select or type a one-character delimiter.", "Lookup File", false);
        return;
      }

      AppInfo app = Manager.CurrentAppInfo;
      // A copy keeps the current columns, so the import can tell when they change.
      LookupFileEx lookup = m_current != null ? m_current.DeepCopy(app) : new LookupFileEx(app);
      lookup.Type = type;
      lookup.Delimiter = delimiter;
      // Flags come from the two boxes alone: both checked gives Header_Equals_1st_Row |
      // IllegalLeftQuote, and neither gives None.
      lookup.Flags = (chkHeader.Checked ? LookupFlags.Header_Equals_1st_Row : LookupFlags.None)
                   | (chkQuotes.Checked ? LookupFlags.IllegalLeftQuote : LookupFlags.None);
      lookup.OrigFileName = Path.GetFileName(file);
      // The picked file's folder and name are recorded on the lookup as its update source.
      lookup.UpdatePath = Path.GetDirectoryName(file);
      lookup.UpdateFileName = Path.GetFileName(file);
      lookup.ResolveRealFileName(app.AppName);

      // The panel stays disabled until LookupFileSync calls EndImport, so Import and Delete cannot
      // be pressed again meanwhile.
      this.Enabled = false;
      LookupFileSync.BeginNewImport(lookup, x => EndImport((LookupFileSync)x, lookup));
    }

    private void EndImport(LookupFileSync sync, LookupFileEx lookup)
    {
      DC.EnableControls(true, null);
      this.Enabled = true;
      if (sync.LastErrorMsg != null)
      {
        // An empty message is a user cancel.
        TaskReport.Done(sync.LastErrorMsg.Length > 0 ? "Import failed: " + sync.LastErrorMsg : "Import canceled.");
        return;
      }
      // On success the panel closes before the lookup view is refreshed with the imported lookup.
      TaskReport.Done("Imported '" + lookup.OrigFileName + "'.");
      Close();
      CntrlLookupView._UpdateLookupInfo(lookup);
    }

    private void btnDelete_Click(object sender, EventArgs e)
    {
      // Reached only with a linked lookup, because Delete is disabled otherwise. The dialog's
      // default button is Cancel.
      if (VALBERIOMsgBox.Show("Remove the lookup file '" + m_current.OrigFileName + "' from this app?", "Delete Lookup File",
        MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2, false) != DialogResult.OK)
        return;
      AppInfo app = Manager.CurrentAppInfo;
      // Fields that name the file's columns lose their lookup settings.
      foreach (FieldInfo f in app.Fields7)
      {
        if (f.DefaultValType == DefaultValType.LookupKeyField || f.DefaultValType == DefaultValType.EditLookupFileData)
        {
          f.DefaultValType = DefaultValType.None;
          f.DefaultValue = "";
        }
      }
      // Removes every lookup file of the app, not just m_current; the view is then refreshed with
      // no lookup.
      app.RemoveAllLookupFiles();
      Close();
      CntrlLookupView._UpdateLookupInfo(null);
    }

    /// <summary>
    /// UserControl has no Close of its own; this one serves Cancel, a successful import and Delete.
    /// </summary>
    private void Close()
    {
      CntrlAnimatedContainer.Instance.Collapse();
      // Clearing Instance lets the next _Show create a new panel.
      Instance = null;
    }
  }
}
