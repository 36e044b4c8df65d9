/*
 * Collects the running assembly version and three configured persist directories into the app
 * params. It checks them for version compatibility, then configures ApplicationSettings: one
 * instance per user, a workflow event registered for application start, and developer mode when
 * asked for. Finally it starts the client with the IoC container and these settings.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrineLia.Common.Configuration;
using BrineLia.Common.Helper;
using BrineLia.WinClient.WinCore;
using BrineLia.WinClient.WinCore.AppSettings;
using BrineLia.Workflow.WorkflowManager;
using Minolin.DranoTia.WinClient.Configuration;
using Minolin.DranoTia.WinClient.IoC;

namespace Minolin.DranoTia.WinClient
{
    public static class Program
    {
        /// <summary>
        /// Starts the client: -dev opens the developer mode window beside the tray.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // The workflow files are read relative to the current directory.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // The running version is used both as CurrentVersion and as LastUsedVersion.
            var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            var appParams = new DranoTiaWinAppParams
            {
                CurrentVersion = version,
                LastUsedVersion = version,
                ConfigPersistDir = DranoTiaConfigurationManager.GetParamValueSystemVariablePath(ConfigurationKeys.ClientConfigPersistPath),
                EntityPersistDir = DranoTiaConfigurationManager.GetParamValueSystemVariablePath(ConfigurationKeys.WfEntityPersistPath),
                TimeoutPersistDir = DranoTiaConfigurationManager.GetParamValueSystemVariablePath(ConfigurationKeys.TimeOutQueuePersistPath)
            };
            // Runs before any settings are built, on the params just filled.
            DranoTiaWinApplication.CheckAppVersionCompatibility(appParams);

            var settings = new ApplicationSettings("DranoTia WinClient", new Guid("5d0c3a52-8e1f-4b7a-9c61-2f4e8b0d7a13")) { AppParams = appParams };
            settings.SetSingleInstancePerUser();
            settings.RegisterOnApplicationStartingWorkflow(new WorkflowEvent
            {
                Params = new WorkflowEventParams("ApplicationStarting", "Init", true, "IxnezoWinClient:ApplicationStarting", "Start")
            });
            // Only a parsed switch exactly equal to -dev matters; every other argument is ignored
            // here.
            if (AppParamsParseHelper.ParseArgs(args).Any(p => p.Switch == "-dev"))
            {
                settings.RunInDeveloperMode();
            }

            // Called last, so every registration above is in the settings before the application
            // starts.
            DranoTiaWinApplication.Start(IoCContainer.Container, settings);
        }
    }
}
