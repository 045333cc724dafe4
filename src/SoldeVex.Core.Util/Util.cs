using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SoldeVex.Core.Util
{
    public static class Util
    {
        /// <summary>
        /// Calls the method of the class in the library of that name in the application's own folder (or its bin),
        /// the method being the one of that name with that number of parameters; null when any of them is absent.
        /// </summary>
        public static object InvokeMethod(string dll_name, string class_name, string method_name, int parameter_num, ref object[] parameters)
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string file = new[] { baseDirectory, Path.Combine(baseDirectory, "bin") }
                .Select(folder => Path.Combine(folder, dll_name + ".dll"))
                .FirstOrDefault(File.Exists);
            if (file == null)
                return null;

            Type class_type = Assembly.LoadFrom(file).GetType(class_name);
            MethodInfo method = class_type == null ? null
                : class_type.GetMethods().FirstOrDefault(x => x.GetParameters().Length == parameter_num && x.Name == method_name);
            if (method == null)
                return null;
            return method.Invoke(method.IsStatic ? null : Activator.CreateInstance(class_type), parameters);
        }
    }
}
