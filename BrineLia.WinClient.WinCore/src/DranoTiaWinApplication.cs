/*
 * Static start-up host for a WinForms client, holding its shared state in static fields: the
 * Autofac container, the services resolved from it, an AutoResetEvent and an error flag. Before
 * anything else, CheckAppVersionCompatibility can be called on its own: it compares the running
 * version with the one stored in AppConfig.xml and empties the persistence directories when they
 * differ. Start stores the container and resolves the workflow manager, notification service and
 * form. It then hooks the exception handlers and optionally enforces one instance per user. Next
 * it configures logging and runs an optional start-up workflow, blocking until that workflow's
 * callback signals. Finally it enters the message loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Autofac;
using BrineLia.Common.ExtendedResult;
using BrineLia.Common.Extensions;
using BrineLia.Common.Helper;
using BrineLia.Signing.Wacom;
using BrineLia.WinClient.WinCore.AppSettings;
using BrineLia.WinClient.WinCore.DeveloperTools;
using BrineLia.WinClient.WinCore.Resources;
using BrineLia.Workflow.NotificationService;
using BrineLia.Workflow.WorkflowManager;
using log4net;
using log4net.Config;

namespace BrineLia.WinClient.WinCore
{
    public static class DranoTiaWinApplication
    {
        private static ILog _logger = LogManager.GetLogger("DranoTia");
        /// <summary>
        /// Starts unset; HandleEventCallback sets it and AppInitProcedure waits on it, and each
        /// wait resets it automatically.
        /// </summary>
        private static AutoResetEvent _workflowFinishedEvent = new AutoResetEvent(false);
        private static IContainer _iocContainer;

        private static IWorkflowManager _workflowManager;
        private static INotificationService _notificationService;
        private static IWacomUsbServiceHandler _wacomUsbServiceHandler;
        private static IDranoTiaWinForm _dranoTiaWinForm;

        /// <summary>
        /// Set by HandleError and never reset; AppInitProcedure reads it after the start-up
        /// workflow to decide whether to exit.
        /// </summary>
        private static bool _workflowErrorOccurred;
        /// <summary>
        /// Both single-instance handles live in static fields so that the lock or ownership is held
        /// for the whole life of the process.
        /// </summary>
        private static FileStream _instanceLock;
        private static Mutex _instanceMutex;

        /// <summary>
        /// On first run this writes appParams as given, including its own LastUsedVersion, so the
        /// next run compares against that value. On later runs, a stored "1.2" and a current "1.3"
        /// clean both non-blank directories and then rewrite the stored object with LastUsedVersion
        /// set to "1.3", keeping its other stored fields.
        /// </summary>
        public static void CheckAppVersionCompatibility(DranoTiaWinAppParams appParams)
        {
            string fileName = "AppConfig.xml";
            string path = Path.Combine(appParams.ConfigPersistDir, fileName);

            // act for configfile based on version
            XmlSerializer ser = new XmlSerializer(typeof(DranoTiaWinAppParams));
            if (!File.Exists(path))
            {
                // New install -> create config dir + config file
                Directory.CreateDirectory(appParams.ConfigPersistDir);
                using (var fs = File.Create(path))
                {
                    ser.Serialize(fs, appParams);
                }
            }
            else
            {
                DranoTiaWinAppParams deserializedConfig;
                // existing install -> check version diff
                using (var fs = File.OpenRead(path))
                {
                    // XmlSerializer throws InvalidOperationException when the file holds malformed
                    // XML.
                    deserializedConfig = ser.Deserialize(fs) as DranoTiaWinAppParams;
                }

                if (appParams.CurrentVersion != deserializedConfig.LastUsedVersion)
                {
                    // version diff detected -> clear out persist directories (upd incr bc of incompatibility btw different app versions)
                    if (!string.IsNullOrWhiteSpace(appParams.EntityPersistDir))
                    {
                        FileStorageHelper.CleanUpDirectory(appParams.EntityPersistDir);
                    }
                    if (!string.IsNullOrWhiteSpace(appParams.TimeoutPersistDir))
                    {
                        FileStorageHelper.CleanUpDirectory(appParams.TimeoutPersistDir);
                    }

                    // update config
                    deserializedConfig.LastUsedVersion = appParams.CurrentVersion;
                    // File.Create truncates the existing file, so the rewritten config replaces
                    // the old content entirely.
                    using (var fs = File.Create(path))
                    {
                        ser.Serialize(fs, deserializedConfig);
                    }
                }
            }
        }

        /// <summary>
        /// This overload runs the form passed in; the form resolved from the container is still
        /// stored but not shown here.
        /// </summary>
        public static void Start(IContainer container, DranoTiaWinForm dranoTiaWinForm, ApplicationSettings appSettings)
        {
            _iocContainer = container;
            // Must follow the assignment above, because ResolveDependencies reads _iocContainer.
            ResolveDependencies();

            AppInitProcedure(container, appSettings);

            // Blocks until the main form closes.
            Application.Run(dranoTiaWinForm);
        }

        public static void Start(IContainer container, ApplicationSettings appSettings)
        {
            _iocContainer = container;
            ResolveDependencies();

            AppInitProcedure(container, appSettings);

            // Cast throws if the container registers an IDranoTiaWinForm that is not a
            // DranoTiaWinForm.
            Application.Run((DranoTiaWinForm)_dranoTiaWinForm);
        }

        private static void ResolveDependencies()
        {
            _workflowManager = _iocContainer.Resolve<IWorkflowManager>();
            _notificationService = _iocContainer.Resolve<INotificationService>();
            _dranoTiaWinForm = _iocContainer.Resolve<IDranoTiaWinForm>();
        }

        /// <summary>
        /// Shows a message and ends the process with exit code 0 when another instance of the same
        /// user already holds the lock.
        /// </summary>
        public static void CheckSingleInstanceAndShutDown(string applicationName, Guid applicationId)
        {
            if (!IsFirstInstance(applicationName, applicationId))
            {
                MessageBox.Show(Resources.Resources.ApplicationInstanceAlreadyRunning);
                Environment.Exit(0);
            }
        }

        private static void AppInitProcedure(IContainer container, ApplicationSettings appSettings)
        {
            // The handlers are registered first so that exceptions raised during the rest of
            // start-up reach the fatal log.
            Application.ThreadException += ThreadExceptionHandler;
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;

            if (appSettings.SingleInstancePerUser)
            {
                CheckSingleInstanceAndShutDown(appSettings.ApplicationName, appSettings.ApplicationId);
            }

            InitLogging();

            // execute application init state if exists
            if (appSettings.OnApplicationStartingTransition != null)
            {
                StartWorkflow(appSettings.OnApplicationStartingTransition);
                // The wait ends only when HandleEventCallback runs, even if HandleEvent already
                // reported violations. A transition that brings its own callback must therefore
                // lead to the event being set some other way.
                _workflowFinishedEvent.WaitOne();

                // The flag may have been set by a synchronous violation in StartWorkflow or by the
                // callback.
                if (_workflowErrorOccurred)
                {
                    // fatal error occured -> exit application
                    Environment.Exit(0);
                }
            }

            if (appSettings.DeveloperMode)
            {
                // Shown modelessly before the message loop starts, so it opens alongside the main
                // form.
                DeveloperModeForm form = new DeveloperModeForm(container);
                form.Show();
            }
        }

        private static void InitLogging()
        {
            // With no arguments, log4net reads its configuration from the application's config
            // file.
            XmlConfigurator.Configure();
        }

        private static void ThreadExceptionHandler(object sender, ThreadExceptionEventArgs args)
        {
            // Any failure while logging is swallowed so that the handler itself never raises a new
            // exception.
            try
            {
                _logger.Fatal(args.Exception.ToStringDebug());
            }
            catch
            {
            }
        }

        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            try
            {
                _logger.Fatal(args.ExceptionObject);
            }
            catch
            {
            }
        }

        private static bool IsFirstInstance(string applicationName, Guid applicationId)
        {
            // For example, name "App", domain "DOMAIN" and user "user" give
            // "Global\App~DOMAIN~user~{guid}". The Global prefix makes the name visible across
            // sessions, while the user parts keep one lock per user.
            string mutexId = string.Format(CultureInfo.InvariantCulture, "Global\\{0}~{1}~{2}~{3}",
                                           applicationName,
                                           Environment.UserDomainName,
                                           Environment.UserName,
                                           applicationId);

            // Under Mono a named mutex is local to its process: there a lock on a file named after
            // it stands in, held while the process runs.
            if (Type.GetType("Mono.Runtime") != null)
            {
                // Backslashes become underscores so the name is a valid file name in the temp
                // folder. FileShare.ReadWrite lets a second process open the file, so the conflict
                // only surfaces at Lock.
                _instanceLock = new FileStream(Path.Combine(Path.GetTempPath(), mutexId.Replace('\\', '_') + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                try
                {
                    // Locks one byte at offset 0; the lock lasts while the stream is open, and a
                    // second process gets IOException and returns false.
                    _instanceLock.Lock(0, 1);
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
            }

            // The Mutex is kept for the application's life, so the garbage collector never
            // releases its ownership.
            _instanceMutex = new Mutex(true, mutexId);
            // The constructor requests initial ownership. The zero-timeout wait returns at once:
            // true if this thread owns the mutex, and false if another process already holds it.
            return _instanceMutex.WaitOne(TimeSpan.Zero, true);
        }

        private static void StartWorkflow(WorkflowEvent workflowEvent)
        {
            // An existing callback is kept; only a missing one is replaced with
            // HandleEventCallback.
            if (workflowEvent.Callback == null)
            {
                workflowEvent.Callback = HandleEventCallback;
            }

            IResult result = _workflowManager.HandleEvent(workflowEvent);
            if (result.HasViolations)
            {
                // Violations reported synchronously are shown and set the error flag, but they do
                // not signal the finished event.
                HandleError(result);
            }
        }

        private static void HandleEventCallback(IDataResult<IDictionary<string, object>> callbackResult)
        {
            if (callbackResult.HasViolations)
            {
                HandleError(callbackResult);
            }

            // Set even after an error, so the waiting start-up thread wakes and checks the flag.
            _workflowFinishedEvent.Set();
        }

        public static void HandleError(IResult result)
        {
            // The violations are passed on to the string overload for display.
            HandleError(result.GetViolations());
        }

        public static void HandleError(string errorMessage)
        {
            MessageBox.Show(errorMessage,
                Resources.Resources.ApplicationInitiationErrorMessageboxHeader,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);

            // Once set, the flag stays true for the rest of the process.
            _workflowErrorOccurred = true;
        }
    }
}
