using log4net;
using SoldeVex.ERP.Data.Access;
using SoldeVex.ERP.Data.Contract.Core.Data_Dictionary;

using SoldeVex.ERP.Data.Contract.Core.Language;
using SoldeVex.ERP.Data.Contract.Core.Procedure;
using SoldeVex.ERP.Data.Contract.Core.Columns;
using SoldeVex.ERP.Data.Contract.Core.Reference;
using SoldeVex.ERP.Data.Contract.Core.StoredProcedure;
using SoldeVex.ERP.Data.Contract.Core.Menu;

namespace SoldeVex.ERP.Business.Core.DataDictionary
{
    public enum SequenceAction
    {
        Default = 0,
        Delete_Update_Create = 1,
        Update_Delete_Create = 2,
        Delete_Create_Update = 3,
        Create_Update_Delete = 4
    }
}
