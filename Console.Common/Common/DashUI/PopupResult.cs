using System;

namespace Console.Common.DashUI
{
    /// <summary>
    /// What a popup returns: the item that was chosen and any typed text.
    /// </summary>
    public class PopupResult
    {
        /// <summary>
        /// if negative 1, user clicked 'CANCEL'
        /// </summary>
        public int SelectedIndex;
        /// <summary>
        /// if UserInput.Length == 0, user did not provide input other
        /// than selecting an item from the drop down list.
        /// </summary>
        public string UserInput;
    }
}
