/*
 * Provides a fixed table of named opaque blue and gray shades and two ways to read it as color
 * arrays.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace EvneNo.Console
{
    // http://ux.stackexchange.com/questions/3402/efficiently-communicating-risk-with-colors/3404#3404
    public static class MelvizaColorPalette
    {
        /// <summary>
        /// There are twenty colors, Blue1 to Blue12 and Gray1 to Gray8, listed out of numeric
        /// order. The grays drop by 20 per step from 234 in Gray1 to 94 in Gray8. The blues run
        /// from Blue1 (219, 229, 241) to Blue12 (15, 37, 63).
        /// </summary>
        static Dictionary<string, Color> CreateColors ()
        {
            const int alpha = 255;

            return new Dictionary<string, Color>
            {
                {"Blue5", Color.FromArgb (alpha, 141, 180, 227) },
                {"Blue7", Color.FromArgb (alpha, 79, 129, 189) },
                {"Blue3", Color.FromArgb (alpha, 184, 204, 228) },
                {"Gray5", Color.FromArgb (alpha, 154, 154, 154) },
                {"Blue8", Color.FromArgb (alpha, 55, 96, 145) },
                {"Gray4", Color.FromArgb (alpha, 174, 174, 174) },
                {"Blue9", Color.FromArgb (alpha, 31, 73, 125) },
                {"Blue4", Color.FromArgb (alpha, 149, 179, 215) },
                {"Gray7", Color.FromArgb (alpha, 114, 114, 114) },
                {"Gray2", Color.FromArgb (alpha, 214, 214, 214) },
                {"Blue10", Color.FromArgb (alpha, 37, 64, 97) },
                {"Blue2", Color.FromArgb (alpha, 197, 217, 241) },
                {"Gray3", Color.FromArgb (alpha, 194, 194, 194) },
                {"Gray6", Color.FromArgb (alpha, 134, 134, 134) },
                {"Blue11", Color.FromArgb (alpha, 23, 55, 93) },
                {"Blue1", Color.FromArgb (alpha, 219, 229, 241) },
                {"Gray1", Color.FromArgb (alpha, 234, 234, 234) },
                {"Blue6", Color.FromArgb (alpha, 83, 142, 213) },
                {"Gray8", Color.FromArgb (alpha, 94, 94, 94) },
                {"Blue12", Color.FromArgb (alpha, 15, 37, 63) },
            };
        }

        /// <summary>
        /// Built once, when the class is first initialized.
        /// </summary>
        public static readonly Dictionary<string, Color> Colors = CreateColors();

        /// <summary>
        /// The array follows the dictionary's enumeration order, not an order sorted by name or
        /// shade.
        /// </summary>
        public static Color[] GetAsArray ()
        {
            return Colors.Values.ToArray();
        }

        /// <summary>
        /// These five names are looked up in Colors in this order; a name missing from the table
        /// would make GetLineChartColors throw KeyNotFoundException.
        /// </summary>
        static readonly string[] lineChartColors = {"Blue3", "Blue12", "Blue7", "Blue4", "Gray7"};

        public static Color[] GetLineChartColors ()
        {
            return lineChartColors.Select (n => Colors[n]).ToArray();
        }
    }
}
