/*
 * Fills the combo box with the fields that can use lookup data and keeps them in m_fields, index
 * for index with the items, so GetSelectedField can map the selection back to a field.
 */
using Console.Model;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Console.Core.Apps.AppView.LookupFile
{
  /// <summary>
  /// Lists the app's fields that can be matched against lookup data, and selects the current match
  /// field.
  /// </summary>
  internal class MatchFieldBox : ComboBox
  {
    /// <summary>
    /// m_fields[i] is the field shown as item i; SetFields and ClearFields change both lists
    /// together.
    /// </summary>
    private readonly List<FieldInfo> m_fields = new List<FieldInfo>();

    public void SetFields(List<FieldInfo> fields)
    {
      ClearFields();
      FieldInfo match = null;
      foreach (FieldInfo f in fields)
      {
        if (f.AllowedInput == 0 || !f.CanUseLookupData())
          continue;
        m_fields.Add(f);
        this.Items.Add(string.IsNullOrEmpty(f.DisplayName) ? f.CaptureName : f.DisplayName);
        if (match == null && f.DefaultValType == DefaultValType.LookupMatch)
          match = f;
      }
      // If no listed field has LookupMatch, IndexOf(null) is -1 and nothing is selected; with two,
      // the first wins.
      this.SelectedIndex = m_fields.IndexOf(match);
    }

    public void ClearFields()
    {
      m_fields.Clear();
      this.Items.Clear();
    }

    public FieldInfo GetSelectedField()
    {
      int i = this.SelectedIndex;
      return (i >= 0 && i < m_fields.Count) ? m_fields[i] : null;
    }
  }
}
