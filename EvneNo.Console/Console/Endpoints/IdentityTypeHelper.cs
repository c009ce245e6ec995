using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EvneNo.ClientSettings.Common.Masking;
using EvneNo.Console.Reports.Entities;

namespace EvneNo.Console.Endpoints
{
    /// <summary>The identity types and the ids, codes and titles their attributes give them.</summary>
    public static class IdentityTypeHelper
    {
        /// <summary>The first code of the logic statements (custom types made of other types).</summary>
        public const int FirstLogicStatementType = 20000;

        /// <summary>An identity type: its GUID (Id), the number the clients report (TypeId), code and title.</summary>
        public class NameInfo
        {
            public IdentityType Type { get; set; }

            public Guid Id { get; set; }

            public int TypeId { get; set; }

            public string Code { get; set; }

            public string Title { get; set; }

            public bool IsAnyFind { get; set; }

            public bool IsVisible { get; set; }
        }

        public class NameInfoCollection : List<NameInfo>
        {
            public NameInfoCollection(IEnumerable<NameInfo> infos) : base(infos)
            {
            }

            public NameInfo FindByType(IdentityType type) => this.FirstOrDefault(i => i.Type == type);
        }

        /// <summary>The identity types a match filter offers.</summary>
        [DisplayName("IdentityTypes")]
        public class ValuesListProvider : IValuesListProvider
        {
            public List<NameValuePair<object>> GetValues() =>
                GetBasicInfos(true).Select(i => new NameValuePair<object>(i.Title, i.TypeId)).ToList();
        }

        static readonly Lazy<List<NameInfo>> infos = new Lazy<List<NameInfo>>(() =>
            EnumUtility.GetValuesAsList<IdentityType>().Select(type =>
            {
                var field = typeof(IdentityType).GetField(type.ToString());
                var config = TypeHelper.GetCustomAttribute<IdentityTypeConfigAttribute>(field, false);
                var ids = field.GetCustomAttributes(typeof(IdentityTypeIdAttribute), false).Cast<IdentityTypeIdAttribute>().Select(a => a.Id).ToList();
                return new NameInfo
                {
                    Type = type,
                    Id = config?.Guid ?? Guid.Empty,
                    TypeId = ids.Count == 0 ? 0 : ids.Min(),
                    Code = config?.Code,
                    Title = type.GetNameFromValue(),
                    IsAnyFind = config?.IsAnyFind ?? false,
                    IsVisible = TypeHelper.GetCustomAttribute<EnumDisplayAttribute>(field, false)?.Visible ?? true,
                };
            }).Where(i => i.Id != Guid.Empty).ToList());

        /// <summary>All identity types that have a GUID.</summary>
        public static List<NameInfo> GetInfos() => infos.Value;

        /// <summary>The identity types; with <paramref name="visibleOnly"/> those shown to users.</summary>
        public static NameInfoCollection GetBasicInfos(bool visibleOnly) => new NameInfoCollection(infos.Value.Where(i => !visibleOnly || i.IsVisible));

        public static bool IsLogicStatementType(int type) => type >= FirstLogicStatementType;

        /// <summary>A custom type of its own code: neither a known identity type nor a logic statement.</summary>
        public static bool IsCustomDllType(int type) => type != 0 && !IsLogicStatementType(type) && infos.Value.All(i => i.TypeId != type);
    }
}
