namespace SetupActions.Uninstall
{
    /// <summary>
    /// Provides actions regarding uninstallation of certificate authority.
    /// </summary>
    public interface ICertificateAuthorityActions
    {
        /// <summary>
        /// Clears the certificate store by removing all certificates that were
        /// added through the uninstaller.
        /// </summary>
        /// <returns>Zero if certificates are cleared, else a non-zero value.</returns>
        int ClearCertificateStore();
    }
}
