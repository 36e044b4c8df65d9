/*
 * Turns a command-line argument array into an ordered list of switch entries, where each switch is
 * followed by the plain values that come after it, up to the next switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrineLia.Common.Helper
{
    public static class AppParamsParseHelper
    {
        public class AppParam
        {
            public string Switch { get; set; }
            public IList<string> Values { get; set; }
        }

        /// <summary>
        /// Example: {"a","-x","1","2","-y"} gives default[a], -x[1,2], -y[]. A repeated switch
        /// yields a second entry instead of merging, and any argument starting with "-" counts as a
        /// switch.
        /// </summary>
        public static IList<AppParam> ParseArgs(string[] args)
        {
            var result = new List<AppParam>();

            foreach (string arg in args)
            {
                // new switch
                if (arg.StartsWith("-"))
                {
                    result.Add(
                        new AppParam()
                        {
                            Switch = arg,
                            Values = new List<string>()
                        }
                    );
                }
                else // value for current switch
                {
                    // A value joins the most recent entry, which may itself be the "default"
                    // entry.
                    var appParam = result.LastOrDefault();

                    if (appParam != null)
                    {
                        appParam.Values.Add(arg);
                    }
                    else
                    {
                        result.Add(
                            new AppParam()
                            {
                                Switch = "default",
                                Values = new List<string>() { arg }
                            }
                        );
                    }
                }
            }
            return result;
        }
    }
}
