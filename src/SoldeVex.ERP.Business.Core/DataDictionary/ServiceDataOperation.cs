using System;
using System.Transactions;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Microsoft.Practices.EnterpriseLibrary.Caching.Expirations;

using SoldeVex.ERP.Data.Access;
using SoldeVex.Core.Security.AntiXss;
using SoldeVex.Core.Security.Cryptography;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;
using SoldeVex.ERP.Business.ICore.DataDictionary;
using SoldeVex.ERP.Data.Contract.Core.KBBusiness;
using SoldeVex.Core.Utility;
using SoldeVex.Core.Util;
using SoldeVex.Core.DataType;
using SoldeVex.Core.DataType.Models;
using SoldeVex.Core.DataType.DataType;
using System.Web.Mvc;
using SoldeVex.ERP.Data.Contract.Core.Models;
using SoldeVex.Core.Business.Enums;
using SoldeVex.ERP.Data.Contract.Core;
using System.Data.SqlClient;
using System.Collections.Generic;
using SoldeVex.ERP.Data.Access;
using SoldeVex.Core.Security.AntiXss;
using SoldeVex.Core.Security.Cryptography;

using SoldeVex.ERP.Data.Contract.Core.KBBusiness;
using SoldeVex.Core.Utility;
using SoldeVex.Core.Util;
using SoldeVex.Core.DataType;
using SoldeVex.Core.DataType.Models;
using SoldeVex.Core.DataType.DataType;
using System.Web.Mvc;
using SoldeVex.ERP.Data.Contract.Core.Models;
using SoldeVex.Core.Business.Enums;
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
        public Data.Contract.Core.DataDictionary.V_Structure Structure;

        public List<V_StructureField> StructurFields;

        protected List<V_FieldRefs> FieldRefs;
        #endregion

        #region constructors







        #endregion
        SoldeVex.Core.Security.Cryptography.SolreraCryptography crypto;



        protected String FolderPlugin;

        protected String UserLogin;

        private String Langguage;

        private DbAccess dbaccess;
        private DateTimeConverter dateTimeConverter;






    }

}
