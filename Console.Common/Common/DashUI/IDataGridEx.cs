/*
 * A data grid over an object DataSource. Rows are added from a list of capture fields keyed by an
 * int row id, and the selected row is updated the same way. The selection can be moved, set, read
 * by column index or deleted. Init takes a parent control, a selection color, the data and a
 * per-character reload callback, and UpdateRecordCount is a settable callback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Console.Common.Common;

namespace Console.Common.DashUI
{
    public interface IDataGridEx : Console.Common.Common.IControl, IDisposable
    {
        int CurrentRowIndex { get; set; }
        bool IsRowSelected { get; }
        object DataSource { get; set; }
        int PrevKeyDownIndex { get; set; }
        Color BackgroundColor { get; set; }
        bool RowHeadersVisible { get; set; }

        event EventHandler CurrentCellChanged;

        Action UpdateRecordCount { get; set; }

        void AddRow(int rowid, List<ICaptureField> values);
        void DeleteSelectedRow();
        void UpdateSelectedRow(List<ICaptureField> values);
        void AutosizeGridColumns();
        void DataGridExpand(bool expand);
        void DataGridFocus();
        void DataGridRowDeselect();
        void SetFirstSelected();
        void DataGridRowSelect();
        string GetSelectedRowValue(int columnIndex);
        void HideGrid();
        void Init(IControl parent,  Color select, object data, Func<char, bool> reloadDT);
        void MoveToAndSelectFirstRow();
        void MoveToAndSelectLastRow();
        void Select(int row);
    }
}
