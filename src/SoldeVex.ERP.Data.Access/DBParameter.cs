/*
 * Holds one statement parameter's name, DbType and value, and maps CLR types to DbType for its own
 * constructors and for DataType.getSQLType.
 */
using System;
using System.Data;

namespace SoldeVex.ERP.Data.Access
{
    /// <summary>
    /// A parameter of a statement sent through DbAccess.
    /// </summary>
    public class DBParameter
    {
        public string ParameterName { get; set; }

        public DbType DbType { get; set; }

        public object Value { get; set; }

        public DBParameter()
        {
            // An object initializer that sets only the name and the value therefore still sends a
            // string parameter.
            DbType = DbType.String;
        }

        public DBParameter(string name, object value)
            : this(name, value == null ? typeof(object) : value.GetType(), value)
        {
        }

        public DBParameter(string name, Type clrType, object value)
        {
            ParameterName = name;
            DbType = ToDbType(clrType);
            Value = value;
        }

        internal static DbType ToDbType(Type clrType)
        {
            if (clrType == typeof(string)) return DbType.String;
            if (clrType == typeof(int)) return DbType.Int32;
            if (clrType == typeof(long)) return DbType.Int64;
            if (clrType == typeof(decimal)) return DbType.Decimal;
            if (clrType == typeof(DateTime)) return DbType.DateTime;
            if (clrType == typeof(bool)) return DbType.Boolean;
            if (clrType == typeof(byte[])) return DbType.Binary;
            // Any type not listed above, such as short, double, Guid or a nullable type passed
            // explicitly, ends here.
            return DbType.Object;
        }
    }
}
