/*
 * Builds a pad configuration from the configured log paths, device list and zero-pressure flag,
 * then hands it to the injected signer in one Configure call during the down step. The device list
 * is semicolon-separated and filtered on the way in: when no touch-enabled digitizer is detected,
 * "MsInk" and "WinTab" entries are dropped and the rest keep their order. The returned result gets
 * no violations here.
 */
using BrineLia.Common.ExtendedResult;
using BrineLia.Processors;
using BrineLia.Processors.Attributes;
using BrineLia.Signing.Helper;
using BrineLia.Signing.Wacom;
using BrineLia.Signing.Wacom.Dto;
using BrineLia.Workflow;
using System.Collections.Generic;

namespace BrineLia.WinClient.Processors.AppInit
{
    public class BioPadRemoteConfigureProcessor : DranoTiaConfigurableProcessor
    {
        private readonly IWacomSigner _wacomSigner;

        public BioPadRemoteConfigureProcessor(IWacomSigner wacomSigner)
        {
            _wacomSigner = wacomSigner;
        }

        [ConfigAttribute("SignPadLogPathMain", true)]
        public string SignPadLogPathMain { get; set; }

        [ConfigAttribute("SignPadLogPathRemote", false)]
        public string SignPadLogPathRemote { get; set; }

        [ConfigAttribute("SigningDevices", true)]
        public string SigningDevices { get; set; }
        
        [ConfigAttribute("SendZeroPressure", true)]
        public bool SendZeroPressure { get; set; }

        protected override IResult ProcessDown(Context context)
        {
            var result = new Result();
            
            var wacomConfiguration = new PadConfiguration();
            // The list is created before the loop so each kept entry has somewhere to be added.
            wacomConfiguration.manager = new List<string>();
            wacomConfiguration.logPath_main = SignPadLogPathMain;
            wacomConfiguration.logPath_remote = SignPadLogPathRemote;
            // If SigningDevices is null, the Split call below throws a NullReferenceException.
            var managers = SigningDevices;
            Logger.Debug($"Signing devices application configuration: {managers}");
            // The touch check runs once, so every entry in the loop is judged against the same
            // answer.
            var touchEnabled = SigningDevicesHelper.DigitizerState(SmDigitizer.TOUCH_ENABLED);
            Logger.Debug($"Touch-enabled device detected: {touchEnabled}");
            // Split keeps empty entries, so "MsInk;;Foo" yields three entries, and the empty one
            // is added as a manager.
            foreach (var managerTechnology in managers.Split(';'))
            {
                if (!touchEnabled)
                {
                    // The comparison is exact and case-sensitive. For example, with touch
                    // disabled, "MsInk;Foo" leaves only "Foo", but "msink" would be kept.
                    if (managerTechnology == "MsInk" || managerTechnology == "WinTab")
                    {
                        Logger.Debug($"Technology {managerTechnology} excluded from BioPadRemote managers configuration due to incompatible device");
                        continue;
                    }
                }
                wacomConfiguration.manager.Add(managerTechnology);
            }
            wacomConfiguration.sendZeroPressure = SendZeroPressure;

            _wacomSigner.Configure(wacomConfiguration);

            return result;
        }
    }
}
