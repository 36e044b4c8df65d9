/*
 * A verified token as returned by JsonSigner.VerifyAndConvert: a typed header plus the payload as
 * a dictionary.
 */
using System.Collections.Generic;
using BrineLia.Auth.Jwt.Dto;

namespace BrineLia.Auth.Jwt.Dto
{
    public class Jwt
    {
        public Header Protected { get; set; }
        public IDictionary<string,object> Payload { get; set; }
    }
}
