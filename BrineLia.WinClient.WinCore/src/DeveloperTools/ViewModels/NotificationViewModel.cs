/*
 * Display form of a notification, with its tags flattened into one comma-separated string and its
 * data held as a dictionary.
 */
using System.Collections.Generic;

namespace BrineLia.WinClient.WinCore.DeveloperTools.ViewModels
{
    public class NotificationViewModel : BaseViewModel
    {
        public string Name { get; set; }
        public IDictionary<string, object> Data { get; set; }
        public string Tags { get; set; }
    }
}
