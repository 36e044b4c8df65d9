/*
 * Supplies a recipient and the secret that wraps and unwraps that recipient's key.
 */
namespace BrineLia.Encryption
{
    public interface IRecipientFactory
    {
        Recipient CreateRecipient();
        RecipientSecret CreateRecipientSecret();
    }
}
