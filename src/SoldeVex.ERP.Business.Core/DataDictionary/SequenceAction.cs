/*
 * Enum naming four orderings of delete, update and create steps, plus Default at zero.
 */
using log4net;
using SoldeVex.ERP.Data.Access;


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
