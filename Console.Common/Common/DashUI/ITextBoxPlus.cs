/*
 * A focusable text field with default value, length, multiline, read-only and selection settings.
 * It has a linked picture box, locking and enabling, and a per-key callback that receives the box
 * and the character.
 */
using System;

namespace Console.Common.DashUI
{
    public interface ITextBoxPlus : IFocusField
    {
        string DefaultValue { get; set; }
        int MaxLength { get; set; }
        bool Multiline { get; set; }
        IPictureBoxPlus PbxIndex { get; set; }
        bool ReadOnly { get; set; }
        int SelectionLength { get; set; }
        int SelectionStart { get; set; }
        Func<ITextBoxPlus, char, bool> KeyPressAct { get; set; }

        void Enable(bool enable);
        bool LockField(bool lockField);
        void SelectAll();
    }
}
