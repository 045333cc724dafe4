using SoldeVex.ERP.Data.Contract.Core;

namespace SoldeVex.ERP.Business.ICore.DataDictionary
{
    /// <summary>
    /// Gives the stored message of a message code, storing it on first use.
    /// </summary>
    public interface IMessageDictionary
    {
        SolreraMessage GetMessage(string userLogin, string packageName, string messagecode, string language, int sequence, ref string defaultType, ref string systemtype, ref string Message);
    }
}
