/*
 * A file-selection screen with three soft buttons whose release callbacks are settable, a list box
 * of file names, entered text and barcode input. SetState moves between the FileSelectState steps
 * and supplies a title and three button captions for each step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Console.Common.DashUI
{
    public interface IDataFileSelect: IAppView
    {
        Action VALBERIOBtn1Up { get;  set; }
		Action VALBERIOBtn2Up { get;  set; }
		Action VALBERIOBtn3Up { get;  set; }

        string EnteredText { get; set; }

        void CreateListBox(List<string> files, Color select); 
        ArrayList GetItems();
        int GetSelectedIndex();
        void Init(string friendlyName, Color RGBMain, Color select);
        void PressBtn(int num);
        void SetFiles(List<string> files);
        void SetState(FileSelectState state, string titleTxt, string btnTxt1, string btnTxt2, string btnTxt3);
        void SetBarcode(string txt);
    }
    /// <summary>
    /// The steps of the file-selection flow, as passed to SetState.
    /// </summary>
    public enum FileSelectState { SelectName, AppendOrClear, EnterName, ConfirmClear, ConfirmDelete, FailedOpen }
}
