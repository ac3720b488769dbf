// Stand-in for SubSonic 2's runtime: the value conversions that the stand-in needs.
using System;
using System.Data;
using System.Globalization;

namespace SubSonic.Utilities
{
    public static class Utility
    {
        public static object ChangeType(object value, Type conversionType)
        {
            if (value == null || value == DBNull.Value)
                return null;
            Type type = Nullable.GetUnderlyingType(conversionType) ?? conversionType;
            if (type == typeof(Guid) && !(value is Guid))
                return new Guid(value.ToString());
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public static Type GetSystemType(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.Int32:
                    return typeof(int);
                case DbType.Boolean:
                    return typeof(bool);
                case DbType.DateTime:
                    return typeof(DateTime);
                case DbType.Guid:
                    return typeof(Guid);
                case DbType.Binary:
                    return typeof(byte[]);
                // Other DbTypes fall back to string here, while SubSonic maps numeric and other
                // types to their own .NET types.
                default:
                    return typeof(string);
            }
        }
    }
}
