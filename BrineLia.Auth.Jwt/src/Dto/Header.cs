/*
 * Typed form of a JWS protected header, filled from the decoded header JSON by
 * JsonSigner.VerifyAndConvert.
 */
using System;

namespace BrineLia.Auth.Jwt.Dto
{
    public class Header
    {
        public string Alg { get; set; }
        public string Typ { get; set; }
        public DateTime SigningTime { get; set; }
        public string Nonce { get; set; }
        public string Kid { get; set; }
        public string SignerRole { get; set; }
        public Jwk Jwk { get; set; }
    }
}
