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
            // Returns the same password on every call, so Decrypt can rebuild the secret that
            // Encrypt used.
            return new RecipientSecretPassword("PASSWORD_PLACEHOLDER".ToCharArray()); //hardcoded password
        }
    }
}
