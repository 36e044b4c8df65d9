/*
 * Contract for a form that can show a timed tray notification.
 */
using BrineLia.WinClient.WinCore.DeveloperTools;

namespace BrineLia.WinClient.WinCore
{
    public interface IDranoTiaWinForm
    {
        void TrayNotify(int timeout, int iconNum, string tipTitle = "", string tipText = "");
    }
}
