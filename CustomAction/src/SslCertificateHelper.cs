/*
 * Sets up local HTTPS for port 8090 on all addresses by creating a self-signed root certificate
 * and an SSL certificate it signs, then binding the SSL certificate's hash with netsh. Install
 * first asks netsh for the current binding and compares it with the hashes of matching
 * certificates in the machine's personal store. Only when neither gives a match does it generate
 * both certificates, write the root to a PEM file, place the root in the trusted Root store and
 * the SSL certificate in the My store, and then bind. Uninstall removes matching certificates from
 * both stores and then deletes the binding. One SecureRandom, created in the static constructor,
 * feeds key generation, serial numbers and signing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using SbaCommon;
using SbaServiceCore.Helpers;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace CustomAction
{
    public static class SslCertificateHelper
    {
        /// <summary>
        /// Exact distinguished-name strings: they become the certificates' subjects and issuers and
        /// are later compared with the store's Issuer and Subject strings by plain equality, so any
        /// change here stops old certificates from being found or removed.
        /// </summary>
        private const string RootCertName = "CN=Small Business Advantage Trusted Root";
        private const string SslCertName = "CN=localhost";
        private const string IpAddress = "127.0.0.1";
        private const int Years = 20;
        private const string AppId = "{ff028d27-a8f3-4c91-9c69-fbb22f04cf6b}";

        private static readonly SecureRandom SecureRandomGenerator;
        private static readonly string IpPort;

        static SslCertificateHelper()
        {
            IpPort = "0.0.0.0:" + 8090;
            var randomGenerator = new CryptoApiRandomGenerator();
            SecureRandomGenerator = new SecureRandom(randomGenerator);
        }

        /// <summary>
        /// Returns true either when a matching certificate is already bound or after a fresh
        /// generate-and-bind. Any exception is logged and turned into false, so a failure can leave
        /// the certificates in the stores without a binding.
        /// </summary>
        public static bool InstallSslCertificateSupprt(IMesssages message)
        {
            try
            {
                if (CheckSslCertificateInstalled())
                {
                    // Certificate already installed, return success
                    return true;
                }
                else
                {
                    var x509 = GenerateAndInstallCertificates(RootCertName, SslCertName, Years);
                    NetshAddCert(x509, IpPort, AppId);
                    return true;
                }
            }
            catch (Exception ex)
            {
                message.LogMessage("Error setting up SSL Certificate support: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Certificates are removed before the binding. If removal throws, the netsh delete never
        /// runs, and false is returned after logging.
        /// </summary>
        public static bool UninstallSslCertificateSupport(IMesssages message)
        {
            try
            {
                RemoveCertificates(RootCertName, SslCertName);
                NetshRemoveCert(IpPort);
                return true;
            }
            catch (Exception ex)
            {
                message.LogMessage("Error uninstalling SSL Certificate support: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Every exception, including the one RunNetshCommand throws on a nonzero netsh exit code,
        /// counts as not installed, which leads the caller to generate new certificates.
        /// </summary>
        private static bool CheckSslCertificateInstalled()
        {
            try
            {
                // Check for the certificate using netsh
                string outputText;
                var arguments = new StringBuilder();
                arguments.Append("http show sslcert ipport=");
                arguments.Append(IpPort);
                RunNetshCommand(arguments, out outputText);
                
                // Check all valid certificates in the trust store to see if any are in the netsh output
                var allCertsInStore = FindAllCertsWithIssuerAndSubject(StoreName.My, StoreLocation.LocalMachine, RootCertName, SslCertName);
                // GetCertHashString gives uppercase hex. The hashes are lowercased before the
                // case-sensitive Contains, so a match needs the netsh output to show the hash in
                // lowercase.
                var allHashes = allCertsInStore.Select(cert => cert.GetCertHashString().ToLowerInvariant());
                var matchExists = allHashes.Any(hash => outputText.Contains(hash));
                return matchExists;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The order matters: the root is created first because its private key signs the SSL
        /// certificate, and the root goes into the Root store before the SSL certificate is added.
        /// The returned certificate is the one whose hash netsh binds.
        /// </summary>
        private static X509Certificate2 GenerateAndInstallCertificates(string rootCertName, string sslCertName, int yearsValid)
        {
            // Generate the root certificate and convert it to the right format for Microsoft to trust it
            AsymmetricKeyParameter rootCertPrivateKey;
            var generatedRootCert = GenerateRootCertificate(rootCertName, yearsValid, out rootCertPrivateKey);

            // Write the root cert to a PEM file so that it can be used to install more certs later, if needed
            CreatePemFile(generatedRootCert);
            
            var msRoot = ConvertToMsCert(generatedRootCert, null);

            // Install it in the Root certificate store, so that we can trust certs it generates
            AddCertToStore(msRoot, StoreName.Root, StoreLocation.LocalMachine);

            // Now user the generated root cert to generate the SSL cert
            AsymmetricKeyParameter sslCertPrivateKey;
            var generatedSslCert = GenerateSslCertificate(generatedRootCert, rootCertPrivateKey, sslCertName, yearsValid, out sslCertPrivateKey);

            // Export the SSL cert with the private key to the right format so that Microsoft will use it for SSL
            // This complicated dance is to force Microsoft .NET to use the key set rather than memory key store
            var msSslCert = ConvertToMsCert(generatedSslCert, sslCertPrivateKey);
            AddCertToStore(msSslCert, StoreName.My, StoreLocation.LocalMachine);

            return msSslCert;
        }

        private static X509Certificate GenerateRootCertificate(string rootCertName, int yearsValid, out AsymmetricKeyParameter rootCertPrivateKey)
        {
            var rootCertificateKey = GenerateRsaKey();
            rootCertPrivateKey = rootCertificateKey.Private;
            // The serial is random in the range 1 to Int64.MaxValue; the same value is also placed
            // in the authority key identifier.
            var serialNumber = BigIntegers.CreateRandomInRange(BigInteger.One, BigInteger.ValueOf(Int64.MaxValue), SecureRandomGenerator);
            var rootCertSubjectDn = new X509Name(rootCertName);
            // For a self-signed root, the authority key identifier names the certificate itself:
            // its own public key, its own subject and its own serial.
            var authorityKeyIdentifier = new AuthorityKeyIdentifier(
                SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(rootCertificateKey.Public),
                new GeneralNames(new GeneralName(rootCertSubjectDn)),
                serialNumber);

            var certificateGenerator = new X509V3CertificateGenerator();
            certificateGenerator.SetSerialNumber(serialNumber);
            certificateGenerator.SetSignatureAlgorithm("SHA256withRSA");
            certificateGenerator.SetIssuerDN(rootCertSubjectDn);
            certificateGenerator.SetSubjectDN(rootCertSubjectDn);
            // Validity starts at today's UTC midnight and ends the same date yearsValid later, for
            // example 20 years with Years.
            certificateGenerator.SetNotBefore(DateTime.UtcNow.Date);
            certificateGenerator.SetNotAfter(DateTime.UtcNow.Date.AddYears(yearsValid));
            certificateGenerator.SetPublicKey(rootCertificateKey.Public);
            certificateGenerator.AddExtension(X509Extensions.AuthorityKeyIdentifier.Id, false, authorityKeyIdentifier);
            // The extension is marked critical and makes this certificate a CA, so it can sign the
            // SSL certificate.
            certificateGenerator.AddExtension(X509Extensions.BasicConstraints.Id, true, new BasicConstraints(true)); // CA

            // Generate the certificate using the key generator
            var certificate = certificateGenerator.Generate(rootCertificateKey.Private, SecureRandomGenerator);
            return certificate;
        }

        private static X509Certificate GenerateSslCertificate(X509Certificate rootCert, AsymmetricKeyParameter rootCertPrivateKey, string sslCertName, int yearsValid, out AsymmetricKeyParameter sslCertPrivateKey)
        {
            var rsaKeyPair = GenerateRsaKey();
            sslCertPrivateKey = rsaKeyPair.Private;
            var certificateGenerator = new X509V3CertificateGenerator();
            certificateGenerator.SetSerialNumber(BigIntegers.CreateRandomInRange(BigInteger.One, BigInteger.ValueOf(Int64.MaxValue), SecureRandomGenerator));
            certificateGenerator.SetSignatureAlgorithm("SHA256withRSA");
            // The issuer is the root's IssuerDN, which equals its subject because the root is
            // self-signed.
            certificateGenerator.SetIssuerDN(rootCert.IssuerDN);
            certificateGenerator.SetSubjectDN(new X509Name(sslCertName));
            certificateGenerator.SetNotBefore(DateTime.UtcNow.Date);
            certificateGenerator.SetNotAfter(DateTime.UtcNow.Date.AddYears(yearsValid));
            certificateGenerator.SetPublicKey(rsaKeyPair.Public);
            // Extended key usage is limited to server authentication, and BasicConstraints(false)
            // marks the certificate as an end-entity certificate.
            certificateGenerator.AddExtension(X509Extensions.ExtendedKeyUsage.Id, false, new ExtendedKeyUsage(KeyPurposeID.IdKPServerAuth));
            certificateGenerator.AddExtension(X509Extensions.AuthorityKeyIdentifier.Id, false, new AuthorityKeyIdentifierStructure(rootCert));
            certificateGenerator.AddExtension(X509Extensions.BasicConstraints.Id, true, new BasicConstraints(false));
            certificateGenerator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new GeneralName(GeneralName.IPAddress, IpAddress)));

            // Generate the certificate using the key generator
            var certificate = certificateGenerator.Generate(rootCertPrivateKey, SecureRandomGenerator);
            return certificate;
        }

        private static X509Certificate2 ConvertToMsCert(X509Certificate certificate, AsymmetricKeyParameter privateKey)
        {
            // Only the DER encoding is carried over. Without a private key, as for the root, this
            // plain certificate is the result.
            var msCert = new X509Certificate2(certificate.GetEncoded());
            if (privateKey == null)
            {
                return msCert;
            }

            SetCertificatePrivateKey(privateKey, msCert);

            // Have to convert to PKCS12 (Pfx) and reimport to get MS to accept the export key
            // See http://stackoverflow.com/a/28175343 for more info
            var exportPassword = Guid.NewGuid().ToString().Substring(0, 8);
            var pkcs12 = msCert.Export(X509ContentType.Pfx, exportPassword);
            // Re-importing with MachineKeySet and PersistKeySet keeps the private key in the
            // machine key store, so it outlives this process and can be used for the netsh
            // binding.
            var msCertConverted = new X509Certificate2(pkcs12, exportPassword, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
            return msCertConverted;
        }

        /// <summary>
        /// Writes only the root certificate, without its private key, as PEM. The folder is created
        /// if needed, and RootCert.pem is overwritten because append is false.
        /// </summary>
        private static void CreatePemFile(X509Certificate certificate)
        {
            TextWriter textWriter = new StringWriter();
            var pemWriter = new PemWriter(textWriter);
            pemWriter.WriteObject(certificate);
            pemWriter.Writer.Flush();

            var directoryInfo = new DirectoryInfo(Consts.SbaProgramDataFolder);
            if (!directoryInfo.Exists)
            {
                directoryInfo.Create();
            }

            using (var writer = new StreamWriter(Path.Combine(Consts.SbaProgramDataFolder, "RootCert.pem"), false))
            {
                writer.Write(textWriter.ToString());
            }
        }

        private static AsymmetricCipherKeyPair GenerateRsaKey()
        {
            // RSA keys are 2048 bits, drawn from the shared SecureRandom.
            var keyGenerationParameters = new KeyGenerationParameters(SecureRandomGenerator, 2048); // going high bit higher than this slows things down
            var keyPairGenerator = new RsaKeyPairGenerator();
            keyPairGenerator.Init(keyGenerationParameters);
            return keyPairGenerator.GenerateKeyPair();
        }

        /// <summary>
        /// The PKCS#8 wrapper is unpacked into its inner RSA private key sequence, and its CRT
        /// components are rebuilt as parameters for DotNetUtilitiesPatch.ToRSA. The cast to
        /// Asn1Sequence expects an RSA key.
        /// </summary>
        private static void SetCertificatePrivateKey(AsymmetricKeyParameter privateKey, X509Certificate2 x509)
        {
            // Create a private key structure for RSA private key
            var privateKeyInfo = PrivateKeyInfoFactory.CreatePrivateKeyInfo(privateKey);
            var privateKeyAsnSequence = (Asn1Sequence)Asn1Object.FromByteArray(privateKeyInfo.PrivateKey.GetDerEncoded());
            var structure = new RsaPrivateKeyStructure(privateKeyAsnSequence);
            var rsaParams = new RsaPrivateCrtKeyParameters(
                structure.Modulus, structure.PublicExponent, structure.PrivateExponent, structure.Prime1, structure.Prime2,
                structure.Exponent1, structure.Exponent2, structure.Coefficient);

            x509.PrivateKey = DotNetUtilitiesPatch.ToRSA(rsaParams);
        }

        private static void AddCertToStore(X509Certificate2 cert, StoreName storeName, StoreLocation storeLocation)
        {
            var store = new X509Store(storeName, storeLocation);
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            store.Close();
        }

        private static void RemoveCertificates(string rootCertName, string sslCertName)
        {
            // First remove SSL certs
            RemoveCertificateFromStore(StoreName.My, StoreLocation.LocalMachine, rootCertName, sslCertName);

            // Now remove Root certs
            RemoveCertificateFromStore(StoreName.Root, StoreLocation.LocalMachine, rootCertName, rootCertName);
        }

        private static void RemoveCertificateFromStore(StoreName storeName, StoreLocation storeLocation, string issuerName, string subjectName)
        {
            // The query returned here is deferred, so the issuer and subject filter runs during
            // the foreach below.
            var certsToRemove = FindAllCertsWithIssuerAndSubject(storeName, storeLocation, issuerName, subjectName);
            var store = new X509Store(storeName, storeLocation);
            // OpenExistingOnly opens the store without creating it.
            store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);
            foreach (var certificate in certsToRemove)
            {
                store.Remove(certificate);
            }
            store.Close();
        }

        /// <summary>
        /// Matches need Issuer and Subject to equal the given strings exactly. The root is found by
        /// passing its own name for both, and the SSL certificate by pairing the root name with
        /// CN=localhost.
        /// </summary>
        private static IEnumerable<X509Certificate2> FindAllCertsWithIssuerAndSubject(StoreName storeName, StoreLocation storeLocation, string issuerName, string subjectName)
        {
            var store = new X509Store(storeName, storeLocation);
            store.Open(OpenFlags.OpenExistingOnly);
            // The collection is taken before the store is closed, and the LINQ filter is only
            // applied when the caller enumerates the result.
            var certificates = store.Certificates;
            store.Close();

            var resultCerts = from X509Certificate2 cert in certificates
                              where cert.Issuer.Equals(issuerName) && cert.Subject.Equals(subjectName)
                              select cert;
            return resultCerts;
        }

        private static void NetshAddCert(X509Certificate2 cert, string ipPort, string appid)
        {
            var arguments = new StringBuilder();
            arguments.Append("http add sslcert ipport=");
            arguments.Append(ipPort);
            arguments.Append(" certhash=");
            arguments.Append(cert.GetCertHashString());
            arguments.Append(" appid=");
            arguments.Append(appid);
            string outputText;
            RunNetshCommand(arguments, out outputText);
        }

        private static void NetshRemoveCert(string ipPort)
        {
            var arguments = new StringBuilder();
            arguments.Append("http delete sslcert ipport=");
            arguments.Append(ipPort);
            string outputText;
            RunNetshCommand(arguments, out outputText);
        }

        /// <summary>
        /// Runs netsh hidden with both streams redirected. Standard error is read fully, then
        /// standard output, and the exit code is checked after WaitForExit.
        /// </summary>
        private static void RunNetshCommand(StringBuilder arguments, out string outputText)
        {
            var processStartInfo = new ProcessStartInfo("netsh", arguments.ToString())
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            using (var process = Process.Start(processStartInfo))
            {
                if (process == null)
                {
                    throw new Exception("Error creating Netsh process");
                }

                var errorText = process.StandardError.ReadToEnd();
                outputText = process.StandardOutput.ReadToEnd();

                process.WaitForExit();

                // A nonzero exit turns into an exception that carries the arguments, the exit code
                // and both outputs, which is what callers log or, in the show check, treat as not
                // installed.
                if (process.ExitCode != 0)
                {
                    var error = new StringBuilder();
                    error.Append("Error running Netsh process, arguments: ");
                    error.Append(arguments.ToString());
                    error.Append("Error code: ");
                    error.Append(process.ExitCode);
                    error.Append("Output text: ");
                    error.Append(outputText);
                    error.Append("Error text: ");
                    error.Append(errorText);
                    throw new Exception(error.ToString());
                }
            }
        }
    }
}
