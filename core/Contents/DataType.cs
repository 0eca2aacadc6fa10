namespace Elvavex.Contents
{
    /// <summary>
    /// The value type of a schema column.
    /// </summary>
    public enum DataType
    {
        String,
        Text,
        Integer,
        Decimal,
        Boolean,
        DateTime
    }
}
