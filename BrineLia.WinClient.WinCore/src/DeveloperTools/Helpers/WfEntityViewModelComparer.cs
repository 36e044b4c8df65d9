/*
 * Treats two workflow entity view models as equal only when their stored HashCode values match and
 * their ActualState values are the same.
 */
using System.Collections.Generic;
using BrineLia.WinClient.WinCore.DeveloperTools.ViewModels;

namespace BrineLia.WinClient.WinCore.DeveloperTools.Helpers
{
    internal class WfEntityViewModelComparer : BaseViewModelComparer, IEqualityComparer<WfEntityViewModel>
    {

        public bool Equals(WfEntityViewModel x, WfEntityViewModel y)
        {
            return base.Equals(x, y) && x.ActualState == y.ActualState;
        }

        public int GetHashCode(WfEntityViewModel obj)
        {
            // Reuses the shared constant hash, which stays consistent with this Equals.
            return base.GetHashCode(obj);
        }

    }
}
