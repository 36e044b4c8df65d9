/*
 * Builds the Autofac registrations for the Windows signing client. It merges four workflow
 * definition files into one metadata configuration and reads settings through
 * DranoTiaConfigurationManager. It then binds workflow, timeout, notification, named-pipe,
 * SignalR, process-polling, CRL, PDF and Wacom services to their interfaces. Each setting is read
 * once while Load runs and passed to constructors as a named parameter, so the container keeps
 * those values for its whole life. The workflow metadata is shared: its global subscriptions go to
 * the notification service and the whole configuration goes to the serial workflow manager.
 */
using System.Collections.Generic;
using System.Reflection;
using Autofac;
using Autofac.Core;
using BrineLia.Common.Configuration;
using BrineLia.Common.Helper;
using BrineLia.Pdf.PoDoFoPdfHandler;
using BrineLia.Pdf;
using BrineLia.Pki.CrlManager;
using BrineLia.Processors.AppInit;
using BrineLia.Processors.Authorization;
using BrineLia.Processors.Configuration;
using BrineLia.Processors.Jwt;
using BrineLia.Processors.Notification;
using BrineLia.Processors.Pdf;
using BrineLia.Processors.Signing.Wacom;
using BrineLia.Processors.SplashScreen;
using BrineLia.Processors.Timeout;
using BrineLia.Processors.Workflow;
using BrineLia.Signing.Wacom;
using BrineLia.Storage;
using BrineLia.Workflow;
using BrineLia.Workflow.Builders;
using BrineLia.Workflow.Metadata;
using BrineLia.Workflow.NotificationService;
using BrineLia.Workflow.TimeoutManager;
using BrineLia.Workflow.TransitionFactory;
using BrineLia.Workflow.WfManagerExternalDataProvider;
using BrineLia.Workflow.WorkflowManager;
using BrineLia.WinClient.Infrastructure.NamedPipe;
using BrineLia.WinClient.Infrastructure.ProcessPolling;
using BrineLia.WinClient.Infrastructure.SignalR;
using BrineLia.WinClient.Processors.AppInit;
using BrineLia.WinClient.WinCore;
using BrineLia.Encryption;
using BrineLia.Processors.ErrorHandling;
using Minolin.DranoTia.WinClient.Business.Handlers;
using Minolin.DranoTia.WinClient.Processors.AppInit;
using Minolin.DranoTia.WinClient.Processors.Processors.CaptureSignaturesForServerWf;
using Minolin.DranoTia.WinClient.Processors.Processors.Validation;
using Minolin.DranoTia.WinClient.Processors.Processors;

namespace Minolin.DranoTia.WinClient.IoC
{
    /// <summary>
    /// Autofac module, so its registrations are applied when the module is registered on a
    /// ContainerBuilder, before the container is built.
    /// </summary>
    public class IxnezoDranoTiaWinClientAutofacModule : Autofac.Module
    {
        /// <summary>
        /// Runs once per registration of the module; every configuration lookup below happens here,
        /// not when a service is later resolved.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // The four relative file paths are combined into one configuration object, which is
            // handed both to NotificationService and to WorkflowManagerSerial.
            var chainEngineMetadataConfiguration = new XmlChainEngineMetadataConfigurationBuilder().Build(new List<string>
            {
                @"Workflows\ApplicationStartingWorkflow.config",
                @"Workflows\LegacySignDocumentWorkflow.config",
                @"Workflows\LegacyGetDeviceReadyStateWorkflow.config",
                @"Workflows\CaptureSignaturesForServer.config"
            });

            // Autofac matches a NamedParameter to the constructor parameter with the same name,
            // here "globalSubscriptions", so renaming that constructor parameter would break this
            // binding.
            builder.RegisterType<NotificationService>()
                .As<INotificationService>()
                .WithParameters(new List<Parameter>
                {
                    new NamedParameter("globalSubscriptions", chainEngineMetadataConfiguration.GlobalSubscriptions)

                })
                .SingleInstance();

            // The id is taken from the Data member of the helper's result, using the resolved
            // ClientConfigPersistPath, and is fixed for every later resolution of the workflow
            // manager.
            var workflowManagerId = WorkflowManagerHelper.GetWorkflowManagerId(DranoTiaConfigurationManager.GetParamValueSystemVariablePath("ClientConfigPersistPath")).Data;

