/*
 * Builds fonts, colors and text-contrast choices for drawing. Font sizes are divided by a DPI
 * factor that is measured once from a throwaway control's Graphics and kept in _scale, so later
 * calls skip the measurement. Colors come from hex strings by two separate parsers, and
 * GetFontColor picks black or white text for a background.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Console.Common.Common
{
    public static class Draw
    {
        static float _scale = 0f;

        public static Font GetFont(float emSize, FontStyle style)
        {
            return Draw.GetFontNoRef(emSize, style);
        }
        public static Font GetFontNoRef(float emSize, FontStyle style)
        {
            // Zero means the factor has not been measured yet. For example, at 192 dpi the scale
            // is 2, so emSize 10 becomes 5.
            if(_scale == 0f)
            {
                using(Control dummy = new Control())
                {
                    using(Graphics g = dummy.CreateGraphics())
                    {
                        _scale = g.DpiX / 96f;
                    }
                }
            }
            return new Font("Tahoma", emSize/_scale, style);
        }

        public static Color GetColorFromHex(string hexValue)
        {
            // The value is taken as ARGB; a six-digit code has no alpha digits and is opaque.
            string hex = hexValue.Replace("#", "");
            // For example, "#FF0000" becomes "FFFF0000", which is opaque red. "80FF0000" is used
            // as it stands, with alpha 0x80.
            return Color.FromArgb(int.Parse(hex.Length == 6 ? "FF" + hex : hex, NumberStyles.HexNumber));
        }
        public static Color HexRgbToColor(string hexColor)
        {
            if(hexColor != null)
            {
                int hexValueLength = hexColor.Length;
                // Input that is null or shorter than six characters gives Transparent. Longer
                // input keeps only its last six digits, so "FF102030" becomes "102030", which is R
                // 16, G 32, B 48.
                if(hexValueLength > 5)
                {
                    // support for Alpha Hex code as well
                    if (hexValueLength > 6)
                    {
                        hexColor = hexColor.Substring(hexValueLength - 6, 6);
                    }

                    int red = Convert.ToByte(hexColor.Substring(0, 2), 16);
                    int green = Convert.ToByte(hexColor.Substring(2, 2), 16);
                    int blue = Convert.ToByte(hexColor.Substring(4, 2), 16);

                    return Draw.FromRgb(red, green, blue);
                }
            }
            return Color.Transparent;
        }
        public static Color GetFontColor(Color backColor)
        {
            double white = 160;
            double lime = 180;
            double yellow = 250;

            double g = backColor.G;

            // Because g is a double, the average is not truncated. For example, (200,200,200)
            // averages 200 > 160 with G 200 > 180, giving black. (0,255,0) is loud, giving black.
            // (0,200,0) averages about 67, giving white.
            bool pastel = ((backColor.R + g + backColor.B) / 3 > white && g > lime);
            bool loud = (g > yellow);

            return (pastel || loud) ? Color.Black : Color.White;
        }
        public static Color FromRgb(int r, int g, int b)
        {
            return Color.FromArgb(r, g, b);
        }
    }
}
