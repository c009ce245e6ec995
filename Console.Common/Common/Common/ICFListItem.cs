/*
 * A checkable list entry that carries display text and a tag.
 */
using System;

namespace Console.Common.Common
{
    public interface ICFListItem
    {
        bool Checked { get; set; }
        object Tag { get; set; }
        string Text { get; set; } // Display Text
    }
}
