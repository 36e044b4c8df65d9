/*
 * Resolves each configuration key given at construction into a directory path and creates any
 * directory that is missing on disk. All keys are resolved into a list before any directory is
 * checked or created.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrineLia.Common.Configuration;
using BrineLia.Common.ExtendedResult;
using BrineLia.Workflow;

namespace BrineLia.Processors.Configuration
{
    /// <summary>
    /// Checks if paths exist. If not creates it.
    ///     </summary>
    public class ConfigurePathsProcessor : DranoTiaConfigurableProcessor
    {
        private readonly List<string> _configKeys;

        public ConfigurePathsProcessor(List<string> configKeys)
        {
            _configKeys = configKeys;
        }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            var paths = _configKeys.Select(DranoTiaConfigurationManager.GetParamValueSystemVariablePath).ToList();

            foreach (var path in paths)
            {
                if (!Directory.Exists(path))
                {
                    // CreateDirectory also builds any missing parent folders, so a nested path
                    // needs no separate entries for its parents.
                    Directory.CreateDirectory(path);
                }
            }

            return result;
        }
    }
}
