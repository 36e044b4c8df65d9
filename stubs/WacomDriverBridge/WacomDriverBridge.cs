// Stand-in for the native Wacom driver bridge, which is a device driver that is not to be had here.
// It simulates an STU-530 signature pad. The pen input is read from a pen file that the tester
// writes (DRANOTIA_PEN_FILE, else pen.txt beside the program; format in README.md, "Stand-ins"),
// replayed on a worker thread and reported through the progress callback.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrineLia.Signing.Wacom
{
    public static class WacomDriverBridge
    {
        public delegate int SigningProgressCallback(string progressJson);

        private const string PenFileVariable = "DRANOTIA_PEN_FILE";
        private const string DefaultPenFile = "pen.txt";
        private const string PadType = "STU-530";
        private const string SerialNumber = "SIM-STU530-0001";
        private const int ScreenWidth = 800;
        private const int ScreenHeight = 480;
        private const int TabletMaxX = 9600;
        private const int TabletMaxY = 6000;
        private const int TabletDpi = 2540;
        private const int MaxPressure = 1023;
        private const int DefaultPressure = 512;
        // The pad reports 200 points a second.
        private const int SampleMilliseconds = 5;

        private static readonly ILog Log = LogManager.GetLogger(typeof(WacomDriverBridge));
        private static readonly object Sync = new object();
        private static readonly List<Sample> Points = new List<Sample>();
        private static readonly Stopwatch Clock = new Stopwatch();
        private static bool _configured;
        private static bool _sendZeroPressure;
        private static SigningProgressCallback _callback;
        // Raised by every start, confirm and cancel; a replay stops as soon as its session is not the current one.
        private static int _session;

        public static string Configure(string json)
        {
            var config = JsonConvert.DeserializeObject<Config>(json);
            lock (Sync)
            {
                _configured = config != null;
                _sendZeroPressure = config != null && config.SendZeroPressure;
            }
            return config != null ? Ok() : NotConfigured();
        }

        public static string GetPadInfo()
        {
            if (!_configured)
            {
                return NotConfigured();
            }
            return Ok(new
            {
                SerialNumber,
                TabletMaxXY = new { X = TabletMaxX, Y = TabletMaxY },
                TabletScreen = new { Width = ScreenWidth, Height = ScreenHeight },
                TabletDpi = new { X = TabletDpi, Y = TabletDpi },
                MaxPressure,
                Type = PadType,
                RenderWnd = false
            });
        }

        public static string GetMachineInfo()
        {
            return Ok(new { MachineOs = Environment.OSVersion.ToString() });
        }

        public static string StartSigning(string json, SigningProgressCallback callback)
        {
            return Start(json, callback, true);
        }

        /// <summary>
        /// A slide shows its image and buttons but inks nothing, so only the taps of the pen file count.
        /// </summary>
        public static string ShowSlide(string json, SigningProgressCallback callback)
        {
            return Start(json, callback, false);
        }

        public static string SetImage(string json)
        {
            try
            {
                var png = Convert.FromBase64String(JsonConvert.DeserializeObject<Layout>(json).Picture);
                if (png.Take(4).SequenceEqual(new byte[] { 0x89, 0x50, 0x4E, 0x47 }))
                {
                    return Ok();
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentNullException)
            {
            }
            return Reply("Error", "The picture is not a PNG image", "err_general");
        }

        public static string PressButton(string json)
        {
            var eventName = (string)JObject.Parse(json).GetValue("Event", StringComparison.OrdinalIgnoreCase);
            int session;
            lock (Sync)
            {
                if (_callback == null)
                {
                    return Reply("Error", "No signing is in progress", "err_general");
                }
                session = _session;
            }
            new Thread(() => Send(session, eventName, new List<Sample>())) { IsBackground = true }.Start();
            return Ok();
        }

        public static string RestartSignature()
        {
            lock (Sync)
            {
                Points.Clear();
            }
            return Ok();
        }

        public static string CancelSignature()
        {
            lock (Sync)
            {
                EndSession();
                Points.Clear();
            }
            return Ok();
        }

        /// <summary>
        /// Ends the signing and returns every point since the start or the last restart.
        /// </summary>
        public static string ConfirmSignature()
        {
            List<Sample> points;
            lock (Sync)
            {
                EndSession();
                points = Points.ToList();
            }
            return Ok(new
            {
                Signature = points,
                padInfo = new
                {
                    maxPressure = MaxPressure.ToString(CultureInfo.InvariantCulture),
                    tabletMaxXY = new { x = TabletMaxX, y = TabletMaxY },
                    tabletScreen = new { width = ScreenWidth, height = ScreenHeight },
                    tabletDPI = new { x = TabletDpi.ToString(CultureInfo.InvariantCulture), y = TabletDpi.ToString(CultureInfo.InvariantCulture) },
                    type = PadType
                }
            });
        }

        private static string Start(string json, SigningProgressCallback callback, bool inking)
        {
            if (!_configured)
            {
                return NotConfigured();
            }
            List<PenStep> steps;
            try
            {
                steps = ReadPenFile();
            }
            catch (FormatException ex)
            {
                return Reply("Error", ex.Message, "err_general");
            }
            var layout = JsonConvert.DeserializeObject<Layout>(json);
            int session;
            lock (Sync)
            {
                EndSession();
                session = _session;
                _callback = callback;
                Points.Clear();
                Clock.Restart();
            }
            // The replay runs on its own thread: the caller gets its answer first, as from a pad.
            new Thread(() => Replay(session, layout, steps, inking)) { IsBackground = true, Name = "Pen file replay" }.Start();
            return Ok();
        }

        private static void EndSession()
        {
            _session++;
            _callback = null;
            Monitor.PulseAll(Sync);
        }

        private static void Replay(int session, Layout layout, List<PenStep> steps, bool inking)
        {
            foreach (var step in steps)
            {
                if (step.Kind == "wait")
                {
                    if (!Wait(session, step.Milliseconds))
                    {
                        return;
                    }
                }
                else if (step.Kind == "tap")
                {
                    var button = layout.Buttons?.FirstOrDefault(b => b.Holds(step.Points[0]));
                    if (button != null)
                    {
                        Send(session, button.Event, new List<Sample>());
                    }
                }
                else if (inking)
                {
                    // With zero pressure the pen touches down and lifts off with a zero-pressure
                    // point; without, an empty point ends the stroke.
                    var points = step.Points.ToList();
                    if (_sendZeroPressure)
                    {
                        points.Insert(0, new[] { points[0][0], points[0][1], 0 });
                    }
                    points.Add(_sendZeroPressure ? new[] { points.Last()[0], points.Last()[1], 0 } : new[] { -1, -1, 0 });
                    var stroke = new List<Sample>();
                    foreach (var point in points)
                    {
                        var sample = Wait(session, SampleMilliseconds) ? Record(session, point) : null;
                        if (sample == null)
                        {
                            return;
                        }
                        stroke.Add(sample);
                    }
                    var outside = layout.PadSignatureField != null && step.Points.Any(p => !layout.PadSignatureField.Holds(p));
                    Send(session, outside ? "outside" : "visualData", stroke);
                }
            }
        }

        /// <summary>
        /// Keeps a point in digitizer units (x·9600/800, y·6000/480) among the signature's points;
        /// null once the session has ended.
        /// </summary>
        private static Sample Record(int session, int[] point)
        {
            lock (Sync)
            {
                if (session != _session)
                {
                    return null;
                }
                var sample = new Sample
                {
                    Index = Points.Count,
                    Pressure = point[2],
                    Time = (int)Clock.ElapsedMilliseconds,
                    X = point[0] < 0 ? -1 : point[0] * TabletMaxX / ScreenWidth,
                    Y = point[1] < 0 ? -1 : point[1] * TabletMaxY / ScreenHeight
                };
                Points.Add(sample);
                return sample;
            }
        }

        /// <summary>
        /// Waits while the session is current; false once it has ended.
        /// </summary>
        private static bool Wait(int session, int milliseconds)
        {
            var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
            lock (Sync)
            {
                while (session == _session)
                {
                    var left = until - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        return true;
                    }
                    Monitor.Wait(Sync, left);
                }
                return false;
            }
        }

        private static void Send(int session, string type, List<Sample> points)
        {
            SigningProgressCallback callback;
            lock (Sync)
            {
                if (session != _session)
                {
                    return;
                }
                callback = _callback;
            }
            try
            {
                callback(Reply("OK", "", "", new { Type = type, Signature = points }));
            }
            catch (Exception ex)
            {
                Log.Error("Signing progress callback failed", ex);
            }
        }

        /// <summary>
        /// Lines: "stroke x,y[,pressure] x,y[,pressure] ...", "tap x,y", "wait milliseconds"; "#" starts a comment.
        /// Coordinates are pad-screen pixels. A missing file means a signer who does nothing.
        /// </summary>
        private static List<PenStep> ReadPenFile()
        {
            var path = Environment.GetEnvironmentVariable(PenFileVariable);
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefaultPenFile);
            }
            var steps = new List<PenStep>();
            if (!File.Exists(path))
            {
                return steps;
            }
            var lines = File.ReadAllLines(path);
            for (var number = 1; number <= lines.Length; number++)
            {
                var words = lines[number - 1].Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                try
                {
                    var step = new PenStep { Kind = words[0] };
                    if (step.Kind == "wait" && words.Length == 2)
                    {
                        step.Milliseconds = int.Parse(words[1], NumberStyles.None, CultureInfo.InvariantCulture);
                    }
                    else if ((step.Kind == "stroke" && words.Length > 1) || (step.Kind == "tap" && words.Length == 2))
                    {
                        step.Points = words.Skip(1).Select(ParsePoint).ToArray();
                    }
                    else
                    {
                        throw new FormatException();
                    }
                    steps.Add(step);
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                    throw new FormatException(string.Format("Pen file {0}, line {1}: cannot read \"{2}\"", path, number, lines[number - 1].Trim()));
                }
            }
            return steps;
        }

        private static int[] ParsePoint(string word)
        {
            var values = word.Split(',').Select(v => int.Parse(v, NumberStyles.None, CultureInfo.InvariantCulture)).ToList();
            if (values.Count == 2)
            {
                values.Add(DefaultPressure);
            }
            if (values.Count != 3 || values[0] >= ScreenWidth || values[1] >= ScreenHeight || values[2] < 1 || values[2] > MaxPressure)
            {
                throw new FormatException();
            }
            return values.ToArray();
        }

        private static string Ok(object data = null)
        {
            return Reply("OK", "", "", data);
        }

        private static string NotConfigured()
        {
            return Reply("Error", "The manager is NOT configured!", "err_not_configured");
        }

        private static string Reply(string result, string text, string errCode, object data = null)
        {
            var reply = JObject.FromObject(new { Result = result, Text = text, ErrCode = errCode });
            if (data != null)
            {
                reply.Merge(JObject.FromObject(data));
            }
            return reply.ToString(Formatting.None);
        }

        private class Config
        {
            public bool SendZeroPressure { get; set; }
        }

        private class Layout
        {
            public string Picture { get; set; }
            public Area PadSignatureField { get; set; }
            public List<Area> Buttons { get; set; }
        }

        private class Area
        {
            public string Event { get; set; }
            public int Left { get; set; }
            public int Top { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }

            public bool Holds(int[] point)
            {
                return point[0] >= Left && point[0] < Left + Width && point[1] >= Top && point[1] < Top + Height;
            }
        }

        private class PenStep
        {
            public string Kind { get; set; }
            public int[][] Points { get; set; }
            public int Milliseconds { get; set; }
        }

        private class Sample
        {
            public int Index { get; set; }
            public int Pressure { get; set; }
            public int Time { get; set; }
            public int X { get; set; }
            public int Y { get; set; }
        }
    }
}
