/*
 * Holds the component names accepted by ComponentsHelper's validation.
 */
using System.Collections.Generic;

namespace SetupActions
{
    public static class KnownComponentNames
    {
        public static readonly string ServerApplication = "AXIS_Camera_Station_Server";

        public static readonly string ClientApplication = "AXIS_Camera_Station_Client";

        public static IEnumerable<string> All
        {
            // A new array on each call, so callers cannot change the shared list.
            get { return new[] { ServerApplication, ClientApplication }; }
        }
    }
}
