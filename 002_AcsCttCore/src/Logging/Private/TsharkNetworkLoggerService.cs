/*
 * Records the device's network traffic to a pcap file by running tshark in the background until
 * the caller's token is cancelled. LogNetworkPacketsAsync registers Stop on the token and runs
 * Start on a long-running task. Start locates tshark, runs it with -D to list capture interfaces,
 * then launches a capture filtered on the device's host. Stop ends the process under processLock
 * and cancels the returned task, which never completes any other way. The instance keeps one
 * process field and one list of listed interface lines, so it tracks a single capture at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AcsCtt.Core.Location;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using Telvonex.Core.Threading;
using Telvonex.Onvif;

namespace AcsCtt.Core.Logging.Private
{
    internal class TsharkNetworkLoggerService : INetworkLoggerService
    {
        /// <summary>
        /// Guards tsharkProcess, which Start sets on a background thread while Stop may run at the
        /// same time from the token's callback.
        /// </summary>
        private readonly object processLock = new object();
        private Process tsharkProcess;
        /// <summary>
        /// Filled by HandleTsharkOutputDataReceived from the output-reading thread, and read only
        /// after the -D listing has exited.
        /// </summary>
        private readonly List<string> tsharkOutputLines = new List<string>();

        public Task LogNetworkPacketsAsync(OnvifDevice device, Locations locations, CancellationToken ct)
        {
            Asserter.Requires(ct.CanBeCanceled, "The cancellation token must be cancelable to stop the network logging when finished.");

            // Only Stop ever finishes this task, by cancelling it, so awaiting it ends with a
            // cancellation exception. If tshark is missing, the task still ends only when the
            // token fires.
            TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();

            // If the token is already cancelled, Register runs Stop at once on this thread; with
            // no process set yet, Stop just cancels the task.
            ct.Register(() => Stop(tcs));
            // Start runs in the background; if the token is cancelled before tsharkProcess is set,
            // Start stops the process it has just launched.
            LongRunningTask.Run(() => Start(device, locations, tcs, ct), ct);

            return tcs.Task;
        }

        private void Start(OnvifDevice device, Locations locations, TaskCompletionSource<object> tcs, CancellationToken ct)
        {
            try
            {
                FileInfo tsharkExe = FindTsharkExe();
                string arguments = GetTsharkArguments(device, locations, tsharkExe);

                Log.Info("Starting process {0} with arguments: {1}", tsharkExe.FullName, arguments);

                // UseShellExecute false starts tshark directly rather than through the shell, and
                // CreateNoWindow stops it from opening a console window.
                ProcessStartInfo processStartInfo = new ProcessStartInfo(tsharkExe.FullName, arguments)
                {
                    CreateNoWindow = true,
                    UseShellExecute = false
                };

                lock (processLock)
                {
                    tsharkProcess = Process.Start(processStartInfo);
                }

                if (ct.IsCancellationRequested)
                {
                    Stop(tcs);
                }
            }
            catch (FileNotFoundException)
            {
                // Only a missing tshark is handled here; no capture runs, so no pcap file is
                // written.
                Log.Warn("T-Shark executable not found.");
            }
        }

        /// <summary>
        /// Can run twice, once from the token callback and once from Start. The second call finds
        /// tsharkProcess null, and TrySetCanceled on an already cancelled task does nothing, so
        /// repeating it has no further effect.
        /// </summary>
        private void Stop(TaskCompletionSource<object> tcs)
        {
            lock (processLock)
            {
                if (tsharkProcess != null && !tsharkProcess.HasExited)
                {
                    Log.Info("Closing process {0}", tsharkProcess.ProcessName);
                    // On Linux, a kill (SIGKILL) would leave tshark's dumpcap capturing; SIGTERM ends both.
                    if (Environment.OSVersion.Platform == PlatformID.Unix)
                    {
                        Process.Start("kill", tsharkProcess.Id.ToString(CultureInfo.InvariantCulture)).WaitForExit();
                    }
                    else
                    {
                        tsharkProcess.Kill();
                    }
                    // Waits for tshark itself to exit after the signal, so it has closed the
                    // capture file before the task is cancelled.
                    tsharkProcess.WaitForExit();
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }

                // Clearing the field makes a later Stop skip the process. Disposing releases the
                // handle even when tshark had already exited on its own.
                tsharkProcess?.Dispose();
                tsharkProcess = null;
            }

            tcs.TrySetCanceled();
        }

        /// <summary>
        /// Looks in Program Files first, then Program Files (x86), then on PATH (where Linux has
        /// it). Throws FileNotFoundException if none has it.
        /// </summary>
        private static FileInfo FindTsharkExe()
        {
            FileInfo tsharkExe = FindTsharkExeInDirectoryOrNull(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));

            if (tsharkExe == null)
            {
                tsharkExe = FindTsharkExeInDirectoryOrNull(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
            }

            if (tsharkExe == null)
            {
                tsharkExe = FindTsharkExeOnPathOrNull();
            }

            if (tsharkExe == null)
            {
                throw new FileNotFoundException("TShark.exe could not be found.");
            }

            return tsharkExe;
        }

        private static FileInfo FindTsharkExeOnPathOrNull()
        {
            // A missing PATH counts as empty, and empty entries, such as the one between two
            // adjacent separators, are skipped. Only a file named exactly tshark, with no
            // extension, matches.
            return (Environment.GetEnvironmentVariable("PATH") ?? string.Empty)
                .Split(Path.PathSeparator)
                .Where(directory => directory.Length > 0)
                .Select(directory => new FileInfo(Path.Combine(directory, "tshark")))
                .FirstOrDefault(file => file.Exists);
        }

        private static FileInfo FindTsharkExeInDirectoryOrNull(string directoryPath)
        {
            // Mono has no Program Files folders: it gives "" for them.
            if (!Directory.Exists(directoryPath))
            {
                return null;
            }

            DirectoryInfo wireSharkDirectory = FindWiresharkDirectoryOrNull(directoryPath);

            if (wireSharkDirectory == null)
            {
                return null;
            }

            return wireSharkDirectory.EnumerateFiles("tshark.exe", SearchOption.TopDirectoryOnly).FirstOrDefault();
        }

        private static DirectoryInfo FindWiresharkDirectoryOrNull(string directoryPath)
        {
            DirectoryInfo directory = new DirectoryInfo(directoryPath);
            DirectoryInfo wireSharkDirectory;

            // Accepts the given directory itself when it is named wireshark in any letter case,
            // otherwise the first direct child with that name. For example, C:\Program Files gives
            // C:\Program Files\Wireshark. No deeper levels are searched.
            if (IsWiresharkDirectory(directory))
            {
                wireSharkDirectory = directory;
            }
            else
            {
               wireSharkDirectory = directory.EnumerateDirectories().FirstOrDefault(IsWiresharkDirectory);
            }

            return wireSharkDirectory;
        }

        private static bool IsWiresharkDirectory(DirectoryInfo directory)
        {
            return directory.Name.Equals("wireshark", StringComparison.OrdinalIgnoreCase);
        }

        private string GetTsharkArguments(OnvifDevice device, Locations locations, FileInfo tsharkExe)
        {
            string networkInterfaceArguments = GetNetworkInterfaceArguments(tsharkExe);
            return string.Format(CultureInfo.InvariantCulture, "-f \"host {0}\" -w \"{1}\"{2}", RemoveQuotes(device.Address), locations.NetworkTrafficLogFilePath, networkInterfaceArguments);
        }

        private static string RemoveQuotes(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture).Replace("\"", string.Empty);
        }

        private string GetNetworkInterfaceArguments(FileInfo tsharkExe)
        {
            IEnumerable<string> networkInterfaceNames = GetNetworkInterfaceNames(tsharkExe);

            string networkInterfaceArguments = "";

            // Each interface appends its own option with a leading space. An empty listing adds no
            // -i option, so tshark picks its default interface.
            foreach (string networkInterfaceName in networkInterfaceNames)
            {
                string networkInterfaceArgument = string.Format(CultureInfo.InvariantCulture,
                    " -i \"{0}\"", networkInterfaceName);

                networkInterfaceArguments =
                    networkInterfaceArguments.Insert(networkInterfaceArguments.Length, networkInterfaceArgument);
            }

            return networkInterfaceArguments;
        }

        private IEnumerable<string> GetNetworkInterfaceNames(FileInfo tsharkExe)
        {
            // tshark -D prints one numbered line per capture interface; the output is redirected
            // so the handler can collect it line by line.
            ProcessStartInfo processStartInfo = new ProcessStartInfo(tsharkExe.FullName, "-D")
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };

            using (Process process = new Process
            {
                StartInfo = processStartInfo
            })
            {
                // Lines of an earlier run's listing are dropped, so interfaces are not repeated.
                tsharkOutputLines.Clear();
                process.OutputDataReceived += HandleTsharkOutputDataReceived;
                process.Start();
                process.BeginOutputReadLine();
                // Waits at most 5 seconds, then ends a listing that hangs; the wait without a
                // timeout returns once every line of the output has been received.
                if (!process.WaitForExit(5000))
                {
                    process.Kill();
                }

                process.WaitForExit();
                process.OutputDataReceived -= HandleTsharkOutputDataReceived;
            }

            // Linux lists the pseudo-interface "any", which captures on all interfaces at once;
            // naming each one fails on those that are down or are no network interfaces.
            var networkInterfaceNames = tsharkOutputLines.Select(GetNetworkInterfaceName).ToList();
            return networkInterfaceNames.Contains("any") ? new List<string> { "any" } : networkInterfaceNames;
        }

        private void HandleTsharkOutputDataReceived(object sendingProcess, DataReceivedEventArgs outLine)
        {
            // Skips null, which marks the end of the output stream, and empty lines.
            if (!string.IsNullOrEmpty(outLine.Data))
            {
                tsharkOutputLines.Add(outLine.Data);
            }
        }

        /// <summary>
        /// Takes the text inside the last parentheses, e.g. "1. \Device\NPF_{X} (Ethernet)" gives
        /// "Ethernet"; a line without them (Linux) gives the name after the number, e.g. "2. any".
        /// </summary>
        private static string GetNetworkInterfaceName(string tsharkOutputLine)
        {
            if (!tsharkOutputLine.EndsWith(")", StringComparison.Ordinal))
            {
                // IndexOf finds the first ". " after the list number, and +2 skips the dot and the
                // space, so "1. eth0" gives eth0.
                return tsharkOutputLine.Substring(tsharkOutputLine.IndexOf(". ", StringComparison.Ordinal) + 2);
            }

            // startIndex points just past the last "(" and count stops before the final ")", so
            // only the inner text remains, even when the device path before it contains braces.
            int startIndex = tsharkOutputLine.LastIndexOf("(", StringComparison.Ordinal) + 1;
            int count = tsharkOutputLine.LastIndexOf(")", StringComparison.Ordinal) - startIndex;

            return tsharkOutputLine.Substring(startIndex, count);
        }
    }
}
