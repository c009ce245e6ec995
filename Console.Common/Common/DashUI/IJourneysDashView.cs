/*
 * The same dashboard setup members as IDashView (tiles, page size, images, background color), but
 * extending only IAppView.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Console.Common.Common;

namespace Console.Common.DashUI
{
    public interface IJourneysDashView : IAppView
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
