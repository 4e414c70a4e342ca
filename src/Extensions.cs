/*
 * Maps ADO.NET DbType values to the CLR types used when declaring GIS attributes.
 */
using System;
using System.Data;

namespace LANNOLOR.Services.Provider.Amelia
{
    public static class Extensions
    {
        public static Type AsType(this DbType dbtype)
        {
            switch (dbtype)
            {
                case DbType.Double:
                    return typeof(double);
                case DbType.Int32:
                    return typeof(int);
                case DbType.DateTime:
                    return typeof(DateTime);
                case DbType.String:
                    return typeof(string);
                // Any other DbType, such as Int64 or Boolean, throws, and that stops the feature
                // collection build for that table.
                default:
                    throw new Exception("unsupported data type");
            }
        }

    }
}
