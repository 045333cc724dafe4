/*
 * Serves development objects and user menus to the ERP client. It reads the stored source of
 * controllers, stores, views and models, and saves them as numbered builds with a matching release
 * row. It also builds per-user menu trees, serves icon files and their CSS, and copies objects
 * between instances. Every query goes through the single dbaccess field with hand-written SQL, and
 * the public methods are thin wrappers over private helpers further down. Menus come from one root
 * query plus one recursive child query per node. Saving runs inside a dbaccess transaction that
 * keeps an engine_object_versioning row and a dev_object release row in step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using SoldeVex.ERP.Business.Core.ServiceContract;
using SoldeVex.ERP.Data.Access;
using SoldeVex.ERP.Data.Contract.Core;
using SoldeVex.ERP.Data.Contract.Core.DataDictionary;
using System.ServiceModel;
using SoldeVex.ERP.Business.Core.DataDictionary;
using Unity;
using SoldeVex.ERP.Data.Contract;

namespace SoldeVex.ERP.Business.Core
{
    /// <summary>
    /// With InstanceContextMode.Single and ConcurrencyMode.Single, one service object answers every
    /// client and runs one call at a time. That means the dbaccess field, and the transaction it
    /// holds during SaveDevObject, are shared by all callers but never used by two calls at once.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class DevelopmentObjectService : Authentication, IDevelopmentObject
    {
        
        #region [Old Version]
            
        #region [ Properties ]
        /// <summary>
        /// Created once in the constructor and shared by every query and by the transaction opened
        /// in SaveDevObject. The helpers called during a save all use this same object.
        /// </summary>
        DbAccess dbaccess;
        /// <summary>
        /// Replaced with a fresh ServiceDataOperation at the start of SaveChangeAll and MassCopy,
        /// and each of those calls Init on it before SaveChange.
        /// </summary>
        ServiceDataOperation servicedataOperation;
        UnityContainer container = new UnityContainer();
        #endregion
        #region [ Constructors ]
        public DevelopmentObjectService()
        {
            dbaccess = new DbAccess();
        }
        ~DevelopmentObjectService()
        {
            GC.Collect();
        }
        #endregion
        #region [ Methods :: Membership ]

        #region [ RemoveSession ]
        public override void RemoveSession(string token)
        {
            base.RemoveSession(token);
        }
        #endregion
        #region [ ValidateToken ]
        public override void ValidateToken(string hasKey)
        {
            base.ValidateToken(hasKey);
        }
        #endregion
        #region [ GetSession ]
        public override SessionDataContract GetSession(string token)
        {
            return base.GetSession(token);
        }
        #endregion
        #region [ Test ]
        /// <summary>
        /// Validates the token before reading the session, then greets the session's UserID; a
        /// session whose UserID is ADM01 yields "Hello ADM01".
        /// </summary>
        public string Test(string token)
        {
            ValidateToken(token);
            var usr = GetSession(token);
            string user = usr.UserID;
            return "Hello " + user;

        }
        #endregion
        #endregion

        #region [ Methods :: Datadictionary ]
		
        #region [ GetMenuERP ]
        /// <summary>
        /// Returns the user's menu tree of menu type "W". success is set to true before validation
        /// so that any exception, such as a rejected token, flips it to false and copies the
        /// message while the empty list is still returned. The query helpers below catch their own
        /// errors, so a failing query yields fewer menu items rather than success = false.
        /// </summary>
        public List<V_SolreraERPMenus> GetMenuERP(string instance, string userid, string token, ref SolreraResult result)
        {
            List<V_SolreraERPMenus> MenusERP = new List<V_SolreraERPMenus>();
            try
            {
                result.success = true;
                ValidateToken(token);
                MenusERP = GenerateMenu(instance, userid, "W");

            }
            catch (Exception ex)
            {
                result.success = false;
                result.message.text = ex.Message;
            }

            return MenusERP;
        }
        #endregion

        #region [ GetMenuInboxRequest ]
        /// <summary>
        /// Same flow as GetMenuERP, built with menu type "R".
        /// </summary>
        public List<V_SolreraERPMenus> GetMenuInboxRequest(string instance, string userid, string token, ref SolreraResult result)
        {
            List<V_SolreraERPMenus> MenusERP = new List<V_SolreraERPMenus>();
            try
            {
                result.success = true;
                ValidateToken(token);
                MenusERP = GenerateMenu(instance, userid, "R");
            }
            catch (Exception ex)
            {
                result.success = false;
                result.message.text = ex.Message;
            }

            return MenusERP;

        }
        #endregion

        #region [ GetMenuMassApproval ]
        /// <summary>
        /// Same flow with menu type "R", but through GenerateMenuMassApproval. That path keeps only
        /// leaf entries registered for mass approval, folders, and top-level entries that are
        /// leaves or have at least one child.
        /// </summary>
        public List<V_SolreraERPMenus> GetMenuMassApproval(string instance, string userid, string token, ref SolreraResult result)
        {
            List<V_SolreraERPMenus> MenusERP = new List<V_SolreraERPMenus>();
            try
            {
                result.success = true;
                ValidateToken(token);
                MenusERP = GenerateMenuMassApproval(instance, userid, "R");

            }
            catch (Exception ex)
            {
                result.success = false;
                result.message.text = ex.Message;
            }

            return MenusERP;
        }
        #endregion

        #region [ GetMenuShortcut ]
        /// <summary>
        /// Builds the "SWF" menu beneath parent_menu, so its roots are that menu's direct children,
        /// and converts it to shortcut objects. When anything throws, the empty list is converted
        /// instead, giving an empty result with success false.
        /// </summary>
        public List<V_SolreraERPShortcut> GetMenuShortcut(string instance, string userid, string parent_menu, string token, ref SolreraResult result)
        {
            List<V_SolreraERPMenus> MenusERP = new List<V_SolreraERPMenus>();
            try
            {
                result.success = true;
                ValidateToken(token);
                MenusERP = GenerateMenu(instance, userid, "SWF", parent_menu);

            }
            catch (Exception ex)
            {
                result.success = false;
                result.message.text = ex.Message;
            }

            return ConvertToShortcut(MenusERP);
        }
        /// <summary>
        /// Recursively maps each menu node to a shortcut, keeping the tree shape and order.
        /// isFolder is the text "0" for leaves and "1" otherwise. module is built from
        /// controller_id by swapping dots for dashes, so "sales.order.list" becomes
        /// "program-sales-order-list". Every node passed in must carry a children list, which the
        /// menu builders always set.
        /// </summary>
        public List<V_SolreraERPShortcut> ConvertToShortcut(List<V_SolreraERPMenus> _menu)
        {
            List<V_SolreraERPShortcut> _Short = new List<V_SolreraERPShortcut>();
            V_SolreraERPShortcut _sCut;

            foreach (V_SolreraERPMenus o in _menu)
            {

                _sCut = new V_SolreraERPShortcut();
                _sCut.menu_id = o.menu_id;
                _sCut.name = o.text;
                _sCut.iconCls = o.iconCls;
                _sCut.isFolder = o.leaf ? "0" : "1";
                _sCut.par_menu_id = o.parent_menu_id;
                _sCut.module = "program-" + o.controller_id.Replace(".", "-");
                _sCut.children = ConvertToShortcut(o.children);

                _Short.Add(_sCut);
            }
            return _Short;
        }
        #endregion
		
		#region [ SaveChangeAll ]
        /// <summary>
        /// Writes the rows described by meta through ServiceDataOperation, initialised for the
        /// instance, package and table named in meta. The action decides which SaveChange slot gets
        /// data. Create passes meta.rows in the first slot. Update passes meta.keys in the second
        /// and third and meta.rows in the fourth. Delete passes meta.rows in the fifth, and the
        /// unused slots are null. Whatever SaveChange returns replaces _validatorMessage.
        /// </summary>
        public void SaveChangeAll(ActionCRUDType ActionMode, V_TableAttributeDataContract meta, ParamType paramType, ref SolreraResult _validatorMessage)
        {
            servicedataOperation = new ServiceDataOperation();
            servicedataOperation.Init("admin", string.Empty, meta.instance, meta.package_name, meta.table_name, "A", "en");
            bool update = ActionMode == ActionCRUDType.Update;
            _validatorMessage = servicedataOperation.SaveChange(ActionMode == ActionCRUDType.Create ? meta.rows : null, update ? meta.keys : null,
                update ? meta.keys : null, update ? meta.rows : null, ActionMode == ActionCRUDType.Delete ? meta.rows : null, SequenceAction.Default, false);
        }
        #endregion
        #region [ GetDevObject ]
        /// <summary>
        /// Looks up code for active "1" and the production build; the defaults are filled in by the
        /// private GetDevtObject overloads.
        /// </summary>
        public string GetDevtObject1(string instance, string type,string application, string module, string submodule, string @object)
        {
            return GetDevtObject(instance, type, application, module, @submodule, @object);
        }
        /// <summary>
        /// Same lookup with the active flag chosen by the caller and the production build.
        /// </summary>
        public string GetDevtObject2(string instance, string type, string application, string module, string submodule, string @object,string active)
        {
            return GetDevtObject(instance, type, application, module, @submodule, @object,active);
        }
        /// <summary>
        /// Same lookup with both the active flag and the generator type chosen by the caller.
        /// </summary>
        public string GetDevtObject3(string instance, string type, string application, string module, string submodule, string _object, string active, generatorType genType)
        {
            return GetDevtObject(instance, type, application, module, @submodule, _object, active, genType);
            

        }
        #endregion
        
        #region [ SearchObject]
        /// <summary>
        /// Lists dev_object rows of the instance, narrowed by module and by a partial object name,
        /// through FindObject.
        /// </summary>
        public List<V_ObjectSearch> SearchObject(string instance, string searchByModule, string searchByObject)
        {
            return FindObject(instance, searchByModule, searchByObject);
        }
        #endregion

        #region [ GetModules]
        /// <summary>
        /// Lists the instance's distinct application, module and submodule combinations through
        /// GetListModules.
        /// </summary>
        public List<V_ObjectSearch> GetModules(string instanceid)
        {
            return GetListModules(instanceid);
        }
        #endregion

        #region [ GetVersion]
        /// <summary>
        /// Lists up to 20 recorded versions of one object, newest first, through Get_Version.
        /// </summary>
        public List<V_ObjectSearch> GetVersion(string instanceid, string type, string module, string name)
        {
            return Get_Version(instanceid, type, module, name);
        }
        #endregion

        #region [ Get object]
        /// <summary>
        /// Returns one object and its dependencies, either the current release or a given version,
        /// through Get_Object.
        /// </summary>
        public V_ObjectSearch GetObject(string instanceid, string type, string name, string version)
        {
            return Get_Object(instanceid, type, name, version);
        }
        #endregion
       
        #region [ Save dev object]
        /// <summary>
        /// Saves or deletes one build through the private SaveDevObject and returns the build
        /// number it settled on. The result is 0 for a delete, or when a save throws before the
        /// number is assigned. Errors are reported in result, not thrown.
        /// </summary>
        public int SaveDevObject(ActionType action, string instance, string name, string type,int version_major,
                                  int version_minor, int version_revision,int version_build, 
                                  V_DevtObject devt, ref SolreraResult result)
        {
            int out_version = 0;
            SaveDevObject(action, instance, name, type, version_major, version_minor, version_revision,version_build, devt, ref out_version, ref result);
            return out_version;
        }
        #endregion

      #endregion

        #region [Server Favorite Icon ]
        /// <summary>
        /// Builds one CSS class per PNG file whose name starts with "icon-" in any letter case,
        /// each pointing its background image at the file endpoint. A file named Icon-Save yields
        /// ".icon-save { background-image: url(/Devt/GetSystemFile/Icon-Save) !important; }": the
        /// class name is lowercased, but the URL keeps the stored name. If the query throws, the
        /// CSS gathered up to that point is returned, which may be empty.
        /// </summary>
        public string GetAdditionalIconCSSContent()
        {
            var err = string.Empty;
            string css = "";
            List<string> list_name = new List<string>();
            try
            {
                // WITH(NOLOCK), used on the reads throughout this class, reads without taking
                // shared locks, so results can include changes other transactions have not
                // committed yet.
                StringBuilder sql = new StringBuilder()
                .Append(" SELECT file_name_id FROM dbo.base_sys_filedata WITH(NOLOCK)")  
                .Append("   WHERE content_type = 'image/png'")    
                .Append("       AND LOWER(file_name_id) LIKE 'icon-%' ");

                // The query has no parameters, so an empty array is passed.
                DBParameter[] sqlparam = new DBParameter[]{                    
                    
                };

                DBParameter[] output = new DBParameter[0];
                using (IDataReader dr = this.dbaccess.ExecuteReader(sqlparam, ref output, false, sql.ToString(), ref err))
                {

                    while (dr.Read())
                    {
                        // A NULL file name becomes an empty string and still produces a rule.
                        var file_name_id = dr["file_name_id"] != DBNull.Value ? dr["file_name_id"].ToString() : string.Empty;
                        css += Environment.NewLine + "." + file_name_id.ToLower() +
                            @" { background-image: url(/Devt/GetSystemFile/" + file_name_id + ") " +
                            @"!important; }";
                        css += "\r\n";
                    }

                    dr.Close();
                }
            }
            catch (Exception Ex)
            {
                err = Ex.Message;
            }

            return css;
        }

        /// <summary>
        /// Returns the bytes of the base_sys_filedata row whose file_name_id matches, and sets
        /// content_type from that row. A NULL column leaves the matching value as it was. So does a
        /// failed query, in which case content_type keeps the caller's value and the data is the
        /// initial one-byte array.
        /// </summary>
        public byte[] GetSystemFile(string file_name_id,ref string content_type)
        {
            var err = string.Empty;
            // This one-byte array is what the caller receives when no file data is read.
            byte[] datafile = new byte[1];
            try
            {
                StringBuilder sql = new StringBuilder()
                .Append(" SELECT TOP(1) * FROM dbo.base_sys_filedata WITH(NOLOCK)")
                .Append("   WHERE file_name_id = @file_name_id ");

                DBParameter[] sqlparam = new DBParameter[]{                    
                    new DBParameter(){
                        ParameterName="@file_name_id",
                        DbType= DbType.String,
                        Value=file_name_id
                    }
                };

                DBParameter[] output = new DBParameter[0];
                using (IDataReader dr = this.dbaccess.ExecuteReader(sqlparam, ref output, false, sql.ToString(), ref err))
                {
                    while (dr.Read())
                    {
                        content_type = dr["content_type"] != DBNull.Value ? dr["content_type"].ToString() : content_type;
                        datafile = dr["file_data"] != DBNull.Value ? (byte[])dr["file_data"] : datafile;
                        break;
                    }
                    dr.Close();
                }
            }
            catch (Exception Ex)
            {
                err = Ex.Message;
            }

            return datafile;
        }
        #endregion
        #region [ Actions ]
        #region [ GetDevObject ]
        /// <summary>
        /// Fills in the active flag "1".
        /// </summary>
        private string GetDevtObject(string instance, string type, string application, string module, string submodule,string @object)
        {
            return GetDevtObject(instance, type, application, module, @submodule, @object,"1");
        }
        /// <summary>
        /// Fills in the Production generator type.
        /// </summary>
        private string GetDevtObject(string instance, string type, string application, string module, string submodule,string @object,string active)
        {
            return GetDevtObject(instance, type, application, module, @submodule, @object,active,generatorType.Production);
        }
        /// <summary>
        /// Fetches the stored code of the dev_object row matching instance, application, object,
        /// type, active flag, module and, when given, submodule. Development returns code_dev.
        /// Production returns code_prod, falling back to code_dev when code_prod is blank, so an
        /// object never promoted still returns its development code. Any other generator type, or
        /// an exception while querying or reading, returns an empty string.
        /// </summary>
        private string GetDevtObject(string instance, string type, string application, string module, string submodule, string _object, string active, generatorType genType)
        {
            var err = string.Empty;
            string _code = string.Empty;

            try
            {

                StringBuilder sql = new StringBuilder("SELECT code_dev,code_prod FROM dev_object as a WITH(NOLOCK) WHERE ");
                sql.Append("    a.instance = @instance");
                sql.Append(" AND  a.application = @application ");
                sql.Append("  AND a.object = @object ");
                sql.Append(" AND a.type = @type ");
                sql.Append(" AND a.active = @active");
                sql.Append(" AND a.module = @module");
                // The submodule filter and its parameter further down are added under the same
                // test, so the two must stay in step. A blank submodule means no submodule filter
                // at all.
                if (!string.IsNullOrWhiteSpace(submodule))
                {
                    sql.Append(" AND a.submodule = @submodule");
                }
                List<DBParameter> sqlparam=new List<DBParameter>();
                sqlparam.Add(new DBParameter()
                {
                    ParameterName="@instance",
                    DbType=DbType.String,
                    Value=instance
                });
                sqlparam.Add(new DBParameter()
                {
                    ParameterName="@application",
                    DbType=DbType.String,
                    Value=application
                });
                sqlparam.Add(new DBParameter()
                {
                    ParameterName="@object",
                    DbType=DbType.String,
                    Value=_object
                });
                sqlparam.Add(new DBParameter()
                {
                    ParameterName="@type",
                    DbType=DbType.String,
                    Value=type
                });
                sqlparam.Add(new DBParameter()
                {
                    ParameterName="@active",
                    DbType=DbType.String,
                    Value=active
                });
                sqlparam.Add(new DBParameter()
                {
                    ParameterName="@module",
                    DbType=DbType.String,
                    Value=module
                });
                if (!string.IsNullOrWhiteSpace(submodule))
                {
                    sqlparam.Add(new DBParameter()
                    {
                        ParameterName="@submodule",
                        DbType=DbType.String,
                        Value=submodule
                    });
                }

                DBParameter[] output = new DBParameter[0];
                using (IDataReader dr = dbaccess.ExecuteReader(sqlparam.ToArray(), ref output, false, sql.ToString(), ref err))
                {
                    sql = null;
                    // Only the first row is read, and the query has no ORDER BY, so when several
                    // rows match, which one is used depends on the row order the database returns.
                    dr.Read();
                    if (genType == generatorType.Development)
                    {
                        _code = dr["code_dev"] != DBNull.Value ? dr["code_dev"].ToString() : "";
                    }
                    else if (genType == generatorType.Production)
                    {
                        _code = dr["code_prod"] != DBNull.Value ? dr["code_prod"].ToString() : "";
                        if (string.IsNullOrWhiteSpace(_code))
                        {
                            _code = dr["code_dev"] != DBNull.Value ? dr["code_dev"].ToString() : "";
                        }
                    }

                    dr.Dispose();
                }

            }
            catch (Exception Ex)
            {
                err = Ex.Message;
            }

            return _code;
        }
        #endregion
        #region [Generate Menu]
        /// <summary>
        /// With a null parent_id, GetRootMenu selects the top-level menus.
        /// </summary>
        private List<V_SolreraERPMenus> GenerateMenu(string instanceId, string userId, string menutype)
        {
            return GenerateMenu(instanceId, userId, menutype, null);
        }
        /// <summary>
        /// Reads one level of menus under parent_id, then fills each entry's subtree through
        /// GetChildrens, which recurses on its own. Every level follows mn.seq order.
        /// </summary>
        private List<V_SolreraERPMenus> GenerateMenu(string instanceId, string userId, string menutype, string parent_id)
        {
            List<V_SolreraERPMenus> MenusERP = GetRootMenu(instanceId, userId, menutype, parent_id);
            foreach (V_SolreraERPMenus m in MenusERP)
            {
                m.children = GetChildrens(m, menutype, userId);
            }
            return MenusERP;
        }
        #endregion

        #region [ Generate Menu Mass Approval ]
        /// <summary>
        /// Root call for the mass approval tree, starting at menus with no parent.
        /// </summary>
        private List<V_SolreraERPMenus> GenerateMenuMassApproval(string instanceId, string userId, string menutype)
        {
            return GenerateMenuMassApproval(instanceId, userId, menutype, null);
        }
        /// <summary>
        /// Like GenerateMenu, but a top-level entry is kept only when it is a leaf or its subtree
        /// came back with at least one child. This hides top-level folders with nothing under them.
        /// Only this top level is pruned; folders deeper down are returned even when empty.
        /// </summary>
        private List<V_SolreraERPMenus> GenerateMenuMassApproval(string instanceId, string userId, string menutype, string parent_id)
        {
            List<V_SolreraERPMenus> rootmenu = GetRootMenuMassApproval(instanceId, userId, menutype, parent_id);
            List<V_SolreraERPMenus> menu = new List<V_SolreraERPMenus>();
            foreach (V_SolreraERPMenus m in rootmenu)
            {
                m.children = GetChildrensMassApproval(m, menutype, userId);
                if (m.children.Count != 0 || m.leaf == true)
                {
                    menu.Add(m);
                }
            }
            return menu;

        }
        #endregion

        #region [ GetRootMenu ]
        /// <summary>
        /// Returns one level of menu entries the user may see. The joins walk from the user's role
        /// assignments through roles and profiles to the menus those profiles grant. The filters
        /// keep only active menus, profiles and roles of the given menu type on landscape '100',
        /// where ru.approval is '0'. DISTINCT collapses the repeats that appear when one menu is
        /// reached through more than one role or profile, and rows come back in mn.seq order.
        /// </summary>
        private List<V_SolreraERPMenus> GetRootMenu(string instanceId, string userid, string menutype,string parent_id)
        {
            var err = string.Empty;
            List<V_SolreraERPMenus> ListItemMenuERP = new List<V_SolreraERPMenus>();

            string where = " mn.parent_id = @parent_id ";

            // With no parent, the equality test is replaced by IS NULL, because comparing a column
            // with a NULL parameter matches no rows. @parent_id is still passed and simply goes
            // unreferenced in that case.
            if (string.IsNullOrWhiteSpace(parent_id)) where = " mn.parent_id IS NULL ";
            try
            {

                StringBuilder sql = new StringBuilder()
                .Append(" SELECT    DISTINCT ")
                .Append("           mn.seq ,")
                .Append("           mn.id ,")
                .Append("           mn.text ,")
                .Append("           mn.target ,")
                .Append("           mn.isfolder ,")
                .Append("           mn.iconcls ,")
                .Append("           mn.expanded ")
                .Append("  FROM    dbo.base_cust_menu AS mn WITH ( NOLOCK )")
                .Append("  INNER JOIN dbo.base_cust_profile_menu AS mp WITH ( NOLOCK )")
                .Append("      ON mn.id = mp.menu_id")
                .Append("  INNER JOIN dbo.base_cust_profile AS p WITH ( NOLOCK )")
                .Append("      ON mp.profile_id = p.profile_id")
                .Append("  INNER JOIN dbo.base_cust_role_profile AS pr WITH ( NOLOCK )")
                .Append("      ON p.profile_id = pr.profile_id")
                .Append("  INNER JOIN dbo.base_cust_role AS r WITH ( NOLOCK )")
                .Append("      ON pr.role_id = r.role_id")
                .Append("  INNER JOIN dbo.base_sys_user_role AS ru WITH ( NOLOCK )")
                .Append("      ON r.role_id = ru.role_id")
                .Append("  WHERE " + where + "         AND mn.landscape = '100' ")
                .Append("          AND mn.active = '1'")
                .Append("          AND mn.menutype = @menutype ")
                .Append("          AND p.acive = '1'")
                .Append("          AND r.active = '1'")
                .Append("          AND ru.approval = '0'")
                .Append("          AND ru.user_id = @userid ")
                .Append("  ORDER BY mn.seq ASC ");

                DBParameter[] sqlparam = new DBParameter[]{                    
                    
                    new DBParameter(){
                        ParameterName="@menutype",
                        DbType= DbType.String,
                        Value=menutype
                    },
                    new DBParameter(){
                        ParameterName="@userid",
                        DbType= DbType.String,
                        Value=userid
                    },
                    new DBParameter(){
                        ParameterName="@parent_id",
                        DbType= DbType.String,
                        Value=parent_id
                    }
                };

                DBParameter[] output = new DBParameter[0];
                using (IDataReader dr = this.dbaccess.ExecuteReader(sqlparam, ref output, false, sql.ToString(), ref err))
                {
                    while (dr.Read())
                    {
                        V_SolreraERPMenus itemmenu = new V_SolreraERPMenus();
                        // Every item is tagged with the fixed instance value "00000".
                        itemmenu.instance = "00000";
                        itemmenu.menu_id = dr["id"] != DBNull.Value ? dr["id"].ToString() : string.Empty; ;
                        // Items of this level point back to the parent passed in, which is null
                        // for the top level.
                        itemmenu.parent_menu_id = parent_id;
                        itemmenu.controller_id = dr["target"] != DBNull.Value ? dr["target"].ToString() : string.Empty; ;
                        // leaf is true only when isfolder reads "0"; a NULL or any other value
                        // counts as a folder.
                        itemmenu.leaf = (dr["isfolder"] != DBNull.Value ? dr["isfolder"].ToString() == "0" ? true : false : false);
                        itemmenu.text = dr["text"] != DBNull.Value ? dr["text"].ToString() : string.Empty; ;
                        itemmenu.iconCls = dr["iconcls"] != DBNull.Value ? dr["iconcls"].ToString() : string.Empty; ;
                        // expanded is true only for "1"; NULL and any other value give false.
                        itemmenu.expanded = (dr["expanded"] != DBNull.Value ? dr["expanded"].ToString() == "1" ? true : false : false);
                        ListItemMenuERP.Add(itemmenu);
                    }

                    dr.Close();
                }

            }
            catch (Exception Ex)
            {

                err = Ex.Message;
            }

            return ListItemMenuERP;
        }
        #endregion
        #region [ GetChildrens ]
        /// <summary>
        /// Reads the entries directly under child.menu_id, using the same access filters as
        /// GetRootMenu, and recurses into each one. So one query runs per node, and only the data
        /// limits the depth. A node with nothing under it returns an empty list, which ends that
        /// branch. An exception at any node returns that node's list as far as it had been filled,
        /// without failing the rest of the tree.
        /// </summary>
        private List<V_SolreraERPMenus> GetChildrens(V_SolreraERPMenus child, string menutype, string userid)
        {
            var err = string.Empty;
            List<V_SolreraERPMenus> ListItemMenuERP = new List<V_SolreraERPMenus>();

            try
            {

                StringBuilder sql = new StringBuilder()
                .Append("SELECT  DISTINCT ")
                
                .Append("           mn.seq ,")
                .Append("           mn.id ,")
                .Append("           mn.text ,")
                .Append("           mn.target ,")
                .Append("           mn.isfolder ,")
                .Append("           mn.iconcls ,")
                .Append("           mn.expanded")
                .Append("  FROM    dbo.base_cust_menu AS mn WITH ( NOLOCK )")
                .Append("  INNER JOIN dbo.base_cust_profile_menu AS mp WITH ( NOLOCK )")
                .Append("      ON mn.id = mp.menu_id")
                .Append("  INNER JOIN dbo.base_cust_profile AS p WITH ( NOLOCK )")
                .Append("      ON mp.profile_id = p.profile_id")
                .Append("  INNER JOIN dbo.base_cust_role_profile AS pr WITH ( NOLOCK )")
                .Append("      ON p.profile_id = pr.profile_id")
                .Append("  INNER JOIN dbo.base_cust_role AS r WITH ( NOLOCK )")
                .Append("      ON pr.role_id = r.role_id")
                .Append("  INNER JOIN dbo.base_sys_user_role AS ru WITH ( NOLOCK )")
                .Append("      ON r.role_id = ru.role_id")
                .Append("  WHERE   mn.parent_id = @id_menu ")
                .Append("          AND mn.landscape = '100' ")
                .Append("          AND mn.active = '1'")
                .Append("          AND mn.menutype = @menutype ")
                .Append("          AND p.acive = '1'")
                .Append("          AND r.active = '1'")
                .Append("          AND ru.approval = '0'")
                .Append("          AND ru.user_id = @userid ")
                .Append("  ORDER BY mn.seq ASC ");

                DBParameter[] sqlparam = new DBParameter[]{                    
                    new DBParameter(){
                        ParameterName="@id_menu",
                        DbType= DbType.String,
                        Value=child.menu_id
                    },
                     new DBParameter(){
                        ParameterName="@menutype",
                        DbType= DbType.String,
                        Value=menutype
                    },
                      new DBParameter(){
                        ParameterName="@userid",
                        DbType= DbType.String,
                        Value=userid
                    }
                  
                   
                };

                DBParameter[] output = new DBParameter[0];
                using (IDataReader dr = this.dbaccess.ExecuteReader(sqlparam, ref output, false, sql.ToString(), ref err))
                {
                    while (dr.Read())
                    {
                        V_SolreraERPMenus itemmenu = new V_SolreraERPMenus();
                        itemmenu.instance = "00000";
                        itemmenu.menu_id = dr["id"] != DBNull.Value ? dr["id"].ToString() : string.Empty; ;
                        itemmenu.parent_menu_id = child.menu_id;
                        itemmenu.controller_id = dr["target"] != DBNull.Value ? dr["target"].ToString() : string.Empty; ;
                        itemmenu.leaf = (dr["isfolder"] != DBNull.Value ? dr["isfolder"].ToString() == "0" ? true : false : false);
                        // type is "proc" for leaves and for a NULL isfolder, and "proc_group" for
                        // any other value. Top-level items from GetRootMenu do not set it.
                        itemmenu.type = (dr["isfolder"] != DBNull.Value ? dr["isfolder"].ToString() == "0" ? "proc" : "proc_group" : "proc");
                        itemmenu.text = dr["text"] != DBNull.Value ? dr["text"].ToString() : string.Empty; ;
                        itemmenu.iconCls = dr["iconcls"] != DBNull.Value ? dr["iconcls"].ToString() : string.Empty; ;
                        itemmenu.expanded = dr["expanded"] != DBNull.Value ? dr["expanded"].ToString() == "1" ? true : false : false;
                        // The child query runs here, before this reader is closed, so the parent's
                        // reader is still open while its children are read.
                        itemmenu.children = GetChildrens(itemmenu, menutype, userid);
                        ListItemMenuERP.Add(itemmenu);
                    }

                    dr.Close();
                }

            }
            catch (Exception Ex)
            {

                err = Ex.Message;
            }

            return ListItemMenuERP;
        }
        #endregion

        #region [ GetRootMenuMassApproval ]
        /// <summary>
        /// Same query as GetRootMenu plus one filter. Folders (isfolder '1') are always kept. Items
        /// (isfolder '0') are kept only when core_wf_cust_mass_approval has a row for them with
        /// landscape 100 and instance '00000'. The scalar subquery yields 1 when such a row exists
        /// and NULL otherwise, and NULL = 1 is not true, so unregistered items drop out.
        /// </summary>
        private List<V_SolreraERPMenus> GetRootMenuMassApproval(string instanceId, string userid, string menutype, string parent_id)
        {
            var err = string.Empty;
            List<V_SolreraERPMenus> ListItemMenuERP = new List<V_SolreraERPMenus>();

            string where = " mn.parent_id = @parent_id ";

            if (string.IsNullOrWhiteSpace(parent_id)) where = " mn.parent_id IS NULL ";
            try
            {

                StringBuilder sql = new StringBuilder()

                .Append(" SELECT    DISTINCT ")
                .Append("           mn.seq ,")
                .Append("           mn.id ,")
                .Append("           mn.text ,")
                .Append("           mn.target ,")
                .Append("           mn.isfolder ,")
                .Append("           mn.iconcls ,")
                .Append("           mn.expanded ")
                .Append("  FROM    dbo.base_cust_menu AS mn WITH ( NOLOCK )")
                .Append("  INNER JOIN dbo.base_cust_profile_menu AS mp WITH ( NOLOCK )")
                .Append("      ON mn.id = mp.menu_id")
                .Append("  INNER JOIN dbo.base_cust_profile AS p WITH ( NOLOCK )")
                .Append("      ON mp.profile_id = p.profile_id")
                .Append("  INNER JOIN dbo.base_cust_role_profile AS pr WITH ( NOLOCK )")
                .Append("      ON p.profile_id = pr.profile_id")
                .Append("  INNER JOIN dbo.base_cust_role AS r WITH ( NOLOCK )")
                .Append("      ON pr.role_id = r.role_id")
                .Append("  INNER JOIN dbo.base_sys_user_role AS ru WITH ( NOLOCK )")
                .Append("      ON r.role_id = ru.role_id")
                .Append("  WHERE " + where + "         AND mn.landscape = '100' ")
                .Append("          AND mn.active = '1'")
                .Append("          AND mn.menutype = @menutype ")
                .Append("          AND p.acive = '1'")
                .Append("          AND r.active = '1'")
                .Append("          AND ru.approval = '0'")
                .Append("          AND ru.user_id = @userid ")
                .Append("          AND (mn.isfolder = '1' OR ")
                .Append("          (mn.isfolder = '0' AND ")
                .Append("           (SELECT TOP(1) 1 AS hasil FROM core_wf_cust_mass_approval ma WITH(NOLOCK)")
                .Append("           WHERE ma.bizproc_id = mn.id AND ma.landscape = 100 AND ma.instance = '00000') = 1))")
                .Append("    ORDER BY mn.seq ASC ");

                DBParameter[] sqlparam = new DBParameter[]{                    
                    
                    new DBParameter(){
                        ParameterName="@menutype",
                        DbType= DbType.String,
                        Value=menutype
                    },
                    new DBParameter(){
                        ParameterName="@userid",
                        DbType= DbType.String,
                        Value=userid
                    },
                    new DBParameter(){
                        ParameterName="@parent_id",
                        DbType= DbType.String,
                        Value=parent_id
                    }
                };

                DBParameter[] output = new DBParameter[0];
                using (IDataReader dr = this.dbaccess.ExecuteReader(sqlparam, ref output, false, sql.ToString(), ref err))
                {
                    while (dr.Read())
                    {
                        V_SolreraERPMenus itemmenu = new V_SolreraERPMenus();
                        itemmenu.instance = "00000";
                        itemmenu.menu_id = dr["id"] != DBNull.Value ? dr["id"].ToString() : string.Empty; ;
                        itemmenu.parent_menu_id = parent_id;
                        itemmenu.controller_id = dr["target"] != DBNull.Value ? dr["target"].ToString() : string.Empty; ;
                        itemmenu.leaf = (dr["isfolder"] != DBNull.Value ? dr["isfolder"].ToString() == "0" ? true : false : false);
                        itemmenu.text = dr["text"] != DBNull.Value ? dr["text"].ToString() : string.Empty; ;
                        itemmenu.iconCls = dr["iconcls"] != DBNull.Value ? dr["iconcls"].ToString() : string.Empty; ;
                        itemmenu.expanded = (dr["expanded"] != DBNull.Value ? dr["expanded"].ToString() == "1" ? true : false : false);
                        ListItemMenuERP.Add(itemmenu);
                    }

                    dr.Close();
                }

            }
            catch (Exception Ex)
            {

                err = Ex.Message;
            }

            return ListItemMenuERP;
        }
        #endregion

        #region [ GetChildrens Mass Approval ]
        /// <summary>
        /// Recursive child reader for the mass approval tree. It applies the same
        /// folder-or-registered-item rule through an IN list, matching the approval row's landscape
        /// to the menu's own rather than to a fixed value. As in GetChildrens, one query runs per
        /// node, and errors return the partly filled list for that node.
        /// </summary>
        private List<V_SolreraERPMenus> GetChildrensMassApproval(V_SolreraERPMenus child, string menutype, string userid)
        {
            var err = string.Empty;
            List<V_SolreraERPMenus> ListItemMenuERP = new List<V_SolreraERPMenus>();

            try
            {

                StringBuilder sql = new StringBuilder()

                .Append("SELECT  DISTINCT ")

                .Append("           mn.seq ,")
                .Append("           mn.id ,")
                .Append("           mn.text ,")
                .Append("           mn.target ,")
                .Append("           mn.isfolder ,")
                .Append("           mn.iconcls ,")
                .Append("           mn.expanded")
                .Append("  FROM    dbo.base_cust_menu AS mn WITH ( NOLOCK )")
                .Append("  INNER JOIN dbo.base_cust_profile_menu AS mp WITH ( NOLOCK )")
                .Append("      ON mn.id = mp.menu_id")
                .Append("  INNER JOIN dbo.base_cust_profile AS p WITH ( NOLOCK )")
                .Append("      ON mp.profile_id = p.profile_id")
                .Append("  INNER JOIN dbo.base_cust_role_profile AS pr WITH ( NOLOCK )")
                .Append("      ON p.profile_id = pr.profile_id")
                .Append("  INNER JOIN dbo.base_cust_role AS r WITH ( NOLOCK )")
                .Append("      ON pr.role_id = r.role_id")
                .Append("  INNER JOIN dbo.base_sys_user_role AS ru WITH ( NOLOCK )")
                .Append("      ON r.role_id = ru.role_id")
                .Append("  WHERE   mn.parent_id = @id_menu ")
                .Append("          AND mn.landscape = '100' ")
                .Append("          AND mn.active = '1'")
                .Append("          AND mn.menutype = @menutype ")
                .Append("          AND p.acive = '1'")
                .Append("          AND r.active = '1'")
                .Append("          AND ru.approval = '0'")
                .Append("          AND ru.user_id = @userid ")
                .Append("          AND(( mn.id IN (SELECT DISTINCT bizproc_id FROM core_wf_cust_mass_approval ma WITH(NOLOCK)")
                .Append("          WHERE ma.landscape = mn.landscape AND ma.instance = '00000' ) AND mn.isfolder = '0') OR mn.isfolder = '1')")
                .Append("  ORDER BY mn.seq ASC ");

                DBParameter[] sqlparam = new DBParameter[]{                    
                    new DBParameter(){
                        ParameterName="@id_menu",
                        DbType= DbType.String,
                        Value=child.menu_id
                    },
                     new DBParameter(){
                        ParameterName="@menutype",
                        DbType= DbType.String,
                        Value=menutype
                    },
                      new DBParameter(){
                        ParameterName="@userid",
                        DbType= DbType.String,
                        Value=userid
                    }
                  
                   
                };

                DBParameter[] output = new DBParameter[0];
                using (IDataReader dr = this.dbaccess.ExecuteReader(sqlparam, ref output, false, sql.ToString(), ref err))
                {
                    while (dr.Read())
                    {
                        V_SolreraERPMenus itemmenu = new V_SolreraERPMenus();
                        itemmenu.instance = "00000";
                        itemmenu.menu_id = dr["id"] != DBNull.Value ? dr["id"].ToString() : string.Empty; ;
                        itemmenu.parent_menu_id = child.menu_id;
                        itemmenu.controller_id = dr["target"] != DBNull.Value ? dr["target"].ToString() : string.Empty; ;
                        itemmenu.leaf = (dr["isfolder"] != DBNull.Value ? dr["isfolder"].ToString() == "0" ? true : false : false);
                        itemmenu.type = (dr["isfolder"] != DBNull.Value ? dr["isfolder"].ToString() == "0" ? "proc" : "proc_group" : "proc");
                        itemmenu.text = dr["text"] != DBNull.Value ? dr["text"].ToString() : string.Empty; ;
                        itemmenu.iconCls = dr["iconcls"] != DBNull.Value ? dr["iconcls"].ToString() : string.Empty; ;
                        itemmenu.expanded = dr["expanded"] != DBNull.Value ? dr["expanded"].ToString() == "1" ? true : false : false;
                        itemmenu.children = GetChildrensMassApproval(itemmenu, menutype, userid);
                        ListItemMenuERP.Add(itemmenu);
                    }

                    dr.Close();
                }

            }
            catch (Exception Ex)
            {

                err = Ex.Message;
            }

            return ListItemMenuERP;
        }
        #endregion

        #region [ Act FindObject]
        /// <summary>
        /// Lists dev_object rows of one instance, optionally narrowed by module and by object.
        /// Module is compared case-insensitively. The object test is a substring match, so
        /// objectName "ord" becomes the pattern "%ord%" against the lowercased object column. If
        /// the query throws, the rows read so far are returned.
        /// </summary>
        private List<V_ObjectSearch> FindObject(string instanceid, string module, string objectName)
        {
            var err = string.Empty;
            List<V_ObjectSearch> listObject = new List<V_ObjectSearch>();

            try
            {
                // The columns read by name below must stay in this select list.
                StringBuilder sql=new StringBuilder()
                .Append("SELECT name,type,object,instance,application,object,module,submodule,version,locked,[view],code_dev,code_prod,description FROM dev_object ")
                .Append(" WITH(NOLOCK) WHERE instance=@instanceid");


                if(!string.IsNullOrWhiteSpace(module))
                {
                    sql.Append(" AND lower(module)=lower(@module)");
                }
                if (!string.IsNullOrWhiteSpace(objectName))
                {
                    if (!string.IsNullOrWhiteSpace(module))
                    {
                        sql.Append(" AND lower(object) like @objectName");
                    }
                    else
                    {
                        sql.Append(" AND lower(object) like @objectName");
                    }
                    
                }

                // All three parameters are always sent, even though the SQL refers only to those
                // whose filters were appended.
                DBParameter[] sqlparam=new DBParameter[]{
                    new DBParameter(){
                        ParameterName="@instanceid",
                        DbType=DbType.String,
                        Value=instanceid
                    },
                
                    new DBParameter(){
                        ParameterName="@module",
                        DbType=DbType.String,
                        Value=module
                    },
                    new DBParameter(){
                        ParameterName="@objectName",
                        DbType=DbType.String,
                        Value=string.Format("%{0}%",objectName)
                    }
                };
                DBParameter[] output=new DBParameter[0];
                using (IDataReader dr = this.dbaccess.ExecuteReader(sqlparam, ref output, false, sql.ToString(),ref err))
                {
                    while (dr.Read())
                    {
                        V_ObjectSearch item = new V_ObjectSearch();                        
                        item.type = dr["type"] != DBNull.Value ? dr["type"].ToString() : string.Empty;
                        item.name = dr["name"] != DBNull.Value ? dr["name"].ToString() : string.Empty;
                        item.@object = dr["object"] != DBNull.Value ? dr["object"].ToString() : string.Empty;
                        item.instance = dr["instance"] != DBNull.Value ? dr["instance"].ToString() : string.Empty;
                        item.application = dr["application"] != DBNull.Value ? dr["application"].ToString() : string.Empty;
                        item.module = dr["module"] != DBNull.Value ? dr["module"].ToString() : string.Empty;
                        item.submodule = dr["submodule"] != DBNull.Value ? dr["submodule"].ToString() : string.Empty;
                        item.version = dr["version"] != DBNull.Value ? dr["version"].ToString() : string.Empty;
                        item.locked = dr["locked"] != DBNull.Value ? dr["locked"].ToString() : string.Empty;
                        item.view = dr["view"] != DBNull.Value ? dr["view"].ToString() : string.Empty;
                        item.code_dev = dr["code_dev"] != DBNull.Value ? dr["code_dev"].ToString() : string.Empty;
                        item.code_prod = dr["code_prod"] != DBNull.Value ? dr["code_prod"].ToString() : string.Empty;
                        item.description = dr["description"] != DBNull.Value ? dr["description"].ToString() : string.Empty;
                        listObject.Add(item);
                    }
                    dr.Close();
                }

            }
            catch (Exception Ex)
            {
                err = Ex.Message;
            }

            return listObject;
        }
        #endregion

        #region [ Act GetListModules]
        /// <summary>
        /// Returns one entry per distinct instance, application, module and submodule combination
        /// where module and submodule are both non-NULL. module_text joins the parts with dots:
        /// application "erp", module "sales" and submodule "order" give "erp.sales.order". The
        /// two-part form is used when the submodule is empty or whitespace.
        /// </summary>
        private List<V_ObjectSearch> GetListModules(string instanceid)
        {
            var err = string.Empty;
            List<V_ObjectSearch> listObject = new List<V_ObjectSearch>();

            try
            {   
                StringBuilder sql=new StringBuilder()
                .Append("SELECT instance,application, module,submodule FROM dev_object ")
                .Append(" WITH(NOLOCK) WHERE instance=@instanceid and (module is not null AND submodule is not null) GROUP BY instance,application, module,submodule  ");

                DBParameter[] sqlparam=new DBParameter[]{
                    new DBParameter(){
                        ParameterName="@instanceid",
                        DbType=DbType.String,
                        Value=instanceid
                    }                
                };
                DBParameter[] output=new DBParameter[0];
                using (IDataReader dr = this.dbaccess.ExecuteReader(sqlparam, ref output, false, sql.ToString(), ref err))
                {
                    while (dr.Read())
                    {
                        V_ObjectSearch item = new V_ObjectSearch();

                        string application = dr["application"] != DBNull.Value ? dr["application"].ToString() : string.Empty;
                        string module = dr["module"] != DBNull.Value ? dr["module"].ToString() : string.Empty;
                        string submodule = dr["submodule"] != DBNull.Value ? dr["submodule"].ToString() : string.Empty;

                        item.module = module;
                        item.module_text = application + "."+ module;
                        if (!string.IsNullOrWhiteSpace(submodule))
                        {
                            item.module_text = application + "." + module + "." + submodule;
                        }                        
                        
                        listObject.Add(item);
                    }
                    dr.Close();
                }

            }
            catch (Exception Ex)
            {
                err = Ex.Message;
            }

            return listObject;
        }
        #endregion

        #region [ Act Get_Version]
        private List<V_ObjectSearch> Get_Version(string instanceid,string type,string module,string name)
        {
            var err = string.Empty;
            List<V_ObjectSearch> listObject = new List<V_ObjectSearch>();

            try
            {
                StringBuilder sql=new StringBuilder()
                .Append(" SELECT TOP 20 ISNULL(t.version,'undefined') as version FROM(")
                .Append("  SELECT instance,application, module,submodule,type,version  FROM  ")
                .Append("  engine_object_versioning WITH(NOLOCK) WHERE instance=@instanceid ")
                .Append("  AND module=@module AND type=@type AND name=@name GROUP BY instance,application, module,submodule,type,version ")
                .Append("  ) AS t ")
                .Append(" GROUP BY t.version ORDER BY CAST(SUBSTRING(t.version,7,10000) AS int) DESC");
                

                DBParameter[] sqlparam=new DBParameter[]{
                    new DBParameter(){
                        ParameterName="@instanceid",
                        DbType=DbType.String,
                        Value=instanceid
                    },
                    new DBParameter(){
                        ParameterName="@module",
                        DbType=DbType.String,
                        Value=module
                    },
                    new DBParameter(){
                        ParameterName="@type",
                        DbType=DbType.String,
                        Value=type
                    },
                    new DBParameter(){
                        ParameterName="@name",
                        DbType=DbType.String,
                        Value=name
                    }
                };
                DBParameter[] output=new DBParameter[0];
                using (IDataReader dr = this.dbaccess.ExecuteReader(sqlparam, ref output, false, sql.ToString(), ref err))
                {
                    while (dr.Read())
                    {
                        V_ObjectSearch item = new V_ObjectSearch();                        
                        item.version = dr["version"] != DBNull.Value ? dr["version"].ToString() : string.Empty;                        
                        listObject.Add(item);
                    }
                    dr.Close();
                }
            }
            catch (Exception Ex)
            {
                err = Ex.Message;
            }
            return listObject;

        }
        #endregion

        #region [ Act Get_Object ]
        private V_ObjectSearch Get_Object(string instanceid,string type,string name,string version)
        {
            var err = string.Empty;
            V_ObjectSearch item = null;
            try
            { 
                StringBuilder sql=new StringBuilder()
                .Append(" SELECT active,name,type,object,instance,application,object,module,submodule,version,locked,[view],code_dev,code_prod,description FROM dev_object")
                .Append(" WITH(NOLOCK) WHERE instance=@instanceid")
                .Append(" AND type=@type").Append(" AND name=@name");
                // Swapping the builder changes only the source table and adds the version filter.
                // The column list stays the same, so the reading code below serves both tables.
                if (!string.IsNullOrWhiteSpace(version))
                {
                    sql = new StringBuilder()
                    .Append(" SELECT active,name,type,object,instance,application,object,module,submodule,version,locked,[view],code_dev,code_prod,description FROM engine_object_versioning")
                    .Append(" WITH(NOLOCK) WHERE instance=@instanceid")
                    .Append(" AND type=@type").Append(" AND name=@name")
                    .Append(" AND version=@version");
                }

                

                // @version is always sent; only the versioned query refers to it.
                DBParameter[] sqlparam=new DBParameter[]{
                    new DBParameter(){
                        ParameterName="@instanceid",
                        DbType=DbType.String,
                        Value=instanceid
                    },                    
                    new DBParameter(){
                        ParameterName="@type",
                        DbType=DbType.String,
                        Value=type
                    },
                    new DBParameter(){
                        ParameterName="@name",
                        DbType=DbType.String,
                        Value=name
                    },     
                    new DBParameter(){
                        ParameterName="@version",
                        DbType=DbType.String,
                        Value=version
                    }
                };
                DBParameter[] output=new DBParameter[0];
                using (IDataReader dr = this.dbaccess.ExecuteReader(sqlparam, ref output, false, sql.ToString(), ref err))
                {
                    dr.Read();
                    if (dr["instance"]!=null)
                    {
                        item = new V_ObjectSearch();                            
                        item.type = dr["type"] != DBNull.Value ? dr["type"].ToString() : string.Empty;
                        item.name = dr["name"] != DBNull.Value ? dr["name"].ToString() : string.Empty;
                        item.@object = dr["object"] != DBNull.Value ? dr["object"].ToString() : string.Empty;
                        item.active = "false";
                        string activeV = dr["active"] != DBNull.Value ? dr["active"].ToString() : string.Empty;
                        if (activeV == "1")
                        {
                            item.active = "true";
                        }
                        item.instance = dr["instance"] != DBNull.Value ? dr["instance"].ToString() : string.Empty;
                        item.application = dr["application"] != DBNull.Value ? dr["application"].ToString() : string.Empty;
                        item.module = dr["module"] != DBNull.Value ? dr["module"].ToString() : string.Empty;
                        item.submodule = dr["submodule"] != DBNull.Value ? dr["submodule"].ToString() : string.Empty;
                        item.version = dr["version"] != DBNull.Value ? dr["version"].ToString() : string.Empty;
                        string[] versionParts = item.version.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                        item.version_major = versionParts[0];
                        item.version_minor = versionParts[1];
                        item.version_revision = versionParts[2];
                        item.version_build = versionParts[3];
                        item.locked = dr["locked"] != DBNull.Value ? dr["locked"].ToString() : string.Empty;
                        item.view = dr["view"] != DBNull.Value ? dr["view"].ToString() : string.Empty;
                        item.code_dev = dr["code_dev"] != DBNull.Value ? dr["code_dev"].ToString() : string.Empty;
                        item.code_prod = dr["code_prod"] != DBNull.Value ? dr["code_prod"].ToString() : string.Empty;
                        item.description = dr["description"] != DBNull.Value ? dr["description"].ToString() : string.Empty;      
                        
                        // GetRelationObjects pulls dependency names of the form type.name, such as
                        // "store.Orders", out of code_dev. For each one, the first segment is
                        // passed as the type and the whole string as the name, with an empty
                        // version, so the dependency is read from the current release. Because
                        // that call is Get_Object itself, each dependency arrives with its own
                        // dependencies filled in.
                        var relations = GetRelationObjects(type, item.code_dev);
                        item.Relations = new List<V_ObjectSearch>();
                        foreach(var obj in relations)
                        {
                            var _objName = obj.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries)[0];
                            var _obj = Get_Object(instanceid,_objName,obj,string.Empty);
                            item.Relations.Add(_obj);
                        }
                    }       
                    
                    dr.Close();
                }
            }
            catch(Exception ex)
            {
                err = ex.Message;
            }
            return item;
        }
        #endregion

        #region [ Act GetRelationObjects ]
        /// <summary>
        /// Maps an object type to the properties in its source that name its dependencies: stores
        /// and views for a controller, model for a store, store for a view. Any other type,
        /// including model, returns an empty array.
        /// </summary>
        private string[] GetRelationObjects(string type,string json)
        {
            List<string> strings = new List<string>();
            if (type == "controller")
            {
                string[] stores = GetStructureJson("stores", json);
                string[] views = GetStructureJson("views", json);

                strings.AddRange(stores);
                strings.AddRange(views);

            }
            else if (type == "store")
            {
                string[] models= GetStructureJson("model", json);
                strings.AddRange(models);
            }
            else if (type == "view")
            {
                string[] stores = GetStructureJson("store", json);
                strings.AddRange(stores);
            }

            return strings.ToArray();
        }
        #endregion

        #region [ Act SaveDevObject ]
        /// <summary>
        /// Saves or deletes one build of an object inside a dbaccess transaction. The commit
        /// happens only when every step succeeds. Any exception triggers a rollback, and the
        /// finally block closes the transaction in every case. Errors are reported through result
        /// (success false, message and messages set) rather than thrown. A blank devt.module is
        /// rejected before the transaction begins.
        /// </summary>
        private void SaveDevObject(ActionType action, string instance, string name, string type, int version_major,
                                    int version_minor, int version_revision,int version_build,
                                    V_DevtObject devt, ref int out_last_version_build, ref SolreraResult result)
        {            
            try
            {                
                if (string.IsNullOrWhiteSpace(devt.module))
                {
                    throw new Exception(" Module Name can't be blank");
                }

                // The helpers called below all run their commands through this same dbaccess
                // object.
                this.dbaccess.BeginTransaction();

                // result is replaced with a new object here, so whatever the caller put in it
                // before is no longer what it receives back.
                result = new SolreraResult();
                result.success = true;
                if (action == ActionType.save)
                {
                    // Normalises the active flag to "1" for "true" and to "0" for anything else,
                    // including blank. Later checks and the stored rows rely on this form.
                    devt.active = !string.IsNullOrWhiteSpace(devt.active)?devt.active=="true"?"1":"0":"0";
                    bool isBuild = false;
                    int resultversio_build = 0;
                    // Checks whether the exact build named by the caller exists in
                    // engine_object_versioning, and if it does, returns that row's build number in
                    // resultversio_build.
                    bool exist = DevObjectIsExist(instance, name, type, version_major, version_minor, version_revision, version_build, ref isBuild, ref resultversio_build);

                    int lastversion_build = 0;

                    // The highest build stored for this object within its module and submodule,
                    // across all major, minor and revision numbers; 0 when there is none.
                    lastversion_build=GetObjectLastBuildVersion(instance, type, devt.module, devt.submodule, name);

                    bool isActive = false;

                    if (devt.active.CompareTo("1")==0)
                    {
                        isActive = true;
                        lastversion_build++;                        
                    }
                    devt.version = version_major + "." + version_minor + "." + version_revision + "." + lastversion_build;

                    // An active save copies the development code into code_prod, so the versioning
                    // and release rows written below carry it as the production code.
                    if (isActive)//JIKA ACTIVE BUILD AKAN NAIK DAN DEVELOPMENT JUGA NAIK
                    {
                        devt.code_prod = devt.code_dev;
                    }
                    // When the named build exists, an inactive save edits that build in place. An
                    // active save retires it and inserts a new build. In both cases the dev_object
                    // release row is then updated.
                    if (exist) //JIKA TERSEDIA PADA VERSIONING MAKA UPDATE
                    {
                        // UpdateDevtObjectVersioning writes this value as the row's new build
                        // number while still finding the row by the caller's version_build.
                        devt.version_build = lastversion_build;
                        if (!isActive)
                        {   //JIKA TIDAK AKTIF , PENYESUAIAN VERSI TERJADI PADA VERSIONING
                            UpdateDevtObjectVersioning(instance, name, type, version_major, version_minor, version_revision, version_build, devt);
                        }
                        else
                        {
                            //JIKA AKTIF DAN PUNYA BUILD SEBELUM NYA, MAKA BUILD SEBELUMNYA STATUS NYA AKAN DIUPDATE NON AKTIF
                            string lastActive = "0";
                            UpdateStatusDevtObjectVersioning(instance, name, type, version_major, version_minor, version_revision, resultversio_build, lastActive, devt.create_by);
                            //INSERT VERSIONING BARU
                            InsertDevtObjectVersioning(instance, name, type, version_major, version_minor, version_revision, lastversion_build, devt);
                        }
                        //UPDATE RELEASE
                        UpdateDevtObjectRelease(instance, name, type, version_major, version_minor, version_revision, version_build, devt);
                    }
                    else
                    {//INSERT VERSIONING
                        // The new versioning row takes the last build number.
                        // InsertDevtObjectRelease then deletes any existing release row for the
                        // object before inserting this one.
                        InsertDevtObjectVersioning(instance, name, type, version_major, version_minor, version_revision, lastversion_build, devt);
                        InsertDevtObjectRelease(instance, name, type, version_major, version_minor, version_revision, version_build, devt);


                    }
                    // Handed back to the public SaveDevObject, which returns it to the caller.
                    out_last_version_build = lastversion_build;
                }
                else if (action == ActionType.delete)
                {
                    // Delete removes only the named build. The release row is removed as well when
                    // devt.active is "1" or "true", since this path does not normalise the flag.
                    DeleteObjectVersioning(instance, name, type, version_major, version_minor, version_revision, version_build);
                    if (devt.active == "1" || devt.active == "true")
                    {
                        DeleteObjectRelease(instance, name, type);
                    }
                }

                // Reached only if every helper above returned without throwing. DevObjectIsExist
                // and GetObjectLastBuildVersion catch their own errors, so they never cause a
                // rollback.
                this.dbaccess.CommitTransaction();
            }
            catch (Exception Ex)
            {
                // The error text is reported twice: as a one-item messages list and as the single
                // message text.
                var messages = new List<SolreraMessage>();
                messages.Add(new SolreraMessage() { text = Ex.Message });
                result.messages = messages;
                result.success = false;
                result.message.text = Ex.Message;
                dbaccess.RollBackTransaction();
            }
            finally
            {
                dbaccess.CloseTransaction();
            }
        }
        #endregion

        #region [ Act InsertDevObject ]
        /// <summary>
        /// Inserts one row into engine_object_versioning for the given build, taking the version
        /// string, active flag, code and descriptive fields from devt. create_by fills both the
        /// creator and the changer columns, and both timestamps are DateTime.Now on the machine
        /// running this service. Exceptions are not caught here, so a failure aborts SaveDevObject
        /// and rolls back its transaction.
        /// </summary>
        private void InsertDevtObjectVersioning(string instance, string name, string type,
                                                int version_major,int version_minor,int version_revision,int version_build,
                                                V_DevtObject devt)
        {
            string sql = "INSERT INTO engine_object_versioning "
                        + " (" 
                        + " [instance] "
                        + " ,[name] "
                        + " ,[type] "
                        + " ,[version_major] "
                        + " ,[version_minor] "
                        + " ,[version_revision] "
                        + " ,[version_build] "
                        + " ,[version] "
                        + " ,[active] "
                        + " ,[locked] "
                        + " ,[application] "
                        + " ,[module] "
                        + " ,[submodule] "
                        + " ,[object] "
                        + " ,[view] "
                        + " ,[code_dev] "
                        + " ,[code_prod] "
                        + " ,[description] "
                        + " ,[create_by] "
                        + " ,[create_datetime] "
                        + " ,[change_by] "
                        + " ,[change_datetime])" 
                        + "  VALUES"
                        + "       (@instance"
                        + "       ,@name"
                        + "       ,@type"
                        + "       ,@version_major"
                        + "       ,@version_minor"
                        + "       ,@version_revision"
                        + "       ,@version_build"
                        + "       ,@version"
                        + "       ,@active"
                        + "       ,@locked"
                        + "       ,@application"
                        + "       ,@module"
                        + "       ,@submodule"
                        + "       ,@object"
                        + "       ,@view"
                        + "       ,@code_dev"
                        + "       ,@code_prod"
                        + "       ,@description"
                        + "       ,@create_by"
                        + "       ,@create_datetime"
                        + "       ,@change_by"
                        + "       ,@change_datetime)";

            DBParameter[] sqlparam = new DBParameter[]{
                new DBParameter(){
                    ParameterName="@instance",
                    DbType=DbType.String,
                    Value=instance
                },
                new DBParameter(){
                    ParameterName="@type",
                    DbType=DbType.String,
                    Value=type
                },
                new DBParameter(){
                    ParameterName="@name",
                    DbType=DbType.String,
                    Value=name
                },
                 new DBParameter(){
                    ParameterName="@version",
                    DbType=DbType.String,
                    Value=devt.version
                },
                new DBParameter(){
                    ParameterName="@version_major",
                    DbType=DbType.Int32,
                    Value=version_major
                },
                new DBParameter(){
                    ParameterName="@version_minor",
                    DbType=DbType.Int32,
                    Value=version_minor
                },
                new DBParameter(){
                    ParameterName="@version_revision",
                    DbType=DbType.Int32,
                    Value=version_revision
                },
                new DBParameter(){
                    ParameterName="@version_build",
                    DbType=DbType.Int32,
                    Value=version_build
                },
                new DBParameter(){
                    ParameterName="@active",
                    DbType=DbType.String,
                    Value=devt.active
                },
                new DBParameter(){
                    ParameterName="@locked",
                    DbType=DbType.String,
                    Value=devt.locked
                },
                new DBParameter(){
                    ParameterName="@application",
                    DbType=DbType.String,
                    Value=devt.application
                },
                new DBParameter(){
                    ParameterName="@module",
                    DbType=DbType.String,
                    Value=devt.module
                },
                new DBParameter(){
                    ParameterName="@submodule",
                    DbType=DbType.String,
                    Value=devt.submodule
                },
                new DBParameter(){
                    ParameterName="@object",
                    DbType=DbType.String,
                    Value=devt.@object
                },
                new DBParameter(){
                    ParameterName="@view",
                    DbType=DbType.String,
                    Value=devt.view
                },
                new DBParameter(){
                    ParameterName="@code_dev",
                    DbType=DbType.String,
                    Value=devt.code_dev
                },
                new DBParameter(){
                    ParameterName="@code_prod",
                    DbType=DbType.String,
                    Value=devt.code_prod
                },
                new DBParameter(){
                    ParameterName="@description",
                    DbType=DbType.String,
                    Value=devt.description
                },
                new DBParameter(){
                    ParameterName="@create_by",
                    DbType=DbType.String,
                    Value=devt.create_by
                },
                new DBParameter(){
                    ParameterName="@create_datetime",
                    DbType=DbType.DateTime,
                    Value=DateTime.Now
                },
                new DBParameter(){
                    ParameterName="@change_by",
                    DbType=DbType.String,
                    Value=devt.create_by
                },
                new DBParameter(){
                    ParameterName="@change_datetime",
                    DbType=DbType.DateTime,
                    Value=DateTime.Now
                },                
            };
            string err = null;
            DBParameter[] output=new DBParameter[0];
            dbaccess.ExecuteNonQuery(sqlparam, ref output, true, sql, ref err);            
        }
        #endregion

        #region [ Act InsertDevtObjectRelease ]
        /// <summary>
        /// Replaces the object's release row. Deleting by instance, name and type first keeps
        /// dev_object at one row per object, and then the current fields from devt are inserted.
        /// The separate version numbers are not written; the release row records the build only
        /// through devt.version.
        /// </summary>
        private void InsertDevtObjectRelease(string instance, string name, string type,
                                                int version_major, int version_minor, int version_revision, int version_build,
                                                V_DevtObject devt)
        {
            DeleteObjectRelease(instance, name, type);

            string sql = "INSERT INTO dev_object "
                        + " ("
                        + " [instance] "
                        + " ,[name] "
                        + " ,[type] "
                        + " ,[version] "                        
                        + " ,[active] "
                        + " ,[locked] "
                        + " ,[application] "
                        + " ,[module] "
                        + " ,[submodule] "
                        + " ,[object] "
                        + " ,[view] "
                        + " ,[code_dev] "
                        + " ,[code_prod] "
                        + " ,[description] "
                        + " ,[create_by] "
                        + " ,[create_datetime] "
                        + " ,[change_by] "
                        + " ,[change_datetime])"
                        + "  VALUES"
                        + "       (@instance"
                        + "       ,@name"
                        + "       ,@type"
                        + "       ,@version"
                        + "       ,@active"
                        + "       ,@locked"
                        + "       ,@application"
                        + "       ,@module"
                        + "       ,@submodule"
                        + "       ,@object"
                        + "       ,@view"
                        + "       ,@code_dev"
                        + "       ,@code_prod"
                        + "       ,@description"
                        + "       ,@create_by"
                        + "       ,@create_datetime"
                        + "       ,@change_by"
                        + "       ,@change_datetime)";

            DBParameter[] sqlparam = new DBParameter[]{
                new DBParameter(){
                    ParameterName="@instance",
                    DbType=DbType.String,
                    Value=instance
                },
                new DBParameter(){
                    ParameterName="@type",
                    DbType=DbType.String,
                    Value=type
                },
                new DBParameter(){
                    ParameterName="@name",
                    DbType=DbType.String,
                    Value=name
                },
                 new DBParameter(){
                    ParameterName="@version",
                    DbType=DbType.String,
                    Value=devt.version
                },
                new DBParameter(){
                    ParameterName="@active",
                    DbType=DbType.String,
                    Value=devt.active
                },
                new DBParameter(){
                    ParameterName="@locked",
                    DbType=DbType.String,
                    Value=devt.locked
                },
                new DBParameter(){
                    ParameterName="@application",
                    DbType=DbType.String,
                    Value=devt.application
                },
                new DBParameter(){
                    ParameterName="@module",
                    DbType=DbType.String,
                    Value=devt.module
                },
                new DBParameter(){
                    ParameterName="@submodule",
                    DbType=DbType.String,
                    Value=devt.submodule
                },
                new DBParameter(){
                    ParameterName="@object",
                    DbType=DbType.String,
                    Value=devt.@object
                },
                new DBParameter(){
                    ParameterName="@view",
                    DbType=DbType.String,
                    Value=devt.view
                },
                new DBParameter(){
                    ParameterName="@code_dev",
                    DbType=DbType.String,
                    Value=devt.code_dev
                },
                new DBParameter(){
                    ParameterName="@code_prod",
                    DbType=DbType.String,
                    Value=devt.code_prod
                },
                new DBParameter(){
                    ParameterName="@description",
                    DbType=DbType.String,
                    Value=devt.description
                },
                new DBParameter(){
                    ParameterName="@create_by",
                    DbType=DbType.String,
                    Value=devt.create_by
                },
                new DBParameter(){
                    ParameterName="@create_datetime",
                    DbType=DbType.DateTime,
                    Value=DateTime.Now
                },
                new DBParameter(){
                    ParameterName="@change_by",
                    DbType=DbType.String,
                    Value=devt.create_by
                },
                new DBParameter(){
                    ParameterName="@change_datetime",
                    DbType=DbType.DateTime,
                    Value=DateTime.Now
                },
            };
            string err = null;
            DBParameter[] output=new DBParameter[0];
            dbaccess.ExecuteNonQuery(sqlparam, ref output, true, sql, ref err);
        }
        #endregion

        #region [ Act UpdateDevtObject ]
        /// <summary>
        /// Updates one build row, located by instance, name, type and the caller's four version
        /// numbers. Only the devt fields that are not blank are written, so blank fields keep their
        /// stored values. version_build is rewritten only when devt.version_build is above 0, so a
        /// call with build 3 and devt.version_build 4 moves that row to build 4. change_by and
        /// change_datetime are always set.
        /// </summary>
        private void UpdateDevtObjectVersioning(string instance, string name, string type,
                                                int version_major, int version_minor, int version_revision, int version_build,
                                                V_DevtObject devt)
        {
            StringBuilder sql = new StringBuilder("UPDATE engine_object_versioning ");
            sql.Append(" SET ");
            // The first assignment has no leading comma and every later one does, so this SET list
            // needs a non-blank devt.version. SaveDevObject always sets it before calling.
            if(!string.IsNullOrWhiteSpace(devt.version)) sql.Append(" [version] = @version");                                 
            if (devt.version_build>0) sql.Append(" ,[version_build] = @version_build_update");                 
            if (!string.IsNullOrWhiteSpace(devt.active)) sql.Append(" ,[active]=  @active");
            if (!string.IsNullOrWhiteSpace(devt.locked)) sql.Append(" ,[locked] = @locked"); 
            if (!string.IsNullOrWhiteSpace(devt.application)) sql.Append(" ,[application] = @application"); 
            if (!string.IsNullOrWhiteSpace(devt.module)) sql.Append(" ,[module]= @module"); 
            if (!string.IsNullOrWhiteSpace(devt.submodule)) sql.Append(" ,[submodule]= @submodule"); 
            if (!string.IsNullOrWhiteSpace(devt.@object)) sql.Append(" ,[object]= @object"); 
            if (!string.IsNullOrWhiteSpace(devt.view)) sql.Append(" ,[view]= @view"); 
            if (!string.IsNullOrWhiteSpace(devt.code_dev)) sql.Append(" ,[code_dev]= @code_dev");
            if (!string.IsNullOrWhiteSpace(devt.code_prod)) sql.Append(" ,[code_prod]= @code_prod");
            if (!string.IsNullOrWhiteSpace(devt.description)) sql.Append(" ,[description]= @description");
            sql.Append(" ,[change_by]= @change_by");
            sql.Append(" ,[change_datetime]= @change_datetime");            
            sql.Append(" WHERE ");
            sql.Append(" [instance] = @instance");
            sql.Append(" AND [name] = @name"); 
            sql.Append("  AND [type] = @type"); 
            sql.Append("  AND [version_major] = @version_major");
            sql.Append("  AND [version_minor] = @version_minor");
            sql.Append("  AND [version_revision] = @version_revision");
            sql.Append("  AND [version_build] = @version_build");
            
                        

            // Every parameter is sent whether or not its assignment was added to the SQL.
            DBParameter[] sqlparam = new DBParameter[]{
                new DBParameter(){
                    ParameterName="@instance",
                    DbType=DbType.String,
                    Value=instance
                },
                new DBParameter(){
                    ParameterName="@type",
                    DbType=DbType.String,
                    Value=type
                },
                new DBParameter(){
                    ParameterName="@name",
                    DbType=DbType.String,
                    Value=name
                },
                 new DBParameter(){
                    ParameterName="@version",
                    DbType=DbType.String,
                    Value=devt.version
                },
                new DBParameter(){
                    ParameterName="@version_major",
                    DbType=DbType.Int32,
                    Value=version_major
                },
                new DBParameter(){
                    ParameterName="@version_minor",
                    DbType=DbType.Int32,
                    Value=version_minor
                },
                new DBParameter(){
                    ParameterName="@version_revision",
                    DbType=DbType.Int32,
                    Value=version_revision
                },
                new DBParameter(){
                    ParameterName="@version_build",
                    DbType=DbType.Int32,
                    Value=version_build
                },
                new DBParameter(){
                    ParameterName="@version_build_update",
                    DbType=DbType.Int32,
                    Value=devt.version_build
                },
                new DBParameter(){
                    ParameterName="@active",
                    DbType=DbType.String,
                    Value=devt.active
                },
                new DBParameter(){
                    ParameterName="@locked",
                    DbType=DbType.String,
                    Value=devt.locked
                },
                new DBParameter(){
                    ParameterName="@application",
                    DbType=DbType.String,
                    Value=devt.application
                },
                new DBParameter(){
                    ParameterName="@module",
                    DbType=DbType.String,
                    Value=devt.module
                },
                new DBParameter(){
                    ParameterName="@submodule",
                    DbType=DbType.String,
                    Value=devt.submodule
                },
                new DBParameter(){
                    ParameterName="@object",
                    DbType=DbType.String,
                    Value=devt.@object
                },
                new DBParameter(){
                    ParameterName="@view",
                    DbType=DbType.String,
                    Value=devt.view
                },
                new DBParameter(){
                    ParameterName="@code_dev",
                    DbType=DbType.String,
                    Value=devt.code_dev
                },
                new DBParameter(){
                    ParameterName="@code_prod",
                    DbType=DbType.String,
                    Value=devt.code_prod
                },
                new DBParameter(){
                    ParameterName="@description",
                    DbType=DbType.String,
                    Value=devt.description
                },
                new DBParameter(){
                    ParameterName="@change_by",
                    DbType=DbType.String,
                    Value=devt.create_by
                },
                new DBParameter(){
                    ParameterName="@change_datetime",
                    DbType=DbType.DateTime,
                    Value=DateTime.Now
                },
            };
            string err = null;
            DBParameter[] output=new DBParameter[0];
            dbaccess.ExecuteNonQuery(sqlparam, ref output, true, sql.ToString(), ref err); 
        }
        #endregion

        #region [ Act UpdateDevtObjectRelease ]
        /// <summary>
        /// Updates the release row in dev_object, which is keyed only by instance, name and type.
        /// The version numbers passed in play no part, and the build recorded there comes from
        /// devt.version. As in UpdateDevtObjectVersioning, blank devt fields keep their stored
        /// values.
        /// </summary>
        private void UpdateDevtObjectRelease(string instance, string name, string type,
                                                int version_major, int version_minor, int version_revision, int version_build,
                                                V_DevtObject devt)
        {

            StringBuilder sql = new StringBuilder("UPDATE dev_object ");
            sql.Append(" SET ");
            // As in the versioning update, the comma-free first assignment needs a non-blank
            // devt.version, which SaveDevObject always supplies.
            if (!string.IsNullOrWhiteSpace(devt.version)) sql.Append(" [version] = @version");
            if (!string.IsNullOrWhiteSpace(devt.active)) sql.Append(" ,[active]=  @active");
            if (!string.IsNullOrWhiteSpace(devt.locked)) sql.Append(" ,[locked] = @locked");
            if (!string.IsNullOrWhiteSpace(devt.application)) sql.Append(" ,[application] = @application");
            if (!string.IsNullOrWhiteSpace(devt.module)) sql.Append(" ,[module]= @module");
            if (!string.IsNullOrWhiteSpace(devt.submodule)) sql.Append(" ,[submodule]= @submodule");
            if (!string.IsNullOrWhiteSpace(devt.@object)) sql.Append(" ,[object]= @object");
            if (!string.IsNullOrWhiteSpace(devt.view)) sql.Append(" ,[view]= @view");
            if (!string.IsNullOrWhiteSpace(devt.code_dev)) sql.Append(" ,[code_dev]= @code_dev");
            if (!string.IsNullOrWhiteSpace(devt.code_prod)) sql.Append(" ,[code_prod]= @code_prod");
            if (!string.IsNullOrWhiteSpace(devt.description)) sql.Append(" ,[description]= @description");
            sql.Append(" ,[change_by]= @change_by");
            sql.Append(" ,[change_datetime]= @change_datetime");
            sql.Append(" WHERE ");
            sql.Append(" [instance] = @instance");
            sql.Append(" AND [name] = @name");
            sql.Append("  AND [type] = @type");
            

            DBParameter[] sqlparam = new DBParameter[]{
                new DBParameter(){
                    ParameterName="@instance",
                    DbType=DbType.String,
                    Value=instance
                },
                new DBParameter(){
                    ParameterName="@type",
                    DbType=DbType.String,
                    Value=type
                },
                new DBParameter(){
                    ParameterName="@name",
                    DbType=DbType.String,
                    Value=name
                },
                 new DBParameter(){
                    ParameterName="@version",
                    DbType=DbType.String,
                    Value=devt.version
                },
               
                new DBParameter(){
                    ParameterName="@active",
                    DbType=DbType.String,
                    Value=devt.active
                },
                new DBParameter(){
                    ParameterName="@locked",
                    DbType=DbType.String,
                    Value=devt.locked
                },
                new DBParameter(){
                    ParameterName="@application",
                    DbType=DbType.String,
                    Value=devt.application
                },
                new DBParameter(){
                    ParameterName="@module",
                    DbType=DbType.String,
                    Value=devt.module
                },
                new DBParameter(){
                    ParameterName="@submodule",
                    DbType=DbType.String,
                    Value=devt.submodule
                },
                new DBParameter(){
                    ParameterName="@object",
                    DbType=DbType.String,
                    Value=devt.@object
                },
                new DBParameter(){
                    ParameterName="@view",
                    DbType=DbType.String,
                    Value=devt.view
                },
                new DBParameter(){
                    ParameterName="@code_dev",
                    DbType=DbType.String,
                    Value=devt.code_dev
                },
                new DBParameter(){
                    ParameterName="@code_prod",
                    DbType=DbType.String,
                    Value=devt.code_prod
                },
                new DBParameter(){
                    ParameterName="@description",
                    DbType=DbType.String,
                    Value=devt.description
                },
                new DBParameter(){
                    ParameterName="@change_by",
                    DbType=DbType.String,
                    Value=devt.create_by
                },
                new DBParameter(){
                    ParameterName="@change_datetime",
                    DbType=DbType.DateTime,
                    Value=DateTime.Now
                },
            };
            string err = null;
            DBParameter[] output=new DBParameter[0];
            dbaccess.ExecuteNonQuery(sqlparam, ref output, true, sql.ToString(), ref err);
        }
        #endregion

        #region [ Act UpdateStatusDevtObjectVersioning]
        /// <summary>
        /// Sets only the active flag, change_by and change_datetime on one build row, located by
        /// the four version numbers. SaveDevObject calls it with "0" to retire the existing build
        /// before inserting a new active one. The comma before change_by needs a non-blank active,
        /// and that caller always passes one.
        /// </summary>
        private void UpdateStatusDevtObjectVersioning(string instance, string name, string type,
                                                int version_major, int version_minor, int version_revision, int version_build,
                                                string active,string changeby)
        {
            StringBuilder sql = new StringBuilder("UPDATE engine_object_versioning ");
            sql.Append(" SET ");
            if (!string.IsNullOrWhiteSpace(active)) sql.Append(" [active]=  @active");            
            sql.Append(" ,[change_by]= @change_by");
            sql.Append(" ,[change_datetime]= @change_datetime");
            sql.Append(" WHERE ");
            sql.Append(" [instance] = @instance");
            sql.Append(" AND [name] = @name");
            sql.Append("  AND [type] = @type");
            sql.Append("  AND [version_major] = @version_major");
            sql.Append("  AND [version_minor] = @version_minor");
            sql.Append("  AND [version_revision] = @version_revision");
            sql.Append("  AND [version_build] = @version_build");
                        

            DBParameter[] sqlparam = new DBParameter[]{
                new DBParameter(){
                    ParameterName="@instance",
                    DbType=DbType.String,
                    Value=instance
                },
                new DBParameter(){
                    ParameterName="@type",
                    DbType=DbType.String,
                    Value=type
                },
                new DBParameter(){
                    ParameterName="@name",
                    DbType=DbType.String,
                    Value=name
                },
                new DBParameter(){
                    ParameterName="@version_major",
                    DbType=DbType.Int32,
                    Value=version_major
                },
                new DBParameter(){
                    ParameterName="@version_minor",
                    DbType=DbType.Int32,
                    Value=version_minor
                },
                new DBParameter(){
                    ParameterName="@version_revision",
                    DbType=DbType.Int32,
                    Value=version_revision
                },
                new DBParameter(){
                    ParameterName="@version_build",
                    DbType=DbType.Int32,
                    Value=version_build
                },
                new DBParameter(){
                    ParameterName="@active",
                    DbType=DbType.String,
                    Value=active
                },
                new DBParameter(){
                    ParameterName="@change_by",
                    DbType=DbType.String,
                    Value=changeby
                },
                new DBParameter(){
                    ParameterName="@change_datetime",
                    DbType=DbType.DateTime,
                    Value=DateTime.Now
                },
            };
            string err = null;
            DBParameter[] output=new DBParameter[0];
            dbaccess.ExecuteNonQuery(sqlparam, ref output, true, sql.ToString(), ref err); 
        }
        #endregion

        #region [ Act DevObjectIsExist ]
        /// <summary>
        /// Reports whether a versioning row exists for the exact four-part version, and returns its
        /// stored build number and active state through the ref arguments. exist is set just before
        /// those two columns are read. If the query or the reading throws, the catch leaves exist
        /// false and the ref arguments untouched.
        /// </summary>
        private bool DevObjectIsExist(string instance, string name, string type,
                                                int version_major, int version_minor, int version_revision, int version_build,
                                                ref bool isActive,ref int out_version_build)
        {
            bool exist = false;
            string error = string.Empty;

            try
            {
                string sql = "SELECT version,name,version_build,active FROM engine_object_versioning WITH(NOLOCK) WHERE instance=@instance" + " AND name=@name"
                            + "  AND type=@type"
                            + "  AND version_major=@version_major"
                            + "  AND version_minor=@version_minor"
                            + "  AND version_revision=@version_revision"
                            + "  AND version_build=@version_build"
                ;

                DBParameter[] sqlparam = new DBParameter[]{
                    new DBParameter(){
                        ParameterName="@instance",
                        DbType=DbType.String,
                        Value=instance
                    },
                    new DBParameter(){
                        ParameterName="@type",
                        DbType=DbType.String,
                        Value=type
                    },
                    new DBParameter(){
                        ParameterName="@name",
                        DbType=DbType.String,
                        Value=name
                    },
                    new DBParameter(){
                        ParameterName="@version_major",
                        DbType=DbType.String,
                        Value=version_major
                    },
                    new DBParameter(){
                        ParameterName="@version_minor",
                        DbType=DbType.String,
                        Value=version_minor
                    },
                    new DBParameter(){
                        ParameterName="@version_revision",
                        DbType=DbType.String,
                        Value=version_revision
                    },
                    new DBParameter(){
                        ParameterName="@version_build",
                        DbType=DbType.String,
                        Value=version_build
                    }
                };
                DBParameter[] output=new DBParameter[0];
                using (IDataReader dr = this.dbaccess.ExecuteReader(sqlparam, ref output, true, sql.ToString(), ref error))
                {
                    dr.Read();
                    if (dr["name"] != null)
                    {
                        exist = true;
                        // A NULL build reads as 0, and a NULL active flag reads as false.
                        out_version_build = dr["version_build"] != DBNull.Value ? Convert.ToInt32(dr["version_build"]) : 0;                       
                        isActive = dr["active"] != DBNull.Value ? dr["active"].ToString()=="1"?true:false : false;
                    }
                    dr.Close();
                }
            }
            catch (Exception Ex)
            {
                error = Ex.Message;
            }

            return exist;
        }
        #endregion

        #region [ Act GetObjectLastBuildVersion]
        /// <summary>
        /// Returns the highest version_build stored for the object in this module, narrowed by
        /// submodule only when one is given. Major, minor and revision are not filtered, so build
        /// numbers keep counting across all versions. With no rows, MAX returns NULL, and
        /// converting DBNull.Value to Int32 throws. The catch then leaves 0, so an object's first
        /// active save becomes build 1.
        /// </summary>
        private int GetObjectLastBuildVersion(string instance, string type,
                                                string module,string submodule , string name)
        {
            int result = 0;
            string sql = "SELECT MAX(version_build) as version_build FROM dbo.engine_object_versioning WITH(NOLOCK) WHERE "
            + " instance=@instance"
            + " AND type=@type"
            + " AND module=@module"
            + " AND name=@name";

            if(!string.IsNullOrWhiteSpace(submodule))
            {
                sql+=" AND submodule = @submodule";
            }

            string error = string.Empty;
            try
            {


                // @submodule is always passed; the SQL refers to it only when the submodule filter
                // was appended.
                DBParameter[] sqlparam = new DBParameter[]{
                    new DBParameter(){
                        ParameterName="@instance",
                        DbType=DbType.String,
                        Value=instance
                    },
                    new DBParameter(){
                        ParameterName="@module",
                        DbType=DbType.String,
                        Value=module
                    },
                    new DBParameter(){
                        ParameterName="@submodule",
                        DbType=DbType.String,
                        Value=submodule
                    },                   
                    new DBParameter(){
                        ParameterName="@type",
                        DbType=DbType.String,
                        Value=type
                    },
                    new DBParameter(){
                        ParameterName="@name",
                        DbType=DbType.String,
                        Value=name
                    }
                };
                DBParameter[] output=new DBParameter[0];
                using (IDataReader dr = this.dbaccess.ExecuteReader(sqlparam, ref output, true, sql.ToString(), ref error))
                {
                    dr.Read();
                    if (dr["version_build"] != null)
                    {
                        result = Convert.ToInt32(dr["version_build"]);
                    }
                    dr.Close();
                }
            }
            catch (Exception Ex)
            {
                error = Ex.Message;
            }

            return result;
        }
        #endregion

        #region [ Act DeleteObjectRelease]
        /// <summary>
        /// Removes every dev_object row of the object, whatever its version.
        /// InsertDevtObjectRelease calls it to keep one release row per object, and SaveDevObject
        /// calls it when deleting an active build.
        /// </summary>
        private void DeleteObjectRelease(string instance, string name, string type)
        {
            string sql = "DELETE FROM dev_object WHERE instance=@instance" +
                        " AND name=@name"
            + " AND type=@type";

            DBParameter[] sqlparam = new DBParameter[]{
                    new DBParameter(){
                        ParameterName="@instance",
                        DbType=DbType.String,
                        Value=instance
                    },
                    new DBParameter(){
                        ParameterName="@type",
                        DbType=DbType.String,
                        Value=type
                    },
                    new DBParameter(){
                        ParameterName="@name",
                        DbType=DbType.String,
                        Value=name
                    }
            };

            string err = null;
            DBParameter[] output=new DBParameter[0];
            dbaccess.ExecuteNonQuery(sqlparam, ref output, true, sql.ToString(), ref err);
        }
        #endregion

        #region [ Act DeleteObjectVersioning ]
        /// <summary>
        /// Removes only the versioning row of the exact four-part version; other builds of the
        /// object remain.
        /// </summary>
        private void DeleteObjectVersioning(string instance, string name, string type,
                                    int version_major, int version_minor, int version_revision, int version_build)
        {
            string sql = "DELETE FROM engine_object_versioning WHERE instance=@instance" +
                        " AND name=@name"
            + "  AND type=@type"
            + "  AND version_major=@version_major"
            + "  AND version_minor=@version_minor"
            + "  AND version_revision=@version_revision"
            + "  AND version_build=@version_build"
            ;

            string err = null;
            DBParameter[] sqlparam = new DBParameter[]{
                    new DBParameter(){
                        ParameterName="@instance",
                        DbType=DbType.String,
                        Value=instance
                    },
                    new DBParameter(){
                        ParameterName="@type",
                        DbType=DbType.String,
                        Value=type
                    },
                    new DBParameter(){
                        ParameterName="@name",
                        DbType=DbType.String,
                        Value=name
                    },
                    new DBParameter(){
                        ParameterName="@version_major",
                        DbType=DbType.Int32,
                        Value=version_major
                    },
                    new DBParameter(){
                        ParameterName="@version_minor",
                        DbType=DbType.Int32,
                        Value=version_minor
                    },
                     new DBParameter(){
                        ParameterName="@version_revision",
                        DbType=DbType.Int32,
                        Value=version_revision
                    },
                     new DBParameter(){
                        ParameterName="@version_build",
                        DbType=DbType.Int32,
                        Value=version_build
                    },
                
            };
            DBParameter[] output=new DBParameter[0];
            dbaccess.ExecuteNonQuery(sqlparam, ref output, true, sql.ToString(), ref err);
        }
        #endregion
        #region [ Etc ]
        /// <summary>
        /// Extracts dependency names from object source text by plain string search, not by JSON
        /// parsing. For "stores" and "views" it takes the text after the key up to the first "]",
        /// strips brackets, quotes, colons, tabs, newlines and spaces, splits on commas and
        /// prefixes each name. So "stores: ['Orders', 'Customers']" gives "store.Orders" and
        /// "store.Customers", and a views list gets the prefix "view.". For "model" and "store" it
        /// returns one value. Any exception during parsing returns an empty array.
        /// </summary>
        private string[] GetStructureJson(string keyProperties, string json)
        {
            string error = string.Empty;
            string[] result = new string[0];

            // IndexOf runs outside the try, so a null json throws to the caller. IndexOf returns
            // -1 when the key is absent, and the sub > 0 test below also passes over a key found
            // at the very start of the text.
            int sub = json.IndexOf(keyProperties);

            try
            {

                if (sub > 0)
                {
                    if (keyProperties != "model" && keyProperties != "store")
                    {
                        string there = json.Substring(sub, json.Length - sub).Replace(keyProperties, "").Replace(":", "").Trim();
                        int end = there.IndexOf("]");
                        string relation = there.Substring(0, end);
                        relation = relation.Trim().Replace(":", "").Replace("[", "").Replace("\n", "").Replace("\t", "").Replace("'","").Replace(" ", "").Trim();

                        result = relation.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        List<string> strings = new List<string>();
                        foreach (string s in result)
                        {
                            // GetRelationObjects sends only "stores" or "views" into this branch,
                            // so every list other than views gets the store prefix.
                            string val = "store";
                            if (keyProperties == "views")
                            {
                                val = "view";
                            }
                            strings.Add(val + "." + s);
                        }
                        result = strings.ToArray();
                    }
                    else if (keyProperties == "model")
                    {
                        // Trace for "model: 'model.Order', autoLoad". Colons are removed, and the
                        // text from the first single quote onward is split on commas. The first
                        // piece, "'model.Order'", is cut from the word model and stripped of
                        // quotes, giving "model.Order". The value must itself contain the word
                        // model, or Substring throws and the empty result is returned.
                        string there = json.Substring(sub, json.Length - sub).Replace(":", "").Trim();

                        int end = there.IndexOf("'");

                        string relation = there.Substring(end, there.Length - end);
                        List<string> strings = new List<string>();
                        string[] arr = relation.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (arr.Count() > 0)
                        {
                            string str = arr[0];
                            int start = str.IndexOf("model");

                            string val = str.Substring(start, str.Length - start);
                            val = val.Replace("'", "");
                            strings.Add(val);
                        }
                        result = strings.ToArray();
                    }
                    else if (keyProperties == "store")
                    {
                        // Same steps for a view's store reference, so "store: 'store.Orders'"
                        // gives "store.Orders". Get_Object later splits that into type store and
                        // name store.Orders.
                        string there = json.Substring(sub, json.Length - sub).Replace(":", "").Trim();

                        int end = there.IndexOf("'");

                        string relation = there.Substring(end, there.Length - end);
                        List<string> strings = new List<string>();
                        string[] arr = relation.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (arr.Count() > 0)
                        {
                            string str = arr[0];
                            int start = str.IndexOf("store");

                            string val = str.Substring(start, str.Length - start);
                            val = val.Replace("'", "");
                            strings.Add(val);
                        }
                        result = strings.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            return result;
          
        }
        #endregion
        #endregion
        #endregion
        #region [ ETC ]

        /// <summary>
        /// Copies every dev_object row of currentInstance into newinstance. Each row is read as a
        /// column dictionary, its instance column is replaced, every other value is carried over
        /// unchanged, and the whole set goes to ServiceDataOperation as new records in one
        /// SaveChange call. If SaveChange returns any messages, they are joined with "; " and
        /// thrown as a FaultException, which WCF delivers to the caller. Source rows are left in
        /// place.
        /// </summary>
        public void MassCopy(string currentInstance, string newinstance)
        {
            string currentbusinessId = "SoldeVex.ERP.Business.Core";

            string currentobjectname = "dev_object";

            servicedataOperation = new ServiceDataOperation();
            servicedataOperation.Init("admin", string.Empty, currentInstance, currentbusinessId, currentobjectname, "A", "en");
            // One inner list per record, holding a Key/Value pair for every column of that row.
            List<List<V_DataCollection>> listdata = new List<List<V_DataCollection>>();
                        

            DBParameter[] dbs = new DBParameter[]{
                new DBParameter(){ DbType= System.Data.DbType.String, ParameterName="@instance", Value = currentInstance }
            };

            DBParameter[] output = new DBParameter[0];

            string errMsg = string.Empty;

            List<Dictionary<string, object>> records = this.dbaccess.ExecuteToDictionary(dbs, ref output, "SELECT * FROM  dev_object WITH(NOLOCK) WHERE instance=@instance", ref errMsg);

            foreach (var r in records)
            {
                List<V_DataCollection> collection = new List<V_DataCollection>();
                foreach (var c in r)
                {
                    object val = c.Value;
                    if (c.Key == "instance")
                    {
                        val = newinstance;
                    }
                    collection.Add(new V_DataCollection() { Key = c.Key, Value = val }); 
                }
                listdata.Add(collection);
            }

            // The records go in the first slot, the same slot SaveChangeAll uses for created rows;
            // the remaining slots are null.
            SolreraResult _validatorMessage = servicedataOperation.SaveChange(listdata, null, null, null, null, SequenceAction.Create_Update_Delete, false);
            if (_validatorMessage.messages.Count > 0)
                throw new FaultException(string.Join("; ", _validatorMessage.messages.Select(m => m.text)));

        }

        #endregion 
    }
}
