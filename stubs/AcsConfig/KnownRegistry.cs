// Stand-in for the product's AcsConfig library: the product's registry paths and keys.
using CA.Core.RegistryAccess;

namespace AcsConfig
{
    internal class KnownRegistryPaths : IKnownRegistryPaths
    {
        public string ClientBasePath
        {
            get { return @"SOFTWARE\Example Corp\Example Camera Station\Client"; }
        }

        public string ServerBasePath
        {
            get { return @"SOFTWARE\Example Corp\Example Camera Station\Server"; }
        }
    }

    internal class KnownRegistryKeys : IKnownRegistryKeys
    {
        public string ClientLanguage
        {
            get { return "Language"; }
        }

        public string ServerLanguage
        {
            get { return "Language"; }
        }

        public string ServerUpdateAgentDeployment
        {
            get { return @"SOFTWARE\Example Corp\Update Service\Deployments\Example Camera Station"; }
        }
    }
}
