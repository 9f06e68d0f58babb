/*
 * Asks the certificate store to remove its certificate authorities and turns the result into an
 * exit code. Success returns 0 with an info log; failure returns 1 with a warning that carries the
 * store's error message.
 */
using CA.Core.Certificates;
using static Axis.Core.Logging.Log;

namespace SetupActions.Uninstall.Private
{
    internal class CertificateAuthorityActions : ICertificateAuthorityActions
    {
        private readonly ICertificateStore certificateStore;

        public CertificateAuthorityActions(ICertificateStore certificateStore)
        {
            this.certificateStore = certificateStore;
        }

        public int ClearCertificateStore()
        {
            if (this.certificateStore.TryRemoveCertificateAuthorities(out var errorMessage))
            {
                Info($"Cleared certificate authorities from certificate store.");
                return 0;
            }

            Warn($"Failed to clear certificate authorities from certificate store. Details: {errorMessage}");
            return 1;
        }
    }
}
