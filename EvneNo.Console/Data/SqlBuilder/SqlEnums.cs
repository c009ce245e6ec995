namespace EvneNo.Data.SqlBuilder
{
    /// <summary>How a condition compares; the files name some operators in several ways.</summary>
    public enum SqlComparisonOperator
    {
        Equal,
        Equals = Equal,
        EqualTo = Equal,
        NotEqual,
        NotEquals = NotEqual,
        Less,
        LessThan = Less,
        LessOrEqual,
        Greater,
        GreaterOrEqual,
        GreaterThanOrEqual = GreaterOrEqual,
        MoreOrEqual = GreaterOrEqual,
        Like,
        NotLike,
        IsNull,
        IsNotNull,
        In,
        InList = In,
        InSet = In,
        EqualsAny = In,
        Contains = In,
        NotIn,
        Exists,
        NotExists,
    }

    public enum SqlLogicalOperator
    {
        And,
        Or,
    }

    public enum SqlJoinType
    {
        None,
        Inner,
        InnerJoin = Inner,
        Left,
        LeftOuter = Left,
        LeftOuterJoin = Left,
        Right,
        RightOuter = Right,
        RightOuterJoin = Right,
    }

    /// <summary>Count, Sum, Max, Min, Avg in this order.</summary>
    public enum SqlAggregationType
    {
        Count,
        Sum,
        Max,
        Min,
        Avg,
    }

    /// <summary>
    /// How a value is written. Complex, Constant, ConstantName, AsFields, Field, Verbatim and Raw
    /// take SQL text (fields, expressions, placeholders) as it stands; the others are data, which
    /// becomes a parameter or a literal.
    /// </summary>
    public enum ValueMode
    {
        Value,
        Parameter,
        StringParameter,
        String,
        Text,
        Simple,
        Literal,
        Encode,
        PropertyValue,
        MinimalBatch,
        Complex,
        Constant,
        ConstantName,
        AsFields,
        Field,
        Verbatim,
        Raw,
    }
}
