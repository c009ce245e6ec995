/*
 * Loads a Web.config file's service model services section at construction, then reads and
 * rewrites WCF endpoint addresses and bindings, metadata publishing, throttling, diagnostics and
 * the httpRuntime timeout in the held Configuration object. Changes stay in memory until Save
 * writes the modified settings and refreshes the stored write time, which Modified compares with
 * the file's current last-write time. GetAddresses uses DetectProtocolType to classify each
 * service by its binding configuration names, and GetBaseUrl reduces those addresses to one
 * directory URL. UpdateConfiguration works the other way, fitting a base URL to the chosen
 * protocol and rewriting each service's endpoints from it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.Web.Configuration;
using EvneNo.Config;

namespace EvneNo.Console.Config
{
	/// <summary>
	/// The WebConfigHelper class provides the base operations for working with Web.Config file
	/// </summary>
	public class WebConfigHelper
	{
		#region consts
		public const string WebConfigName = "Web.config";

		/// <summary>
		/// Contract name that marks metadata exchange endpoints; these are left out of protocol
		/// detection and become the mex endpoint when rewriting.
		/// </summary>
		private const string ServicesMetaDataContractName = "IMetadataExchange";
		/// <summary>
		/// Binding configuration names that mark plain and secure service endpoints;
		/// DetectProtocolType maps them to Http and Https, and SetEndpointsBindings writes them
		/// back.
		/// </summary>
		private const string ServicesBindConfigName = "bindConfig";
		private const string ServicesBindConfigSecureName = "bindConfigSecure";
		private const string ServicesMexBindName = "mexHttpBinding";
		private const string ServicesMexBindSecureName = "mexHttpsBinding";
		private const string SystemDiagnosticsSectionName = "system.diagnostics";
		private const string SystemServiceModelBehaviorsSectionName = "system.serviceModel/behaviors";

		private const string LogAllSwitchType = "All";
		private const string LogOffSwitchType = "Off";
		#endregion

		private readonly string path;
		/// <summary>
		/// use as source to track file time. this presents the file time stamp at the initial reading state.
		/// </summary>
		private DateTime webConfigTimeStamp;

		/// <summary>
		/// Creates an instance of the WebConfigHelper class to work with the file.
		/// </summary>
		/// <param name="path">The location of the file.</param>
		/// <param name="appendConfigName">if true "Web.config" will be appended to the path.</param>
		public WebConfigHelper(string path, bool appendConfigName = false)
		{
			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentException("path cannot be null or empty.", "path");
			}

			// With appendConfigName, a directory such as C:\Site becomes C:\Site\Web.config;
			// otherwise path must already name the file.
			this.path = appendConfigName ? System.IO.Path.Combine(path, WebConfigName) : path;

			Configuration config;
			// The services section and the Configuration it came from are both kept; later section
			// lookups go through Config, and Save writes that object.
			ServicesSection = ConfigHelper.GetSection<ServicesSection>(this.path, "system.serviceModel/services", out config);
			Config = config;
			// Recorded after loading, so Modified reports only writes made after this point.
			webConfigTimeStamp = GetWebConfigTimeStamp();
		}

		/// <summary>
		/// Use it to track file actual modification.
		/// </summary>
		public bool Modified => webConfigTimeStamp != GetWebConfigTimeStamp();

		private DateTime GetWebConfigTimeStamp()
		{
			return System.IO.File.GetLastWriteTime(path);
		}

		public Configuration Config { get; }

		public ServicesSection ServicesSection { get; }

		/// <summary>
		/// Classifies one service by its non-metadata endpoints and returns through address the
		/// address to report: the single endpoint's own, or the secure one when a plain and a
		/// secure endpoint both exist.
		/// </summary>
		private static ServicesProtocolType DetectProtocolType(ServiceElement service, out Uri address)
		{
			List<ServiceEndpointElement> endpoints = service.Endpoints.Cast<ServiceEndpointElement>()
				.ToList().Where(e => e.Contract != ServicesMetaDataContractName).ToList();
			if (endpoints.Count == 0)
			{
				throw new ApplicationException(string.Format("No endpoint configuration was not found in the {0} configuration.", service.Name));
			}

			if (endpoints.Count == 1)
			{
				ServiceEndpointElement endpoint = endpoints[0];
				address = endpoint.Address;

				// Only the two known binding configuration names are accepted; any other name,
				// empty included, throws.
				if (endpoint.BindingConfiguration == ServicesBindConfigSecureName)
				{
					return ServicesProtocolType.Https;
				}
				if (endpoint.BindingConfiguration == ServicesBindConfigName)
				{
					return ServicesProtocolType.Http;
				}
				throw new ApplicationException(string.Format("Unknown binding configuration: {0}.", endpoint.BindingConfiguration));
			}

			// Two endpoints count as Both only when one is secure and the other plain; two of the
			// same kind, or three or more endpoints, reach the exception.
			if (endpoints.Count == 2)
			{
				ServiceEndpointElement secureEndpoint = endpoints.FirstOrDefault(e => e.BindingConfiguration == ServicesBindConfigSecureName);
				if (secureEndpoint != null)
				{
					if (endpoints.Exists(e => e.BindingConfiguration == ServicesBindConfigName))
					{
						address = secureEndpoint.Address;
						return ServicesProtocolType.Both;
					}
				}
			}
			throw new ApplicationException(string.Format("Unrecognized endpoints configuration for the {0} service.", service.Name));
		}

		/// <summary>
		/// Gets the list of addresses from the configuration file.
		/// </summary>
		/// <param name="protocolType">The type of the protocol is the same for all the services.</param>
		public List<Uri> GetAddresses(ref ServicesProtocolType? protocolType)
		{
			// protocolType is in and out: when null, the first service sets it and every later one
			// must match; an empty services list returns an empty list and leaves it unchanged.
			List<Uri> addresses = new List<Uri>();
			foreach (ServiceElement service in ServicesSection.Services)
			{
				// The service named CacheKeys, in any letter case, is left out of detection and of
				// the result.
				if (StringUtility.EqualsIgnoreCase(service.Name, "CacheKeys"))
				{
					continue;
				}

				Uri address;
				if (!protocolType.HasValue)
				{
					protocolType = DetectProtocolType(service, out address);
				}
				else if (protocolType.Value != DetectProtocolType(service, out address))
				{
					throw new ApplicationException("Detected services configurations use different settings. This is currently unsupported.");
				}
				addresses.Add(address);
			}

			return addresses;
		}

		[SuppressMessage("Microsoft.Design", "CA1055:UriReturnValuesShouldNotBeStrings")]
		public static string GetBaseUrl(List<Uri> addresses)
		{
			// Keeps only absolute, non-blank addresses with a DNS host, so relative and IP-address
			// endpoints are ignored.
			addresses = addresses.Where(a => a.IsAbsoluteUri && !String.IsNullOrEmpty(a.OriginalString.Trim())
				&& a.HostNameType == UriHostNameType.Dns).ToList();
			// Prefers the first https address, else the first remaining one; with nothing left the
			// result is an empty string.
			Uri addr = addresses.FirstOrDefault(a => a.Scheme == Uri.UriSchemeHttps);
			if (addr == null && addresses.Count > 0)
			{
				addr = addresses[0];
			}
			if (addr == null)
			{
				return string.Empty;
			}

			// Drops the last path segment, so an address whose path is /app/Orders.svc yields a
			// URL pointing at /app.
			UriBuilder builder = new UriBuilder(addr)
			{
				Path = Path.GetDirectoryName(addr.AbsolutePath)
			};
			return builder.Uri.ToString();
		}

		/// <summary>
		/// Reads the message logging element of the service model diagnostics section and the
		/// switchValue property of each source under system.diagnostics; either section missing
		/// throws.
		/// </summary>
		private void GetDiagnosticsSections(out MessageLoggingElement messageLogging, out List<PropertyInformation> sourceSwitchValues)
		{
			DiagnosticSection diagnostics = ConfigHelper.GetSection<DiagnosticSection>(Config, "system.serviceModel/diagnostics");
			if (diagnostics == null)
			{
				throw new ApplicationException("The diagnostics section could not be read.");
			}
			messageLogging = diagnostics.MessageLogging;

			ConfigurationSection systemDiagnostics = ConfigHelper.GetSection<ConfigurationSection>(Config, SystemDiagnosticsSectionName);
			if (systemDiagnostics == null)
			{
				throw new ApplicationException("The diagnostics section could not be read.");
			}
			ConfigurationElementCollection listeners = (ConfigurationElementCollection)systemDiagnostics.ElementInformation.Properties["sources"].Value;
			sourceSwitchValues = listeners.Cast<ConfigurationElement>().Select(item => item.ElementInformation.Properties["switchValue"]).ToList();
		}

		public bool IsDiagnosticsEnabled()
		{
			MessageLoggingElement messageLogging;
			List<PropertyInformation> sourceSwitchValues;
			GetDiagnosticsSections(out messageLogging, out sourceSwitchValues);
			if (messageLogging.LogEntireMessage && messageLogging.LogMalformedMessages &&
				messageLogging.LogMessagesAtServiceLevel && messageLogging.LogMessagesAtTransportLevel)
			{
				// Reached only when all four logging flags are on; then every source switch must
				// read All, ignoring case, and a missing value counts as empty and fails.
				return sourceSwitchValues.All(v => String.Compare((v.Value ?? string.Empty).ToString(), LogAllSwitchType, true) == 0);
			}
			return false;
		}

		public void SetDiagnosticsEnabled(bool set)
		{
			MessageLoggingElement messageLogging;
			List<PropertyInformation> sourceSwitchValues;
			GetDiagnosticsSections(out messageLogging, out sourceSwitchValues);

			messageLogging.LogEntireMessage = messageLogging.LogMalformedMessages =
				messageLogging.LogMessagesAtServiceLevel = messageLogging.LogMessagesAtTransportLevel = set;
			// E.g. true writes All to every source switch and false writes Off; nothing reaches
			// the file until Save.
			sourceSwitchValues.ForEach(v => v.Value = set ? LogAllSwitchType : LogOffSwitchType);
		}

		/// <summary>
		/// With a non-empty base URL ending in a slash, base /app/ and Orders.svc give
		/// /app/Orders.svc and /app/mex; with an empty one, the service endpoint gets an empty
		/// relative address and mex the relative address mex.
		/// </summary>
		private static void SetEndpointsAddresses(string baseUrl, string serviceName, ServiceEndpointElement serviceEndpoint, ServiceEndpointElement mexEndpoint)
		{
			bool explicitPath = !string.IsNullOrEmpty(baseUrl);
			serviceEndpoint.Address = explicitPath ? new Uri(baseUrl + serviceName) : new Uri(string.Empty, UriKind.Relative);
			if (mexEndpoint != null)
			{
				mexEndpoint.Address = explicitPath ? new Uri(baseUrl + "mex") : new Uri("mex", UriKind.Relative);
			}
		}

		/// <summary>
		/// The service endpoint changes its binding configuration, the mex endpoint its binding
		/// itself; a null mex endpoint is skipped.
		/// </summary>
		private static void SetEndpointsBindings(ServiceEndpointElement serviceEndpoint, ServiceEndpointElement mexEndpoint, bool useHttps)
		{
			serviceEndpoint.BindingConfiguration = useHttps ? ServicesBindConfigSecureName : ServicesBindConfigName;
			if (mexEndpoint != null)
			{
				mexEndpoint.Binding = useHttps ? ServicesMexBindSecureName : ServicesMexBindName;
			}
		}

		/// <summary>
		/// E.g. http on its default port 80 becomes https on 443, while an explicit port such as
		/// 8080 is kept.
		/// </summary>
		private static string ChangeProtocol(Uri uri, bool useHttps)
		{
			UriBuilder builder = new UriBuilder(uri) { Scheme = useHttps ? Uri.UriSchemeHttps : Uri.UriSchemeHttp };
			if (uri.IsDefaultPort)
			{
				// change the port to the scheme’s default
				builder.Port = new UriBuilder(builder.Scheme, "localhost").Uri.Port;
			}
			return builder.Uri.ToString();
		}

		private static void AddSeparator(ref string url)
		{
			// Trims trailing slashes and backslashes and adds exactly one slash, so /app, /app/
			// and /app// all end as /app/.
			url = url.TrimEnd('/', '\\') + "/";
		}

		/// <summary>
		/// Copies optional string attributes only when non-empty and ListenUriMode only when not
		/// Explicit, so unset values keep the new element's defaults; a null source returns null,
		/// which lets a missing mex endpoint pass through.
		/// </summary>
		private static ServiceEndpointElement Clone(ServiceEndpointElement el, bool allowEditServicesEndpointsUrl)
		{
			if (el == null)
			{
				return null;
			}
			ServiceEndpointElement result = new ServiceEndpointElement();
			if (allowEditServicesEndpointsUrl)
			{
				result.Address = el.Address;
			}
			if (!string.IsNullOrEmpty(el.BehaviorConfiguration))
			{
				result.BehaviorConfiguration = el.BehaviorConfiguration;
			}
			result.Binding = el.Binding;
			if (!string.IsNullOrEmpty(el.BindingConfiguration))
			{
				result.BindingConfiguration = el.BindingConfiguration;
			}
			if (!string.IsNullOrEmpty(el.BindingName))
			{
				result.BindingName = el.BindingName;
			}
			if (!string.IsNullOrEmpty(el.BindingNamespace))
			{
				result.BindingNamespace = el.BindingNamespace;
			}
			result.Contract = el.Contract;
			result.ListenUri = el.ListenUri;
			if (el.ListenUriMode != ListenUriMode.Explicit)
			{
				result.ListenUriMode = el.ListenUriMode;
			}
			result.LockItem = el.LockItem;
			if (!string.IsNullOrEmpty(el.Name))
			{
				result.Name = el.Name;
			}
			return result;
		}

		/// <summary>
		/// Rewrites each service that has a behavior configuration and returns the base URL
		/// applied: the https form in Both mode, the fitted URL otherwise, or empty when baseUrl is
		/// empty, leaving endpoint addresses relative.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings", MessageId = "1#")]
		public string UpdateConfiguration(ServicesProtocolType? protocol, string baseUrl, bool allowEditServicesEndpointsUrl)
		{
			string newBaseUrl = string.Empty;
			string newHttpsBaseUrl = string.Empty;

			if (!string.IsNullOrEmpty(baseUrl))
			{
				// A non-empty base URL must be absolute with a DNS host before its scheme is
				// fitted to the protocol.
				Uri uri = new Uri(baseUrl);
				if (!uri.IsAbsoluteUri || uri.HostNameType != UriHostNameType.Dns)
				{
					throw new ApplicationException("Base URL is invalid.");
				}
				switch (protocol.Value)
				{
					case ServicesProtocolType.Http:
						if (uri.Scheme != Uri.UriSchemeHttp)
						{
							baseUrl = ChangeProtocol(uri, false);
						}
						break;
					case ServicesProtocolType.Https:
						if (uri.Scheme != Uri.UriSchemeHttps)
						{
							baseUrl = ChangeProtocol(uri, true);
						}
						break;
					case ServicesProtocolType.Both:
						// In Both mode baseUrl ends as the http form and newHttpsBaseUrl as the
						// https form, whichever scheme was passed in.
						if (uri.Scheme == Uri.UriSchemeHttp)
						{
							newHttpsBaseUrl = ChangeProtocol(uri, true);
						}
						else
						{
							newHttpsBaseUrl = baseUrl;
							baseUrl = ChangeProtocol(uri, false);
						}
						break;
				}
				// E.g. Both with an http base ending in /app leaves baseUrl as the http form
				// ending in /app/ and returns the https form ending in /app/.
				if (protocol.Value == ServicesProtocolType.Both)
				{
					AddSeparator(ref baseUrl);
					AddSeparator(ref newHttpsBaseUrl);
					newBaseUrl = newHttpsBaseUrl;
				}
				else
				{
					AddSeparator(ref baseUrl);
					newBaseUrl = baseUrl;
				}
			}

			List<ServiceBehaviorElement> serviceBehaviors = ConfigHelper.GetSection<BehaviorsSection>(Config, SystemServiceModelBehaviorsSectionName)
					.ServiceBehaviors.OfType<ServiceBehaviorElement>().ToList();
			// Services without a behavior configuration are skipped: neither metadata nor
			// endpoints change.
			foreach (ServiceElement service in ServicesSection.Services)
			{
				//Reset HttpGetEnabled/HttpsGetEnabled when user changes WFP settings but doesn’t checks the HTTPS.
				if (!StringUtility.IsNullOrEmpty(service.BehaviorConfiguration))
				{
					ServiceBehaviorElement existingBehaviour = serviceBehaviors.FirstOrDefault(b => b.Name == service.BehaviorConfiguration);
					ServiceMetadataPublishingElement metadata = existingBehaviour?.FirstOrDefault(el => el.BehaviorType == typeof(ServiceMetadataBehavior)) as ServiceMetadataPublishingElement;
					if (metadata != null)
					{
						// Only Https turns off HTTP GET metadata; Http, Both and a null protocol
						// enable HTTP GET and disable HTTPS GET.
						if (protocol == ServicesProtocolType.Https)
						{
							metadata.HttpsGetEnabled = true;
							metadata.HttpGetEnabled = false;
						}
						else
						{
							metadata.HttpsGetEnabled = false;
							metadata.HttpGetEnabled = true;
						}
					}

					// E.g. service name A.B.Orders gives Orders.svc.
					int index = service.Name.LastIndexOf('.');
					string serviceName = index == -1 ? service.Name : service.Name.Substring(index + 1);
					serviceName += ".svc";

					ServiceEndpointElement serviceEndpoint = null;
					ServiceEndpointElement mexEndpoint = null;
					List<ServiceEndpointElement> unrecognizedEndpoints = new List<ServiceEndpointElement>();
					// The first metadata endpoint becomes mex and the first other endpoint the
					// service endpoint; extras of either kind are removed after the scan, so
					// rerunning Both drops secure copies added earlier before adding new ones.
					foreach (ServiceEndpointElement endpoint in service.Endpoints)
					{
						if (endpoint.Contract == ServicesMetaDataContractName)
						{
							if (mexEndpoint != null)
							{
								unrecognizedEndpoints.Add(endpoint);
							}
							else
							{
								mexEndpoint = endpoint;
							}
						}
						else
						{
							if (serviceEndpoint == null)
							{
								serviceEndpoint = endpoint;
							}
							else
							{
								unrecognizedEndpoints.Add(endpoint);
							}
						}
					}
					foreach (ServiceEndpointElement endpoint in unrecognizedEndpoints)
					{
						service.Endpoints.Remove(endpoint);
					}

					// Extras have already been removed from the in-memory configuration when this
					// throws.
					if (serviceEndpoint == null)
					{
						throw new ApplicationException(string.Format("A service endpoint was not found for the service {0}.", service.Name));
					}

					// Http and Both reset the kept endpoints to plain bindings before addresses
					// are set; Https switches them to secure ones afterwards; a null protocol
					// leaves bindings as they are.
					if (protocol == ServicesProtocolType.Http || protocol == ServicesProtocolType.Both)
					{
						SetEndpointsBindings(serviceEndpoint, mexEndpoint, false);
					}
					SetEndpointsAddresses(baseUrl, serviceName, serviceEndpoint, mexEndpoint);

					if (protocol == ServicesProtocolType.Both)
					{
						// The secure pair is added as copies, so the service ends with plain and
						// secure service endpoints, plus a mex endpoint for each when one existed.
						serviceEndpoint = Clone(serviceEndpoint, allowEditServicesEndpointsUrl);
						mexEndpoint = Clone(mexEndpoint, allowEditServicesEndpointsUrl);

						SetEndpointsAddresses(newHttpsBaseUrl, serviceName, serviceEndpoint, mexEndpoint);
						SetEndpointsBindings(serviceEndpoint, mexEndpoint, true);

						service.Endpoints.Add(serviceEndpoint);
						if (mexEndpoint != null)
						{
							service.Endpoints.Add(mexEndpoint);
						}
					}
					else if (protocol == ServicesProtocolType.Https)
					{
						SetEndpointsBindings(serviceEndpoint, mexEndpoint, true);
					}
				}
			}

			return newBaseUrl;
		}

		/// <summary>
		/// updates  the maximum number of client connected to a service.
		/// </summary>
		/// <param name="maximumClients">Maximum number of clients the service can host</param>
		public void UpdateThrottling(int maximumClients)
		{
			// Behaviors without a throttling element are left alone.
			List<ServiceBehaviorElement> serviceBehaviors = ConfigHelper.GetSection<BehaviorsSection>(Config, SystemServiceModelBehaviorsSectionName)
					.ServiceBehaviors.OfType<ServiceBehaviorElement>().ToList();
			foreach (ServiceBehaviorElement behaviour in serviceBehaviors)
			{
				ServiceThrottlingElement serviceThrottling = behaviour.FirstOrDefault(el => el.BehaviorType == typeof(ServiceThrottlingBehavior)) as ServiceThrottlingElement;
				if (serviceThrottling != null)
				{
					// E.g. 100 clients give 110 calls, 220 sessions and 330 instances; the cast
					// truncates any fraction of the margin.
					serviceThrottling.MaxConcurrentCalls = (int)(maximumClients * 1.1);
					serviceThrottling.MaxConcurrentSessions = serviceThrottling.MaxConcurrentCalls * 2;
					serviceThrottling.MaxConcurrentInstances = serviceThrottling.MaxConcurrentCalls + serviceThrottling.MaxConcurrentSessions;
				}

			}
		}

		/// <summary>
		/// Sets the WebService execution timeouts (httpRuntime).
		/// </summary>
		public void SetExecutionTimeouts()
		{
			GlobalSettings settings = GlobalSettings.Current;
			// The largest of the three timeouts is taken as seconds, e.g. 30, 600 and 300 give an
			// execution timeout of 600 seconds.
			int timeout = Math.Max(Math.Max((int)settings.General.DbTimeout, (int)settings.WebServices.ImportServiceTimeout), (int)settings.WebServices.ManagementServiceTimeout);
			ConfigHelper.GetSection<HttpRuntimeSection>(Config, "system.web/httpRuntime").ExecutionTimeout = TimeSpan.FromSeconds(timeout);
		}

		/// <summary>
		/// Saves the updated changes.
		/// </summary>
		public void Save()
		{
			// Writes only modified settings, then refreshes the stored write time so Modified
			// ignores this save.
			Config.Save(ConfigurationSaveMode.Modified);
			webConfigTimeStamp = GetWebConfigTimeStamp();
		}

		/// <summary>
		/// Each shared listener's initializeData is combined with applicationPath, so a relative
		/// value resolves under the application folder; listeners with no value or no existing file
		/// are skipped.
		/// </summary>
		public List<string> GetDiagnosticFilesPaths(string applicationPath)
		{
			List<string> hostFilePaths = new List<string>();
			ConfigurationSection systemDiagnostics = ConfigHelper.GetSection<ConfigurationSection>(Config, SystemDiagnosticsSectionName);
			foreach (ConfigurationElement listener in systemDiagnostics.ElementInformation.Properties["sharedListeners"].Value as ConfigurationElementCollection)
			{
				object initializeData = listener.ElementInformation.Properties["initializeData"].Value;
				if (!StringUtility.IsNullOrEmpty(initializeData as string))
				{
					string path = System.IO.Path.Combine(applicationPath, initializeData as string);
					if (System.IO.File.Exists(path))
					{
						hostFilePaths.Add(path);
					}
				}
			}
			return hostFilePaths;
		}
	}
}
