using System.Collections.Generic;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;

namespace SoldeVex.ERP.Data.Contract.Core
{
    /// <summary>
    /// Which list of SaveChange the rows of a V_TableAttributeDataContract go to.
    /// </summary>
    public enum ActionCRUDType
    {
        Create,
        Update,
        Delete
    }

    public enum ParamType
    {
        Default
    }

    /// <summary>
    /// A data-dictionary table and the rows to save into it.
    /// </summary>
    public class V_TableAttributeDataContract
    {
        public string instance { get; set; }

        public string package_name { get; set; }

        public string table_name { get; set; }

        /// <summary>
        /// The records; for an update, their fields to change.
        /// </summary>
        public List<List<V_DataCollection>> rows { get; set; }

        /// <summary>
        /// For an update: the key fields of each record.
        /// </summary>
        public List<List<V_DataCollection>> keys { get; set; }
    }
}
