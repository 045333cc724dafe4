/*
 * Maps the DataTypeName names to CLR types and DbType values, and checks a value against the data
 * type of a named field. getSQLType chains GetClrType into DBParameter.ToDbType, so a name
 * GetClrType does not know ends as DbType.Object. CheckDataType looks only in the field list given
 * to the constructor and turns each value into invariant text before testing it against the
 * field's type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using SoldeVex.ERP.Data.Access;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;

namespace SoldeVex.ERP.Business.Core.DataDictionary
{
    /// <summary>
    /// The data types of DataTypeName: their CLR and database types, and whether a value fits a field's type.
    /// </summary>
    public class DataType
    {
        /// <summary>
        /// Never null, because the constructor replaces null with an empty list; lookups in an
        /// empty list simply find no field.
        /// </summary>
        private readonly List<V_StructureField> fields;

        public DataType(List<V_StructureField> fields)
        {
            this.fields = fields ?? new List<V_StructureField>();
        }

        public Type GetClrType(string typeName)
        {
            // The switch compares names exactly and case-sensitively; any name not listed falls to
            // typeof(object).
            switch (typeName)
            {
                case DataTypeName.String:
                case DataTypeName.UString:
                case DataTypeName.AlphaNumeric:
                case DataTypeName.Email:
                case DataTypeName.StringDate:
                // StringDate and StringDatetime are carried as text; only CheckDataType enforces
                // their digit patterns.
                case DataTypeName.StringDatetime:
                    return typeof(string);
                case DataTypeName.Decimal:
                case DataTypeName.Money:
                    return typeof(decimal);
                case DataTypeName.Integer:
                    return typeof(int);
                case DataTypeName.Integer64:
                    return typeof(long);
                case DataTypeName.binary:
                    return typeof(byte[]);
                case DataTypeName.DateTime:
                    return typeof(DateTime);
                default:
                    return typeof(object);
            }
        }

        public DbType getSQLType(string dataType)
        {
            // For example, Money gives decimal and then DbType.Decimal, and Integer64 gives long
            // and then DbType.Int64.
            return DBParameter.ToDbType(GetClrType(dataType));
        }

        /// <summary>
        /// True when the value fits the data type of the field; a missing value or an unknown field is left to the other checks.
        /// </summary>
        public bool CheckDataType(string fieldName, object value, ref string err)
        {
            // Takes the first field with exactly this name; matching is case-sensitive, and later
            // fields with the same name are ignored.
            V_StructureField field = fields.FirstOrDefault(f => f.field_name == fieldName);
            // DBNull.Value is not null, so it goes on and becomes an empty string, which fails the
            // numeric and date checks below.
            if (field == null || value == null)
                return true;

            // Invariant formatting matches the invariant parsing below, so decimal 1.5 becomes
            // "1.5" whatever the thread culture; a byte array becomes its type name.
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            bool valid;
            switch (field.data_type)
            {
                case DataTypeName.Integer:
                    int i;
                    // A decimal such as 12.5 turns into "12.5" and fails here, as does 3000000000,
                    // which is above int.MaxValue (2147483647).
                    valid = int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i);
                    break;
                case DataTypeName.Integer64:
                    long l;
                    valid = long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out l);
                    break;
                case DataTypeName.Decimal:
                case DataTypeName.Money:
                    decimal d;
                    // NumberStyles.Number allows a sign, thousands separators and a decimal point
                    // but no exponent, so "1,234.5" passes and "1e3" fails.
                    valid = decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out d);
                    break;
                case DataTypeName.DateTime:
                    DateTime dt;
                    // An actual DateTime passes without parsing; text is parsed with invariant
                    // culture rules.
                    valid = value is DateTime || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
                    break;
                case DataTypeName.StringDate:
                    // Needs exactly eight digits forming a real day, so "20230230" fails because
                    // February has no 30th day.
                    valid = DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
                    break;
                case DataTypeName.StringDatetime:
                    valid = DateTime.TryParseExact(text, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
                    break;
                case DataTypeName.AlphaNumeric:
                    // char.IsLetterOrDigit accepts any Unicode letter or digit, not only ASCII; an
                    // empty string passes because All is true when there are no characters.
                    valid = text.All(char.IsLetterOrDigit);
                    break;
                case DataTypeName.Email:
                    valid = Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
                    break;
                case DataTypeName.binary:
                    // Only an actual byte array passes; text of any kind fails.
                    valid = value is byte[];
                    break;
                default:
                    valid = true;
                    break;
            }
            if (!valid)
                err = "'" + text + "' is not " + field.data_type;
            return valid;
        }
    }
}
