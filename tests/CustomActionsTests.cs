/*
 * Runs the installer custom actions against an in-memory Session and checks the files, the output
 * and the results they leave. Run fills a session from NAME=VALUE strings, swaps the console
 * writer to capture what the session prints, then restores it. Each test gets its own temp folder,
 * which Dispose removes. The tests cover the version file written at registration, removal of the
 * folder on uninstall, the error-box resource texts and the self-signed root certificate written
 * by InstallSslCerts.
 */
using System;
using System.IO;
using System.Reflection;
using CustomAction;
using Microsoft.Deployment.WindowsInstaller;
using Org.BouncyCastle.OpenSsl;
using SbaCommon.Localization;
using SbaServiceCore.Helpers;
using Xunit;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace Sba.Tests
{
    public class CustomActionsTests : IDisposable
    {
        /// <summary>
        /// Ends with a separator so that file names can be appended by plain concatenation.
        /// </summary>
        private readonly string _domainIdFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so every test's
        /// folder is removed.
        /// </summary>
        public void Dispose()
        {
            if (Directory.Exists(_domainIdFolder))
                Directory.Delete(_domainIdFolder, true);
        }

        /// <summary>
        /// Calls the action with a session holding the properties; returns its result and what
        /// the session printed.
        /// </summary>
        public static ActionResult Run(Func<Session, ActionResult> action, out string output, params string[] properties)
        {
            var session = new Session();
            foreach (var property in properties)
            {
                // Splits at the first '=' only, so "CustomActionData=DomainIDFolder=/tmp/x/" sets
                // the key CustomActionData to "DomainIDFolder=/tmp/x/".
                var separator = property.IndexOf('=');
                session[property.Substring(0, separator)] = property.Substring(separator + 1);
            }

            // The session writes its log and boxes to Console.Out, so swapping the writer captures
            // them.
            var console = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                return action(session);
            }
            finally
            {
                Console.SetOut(console);
                // Assigned in finally, so the output is set and the console restored even when the
                // action throws.
                output = writer.ToString();
            }
        }

        private ActionResult Register(string version, out string output)
        {
            // Builds the deferred-action text as ';'-separated pairs with an empty IUMVersion, and
            // uses the test folder for both the folder and the registry path.
            return Run(CustomActions.IntelUpdateManagerRegistration, out output, "CustomActionData=DomainIDFolder=" + _domainIdFolder
                + ";AssetIDFile=Asset;IUMRegistryFolder=" + _domainIdFolder + ";Version=" + version + ";IUMVersion=");
        }

        /// <summary>
        /// Each case pairs a version with the text expected in the Version element; a two-part
        /// version expects "0".
        /// </summary>
        [Theory]
        [InlineData("2.5.13", "20050013")]
        [InlineData("2.5", "0")]
        public void RegistrationWritesVersionFile(string version, string written)
        {
            string output;
            Assert.Equal(ActionResult.Success, Register(version, out output));

            // The file is named after the AssetIDFile value plus ".xml", and that value appears as
            // the ServiceOfferingId.
            var xml = File.ReadAllText(_domainIdFolder + "Asset.xml");
            Assert.Contains("<ServiceOfferingId>Asset</ServiceOfferingId>", xml);
            Assert.Contains("<Version>" + written + "</Version>", xml);
        }

        [Fact]
        public void RegistrationWithNonNumericVersionWritesNoFileAndSucceeds()
        {
            string output;
            // A non-numeric part makes the action log an error yet still report Success.
            Assert.Equal(ActionResult.Success, Register("2.x.13", out output));

            Assert.False(File.Exists(_domainIdFolder + "Asset.xml"));
            Assert.Contains("Error creating Intel Update Manager file", output);
        }

        [Fact]
        public void UninstallDeleteRemovesFolderEvenWhenSslRemovalFails()
        {
            // The folder is left non-empty, so only a recursive delete removes it.
            Directory.CreateDirectory(_domainIdFolder);
            File.WriteAllText(_domainIdFolder + "Asset.xml", "x");

            string output;
            Assert.Equal(ActionResult.Success, Run(CustomActions.UninstallDelete, out output, "CustomActionData=DomainIDFolder=" + _domainIdFolder));

            Assert.False(Directory.Exists(_domainIdFolder));
            // Mono never gets as far as binding the SSL certificate (README), so its removal fails here.
            Assert.Contains("Error uninstalling SSL Certificate support", output);
        }

        [Fact]
        public void ErrorBoxMessagesHaveTheirText()
        {
            // Checks for one word from each message, so a missing or wrong resource fails.
            Assert.Contains("decrypted", LocalizedUtils.GetMessage(LocalizedMessagesId.PasswordDecryptionError));
            Assert.Contains("missing", LocalizedUtils.GetMessage(LocalizedMessagesId.EncryptionStringNullOrEmpty));
            Assert.Contains("unconfigured", LocalizedUtils.GetMessage(LocalizedMessagesId.UnconfigureFailure));
        }

        [Fact]
        public void InstallSslCertsWritesSelfSignedRoot()
        {
            // Under Mono the action then fails at attaching the private key (see README).
            var pemFile = Path.Combine(Consts.SbaProgramDataFolder, "RootCert.pem");
            // Deleted first, so the PEM read below can only come from this run.
            File.Delete(pemFile);
            string output;
            // The result is not asserted; only the file it writes is checked.
            Run(CustomActions.InstallSslCerts, out output);

            X509Certificate root;
            using (var reader = File.OpenText(pemFile))
            {
                root = (X509Certificate)new PemReader(reader).ReadObject();
            }
            // Reads the helper's private name by reflection, so the expected subject follows the
            // helper.
            var rootName = (string)typeof(SslCertificateHelper).GetField("RootCertName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal(rootName, root.SubjectDN.ToString());
            Assert.Equal(rootName, root.IssuerDN.ToString());
            // Verify throws unless the root's own public key checks its signature, which proves it
            // is self-signed.
            root.Verify(root.GetPublicKey());
            // BouncyCastle returns -1 for a certificate that is not a CA.
            Assert.True(root.GetBasicConstraints() >= 0, "not a CA");
            // Validity starts at today's UTC midnight and runs exactly 20 years.
            Assert.Equal(DateTime.UtcNow.Date, root.NotBefore.ToUniversalTime());
            Assert.Equal(DateTime.UtcNow.Date.AddYears(20), root.NotAfter.ToUniversalTime());
        }
    }
}
