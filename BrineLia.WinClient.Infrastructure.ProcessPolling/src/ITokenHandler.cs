using BrineLia.Common.ExtendedResult;

namespace BrineLia.WinClient.Infrastructure.ProcessPolling
{
    /// <summary>
    /// Receives each token that the polling service finds.
    /// </summary>
    public interface ITokenHandler
    {
        IResult ProcessToken(string token);
    }
}
