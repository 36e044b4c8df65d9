/*
 * Signs dictionaries as ES256 JWS tokens, with the signer's public key embedded in the protected
 * header, and verifies such tokens using that embedded key. Tokens travel as a dictionary with
 * protected, payload and signature entries. JsonToCompact and CompactToJson convert between that
 * form and the dot-joined compact string that the Jose library reads and writes. Sign encodes to
 * compact form and then splits it. Verify and VerifyAndConvert first decode the header to get the
 * key, check that its kid matches the key, and then rejoin the parts so Jose can check the
 * signature.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using BrineLia.Common.Helper;
using BrineLia.Auth.Jwt.Dto;
using Jose;
using JwsAlgorithm = Jose.JwsAlgorithm;

namespace BrineLia.Auth.Jwt
{
    public static class JsonSigner
    {
        /// <summary>
        /// Joins the three entries with dots, written as they stand, so for a dictionary from
        /// CompactToJson this rebuilds the original string; a missing entry throws
        /// KeyNotFoundException.
        /// </summary>
        public static string JsonToCompact(IDictionary<string, object> signedJson)
        {
            return string.Format("{0}.{1}.{2}",
                signedJson["protected"], signedJson["payload"], signedJson["signature"]);
        }

        public static IDictionary<string, object> CompactToJson(string compact)
        {
            // Example: "a.b.c" gives protected a, payload b and signature c; fewer than three
            // parts throws IndexOutOfRangeException, and any parts after the third are dropped.
            string[] parts = compact.Split('.');
            return new Dictionary<string, object>() { {"protected",parts[0]}, {"payload",parts[1]}, {"signature",parts[2]} };
        }

        /// <summary>
        /// Checks only that the three keys exist, not what they hold; VerifySignature uses this to
        /// tell a nested signed layer from a plain payload.
        /// </summary>
        public static bool IsSigned(IDictionary<string, object> obj)
        {
            return obj.ContainsKey("protected") && obj.ContainsKey("payload") && obj.ContainsKey("signature");
        }

        public static IDictionary<string, object> Sign(
                string msgType
                , string signerRole
                , IDictionary<string, object> payload
                , EcdsaKey key)
        {
            // The kid placed in the header is derived from the key, and the verify methods
            // recompute it from the embedded jwk and require the two to match.
            string kid = EccHelper.KeyToId(key);
            IDictionary<string,object> xy = EccHelper.KeyToXy(key);
            
            // Fixed to EC P-256 so it fits ES256 and passes the kty and crv checks in Verify.
            var jwk = new Dictionary<string, object>()
            {
                { "kty", "EC" },
                { "crv", "P-256" },
                { "x", xy["x"] },
                { "y", xy["y"] },
                { "use", "sig" },
            };

            // signingTime is local time with its UTC offset, and the fresh GUID nonce makes two
            // signatures of the same payload differ.
            var protectedHeader = new Dictionary<string, object>()
            {
                { "typ", msgType },
                { "signingTime", DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz") },
                { "nonce", Guid.NewGuid().ToString() },
                { "kid", kid },
                { "signerRole", signerRole },
                { "jwk", jwk },
            };

            // Jose adds alg to these extra headers; the compact result is split back into
            // dictionary form.
            string compact = Jose.JWT.Encode(payload, key.Key, JwsAlgorithm.ES256, protectedHeader);
            return JsonSigner.CompactToJson(compact);
        }

        public static IDictionary<string, object> Verify(IDictionary<string, object> signed)
        {
            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // The header is read before any signature check because the key that checks the
            // signature is inside it.
            string protectedJson = Encoding.UTF8.GetString(Base64Url.Decode((string)signed["protected"]));
            var protectedSection = serializer.Deserialize<Dictionary<string, object>>(protectedJson);
            var jwk = (Dictionary<string, object>)protectedSection["jwk"];
            // A jwk key absent from the header already throws KeyNotFoundException at the indexer
            // above, so this catches only an explicit JSON null.
            if(jwk == null) throw new ArgumentException("bad jwk");
            if (!"ec".Equals(jwk["kty"].ToString().ToLower())) throw new ArgumentException("bad or missing kty"); // fixed for now
            if (!"p-256".Equals(jwk["crv"].ToString().ToLower())) throw new ArgumentException("bad or missing crv"); // fixed for now
            string kid = (string)protectedSection["kid"];
            
            var embeddedPublicKey = EccHelper.ImportEphemeralPublicXy(jwk);
            string derivedKid = EccHelper.KeyToId(embeddedPublicKey);

            // This binds the kid reported to callers to the key that the signature is checked
            // against.
            if (!kid.Equals(derivedKid)) throw new ArgumentException("kid and jwk inconsistent");

            // now use key only to verify signature
            string compact = JsonSigner.JsonToCompact(signed);
            // Decode checks the ES256 signature against the embedded key and throws if it does not
            // match, so reaching the return means the token verified.
            string payload = Jose.JWT.Decode(compact, embeddedPublicKey.Key);


            return new Dictionary<string, object>()
            {
                {"verified", true},
                {"kid", kid},
                {"payload", serializer.Deserialize<Dictionary<string, object>>(payload)},
                {"protected", protectedSection},
            };
            
        }

        public static Dto.Jwt VerifyAndConvert(IDictionary<string, object> signed)
        {
            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            string protectedJson = Encoding.UTF8.GetString(Base64Url.Decode((string)signed["protected"]));
            var protectedSection = serializer.Deserialize<Dictionary<string, object>>(protectedJson);
            var jwk = (Dictionary<string, object>)protectedSection["jwk"];
            if (jwk == null) throw new ArgumentException("bad jwk");
            if (!"ec".Equals(jwk["kty"].ToString().ToLower())) throw new ArgumentException("bad or missing kty"); // fixed for now
            if (!"p-256".Equals(jwk["crv"].ToString().ToLower())) throw new ArgumentException("bad or missing crv"); // fixed for now
            string kid = (string)protectedSection["kid"];

            var embeddedPublicKey = EccHelper.ImportEphemeralPublicXy(jwk);
            string derivedKid = EccHelper.KeyToId(embeddedPublicKey);

            if (!kid.Equals(derivedKid)) throw new ArgumentException("kid and jwk inconsistent");

            // now use key only to verify signature
            string compact = JsonSigner.JsonToCompact(signed);
            string payload = Jose.JWT.Decode(compact, embeddedPublicKey.Key);


            // The header JSON is deserialized a second time to get the typed view, with the nested
            // jwk object mapped to Jwk.
            return new Dto.Jwt()
            {
                Protected =  serializer.Deserialize<Header>(protectedJson),
                Payload = serializer.Deserialize<Dictionary<string, object>>(payload),
            };

        }
    }
}
