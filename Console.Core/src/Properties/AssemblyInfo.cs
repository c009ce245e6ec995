using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Console.Core.Tests")]
[assembly: InternalsVisibleTo("NetworkDevice")]
[assembly: InternalsVisibleTo("SerialDevice")]
