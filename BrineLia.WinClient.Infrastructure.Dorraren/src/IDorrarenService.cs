/*
 * Service contract that the AutoFac module binds to DorrarenService.
 */
namespace BrineLia.WinClient.Infrastructure.Dorraren
{
    public interface IDorrarenService
    {
        void StartServiceThread();
    }
}
