/*
 * A screen with a header, Home and OK callbacks, key and barcode input, and a Start that returns
 * bool.
 */
using System;
using Console.Common.Common;

namespace Console.Common.DashUI
{
    public interface IHeaderScreen: IAppView
    {
        string Header { get; set; }

        Action HomePressed { get; set; }
        Action OkPressed { get; set; }

        void HandleKey(char key); 
        void SetBarcode(string b);
        bool Start(); 
    }
}
