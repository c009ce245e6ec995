using Console.Core.Apps.AppView.DisplayField;
using Console.Model;

namespace Console.Core.Apps
{
    internal static class AppHelp
    {
        /// <summary>
        /// A standard app with one text field captured under its own name; Manager.CreateNewApp
        /// gives it its order and a unique name.
        /// </summary>
        public static AppInfo CreateNewApp()
        {
            var app = new AppInfo();
            app.FriendlyName = "New App";
            app.AppType = AppType.Standard;

            var field = new FieldInfo(app);
            CntrlTextBoxProps.InitField(field);
            field.DisplayName = DFHelper.INPUT_FIELD_DEFAULT_NAME + "1";
            field.CaptureName = field.DisplayName;
            field.CaptureOrder = 1;
            field.DisplayOrder = 1;
            app.AddField(field);

            return app;
        }
    }
}
