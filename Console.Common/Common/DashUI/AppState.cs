/*
 * Three application modes, held in a byte and numbered 1 to 3.
 */
using System;

namespace Console.Common.DashUI
{
    public enum AppState : byte { Edit = 1, View = 2, Standard = 3 }
}
