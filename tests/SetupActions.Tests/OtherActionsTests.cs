/*
 * These tests run actions that work on the current user's Root certificate store, on signed
 * certificate files, on an old installation folder, and on a file lookup in the working folder.
 * Each certificate that a test adds to the real store is removed in a finally block, even when an
 * assertion fails.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace SetupActions.Tests
{
    public class OtherActionsTests
    {
        [Fact]
        public void ClearCertificateStore_RemovesOnlyTheProductsAuthorities()
        {
            using var installation = new Installation();
            // The two authorities differ only in subject, so the test shows that the action
            // chooses which certificates to remove by their subject.
            using var product = SelfSigned("CN=Example Camera Station Test CA");
            using var other = SelfSigned("CN=Other Test CA");
            // This is the real store of the user running the tests, not a folder under Root, so
            // cleanup must not be skipped.
            using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(product);
            store.Add(other);

            try
            {
                // A new store object is opened after the run so that the check sees the store's
                // current contents.
                Assert.Equal(0, installation.Run("ClearCertificateStore"));

                using var after = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                after.Open(OpenFlags.ReadOnly);
                Assert.Empty(after.Certificates.Find(X509FindType.FindByThumbprint, product.Thumbprint, false));
                Assert.Single(after.Certificates.Find(X509FindType.FindByThumbprint, other.Thumbprint, false));
            }
            finally
            {
                store.Remove(product);
                store.Remove(other);
            }
        }

        [Fact]
        public void ValidateSignedAcsInstallerFile_AcceptsOnlyTheMakersTrustedCertificate()
        {
            using var installation = new Installation();
            using var root = SelfSigned("CN=Example Test Root");
            using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(root);

            try
            {
                // Both leaf certificates chain to the same trusted root and differ only in
                // subject. The first exits 0, the second exits 1, and a path with no file also
                // exits 1.
                Assert.Equal(0, installation.Run("ValidateSignedAcsInstallerFile", SignedBy(root, "CN=Example Corp, O=Example Corp", installation.Root)));
                Assert.Equal(1, installation.Run("ValidateSignedAcsInstallerFile", SignedBy(root, "CN=Example Corp Partner, O=Example Corp Partner", installation.Root)));
                Assert.Equal(1, installation.Run("ValidateSignedAcsInstallerFile", Path.Combine(installation.Root, "missing.cer")));
            }
            finally
            {
                store.Remove(root);
            }
        }

        [Fact]
        public void CleanUpPrevAcs_DeletesTheOldFolderOnlyWhereItDiffers()
        {
            using var installation = new Installation();
            // Parent of old/bin is the old folder itself, which is therefore created with a
            // subfolder in it.
            var old = Directory.CreateDirectory(Path.Combine(installation.Root, "old", "bin")).Parent.FullName;

            // When the old and new paths are equal, the action exits 0 and the folder is kept.
            Assert.Equal(0, installation.Run("CleanUpPrevAcs", old, old));
            Assert.True(Directory.Exists(old));

            // With only one path given the action exits 1. The folder is deleted only on the next
            // call, where the two paths differ.
            Assert.Equal(1, installation.Run("CleanUpPrevAcs", old));
            Assert.Equal(0, installation.Run("CleanUpPrevAcs", old, Path.Combine(installation.Root, "new")));
            Assert.False(Directory.Exists(old));
        }

        [Fact]
        public void ValidateWindowsMediaFormat_LooksForWmvcoreInTheSystemFolder()
        {
            using var installation = new Installation();

            Assert.Equal(255, installation.RunIn(installation.Root, "ValidateWindowsMediaFormat"));

            // On Unix the backslash is not a path separator. Path.Combine therefore creates a file
            // literally named \wmvcore.dll inside Root, which RunIn uses as the working folder.
            File.WriteAllText(Path.Combine(installation.Root, @"\wmvcore.dll"), string.Empty);
            Assert.Equal(0, installation.RunIn(installation.Root, "ValidateWindowsMediaFormat"));
        }

        /// <summary>
        /// The certificate is marked as a certificate authority with cert-signing key usage. Its
        /// validity, from one day before now to one day after, makes it current whatever the time
        /// of the run.
        /// </summary>
        private static X509Certificate2 SelfSigned(string subject)
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        }

        private static string SignedBy(X509Certificate2 issuer, string subject, string folder)
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // CertificateRequest.Create requires the leaf's validity to lie within the issuer's,
            // and one hour either side of now does. The serial number is a new GUID's 16 bytes.
            using var certificate = request.Create(issuer, DateTimeOffset.UtcNow.AddHours(-1), DateTimeOffset.UtcNow.AddHours(1), Guid.NewGuid().ToByteArray());
            var path = Path.Combine(folder, Guid.NewGuid() + ".cer");
            // RawData is the DER encoding, written to a file with a random .cer name so that
            // several calls never collide.
            File.WriteAllBytes(path, certificate.RawData);
            return path;
        }
    }
}
