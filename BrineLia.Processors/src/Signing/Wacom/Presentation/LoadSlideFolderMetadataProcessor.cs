/*
 * Lists the slide image files in a folder whose names match a regex, sorts their full paths and
 * stores the list under the entity attribute "slidePaths". PrepareSlideFromFolderProcessor later
 * reads that attribute. The folder path and regex come either from DranoTiaConfigurationManager or
 * from the constructor arguments.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Helper;
using BrineLia.Processors.Attributes;
using BrineLia.Processors.Exceptions;
using BrineLia.Workflow;
using log4net;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BrineLia.Common.Configuration;

namespace BrineLia.Processors.Signing.Wacom.Presentation
{
    public class LoadSlideFolderMetadataProcessor : DranoTiaProcessor
    {
        private readonly string _slidesFolderPath;
        private readonly string _slideFileNameRegex;

        /// <summary>
        /// Reads both settings from the configuration once, at construction.
        /// </summary>
        public LoadSlideFolderMetadataProcessor()
        {
            _slidesFolderPath = DranoTiaConfigurationManager.GetParamValueString("PresentationSlidesFolderPath");
            _slideFileNameRegex = DranoTiaConfigurationManager.GetParamValueString("PresentationSlideNameRegex");
        }

        public LoadSlideFolderMetadataProcessor(string slidesFolderPath, string slideFileNameRegex)
        {
            _slidesFolderPath = slidesFolderPath;
            _slideFileNameRegex = slideFileNameRegex;
        }

        protected override IResult ProcessDown(Context context)
        {
            Result result = new Result();

            // A missing folder becomes a violation, and "slidePaths" is then left untouched.
            if (!Directory.Exists(_slidesFolderPath))
            {
                result.AddViolation(string.Format("Slides directory {0} not found", _slidesFolderPath));
                return result;
            }

            Logger.Info("Provided regex: " + _slideFileNameRegex);

            // The pattern is compiled on every run. An invalid or null pattern makes the Regex
            // constructor throw.
            Regex fileNameRegex = new Regex(_slideFileNameRegex);

            // Only the part after the last backslash is tested, and IsMatch accepts a match
            // anywhere in it unless the pattern is anchored. Sorting is by string, so
            // "slide10.png" comes before "slide2.png".
            var slidePaths = Directory.GetFiles(_slidesFolderPath)
                .Where(path => fileNameRegex.IsMatch(path.Split('\\').Last()))
                .OrderBy(slidePath => slidePath).ToList();

            Logger.Info(string.Format("Slide files matching regex:\n{0}", string.Join(",", slidePaths)));

            // Overwrites any earlier list. An empty List is stored when nothing matches.
            context.WfEntity.EntityAttributes["slidePaths"] = slidePaths;

            return result;
        }
    }
}
