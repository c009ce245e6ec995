/*
 * A settings button with an image, a Closing flag and a Pressed callback that takes an
 * ISettingsBtn.
 */
using System;

namespace Console.Common.DashUI
{
    public interface ISettingsBtn : Console.Common.Common.IControl
    {
        bool Closing { get; set; }
        Action<ISettingsBtn> Pressed { get; set; }

        void SetImage(object img);   
    }
}
