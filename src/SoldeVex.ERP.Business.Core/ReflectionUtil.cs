/*
 * Reads two database tables at runtime and acts on their rows through reflection.
 * RegisterDynamicController registers each active controller row with a Unity container under a
 * name taken from the row. InvokeMethod finds an assembly by name and calls a method chosen by
 * name and parameter count. RunningInvokeMethodWhenApplicationStart feeds it each active row of
 * the start-up table, in seq order. LoadExtensionLibraryAssembly loads every DLL in a folder that
 * no loaded assembly already matches. Every public method logs exceptions and swallows them, so
 * callers see an empty list, a null result or no effect instead.
 */
using Unity;
using Unity.Injection;
using SoldeVex.ERP.Data.Access;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;

// ReSharper disable once CheckNamespace
namespace SoldeVex.ERP.Business.Core
{
    public class ReflectionUtil
    {
        /// <summary>
        /// Created on the first read of Instance and reused after that.
        /// </summary>
        private static ReflectionUtil _instance = null;

        public static ReflectionUtil Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ReflectionUtil();

                return _instance;
            }
        }

        private readonly static log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private List<Dictionary<string, object>> GetDynamicController()
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            try
            {
                string error = string.Empty;
                // NOLOCK reads without taking shared locks, so rows from uncommitted transactions
                // can appear.
                String sql_stmt = "SELECT * FROM base_sys_controller_registered WITH(NOLOCK)";
                var lstDBParam = new DBParameter[] { };
                var outParameters = new DBParameter[] { };
                DataTable table = new DataTable();
                DbAccess database = new DbAccess();

                table = database.ExecuteToDataTable(lstDBParam, ref outParameters, false, sql_stmt, ref error);
                var columns = table.Columns.Cast<DataColumn>().ToArray();

                // Each row becomes a dictionary keyed by column name, with the raw cell values, so
                // a NULL column arrives as DBNull.Value.
                rows = table.Rows.Cast<DataRow>()
                                .Select(r => columns.ToDictionary(c => c.ColumnName, c => r[c])).ToList();
                table.Dispose();

            }
            catch (Exception ex)
            {
                // Only the missing-table case is logged; any other failure is dropped silently and
                // the empty list is returned.
                if (ex.Message.Contains("Invalid object name 'base_sys_controller_registered'"))
                {
                    Log.Error("Missing table 'base_sys_controller_registered'.");
                }
            }
            return rows;
        }

        public void RegisterDynamicController(ref UnityContainer container)
        {
            try
            {
                Type type = typeof(Controller);
                var controller_types =
                                from s in AppDomain.CurrentDomain.GetAssemblies()
                                from p in s.GetTypes()
                                where type.IsAssignableFrom(p)
                                select p;

                var result = GetDynamicController();

                var method_register_controller =
                                (from x in typeof(UnityContainerExtensions).GetMethods()
                                 where x.Name == "RegisterType" &&
                                   (from m in x.GetParameters() select m.ParameterType).SequenceEqual(
                                   new Type[] { typeof(IUnityContainer), typeof(string), typeof(InjectionMember[]) })
                                   && x.GetGenericArguments().Count() == 2
                                select x).FirstOrDefault();

                foreach (var row in result)
                {
                    // A bit column comes back as a bool whose ToString is "True", so it matches
                    // TrueString. A DBNull gives "" and leaves the row inactive.
                    var active = row["registered"].ToString() == Boolean.TrueString;

                    if (active)
                    {
                        string controller_type_name = row["controller_type_name"].ToString();

                        string controller_name_change = row["controller_name_change"].ToString();
                        try
                        {
                            // Matches on namespace-qualified FullName, so the row must hold the
                            // full type name; an unknown name is skipped without logging.
                            var controller = controller_types.Where(x => x.FullName == controller_type_name).FirstOrDefault();
                            if (controller != null)
                            {
                                // Closes the overload as RegisterType<IController, controller>, so
                                // the registration maps IController to this type under the name
                                // from controller_name_change.
                                var call_register_controller = method_register_controller.MakeGenericMethod(typeof(IController), controller);
                                call_register_controller.Invoke(null, new object[] { container, controller_name_change, new InjectionMember[0] });
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error(string.Format("Error Register Controller: {0} ==> {1}", controller_type_name, e.Message));
                        }
                    }

                }

            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Returns the invoked method's return value, or null when nothing resolves or any step
        /// throws. Passing parameters by ref lets callers read values that Invoke writes back into
        /// the array for ref/out parameters.
        /// </summary>
        public Object InvokeMethod(String dll_name, String class_name, String method_name, Int32 parameter_num, ref Object[] parameters)
        {
            Object ret = null;
            // Evaluated before the try, so it needs a current HTTP request; without one, the
            // exception reaches the caller instead of being logged.
            string extensionLibrariesPath = HttpContext.Current.Server.MapPath("/ExtensionLibraries");
            try
            {
                if (!string.IsNullOrWhiteSpace(dll_name))
                {
                    Assembly assembly = null;

                    try
                    {
                        // First attempt: load by assembly name from the normal probing paths; any
                        // failure just falls through to the next attempt.
                        assembly = Assembly.Load(dll_name);
                    }
                    catch (Exception) { }

                    if (assembly == null)
                    {
                        try
                        {
                            // Second attempt: for dll_name "Foo" this loads
                            // ExtensionLibraries/Foo.dll under the site root.
                            String file = Path.Combine(extensionLibrariesPath, string.Format("{0}.dll", dll_name));
                            Assembly loadedAssembly = Assembly.LoadFrom(file);
                            AppDomain.CurrentDomain.Load(loadedAssembly.GetName());

                            if (assembly == null)
                                assembly = loadedAssembly;
                        }
                        catch (Exception e)
                        {
                            Log.Error(e.Message, e);
                        }
                    }

                    if (assembly == null)
                    {
                        // Third attempt: substring match on FullName, taking the first hit, so
                        // "Report" would also match an assembly named "Reporting".
                        assembly = AppDomain.CurrentDomain.GetAssemblies().Where(x => x.FullName.Contains(dll_name)).FirstOrDefault();
                    }

                    if (assembly == null)
                    {

                        // If all three lookups fail, the call is handed to
                        // SoldeVex.Core.Util.Util.InvokeMethod, and its result is returned
                        // unchanged.
                        ret = SoldeVex.Core.Util.Util.InvokeMethod(dll_name, class_name, method_name, parameter_num, ref parameters);
                    }

                    if (assembly != null)
                    {
                        if(!string.IsNullOrWhiteSpace(class_name) && !string.IsNullOrWhiteSpace(method_name))
                        {
                            // class_name must be namespace-qualified. Both the instance and the
                            // type must resolve, so even a static method is reached only if the
                            // class can be created with a public parameterless constructor;
                            // otherwise this returns null or throws into the outer catch.
                            object class_object = assembly.CreateInstance(class_name);
                            Type class_type = assembly.GetType(class_name);

                            if (class_object != null && class_type != null)
                            {
                                // Takes the first public method with that name and parameter
                                // count; argument types are not compared, so same-count overloads
                                // resolve by GetMethods order.
                                var method = class_type.GetMethods().Where(x => x.GetParameters().Length == parameter_num && x.Name == method_name).FirstOrDefault();
                                if (method != null)
                                {
                                    if (method.IsStatic)
                                        ret = method.Invoke(null, parameters);
                                    else
                                        ret = method.Invoke(class_object, parameters);
                                }
                            }
                        }
                    }

                }             
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }

            return ret;
        }

        /// <summary>
        /// Skips a DLL when a loaded assembly's full name contains the file's base name or when a
        /// load by that name succeeds; only the rest are loaded from the file.
        /// </summary>
        public void LoadExtensionLibraryAssembly(String path)
        {
            try
            {
                DirectoryInfo folder = new DirectoryInfo(path);
                FileInfo[] files = folder.GetFiles("*.dll");
                foreach (FileInfo file in files)
                {
                    Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().Where(x => x.FullName.Contains(file.Name.Replace(".dll", ""))).FirstOrDefault();
                    if (assembly == null)
                    {
                        try
                        {
                            assembly = Assembly.Load(file.Name.Replace(".dll", ""));
                        }
                        catch (Exception) { }
                    }

                    if (assembly == null)
                    {
                        // file.FullName is already rooted, so Path.Combine returns it unchanged
                        // and path adds nothing.
                        String assemblyFullName = Path.Combine(path, file.FullName);
                        Log.Info(string.Format("Load Assembly file: {0}.", assemblyFullName));
                        try
                        {
                            Assembly loadedAssembly = Assembly.LoadFrom(assemblyFullName);
                            AppDomain.CurrentDomain.Load(loadedAssembly.GetName());
                        }
                        catch (Exception e)
                        {
                            Log.Error(e.Message, e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }
        }

        private List<Dictionary<string, object>> GetRunningInvokeMethodWhenApplicationStart()
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            try
            {
                string error = string.Empty;
                // ORDER BY seq sets the order in which start-up methods run.
                String sql_stmt = "SELECT * FROM base_sys_invoke_method_app_start WITH(NOLOCK) ORDER BY seq";
                var lstDBParam = new DBParameter[] { };
                var outParameters = new DBParameter[] { };
                DataTable table = new DataTable();
                DbAccess database = new DbAccess();

                table = database.ExecuteToDataTable(lstDBParam, ref outParameters, false, sql_stmt, ref error);
                var columns = table.Columns.Cast<DataColumn>().ToArray();

                rows = table.Rows.Cast<DataRow>()
                                .Select(r => columns.ToDictionary(c => c.ColumnName, c => r[c])).ToList();
                table.Dispose();

            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("Invalid object name 'base_sys_invoke_method_app_start'"))
                {
                    Log.Error("Missing table 'base_sys_invoke_method_app_start'.");
                }
            }
            return rows;
        }

        public void RunningInvokeMethodWhenApplicationStart()
        {
            try
            {
                List<Dictionary<string, object>> datas = GetRunningInvokeMethodWhenApplicationStart();
                foreach (var row in datas)
                {
                    // The "executed" column acts as the enable flag, with the same True-string
                    // test as in RegisterDynamicController.
                    var active = row["executed"].ToString() == Boolean.TrueString;

                    if (active)
                    {
                        String dll_name = row["dll_name"].ToString();
                        String class_name = row["class_name"].ToString();
                        String method_name = row["method_name"].ToString();

                        Log.InfoFormat("Running method: {0}, in Class: {1}, library: {2}.dll ",
                            new Object[] { method_name,class_name,dll_name});

                        // An empty array with parameter_num 0 means only parameterless methods can
                        // match.
                        Object[] parameters = new Object[0];

                        // The return value is discarded. InvokeMethod logs its own failures, so
                        // one failing row does not stop the rows after it.
                        this.InvokeMethod(dll_name, class_name, method_name, 0, ref parameters);


                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
            }
        }
    }
}
