namespace BrineLia.WinClient.Infrastructure.ProcessPolling
{
    public interface IProcessPollingService
    {
        void StartServiceThread();
    }
}
