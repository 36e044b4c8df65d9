/*
 * Removes a splash-screen message through the static SplashScreen class by its configured Id, the
 * counterpart of DisplaySplashScreenMessageProcessor, and always returns an empty result.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.SplashScreen;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;

namespace BrineLia.Processors.SplashScreen
{
    public class HideSplashScreenMessageProcessor : DranoTiaConfigurableProcessor
    {
        [ConfigAttribute("Id", true)]
        public string Id { get; set; }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            BrineLia.Common.SplashScreen.SplashScreen.HideMessage(Id);

            return result;
        }
    }
}