            // The app settings collection is extended with three derived values and then handed
            // whole to WfManagerExternalDataProvider as "externalData".
            var externalData = DranoTiaConfigurationManager.GetAllAppSettings();
            // Stored under its own key ending in FullPath, next to the raw SignPadLogPathMain
            // setting already in the collection.
            externalData.Add("SignPadLogPathMainFullPath", DranoTiaConfigurationManager.GetParamValueSystemVariablePath("SignPadLogPathMain"));
            externalData.Add("PdfWorkingDirectoryFullPath", DranoTiaConfigurationManager.GetParamValueSystemVariablePath("PdfWorkingDirectoryPath"));
            // MaxPenThickness is parsed as a float here, so consumers of "MaxPenThicknessFloat"
            // get a number rather than the setting's text.
            externalData.Add("MaxPenThicknessFloat", DranoTiaConfigurationManager.GetParamValueFloat("MaxPenThickness"));

            // Registered as a single shared instance, so all consumers see the same externalData
            // captured at load time.
            builder.RegisterType<WfManagerExternalDataProvider>()
                .As<IWfManagerExternalDataProvider>()
                .WithParameters(new List<Parameter>
                {
                    new NamedParameter("externalData", externalData)
                })
                .SingleInstance();

            // The serial workflow manager gets the id computed above, the merged workflow
            // metadata, and "Failure" as the event used when a step fails; WacomSigner below is
            // given the same "Failure" event name.
            builder.RegisterType<WorkflowManagerSerial>()
                .As<IWorkflowManager>()
                .WithParameters(new List<Parameter>
                {
                    new NamedParameter("workflowManagerId", workflowManagerId),
                    new NamedParameter("workflowConfiguration", chainEngineMetadataConfiguration),
                    new NamedParameter("defaultOnFailureEvent", "Failure")
                })
                .SingleInstance();

            // Each closed generic type is a separate singleton, so WfEntity, string and
            // TimeoutMetadata objects live in three distinct in-memory stores.
            builder.RegisterType<InMemoryObjectPersistenceService<WfEntity>>().As<IObjectPersistenceService<WfEntity>>().SingleInstance();
            builder.RegisterType<InMemoryObjectPersistenceService<string>>().As<IObjectPersistenceService<string>>().SingleInstance();
            builder.RegisterType<InMemoryObjectPersistenceService<TimeoutMetadata>>().As<IObjectPersistenceService<TimeoutMetadata>>().SingleInstance();

            // PropertiesAutowired with AllowCircularDependencies fills the manager's settable
            // properties after construction, which lets it reference services that in turn depend
            // on it.
            builder.RegisterType<TimeoutManager>()
                .As<ITimeoutManager>()
                .SingleInstance()
                .PropertiesAutowired(PropertyWiringOptions.AllowCircularDependencies);

            // No lifetime is set, so Autofac's default applies and each resolution creates a new
            // factory.
            builder.RegisterType<PasswordRecipientFactory>().As<IRecipientFactory>();

            // Also uses the default lifetime, so each resolution builds a new server bound to the
            // configured NamedPipeAddress.
            builder.RegisterType<NamedPipeServer>()
                .As<INamedPipeServer>()
                .WithParameters(new List<Parameter>
                {
                    new NamedParameter("address", DranoTiaConfigurationManager.GetParamValueString("NamedPipeAddress"))
                });


            // The server URL comes from configuration, while the hub name is fixed in code as
            // "DranoTiaServerHub".
            builder.RegisterType<DranoTiaServerHubProxy>()
                .As<IDranoTiaServerHubProxy>()
                .WithParameters(new List<Parameter>
                {
                    new NamedParameter("dranoTiaServerUrl", DranoTiaConfigurationManager.GetParamValueString("DranoTiaServerUrl")),
                    new NamedParameter("dranoTiaServerHubName", "DranoTiaServerHub")
                })
                .SingleInstance();

            // The regex filter and polling interval are read once, here, so later changes to
            // PollingServiceRegexFilter or PollingInterval are not seen until the module loads
            // again.
            builder.RegisterType<ProcessPollingService>()
                .As<IProcessPollingService>()
                .WithParameters(new List<Parameter>
                {
                    new NamedParameter("filter", DranoTiaConfigurationManager.GetParamValueString("PollingServiceRegexFilter")),
                    new NamedParameter("pollingInterval", DranoTiaConfigurationManager.GetParamValueInt("PollingInterval"))
                })
                .SingleInstance();

            // ITokenHandler
            builder.RegisterType<ProcessTokenHandler>()
                .As<ITokenHandler>()
                .SingleInstance();

            // Single shared command handler behind IProcessCommandHandler.
            builder.RegisterType<IxnezoClientCommandHandler>()
                .As<IProcessCommandHandler>()
                .SingleInstance();

            // Named pipe server
            builder.RegisterType<NamedPipeService>()
                .As<INamedPipeContract>()
                .SingleInstance();

