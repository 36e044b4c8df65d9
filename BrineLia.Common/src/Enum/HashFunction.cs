/*
 * Hash algorithm choice; an unset value defaults to Md5.
 */
namespace BrineLia.Common.Enum
{
    public enum HashFunction
    {
        Md5,
        Sha1
    }
}
