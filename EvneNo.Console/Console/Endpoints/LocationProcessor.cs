/*
 * Parses location strings (file paths, archive entries, Access tables, database servers and OLE DB
 * connection strings, web URLs, shadow and cloud-storage paths) into a URI or server part plus a
 * trailing extra part. SplitLocation and SplitUrlLocation pick a parser by InternalLocationType:
 * database locations go through ParseDatabaseLocation, and file-like and web locations go through
 * ParseFileLocation. Both parsers strip a bracketed suffix with RemoveExtraFromLocation and end in
 * TryParseUri, which accepts only file, http and https URIs. Shadow and cloud-storage locations
 * skip URI parsing and are split into a server and a path directly.
 */
namespace EvneNo.Console.Endpoints
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using System.Text.RegularExpressions;

	public static class LocationProcessor
	{
		/// <summary>
		/// Returns null unless the chosen parser yields a URI in First. Types not listed in the
		/// switch, such as ShadowFile or mail types, always give null. For database locations
		/// Second is always null.
		/// </summary>
		public static Pair<Uri, string> SplitUrlLocation(string location, InternalLocationType internalLocationType)
		{
			if (StringUtility.IsNullOrEmpty(location))
			{
				return null;
			}

			Pair<Uri, string> parsed = null;

			switch (internalLocationType)
			{
				case InternalLocationType.Dbs:
					parsed = new Pair<Uri, string>(ParseDatabaseLocation(location), null);
					break;

				case InternalLocationType.ArchiveFile:
				case InternalLocationType.File:
				case InternalLocationType.MdbFile:
				case InternalLocationType.WebUrl:
				case InternalLocationType.SharePoint:
					parsed = ParseFileLocation(location, internalLocationType);
					break;
			}

			if (parsed?.First != null)
			{
				return parsed;
			}
			
			return null;
		}

		/// <summary>
		/// Builds a Location from the URI's original string and the extra part. ShadowFile never
		/// gets a result from SplitUrlLocation, so it always falls through to ParseShadowLocation.
		/// </summary>
		public static Location SplitLocation(string location, InternalLocationType internalLocationType)
		{
			Pair<Uri, string> splitted = SplitUrlLocation(location, internalLocationType);

			if (splitted == null)
			{
				if (internalLocationType == InternalLocationType.ShadowFile)
				{
					return ParseShadowLocation(location);
				}
				
				return null;
			}

			return new Location(splitted.First.OriginalString, splitted.Second);
		}

		public static LocationTypes MapInternalLocationType(InternalLocationType type)
		{
			switch (type)
			{
				case InternalLocationType.WinMail:
				case InternalLocationType.WinMailAttach:
				case InternalLocationType.OutlookMail:
				case InternalLocationType.OutlookMailAttach:
				case InternalLocationType.ThunderbirdMail:
				case InternalLocationType.ThunderbirdMailAttach:
				case InternalLocationType.MboxMail:
				case InternalLocationType.MboxMailAttach:
				case InternalLocationType.LotusMail:
				case InternalLocationType.LotusMailAttach:
				case InternalLocationType.ExchangeMail:
				case InternalLocationType.ExchangeMailAttach:
					return LocationTypes.Email;

				case InternalLocationType.PS:
				case InternalLocationType.Firefox:
					return LocationTypes.HiddenWebData;

				case InternalLocationType.Reg:
					return LocationTypes.Registry;

				case InternalLocationType.ArchiveFile:
				case InternalLocationType.File:
				case InternalLocationType.MdbFile:
				case InternalLocationType.ShadowFile:
				case InternalLocationType.CloudStorage:
					return LocationTypes.File;

				case InternalLocationType.Dbs:
					return LocationTypes.Database;

				case InternalLocationType.WebUrl:
				case InternalLocationType.SharePoint:
					return LocationTypes.Web;

				default:
					return LocationTypes.None;
			}
		}

		/// <summary>
		/// Splits off the extra part by type, then checks that the URI kind fits the category.
		/// File-category types need a file or relative URI. WebUrl and SharePoint need an absolute
		/// non-file URI, which TryParseUri limits to http or https.
		/// </summary>
		public static Pair<Uri, string> ParseFileLocation(string location, InternalLocationType locationType)
		{
			if (string.IsNullOrEmpty(location))
			{
				return null;
			}

			var result = new Pair<Uri, string>();
			bool allowRelativeUri = false;

			if (locationType == InternalLocationType.MdbFile)
			{
				// An Access location such as "C:\db.mdb [Orders]" becomes "C:\db.mdb", with "
				// [Orders]" (leading space included) in Second.
				Pair<string, string> removed = RemoveTableFromLocation(location);
				location = removed.First;
				result.Second = removed.Second;
			}
			else if (locationType == InternalLocationType.ArchiveFile)
			{
				// With ExplicitCapture only the named groups core and extra are numbered, so
				// Groups.Count is 3 on a match. For "C:\dir\a.zip\\inner\f.txt", core is
				// "C:\dir\a.zip" and extra is "\\inner\f.txt".
				var archiveMatch = archiveRx.Match(location);

				if (archiveMatch.Success && (archiveMatch.Groups.Count == 3))
				{
					location = archiveMatch.Groups[1].Value;
					result.Second = archiveMatch.Groups[2].Value;

					allowRelativeUri = true;
				}
				else
				{
					// Otherwise the first " <" is used when the location ends in ">". For example,
					// "C:\a.zip <x.txt>" gives "C:\a.zip" and " <x.txt>".
					Pair<string, string> removed = RemoveExtraFromLocation(location, "<", ">", false, true);
					location = removed.First;
					result.Second = removed.Second;

					if (removed.Second == null)
					{
						allowRelativeUri = true;
					}
				}
			}
			else if (locationType == InternalLocationType.File)
			{
				allowRelativeUri = true;
			}

			// Relative URIs stay allowed only for paths that start with one slash or backslash not
			// followed by another, for example "/Users/x". Everything else must parse as absolute.
			if (allowRelativeUri && !macPathRx.IsMatch(location))
			{
				allowRelativeUri = false;
			}

			result.First = TryParseUri(location, allowRelativeUri);

			var firstUri = result.First;

			// Returns null when the URI kind does not match the category, for example an http URL
			// given as File or a local path given as WebUrl.
			if (firstUri == null || 
			    (!firstUri.IsAbsoluteUri || firstUri.IsFile) !=
			    (MapInternalLocationType(locationType) == LocationTypes.File))
			{
				return null;
			}
			
			return result;
		}

		/// <summary>
		/// Extracts the server part from an OLE DB style string. Returns null unless a provider or
		/// url key is present. Keys are matched case-insensitively, and a repeated key keeps its
		/// last value.
		/// </summary>
		public static string ParseOleDbConnectionString(string connectionString)
		{
			if (string.IsNullOrEmpty(connectionString))
			{
				return null;
			}

			var connectionParams = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

			foreach (string param in connectionString.Split(';').ToList())
			{
				int valueIdx = param.IndexOf('=');

				if (valueIdx != -1)
				{
					connectionParams[param.Substring(0, valueIdx).Trim()] = param.Substring(valueIdx + 1).Trim();
				}
			}

			if (!(connectionParams.ContainsKey("provider") || connectionParams.ContainsKey("url")))
			{
				return null;
			}

			// Keys are tried in the order of oleDbConnectionKeys, and empty values are skipped.
			// Only the first "(local)" is replaced, so "Provider=SQLOLEDB;Data Source=(local)\SQL"
			// gives "localhost\SQL".
			foreach (string connectionKey in oleDbConnectionKeys)
			{
				string serverUrl;

				if (connectionParams.TryGetValue(connectionKey, out serverUrl) && !string.IsNullOrEmpty(serverUrl))
				{
					int localIdx = serverUrl.IndexOf("(local)", StringComparison.CurrentCultureIgnoreCase);

					if (localIdx == -1)
					{
						return serverUrl;
					}

					var newUrl = new StringBuilder();
					newUrl.Append(serverUrl.Substring(0, localIdx));
					newUrl.Append("localhost");
					newUrl.Append(serverUrl.Substring(localIdx + "(local)".Length));

					return newUrl.ToString();
				}
			}

			return null;
		}

		public static string ProcessExchangeLocation(string location)
		{
			if (string.IsNullOrEmpty(location))
			{
				return null;
			}

			if (!location.StartsWith("Microsoft Exchange:", StringComparison.CurrentCultureIgnoreCase))
			{
				return location;
			}

			return location.Substring("Microsoft Exchange:".Length).Trim();
		}

		/// <summary>
		/// Splits at the first backslash: "srv\C$\x" gives server "srv" and path "\C$\x", with the
		/// backslash kept in the path. Returns null if there is no backslash or if the location
		/// starts with one.
		/// </summary>
		public static Location ParseShadowLocation(string location)
		{
			if (string.IsNullOrEmpty(location))
			{
				return null;
			}

			int idx = location.IndexOf('\\');

			if (idx == -1)
			{
				return null;
			}

			string ip = location.Substring(0, idx);

			if (ip.Length == 0)
			{
				return null;
			}

			return new Location(ip, location.Substring(idx));
		}
		
		/// <summary>
		/// Tries a trailing " &lt;...&gt;" part first and falls back to a trailing " [...]" part.
		/// If neither is present, the whole trimmed location becomes the server and the path is
		/// null. A blank server becomes null.
		/// </summary>
		public static Location ParseCloudStorageLocation(string location)
		{
			if (string.IsNullOrEmpty(location))
			{
				return null;
			}
			
			Func<string, string> cleanServer = input =>
			{
				if (!StringUtility.IsNullOrEmpty(input))
				{
					return input.Trim();
				}
				
				return null;
			};
			
			Pair<string, string> extraRemove = RemoveExtraFromLocation(location, "<", ">");
			
			string server;
			string locationPath = extraRemove.Second;
			
			if (StringUtility.IsNullOrEmpty(locationPath))
			{
				Pair<string, string> databaseRemove = RemoveTableFromLocation(location);
				server = cleanServer(databaseRemove.First);
				locationPath = databaseRemove.Second;
			}
			else
			{
				server = cleanServer(extraRemove.First);
			}
			
			return new Location(server, locationPath);
		}

		/// <summary>
		/// Reduces a location to a UNC host. Leading backslashes are removed, the text is cut at
		/// the first \, / or comma, and "\\" is added in front: "\\srv\share" and "srv,1433" both
		/// give "\\srv".
		/// </summary>
		public static string ProcessServerName(string location)
		{
			if (string.IsNullOrEmpty(location))
			{
				return location;
			}

			string processed = location.TrimStart('\\');

			int splitIdx = processed.IndexOfAny(new[] { '\\', '/', ',' });

			if (splitIdx != -1)
			{
				processed = processed.Substring(0, splitIdx);
			}

			return processed.Insert(0, @"\\");
		}

		public static Pair<string, string> RemoveTableFromLocation(string location)
		{
			return RemoveExtraFromLocation(location, "[", "]");
		}

		/// <summary>
		/// Acts only when the location ends with endTag. The removed part runs from the found tag
		/// (and its leading space, if required) to the end. The remaining location is trimmed. If
		/// nothing is removed, Second is null and the location is returned as given.
		/// </summary>
		private static Pair<string, string> RemoveExtraFromLocation(string location, string beginTag, string endTag, bool lastOccurence = true, bool hasLeadingSpace = true)
		{
			string removed = null;

			if (!string.IsNullOrEmpty(location) && location.EndsWith(endTag))
			{
				string tag = hasLeadingSpace ? (" " + beginTag) : beginTag;

				int idx = lastOccurence ? location.LastIndexOf(tag) : location.IndexOf(tag);

				if (idx != -1)
				{
					removed = location.Substring(idx);
					location = location.Substring(0, idx).Trim();
				}
			}

			return new Pair<string, string>(location, removed);
		}

		public static Uri ParseDatabaseLocation(string location)
		{
			if (StringUtility.IsNullOrEmpty(location))
			{
				return null;
			}

			string connectionString = ParseOleDbConnectionString(location);

			Uri parsedDB;

			// Not a connection string: the table suffix and any "word: " prefix (matched by
			// dbPrefixRx) are stripped. The rest is turned into a UNC host, and only an absolute
			// URI is accepted.
			if (string.IsNullOrEmpty(connectionString))
			{
				Pair<string, string> removedTable = RemoveTableFromLocation(location);

				if (removedTable.First != null)
				{
					Match prefixMatch = dbPrefixRx.Match(removedTable.First);

					if (prefixMatch.Success)
					{
						removedTable.First = removedTable.First.Substring(prefixMatch.Length);
					}
				}

				location = ProcessServerName(removedTable.First);

				parsedDB = TryParseUri(location);
			}
			else
			{
				// The extracted server is tried first as an absolute URI such as a URL. If that
				// fails, it is tried as a UNC host name.
				parsedDB = TryParseUri(connectionString, false) ??
				           TryParseUri(ProcessServerName(connectionString.Trim()), false);
			}

			return parsedDB;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings", MessageId = "0#")]
		public static Uri TryParseUri(string uriString, bool allowRelative = false)
		{
			if (string.IsNullOrEmpty(uriString))
			{
				return null;
			}

			Uri parsedUri;

			if (!Uri.TryCreate(uriString, allowRelative ? UriKind.RelativeOrAbsolute : UriKind.Absolute, out parsedUri))
			{
				return null;
			}

			// The order of checks matters: a relative URI stops at the first test, so
			// HostNameType, which is only valid for absolute URIs, is never read for it. Absolute
			// URIs with another scheme, an IPv6 host or an unknown host type are always rejected.
			if (!(parsedUri.IsAbsoluteUri) ||
				!((parsedUri.Scheme == Uri.UriSchemeFile) ||
				  (parsedUri.Scheme == Uri.UriSchemeHttp) ||
				  (parsedUri.Scheme == Uri.UriSchemeHttps)) ||
				((parsedUri.HostNameType == UriHostNameType.IPv6) ||
				 (parsedUri.HostNameType == UriHostNameType.Unknown)))
			{
				// A relative URI survives only when relative input was allowed.
				if (!(!parsedUri.IsAbsoluteUri && allowRelative))
				{
				    return null;
				}
			}
			
			return parsedUri;
		}

		/// <summary>
		/// The order is the priority: when several keys are present, the first key in this list
		/// with a non-empty value wins.
		/// </summary>
		private static readonly string[] oleDbConnectionKeys = new[]
		{
			"data source",
			"project name",
			"dbq",
			"server",
			"srvr",
			"location",
			"url"
		};

		/// <summary>
		/// Separates an archive path from the entry path inside it. The entry path is marked by a
		/// doubled "\\" or "//" after the archive file name.
		/// </summary>
		private static readonly Regex archiveRx =
			new Regex(@"(?<core>(^|.*?[^\\/])[\\/][^\\/]+)(?<extra>(\\\\|//).+)",
				   RegexOptions.Compiled | RegexOptions.ExplicitCapture);

		private static readonly Regex macPathRx = new Regex(@"(^[\\/][^\\/])", RegexOptions.Compiled | RegexOptions.ExplicitCapture);

		/// <summary>
		/// Matches a leading label made of word characters and spaces followed by a colon and
		/// optional spaces, for example "SQL Server: ".
		/// </summary>
		private static readonly Regex dbPrefixRx = new Regex("^[\\w\\s]+\\:\\s*",
			RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.IgnoreCase);
	}
}
