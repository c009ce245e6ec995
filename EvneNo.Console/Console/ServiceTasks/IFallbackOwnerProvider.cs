/*
 * Implementers expose a NameValuePair<Guid> fallback owner that callers can both read and replace.
 */
using System;

namespace EvneNo.Console.ServiceTasks
{
    public interface IFallbackOwnerProvider
    {
        NameValuePair<Guid> FallbackOwner { get; set; }
    }
}
