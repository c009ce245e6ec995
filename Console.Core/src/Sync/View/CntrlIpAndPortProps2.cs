/*
 * Provides a panel for choosing a server IP address and port. _Show creates at most one instance,
 * fills its fields through SetFieldProps and hands it to the shared animated container. The
 * address can be picked from a list or typed into four octet boxes: picking writes the octets, and
 * typing refreshes the description label. OK checks the address and port, passes both strings to
 * the caller's callback and collapses the container, while Cancel only collapses it.
 * m_ignoreEvents keeps the handlers quiet while fields are filled by code.
 */
using Console.Core.Sync.SubControls;
using Console.Core.Sync.Tools;
using Console.Model;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Console.Core.Sync.View
{
  public partial class CntrlIpAndPortProps2 : UserControl
  {
    ///=========================================================================================================================
    /// <summary>
    /// Show and Animated container with this control
    /// </summary>
    /*--------------------------------------------------------------------------------------------------------------------------*/
    private static CntrlIpAndPortProps2 Instance = null;
    /// <summary>
    /// Does nothing while a panel is open; Instance is cleared only by the OK and Cancel handlers,
    /// so a second call before then is ignored.
    /// </summary>
    public static void _Show(string title, bool allowAnyIp, string serverIP, string port, Action<string, string> commitProps)
    {
      if (Instance == null)
      {
        Instance = new CntrlIpAndPortProps2();
        Instance.SetFieldProps(title, allowAnyIp, serverIP, port, commitProps);
        CntrlAnimatedContainer.Instance.Expand(Instance);
        Instance.Focus();
      }
    }

    /// <summary>
    /// Added to the any-address list entry; DropDownClosed removes it again to recover the bare
    /// address.
    /// </summary>
    private const string DEFAULT_IP_SUFFIX = " - All IP's (default)";
    /// <summary>
    /// Starts true so events raised while InitializeComponent and SetFieldProps fill the fields are
    /// ignored; SetFieldProps clears it as its last step.
    /// </summary>
    private bool m_ignoreEvents = true;
    private Action<string, string> CommitProps;
    ///=========================================================================================================================
    /// <summary>
    /// Constructor
    /// </summary>
    /*--------------------------------------------------------------------------------------------------------------------------*/
    private CntrlIpAndPortProps2()
    {
      InitializeComponent();
      // Makes the button two pixels taller than the port box beside it.
      btn_CheckPortUsage.Height = tbx_Port.Height + 2;
      this.tbx_IpAddr1.TextChanged += new EventHandler(tbx_IpAddr_TextChanged);
      this.tbx_IpAddr2.TextChanged += new EventHandler(tbx_IpAddr_TextChanged);
      this.tbx_IpAddr3.TextChanged += new EventHandler(tbx_IpAddr_TextChanged);
      this.tbx_IpAddr4.TextChanged += new EventHandler(tbx_IpAddr_TextChanged);
    }

    /// <summary>
    /// Shared by all four octet boxes, so it runs on each keystroke; if Validate returns null, the
    /// label shows the invalid-address text instead of a description.
    /// </summary>
    private void tbx_IpAddr_TextChanged(object sender, EventArgs e)
    {
      if (m_ignoreEvents == true)
        return;
      string serverIP = IpAddress.Validate(this.tbx_IpAddr1, this.tbx_IpAddr2, this.tbx_IpAddr3, this.tbx_IpAddr4);
      if (serverIP != null)
        this.SetIpAddrDescription(serverIP);
      else
        this.lbl_IpAddrDescription.Text = "Invalid IP address";
    }
    ///=========================================================================================================================
    /// <summary>
    /// OK Button
    /// </summary>
    /*--------------------------------------------------------------------------------------------------------------------------*/
    private void button1_Click(object sender, EventArgs e)
    {
      // Returns early on a null or empty result from either check, which leaves the panel open and
      // the callback uncalled.
      string serverIP = IpAddress.Validate("Invalid IP Address", this.tbx_IpAddr1, this.tbx_IpAddr2, this.tbx_IpAddr3, this.tbx_IpAddr4);
      if (string.IsNullOrEmpty(serverIP) == true)
        return;
      string port = Port.Validate("Invalid Port", this.tbx_Port);
      if (string.IsNullOrEmpty(port) == true)
        return;
      // CommitProps was stored by SetFieldProps, so it is set whenever the panel was opened
      // through _Show.
      this.CommitProps(serverIP, port);
      CntrlAnimatedContainer.Instance.Collapse();
      // Clearing Instance lets the next _Show build a fresh panel.
      Instance = null;
    }
    ///=========================================================================================================================
    /// <summary>
    /// Cancel button
    /// </summary>
    /*--------------------------------------------------------------------------------------------------------------------------*/
    private void button2_Click(object sender, EventArgs e)
    {
      CntrlAnimatedContainer.Instance.Collapse();
      Instance = null;
    }

    /// <summary>
    /// The list holds a prompt at index 0, then the any-address entry at index 1 when allowAnyIp is
    /// set, then the available addresses. For example, with allowAnyIp and an empty serverIP,
    /// serverIP becomes IPAddress.Any's text and index 1 is selected.
    /// </summary>
    private void SetFieldProps(string title, bool allowAnyIp, string serverIP, string port, Action<string, string> commitProps)
    {
      m_ignoreEvents = true;
      GHelp.ResetChildControls(this, false);
      this.lblDisplayName.Text = title;
      this.cmb_AvailableIPs.Items.Clear();
      // A null result from Validate leaves the octet boxes as reset and blanks the description.
      serverIP = IpAddress.Validate(serverIP);
      List<string> items = IpAddress.GetAvailable();
      if (items.Count > 0)
      {
        this.cmb_AvailableIPs.Items.Add("Select IP address");
        int index = 0;
        if (allowAnyIp == true)
        {
          string anyIP = System.Net.IPAddress.Any.ToString();
          this.cmb_AvailableIPs.Items.Add(anyIP + DEFAULT_IP_SUFFIX);
          if (string.IsNullOrEmpty(serverIP) == true)
          {
            serverIP = anyIP;
            index = 1;
          }
          else
          {
            if (serverIP == anyIP)
              index = 1;
          }
        }
        this.cmb_AvailableIPs.Items.AddRange(items.ToArray());
        // An index of 1 already chose the any-address entry, so the lookup is skipped; an address
        // missing from the list falls back to the prompt at 0.
        if ((serverIP != null) && (index == 0))
        {
          index = this.cmb_AvailableIPs.Items.IndexOf(serverIP);
          if (index < 0)
            index = 0;
        }
        this.cmb_AvailableIPs.SelectedIndex = index;
      }
      else
      {
        // No SelectedIndex is set in this branch.
        this.cmb_AvailableIPs.Items.Add("No available IP");
      }
      if (serverIP != null)
      {
        IpAddress.Set(serverIP, this.tbx_IpAddr1, this.tbx_IpAddr2, this.tbx_IpAddr3, this.tbx_IpAddr4);
        SetIpAddrDescription(serverIP);
      }
      else
      {
        this.lbl_IpAddrDescription.Text = "";
      }
      if (string.IsNullOrEmpty(port) == true)
        port = Port.GetAvailable(Const.DEFAULT_PORT).ToString();
      this.tbx_Port.Text = port;
      this.CommitProps = commitProps;
      m_ignoreEvents = false;
    }

    private void cmb_AvailableIPs_SelectedIndexChanged(object sender, EventArgs e)
    {
    }
    ///=========================================================================================================================
    /// <summary>
    /// Check Port usage
    /// </summary>
    /*--------------------------------------------------------------------------------------------------------------------------*/
    private void btn_CheckPortUsage_Click(object sender, EventArgs e)
    {
      Port.UsageMessage(this.tbx_Port.Text);
    }

    /// <summary>
    /// Index 0 is the prompt or the no-address text, so choosing it leaves the octets unchanged.
    /// </summary>
    private void cmb_AvailableIPs_DropDownClosed(object sender, EventArgs e)
    {
      if (m_ignoreEvents == true)
        return;
      int index = cmb_AvailableIPs.SelectedIndex;
      if ((index < 0) || (index >= cmb_AvailableIPs.Items.Count))
        return;

      string serverIP = null;
      if (index != 0)
      {
        serverIP = (string)cmb_AvailableIPs.Items[index];
        serverIP = serverIP.Replace(DEFAULT_IP_SUFFIX, "");
        // Events are suppressed while the octets are written, so TextChanged does not run on
        // partly written addresses.
        m_ignoreEvents = true;
        IpAddress.Set(serverIP, this.tbx_IpAddr1, this.tbx_IpAddr2, this.tbx_IpAddr3, this.tbx_IpAddr4);
        SetIpAddrDescription(serverIP);
        m_ignoreEvents = false;
      }
    }

    /// <summary>
    /// IPAddress.Any gets a fixed explanation; any other address is looked up with
    /// GetNetInterfaceDescription, with fallback text when that returns empty.
    /// </summary>
    private void SetIpAddrDescription(string ipAddr)
    {
      if (ipAddr == null)
        return;
      string result;
      if (ipAddr != System.Net.IPAddress.Any.ToString())
      {
        result = IpAddress.GetNetInterfaceDescription(ipAddr);
        if (string.IsNullOrEmpty(result) == true)
          result = "Valid IP Address (no description)";
      }
      else
      {
        result = "Setting IP address to all zeros will enable the server to listen to all available IP addresses.";
      }
      this.lbl_IpAddrDescription.Text = result;
    }
  }
}
