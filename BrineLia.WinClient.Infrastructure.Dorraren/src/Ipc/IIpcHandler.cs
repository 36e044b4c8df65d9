/*
 * Abstracts the shared-memory exchange: wait for input, read, write reply, signal output.
 */
namespace BrineLia.WinClient.Infrastructure.Dorraren.Ipc
{
    public interface IIpcHandler
    {
        bool WaitInputReady();
        bool SetOutputReady();
        byte[] ReadFromInputFile();
        void WriteToOutputFile(byte[] outputData);
    }
}
