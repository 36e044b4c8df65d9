namespace BrineLia.Encryption
{
    public class RecipientSecretPassword : RecipientSecret
    {
        public RecipientSecretPassword(char[] password)
        {
            // Stored as is, not copied; later changes to the array change this secret.
            Password = password;
        }

        /// <summary>
        /// Gets of sets the password
        /// </summary>
        public char[] Password { get; set; }
    }
}
