using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Autofac;
using BrineLia.WinClient.Infrastructure.NamedPipe;
using BrineLia.WinClient.WinCore;
using Minolin.DranoTia.WinClient.IoC;

namespace DranoTia.Tests.Client
{
    /// <summary>
    /// Runs the client's own Main in an AppDomain of its own, with the program's App.config and
    /// workflow files and the given settings changed, and talks to it over its pipe.
    /// </summary>
    public sealed class ClientHost : MarshalByRefObject, IDisposable
    {
        private AppDomain _domain;
        private Thread _mainThread;
        private ClientHost _remote;

        public string PipeAddress { get; private set; }
        public string LogFile { get; private set; }

        public static ClientHost Start(IDictionary<string, string> settings = null, params string[] args)
        {
            var port = Loopback.FreePort();
            var host = new ClientHost { PipeAddress = $"net.tcp://127.0.0.1:{port}/DranoTiaPipe" };
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var config = XDocument.Load(Path.Combine(baseDirectory, "Minolin.DranoTia.WinClient.exe.config"));
            var all = new Dictionary<string, string>(settings ?? new Dictionary<string, string>()) { ["NamedPipeAddress"] = host.PipeAddress };
            foreach (var add in config.Descendants("appSettings").Elements("add").Where(a => all.ContainsKey((string)a.Attribute("key"))))
            {
                add.SetAttributeValue("value", all[(string)add.Attribute("key")]);
            }
            // Each client logs to a file of its own.
            host.LogFile = Path.Combine(baseDirectory, "Logs", $"DranoTia-{port}.log");
            config.Descendants("appender").Elements("file").Single().SetAttributeValue("value", host.LogFile);
            var configFile = Path.Combine(Path.GetTempPath(), "dranotia-client-" + Guid.NewGuid().ToString("N") + ".config");
            config.Save(configFile);

            host._domain = AppDomain.CreateDomain("DranoTiaClient" + port, null, new AppDomainSetup { ApplicationBase = baseDirectory, ConfigurationFile = configFile });
            host._remote = (ClientHost)host._domain.CreateInstanceAndUnwrap(typeof(ClientHost).Assembly.FullName, typeof(ClientHost).FullName);
            host._mainThread = new Thread(() => host._remote.RunMain(args)) { IsBackground = true };
            host._mainThread.SetApartmentState(ApartmentState.STA);
            host._logStart = File.Exists(host.LogFile) ? new FileInfo(host.LogFile).Length : 0;
            host._mainThread.Start();
            // The pipe opens during the start workflow.
            host.WaitForLog("EntityId:ApplicationStarting finished");
            return host;
        }

        public void RunMain(string[] args) => Minolin.DranoTia.WinClient.Program.Main(args);

        /// <summary>
        /// An object of the test assembly made inside the client's domain.
        /// </summary>
        public T CreateInClient<T>() where T : MarshalByRefObject => (T)_domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);

        public string Send(string command) => new NamedPipeClient(PipeAddress).ProcessCommand(command);

        private long _logStart;

        /// <summary>
        /// What the client logged since it started.
        /// </summary>
        public string Log()
        {
            if (!File.Exists(LogFile)) return "";
            using (var stream = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Position = Math.Min(_logStart, stream.Length);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        /// <summary>
        /// Waits until the log holds the text, or the client's Main has ended.
        /// </summary>
        public bool WaitForLog(string text, int seconds = 60)
        {
            return SpinWait.SpinUntil(() => Log().Contains(text) || !_mainThread.IsAlive, seconds * 1000) && Log().Contains(text);
        }

        /// <summary>
        /// Exits the client as its tray menu does; true when Main returned.
        /// </summary>
        public bool Exit()
        {
            _remote.ExitInClient();
            return _mainThread.Join(TimeSpan.FromSeconds(30));
        }

        public void ExitInClient()
        {
            var form = (DranoTiaWinForm)IoCContainer.Container.Resolve<IDranoTiaWinForm>();
            form.BeginInvoke((Action)form.ExitApplication);
        }

        /// <summary>
        /// Closes the message boxes the client shows, and gives their texts.
        /// </summary>
        public string[] CloseMessageBoxes() => _remote.CloseMessageBoxesInClient();

        public string[] CloseMessageBoxesInClient()
        {
            var boxes = Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToArray();
            foreach (var box in boxes)
            {
                box.BeginInvoke((Action)box.Close);
            }
            return boxes.Select(b => string.Join(" ", b.Controls.Cast<Control>().Select(c => c.Text).Concat(new[] { b.Text }))).ToArray();
        }

        public override object InitializeLifetimeService() => null;

        public void Dispose()
        {
            if (_mainThread.IsAlive)
            {
                Exit();
            }
        }
    }
}
