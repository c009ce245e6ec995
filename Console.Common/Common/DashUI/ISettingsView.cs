/*
 * A settings screen set up from a version string, home text and a button list. GetNewBtn makes a
 * button from a number, a caption and a size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Console.Common.DashUI
{
    public interface ISettingsView : IAppView
    {
        Action HomeButtonUp { get; set; }
        Action EndProcess { get; set; }
        void Init(string version, string homeText, List<ISettingsBtn> buttonList);
        ISettingsBtn GetNewBtn(uint i, string txt, Size size);
    }
}
