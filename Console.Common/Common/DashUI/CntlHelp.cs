/*
 * Helpers cast interface-typed or plain objects to WinForms Control or Form so callers can nest
 * controls, walk the control tree, start or end the message loop, and build views.
 */
using Console.Common.Common;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Console.Common.DashUI
{
    public static class CntlHelp
    {
        public static void Add(object parent, object child)
        {
            // Both casts use as, so a parent that is not a Control throws NullReferenceException
            // when its Controls collection is read.
            Control control = (parent as Control);
            Control childCntl = (child as Control);
            control.Controls.Add(childCntl);
        }

        public static List<IControl> GetIControls(IControl control)
        {
            var ret = new List<IControl>();
            var cntl = (control as Control);
            // Only direct children are scanned, and any child not implementing IControl is
            // skipped.
            foreach (var cntl2 in cntl.Controls)
            {
                var ctrl = (cntl2 as IControl);
                if (ctrl != null)
                    ret.Add(ctrl);
            }
            return ret;
        }

        public static IControl GetParent(IControl child)
        {
            // Gives null when the parent is not an IControl.
            return (child as Control).Parent as IControl;
        }

        public static void AppRun(object form)
        {
            var frm = form as Form;
            // An argument that is not a Form is ignored; otherwise Run blocks until that form
            // closes.
            if (frm != null)
                Application.Run(frm);
        }

        public static void Exit()
        {
            Application.Exit();
        }

        public static void HideCursor()
        {
            Cursor.Hide ();
        }

        public static object CreateView(Type type)
        {
            // IAppView is the only supported type, and any other type throws.
            if (type == typeof(IAppView))
            {
                return new VALBERIOApp();
            }
            throw new Exception("CreateView - '" + type.ToString() + "' not found");
        }
    }
}
