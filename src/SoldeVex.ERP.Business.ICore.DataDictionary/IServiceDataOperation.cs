namespace SoldeVex.ERP.Business.ICore.DataDictionary
{
    /// <summary>
    /// The data-dictionary operations (ServiceDataOperation).
    /// </summary>
    public interface IServiceDataOperation
    {
    }
}
