/*
 * Starts the WCF service application. It configures log4net from the configuration, then loads the
 * libraries of ~/ExtensionLibraries, runs their start-up methods and registers their controllers
 * into the static container, in that order.
 */
using System;
using System.Web;
using SoldeVex.ERP.Business.Core;
using Unity;

namespace SoldeVex.ERP.Service.WCF
{
    public class Global : HttpApplication
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(Global));

        /// <summary>
        /// The application's container, where the registered controllers go.
        /// </summary>
        public static UnityContainer container = new UnityContainer();

        protected void Application_Start(object sender, EventArgs e)
        {
            log4net.Config.XmlConfigurator.Configure();
            Log.Info("Application start.");
            ReflectionUtil.Instance.LoadExtensionLibraryAssembly(Server.MapPath("~/ExtensionLibraries"));
            ReflectionUtil.Instance.RunningInvokeMethodWhenApplicationStart();
            // The container is passed by ref, so this call may put a different container into the
            // shared field.
            ReflectionUtil.Instance.RegisterDynamicController(ref container);
        }
    }
}
