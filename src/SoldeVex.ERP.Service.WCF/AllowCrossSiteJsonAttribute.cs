/*
 * Declares an internal class with no members in Business.Core.
 */
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel;

namespace SoldeVex.ERP.Business.Core
{
    class AllowCrossSiteJsonAttribute
    {
    }
}
