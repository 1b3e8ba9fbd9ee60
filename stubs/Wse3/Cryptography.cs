// Stand-in for WSE 3.0's Microsoft.Web.Services3.Security.Cryptography: keys and their formatters.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Microsoft.Web.Services3.Security.Cryptography
{
    public abstract class KeyAlgorithm
    {
        public abstract SignatureFormatter SignatureFormatter { get; }
        public abstract EncryptionFormatter EncryptionFormatter { get; }
        public abstract KeyExchangeFormatter KeyExchangeFormatter { get; }
        public abstract void GenerateKey();
    }

    public abstract class SymmetricKeyAlgorithm : KeyAlgorithm
    {
        public abstract byte[] KeyBytes { get; set; }
        public abstract int KeySize { get; }
        public abstract SymmetricAlgorithm Key { get; set; }
    }

    public abstract class SignatureFormatter
    {
        public abstract string AlgorithmURI { get; }
        public abstract byte[] Sign(Stream data);
        public abstract byte[] Sign(byte[] data);
        public abstract bool Verify(byte[] signature, Stream data);
        public abstract bool Verify(byte[] signature, byte[] data);
    }

    public abstract class KeyedHashSignatureFormatter : SignatureFormatter
    {
        public abstract byte[] Key { get; set; }
    }

    /// <summary>Messages are not encrypted by this stand-in; the type is only handed on.</summary>
    public abstract class EncryptionFormatter { }

    /// <summary>Keys are not exchanged by this stand-in; the type is only handed on.</summary>
    public abstract class KeyExchangeFormatter { }

    /// <summary>The key of an X.509 token: RSA-SHA1 with the certificate's key pair.</summary>
    internal class RSAKeyAlgorithm : KeyAlgorithm
    {
        private readonly X509Certificate2 certificate;

        public RSAKeyAlgorithm(X509Certificate2 certificate) { this.certificate = certificate; }

        public override SignatureFormatter SignatureFormatter { get { return new RSASHA1SignatureFormatter(certificate); } }
        /// <summary>
        /// These two give null here, so this token can neither encrypt a message nor wrap a key,
        /// unlike WSE 3.0, where an X.509 token can also be used to encrypt messages.
        /// </summary>
        public override EncryptionFormatter EncryptionFormatter { get { return null; } }
        public override KeyExchangeFormatter KeyExchangeFormatter { get { return null; } }
        public override void GenerateKey() { throw new NotSupportedException("An X.509 key comes with its certificate"); }
    }

    internal class RSASHA1SignatureFormatter : SignatureFormatter
    {
        private readonly X509Certificate2 certificate;

        public RSASHA1SignatureFormatter(X509Certificate2 certificate) { this.certificate = certificate; }

        public override string AlgorithmURI { get { return "http://www.w3.org/2000/09/xmldsig#rsa-sha1"; } }

        public override byte[] Sign(Stream data) { return Sign(new BinaryReader(data).ReadBytes((int)(data.Length - data.Position))); }

        public override byte[] Sign(byte[] data)
        {
            RSA key = certificate.GetRSAPrivateKey() ?? throw new CryptographicException("The token's certificate has no private key");
            return key.SignData(data, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
        }

        public override bool Verify(byte[] signature, Stream data) { return Verify(signature, new BinaryReader(data).ReadBytes((int)(data.Length - data.Position))); }

        public override bool Verify(byte[] signature, byte[] data)
        {
            return certificate.GetRSAPublicKey().VerifyData(data, signature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
        }
    }
}
