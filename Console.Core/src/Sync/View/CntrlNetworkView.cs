/*
 * Hosts a NetworkDeviceControl WPF view under the name "Network" next to a palette. Once the WPF
 * control is added, it is handed to DeviceListenerHelp.Init, and the finalizer calls
 * DeviceListenerHelp.Deinit.
 */
using Console.Controls;
using Console.Common;
using Console.Core.Sync.Network;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace Console.Core.Sync.View
{
  internal class CntrlNetworkView : CntrlWpfView
  {
    private IContainer components;

    public CntrlNetworkView()
    {
      this.InitializeComponent();
    }

    public CntrlNetworkView(CntrlPaletteBase palette)
      : base("Network", palette, () => new NetworkDeviceControl())
    {
      this.InitializeComponent();
    }

    ~CntrlNetworkView()
    {
        DeviceListenerHelp.Deinit();
    }

    public override void WpfAdded()
    {
      DeviceListenerHelp.Init(this._wpfControl as NetworkDeviceControl);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.SuspendLayout();
      this.AutoScaleMode = AutoScaleMode.Inherit;
      this.BackColor = Color.White;
      this.DoubleBuffered = true;
      this.ForeColor = Color.Black;
      this.Name = nameof (CntrlNetworkView);
      this.Size = new System.Drawing.Size(868, 410);
      this.ResumeLayout(false);
    }
  }
}
