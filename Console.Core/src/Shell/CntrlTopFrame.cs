using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Console.Core.Sync.Tools;

namespace Console.Core
{
    internal delegate void LabelClickedHandler(string text, ref bool ignoreClick);

    /// <summary>
    /// The names of the main views across the top of the window. A click asks LabelClicked
    /// whether the view may change; if so, the marker slides under the clicked name.
    /// </summary>
    internal class CntrlTopFrame : UserControl
    {
        public event LabelClickedHandler LabelClicked;

        /// <summary>
        /// While set (during the pane animation), clicks do nothing.
        /// </summary>
        public bool IgnoreClick { get; set; }

        private readonly Panel _marker = new Panel { BackColor = Color.White, Height = 4 };

        public void Init(List<string> modes)
        {
            BackColor = Color.DimGray;
            int left = 20;
            foreach (var mode in modes)
            {
                var lbl = new Label
                {
                    Text = mode,
                    Font = new Font("Microsoft Sans Serif", 14F),
                    ForeColor = Color.White,
                    TextAlign = ContentAlignment.MiddleCenter,
                    Bounds = new Rectangle(left, 8, 110, 34)
                };
                lbl.Click += (s, e) => Label_Click(lbl);
                Controls.Add(lbl);
                left += lbl.Width + 6;
            }
            _marker.Bounds = new Rectangle(20, 42, 110, 4);
            Controls.Add(_marker);
        }

        private void Label_Click(Label lbl)
        {
            if (IgnoreClick || LabelClicked == null)
                return;
            bool ignore = false;
            LabelClicked(lbl.Text, ref ignore);
            if (ignore)
                return;
            var type = lbl.Left < _marker.Left ? AnimateType.MoveLeft : AnimateType.MoveRight;
            GHelp.Animate(_marker, type, lbl.Left, 20, 0, 0, null);
        }
    }
}
