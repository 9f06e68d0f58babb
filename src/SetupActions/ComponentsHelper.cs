using System;
using System.Linq;

namespace SetupActions
{
    /// <summary>
    /// Parses comma-separated component names and checks them against KnownComponentNames.
    /// </summary>
    public static class ComponentsHelper
    {
        /// <summary>
        /// Determines whether the given string is a comma-separated list of valid component list
        /// </summary>
        /// <param name="commaSeparatedListOfComponentNames">A string that may be a comma-separated list of component names</param>
        /// <returns>true if the string is a list of valid component names, false othrwise</returns>
        public static bool IsComponentList(string commaSeparatedListOfComponentNames)
        {
            string[] componentsList = ToComponentList(commaSeparatedListOfComponentNames);
            // Null, blank or entry-less input is not a component list. Names must match exactly,
            // with no trimming and with case preserved.
            return componentsList != null && componentsList.All(IsKnownComponent);
        }

        /// <summary>
        /// Constructs an array of component names from a comma-separated list of component names.
        /// This method does not check whether the listed components are known or not
        /// </summary>
        /// <param name="commaSeparatedListOfComponentNames">A string that may be a comma-separated list of component names</param>
        /// <returns>An array of components in the given list or null if the string does not contain a list</returns>
        public static string[] ToComponentList(string commaSeparatedListOfComponentNames)
        {
            if (string.IsNullOrWhiteSpace(commaSeparatedListOfComponentNames))
            {
                return null;
            }

            // Empty entries are dropped, so "a,,b," gives two entries. Whitespace around names is
            // kept.
            string[] componentsList = commaSeparatedListOfComponentNames.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            // This is reached for input such as ",,," which is not blank but has no entries.
            if (componentsList.Length == 0)
            {
                return null;
            }

            return componentsList;
        }

        private static bool IsKnownComponent(string component)
        {
            return KnownComponentNames.All.Contains(component);
        }
    }
}
