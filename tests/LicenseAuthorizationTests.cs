/*
 * Checks LicenseAuthorization.ValidateLicense against licenses built here. Terms are
 * XML-serialized, signed with a test DSA key, wrapped in a License and saved as text, then read
 * back with License.Load and validated with that key's public XML against required terms. A
 * correctly signed key whose terms cover the required ones must pass. A changed signature bit, a
 * lower version, another site or fewer users must raise SecurityException, and text that is not a
 * license must fail some other way.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Xml.Serialization;
using SemanticSearch.TreeRefiner;
using Xunit;

namespace SemanticSearchWebparts.Tests
{
    public class LicenseAuthorizationTests
    {
        /// <summary>
        /// SITE is the site collection GUID used by both the licensed and the required terms, and
        /// SiteTests reuses it to build its own keys.
        /// </summary>
        internal const string SITE = "a4c9a205-1164-49e9-aa2b-3f5689aed856";

        // The test's own key pair: only its public part is handed to ValidateLicense.
        private static readonly DSACryptoServiceProvider testKey = new DSACryptoServiceProvider(1024);

        /// <summary>
        /// Builds terms with a fixed product name, so the tests vary only the version, the site
        /// GUID and the user count.
        /// </summary>
        internal static LicenseAuthorization.LicenseTerms terms(string version, string site, int users)
        {
            return new LicenseAuthorization.LicenseTerms { ProductName = "Semantic Search Webparts", ProductVersion = version, SiteCollectionGUID = site, UserNumber = users };
        }

        // A license key as License.Load reads it: the signed terms, XML-serialized.
        internal static string licenseKey(LicenseAuthorization.LicenseTerms licensed, bool changeSignature)
        {
            byte[] data;
            using (MemoryStream stream = new MemoryStream())
            {
                // The serialized bytes are what gets signed, so ValidateLicense has to check the
                // signature over exactly these bytes, base64-decoded from LicenseTerms.
                new XmlSerializer(typeof(LicenseAuthorization.LicenseTerms)).Serialize(stream, licensed);
                data = stream.ToArray();
            }
            byte[] signature = testKey.SignData(data);
            if (changeSignature)
            {
                // Flipping the lowest bit of one byte keeps the signature's length and encoding
                // but stops it from matching the data.
                signature[5] ^= 1;
            }
            License license = new License { LicenseTerms = Convert.ToBase64String(data), Signature = Convert.ToBase64String(signature) };
            using (MemoryStream stream = new MemoryStream())
            {
                license.Save(stream);
                // The key is returned as UTF-8 text because License.Load takes a string.
                return System.Text.Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        [Fact]
        public void AcceptsTermsSignedWithTheKeyPairWhoseTermsCoverTheSite()
        {
            License license = License.Load(licenseKey(terms("2.1.4", SITE, 10), false));

            // Passing means no exception is thrown: 10 licensed users cover the 3 required, and
            // the version and site are equal.
            LicenseAuthorization.ValidateLicense(license, testKey.ToXmlString(false), terms("2.1.4", SITE, 3));
        }

        /// <summary>
        /// The first case keeps good terms but breaks the signature. Each other case keeps a valid
        /// signature and changes one term: version 2.1.3 against the required 2.1.4, another site
        /// GUID, or 2 users against 3 required.
        /// </summary>
        [Theory]
        [InlineData(true, "2.1.4", SITE, 10)]
        [InlineData(false, "2.1.3", SITE, 10)]
        [InlineData(false, "2.1.4", "9d0e3a1b-0000-4000-8000-000000000001", 10)]
        [InlineData(false, "2.1.4", SITE, 2)]
        public void RefusesAChangedSignatureOrTermsThatDoNotCoverTheSite(bool changeSignature, string version, string site, int users)
        {
            License license = License.Load(licenseKey(terms(version, site, users), changeSignature));

            Assert.Throws<SecurityException>(() => LicenseAuthorization.ValidateLicense(license, testKey.ToXmlString(false), terms("2.1.4", SITE, 3)));
        }

        [Fact]
        public void SerializerSavesTheWrittenXmlAndNothingAfterIt()
        {
            License license = new License { LicenseTerms = Convert.ToBase64String(new byte[1024]), Signature = "" };

            // With 1024 zero bytes the base64 terms text is long, and the saved string must still
            // end at the closing License tag with nothing after it.
            Assert.EndsWith("</License>", Serializer.Save(license, System.Text.Encoding.UTF8), StringComparison.Ordinal);
        }

        [Fact]
        public void AKeyThatIsNotXmlFailsWithoutASecurityException()
        {
            // Record.Exception also catches a throw from License.Load itself, so this only
            // requires that loading or validating ends in some exception other than
            // SecurityException.
            Exception ex = Record.Exception(() => LicenseAuthorization.ValidateLicense(License.Load("not a license key"), testKey.ToXmlString(false), terms("2.1.4", SITE, 3)));

            Assert.NotNull(ex);
            Assert.IsNotType<SecurityException>(ex);
        }
    }
}
