/*
 * Adapts a dashboard app to the control base class by passing start, key and mouse events to the
 * shared Logic and Delay helpers. Creating the view and opening the database add no behaviour of
 * their own.
 */
using Console.Common.Common;
using Console.Common.DashUI;
using Console.Model;

namespace Console.Common.Dashboard
{
    public class AppLogic : AppControlAbs
    {
        public AppLogic(AppInfo info) : base(info, true) { }

        protected override IAppView GetNewViewInstance()
        {
            // The 'as' cast returns null if the created object does not implement IAppView.
            return CntlHelp.CreateView(typeof(IAppView)) as IAppView;
        }

        public override bool OnStart()
        {
            if (Logic.AutoStart(App)) return true;
            return false;
        }

        protected override void OnViewCreated() { }

        public override void OnKeyUpPreview(int k)
        {
            // Only codes 38 and 40 are acted on. Any other key-up code has no effect.
            switch (k)
            {
                case 38:
                    Logic.UpPressed();
                    break;
                case 40:
                    Logic.DownPressed();
                    break;
            }
        }

        public override void DBOpen(string dataSource, AppInfo app, bool append) { }

        public override void OnKeyPressPreview(char c)
        {
            Logic.KeyPressPreview(c);
        }

        public override void OnMouseMove()
        {
            // Moving the mouse resets any nonzero Delay.Btn to zero. If it is already zero, the
            // method returns without writing.
            if (Delay.Btn == 0) return;
            Delay.Btn = 0;
        }
    }
}
