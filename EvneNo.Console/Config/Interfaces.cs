using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EvneNo.Config
{
    /// <summary>A set of settings sections of one owner (a user, or none for global settings), stored in one repository.</summary>
    public interface ISectionsAggregate
    {
        /// <summary>The user the settings belong to; null for global settings.</summary>
        Guid? UserId { get; }

        SettingsRepository Repository { get; }

        /// <summary>The sections, in the order they were created.</summary>
        IList<SettingsSection> Sections { get; }
    }

    /// <summary>The owner of setting values: their section.</summary>
    public interface ISettingValueParent
    {
        Guid? UserId { get; }
    }

    /// <summary>One stored setting: "Section.Property" and its value as text.</summary>
    public interface ISettingValue
    {
        string Name { get; }

        bool Encrypted { get; }

        /// <summary>Whether the value equals the default (a default value is not stored).</summary>
        bool IsDefault { get; }

        ISettingValueParent Parent { get; }

        /// <summary>The value as stored; null for a null value.</summary>
        string ToString();
    }

    /// <summary>A class value that tells itself whether it holds nothing beyond the default.</summary>
    public interface ISettingObjectValue
    {
        bool IsDefault { get; }
    }

    public enum PasswordStrength
    {
        None,
        Basic,
        Strong,
    }

    public interface IAuthConfiguration
    {
        string AdminUserName { get; }

        string AdminUserPassword { get; }

        string UsersService { get; }

        int FailedLogOnCount { get; }

        PasswordStrength PasswordStrength { get; }
    }

    public interface IActiveDirectoryConfiguration
    {
        ObservableCollection<Ldap.Forest> Forests { get; }

        int SearchTimeout { get; }

        bool IsValid { get; }
    }

    public interface IEncryptionConfiguration
    {
        bool AesFipsCompliant { get; }
    }
}
