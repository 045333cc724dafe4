using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace SoldeVex.ERP.Business.Core.Tests
{
    /// <summary>
    /// Runs code inside ASP.NET, as the host would: an application domain for the test site (the folder above
    /// this assembly's bin/) and a request's HttpContext.
    /// </summary>
    public class AspNetSite : MarshalByRefObject
    {
        private static AspNetSite site;

        public static T Run<T>(Func<T> work)
        {
            if (site == null)
            {
                string folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
                // site is a proxy into a new application domain rooted one folder above this
                // assembly's base directory.
                site = (AspNetSite)ApplicationHost.CreateApplicationHost(typeof(AspNetSite), "/", folder);
            }
            return site.RunInside(work);
        }

        public T RunInside<T>(Func<T> work)
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("/", "", TextWriter.Null));
            try
            {
                return work();
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>
        /// A null lease keeps that proxy alive; under the default lease an idle site expires and
        /// later calls fail.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
