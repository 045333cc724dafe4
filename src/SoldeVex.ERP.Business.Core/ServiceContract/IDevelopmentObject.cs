/*
 * Declares the WCF service contract for log-in and sessions, menus and shortcuts, saving
 * data-dictionary rows, and reading, searching, versioning and saving development objects. The
 * four session operations have the same signatures as the methods of Authentication. Several
 * operations take a token and report their outcome through a ref SolreraResult, which WCF sends
 * with the request and returns with the reply.
 */
using System.Collections.Generic;
using System.ServiceModel;
using SoldeVex.ERP.Data.Contract.Core;

namespace SoldeVex.ERP.Business.Core.ServiceContract
{
    /// <summary>
    /// Without an explicit Name or Namespace, WCF takes the contract name from the interface name
    /// and uses its default namespace.
    /// </summary>
    [ServiceContract]
    public interface IDevelopmentObject
    {
        [OperationContract]
        V_Authentication Login(string userid, string password);

        [OperationContract]
        void ValidateToken(string hasKey);

        [OperationContract]
        SessionDataContract GetSession(string token);

        [OperationContract]
        void RemoveSession(string token);

        [OperationContract]
        string Test(string token);

        /// <summary>
        /// The ref result travels both ways, so the service can report success and messages beside
        /// the returned menu list.
        /// </summary>
        [OperationContract]
        List<V_SolreraERPMenus> GetMenuERP(string instance, string userid, string token, ref SolreraResult result);

        [OperationContract]
        List<V_SolreraERPMenus> GetMenuInboxRequest(string instance, string userid, string token, ref SolreraResult result);

        [OperationContract]
        List<V_SolreraERPMenus> GetMenuMassApproval(string instance, string userid, string token, ref SolreraResult result);

        [OperationContract]
        List<V_SolreraERPShortcut> GetMenuShortcut(string instance, string userid, string parent_menu, string token, ref SolreraResult result);

        /// <summary>
        /// The operation returns nothing, so its outcome reaches the caller only through the ref
        /// parameter.
        /// </summary>
        [OperationContract]
        void SaveChangeAll(ActionCRUDType ActionMode, V_TableAttributeDataContract meta, ParamType paramType, ref SolreraResult _validatorMessage);

        /// <summary>
        /// The three GetDevtObject operations need distinct names because one WCF contract cannot
        /// hold overloaded operation names unless each sets its own Name.
        /// </summary>
        [OperationContract]
        string GetDevtObject1(string instance, string type, string application, string module, string submodule, string @object);

        [OperationContract]
        string GetDevtObject2(string instance, string type, string application, string module, string submodule, string @object, string active);

        [OperationContract]
        string GetDevtObject3(string instance, string type, string application, string module, string submodule, string _object, string active, generatorType genType);

        [OperationContract]
        List<V_ObjectSearch> SearchObject(string instance, string searchByModule, string searchByObject);

        [OperationContract]
        List<V_ObjectSearch> GetModules(string instanceid);

        [OperationContract]
        List<V_ObjectSearch> GetVersion(string instanceid, string type, string module, string name);

        [OperationContract]
        V_ObjectSearch GetObject(string instanceid, string type, string name, string version);

        /// <summary>
        /// Returns an int and also fills the ref result; the four version parts travel as separate
        /// integers beside the V_DevtObject.
        /// </summary>
        [OperationContract]
        int SaveDevObject(ActionType action, string instance, string name, string type, int version_major, int version_minor, int version_revision, int version_build, V_DevtObject devt, ref SolreraResult result);

        [OperationContract]
        string GetAdditionalIconCSSContent();

        /// <summary>
        /// content_type is ref, so the service can send back the content type together with the
        /// file bytes.
        /// </summary>
        [OperationContract]
        byte[] GetSystemFile(string file_name_id, ref string content_type);

        /// <summary>
        /// IsOneWay is not set, so the caller still waits for the reply even though nothing is
        /// returned.
        /// </summary>
        [OperationContract]
        void MassCopy(string currentInstance, string newinstance);
    }
}
