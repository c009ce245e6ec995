/*
 * A file-selection screen with the same buttons, list box, entered text, states and barcode input
 * as IDataFileSelect. It adds MoveListBoxIndex, which takes a direction flag, and has no PressBtn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Console.Common.DashUI
{
    public interface IJourneysFileSelect: IAppView
    {
        Action VALBERIOBtn1Up { get; set; }
        Action VALBERIOBtn2Up { get; set; }
        Action VALBERIOBtn3Up { get; set; }
        string EnteredText { get; set; }

         void CreateListBox(List<string> files, Color select);
         void MoveListBoxIndex(bool down);
        ArrayList GetItems();
        int GetSelectedIndex();
        void Init(string friendlyName, Color RGBMain, Color select);
        void SetFiles(List<string> files);
        void SetState(FileSelectState state, string titleTxt, string btnTxt1, string btnTxt2, string btnTxt3);
        void SetBarcode(string txt);
    }
}
