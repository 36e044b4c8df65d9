// Stands in for Windows CNG (CngKey + ECDsaCng), which throws NotImplementedException under Mono:
// a P-256 key on BouncyCastle that jose-jwt takes as an ES256 key (an ECDsa giving R||S signatures).
using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using BigInteger = Org.BouncyCastle.Math.BigInteger;

namespace BrineLia.Common.Helper
{
    public sealed class EcdsaKey : ECDsa
    {
        private static readonly ECDomainParameters Domain = new ECDomainParameters(ECNamedCurveTable.GetByName("P-256"));
        private readonly ECPublicKeyParameters _public;
        private readonly ECPrivateKeyParameters _private;

        /// <summary>A new random key pair.</summary>
        public EcdsaKey()
        {
            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(Domain, new SecureRandom()));
            var pair = generator.GenerateKeyPair();
            _public = (ECPublicKeyParameters)pair.Public;
            _private = (ECPrivateKeyParameters)pair.Private;
            KeySizeValue = 256;
        }

        /// <summary>A key from its coordinates (32 bytes each, big-endian); without d it can only verify.</summary>
        public EcdsaKey(byte[] x, byte[] y, byte[] d = null)
        {
            _public = new ECPublicKeyParameters(Domain.Curve.ValidatePoint(new BigInteger(1, x), new BigInteger(1, y)), Domain);
            _private = d == null ? null : new ECPrivateKeyParameters(new BigInteger(1, d), Domain);
            KeySizeValue = 256;
        }

        /// <summary>The key itself, where CNG code passes ECDsaCng.Key.</summary>
        public EcdsaKey Key => this;

        public byte[] X => _public.Q.AffineXCoord.GetEncoded();
        public byte[] Y => _public.Q.AffineYCoord.GetEncoded();
        public byte[] D => BigIntegers.AsUnsignedByteArray(32, _private.D);

        public override byte[] SignHash(byte[] hash)
        {
            if (_private == null)
            {
                throw new CryptographicException("no private key");
            }
            // Here the nonce comes from the key and the hash, so one hash always gives the same
            // signature. CNG draws a random nonce, so its signatures of one hash differ each time.
            var signer = new ECDsaSigner(new HMacDsaKCalculator(new Sha256Digest()));
            signer.Init(true, _private);
            var rs = signer.GenerateSignature(hash);
            return Arrays.Concatenate(BigIntegers.AsUnsignedByteArray(32, rs[0]), BigIntegers.AsUnsignedByteArray(32, rs[1]));
        }

        public override bool VerifyHash(byte[] hash, byte[] signature)
        {
            if (signature.Length != 64)
            {
                return false;
            }
            var signer = new ECDsaSigner();
            signer.Init(false, _public);
            return signer.VerifySignature(hash, new BigInteger(1, signature, 0, 32), new BigInteger(1, signature, 32, 32));
        }

        protected override byte[] HashData(byte[] data, int offset, int count, HashAlgorithmName hashAlgorithm)
        {
            using (var hash = HashAlgorithm.Create(hashAlgorithm.Name))
            {
                return hash.ComputeHash(data, offset, count);
            }
        }

        protected override byte[] HashData(Stream data, HashAlgorithmName hashAlgorithm)
        {
            using (var hash = HashAlgorithm.Create(hashAlgorithm.Name))
            {
                return hash.ComputeHash(data);
            }
        }
    }
}
