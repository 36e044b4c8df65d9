/*
 * Shared developer-tool view model fields: capture time, entity id and comparison hash.
 */
using System;
using System.ComponentModel;

namespace BrineLia.WinClient.WinCore.DeveloperTools.ViewModels
{
    public class BaseViewModel 
    {
        public DateTime Date { get; set; }
        public string EntityId { get; set; }

        /// <summary>
        /// Kept out of PropertyGrid displays.
        /// </summary>
        [Browsable(false)]
        public int HashCode { get; set; }
    }
}
