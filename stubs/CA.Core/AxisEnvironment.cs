// Stand-in for the product's CA.Core library: the product's data folder.
using System;
using System.IO;
using CA.Core.ApplicationSettings;

namespace CA.Core.Environments
{
    public static class AxisEnvironment
    {
        public static string ProductDataPath
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Example Corp",
                    SettingsService.Get<IProductInformation>().ProductName);
            }
        }
    }
}
