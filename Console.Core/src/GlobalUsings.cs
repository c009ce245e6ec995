// Names that files moved from the Sync namespaces still use for the Sync classes.
global using SubControls = Console.Core.Sync.SubControls;
global using ComPort = Console.Core.Sync.ComPort;
// The partner branding base keeps the namespace that DCBaseConfig looks for by name.
global using ThirdPartyConfig = VALBERIO.Sync.ThirdPartyConfig;
