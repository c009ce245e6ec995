using System.Drawing;
using System.IO;

namespace Console.Core.Properties
{
    /// <summary>
    /// The program's images, as blank placeholders of the size their controls show them at. Each
    /// read gives a new object, as a resource manager does.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap appPal_new_suite_app_up { get { return new Bitmap(140, 57); } }
        internal static Bitmap appPal_new_suite_app_down { get { return new Bitmap(140, 57); } }
        internal static Bitmap appPal_open_suite_up { get { return new Bitmap(140, 57); } }
        internal static Bitmap appPal_open_suite_down { get { return new Bitmap(140, 57); } }
        internal static Bitmap appPal_save_suite_up { get { return new Bitmap(140, 57); } }
        internal static Bitmap appPal_save_suite_down { get { return new Bitmap(140, 57); } }
        internal static Bitmap appPal_save_suite_as_up { get { return new Bitmap(140, 57); } }
        internal static Bitmap appPal_save_suite_as_down { get { return new Bitmap(140, 57); } }
        internal static Bitmap appPal_copy_app_up { get { return new Bitmap(140, 57); } }
        internal static Bitmap appPal_copy_app_down { get { return new Bitmap(140, 57); } }
        internal static Bitmap appPal_copy_app_to_up { get { return new Bitmap(140, 57); } }
        internal static Bitmap appPal_copy_app_to_down { get { return new Bitmap(140, 57); } }
        internal static Bitmap appPal_delete_app_up { get { return new Bitmap(140, 57); } }
        internal static Bitmap appPal_delete_app_down { get { return new Bitmap(140, 57); } }
        internal static Bitmap appPal_send_to_device_full_up { get { return new Bitmap(140, 118); } }
        internal static Bitmap appPal_send_to_device_full_down { get { return new Bitmap(140, 118); } }
        internal static Bitmap clear { get { return new Bitmap(140, 57); } }
        internal static Bitmap clear_down { get { return new Bitmap(140, 57); } }
        internal static Bitmap fetch { get { return new Bitmap(140, 118); } }
        internal static Bitmap fetch_down { get { return new Bitmap(140, 118); } }
        internal static Bitmap refresh { get { return new Bitmap(140, 57); } }
        internal static Bitmap refresh_down { get { return new Bitmap(140, 57); } }
        internal static Bitmap svrOnUp { get { return new Bitmap(140, 118); } }
        internal static Bitmap svrOnDown { get { return new Bitmap(140, 118); } }
        internal static Bitmap svrOffUp { get { return new Bitmap(140, 118); } }
        internal static Bitmap svrOffDown { get { return new Bitmap(140, 118); } }
        internal static Bitmap predefined_slider_menu { get { return new Bitmap(134, 77); } }
        internal static Bitmap predefined_slider_menu_down { get { return new Bitmap(134, 77); } }
        internal static Bitmap device_apps_slider_menu { get { return new Bitmap(134, 77); } }
        internal static Bitmap device_apps_slider_menu_down { get { return new Bitmap(134, 77); } }
        internal static Bitmap load_file_slider_menu { get { return new Bitmap(134, 77); } }
        internal static Bitmap load_file_slider_menu_down { get { return new Bitmap(134, 77); } }
        internal static Bitmap close_slider_menu { get { return new Bitmap(33, 77); } }
        internal static Bitmap close_slider_menu_down { get { return new Bitmap(33, 77); } }
        internal static Bitmap slider_expand_just_arrow_174x73 { get { return new Bitmap(174, 73); } }
        internal static Bitmap slider_expand_just_arrow_down_174x73 { get { return new Bitmap(174, 73); } }
        internal static Bitmap gear_small { get { return new Bitmap(24, 24); } }
        internal static Bitmap help { get { return new Bitmap(16, 16); } }
        internal static Bitmap lookup_link { get { return new Bitmap(72, 22); } }
        internal static Bitmap tabCntrl_lock { get { return new Bitmap(16, 16); } }
        internal static Bitmap Settings { get { return new Bitmap(240, 68); } }
        internal static Bitmap default_bottom { get { return new Bitmap(240, 68); } }
        internal static Bitmap valberio_logo { get { return new Bitmap(160, 60); } }
        internal static Bitmap VALBERIO_logo_about { get { return new Bitmap(300, 100); } }
        internal static Bitmap DCSuite_StatusBar { get { return new Bitmap(240, 20); } }
        internal static Icon dcsync { get { return BlankIcon(32); } }

        /// <summary>
        /// A blank 32-bit icon, written as an .ico stream.
        /// </summary>
        private static Icon BlankIcon(int s)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            int data = s * s * 4 + ((s + 31) / 32) * 4 * s;
            w.Write((short)0); w.Write((short)1); w.Write((short)1);
            w.Write((byte)s); w.Write((byte)s); w.Write((short)0); w.Write((short)1); w.Write((short)32); w.Write(40 + data); w.Write(22);
            w.Write(40); w.Write(s); w.Write(s * 2); w.Write((short)1); w.Write((short)32); w.Write(0); w.Write(data); w.Write(0L); w.Write(0L);
            w.Write(new byte[data]);
            ms.Position = 0;
            return new Icon(ms);
        }
    }
}
