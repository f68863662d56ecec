using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace IslandDefence.Tests
{
    /// <summary>
    /// Runs the built start program (Play) as a child process on a command script, with its own data
    /// folder and a fixed seed, and keeps what it printed.
    /// </summary>
    public sealed class PlayRun
    {
        public readonly string DataDir;
        public string Output { get; private set; }

        public PlayRun(string dataDir = null)
        {
            DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "id-play-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
        }

        public PlayRun Run(string script, int seed = 1)
        {
            string file = Path.Combine(DataDir, "script.txt");
            File.WriteAllText(file, script);
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Play.dll"));
            info.ArgumentList.Add("--seed");
            info.ArgumentList.Add(seed.ToString());
            info.ArgumentList.Add(file);
            info.Environment["GAME_DATA_DIR"] = DataDir;
            using (Process process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                Output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Output += error.Result;
            }
            return this;
        }

        /// <summary>What the command at the given script line printed, up to the next command.</summary>
        public string After(string command, int occurrence = 1)
        {
            int at = -1;
            for (int i = 0; i < occurrence; i++)
            {
                at = Output.IndexOf("> " + command + "\n", at + 1, StringComparison.Ordinal);
                Assert.True(at >= 0, "no command '" + command + "' in:\n" + Output);
            }
            int start = at + command.Length + 3;
            int end = Output.IndexOf("\n> ", start, StringComparison.Ordinal);
            return end < 0 ? Output.Substring(start) : Output.Substring(start, end - start);
        }

        /// <summary>Fails on any exception, and on any Debug error not listed as expected.</summary>
        public PlayRun AssertClean(params string[] expectedErrors)
        {
            string[] bad = Output.Split('\n')
                .Where(l => l.StartsWith("[Exception]") || l.StartsWith("Unhandled exception")
                    || l.StartsWith("[Error]") && !expectedErrors.Any(l.Contains))
                .ToArray();
            Assert.True(bad.Length == 0, string.Join("\n", bad) + "\n--- output:\n" + Output);
            return this;
        }
    }
}
