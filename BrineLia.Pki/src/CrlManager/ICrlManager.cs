using System.Security.Cryptography.X509Certificates;
using BrineLia.Common.ExtendedResult;

namespace BrineLia.Pki.CrlManager
{
    public interface ICrlManager
    {
        IResult Start();

        IDataResult<byte[]> GetCrl(X509Certificate2 certificate);
    }
}