            // Five settings are mapped onto constructor parameters by name: a bool enabling
            // caching, an int refresh period in seconds, a system-variable certificate store path
            // and two plain string paths.
            builder.RegisterType<CrlManager>()
                .As<ICrlManager>()
                .WithParameters(new List<Parameter>
                {
                    new NamedParameter("enableCrlCaching", DranoTiaConfigurationManager.GetParamValueBool("EnableCrlCaching")),
                    new NamedParameter("updatePeriod", DranoTiaConfigurationManager.GetParamValueInt("UpdateCrlPeriodSec")),
                    new NamedParameter("certificateStorePath", DranoTiaConfigurationManager.GetParamValueSystemVariablePath("IxnezoCertificateStorePath")),
                    new NamedParameter("crlToCdpMappingFilePath", DranoTiaConfigurationManager.GetParamValueString("CrlToCdpMappingFileDefault")),
                    new NamedParameter("defaultCrlsStorePath", DranoTiaConfigurationManager.GetParamValueString("IxnezoSigningDefaultCrlsFolder"))
                })
                .SingleInstance();

            // Pdf handler
            builder.RegisterType<PoDoFoPdfHandler>()
                .As<IPdfHandler>()
                .WithParameters(new List<Parameter>
                {
                    new NamedParameter("transparentBgPodofoColorRed", DranoTiaConfigurationManager.GetParamValueInt("PodofoTransparentBgColorRed")),
                    new NamedParameter("transparentBgPodofoColorGreen", DranoTiaConfigurationManager.GetParamValueInt("PodofoTransparentBgColorGreen")),
                    new NamedParameter("transparentBgPodofoColorBlue", DranoTiaConfigurationManager.GetParamValueInt("PodofoTransparentBgColorBlue")),
                    new NamedParameter("alphaThreshold", DranoTiaConfigurationManager.GetParamValueInt("PodofoTransparentBgAlphaThreshold"))
                });

            // One transition factory is shared by every consumer of ITransitionFactory.
            builder.RegisterType<AutoFacTransitionFactory>()
                .As<ITransitionFactory>()
                .SingleInstance();

            // Pad handler, signer and sign form are each registered as singletons, so all
            // consumers share one instance of each.
            builder.RegisterType<WacomPadHandler>()
                .As<IWacomPadHandler>()
                .SingleInstance();

            // The trailing comma in the list is legal C#; the single parameter supplies "Failure"
            // as the error workflow event id.
            builder.RegisterType<WacomSigner>()
                .As<IWacomSigner>()
                .WithParameters(new List<Parameter>
                {
                    new NamedParameter("errorWfEventId", "Failure"),
                })
                .SingleInstance();

            // Single sign form instance exposed only through ISignForm.
            builder.RegisterType<WacomSignForm>()
                .As<ISignForm>()
                .SingleInstance();

            // Shared SignalR service instance.
            builder.RegisterType<SignalRService>()
                   .As<ISignalRService>()
                   .SingleInstance();

            // Unlike most settings here, ApplicationCulture is read with the optional getter and a
            // fallback, so a missing entry yields the fallback instead of a required lookup.
            builder.RegisterType<SignalRConnectionHandler>()
                .As<ISignalRConnectionHandler>()
                .WithParameters(new List<Parameter>
                {
                    new NamedParameter("culture", DranoTiaConfigurationManager.GetOptionalParamValueString("ApplicationCulture", "")),
                })
                .SingleInstance();

            var currentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // WithParameter is the single-parameter form of WithParameters and matches the
            // constructor parameter "assemblyVersion".
            builder.RegisterType<DranoTiaWinForm>()
                .As<IDranoTiaWinForm>()
                .WithParameter("assemblyVersion", currentVersion)
                .SingleInstance();

