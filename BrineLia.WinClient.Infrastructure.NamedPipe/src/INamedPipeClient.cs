/*
 * Contract for sending a text command and getting its text reply back synchronously.
 */
namespace BrineLia.WinClient.Infrastructure.NamedPipe
{
    public interface INamedPipeClient
    {
        string ProcessCommand(string command);
    }
}
