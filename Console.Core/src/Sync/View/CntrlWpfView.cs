using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Console.Common;

namespace Console.Core.Sync.View
{
  /// <summary>
  /// A sub view hosting one WPF element. Where WPF cannot load (Mono), the element is not made
  /// and the view opens empty; WpfAdded is then never called.
  /// </summary>
  internal class CntrlWpfView : CntrlSubTabView
  {
    protected object _wpfControl;

    public CntrlWpfView()
    {
    }

    public CntrlWpfView(string mode, CntrlPaletteBase palette, Func<object> wpfControl)
      : base(mode, palette)
    {
      try
      {
        this.AddWpf(wpfControl());
      }
      catch (Exception)
      {
        return;
      }
      this.WpfAdded();
    }

    public virtual void WpfAdded()
    {
    }

    private void AddWpf(object wpfControl)
    {
      ElementHost host = new ElementHost();
      host.Dock = DockStyle.Fill;
      host.Child = (UIElement) wpfControl;
      this.Controls.Add(host);
      this._wpfControl = wpfControl;
    }
  }
}
