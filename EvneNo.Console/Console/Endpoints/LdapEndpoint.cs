/*
 * Endpoint element read from an LDAP directory. It carries an e-mail, an owner id and a directory
 * path on top of the base element.
 */
namespace EvneNo.Console.Endpoints
{
  using System;
  using Ldap;

  public class LdapEndpoint : BaseLdapElement
  {
    public LdapEndpoint()
    {
    }

    public LdapEndpoint(string name)
      : base(null, name)
    {
    }

    public string Email { get; set; }

    public bool UpdateEmail { get; set; }

    public Guid? OwnerId { get; set; }

    public string ActiveDirectoryPath { get; set; }

    /// <summary>
    /// The forest is validated before any attribute is read.
    /// </summary>
    public void LoadData(ForestInfo forestInfo, LdapObject item)
    {
      if (forestInfo == null)
      {
        throw new ArgumentNullException(nameof(forestInfo));
      }

      if (item == null)
      {
        throw new ArgumentNullException(nameof(item));
      }

      forestInfo.CheckIfValid();

      // E-mail is read only when the forest names an e-mail attribute. UpdateEmail records whether
      // Email was read, so a null Email with UpdateEmail false means the attribute is not
      // configured. The as cast yields null for a value that is not a string.
      if (!StringUtility.IsNullOrEmpty(forestInfo.Forest.ComputerEmailAttr))
      {
        Email = PropertyManager.GetPropertyValue(item.Result, forestInfo.Forest.ComputerEmailAttr, false) as string;
        UpdateEmail = true;
      }
      else
      {
        UpdateEmail = false;
      }

      // The owner is resolved on every call, whether or not e-mail was read.
      OwnerId = forestInfo.ResolveOwner(item.Result, forestInfo.Forest.ComputerOwnerAttribute);
    }
  }
}
