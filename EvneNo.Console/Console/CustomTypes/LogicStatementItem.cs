/*
 * A leaf statement refers to types by id through TypesIds and SecondaryTypesIds, and carries an
 * Operator and a Number. ToString picks the output shape from the operator: a bare type name when
 * the map flags that type, a NEAR or FAR call, a comparison, or a REQUIREMIN or ALLOWMAX call. The
 * Types and SecondaryTypes lists are data contract members but are excluded from XML
 * serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using EvneNo.Console.Endpoints;
using ApplicationException = System.ApplicationException;

namespace EvneNo.Console.CustomTypes
{
    [DataContract(Namespace = "http://www.evneno.com")]
    public class LogicStatementItem : LogicStatementBaseItem
    {
        [DataMember(EmitDefaultValue = false)]
        public List<Guid> SecondaryTypesIds { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public List<Guid> TypesIds { get; set; }

        /// <summary>
        /// True for every operator except Allow and Require, and only these operators try the
        /// bare-name shortcut in ToString.
        /// </summary>
        public bool CommonOperator
        {
            get { return Operator != LogicStatementOperator.Allow && Operator != LogicStatementOperator.Require; }
        }

        [DataMember(EmitDefaultValue = false)]
        [System.Xml.Serialization.XmlIgnore]
        public List<CustomTypeItem> Types { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [System.Xml.Serialization.XmlIgnore]
        public List<CustomTypeItem> SecondaryTypes { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public LogicStatementOperator Operator { get; set; }

        [DataMember]
        public int Number { get; set; }

        /// <summary>
        /// Uses TypesIds when primary is true and SecondaryTypesIds otherwise. An empty list writes
        /// "???". Each id is looked up in the map: an unknown id becomes "???", and the modifier is
        /// applied only to names that are found. For example, ids [a, b] where a maps to X and b is
        /// missing, with changeType, give "X_C, ???".
        /// </summary>
        private void TypesToString(StringBuilder sb, Dictionary<Guid, NameValuePair<bool>> typesMap, bool primary, Func<string, string> modifier = null)
        {
            var types = primary ? TypesIds : SecondaryTypesIds;

            if(types.IsEmpty())
            {
                sb.Append("???");
                return;
            }

            types.Select(id=>
                typesMap.TryGetValue(id, out var info) ? (modifier != null? modifier(info.Name) : info.Name) : "???")
                .Join(", ", sb);
        }

        public override void ToString(StringBuilder builder, Dictionary<Guid, NameValuePair<bool>> typesMap)
        {
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));
            if (typesMap == null)
                throw new ArgumentNullException(nameof(typesMap));

            // When the shortcut writes a name, nothing else is added; otherwise the
            // operator-specific shapes below are used.
            if (CommonOperator && GenerateForLogicStatement(builder, typesMap))
                return;

            // The "_C" suffix is applied to the comparison and REQUIREMIN/ALLOWMAX shapes but not
            // to NEAR/FAR.
            Func<string, string> changeType = (type) => type + "_C";

            // For example, NearWithDistance with primary type X, secondary type Y and Number 5
            // renders as NEAR(X, Y, 5).
            if (Operator == LogicStatementOperator.Near || Operator == LogicStatementOperator.NearWithDistance
                || Operator == LogicStatementOperator.Far || Operator == LogicStatementOperator.FarWithDistance)
            {
                builder.Append(Operator == LogicStatementOperator.Near || Operator == LogicStatementOperator.NearWithDistance ? "NEAR" : "FAR");
                builder.Append("(");
                TypesToString(builder, typesMap, true);
                builder.Append(", ");
                TypesToString(builder, typesMap, false);
                if (Operator == LogicStatementOperator.NearWithDistance || Operator == LogicStatementOperator.FarWithDistance)
                {
                    builder.Append($", {Number}");
                }
                builder.Append(")");
            }
            else if ((int)Operator >= (int)LogicStatementOperator.Equals && (int)Operator <= (int)LogicStatementOperator.GreaterOrEqual)
            {
                // The range test depends on Equals through GreaterOrEqual having contiguous enum
                // values. For example, Greater with type X and Number 3 renders as X_C > 3. The
                // throw is reached only by a value in that range that is not one of the six cases.
                TypesToString(builder, typesMap, true, changeType);

                string op;
                switch(Operator)
                {
                    case LogicStatementOperator.Equals: op = "="; break;
                    case LogicStatementOperator.DoesNotEqual: op = "!="; break;
                    case LogicStatementOperator.Less: op = "<"; break;
                    case LogicStatementOperator.LessOrEqual: op = "<="; break;
                    case LogicStatementOperator.Greater: op = ">"; break;
                    case LogicStatementOperator.GreaterOrEqual: op = ">="; break;
                    default: throw new ApplicationException();
                }

                builder.Append($" {op} {Number}");
            }
            else
            {
                // Every operator not matched above ends up here: Require renders as REQUIREMIN and
                // any other operator renders as ALLOWMAX. For example, Require with Number 2 and
                // type X gives REQUIREMIN(2, X_C).
                builder.Append(Operator == LogicStatementOperator.Require ? "REQUIREMIN" : "ALLOWMAX");
                builder.Append($"({Number}, ");
                TypesToString(builder, typesMap, true, changeType);
                builder.Append(")");
            }
        }

        /// <summary>
        /// Returns false when TypesIds is null or OneOrDefault yields no id. It also returns false
        /// when the id is missing from the map or its flag is false. Otherwise it writes only the
        /// type's name, for example X with no operator or number.
        /// </summary>
        private bool GenerateForLogicStatement(StringBuilder builder, Dictionary<Guid, NameValuePair<bool>> typesMap)
        {
            var targetId = TypesIds?.OneOrDefault();
            if(targetId == null)
                return false;

            if (!typesMap.TryGetValue(targetId.Value, out var info) || !info.Value)
                return false;

            builder.Append(info.Name);
            return true;
        }
    }
}
