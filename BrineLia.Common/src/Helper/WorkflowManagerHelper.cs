using BrineLia.Common.ExtendedResult;
using System;
using System.IO;
using System.Text;

namespace BrineLia.Common.Helper
{
    public static class WorkflowManagerHelper
    {
        /// <summary>
        /// A WorkflowManager instance has a unique GUID that is retrieved from a config folder, to create that
        /// GUID in case the config file doesn't exist or to read from it if it exists
        /// </summary>
        /// <param name="configPath"></param>
        /// <returns></returns>
        public static IDataResult<string> GetWorkflowManagerId(string configPath)
        {
            var result = new DataResult<string>();

            if (!Directory.Exists(configPath))
            {
                try
                {
                    Directory.CreateDirectory(configPath);
                }
                catch (Exception ex)
                {
                    result.AddViolation(ex, true);
                    return result;
                }
            }

            var fileName = $"WorkflowManagerConfig.txt";
            var fullPath = Path.Combine(configPath, fileName);

            if (File.Exists(fullPath))
            {
                var fileContent = File.ReadAllText(fullPath, Encoding.ASCII);

                if (Guid.TryParse(fileContent, out var id))
                {
                    result.Data = id.ToString();
                }
                else
                {
                    result.AddViolation("The workflow manager id in " + fullPath + " is not a GUID", true);
                }
            }
            else
            {
                var id = Guid.NewGuid().ToString();
                File.WriteAllText(fullPath, id, Encoding.ASCII);

                result.Data = id;
            }

            return result;
        }
    }
}
