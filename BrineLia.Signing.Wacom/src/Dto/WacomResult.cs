using System;

namespace BrineLia.Signing.Wacom.Dto
{
    /// <summary>
    /// Common reply shape. Check Result before using Text or the data in derived types.
    /// </summary>
    [Serializable]
    public class WacomResult
    {
        /// <summary>
        /// "OK" ("Ok") - if the request is valid 
        /// "Error" ("Error") - if an error occurred while processing the request
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// If result is Ok - returns confirmation text (example: string "state_in_progress")
        /// If result is Error - returns detailed text of error (example: string "Pad is not connected to the computer. Check drivers")
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// reserved
        /// </summary>
        public string ErrCode { get; set; }

        /// <summary>
        /// Original Json
        /// </summary>
        public string OriginalJson { get; set; }
    }
}
