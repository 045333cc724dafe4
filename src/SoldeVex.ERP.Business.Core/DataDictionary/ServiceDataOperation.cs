/*
 * Classifies a stored row's period against the period being saved, reading integer start and end
 * values from the row by field name. Each predicate compares those values with newPeriodStart and
 * newPeriodEnd, and getSequence combines the first two to pick which field a row should be matched
 * on. Both bounds default to zero, so they must be set before any predicate is called.
 */
using System;
using System.Transactions;
using System.Collections.Generic;

using SoldeVex.ERP.Data.Access;
using SoldeVex.Core.Security.Cryptography;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;
using SoldeVex.ERP.Business.ICore.DataDictionary;
using SoldeVex.Core.Utility;
using SoldeVex.Core.Util;
using System.Web.Mvc;
using SoldeVex.ERP.Data.Contract.Core;
using System.Data.SqlClient;

namespace SoldeVex.ERP.Business.Core.DataDictionary
{
    /// <summary>
    ///Lớp quản lý thực thi xử lý dữ liệu
    /// </summary>
    public partial class ServiceDataOperation : Authentication, IDisposable, IServiceDataOperation, IMessageDictionary
    {
        private string InstanceID;
        private string TableName;
        private String _Status;

        private FieldRefDictionary fieldRef;
        private StructureField structurField;
        private String PackageName;


        #region Properties
        public V_Structure Structure;

        public List<V_StructureField> StructurFields;

        protected List<V_FieldRefs> FieldRefs;
        #endregion

        SolreraCryptography crypto;



        protected String FolderPlugin;

        protected String UserLogin;

        private String Langguage;

        private DbAccess dbaccess;
        private DateTimeConverter dateTimeConverter;

        /// <summary>
        /// The period being saved (yyyyMMdd), set by HelperN1 and HelperUpdateTC for the predicates below.
        /// </summary>
        private int newPeriodStart;
        private int newPeriodEnd;

        /// <summary>
        /// Convert.ToInt32 turns a null value into 0, and throws when the key is missing or the
        /// value is not numeric.
        /// </summary>
        private static int PeriodValue(Dictionary<string, object> row, string field)
        {
            return Convert.ToInt32(row[field]);
        }

        /// <summary>
        /// startField when the row's period holds the new start; endField when the row starts after the new start
        /// and not after the new end; else null.
        /// </summary>
        public string getSequence(Dictionary<string, object> row, string startField, string endField)
        {
            // The two tests cannot both hold, because one needs the row start at or before
            // newPeriodStart and the other needs it after. With a new start of 100 and end of 200,
            // a row from 50 to 150 gives startField, a row starting at 120 gives endField, and a
            // row starting at 250 gives null.
            if (IsDataInperiodChanged(row, startField, endField, null))
                return startField;
            if (ismaxrange(row, startField, endField, null))
                return endField;
            return null;
        }

        public bool IsDataInperiodChanged(Dictionary<string, object> row, string startField, string endField, string sequenceField)
        {
            return PeriodValue(row, startField) <= newPeriodStart && PeriodValue(row, endField) >= newPeriodStart;
        }

        public bool ismaxrange(Dictionary<string, object> row, string startField, string endField, string sequenceField)
        {
            return PeriodValue(row, startField) > newPeriodStart && PeriodValue(row, startField) <= newPeriodEnd;
        }

        public bool ismindate(Dictionary<string, object> row, string startField, string endField, string sequenceField)
        {
            // True only when the row ends strictly before the new start; a row ending exactly at
            // newPeriodStart counts as overlapping instead.
            return PeriodValue(row, endField) < newPeriodStart;
        }

        public bool ismixdate(Dictionary<string, object> row, string startField, string endField, string sequenceField)
        {
            // True only when the row begins strictly after newPeriodEnd, since the end bound is
            // inclusive in ismaxrange.
            return PeriodValue(row, startField) > newPeriodEnd;
        }






    }

}
