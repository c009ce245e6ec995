/*
 * A button contract that raises Pressed and Released and can be driven through BtnDown and BtnUp.
 * In CountMode it shows a count set through the SetCountData overloads and drawn by DrawCount.
 */
using System;
using System.Drawing;

namespace Console.Common.DashUI
{
    public interface IAMLButton : Console.Common.Common.IControl, IDisposable
    {
        bool CountMode { get; set; }

        event EventHandler Pressed;
        event EventHandler Released;

        void BtnDown();
        void BtnUp();
        void DrawCount(); 
        void SetBtnColors(Color backColor, Color foreColor, Color selectColor);
        void SetCountData(int total);
        void SetCountData(string total);
        void SetCountData(string current, int total);
    }
}
