/*
 * Compares developer-tool view models by the HashCode value stored in each.
 */
using System.Collections.Generic;
using BrineLia.WinClient.WinCore.DeveloperTools.ViewModels;

namespace BrineLia.WinClient.WinCore.DeveloperTools.Helpers
{
    public class BaseViewModelComparer : IEqualityComparer<BaseViewModel>
    {

        public bool Equals(BaseViewModel x, BaseViewModel y)
        {
            return x.HashCode == y.HashCode;
        }

        public int GetHashCode(BaseViewModel obj)
        {
            // Every object gets the same hash, so hash-based sets and lookups decide matches
            // through Equals alone.
            return 0;
        }
    }
}
