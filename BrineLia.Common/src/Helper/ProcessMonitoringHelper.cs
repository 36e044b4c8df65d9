/*
 * Takes a one-time snapshot of the current process's memory counters and formats it either as a
 * labelled multi-line report or as a single pipe-separated line.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace BrineLia.Common.Helper
{
    public static class ProcessMonitoringHelper
    {
        /// <summary>
        /// ProcessMemoryStats - Container for Process Memory Stats
        /// </summary>
        public class ProcessMemoryStats
        {
            /// <summary>
            /// Each counter is copied from the Process property of the same name, which reports
            /// bytes.
            /// </summary>
            public long WorkingSet64 { get; set; }
            public long NonpagedSystemMemorySize64 { get; set; }
            public long PagedMemorySize64 { get; set; }
            public long PagedSystemMemorySize64 { get; set; }
            public long PeakPagedMemorySize64 { get; set; }
            public long PeakVirtualMemorySize64 { get; set; }
            public long PrivateMemorySize64 { get; set; }
            public long VirtualMemorySize64 { get; set; }
            /// <summary>
            /// Writes one line per counter, tab-indented under a "Memory usage:" heading, each
            /// ending with a newline.
            /// </summary>
            public string ToStringDebugVerbose()
            {
                StringBuilder resultBuilder = new StringBuilder();

                resultBuilder.AppendLine("Memory usage:");
                // The report order differs from the property order: private memory follows working
                // set, as it does in the concise form.
                resultBuilder.AppendLine($"\tWorking Set: {this.WorkingSet64}");
                resultBuilder.AppendLine($"\tPrivate Memory: {this.PrivateMemorySize64}");
                resultBuilder.AppendLine($"\tNonpaged System Memory: {this.NonpagedSystemMemorySize64}");
                resultBuilder.AppendLine($"\tPaged System Memory: {this.PagedSystemMemorySize64}");
                resultBuilder.AppendLine($"\tPaged Memory: {this.PagedMemorySize64}");
                resultBuilder.AppendLine($"\tPeak Paged Memory: {this.PeakPagedMemorySize64}");
                resultBuilder.AppendLine($"\tVirtual Memory: {this.VirtualMemorySize64}");
                resultBuilder.AppendLine($"\tPeak Virtual Memory: {this.PeakVirtualMemorySize64}");

                return resultBuilder.ToString();
            }
            /// <summary>
            /// The short keys map in order to working set, private, nonpaged system, paged system,
            /// paged, peak paged, virtual and peak virtual memory, e.g. "WS=...|PrM=...".
            /// </summary>
            public string ToStringDebugConcise()
            {
    
                return $"WS={this.WorkingSet64}|PrM={this.PrivateMemorySize64}|NSM={this.NonpagedSystemMemorySize64}|" +
                    $"PSM={this.PagedSystemMemorySize64}|PM={this.PagedMemorySize64}|PPM={this.PeakPagedMemorySize64}|" +
                    $"VM={this.VirtualMemorySize64}|PVM={this.PeakVirtualMemorySize64}";
            }
        }
        /// <summary>
        /// Values are read once, when the method is called, and do not update afterwards; call
        /// again for a fresh reading.
        /// </summary>
        public static ProcessMemoryStats GetCurrentProcessMemoryStats()
        {
            var processMemoryStats = new ProcessMemoryStats();
            // The Process handle is disposed after the copy; the returned object holds plain
            // numbers and needs no disposal.
            using (var proc = Process.GetCurrentProcess())
            {

                processMemoryStats.WorkingSet64 = proc.WorkingSet64;
                processMemoryStats.NonpagedSystemMemorySize64 = proc.NonpagedSystemMemorySize64;
                processMemoryStats.PagedMemorySize64 = proc.PagedMemorySize64;
                processMemoryStats.PagedSystemMemorySize64 = proc.PagedSystemMemorySize64;
                processMemoryStats.PeakPagedMemorySize64 = proc.PeakPagedMemorySize64;
                processMemoryStats.PeakVirtualMemorySize64 = proc.PeakVirtualMemorySize64;
                processMemoryStats.PrivateMemorySize64 = proc.PrivateMemorySize64;
                processMemoryStats.VirtualMemorySize64 = proc.VirtualMemorySize64;
            }


            return processMemoryStats;

        }
    }
}
