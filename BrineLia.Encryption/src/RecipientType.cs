/*
 * Tells which kind of secret a recipient's wrapped key expects.
 */
namespace BrineLia.Encryption
{
    public enum RecipientType { Password, Certificate }
}
