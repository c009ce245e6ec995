/*
 * Builds system-wide names for kernel objects by mapping each application code to a fixed GUID.
 */
using System;
using System.Collections.Generic;

namespace EvneNo.Console
{
    public static class WaitHandleHelper
    {
        static readonly Dictionary<ApplicationCode, Guid> ids = new Dictionary<ApplicationCode, Guid>
        {
            { ApplicationCode.Cat, new Guid ("12473ab8-26dc-4a5c-a341-d7c0dcd23f29") },
            { ApplicationCode.Console, new Guid ("b77a6d93-d7bb-4e5d-9552-da12e091fdfe") },
            { ApplicationCode.Services, new Guid ("69e1d179-af5a-4f72-afad-8e32b6ebc073") },
            { ApplicationCode.ServerService, new Guid ("48cd3223-39a8-410d-953e-391c31230f47") },
        };

        public static string GetGlobalNameForApp (ApplicationCode code, string suffix = null)
        {
            // The Global\\ prefix lets processes in different sessions open the same object; a
            // code missing from the map throws KeyNotFoundException.
            var name = string.Format("Global\\Melviza-{0}", ids[code]);
            // A non-empty suffix is appended after a hyphen, giving separate objects per suffix
            // for the same application.
            if (!StringUtility.IsNullOrEmpty(suffix))
                name += "-" + suffix;
            return name;
        }
    }
}
