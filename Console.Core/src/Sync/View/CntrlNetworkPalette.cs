/*
 * Provides the network sync palette, which shows the listener IP, port and save folder, writes
 * checkbox settings to DC.Cfg, and starts or stops the device listener through DeviceListenerHelp.
 * The constructor loads saved settings and stores the instance in a static field, so the static
 * _StartServer and _TestServer act on the most recent palette. StartListener(string) validates the
 * save path, IP and port, saves them, disables the app's controls and starts the listener.
 * StartListener(bool) maps the result onto the button image and caption, locks or unlocks the
 * other controls, and re-enables the app. The image buttons swap between up and down images on
 * mouse down and mouse up.
 */
using Console.Common;
using Console.Core.Sync.Network;
using Console.Core.Sync.Tools;
using Console.Model;
using Console.MessageForm;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Console.Core.Sync.View
{
  internal class CntrlNetworkPalette : CntrlPaletteBase
  {
    /// <summary>
    /// Most recently constructed palette; while it is null, _StartServer does nothing and
    /// _TestServer returns false.
    /// </summary>
    private static CntrlNetworkPalette _this;
    /// <summary>
    /// The caption doubles as the running state: the click handler compares it with this constant,
    /// so it must match the text set in StartListener(bool) and InitializeComponent. The leading
    /// line breaks move the caption down inside the 118-pixel-high button.
    /// </summary>
    private const string BTN_TXT_SVR_START = "\r\n\r\n\r\n\r\nStart Server";
    private const string BTN_TXT_SVR_STOP = "\r\n\r\n\r\n\r\nStop Server";
    private const string IP_DESC_DEFAULT = "Server IP Address";
    /// <summary>
    /// Suppresses the delete confirmation while the constructor loads saved values.
    /// cbx_AllowOverwrite_CheckedChanged does not check it, so loading that box writes its value
    /// back to config.
    /// </summary>
    private bool _ignoreEvents = true;
    private NetworkPaletteLogic _logic;
    private IContainer components;
    private Button btn_ListenerStart;
    private Label label4;
    private Button btn_ModifyIpAndPort;
    private TextBox tbx_IpAddr;
    private CheckBox cbx_OverridePath;
    private Label label2;
    private CheckBox cbx_AllowOverwrite;
    private CheckBox cbx_DeleteAfterCopy;
    private Button btn_PathBrowse;
    private TextBox tbx_SaveFolderPath;
    private Button btn_InactiveDevices;
    private Button btn_ClearHistory;
    private TextBox tbx_Port;
    private CheckBox cbx_AutoStartServer;

    /// <summary>
    /// Follows the same path as clicking Start Server on the registered palette.
    /// </summary>
    public static void _StartServer()
    {
      if (_this == null)
        return;
      _this.StartListener(true);
    }

    /// <summary>
    /// True only when the listener both starts and then stops again.
    /// </summary>
    public static bool _TestServer()
    {
      return _this != null && _this.TestListener();
    }

    public CntrlNetworkPalette()
    {
      this.InitializeComponent();
      // Makes Browse and Edit 2 pixels taller than the text boxes beside them.
      this.btn_PathBrowse.Height = this.tbx_SaveFolderPath.Height + 2;
      this.btn_ModifyIpAndPort.Height = this.tbx_Port.Height + 2;
      // Records progress through construction: 300 before getting the logic, 301 before Construct,
      // 302 before reading config.
      BugReport.LastCode = 300;
      this._logic = NetworkPaletteLogic.GetInstance();
      BugReport.LastCode = 301;
      this._logic.Construct(this.cbx_OverridePath, this.cbx_AutoStartServer);
      BugReport.LastCode = 302;
      this.tbx_SaveFolderPath.Text = DC.Cfg.GetStrValue("NetFetchSaveDir");
      this.cbx_DeleteAfterCopy.Checked = DC.Cfg.GetBoolValue("NetFetchDeleteCopiedFilesFromDevice");
      this.cbx_AllowOverwrite.Checked = DC.Cfg.GetBoolValue("NetFetchAllowOverwrite");
      this.btn_ListenerStart.BackgroundImage = Images.SVR_OFF_UP;
      this.btn_InactiveDevices.BackgroundImage = Images.NET_CLEAR_UP;
      this.btn_ClearHistory.BackgroundImage = Images.NET_DELETE_UP;
      this._ignoreEvents = false;
      // These boxes stay hidden until Init(true) shows them.
      this.tbx_IpAddr.Visible = false;
      this.tbx_Port.Visible = false;
      this.tbx_SaveFolderPath.Visible = false;
      CntrlNetworkPalette._this = this;
    }

    public override void Init(bool init)
    {
      if (init)
        this.IpAndPortToForm();
      // Reading Handle creates the window handle if needed before the deferred action is queued on
      // this control.
      IntPtr handle = this.Handle;
      GHelp.DoUIActionLater(this, () =>
      {
        this.tbx_IpAddr.Visible = init;
        this.tbx_Port.Visible = init;
        this.tbx_SaveFolderPath.Visible = init;
      }, 0);
    }

    private void btn_ModifyIpAndPort_Click(object sender, EventArgs e)
    {
      // The values are saved unvalidated; StartListener validates them before the listener is
      // started.
      CntrlIpAndPortProps2._Show("Server Settings", true, DC.Cfg.GetStrValue("ListenerIP"), DC.Cfg.GetStrValue("ListenerPort"), (ip, port) =>
      {
        DC.Cfg.SetValue("ListenerIP", ip);
        DC.Cfg.SetValue("ListenerPort", port);
        this.IpAndPortToForm(ip, port);
      });
    }

    private void btn_PathBrowse_Click(object sender, EventArgs e)
    {
      this.SetDefaultSavePath();
    }

    private void cbx_DeleteAfterCopy_CheckedChanged(object sender, EventArgs e)
    {
      if (this._ignoreEvents)
        return;
      // Any answer but Yes, including Cancel, unchecks the box. That change re-raises this
      // handler, which saves false, and this call then saves false again.
      if (this.cbx_DeleteAfterCopy.Checked && VALBERIOMsgBox.Show("After data file transfer, data files will be deleted from your device.\r\n\r\nAre you sure you want to do this?", "Delete Device Files", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button3, false) != DialogResult.Yes)
        this.cbx_DeleteAfterCopy.Checked = false;
      DC.Cfg.SetValue("NetFetchDeleteCopiedFilesFromDevice", this.cbx_DeleteAfterCopy.Checked);
    }

    private void cbx_AllowOverwrite_CheckedChanged(object sender, EventArgs e)
    {
      DC.Cfg.SetValue("NetFetchAllowOverwrite", this.cbx_AllowOverwrite.Checked);
    }

    private void btn_ListenerStart_Click(object sender, EventArgs e)
    {
      // A caption of Start Server means start; any other caption means stop.
      this.StartListener(this.btn_ListenerStart.Text == BTN_TXT_SVR_START);
    }

    private void btn_ListenerStart_MouseDown(object sender, MouseEventArgs e)
    {
      Image backgroundImage = this.btn_ListenerStart.BackgroundImage;
      // Only the two up images are swapped, so an unexpected image is left unchanged.
      if (backgroundImage == Images.SVR_OFF_UP)
        this.btn_ListenerStart.BackgroundImage = Images.SVR_OFF_DOWN;
      else if (backgroundImage == Images.SVR_ON_UP)
        this.btn_ListenerStart.BackgroundImage = Images.SVR_ON_DOWN;
    }

    private void btn_ListenerStart_MouseUp(object sender, MouseEventArgs e)
    {
      Image backgroundImage = this.btn_ListenerStart.BackgroundImage;
      if (backgroundImage == Images.SVR_OFF_DOWN)
        this.btn_ListenerStart.BackgroundImage = Images.SVR_OFF_UP;
      else if (backgroundImage == Images.SVR_ON_DOWN)
        this.btn_ListenerStart.BackgroundImage = Images.SVR_ON_UP;
    }

    private void btn_InactiveDevices_Click(object sender, EventArgs e)
    {
      DeviceListenerHelp.OnDeviceList(delegate
      {
      Console.Controls.NetworkDeviceControl._ClearAll();
      });
    }

    private void btn_InactiveDevices_MouseDown(object sender, MouseEventArgs e)
    {
      this.btn_InactiveDevices.BackgroundImage = Images.NET_CLEAR_DOWN;
    }

    private void btn_InactiveDevices_MouseUp(object sender, MouseEventArgs e)
    {
      this.btn_InactiveDevices.BackgroundImage = Images.NET_CLEAR_UP;
    }

    private void btn_ClearHistory_Click(object sender, EventArgs e)
    {
      // The using block disposes the handler even when the user cancels and the method returns
      // early.
      using (DeviceHandler deviceHandler = new DeviceHandler())
      {
        try
        {
          deviceHandler.Open(false);
          if (deviceHandler.DeviceHistoryExits())
          {
            if (VALBERIOMsgBox.Show("Please confirm - Deleting log for network sync activity.", "Delete History", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2, false) != DialogResult.OK)
              return;
            deviceHandler.DeleteDeviceHistory();
            DeviceListenerHelp.OnDeviceList(delegate
            {
            Console.Controls.NetworkDeviceControl._ClearAll();
            });
            VALBERIOMsgBox.ShowInfo("Network sync history was deleted.", "Delete History", false);
          }
          else
            VALBERIOMsgBox.ShowInfo("No history found.", "Delete History", false);
        }
        catch (Exception ex)
        {
          // Errors from opening, checking or deleting are shown to the user and not rethrown.
          MessageForm.MessageForm.ShowError(ex, "Delete History Error", null, false);
        }
      }
    }

    private void btn_ClearHistory_MouseDown(object sender, MouseEventArgs e)
    {
      this.btn_ClearHistory.BackgroundImage = Images.NET_DELETE_DOWN;
    }

    private void btn_ClearHistory_MouseUp(object sender, MouseEventArgs e)
    {
      this.btn_ClearHistory.BackgroundImage = Images.NET_DELETE_UP;
    }

    /// <summary>
    /// context is used as the warning title. Every early return happens before controls are
    /// disabled and before IP or port are saved.
    /// </summary>
    private bool StartListener(string context)
    {
      string path = this.tbx_SaveFolderPath.Text.Trim();
      // An empty path opens the folder browser. Cancelling it returns null, which leads to the
      // invalid-path warning.
      if (string.IsNullOrEmpty(path))
        path = this.SetDefaultSavePath();
      if (string.IsNullOrEmpty(path))
      {
        VALBERIOMsgBox.ShowWarning("Canceled.  Invalid default save path.", context, false);
        return false;
      }
      if (!Directory.Exists(path))
      {
        VALBERIOMsgBox.ShowWarning("Canceled.  Default save path does not exist.", context, false);
        return false;
      }
      if (string.IsNullOrEmpty(path))
        return false;
      DC.Cfg.SetValue("NetFetchSaveDir", path);
      // A null or empty result from either validator cancels the start after only the save path
      // has been stored.
      string ip = IpAddress.Validate(context, DC.Cfg.GetStrValue("ListenerIP"));
      if (string.IsNullOrEmpty(ip))
        return false;
      string port = Port.Validate(context, DC.Cfg.GetStrValue("ListenerPort"));
      if (string.IsNullOrEmpty(port))
        return false;
      this.IpAndPortToForm(ip, port);
      DC.Cfg.SetValue("ListenerIP", ip);
      DC.Cfg.SetValue("ListenerPort", port);
      // App controls stay disabled until the caller calls DC.EnableControls(true).
      DC.EnableControls(false, null);
      return DeviceListenerHelp.Start(ip, port);
    }

    private bool TestListener()
    {
      bool flag = false;
      // Stop is tried only if the start succeeded, but controls are re-enabled in every case.
      if (this.StartListener("Server Settings"))
        flag = DeviceListenerHelp.Stop();
      DC.EnableControls(true, null);
      return flag;
    }

    private void StartListener(bool start)
    {
      bool running = false;
      if (start)
      {
        running = this.StartListener("Start Server");
      }
      else
      {
        DC.EnableControls(false, null);
        // A failed stop leaves the button showing Stop Server.
        running = !DeviceListenerHelp.Stop();
      }
      // Example: a successful start sets the Stop Server caption and the ON image, and locks the
      // settings while the server runs.
      if (running)
      {
        this.btn_ListenerStart.BackgroundImage = Images.SVR_ON_UP;
        this.btn_ListenerStart.Text = BTN_TXT_SVR_STOP;
      }
      else
      {
        this.btn_ListenerStart.BackgroundImage = Images.SVR_OFF_UP;
        this.btn_ListenerStart.Text = BTN_TXT_SVR_START;
      }
      this.EnableServerConfigControls(!running);
      DC.EnableControls(true, null);
    }

    /// <summary>
    /// Returns null when the dialog is cancelled and leaves the text box unchanged.
    /// </summary>
    public string SetDefaultSavePath()
    {
      string folderPath = VALBERIODialog.GetFolderPath(this, "Select a default save folder for standard data files.");
      if (folderPath != null)
        this.tbx_SaveFolderPath.Text = folderPath;
      return folderPath;
    }

    private void EnableServerConfigControls(bool enable)
    {
      // Every child control except the start button is switched, including labels and checkboxes.
      foreach (Control control in this.Controls)
      {
        if (control != this.btn_ListenerStart)
          control.Enabled = enable;
      }
    }

    private void IpAndPortToForm()
    {
      string ip = DC.Cfg.GetStrValue("ListenerIP");
      if (ip == "")
      {
        ip = IPAddress.Any.ToString();
        DC.Cfg.SetValue("ListenerIP", ip);
      }
      string port = DC.Cfg.GetStrValue("ListenerPort");
      if (port == "")
      {
        port = Port.GetAvailable(Const.DEFAULT_PORT).ToString();
        DC.Cfg.SetValue("ListenerPort", port);
      }
      this.IpAndPortToForm(ip, port);
    }

    /// <summary>
    /// Placeholder text is shown for empty values but is never written to config.
    /// </summary>
    private void IpAndPortToForm(string ip, string port)
    {
      if (string.IsNullOrEmpty(ip))
        ip = "[IP ADDRESS]";
      if (string.IsNullOrEmpty(port))
        port = "[PORT]";
      this.tbx_IpAddr.Text = ip;
      this.tbx_Port.Text = port;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.btn_ListenerStart = new Button();
      this.label4 = new Label();
      this.btn_ModifyIpAndPort = new Button();
      this.tbx_IpAddr = new TextBox();
      this.cbx_OverridePath = new CheckBox();
      this.label2 = new Label();
      this.cbx_AllowOverwrite = new CheckBox();
      this.cbx_DeleteAfterCopy = new CheckBox();
      this.btn_PathBrowse = new Button();
      this.tbx_SaveFolderPath = new TextBox();
      this.btn_InactiveDevices = new Button();
      this.btn_ClearHistory = new Button();
      this.tbx_Port = new TextBox();
      this.cbx_AutoStartServer = new CheckBox();
      this.SuspendLayout();
      this.btn_ListenerStart.Anchor = AnchorStyles.Right;
      this.btn_ListenerStart.BackColor = Color.Transparent;
      this.btn_ListenerStart.FlatAppearance.BorderColor = Color.DimGray;
      this.btn_ListenerStart.FlatAppearance.BorderSize = 0;
      this.btn_ListenerStart.FlatAppearance.MouseDownBackColor = Color.Gray;
      this.btn_ListenerStart.FlatAppearance.MouseOverBackColor = Color.Gray;
      this.btn_ListenerStart.FlatStyle = FlatStyle.Flat;
      this.btn_ListenerStart.Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      this.btn_ListenerStart.ForeColor = Color.White;
      this.btn_ListenerStart.Location = new Point(874, 10);
      this.btn_ListenerStart.Name = "btn_ListenerStart";
      this.btn_ListenerStart.Size = new Size(140, 118);
      this.btn_ListenerStart.TabIndex = 1;
      this.btn_ListenerStart.Text = "\r\n\r\n\r\n\r\nStart Server";
      this.btn_ListenerStart.UseVisualStyleBackColor = false;
      this.btn_ListenerStart.Click += new EventHandler(this.btn_ListenerStart_Click);
      this.btn_ListenerStart.MouseDown += new MouseEventHandler(this.btn_ListenerStart_MouseDown);
      this.btn_ListenerStart.MouseUp += new MouseEventHandler(this.btn_ListenerStart_MouseUp);
      this.label4.Anchor = AnchorStyles.Right;
      this.label4.AutoSize = true;
      this.label4.BackColor = Color.Transparent;
      this.label4.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      this.label4.ForeColor = Color.White;
      this.label4.Location = new Point(704, 16);
      this.label4.Name = "label4";
      this.label4.Size = new Size(82, 13);
      this.label4.TabIndex = 70;
      this.label4.Text = "Server Settings:";
      this.btn_ModifyIpAndPort.Anchor = AnchorStyles.Right;
      this.btn_ModifyIpAndPort.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      this.btn_ModifyIpAndPort.Location = new Point(784, 59);
      this.btn_ModifyIpAndPort.Name = "btn_ModifyIpAndPort";
      this.btn_ModifyIpAndPort.Size = new Size(46, 23);
      this.btn_ModifyIpAndPort.TabIndex = 73;
      this.btn_ModifyIpAndPort.Text = "Edit";
      this.btn_ModifyIpAndPort.UseVisualStyleBackColor = true;
      this.btn_ModifyIpAndPort.Click += new EventHandler(this.btn_ModifyIpAndPort_Click);
      this.tbx_IpAddr.AllowDrop = true;
      this.tbx_IpAddr.Anchor = AnchorStyles.Right;
      this.tbx_IpAddr.BackColor = Color.WhiteSmoke;
      this.tbx_IpAddr.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      this.tbx_IpAddr.ForeColor = Color.Black;
      this.tbx_IpAddr.Location = new Point(707, 33);
      this.tbx_IpAddr.MaxLength = 15;
      this.tbx_IpAddr.Name = "tbx_IpAddr";
      this.tbx_IpAddr.ReadOnly = true;
      this.tbx_IpAddr.Size = new Size(123, 20);
      this.tbx_IpAddr.TabIndex = 71;
      this.tbx_IpAddr.Text = "255.255.255.255";
      this.cbx_OverridePath.Anchor = AnchorStyles.None;
      this.cbx_OverridePath.AutoSize = true;
      this.cbx_OverridePath.BackColor = Color.Transparent;
      this.cbx_OverridePath.ForeColor = Color.White;
      this.cbx_OverridePath.Location = new Point(209, 108);
      this.cbx_OverridePath.Name = "cbx_OverridePath";
      this.cbx_OverridePath.Size = new Size(250, 17);
      this.cbx_OverridePath.TabIndex = 80;
      this.cbx_OverridePath.Text = "Override predefined path with default save path";
      this.cbx_OverridePath.UseVisualStyleBackColor = false;
      this.label2.Anchor = AnchorStyles.None;
      this.label2.AutoSize = true;
      this.label2.BackColor = Color.Transparent;
      this.label2.ForeColor = Color.White;
      this.label2.Location = new Point(206, 16);
      this.label2.Name = "label2";
      this.label2.Size = new Size(97, 13);
      this.label2.TabIndex = 79;
      this.label2.Text = "Default Save Path:";
      this.cbx_AllowOverwrite.Anchor = AnchorStyles.None;
      this.cbx_AllowOverwrite.AutoSize = true;
      this.cbx_AllowOverwrite.BackColor = Color.Transparent;
      this.cbx_AllowOverwrite.ForeColor = Color.White;
      this.cbx_AllowOverwrite.Location = new Point(209, 85);
      this.cbx_AllowOverwrite.Name = "cbx_AllowOverwrite";
      this.cbx_AllowOverwrite.Size = new Size(150, 17);
      this.cbx_AllowOverwrite.TabIndex = 78;
      this.cbx_AllowOverwrite.Text = "Allow overwriting data files";
      this.cbx_AllowOverwrite.UseVisualStyleBackColor = false;
      this.cbx_AllowOverwrite.CheckedChanged += new EventHandler(this.cbx_AllowOverwrite_CheckedChanged);
      this.cbx_DeleteAfterCopy.Anchor = AnchorStyles.None;
      this.cbx_DeleteAfterCopy.AutoSize = true;
      this.cbx_DeleteAfterCopy.BackColor = Color.Transparent;
      this.cbx_DeleteAfterCopy.ForeColor = Color.White;
      this.cbx_DeleteAfterCopy.Location = new Point(209, 62);
      this.cbx_DeleteAfterCopy.Name = "cbx_DeleteAfterCopy";
      this.cbx_DeleteAfterCopy.Size = new Size(171, 17);
      this.cbx_DeleteAfterCopy.TabIndex = 77;
      this.cbx_DeleteAfterCopy.Text = "Delete copied files from device";
      this.cbx_DeleteAfterCopy.UseVisualStyleBackColor = false;
      this.cbx_DeleteAfterCopy.CheckedChanged += new EventHandler(this.cbx_DeleteAfterCopy_CheckedChanged);
      this.btn_PathBrowse.Anchor = AnchorStyles.None;
      this.btn_PathBrowse.Location = new Point(574, 32);
      this.btn_PathBrowse.Name = "btn_PathBrowse";
      this.btn_PathBrowse.Size = new Size(75, 23);
      this.btn_PathBrowse.TabIndex = 76;
      this.btn_PathBrowse.Text = "Browse...";
      this.btn_PathBrowse.TextAlign = ContentAlignment.TopCenter;
      this.btn_PathBrowse.UseVisualStyleBackColor = true;
      this.btn_PathBrowse.Click += new EventHandler(this.btn_PathBrowse_Click);
      this.tbx_SaveFolderPath.Anchor = AnchorStyles.None;
      this.tbx_SaveFolderPath.BackColor = Color.White;
      this.tbx_SaveFolderPath.ForeColor = Color.Black;
      this.tbx_SaveFolderPath.Location = new Point(209, 33);
      this.tbx_SaveFolderPath.Name = "tbx_SaveFolderPath";
      this.tbx_SaveFolderPath.Size = new Size(359, 20);
      this.tbx_SaveFolderPath.TabIndex = 75;
      this.btn_InactiveDevices.Anchor = AnchorStyles.Left;
      this.btn_InactiveDevices.BackColor = Color.Transparent;
      this.btn_InactiveDevices.BackgroundImageLayout = ImageLayout.Center;
      this.btn_InactiveDevices.FlatAppearance.BorderColor = Color.DimGray;
      this.btn_InactiveDevices.FlatAppearance.BorderSize = 0;
      this.btn_InactiveDevices.FlatAppearance.MouseDownBackColor = Color.Gray;
      this.btn_InactiveDevices.FlatAppearance.MouseOverBackColor = Color.Gray;
      this.btn_InactiveDevices.FlatStyle = FlatStyle.Flat;
      this.btn_InactiveDevices.Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      this.btn_InactiveDevices.ForeColor = Color.White;
      this.btn_InactiveDevices.Location = new Point(10, 10);
      this.btn_InactiveDevices.Name = "btn_InactiveDevices";
      this.btn_InactiveDevices.Size = new Size(140, 57);
      this.btn_InactiveDevices.TabIndex = 81;
      this.btn_InactiveDevices.Text = "           Clear\r\n           Views";
      this.btn_InactiveDevices.UseVisualStyleBackColor = false;
      this.btn_InactiveDevices.Click += new EventHandler(this.btn_InactiveDevices_Click);
      this.btn_InactiveDevices.MouseDown += new MouseEventHandler(this.btn_InactiveDevices_MouseDown);
      this.btn_InactiveDevices.MouseUp += new MouseEventHandler(this.btn_InactiveDevices_MouseUp);
      this.btn_ClearHistory.Anchor = AnchorStyles.Left;
      this.btn_ClearHistory.BackColor = Color.Transparent;
      this.btn_ClearHistory.BackgroundImageLayout = ImageLayout.Center;
      this.btn_ClearHistory.FlatAppearance.BorderColor = Color.DimGray;
      this.btn_ClearHistory.FlatAppearance.BorderSize = 0;
      this.btn_ClearHistory.FlatAppearance.MouseDownBackColor = Color.Gray;
      this.btn_ClearHistory.FlatAppearance.MouseOverBackColor = Color.Gray;
      this.btn_ClearHistory.FlatStyle = FlatStyle.Flat;
      this.btn_ClearHistory.Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      this.btn_ClearHistory.ForeColor = Color.White;
      this.btn_ClearHistory.Location = new Point(10, 73);
      this.btn_ClearHistory.Name = "btn_ClearHistory";
      this.btn_ClearHistory.Size = new Size(140, 57);
      this.btn_ClearHistory.TabIndex = 82;
      this.btn_ClearHistory.Text = "           Delete\r\n           History";
      this.btn_ClearHistory.UseVisualStyleBackColor = false;
      this.btn_ClearHistory.Click += new EventHandler(this.btn_ClearHistory_Click);
      this.btn_ClearHistory.MouseDown += new MouseEventHandler(this.btn_ClearHistory_MouseDown);
      this.btn_ClearHistory.MouseUp += new MouseEventHandler(this.btn_ClearHistory_MouseUp);
      this.tbx_Port.AllowDrop = true;
      this.tbx_Port.Anchor = AnchorStyles.Right;
      this.tbx_Port.BackColor = Color.WhiteSmoke;
      this.tbx_Port.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      this.tbx_Port.ForeColor = Color.Black;
      this.tbx_Port.Location = new Point(707, 60);
      this.tbx_Port.MaxLength = 5;
      this.tbx_Port.Name = "tbx_Port";
      this.tbx_Port.ReadOnly = true;
      this.tbx_Port.Size = new Size(71, 20);
      this.tbx_Port.TabIndex = 83;
      this.tbx_Port.Text = "65535";
      this.cbx_AutoStartServer.Anchor = AnchorStyles.Right;
      this.cbx_AutoStartServer.BackColor = Color.Transparent;
      this.cbx_AutoStartServer.ForeColor = Color.White;
      this.cbx_AutoStartServer.Location = new Point(707, 85);
      this.cbx_AutoStartServer.Name = "cbx_AutoStartServer";
      this.cbx_AutoStartServer.Size = new Size(145, 40);
      this.cbx_AutoStartServer.TabIndex = 84;
      this.cbx_AutoStartServer.Text = "Run server when computer starts";
      this.cbx_AutoStartServer.UseVisualStyleBackColor = false;
      this.AutoScaleMode = AutoScaleMode.Inherit;
      this.BackColor = Color.Black;
      this.Controls.Add(this.cbx_AutoStartServer);
      this.Controls.Add(this.tbx_Port);
      this.Controls.Add(this.btn_ClearHistory);
      this.Controls.Add(this.btn_InactiveDevices);
      this.Controls.Add(this.cbx_OverridePath);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.cbx_AllowOverwrite);
      this.Controls.Add(this.cbx_DeleteAfterCopy);
      this.Controls.Add(this.btn_PathBrowse);
      this.Controls.Add(this.tbx_SaveFolderPath);
      this.Controls.Add(this.btn_ModifyIpAndPort);
      this.Controls.Add(this.tbx_IpAddr);
      this.Controls.Add(this.label4);
      this.Controls.Add(this.btn_ListenerStart);
      this.DoubleBuffered = true;
      this.ForeColor = Color.Black;
      this.Name = nameof (CntrlNetworkPalette);
      this.Size = new Size(1024, 138);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
