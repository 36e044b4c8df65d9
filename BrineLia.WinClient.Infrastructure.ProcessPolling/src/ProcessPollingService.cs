using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using BrineLia.Common.Extensions;
using log4net;

namespace BrineLia.WinClient.Infrastructure.ProcessPolling
{
    /// <summary>
    /// Polls the running processes and hands each newly visible token that the filter matches to
    /// the token handler once. The filter is matched against each process's main window title; on
    /// Unix (Mono reports no titles there) against its command line.
    /// </summary>
    public class ProcessPollingService : IProcessPollingService
    {
        private readonly ITokenHandler _tokenHandler;
        private readonly string _filter;
        private readonly int _pollingInterval;
        private readonly ILog _logger;
        private readonly HashSet<string> _seenTokens = new HashSet<string>();
        private Regex _regex;
        private Thread _serviceThread;

        public ProcessPollingService(ITokenHandler tokenHandler, string filter, int pollingInterval)
        {
            _logger = LogManager.GetLogger(GetType());
            _tokenHandler = tokenHandler;
            _filter = filter;
            _pollingInterval = pollingInterval;
        }

        public void StartServiceThread()
        {
            if (_serviceThread != null)
            {
                return;
            }

            // Compiled here rather than in the constructor, which also runs when offline.
            _regex = new Regex(_filter, RegexOptions.Compiled);
            _serviceThread = new Thread(Main) { IsBackground = true };
            _serviceThread.Start();
            _logger.Debug("Process polling service started.");
        }

        private void Main()
        {
            while (true)
            {
                try
                {
                    Poll();
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.ToStringDebug());
                }

                Thread.Sleep(_pollingInterval);
            }
        }

        private void Poll()
        {
            var tokens = new HashSet<string>();
            foreach (var process in Process.GetProcesses())
            {
                using (process)
                {
                    var match = _regex.Match(GetText(process));
                    if (match.Success)
                    {
                        tokens.Add(GetToken(match));
                    }
                }
            }

            // Tokens no longer visible are forgotten, so they are handed over again if they return.
            _seenTokens.IntersectWith(tokens);

            foreach (var token in tokens)
            {
                if (!_seenTokens.Add(token))
                {
                    continue;
                }

                // On an exception or a violation the token is forgotten, so the next poll retries it.
                try
                {
                    var result = _tokenHandler.ProcessToken(token);
                    if (result.HasViolations)
                    {
                        _logger.Error(result.GetViolations());
                        _seenTokens.Remove(token);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex.ToStringDebug());
                    _seenTokens.Remove(token);
                }
            }
        }

        private static string GetText(Process process)
        {
            // A process may exit while it is read; it then counts as not matching.
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    return File.ReadAllText($"/proc/{process.Id}/cmdline").TrimEnd('\0').Replace('\0', ' ');
                }

                return process.MainWindowTitle;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static string GetToken(Match match)
        {
            var token = match.Groups["token"];
            if (token.Success)
            {
                return token.Value;
            }

            return match.Groups.Count > 1 ? match.Groups[1].Value : match.Value;
        }
    }
}
