/*
 * Serializable WacomResult that adds one string for the machine's operating system.
 */
using System;

namespace BrineLia.Signing.Wacom.Dto
{
    [Serializable]
    public class MachineInfo : WacomResult
    {
        public string MachineOs { get; set; }
    }
}
