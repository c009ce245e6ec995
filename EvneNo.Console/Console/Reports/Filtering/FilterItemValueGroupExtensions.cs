/*
 * Adds search, insert, emptiness and encryption helpers to FilterItemValueGroup. The find and add
 * helpers work only on the group's direct Values, matching items by Id and by an operator enum
 * converted to int. Encrypt and Decrypt walk groups through Process and rewrite string values
 * only.
 */
using EvneNo.Console.Reports.Entities;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvneNo.Console.Reports.Filtering
{
    public static class FilterItemValueGroupExtensions
    {
        public static FilterItemValue FindFilterItemValue<T>(this FilterItemValueGroup filter, string key, T @operator)
            where T: struct // ConditionOperator 
        {
            // The enum is converted before the null check, so a T that Convert.ToInt32 cannot
            // handle throws even when filter is null.
            int operIntValue = Convert.ToInt32(@operator);

            if (filter == null)
            {
                return null;
            }

            // Returns the first match; values nested in child groups are not searched.
            return filter.Values
                         .OfType<FilterItemValue>()
                         .FirstOrDefault(i => i.Id == key && i.Operator == operIntValue);
        }

        public static FilterItemValueGroup FindFilterItemValueGroup(this FilterItemValueGroup filter,
            SqlLogicalOperator? @operator = null)
        {
            if (filter == null)
            {
                return null;
            }

            IEnumerable<FilterItemValueGroup> groups = filter.Values
                                                             .OfType<FilterItemValueGroup>();

            // With no operator, any direct child group is taken; otherwise only a group with that
            // logical operator matches.
            if (@operator != null)
            {
                groups = groups.Where(g => g.Operator == @operator.Value);
            }
            return groups.FirstOrDefault();
        }

        public static FilterItemValue AddFilterItemValue<T>(this FilterItemValueGroup filter, string key, T @operator, object value)
            where T : struct // ConditionOperator 
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            // Always appends, even when an item with the same key and operator already exists, so
            // a later FindFilterItemValue returns the earlier one.
            var item = new FilterItemValue
                {
                    Id = key,
                    Operator = Convert.ToInt32(@operator),
                    Value = value,
                }; 

            filter.Values.Add(item);

            return item;
        }

        public static bool IsEmpty(this FilterItemValueGroup filter)
        {
            // A null group counts as empty.
            return filter == null || filter.Values.IsEmpty();
        }

        public static void Decrypt(this FilterItemValueGroup filter, string password)
        {
            if (filter != null)
            {
                filter.Process(group =>
                    {
                        foreach (FilterItemValue itemValue in group.Values.OfType<FilterItemValue>())
                        {
                            // Only string values are decrypted; lists, numbers and null stay as
                            // they are.
                            var strValue = itemValue.Value as string;

                            if (strValue != null)
                            {
                                itemValue.Value = EncryptionHelper.DecryptData(strValue, password);
                            }
                        }

                        return true;
                    });
            }
        }

        public static void Encrypt(this FilterItemValueGroup filter, string password)
        {
            if (filter != null)
            {
                filter.Process(group =>
                    {
                        foreach (FilterItemValue itemValue in group.Values.OfType<FilterItemValue>())
                        {
                            // Same rule as Decrypt: only string values are replaced, here by their
                            // encrypted form under the given password.
                            var strValue = itemValue.Value as string;

                            if (strValue != null)
                            {
                                itemValue.Value = EncryptionHelper.EncryptData(strValue, password);
                            }
                        }

                        return true;
                    });
            }
        }
    }
}
