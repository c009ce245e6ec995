/*
 * Defines the serializable tree nodes for endpoints and tags, with a base NodeItem holding id,
 * name and a disallowed flag. TagNodeItem keeps its filter or LDAP paths as objects in memory but
 * as a serialized string in Query for storage. UpdateBeforeSave and UpdateAfterLoad move the data
 * between the two forms, and NodeType is derived from the tag type and id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.Security;

namespace EvneNo.Console.Endpoints
{
	/// <summary>
	/// KnownType lets data contract serialization handle the derived node types when they are typed
	/// as NodeItem.
	/// </summary>
	[DataContract(Namespace="http://www.evneno.com")]
	[KnownType(typeof (EndpointNodeItem))]
	[KnownType(typeof (TagNodeItem))]
	public class NodeItem
	{
		public NodeItem()
		{
		}

		public NodeItem(int id, string name)
		{
			Id = id;
			// An empty or null name is stored as "[Unnamed]".
			Name = string.IsNullOrEmpty(name) ? "[Unnamed]" : name;
		}

		[DataMember]
		public int Id { get; set; }

		[DataMember]
		public bool Disallowed { get; set; }

		public virtual NodeType NodeType => NodeType.Invalid;

		/// <summary>
		/// Copies Id and Name only.
		/// </summary>
		public NodeItem(NodeItem node)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			Id = node.Id;
			Name = node.Name;
		}

		[DataMember]
		public string Name { get; set; }
	}
	
	[DataContract(Namespace="http://www.evneno.com")]
	public class TagNodeItem : NodeItem
	{
		public TagNodeItem()
		{
		}

		public TagNodeItem(TagNodeItem node)
			: base(node)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			Query = node.Query;
			Type = node.Type;
			Filter = node.Filter;
			// The Filter object and the LdapPaths list are shared by reference with the source
			// node, not duplicated.
			LdapPaths = node.LdapPaths;
		}

		public TagNodeItem(int id, string name, TagType type)
			: base (id, name)
		{
			// A value outside TagType falls back to Simple.
			Type = (TagType)(EnumUtility.IsDefined(type) ? type : TagType.Simple);
		}

		[DataMember]
		public string Query { get; set; }

		[DataMember]
		public TagType Type { get; set; }
		
		[DataMember]
		public FilterItemValueGroup Filter { get; set; }
		
		[DataMember]
		public List<NameStringValuePair> LdapPaths { get; set; }

		[DataMember]
		public TagEditPermissions EditPermissions { get; set; }

		public override NodeType NodeType
		{
			get
			{
				switch (Type)
				{
					case TagType.Simple:
						return NodeType.SimpleTag;
					case TagType.IPRange:
					case TagType.LdapQuery:
					case TagType.Auto:
					case TagType.Filter:
						// A dynamic tag with the default id 0 stands for the all-endpoints node
						// instead of a specific tag.
						return Id != default(int) ? NodeType.DynamicTag : NodeType.AllEndpoints;
				}

				return NodeType.Invalid;
			}
		}
		
		public FilterItemValueGroup GetFilterFromQuery()
		{
			return ConversionHelper.GetObjectFromString<FilterItemValueGroup>(Query);
		}
		
		public List<NameStringValuePair> GetLdapPathsFromQuery()
		{
			return ConversionHelper.GetObjectFromString<List<NameStringValuePair>>(Query);
		}
		
		/// <summary>
		/// Serializes the type's in-memory form into Query and clears that object, so only the
		/// string is stored. An empty filter or path list stores a null Query.
		/// </summary>
		public void UpdateBeforeSave()
		{
			switch (Type)
			{
				case TagType.Filter:
					Query = Filter.IsEmpty() ? null : ConversionHelper.GetStringFromObject(Filter);
					Filter = null;
					break;
				
				case TagType.LdapQuery:
					Query = LdapPaths.IsEmpty() ? null : ConversionHelper.GetStringFromObject(LdapPaths);
					LdapPaths = null;
					break;
			}
		}
		
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "AfterLoad")]
		public void UpdateAfterLoad()
		{
			switch (Type)
			{
				case TagType.Filter:
					Filter = GetFilterFromQuery();
					Query = null;
					break;
				
				case TagType.LdapQuery:
					LdapPaths = GetLdapPathsFromQuery();
					Query = null;
					break;
			}
		}

		/// <summary>
		/// Has no DataMember, so data contract serialization leaves it out.
		/// </summary>
		public Guid? OwnerId { get; set; }
	}
}
