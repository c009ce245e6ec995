/*
 * A screen view with settable home-button and end-process callbacks.
 */
using System;

namespace Console.Common.DashUI
{
    public interface IJourneysUpdateView : IAppView
    {
        Action HomeButtonUp { get; set; }
        Action EndProcess { get; set; }
    }

}
