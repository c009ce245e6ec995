/*
 * Holds the dashboard settings that XmlSerializer reads and writes under a SuiteInfo root. The
 * colour is stored through a string property, and the button list is created on first read, so it
 * is never null. DeepCopy and Same build and compare independent copies, field by field.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;

namespace Console.Model
{
	/// <summary>
	/// Suite-wide settings of the device dashboard: apps per page, logo and settings images, back
	/// colour and the settings buttons.
	/// </summary>
	[XmlRoot("SuiteInfo")]
	public class SuiteInfo
	{
		public const int DEFAULT_APPS_PER_PAGE = 6;

		public static Color DefaultBackColor
		{
			get { return Color.White; }
		}

		[XmlElement("AppsPerPage")]
		public int AppsPerPage { get; set; } = DEFAULT_APPS_PER_PAGE;

		[XmlElement("LogoImage")]
		public string LogoImage { get; set; } = "";

		[XmlElement("SettingsImage")]
		public string SettingsImage { get; set; } = "";

		/// <summary>
		/// XmlSerializer skips Color; BackColor_Str is the XML form that reads and writes this
		/// value.
		/// </summary>
		[XmlIgnore]
		public Color BackColor { get; set; } = DefaultBackColor;

		[XmlElement("BackColor")]
		public string BackColor_Str
		{
			get { return XVH.ColorToStr(BackColor); }
			set { BackColor = XVH.StrToColor(value, DefaultBackColor); }
		}

		private List<SettingsBtn> _settingsBtns;

		[XmlArray("Settings"), XmlArrayItem("Btn")]
		public List<SettingsBtn> SettingsBtns
		{
			// Created on first read, and again after the setter stores null.
			get { return _settingsBtns ?? (_settingsBtns = new List<SettingsBtn>()); }
			set { _settingsBtns = value; }
		}

		public SuiteInfo DeepCopy()
		{
			var s = new SuiteInfo();
			DeepCopyTo(s);
			return s;
		}

		public void DeepCopyTo(SuiteInfo s)
		{
			s.AppsPerPage = AppsPerPage;
			s.LogoImage = LogoImage;
			s.SettingsImage = SettingsImage;
			s.BackColor = BackColor;
			// Each button is rebuilt from its Name and Link, so editing the copy's buttons leaves
			// these unchanged.
			s.SettingsBtns = SettingsBtns.Select(b => new SettingsBtn(b.Name) { Link = b.Link }).ToList();
		}

		public bool Same(SuiteInfo s)
		{
			if (ReferenceEquals(s, this)) return true;
			if (s == null) return false;
			// Colours are compared by ARGB value, so a named White and an unnamed white with the
			// same value count as equal. Buttons must match in order, by Name and Link.
			return s.AppsPerPage == AppsPerPage && s.LogoImage == LogoImage && s.SettingsImage == SettingsImage
				&& s.BackColor.ToArgb() == BackColor.ToArgb()
				&& s.SettingsBtns.Select(b => b.Name + "\n" + b.Link).SequenceEqual(SettingsBtns.Select(b => b.Name + "\n" + b.Link));
		}
	}
}
