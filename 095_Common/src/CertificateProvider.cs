/*
 * Builds a new self-signed certificate on each call and returns it as a standard X509Certificate2.
 */
using System;
using Gardalor;
using Gardalor.Security;

    internal class CertificateProvider : IService, CommandModel
    {        
        private const string CSubjectNamePrefix = "macroscop";

        public System.Security.Cryptography.X509Certificates.X509Certificate2 CreateCertificate()
        {
            // The two date arguments run from one UTC day in the past to fifty years ahead.
            var cc = new SelfSignedCertificate(SslCertificate.DefaultCertName,
                "Macroscop",
                DateTime.UtcNow.AddDays(-1), 
                DateTime.UtcNow.AddYears(50),
                CSubjectNamePrefix);

            return cc.ToX509Certificate2();
        }
    }
