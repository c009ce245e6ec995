/*
 * The dashboard screen contract. SetupDashboardUI builds it from app tiles paged by
 * maxAppsPerPage, plus settings and logo image paths and a background color. Settings presses are
 * reported through the SettingsBtnPressed callback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Console.Common.Common;

namespace Console.Common.DashUI
{
    public interface IDashView : IAppView, Console.Common.Common.IControl, IDisposable
    {
        Action SettingsBtnPressed { get; set; }
        string SettingsName { get; set; }
        void SetSettingsImage(object img); 
        void SetupDashboardUI(List<IAppTile> btns,
            int maxAppsPerPage, 
            string settingsImagePath, 
            string logoImagePath, 
            Color backColor);
    }
}
