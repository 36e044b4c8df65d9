/*
 * Generates a new ECDSA key on the down pass and publishes it through two configured properties.
 * The key's identifier from EccHelper.KeyToId goes into EntityKid, and the exported private blob,
 * Base64-encoded, goes into EntityEcdsaKey. Each run replaces both values and returns a result
 * with no violations added.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;
using BrineLia.Common.Helper;
using System;
using System.Security.Cryptography;

namespace BrineLia.Processors.Jwt
{
    /// <summary>
    /// Creates a new ECDSA key for the entity. EntityKid gets its JWK thumbprint, and
    /// EntityEcdsaKey gets the private blob as Base64.
    /// </summary>
    public class GenerateEntityEcdsaKeyProcessor : DranoTiaConfigurableProcessor
    {
        #region Properties

        [ConfigAttribute("EntityEcdsaKey")]
        public string EntityEcdsaKey { get; set; }

        [ConfigAttribute("EntityKid")]
        public string EntityKid { get; set; }

        #endregion

        #region Protected Methods

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            EcdsaKey key = EccHelper.GenerateEphemeralKey();
            string jwkThumbprint = EccHelper.KeyToId(key);
            byte[] keyBytes = EccHelper.ExportPrivateBlob(key);
            string keyBase64 = Convert.ToBase64String(keyBytes);

            // Both outputs come from the same key, so EntityKid identifies the blob in
            // EntityEcdsaKey. They are assigned only after all EccHelper calls return, so an
            // exception leaves the earlier values in place.
            EntityKid = jwkThumbprint;
            EntityEcdsaKey = keyBase64;
            
            return result;
        }
        
        #endregion
    }
}
