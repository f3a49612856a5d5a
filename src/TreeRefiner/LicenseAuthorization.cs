using System;
using System.Security;
using System.Security.Cryptography;

namespace SemanticSearch.TreeRefiner
{
    public static class LicenseAuthorization
    {
        // What a license grants; a license key carries these terms XML-serialized and signed.
        public class LicenseTerms
        {
            public string ProductName { get; set; }
            public string ProductVersion { get; set; }
            public string SiteCollectionGUID { get; set; }
            public int UserNumber { get; set; }
        }

        // Throws a SecurityException when the license is not signed with the key whose public part
        // is given, or when its terms don't cover the terms of this site.
        public static void ValidateLicense(License license, string publicKey, LicenseTerms terms)
        {
            byte[] data = Convert.FromBase64String(license.LicenseTerms);
            byte[] signature = Convert.FromBase64String(license.Signature);

            using (DSACryptoServiceProvider dsa = new DSACryptoServiceProvider())
            {
                dsa.FromXmlString(publicKey);
                // The signature is checked before the terms are deserialized, so the terms below
                // are only read from bytes that verified.
                if (!dsa.VerifyData(data, signature))
                {
                    throw new SecurityException("The signature of the license is invalid.");
                }
            }

            LicenseTerms licensed = Serializer.Load<LicenseTerms>(data);
            // The != operator compares strings ordinally and case-sensitively. A GUID in different
            // letter case or with braces therefore fails to match.
            if (licensed.ProductName != terms.ProductName || licensed.ProductVersion != terms.ProductVersion)
            {
                throw new SecurityException("The license is for " + licensed.ProductName + " " + licensed.ProductVersion + ".");
            }
            if (licensed.SiteCollectionGUID != terms.SiteCollectionGUID)
            {
                throw new SecurityException("The license is for the site " + licensed.SiteCollectionGUID + ".");
            }
            // The license covers any user count up to and including its own. Licensed 50 with 50
            // site users passes, while 51 users throws.
            if (terms.UserNumber > licensed.UserNumber)
            {
                throw new SecurityException("The license is for " + licensed.UserNumber + " users, the site has " + terms.UserNumber + ".");
            }
        }
    }
}
