/*
 * Flags for user info initialisation. Permissions (0x03) and Profile (0x05) both include the Basic
 * bit, and All is 0x07. So HasFlag(Basic) holds for every mode except None, while
 * Profile.HasFlag(Permissions) is false because 0x05 & 0x03 is 0x01.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace EvneNo.Console.Security
{
    [Flags, SuppressMessage("Microsoft.Usage", "CA2217:DoNotMarkEnumsWithFlags", Justification = "It's intended to always include Basic in Permissions and Profile flags.")]
    public enum UserInfoInitializeModes
    {
        None = 0x00,
        Basic = 0x01,
        Permissions = Basic | 0x02,
        Profile = Basic | 0x04,
        All = Permissions | Profile
    }
}
