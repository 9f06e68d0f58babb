// Stand-in for the maker's Axis library: argument contracts.
using System;

namespace Axis.Core.Contracts
{
    public static class Parameter
    {
        public static void RequiresNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
