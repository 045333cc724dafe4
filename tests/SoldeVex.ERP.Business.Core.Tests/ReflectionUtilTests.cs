/*
 * Tests ReflectionUtil, which finds types and methods of extension libraries by assembly and type
 * name, with this test assembly standing in for such a library. Start-up methods and dynamic
 * controllers are listed in database tables with an active flag, and each test checks that only
 * the active rows take effect. Static counters in StartUpMethods record which start-up methods
 * ran.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using Microsoft.CSharp;
using System.Web.Mvc;
using SoldeVex.ERP.Data.Access;
using Unity;
using Xunit;

namespace SoldeVex.ERP.Business.Core.Tests
{
    /// <summary>
    /// An extension library's start-up methods: the test assembly plays that library.
    /// </summary>
    public class StartUpMethods
    {
        /// <summary>
        /// Static, so that the start-up run, which calls Run without an instance, can be observed
        /// afterwards; the test resets them before use.
        /// </summary>
        public static int Runs;
        public static int InactiveRuns;

        public static void Run()
        {
            Runs++;
        }

        public static void Inactive()
        {
            InactiveRuns++;
        }

        public string Greet(string name, int times)
        {
            // Repeats the greeting times times; for example, ann and 2 give hi ann;hi ann;.
            return string.Concat(System.Linq.Enumerable.Repeat("hi " + name + ";", times));
        }
    }

    public class ExtensionController : Controller
    {
    }

    public class HiddenController : Controller
    {
    }

    public class ReflectionUtilTests
    {
        /// <summary>
        /// The assembly name through which the registry tables and InvokeMethod find the types
        /// above.
        /// </summary>
        private const string Library = "SoldeVex.ERP.Business.Core.Tests";

        public ReflectionUtilTests()
        {
            TestDatabase.Create();
        }

        [Fact]
        public void RunningInvokeMethodWhenApplicationStart_RunsOnlyTheExecutedMethods()
        {
            // Row 1 is active (last field 1) and row 2 is inactive, so only Run should be called.
            TestDatabase.Exec("INSERT INTO base_sys_invoke_method_app_start VALUES (1, @dll, 'SoldeVex.ERP.Business.Core.Tests.StartUpMethods', 'Run', 1), " +
                              "(2, @dll, 'SoldeVex.ERP.Business.Core.Tests.StartUpMethods', 'Inactive', 0)", new DBParameter("@dll", Library));

            int[] runs = AspNetSite.Run(() =>
            {
                // The counters are reset inside the run, so earlier calls in the same process do
                // not count.
                StartUpMethods.Runs = StartUpMethods.InactiveRuns = 0;
                ReflectionUtil.Instance.RunningInvokeMethodWhenApplicationStart();
                return new[] { StartUpMethods.Runs, StartUpMethods.InactiveRuns };
            });

            Assert.Equal(new[] { 1, 0 }, runs);
        }

        [Fact]
        public void InvokeMethod_PassesTheParametersAndReturnsTheResult()
        {
            object result = AspNetSite.Run(() =>
            {
                object[] parameters = { "ann", 2 };
                // The 2 is the parameter count and matches the two elements passed by reference.
                return ReflectionUtil.Instance.InvokeMethod(Library, "SoldeVex.ERP.Business.Core.Tests.StartUpMethods", "Greet", 2, ref parameters);
            });
            Assert.Equal("hi ann;hi ann;", result);
        }

        [Fact]
        public void RegisterDynamicController_RegistersTheActiveControllersByTheirNewName()
        {
            // The controllers are registered under the names in the second field, Ext and Hidden,
            // rather than their class names; only Ext is active.
            TestDatabase.Exec("INSERT INTO base_sys_controller_registered VALUES ('SoldeVex.ERP.Business.Core.Tests.ExtensionController', 'Ext', 1), " +
                              "('SoldeVex.ERP.Business.Core.Tests.HiddenController', 'Hidden', 0)");
            UnityContainer container = new UnityContainer();

            ReflectionUtil.Instance.RegisterDynamicController(ref container);

            // Resolving by the registered name must give the listed class.
            Assert.IsType<ExtensionController>(container.Resolve<IController>("Ext"));
            Assert.False(container.IsRegistered<IController>("Hidden"));
        }

        [Fact]
        public void LoadExtensionLibraryAssembly_GoesOnPastALibraryThatFailsToLoad()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExtensionLibrariesTest");
            // The folder is recreated so that each run starts with only the two files written
            // below.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            // The folder lists in its own (hashed) order; here BrokenLibrary.dll comes before WorkingLibrary.dll.
            File.WriteAllText(Path.Combine(folder, "BrokenLibrary.dll"), "not a library");
            // A real assembly, compiled from source into the same folder.
            CompilerResults compiled = new CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters { OutputAssembly = Path.Combine(folder, "WorkingLibrary.dll") }, "public class WorkingLibrary { }");
            Assert.Empty(compiled.Errors);

            ReflectionUtil.Instance.LoadExtensionLibraryAssembly(folder);

            // The working library still loads even though the broken one failed before it.
            Assert.Contains(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == "WorkingLibrary");
        }
    }
}
