/*
 * Serializable settings: two log path strings, a list of manager strings and a sendZeroPressure
 * flag.
 */
using System;
using System.Collections.Generic;

namespace BrineLia.Signing.Wacom.Dto
{
    [Serializable]
    public class PadConfiguration
    {
        public string logPath_main { get; set; }
        public string logPath_remote { get; set; }
        public List<string> manager { get; set; }
        public bool sendZeroPressure { get; set; }        
    }
}
