using BrineLia.Common.Configuration;

namespace BrineLia.Encryption
{
    public class PasswordRecipientFactory : IRecipientFactory
    {
        /// <summary>
        /// Id, username, user type and hint are all empty strings; the Id is whatever
        /// RecipientPassword sets for those arguments.
        /// </summary>
        public Recipient CreateRecipient()
        {
            return new RecipientPassword(string.Empty, string.Empty, string.Empty);
        }

        public RecipientSecret CreateRecipientSecret()
        {
            // Returns the password of the EncryptionPassword setting on every call, so Decrypt can
            // rebuild the secret that Encrypt used.
            return new RecipientSecretPassword(DranoTiaConfigurationManager.GetParamValueString("EncryptionPassword").ToCharArray());
        }
    }
}
