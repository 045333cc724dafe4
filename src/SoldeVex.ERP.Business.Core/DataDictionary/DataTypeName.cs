/*
 * Collects lowercase string tokens that name data types, so code can compare type names as text
 * against these shared constants.
 */
using System;

namespace SoldeVex.ERP.Business.Core.DataDictionary
{
    /// <summary>
    /// Abstract with only constants, so it is used through the type name, as in DataTypeName.Money,
    /// never instantiated.
    /// </summary>
    public abstract class DataTypeName
    {
        public const string String = "string";
        public const string UString = "ustring";
        public const string Decimal = "decimal";
        public const string Integer = "int32";
        public const string Integer64 = "int64";
        public const string Money = "money";
        public const string binary = "binary";
        public const string AlphaNumeric = "alphanumeric";
        public const string Email = "email";
        public const string DateTime = "datetime";
        public const string StringDate = "strdate";
        public const string StringDatetime = "strdatetime";
    }
}
