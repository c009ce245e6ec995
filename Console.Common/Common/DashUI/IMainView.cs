/*
 * The main window contract. It shows the view passed to SetView, forwards key presses and key-ups
 * to settable callbacks, manages a splash image and exposes UI-thread marshaling.
 */
using System;

namespace Console.Common.DashUI
{
    public interface IMainView
    {
        string Text { get; set; }
        Action<char> KeyPressAct {get; set;}
        Action<int> KeyUpAct {get; set;}

        bool InvokeRequired { get; }

        IAsyncResult BeginInvoke(Delegate method);
        void Destroy();
        void DisposeSplash();
        void SetSplash(string filename);
        void SetView(IAppView v);
    }
}
