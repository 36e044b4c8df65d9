/*
 * Tests ProcessPollingService, which polls running processes, matches them against a pattern and
 * hands the captured token group to an ITokenHandler. Each test starts a bash sleep whose process
 * name carries a fresh GUID token, so only that process matches, and kills it at the end.
 * RecordingTokenHandler records calls under a lock because the service calls it from its own
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using BrineLia.Common.ExtendedResult;
using BrineLia.WinClient.Infrastructure.ProcessPolling;
using Xunit;

namespace DranoTia.Tests.Infrastructure
{
    public class ProcessPollingServiceTests
    {
        private class RecordingTokenHandler : ITokenHandler
        {
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// Reply gets the call count including the current call, so n is 1 on the first call.
            /// </summary>
            public Func<int, IResult> Reply = n => new Result();

            public IResult ProcessToken(string token)
            {
                // The lock keeps the add and the count read together, so each call sees its own
                // number.
                lock (Calls)
                {
                    Calls.Add(token);
                    return Reply(Calls.Count);
                }
            }

            public int Count { get { lock (Calls) return Calls.Count; } }
        }

        private static Process StartDummy(string token) =>
            Process.Start(new ProcessStartInfo("bash", $"-c 'exec -a \"DranoTiaTest token={token}\" sleep 30'") { UseShellExecute = false });

        private static void Stop(Process process)
        {
            process.Kill();
            process.WaitForExit();
        }

        private static RecordingTokenHandler StartService(string token)
        {
            var handler = new RecordingTokenHandler();
            // The service passes on the named group token, and the GUID in the pattern keeps other
            // processes from matching.
            new ProcessPollingService(handler, $"DranoTiaTest token=(?<token>{token})", 100).StartServiceThread();
            return handler;
        }

        [Fact]
        public void HandsANewTokenOnceAndAgainAfterItReappears()
        {
            var token = Guid.NewGuid().ToString("N");
            var handler = StartService(token);
            var process = StartDummy(token);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => handler.Count == 1, 10000));
                // The process keeps running for 500 ms more without a second call, so a token that
                // is still present is handed only once.
                Thread.Sleep(500);
                Assert.Equal(new[] { token }, handler.Calls);

                // After the process is gone and started again, the same token counts as new and is
                // handed a second time.
                Stop(process);
                Thread.Sleep(500);
                process = StartDummy(token);
                Assert.True(SpinWait.SpinUntil(() => handler.Count == 2, 10000));
            }
            finally
            {
                Stop(process);
            }
        }

        [Fact]
        public void RetriesATokenAfterAnExceptionOrAViolation()
        {
            var token = Guid.NewGuid().ToString("N");
            var handler = StartService(token);
            // The first call throws, the second returns a violation, and the third succeeds. A
            // count of 3 with no fourth call shows the service retries after both kinds of failure
            // and stops after success.
            handler.Reply = n =>
            {
                if (n == 1) throw new InvalidOperationException("first call fails");
                var result = new Result();
                if (n == 2) result.AddViolation("second call is refused", false);
                return result;
            };
            var process = StartDummy(token);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => handler.Count == 3, 10000));
                Thread.Sleep(500);
                Assert.Equal(3, handler.Count);
            }
            finally
            {
                Stop(process);
            }
        }
    }
}
