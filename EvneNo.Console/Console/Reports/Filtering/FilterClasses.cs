/*
 * Report filter values are held as a tree: a FilterItemValueGroup joins leaf FilterItemValue
 * entries and nested groups under one logical operator. The tree is walked breadth-first with a
 * queue to clone it, compare two trees, collect leaves and rebuild it as SQL FilterGroup objects
 * or as a new value tree, through a small creator strategy. ListFilterItem builds a list filter
 * from filter configuration and passes its flags setting on to the condition it creates. The date
 * condition classes turn a date operator and value into SQL comparisons over half-open ranges.
 * They can also emit a token that ResolveMnemonics later expands into the final SQL.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using EvneNo.Config;
using EvneNo.Console.Reports.Design;
using EvneNo.Console.Reports.Entities;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Reports.Filtering {
    /// <summary>
    /// Tree node of filter values; Values may mix FilterItemValue leaves and nested groups, and
    /// Operator decides how the children are combined when the tree is turned into SQL.
    /// </summary>
    [GenerateTypeScriptAttribute("FilterClassesAuto", "Reports")]
    [KnownType(typeof(FilterItemValue))]
    [KnownType(typeof(FilterItemValueGroup))]
    [KnownType(typeof(List<object>))]
    [KnownType(typeof(List<int>))]
    [DataContract(Namespace = "http://www.evneno.com")]
    public class FilterItemValueGroup : BaseFilterItemValue, ISettingObjectValue, IEquatable<FilterItemValueGroup>, ICloneable<FilterItemValueGroup> {
        /// <summary>
        /// Both fields are read directly by Equals and written through the properties so that
        /// ChangeProperty can raise change notification.
        /// </summary>
        bool useExists;
        SqlLogicalOperator oper;

        public FilterItemValueGroup() : this(SqlLogicalOperator.And) { }
        /// <summary>
        /// A group with no children counts as the default setting value.
        /// </summary>
        bool ISettingObjectValue.IsDefault {
            get { return Values.IsEmpty(); }
        }

        [DataMember]
        public bool UseExists {
            get { return useExists; }
            set {
                ChangeProperty("UseExists", ref useExists, value);
            }
        }

        /// <summary>
        /// Copies the tree breadth-first with a queue of (source, copy) pairs, so deep nesting
        /// costs no recursion; the queue is seeded with this group and its fresh copy.
        /// </summary>
        public FilterItemValueGroup Clone() {
            var ret = new FilterItemValueGroup(Operator) {
                UseExists = UseExists
            };
            var queue = new Queue<Pair<FilterItemValueGroup, FilterItemValueGroup>>();
            queue.Enqueue(new Pair<FilterItemValueGroup, FilterItemValueGroup>(this, ret));
            do {
                var pair = queue.Dequeue();
                var sourceGroup = pair.First;
                var targetGroup = pair.Second;
                // Either side may have a null Values list after deserialization, so both get an
                // empty list before enumeration.
                sourceGroup.EnsureValues();
                targetGroup.EnsureValues();
                foreach (var itemValue in sourceGroup.Values) {
                    var group = itemValue as FilterItemValueGroup;
                    if (group != null) {
                        // Each nested group gets a fresh copy that is attached to the target at
                        // once and queued, so its own children are copied on a later pass.
                        var newGroup = new FilterItemValueGroup(group.Operator);
                        group.UpdateCloneInternal(newGroup);
                        targetGroup.Values.Add(newGroup);
                        queue.Enqueue(new Pair<FilterItemValueGroup, FilterItemValueGroup>(group, newGroup));
                    }
                    else {
                        // Any child that is not a group is cast to FilterItemValue, so a different
                        // BaseFilterItemValue subtype here throws InvalidCastException.
                        targetGroup.Values.Add(((FilterItemValue)itemValue).Clone());
                    }
                }
            } while(queue.Count > 0);
            return ret;
        }

        /// <summary>
        /// Compares structure breadth-first: at each paired level the operator, UseExists and child
        /// count must match, and children are matched by position, so [A, B] and [B, A] are not
        /// equal.
        /// </summary>
        public bool Equals(FilterItemValueGroup other) {
            if(ReferenceEquals(other, null))
                return false;
            if(ReferenceEquals(this, other))
                return true;
            var queue = new Queue<Pair<FilterItemValueGroup, FilterItemValueGroup>>();
            queue.Enqueue(new Pair<FilterItemValueGroup, FilterItemValueGroup>(this, other));
            do {
                var pair = queue.Dequeue();
                var x = pair.First;
                var y = pair.Second;
                // EnsureValues replaces a null list with an empty one, so a group with null Values
                // equals one with an empty list, and the check changes both operands.
                x.EnsureValues();
                y.EnsureValues();
                if(x.oper != y.oper || x.useExists != y.useExists || x.Values.Count != y.Values.Count) {
                    return false;
                }
                for(var i = 0; i < x.Values.Count; i++) {
                    var itemX = x.Values[i];
                    var itemY = y.Values[i];
                    var groupX = itemX as FilterItemValueGroup;
                    var groupY = itemY as FilterItemValueGroup;
                    // Nested groups are compared later through the queue; a group paired with a
                    // leaf falls to the else branch, where the failed cast gives null and the
                    // method returns false.
                    if(groupX != null && groupY != null) {
                        queue.Enqueue(new Pair<FilterItemValueGroup, FilterItemValueGroup>(groupX, groupY));
                    }
                    else {
                        var valueX = itemX as FilterItemValue;
                        var valueY = itemY as FilterItemValue;
                        if(valueX == null || valueY == null || !valueX.Equals(valueY)) {
                            return false;
                        }
                    }
                }
            } while(queue.Count > 0);
            return true;
        }
        /// <summary>
        /// Visits this group and all nested groups in breadth-first order; returning false from the
        /// action stops the whole walk, not just the current branch.
        /// </summary>
        public void Process(Func<FilterItemValueGroup, bool> action) {
            if(action == null)
                throw new ArgumentNullException("action");
            var queue = new Queue<FilterItemValueGroup>();
            queue.Enqueue(this);
            do {
                var group = queue.Dequeue();
                group.EnsureValues();
                if(!action(group))
                    break;
                // Children are queued only after the action has run, so the action can change a
                // group's Values before its subgroups are picked up.
                group.Values.OfType<FilterItemValueGroup>().ForEach(queue.Enqueue);
            } while(queue.Count > 0);
        }
        /// <summary>
        /// Leaves are gathered level by level: the direct children of this group come first, then
        /// those of the first-level subgroups, and so on.
        /// </summary>
        public List<T> GetAllValues<T>() where T : FilterItemValue {
            var ret = new List<T>();
            Process(group => {
                ret.AddRange(group.Values.OfType<T>());
                return true;
            });
            return ret;
        }

        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId="oper")]
        public FilterItemValueGroup(SqlLogicalOperator oper) {
            // Starts with an empty list, unlike deserialization, which can leave Values null until
            // EnsureValues runs.
            this.oper = oper;
            Values = new List<BaseFilterItemValue>();
        }
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "oper")]
        public FilterItemValueGroup(SqlLogicalOperator oper, IEnumerable<BaseFilterItemValue> values) {
            if(values == null)
                throw new ArgumentNullException("values");
            this.oper = oper;
            // The incoming sequence is copied into a new list, so later changes to that sequence
            // do not reach this group.
            Values = new List<BaseFilterItemValue>(values);
        }
        public FilterItemValueGroup(IEnumerable<BaseFilterItemValue> values) : this(SqlLogicalOperator.And, values) { }

        [DataMember]
        public SqlLogicalOperator Operator {
            get { return oper; }
            set {
                ChangeProperty("Operator", ref oper, value);
            }
        }
        /// <summary>
        /// Splits the tree into two outputs by filter kind: First is a SQL FilterGroup for ordinary
        /// filters and Second is a value tree of ColumnFilterItemValue entries for column filters;
        /// either is null when no leaf of that kind matches the config.
        /// </summary>
        public Pair<FilterGroup, FilterItemValueGroup> BuildFilter(List<Entities.Filter> config) {
            if(this.IsEmpty())
                return null;
            if(config == null)
                throw new ArgumentNullException("config");
            // Caches the config lookup for each leaf Id, so FirstOrDefault runs once per distinct
            // Id; leaves whose Id has no config entry are skipped and set neither flag.
            var map = new Dictionary<string, Entities.Filter>();
            bool useFilters = false;
            bool useColumnFilters = false;
            foreach(var itemValue in this.GetAllValues<FilterItemValue>()) {
                Entities.Filter filter;
                if(!map.TryGetValue(itemValue.Id, out filter)) {
                    filter = config.FirstOrDefault(i => (i.Name == itemValue.Id));
                    if(filter == null) {
                        continue;
                    }
                    map[itemValue.Id] = filter;
                }
                if(filter is ColumnFilter) {
                    useColumnFilters = true;
                }
                else {
                    useFilters = true;
                }
            }
            FilterItemValueGroup columnsFilterItemValue;
            if(useColumnFilters) {
                // The full group shape is rebuilt here; leaves that are unknown or belong to
                // ordinary filters map to null instead of a column value.
                columnsFilterItemValue = GetFilter(itemValue => {
                    Entities.Filter filter;
                    if(!map.TryGetValue(itemValue.Id, out filter))
                        return null;
                    var columnFilter = filter as ColumnFilter;
                    return columnFilter == null ? null : new ColumnFilterItemValue(columnFilter, itemValue);
                });
            }
            else {
                columnsFilterItemValue = null;
            }
            FilterGroup filterGroup;
            if(useFilters) {
                // Mirror of the column pass: only non-column filters yield a condition, and
                // column-filter leaves map to null.
                filterGroup = GetFilter(itemValue => {
                    Entities.Filter filter;
                    if(!map.TryGetValue(itemValue.Id, out filter))
                        return null;
                    return !(filter is ColumnFilter) ? itemValue.CreateCondition(filter) : null;
                });
            }
            else {
                filterGroup = null;
            }
            return new Pair<FilterGroup, FilterItemValueGroup>(filterGroup, columnsFilterItemValue);
        }

        /// <summary>
        /// Builds a SQL filter tree where each leaf is matched to the first config item with the
        /// same Id; unmatched leaves map to null.
        /// </summary>
        public FilterGroup BuildFilter(List<FilterItem> config) {
            if(this.IsEmpty())
                return null;
            if(config == null)
                throw new ArgumentNullException("config");
            return GetFilter(itemValue => {
                var filter = config.FirstOrDefault(i => (i.Id == itemValue.Id));
                return filter != null ? itemValue.CreateCondition(filter) : null;
            });
        }

        /// <summary>
        /// Each dictionary key is passed as the field name to mapFilter together with each leaf of
        /// that key's tree, and every resulting tree is added as a child group of one new root; a
        /// null or empty dictionary gives null.
        /// </summary>
        public static FilterGroup BuildColumnsFilter(Dictionary<string, FilterItemValueGroup> filters, Func<string, FilterItemValue, FilterItem> mapFilter) {
            if(filters == null || filters.Count == 0)
                return null;
            var queryFilters = new FilterGroup();
            foreach(var i in filters) {
                var filter = i.Value.GetFilter(i.Key, mapFilter);
                if(filter != null) {
                    queryFilters.Groups.Add(filter);
                }
            }
            return queryFilters;
        }

        /// <summary>
        /// Strategy used by GetFilter to build a parallel tree; AddGroup with a null parent creates
        /// the root, otherwise it attaches the new group to parent and returns it.
        /// </summary>
        interface IItemsCreator<TGroup> where TGroup : class {
            TGroup AddGroup(TGroup parent, FilterItemValueGroup group);
            void AddItem(TGroup parent, FilterItemValue item);
        }
        /// <summary>
        /// Builds SQL FilterGroup nodes and turns each leaf into a condition through the supplied
        /// delegate.
        /// </summary>
        class FilterGroupCreator : IItemsCreator<FilterGroup> {
            readonly Func<FilterItemValue, IFilterCondition> conditionCreator;
            public FilterGroupCreator(Func<FilterItemValue, IFilterCondition> conditionCreator) {
                if(conditionCreator == null)
                    throw new ArgumentNullException("conditionCreator");
                this.conditionCreator = conditionCreator;
            }
            public FilterGroup AddGroup(FilterGroup parent, FilterItemValueGroup group) {
                if(group == null)
                    throw new ArgumentNullException("group");
                // The new SQL group takes the source group's operator and UseExists flag; child
                // conditions are added later by GetFilter.
                var newGroup = new FilterGroup(group.Operator, group.UseExists);
                if(parent != null) {
                    parent.Add(newGroup);
                }
                return newGroup;
            }
            public void AddItem(FilterGroup parent, FilterItemValue item) {
                if(parent == null)
                    throw new ArgumentNullException("parent");
                if(item == null)
                    throw new ArgumentNullException("item");
                parent.Add(conditionCreator(item));
            }
        }
        /// <summary>
        /// Builds a new value tree in which each leaf is replaced by whatever the supplied delegate
        /// returns.
        /// </summary>
        class FilterItemValueGroupCreator : IItemsCreator<FilterItemValueGroup> {
            readonly Func<FilterItemValue, FilterItemValue> itemValueCreator;
            public FilterItemValueGroupCreator(Func<FilterItemValue, FilterItemValue> itemValueCreator) {
                if(itemValueCreator == null)
                    throw new ArgumentNullException("itemValueCreator");
                this.itemValueCreator = itemValueCreator;
            }
            public FilterItemValueGroup AddGroup(FilterItemValueGroup parent, FilterItemValueGroup group) {
                if(group == null)
                    throw new ArgumentNullException("group");
                // Only Operator and UseExists are copied; children are filled in later by
                // GetFilter.
                var newGroup = new FilterItemValueGroup(group.Operator) {
                    UseExists = group.UseExists
                };
                if(parent != null) {
                    parent.Values.Add(newGroup);
                }
                return newGroup;
            }
            public void AddItem(FilterItemValueGroup parent, FilterItemValue item) {
                if(parent == null)
                    throw new ArgumentNullException("parent");
                if(item == null)
                    throw new ArgumentNullException("item");
                parent.Values.Add(itemValueCreator(item));
            }
        }

        /// <summary>
        /// Rebuilds this tree through the creator, with a map from each source group to its created
        /// counterpart. Because Process handles a parent before its children, and the parent pass
        /// registers each child's counterpart, the lookup of queryGroups[group] always finds an
        /// entry.
        /// </summary>
        TGroup GetFilter<TGroup>(IItemsCreator<TGroup> creator) where TGroup : class {
            if(creator == null)
                throw new ArgumentNullException("creator");
            var queryGroups = new Dictionary<FilterItemValueGroup, TGroup>();
            var queryGroup = creator.AddGroup(null, this);
            queryGroups[this] = queryGroup;
            Process(group => {
                var parent = queryGroups[group];
                // Leaves are added before subgroups, so source Values [A, G, B] become [condition
                // A, condition B, group G] in the result.
                foreach(var itemValue in group.Values.OfType<FilterItemValue>()) {
                    creator.AddItem(parent, itemValue);
                }
                foreach(var itemValueGroup in group.Values.OfType<FilterItemValueGroup>()) {
                    queryGroups[itemValueGroup] = creator.AddGroup(parent, itemValueGroup);
                }
                return true;
            });
            return queryGroup;
        }
        public FilterGroup GetFilter(Func<FilterItemValue, IFilterCondition> conditionCreator) {
            return GetFilter(new FilterGroupCreator(conditionCreator));
        }
        public FilterItemValueGroup GetFilter(Func<FilterItemValue, FilterItemValue> conditionCreator) {
            return GetFilter(new FilterItemValueGroupCreator(conditionCreator));
        }

        /// <summary>
        /// Binds a column field name into the mapping delegate; a null mapping result gives null
        /// for that leaf instead of a condition.
        /// </summary>
        FilterGroup GetFilter(string field, Func<string, FilterItemValue, FilterItem> mapFilter) {
            if(mapFilter == null)
                throw new ArgumentNullException("mapFilter");
            return GetFilter(itemValue => {
                var filter = mapFilter(field, itemValue);
                return filter == null ? null : itemValue.CreateCondition(filter);
            });
        }

        [DataMember]
        public List<BaseFilterItemValue> Values { get; set; }

        /// <summary>
        /// Called before any traversal reads Values, because a deserialized instance can carry a
        /// null list.
        /// </summary>
        void EnsureValues() {
            if(Values == null) {
                Values = new List<BaseFilterItemValue>();
            }
        }
        /// <summary>
        /// Replaces the children: a group with the same operator has its children added here as the
        /// same instances, so the nesting flattens by one level; a group with a different operator
        /// is kept whole as a single child; null just leaves this group empty.
        /// </summary>
        public void SetFrom(FilterItemValueGroup group) {
            Values.Clear();
            if(group == null)
                return;
            if(group.Operator == Operator) {
                Values.AddRange(group.Values);
            }
            else {
                Values.Add(group);
            }
        }
    }


    [DataContract(Namespace = "http://www.evneno.com")]
    public class ListFilterItem : FilterItem {
        public ListFilterItem() {
            Type = FilterItemType.List;
            Init();
        }
        public ListFilterItem(object id, string title) : base(FilterItemType.List, id, title) {
            Init();
        }
        /// <summary>
        /// Every constructor starts with an empty Data list, so callers can add pairs without
        /// checking for null.
        /// </summary>
        void Init() {
            Data = new List<NameValuePair<object>>();
        }
        [DataMember]
        public ValuesList Source { get; set; }
        [DataMember]
        public List<NameValuePair<object>> Data { get; set; }
        /// <summary>
        /// Built from filter configuration; a filter without a List is rejected with
        /// ApplicationException, and IsFlags starts from the source's enum flags setting.
        /// </summary>
        public ListFilterItem(Entities.Filter filter) : base(FilterItemType.List, filter) {
            if(filter == null)
                throw new ArgumentNullException("filter");
            if(filter.List == null) {
                throw new ApplicationException();
            }
            Init();
            Source = filter.List;
            IsFlags = Source.IsEnumFlags;
        }
        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
        public bool? IsFlags { get; set; }
        /// <summary>
        /// The base condition is cast to IntListFilterCondition, which throws if the base returns
        /// any other type. An explicit IsFlags wins over Source.IsEnumFlags; with neither set, the
        /// condition keeps the flag the base gave it.
        /// </summary>
        public override IFilterCondition CreateCondition() {
            var condition = (IntListFilterCondition)base.CreateCondition();
            if(IsFlags.HasValue) {
                condition.IsFlags = IsFlags.Value;
            }
            else if(Source != null) {
                condition.IsFlags = Source.IsEnumFlags;
            }
            return condition;
        }
    }

    [DataContract(Namespace = "http://www.evneno.com", Name = "LocalDate")]
    class LocalDateFilterCondition : DateFilterCondition {
        public LocalDateFilterCondition(string name) : base(name) { }
        public override ISqlWhereClause CreateCondition(string columnDefinition) {
            // Empty and NotEmpty only test for null and need no shift; other operators wrap the
            // column with the local date offset when the user setting DisplayLocalTime is on.
            if(Operator != DateConditionOperator.Empty && Operator != DateConditionOperator.NotEmpty && ServicesRegistry.UserSettings.Data.DisplayLocalTime) {
                columnDefinition = SqlHelper.GetLocalDateOffset(columnDefinition);
            }
            return base.CreateCondition(columnDefinition);
        }
    }

    [DataContract(Namespace = "http://www.evneno.com", Name = "Date")]
    public class DateFilterCondition : FilterCondition<object, DateConditionOperator> {
        /// <summary>
        /// Mnemonic payload inside the token has the form operator;value;column and is parsed back
        /// by ResolveMnemonics.
        /// </summary>
        const string MnemonicToken = "DATECOND";
        const char MnemonicSeparator = ';';
        /// <summary>
        /// Marks every date condition in the tree so that relative operators emit tokens, not fixed
        /// dates; a null filter is ignored.
        /// </summary>
        public static void SetUseMnemonics(FilterGroup filter) {
            if(filter == null)
                return;
            foreach(var condition in filter.GetAllConditions().OfType<DateFilterCondition>()) {
                condition.UseMnemonics = true;
            }
        }
        public DateFilterCondition() : base() { }
        public DateFilterCondition(Entities.Filter filter) : base(filter) { }
        public DateFilterCondition(string name) : base(name) { }
        /// <summary>
        /// The accepted type follows Type, which depends on Operator, so Operator must be set first
        /// (ResolveMnemonics sets it in the object initializer before Value). Date operators need
        /// an exact DateTime, integer operators convert the value to int, and operators needing no
        /// value store null.
        /// </summary>
        public override object Value {
            get { return base.Value; }
            set {
                if(value != null) {
                    switch(Type) {
                        case DateFilterType.Date:
                            if(value.GetType() != typeof(DateTime)) {
                                throw new ArgumentException("DateTime type is expected.", "value");
                            }
                            base.Value = value;
                            break;
                        case DateFilterType.Integer:
                            base.Value = value is int ? value : ConversionHelper.GetValueAsType<int>(value);
                            break;
                        default:
                            base.Value = null;
                            break;
                    }
                }
                else {
                    base.Value = null;
                }
            }
        }
        public bool UseMnemonics { get; set; }

        /// <summary>
        /// Finds each DATECOND token range and replaces it with real SQL built at this moment, so
        /// relative ranges use the clock at resolve time rather than when the token was written.
        /// </summary>
        public static string ResolveMnemonics(string sql) {
            if(StringUtility.IsNullOrEmpty(sql))
                return sql;
            return SqlTokenHandler.ReplaceRanges(sql, MnemonicToken, m => {
                // The operator runs up to the first separator and the value up to the second; the
                // column is everything after that, so a column definition may itself contain the
                // separator. A missing separator throws ApplicationException.
                var sepIndex = m.IndexOf(MnemonicSeparator, 0);
                if(sepIndex == -1) {
                    throw new ApplicationException();
                }
                var filter = new DateFilterCondition() {
                    Operator = EnumUtility.Parse<DateConditionOperator>(m.Substring(0, sepIndex))
                };
                int startIndex = sepIndex + 1;
                sepIndex = m.IndexOf(MnemonicSeparator, startIndex);
                if(sepIndex == -1) {
                    throw new ApplicationException();
                }
                // The value arrives as a substring and goes through the Value setter, so an
                // integer operator gets it converted to int.
                filter.Value = m.Substring(startIndex, sepIndex - startIndex);
                var condition = filter.CreateCondition(m.Substring(sepIndex + 1));
                return condition.ToString();
            });
        }

        /// <summary>
        /// Operators that need no value always report a value, so they pass checks that require
        /// one.
        /// </summary>
        public override bool HasValue {
            get { return Type == DateFilterType.Nothing ? true : base.HasValue; }
        }
        /// <summary>
        /// Casts without checking; it throws unless Value holds a DateTime, as the setter ensures
        /// for date operators.
        /// </summary>
        public DateTime ValueAsDateTime {
            get {
                return (DateTime)Value;
            }
        }
        public int ValueAsInt {
            get {
                return (int)Value;
            }
        }

        /// <summary>
        /// Depends on the declared order of DateConditionOperator: operators up to OnOrAfter take a
        /// date, those after NotEmpty take an integer count, and those in between take no value.
        /// </summary>
        public DateFilterType Type {
            get {
                if(Operator <= DateConditionOperator.OnOrAfter) {
                    return DateFilterType.Date;
                }
                if(Operator > DateConditionOperator.NotEmpty) {
                    return DateFilterType.Integer;
                }
                return DateFilterType.Nothing;
            }
        }

        /// <summary>
        /// Steps back to the invariant culture's first day of the week and keeps the time of day.
        /// Example with Sunday first: a Wednesday gives diff 3, so three days back; the modulo-7
        /// fix covers cultures where the date's weekday comes before the first day.
        /// </summary>
        static DateTime GetFirstDayOfWeek(DateTime date) {
            var firstDay = System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.FirstDayOfWeek;
            var diff = (int)date.DayOfWeek - (int)firstDay;
            if(diff == 0)
                return date;
            if(diff < 0) {
                diff += 7;
            }
            return date.AddDays(-diff);
        }

        public override ISqlWhereClause CreateCondition(string columnDefinition) {
            // Fixed-date operators are handled first, so they are never turned into mnemonic
            // tokens. OnOrBefore uses < value+1 day, so the whole chosen day is included; for
            // example OnOrBefore 10 March gives < 11 March.
            if(Operator == DateConditionOperator.OnOrBefore || Operator == DateConditionOperator.OnOrAfter) {
                var value = ValueAsDateTime;
                return Operator == DateConditionOperator.OnOrBefore ? new SqlCondition(columnDefinition, SqlComparisonOperator.LessThan, SqlHelper.GetDateString(value.AddDays(1))) : new SqlCondition(columnDefinition, SqlComparisonOperator.GreaterThanOrEqual, SqlHelper.GetDateString(value));
            }
            if(Operator == DateConditionOperator.Before) {
                return new SqlCondition(columnDefinition, SqlComparisonOperator.LessThan, SqlHelper.GetDateString(ValueAsDateTime));
            }
            if(Operator == DateConditionOperator.After) {
                // After starts at the next day: After 10 March gives >= 11 March.
                return new SqlCondition(columnDefinition, SqlComparisonOperator.GreaterThanOrEqual, SqlHelper.GetDateString(ValueAsDateTime.AddDays(1)));
            }
            if(Operator == DateConditionOperator.NotOn) {
                var value = ValueAsDateTime;
                // NotOn excludes the half-open day [value, value+1) by OR-ing the two outer sides.
                return new SqlConditions(SqlLogicalOperator.Or, false) {
                    { columnDefinition, SqlComparisonOperator.LessThan, SqlHelper.GetDateString(value) },
                    { columnDefinition, SqlComparisonOperator.GreaterThanOrEqual, SqlHelper.GetDateString(value.AddDays(1)) }
                };
            }
            // From here on, relative operators with UseMnemonics are deferred into a token; Empty
            // and NotEmpty are left out because they do not depend on the date.
            if(UseMnemonics && Operator != DateConditionOperator.NotEmpty && Operator != DateConditionOperator.Empty) {
                return new SqlSimpleClause(SqlTokenHandler.WrapInRangeToken(MnemonicToken, string.Format("{0}{3}{1}{3}{2}", Operator, Value ?? string.Empty, columnDefinition, MnemonicSeparator)));
            }
            // Cases that break out of the switch set a half-open range [fromValue, toValue), which
            // the final And condition emits; cases that return build a single-sided comparison
            // themselves.
            DateTime fromValue;
            DateTime toValue;
            switch(Operator) {
                case DateConditionOperator.On:
                    fromValue = ValueAsDateTime;
                    toValue = fromValue.AddDays(1);
                    break;
                case DateConditionOperator.Today:
                    fromValue = DateTime.Now;
                    toValue = fromValue.AddDays(1);
                    break;
                case DateConditionOperator.Yesterday:
                    toValue = DateTime.Now;
                    fromValue = toValue.AddDays(-1);
                    break;
                // Seven days including today: from today-6 up to today+1.
                case DateConditionOperator.Last7Days:
                    toValue = DateTime.Now;
                    toValue = toValue.AddDays(1);
                    fromValue = DateTime.Now;
                    fromValue = fromValue.AddDays(-6);
                    break;
                case DateConditionOperator.LastWeek:
                    toValue = GetFirstDayOfWeek(DateTime.Now);
                    fromValue = toValue.AddDays(-7);
                    break;
                case DateConditionOperator.ThisWeek:
                    fromValue = GetFirstDayOfWeek(DateTime.Now);
                    toValue = fromValue.AddDays(7);
                    break;
                // The previous month ends at the first of this month; the day before that gives
                // the month to start from. Example: on 15 March, to = 1 March and from = 1
                // February.
                case DateConditionOperator.LastMonth:
                    DateTime now = DateTime.Now;
                    toValue = new DateTime(now.Year, now.Month, 1);
                    fromValue = toValue.AddDays(-1);
                    fromValue = new DateTime(fromValue.Year, fromValue.Month, 1);
                    break;
                case DateConditionOperator.ThisMonth:
                    DateTime now2 = DateTime.Now;
                    fromValue = new DateTime(now2.Year, now2.Month, 1);
                    toValue = fromValue.AddMonths(1);
                    break;
                case DateConditionOperator.LastYear:
                    toValue = new DateTime(DateTime.Now.Year, 1, 1);
                    fromValue = toValue.AddDays(-1);
                    fromValue = new DateTime(fromValue.Year, 1, 1);
                    break;
                // The end is the last day of the last month plus one day, so the range stops at 1
                // January of the next year.
                case DateConditionOperator.ThisYear: {
                    var current = DateTime.Now;
                    fromValue = new DateTime(current.Year, 1, 1);
                    var y = current.Year;
                    var m = System.Globalization.CultureInfo.InvariantCulture.Calendar.GetMonthsInYear(y);
                    toValue = new DateTime(y, m, System.Globalization.CultureInfo.InvariantCulture.Calendar.GetDaysInMonth(y, m)).AddDays(1);
                }
                    break;
                // Counts today as day one: X = 3 gives from today-2 to today+1.
                case DateConditionOperator.LastXDays:
                    DateTime now3 = DateTime.Now;
                    toValue = now3.AddDays(1);
                    fromValue = now3.AddDays(-(ValueAsInt - 1));
                    break;
                // The current week counts as the first: X = 1 starts at this week's first day, and
                // X = 3 steps back 14 more days.
                case DateConditionOperator.LastXWeeks:
                    var date = DateTime.Now;
                    toValue = date.AddDays(1);
                    fromValue = GetFirstDayOfWeek(date);
                    var n = ValueAsInt;
                    if(n > 1) {
                        --n;
                        fromValue = fromValue.AddDays(-n * 7);
                    }
                    break;
                // X = 1 starts at the first of this month; X = 3 starts at the first of the month
                // two months earlier.
                case DateConditionOperator.LastXMonths:
                    var d = DateTime.Now;
                    toValue = d.AddDays(1);
                    fromValue = new DateTime(d.Year, d.Month, 1);
                    var months = ValueAsInt;
                    if(months > 1) {
                        --months;
                        fromValue = fromValue.AddMonths(-months);
                    }
                    break;
                case DateConditionOperator.LastXYears:
                    var now4 = DateTime.Now;
                    toValue = now4.AddDays(1);
                    fromValue = new DateTime(now4.Year, 1, 1);
                    var years = ValueAsInt;
                    if(years > 1) {
                        --years;
                        fromValue = fromValue.AddYears(-years);
                    }
                    break;
                // Truncates to the start of the current hour and counts it as the first; only a
                // lower bound is emitted, with the full date-time string. X = 3 starts two hours
                // before the current hour began.
                case DateConditionOperator.LastXHours:
                    DateTime now5 = DateTime.Now;
                    fromValue = new DateTime(now5.Year, now5.Month, now5.Day, now5.Hour, 0, 0);
                    int hours = ValueAsInt;
                    if(hours > 1) {
                        --hours;
                        fromValue = fromValue.AddHours(-hours);
                    }
                    return new SqlCondition(columnDefinition, SqlComparisonOperator.GreaterThanOrEqual, SqlHelper.GetDateFullString(fromValue));
                // Upper bound only: X = 1 gives < today and X = 3 gives < today-2.
                case DateConditionOperator.OlderThanXDays:
                    return new SqlCondition(columnDefinition, SqlComparisonOperator.LessThan, SqlHelper.GetDateString(DateTime.Now.Date.AddDays(-ValueAsInt + 1)));
                // Everything before the first day of the week that is X-1 weeks back; X = 1 uses
                // the start of this week.
                case DateConditionOperator.OlderThanXWeeks:
                    toValue = GetFirstDayOfWeek(DateTime.Now);
                    n = ValueAsInt;
                    if(n > 1) {
                        --n;
                        toValue = toValue.AddDays(-n * 7);
                    }
                    return new SqlCondition(columnDefinition, SqlComparisonOperator.LessThan, SqlHelper.GetDateString(toValue));
                // Everything before the first of the month that is X-1 months back; X = 1 uses the
                // first of this month.
                case DateConditionOperator.OlderThanXMonths:
                    var m0 = DateTime.Now;
                    toValue = new DateTime(m0.Year, m0.Month, 1);
                    var m1 = ValueAsInt;
                    if(m1 > 1) {
                        --m1;
                        toValue = toValue.AddMonths(-m1);
                    }
                    return new SqlCondition(columnDefinition, SqlComparisonOperator.LessThan, SqlHelper.GetDateString(toValue));
                case DateConditionOperator.NotEmpty:
                    return new SqlCondition(columnDefinition, SqlComparisonOperator.IsNotNull);
                case DateConditionOperator.Empty:
                    return new SqlCondition(columnDefinition, SqlComparisonOperator.IsNull);
                // Any operator not handled above, including a value that is not defined in the
                // enum, ends here with ApplicationException.
                default:
                    throw new ApplicationException("The date condition's operator value is invalid.");
            }
            return new SqlConditions(SqlLogicalOperator.And, false) {
                { columnDefinition, SqlComparisonOperator.LessThan, SqlHelper.GetDateString(toValue) },
                { columnDefinition, SqlComparisonOperator.GreaterThanOrEqual, SqlHelper.GetDateString(fromValue) }
            };
        }

        /// <summary>
        /// UseMnemonics is set on the new instance here because UpdateCopy receives the copy
        /// already carrying it.
        /// </summary>
        public override IFilterCondition Clone() {
            return UpdateCopy(new DateFilterCondition {
                UseMnemonics = UseMnemonics
            });
        }
    }   
}
