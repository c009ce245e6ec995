/*
 * Button images for the sync, server and network screens, each kept in a static read-only field.
 * The fields are loaded from the project's resources the first time the class is used. Names pair
 * an _UP and a _DOWN image for each button. Because every caller gets the same Image instance,
 * disposing one disposes it for every user.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Console.Model;
using Console.Common;
using Console.Controls;

namespace Console.Core.Sync.Tools
{
    internal static class Images
    {
        public static readonly Image SYNC_REFRESH_UP = Properties.Resources.refresh;
        public static readonly Image SYNC_REFRESH_DOWN = Properties.Resources.refresh_down;
        public static readonly Image SYNC_CLEAR_UP = Properties.Resources.clear;
        public static readonly Image SYNC_CLEAR_DOWN = Properties.Resources.clear_down;
        public static readonly Image SYNC_FETCH_UP = Properties.Resources.fetch;
        public static readonly Image SYNC_FETCH_DOWN = Properties.Resources.fetch_down;
        public static readonly Image SVR_ON_UP = Properties.Resources.svrOnUp;
        public static readonly Image SVR_ON_DOWN = Properties.Resources.svrOnDown;
        public static readonly Image SVR_OFF_UP = Properties.Resources.svrOffUp;
        public static readonly Image SVR_OFF_DOWN = Properties.Resources.svrOffDown;
        /// <summary>
        /// The NET_ fields take the appPal resources: the delete pair for NET_DELETE and the copy
        /// pair for NET_CLEAR.
        /// </summary>
        public static readonly Image NET_DELETE_UP = Properties.Resources.appPal_delete_app_up;
        public static readonly Image NET_DELETE_DOWN = Properties.Resources.appPal_delete_app_down;
        public static readonly Image NET_CLEAR_UP = Properties.Resources.appPal_copy_app_up;
        public static readonly Image NET_CLEAR_DOWN = Properties.Resources.appPal_copy_app_down;
    }
}