            // App Init processors
            builder.RegisterType(typeof(DisplaySplashScreenMessageProcessor)).AsSelf();
            // Processors are registered by their concrete type with no lifetime call, so they must
            // be resolved by class and each resolution yields a new instance.
            builder.RegisterType(typeof(SetupHelpersProcessor)).AsSelf();
            builder.RegisterType(typeof(HideSplashScreenMessageProcessor)).AsSelf();
            builder.RegisterType(typeof(SetApplicationVersionProcessor)).AsSelf();
            builder.RegisterType(typeof(LogEnvironmentInfoProcessor)).AsSelf();
            builder.RegisterType(typeof(StartSignalRServiceProcessor)).AsSelf();
            builder.RegisterType(typeof(StartProcessPollingServiceProcessor)).AsSelf();
            builder.RegisterType(typeof(BioPadRemoteConfigureProcessor)).AsSelf();
            builder.RegisterType(typeof(SetImageProcessor)).AsSelf();
            builder.RegisterType(typeof(RestartSigningProcessor)).AsSelf();
            builder.RegisterType(typeof(ConfirmSignatureProcessor)).AsSelf();
            builder.RegisterType(typeof(CancelSigningProcessor)).AsSelf();
            builder.RegisterType(typeof(StartSigningProcessor)).AsSelf();
            builder.RegisterType(typeof(WorkflowFinishedProcessor)).AsSelf();
            builder.RegisterType(typeof(TimeoutRegisterProcessor)).AsSelf();
            builder.RegisterType(typeof(TimeoutRemoveProcessor)).AsSelf();
            builder.RegisterType(typeof(GenerateSignaturePictureProcessor)).AsSelf();
            builder.RegisterType(typeof(HandleEventProcessor)).AsSelf();
            builder.RegisterType(typeof(GenerateEntityEcdsaKeyProcessor)).AsSelf();
            builder.RegisterType(typeof(AddAuthorizationRuleProcessor)).AsSelf();
            builder.RegisterType(typeof(ConvertToPdfaProcessor)).AsSelf();
            // ConfigurePathsProcessor receives five configuration key names;
            // ClientConfigPersistPath and PdfWorkingDirectoryPath are also read as system-variable
            // paths earlier in Load.
            builder.RegisterType(typeof(ConfigurePathsProcessor)).WithParameter("configKeys", new List<string>
            {
                "TimeOutQueuePersistPath",
                "WfEntityPersistPath",
                "IxnezoCertificateStorePath",
                "ClientConfigPersistPath",
                "PdfWorkingDirectoryPath"
            }).AsSelf();

            // Wacom
            builder.RegisterType(typeof(PrepareSetImageProcessor)).AsSelf();
            // Registered by concrete type like the other processors, with a fresh instance per
            // resolution.
            builder.RegisterType(typeof(PrepareErrorMessageForNotificationProcessor)).AsSelf();

            // The remaining processors follow the same pattern; the order of these lines does not
            // affect resolution, since Autofac looks each one up by type.
            builder.RegisterType(typeof(InitViolationVisualizationManagerProcessor)).AsSelf();
            builder.RegisterType(typeof(InitLocalizationManagerProcessor)).AsSelf();
            builder.RegisterType(typeof(ServerSyncProcessor)).AsSelf();
            builder.RegisterType(typeof(PrepareLogoForSetImageProcessor)).AsSelf();
            builder.RegisterType(typeof(PrepareSignpadStartSigningInitDataProcessor)).AsSelf();
            builder.RegisterType(typeof(SendConfirmSignatureToServerProcessor)).AsSelf();
            builder.RegisterType(typeof(SendCancelSigningToServerProcessor)).AsSelf();
            builder.RegisterType(typeof(SendExternalFailureToServerProcessor)).AsSelf();
            builder.RegisterType(typeof(NotificationProcessor)).AsSelf();
            builder.RegisterType(typeof(ProcessInitInputProcessor)).AsSelf();
            builder.RegisterType(typeof(SignatureConfirmedProcessor)).AsSelf();
            builder.RegisterType(typeof(StartNamedPipeServerProcessor)).AsSelf();
            builder.RegisterType(typeof(SignFieldSigningControlProcessor)).AsSelf();
            builder.RegisterType(typeof(AddSignatureFieldToPdfProcessor)).AsSelf();
            builder.RegisterType(typeof(SetSignedFieldsCounterProcessor)).AsSelf();
            builder.RegisterType(typeof(GetDeviceReadyStateProcessor)).AsSelf();
            builder.RegisterType(typeof(PrepareCaptureSignatureProcessor)).AsSelf();
            builder.RegisterType(typeof(ViolationsSerializationProcessor)).AsSelf();
            builder.RegisterType(typeof(ProcessInitDataProcessor)).AsSelf();
            builder.RegisterType(typeof(ConstructTimeoutsEventParamsProcessor)).AsSelf();
            builder.RegisterType(typeof(IxnezoInputValidationProcessor)).AsSelf();
            builder.RegisterType(typeof(SignatureEvaluationProcessor)).AsSelf();
            builder.RegisterType(typeof(PrepareSigningInitProcessor)).AsSelf();
            // StartCrlManagerProcessor is resolved separately from ICrlManager; the manager itself
            // stays the single instance configured above.
            builder.RegisterType(typeof(StartCrlManagerProcessor)).AsSelf();
        }
    }
}
