/*
 * Holds a grid's serializable layout settings (sort fields, column order, hidden columns and
 * per-column filters) as a setting value. Clone copies each list; Equals and GetHashCode combine
 * all four lists; Clear resets every list to null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using EvneNo.Config;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Config
{
   [DataContract(Namespace = "http://schemas.vendor.example")]
   public class GridConfiguration : ISettingObjectValue, IEquatable<GridConfiguration>, ICloneable<GridConfiguration>
   {
      [DataMember]
      public List<FieldOrder> Sort { get; set; }
      [DataMember]
      public List<string> Order { get; set; }
      [DataMember]
      public List<string> Hidden { get; set; }
      [DataMember]
      public List<NameValuePair<FilterItemValueGroup>> ColumnFilters { get; set; }
      /// <summary>
      /// Sort and Hidden must be null here, so an empty but non-null list makes the configuration
      /// non-default; Order and ColumnFilters are judged by IsEmpty instead.
      /// </summary>
      bool ISettingObjectValue.IsDefault
      {
         get
         {
            return Sort == null && Hidden == null && Order.IsEmpty() && ColumnFilters.IsEmpty();
         }
      }
      public GridConfiguration Clone()
      {
         GridConfiguration clone = new GridConfiguration();

         // Each non-null list is copied into a new list, so adding or removing items in the clone
         // leaves this instance untouched, though the elements themselves are shared; null lists
         // stay null.
         if (Sort != null)
         {
            clone.Sort = new List<FieldOrder>(this.Sort);
         }

         if (Order != null)
         {
            clone.Order = new List<string>(Order);
         }

         if (Hidden != null)
         {
            clone.Hidden = new List<string>(Hidden);
         }

         if (ColumnFilters != null)
         {
            clone.ColumnFilters = new List<NameValuePair<FilterItemValueGroup>>(ColumnFilters);
         }

         return clone;
      }

      public override bool Equals(object obj)
      {
         return this.Equals(obj as GridConfiguration);
      }
      public bool Equals(GridConfiguration other)
      {
         if (other == null)
         {
            return false;
         }

         if (Object.ReferenceEquals(this, other))
         {
            return true;
         }

         // Two configurations match only when all four lists compare equal.
         return this.Sort.Compare(other.Sort) &&
            Order.Compare(other.Order) &&
            Hidden.Compare(other.Hidden) &&
            ColumnFilters.Compare(other.ColumnFilters);
      }
      public override int GetHashCode()
      {
         // XOR of the four list hashes, so configurations with equal lists hash alike.
         return (Sort.CalculateHashCode() ^ Order.CalculateHashCode() ^ Hidden.CalculateHashCode() ^ ColumnFilters.CalculateHashCode());
      }
      public void Clear()
      {
         Sort = null;
         Hidden = null;
         Order = null;
         ColumnFilters = null;
      }
   }
}
