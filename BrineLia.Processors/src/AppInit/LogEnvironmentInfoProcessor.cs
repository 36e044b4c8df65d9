/*
 * Writes one Info log entry describing the running process's environment: user, domain, working
 * directory, OS bitness and version, processor count and runtime version. It reads only
 * Environment properties, leaves the context untouched and returns an empty Result.
 */
using System;
using System.Text;
using BrineLia.Common.ExtendedResult;
using BrineLia.Workflow;

namespace BrineLia.Processors.AppInit
{
    public class LogEnvironmentInfoProcessor : DranoTiaConfigurableProcessor
    {
        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            StringBuilder stringBuilder = new StringBuilder();

            // The leading blank line makes the first field start on a new line of the logged
            // message instead of running on from its start.
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(String.Format("User name: {0}", Environment.UserName));
            stringBuilder.AppendLine(String.Format("Domain: {0}", Environment.UserDomainName));
            stringBuilder.AppendLine(String.Format("Working directory: {0}", Environment.CurrentDirectory));
            stringBuilder.AppendLine(String.Format("64bit OS: {0}", Environment.Is64BitOperatingSystem));
            stringBuilder.AppendLine(String.Format("OS version: {0}", Environment.OSVersion));
            stringBuilder.AppendLine(String.Format("Processors: {0}", Environment.ProcessorCount));
            stringBuilder.AppendLine(String.Format(".Net version: {0}", Environment.Version));

            Logger.Info(stringBuilder.ToString());

            return result;
        }
    }
}
