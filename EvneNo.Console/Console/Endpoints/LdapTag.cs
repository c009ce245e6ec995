/*
 * Node of an LDAP tag tree that holds child tags and endpoints. Both lists are created by each
 * constructor and are never replaced.
 */
namespace EvneNo.Console.Endpoints
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public class LdapTag : BaseLdapElement
  {
    public LdapTag()
    {
      Tags = new List<LdapTag>();
      Endpoints = new List<LdapEndpoint>();
    }

    public LdapTag(string name)
      : base(null, name)
    {
      Tags = new List<LdapTag>();
      Endpoints = new List<LdapEndpoint>();
    }

    /// <summary>
    /// Linear search of direct children only, with no recursion into sub-tags. Returns null when no
    /// match is found.
    /// </summary>
    public LdapEndpoint FindEndpointByLdapId(Guid id)
    {
      return Endpoints.FirstOrDefault(t => t.ActiveDirectoryId == id);
    }

    public LdapTag FindTagByLdapId(Guid id)
    {
      return Tags.FirstOrDefault(t => t.ActiveDirectoryId == id);
    }

    public List<LdapTag> Tags { get; }

    public List<LdapEndpoint> Endpoints { get; }
  }
}
