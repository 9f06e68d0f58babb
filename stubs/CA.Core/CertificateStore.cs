// Stand-in for the product's CA.Core library: the product's certificate authorities in the current user's store.
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CA.Core.ApplicationSettings;

namespace CA.Core.Certificates
{
    /// <summary>
    /// The certificates that the product trusts.
    /// </summary>
    public interface ICertificateStore
    {
        /// <summary>
        /// Removes from the current user's Root store every certificate whose subject names the product.
        /// </summary>
        /// <returns>False, with the reason, where the store could not be changed.</returns>
        bool TryRemoveCertificateAuthorities(out string errorMessage);
    }

    internal class CertificateStore : ICertificateStore
    {
        public bool TryRemoveCertificateAuthorities(out string errorMessage)
        {
            var productName = SettingsService.Get<IProductInformation>().ProductName;

            try
            {
                using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                foreach (var certificate in store.Certificates.Where(certificate => certificate.Subject.Contains(productName, System.StringComparison.Ordinal)))
                {
                    store.Remove(certificate);
                }
            }
            catch (CryptographicException e)
            {
                errorMessage = e.Message;
                return false;
            }

            errorMessage = null;
            return true;
        }
    }
}
