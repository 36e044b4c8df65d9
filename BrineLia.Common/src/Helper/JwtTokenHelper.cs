/*
 * Handles two token styles. HS256 tokens use a shared secret through the JWT library, and
 * ES256-signed JWS messages go through Jose, with the signer's public key and id carried in the
 * header. Sign produces the flattened protected/payload/signature dictionary via CompactToJson.
 * Verify turns that dictionary back into compact form with JsonToCompact after checking the
 * embedded key against its id.
 */
using JWT;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Jose;
using System.Security.Cryptography.X509Certificates;
using System.Web.Script.Serialization;

namespace BrineLia.Common.Helper
{
    public static class JwtTokenHelper
    {
        public static string GenerateToken(IDictionary<string, object> tokenParams, string tokenSecret)
        {
            var serializer = new JWT.Serializers.JsonNetSerializer();
            var encoder = new JwtEncoder(new JWT.Algorithms.HMACSHA256Algorithm(), serializer, new JwtBase64UrlEncoder());
            return encoder.Encode(tokenParams, tokenSecret);
        }

        /// <summary>
        /// With verify false the token is only decoded; its signature and claims are not checked.
        /// </summary>
        public static IDictionary<string, object> DecodeToken(string tokenString, string tokenSecret, bool verify)
        {
            var serializer = new JWT.Serializers.JsonNetSerializer();
            var decoder = new JwtDecoder(serializer, new JwtValidator(serializer, new UtcDateTimeProvider()), new JwtBase64UrlEncoder());
            return decoder.DecodeToObject<Dictionary<string, object>>(tokenString, tokenSecret, verify);
        }

        public static string JsonToCompact(IDictionary<string, object> signedJson)
        {
            return string.Format(
                "{0}.{1}.{2}",
                signedJson["protected"],
                signedJson["payload"],
                signedJson["signature"]);
        }

        /// <summary>
        /// Only the first three dot-separated parts are used; fewer than three throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static IDictionary<string, object> CompactToJson(string compact)
        {
            var parts = compact.Split(new char[] { '.' });
            return new Dictionary<string, object>{
                { "protected", parts[0] },
                { "payload", parts[1] },
                { "signature", parts[2] }
            };
        }

        /// <summary>
        /// Checks only that the three keys exist, not their contents.
        /// </summary>
        public static bool IsSigned(IDictionary<string, object> obj)
        {
            return obj.ContainsKey("protected") && obj.ContainsKey("payload") && obj.ContainsKey("signature");
        }

        public static IDictionary<string, object> Sign(string msgType, string signerRole, IDictionary<string,object> payload, EcdsaKey key)
        {
            // kid is the Base58Check id of this key's public part, and jwk carries its x and y so
            // a verifier can rebuild the key.
            var kid = EccHelper.KeyToId(key);
            var pubxy = EccHelper.KeyToXy(key);
            var jwk = new Dictionary<string, object> {
                { "kty", "EC" },
                { "crv", "P-256" },
                { "x", pubxy["x"] },
                { "y", pubxy["y"] },
                { "use", "sig" }
            };

            // signingTime is local time with its UTC offset. nonce is a fresh GUID on every call,
            // so two signatures of the same payload differ.
            var parameters = new Dictionary<string, object> {
                { "typ", msgType },
                { "signingTime", DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz") },
                { "nonce", Guid.NewGuid().ToString() },
                { "kid", kid },
                { "signerRole", signerRole },
                { "jwk", jwk }
            };

            var compact = Jose.JWT.Encode(payload, key.Key, Jose.JwsAlgorithm.ES256, parameters);
            return CompactToJson(compact);
        }

        public static IDictionary<string,object> Verify(IDictionary<string,object> signed)
        {
            var serializer = new JavaScriptSerializer();
            
            var protectedHeader = serializer.Deserialize<Dictionary<string, object>>(
                Encoding.UTF8.GetString(Base64Url.Decode((string)signed["protected"])));

            var jwk = (Dictionary<string, object>)protectedHeader["jwk"];
            if (jwk == null)
            {
                throw new ArgumentException("bad jwk");
            }

            // kty and crv are compared case-insensitively, so "EC" and "ec" both pass.
            if (!"ec".Equals(jwk["kty"].ToString().ToLower()))
            {
                throw new ArgumentException("bad or missing kty");
            }
            if (!"p-256".Equals(jwk["crv"].ToString().ToLower()))
            {
                throw new ArgumentException("bad or missing crv");
            }

            // Recomputing the id from the embedded x and y ties the header's kid to the key used
            // below; a mismatch throws before any signature check.
            var kid = (string)protectedHeader["kid"];
            var pub = EccHelper.ImportEphemeralPublicXy(jwk);
            var checkKid = EccHelper.KeyToId(pub);
            if (!kid.Equals(checkKid))
            {
                throw new ArgumentException("kid and jwk inconsistent");
            }

            // The signature is checked against the public key taken from the header itself.
            var decoded = Jose.JWT.Decode(JsonToCompact(signed), pub.Key);
            var payload = serializer.Deserialize<Dictionary<string, object>>(decoded);

            // "verified" is a constant true; the dictionary also returns the decoded payload and
            // the parsed protected header.
            return new Dictionary<string, object> {
                { "verified", true },
                { "kid", kid },
                { "payload", payload },
                { "protected", protectedHeader }
            };
        }
    }
}
