/*
 * Asynchronous handler that turns a received command string into a reply string.
 */
using System.Threading.Tasks;

namespace BrineLia.WinClient.Infrastructure.NamedPipe
{
    public interface IProcessCommandHandler
    {
        Task<string> ProcessCommand(string command);
    }
}
