/*
 * Shows a splash-screen message built from the configured Id and Text through the static
 * SplashScreen class, and always returns an empty result.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.SplashScreen;
using BrineLia.Processors.Attributes;
using BrineLia.Workflow;

namespace BrineLia.Processors.SplashScreen
{
    public class DisplaySplashScreenMessageProcessor : DranoTiaConfigurableProcessor
    {
        [ConfigAttribute("Id", true)] 
        public string Id { get; set; }

        [ConfigAttribute("Text", true)]
        public string Text { get; set; }

        [ConfigAttribute("TimeSpan")]
        public int TimeSpan { get; set; }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();

            // The third SplashMessage argument is passed as null. HideSplashScreenMessageProcessor
            // passes an Id to HideMessage to remove the message again.
            BrineLia.Common.SplashScreen.SplashScreen.ShowMessage(new SplashMessage(Id, Text, null));

            return result;
        }
    }
}
