/*
 * Base type for the secret a recipient needs; subclasses carry a password or a certificate.
 */
namespace BrineLia.Encryption
{
    public abstract class RecipientSecret { }
}
