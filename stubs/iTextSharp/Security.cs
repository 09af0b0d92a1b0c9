/*
 * Stand-in for the iTextSharp 5 signing classes SignInvoice calls (iTextSharp.text.pdf.security,
 * not served). MakeSignature.SignDetached signs a prepared PDF with a detached CMS signature built
 * by iTextSharp.LGPLv2.Core's PdfPkcs7, with OCSP and time-stamp clients handed on to its own.
 */
extern alias lgpl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509.Extension;
using L = lgpl::iTextSharp.text.pdf;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace iTextSharp.text.pdf.security
{
    public enum CryptoStandard
    {
        /// <summary>
        /// A plain CMS signature, the one the served PdfPkcs7 writes.
        /// </summary>
        CMS
    }

    public interface IOcspClient
    {
        byte[] GetEncoded(X509Certificate checkCert, X509Certificate rootCert, string url);
    }

    public interface ITSAClient
    {
        int GetTokenSizeEstimate();

        byte[] GetTimeStampToken(byte[] imprint);
    }

    /// <summary>
    /// A source of revocation lists. The served PdfPkcs7 embeds none, so SignDetached leaves them
    /// out of the signature.
    /// </summary>
    public interface ICrlClient
    {
    }

    public interface IExternalSignature
    {
        string GetHashAlgorithm();

        string GetEncryptionAlgorithm();

        byte[] Sign(byte[] message);
    }

    /// <summary>
    /// Asks the OCSP responder named in the checked certificate, or at url, for its status.
    /// </summary>
    public class OcspClientBouncyCastle : IOcspClient
    {
        /// <param name="verifier">checks the responder's answer; null checks nothing</param>
        public OcspClientBouncyCastle(object verifier)
        {
        }

        /// <summary>
        /// The verifier passed to the constructor is dropped. iTextSharp 5's client checks the
        /// responder's answer with the verifier it is given, but here no answer is ever checked.
        /// </summary>
        public byte[] GetEncoded(X509Certificate checkCert, X509Certificate rootCert, string url)
        {
            url = url ?? L.PdfPkcs7.GetOcspurl(checkCert);
            if (url == null)
                return null;
            return new L.OcspClientBouncyCastle(checkCert, rootCert, url).GetEncoded();
        }
    }

    public class CrlClientOnline : ICrlClient
    {
        /// <summary>
        /// The chain is ignored and no revocation list is fetched, unlike iTextSharp 5's client,
        /// which reads the distribution points of the chain's certificates.
        /// </summary>
        public CrlClientOnline(ICollection<X509Certificate> chain)
        {
        }
    }

    public class TSAClientBouncyCastle : ITSAClient
    {
        private readonly L.TsaClientBouncyCastle inner;

        public TSAClientBouncyCastle(string url)
        {
            inner = new L.TsaClientBouncyCastle(url);
        }

        public int GetTokenSizeEstimate()
        {
            return inner.GetTokenSizeEstimate();
        }

        public byte[] GetTimeStampToken(byte[] imprint)
        {
            return inner.GetTimeStampToken(null, imprint);
        }
    }

    public static class CertificateUtil
    {
        private const string TsaUrlExtension = "1.2.840.113583.1.1.9.1";

        /// <summary>
        /// The time-stamp server a certificate names in Adobe's extension, or null.
        /// </summary>
        public static string GetTSAURL(X509Certificate certificate)
        {
            var value = certificate.GetExtensionValue(new DerObjectIdentifier(TsaUrlExtension));
            if (value == null)
                return null;
            var sequence = Asn1Sequence.GetInstance(X509ExtensionUtilities.FromExtensionValue(value));
            var name = GeneralName.GetInstance(sequence[1]);
            return name.TagNo == GeneralName.UniformResourceIdentifier ? DerIA5String.GetInstance(name.Name).GetString() : null;
        }
    }

    /// <summary>
    /// Signs with the private key of a certificate from the Windows (here Mono) store.
    /// </summary>
    public class X509Certificate2Signature : IExternalSignature
    {
        private readonly X509Certificate2 certificate;
        private readonly string hashAlgorithm;

        /// <summary>
        /// No private key is checked for here. iTextSharp 5 throws at construction for a
        /// certificate without one, while here a missing key only shows when Sign reads it.
        /// </summary>
        public X509Certificate2Signature(X509Certificate2 certificate, string hashAlgorithm)
        {
            this.certificate = certificate;
            this.hashAlgorithm = hashAlgorithm.Replace("-", "").ToUpperInvariant();
        }

        public string GetHashAlgorithm()
        {
            return hashAlgorithm;
        }

        public string GetEncryptionAlgorithm()
        {
            // Always RSA, whatever the key, whereas iTextSharp 5 answers DSA for a DSA key.
            return "RSA";
        }

        public byte[] Sign(byte[] message)
        {
            var key = (RSA)certificate.PrivateKey;
            return key.SignData(message, new HashAlgorithmName(hashAlgorithm), RSASignaturePadding.Pkcs1);
        }
    }

    public static class MakeSignature
    {
        public static void SignDetached(PdfSignatureAppearance sap, IExternalSignature externalSignature, ICollection<X509Certificate> chain,
            ICollection<ICrlClient> crlList, IOcspClient ocspClient, ITSAClient tsaClient, int estimatedSize, CryptoStandard sigtype)
        {
            var certificates = chain.ToArray();
            var appearance = sap.Inner;
            var dictionary = new L.PdfSignature(L.PdfName.AdobePpklite, L.PdfName.AdbePkcs7Detached)
            {
                Reason = appearance.Reason,
                Location = appearance.Location,
                Contact = appearance.Contact,
                Date = new L.PdfDate(appearance.SignDate)
            };
            appearance.CryptoDictionary = dictionary;
            if (estimatedSize == 0)
            {
                estimatedSize = 8192 + (ocspClient != null ? 4192 : 0) + (tsaClient != null ? tsaClient.GetTokenSizeEstimate() + 4192 : 0);
            }
            var exclusions = new lgpl::System.util.NullValueDictionary<L.PdfName, int>();
            exclusions[L.PdfName.Contents] = estimatedSize * 2 + 2;
            appearance.PreClose(exclusions);

            var digest = DigestUtilities.GetDigest(externalSignature.GetHashAlgorithm());
            var range = appearance.RangeStream;
            var buffer = new byte[8192];
            int read;
            // The served range stream answers -1 at its end.
            while ((read = range.Read(buffer, 0, buffer.Length)) > 0)
            {
                digest.BlockUpdate(buffer, 0, read);
            }
            var hash = DigestUtilities.DoFinal(digest);

            byte[] ocsp = null;
            if (certificates.Length >= 2 && ocspClient != null)
            {
                ocsp = ocspClient.GetEncoded(certificates[0], certificates[1], null);
            }
            var pkcs7 = new L.PdfPkcs7(null, certificates, null, externalSignature.GetHashAlgorithm(), false);
            var attributes = L.PdfPkcs7.GetAuthenticatedAttributeBytes(hash, appearance.SignDate, ocsp);
            pkcs7.SetExternalDigest(externalSignature.Sign(attributes), null, externalSignature.GetEncryptionAlgorithm());
            var encoded = pkcs7.GetEncodedPkcs7(hash, appearance.SignDate, tsaClient == null ? null : new TsaClient(tsaClient), ocsp);
            if (encoded.Length > estimatedSize)
                throw new IOException("Not enough space for the signature");

            var contents = new byte[estimatedSize];
            Array.Copy(encoded, contents, encoded.Length);
            var update = new L.PdfDictionary();
            update.Put(L.PdfName.Contents, new L.PdfString(contents).SetHexWriting(true));
            appearance.Close(update);
        }

        private class TsaClient : L.ITsaClient
        {
            private readonly ITSAClient client;

            public TsaClient(ITSAClient client)
            {
                this.client = client;
            }

            public int GetTokenSizeEstimate()
            {
                return client.GetTokenSizeEstimate();
            }

            public byte[] GetTimeStampToken(L.PdfPkcs7 caller, byte[] imprint)
            {
                return client.GetTimeStampToken(imprint);
            }
        }
    }
}
