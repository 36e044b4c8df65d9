/*
 * Elliptic-curve public key as it sits in the protected header's jwk entry, with its coordinates.
 */
namespace BrineLia.Auth.Jwt.Dto
{
    public class Jwk
    {
        public string Crv { get; set; }
        public string Kty { get; set; }
        public string X { get; set; }
        public string Y { get; set; }
        public string Use { get; set; }
    }
}
