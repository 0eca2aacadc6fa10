/*
 * Maps between the column DataType of content fields and .NET types, in both directions. The two
 * maps are not inverses, because several property types share one column type.
 */
using System;

namespace Elvavex.Contents
{
    public static class DataTypeHelper
    {
        /// <summary>
        /// The .NET type that holds values of a column type.
        /// </summary>
        public static Type GetTargetType(DataType dataType)
        {
            switch (dataType)
            {
                case DataType.Integer:
                    // The target types are nullable so that an empty cell can hold null. Any other
                    // DataType value, String included, maps to string.
                    return typeof(int?);
                case DataType.Decimal:
                    return typeof(decimal?);
                case DataType.Boolean:
                    return typeof(bool?);
                case DataType.DateTime:
                    return typeof(DateTime?);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// The column type of a property type.
        /// </summary>
        internal static DataType GetDataType(Type type)
        {
            // Nullable is unwrapped first, so int? and int both give Integer. Enums count as
            // Integer, and unlisted types such as Guid or char count as String. Example: long
            // gives Integer, and GetTargetType(Integer) is int?.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte) || type.IsEnum)
                return DataType.Integer;
            if (type == typeof(decimal) || type == typeof(double) || type == typeof(float))
                return DataType.Decimal;
            if (type == typeof(bool))
                return DataType.Boolean;
            if (type == typeof(DateTime) || type == typeof(DateTimeOffset))
                return DataType.DateTime;
            return DataType.String;
        }
    }
}
