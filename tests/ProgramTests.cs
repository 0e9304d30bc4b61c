/*
 * Runs the built test and Video programs as child processes and checks the exact lines they print.
 * Environment variables read by the MCP2210 library set the connected device count, the ADC
 * answers and the GPIO pin levels. Run gathers stdout and stderr from event callbacks into lists
 * guarded by one lock, and checks a completion predicate every 50 ms. It then kills the process
 * and returns copies of both lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace ProgramTests
{
    public class ProgramTests
    {
        /// <summary>
        /// Starts a built program as a user does, with the stand-in's variables set, and ends it
        /// once its output satisfies done, or after 30 s. Gives back what it printed.
        /// </summary>
        private static (List<string> output, List<string> errors) Run(string program,
            Dictionary<string, string> variables, Func<List<string>, List<string>, bool> done)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, program + ".dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Invariant culture keeps the decimal separator a period, so voltages print as 0.31171
            // whatever the host locale is.
            start.Environment["DOTNET_SYSTEM_GLOBALIZATION_INVARIANT"] = "1";
            foreach (var variable in variables)
            {
                start.Environment[variable.Key] = variable.Value;
            }
            var output = new List<string>();
            var errors = new List<string>();
            var gate = new object();
            using var process = new Process { StartInfo = start };
            // The callbacks run on other threads while the loop below reads the same lists, so
            // every access takes gate.
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (gate) output.Add(e.Data); };
            process.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (gate) errors.Add(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                lock (gate)
                {
                    if (done(output, errors))
                    {
                        break;
                    }
                }
                Thread.Sleep(50);
            }
            // The program is ended whether done held or the 30 s ran out, and true also ends its
            // child processes.
            process.Kill(true);
            process.WaitForExit();
            lock (gate)
            {
                return (output.ToList(), errors.ToList());
            }
        }

        [Fact]
        public void TestPrintsEachVoltageThenTransferError()
        {
            // After the two ADC words are used up, the library's third transfer finds its queue
            // empty and returns -1.
            var (output, _) = Run("test", new Dictionary<string, string> { ["MCP2210_ADC"] = "8FFF,1000" },
                (output, errors) => output.Contains("Error! Not reseved data!"));

            Assert.Equal(new[] { "Module connected! Let's open!", "0.31171", "0.31232", "Error! Not reseved data!" },
                output.Take(4));
        }

        [Fact]
        public void VideoButtonTogglesMeasuringAndIndicator()
        {
            var stopped = Stopwatch.StartNew();
            var (output, errors) = Run("Video", new Dictionary<string, string>
                {
                    ["MCP2210_GPIO"] = "1,0,0,1,1",
                    ["MCP2210_ADC"] = "8FFF,1000,0800,0FFF",
                },
                (output, errors) =>
                {
                    // Outputs start at 0 and are logged only when they change, so 0x00 appears
                    // only after 0x80 has been set and then cleared. Until then the timer keeps
                    // restarting.
                    if (!errors.Contains("MCP2210 GPIO outputs: 0x00"))
                    {
                        stopped.Restart();
                    }
                    // Five more polls, in which a fourth reading would show.
                    return stopped.ElapsedMilliseconds > 500;
                });

            Assert.Equal(new[] { "Module connected! Let's open!", "0.31171", "0.31232", "0.15616" }, output);
            // Exactly two lines means the indicator bit 0x80 was set once and cleared once.
            Assert.Equal(new[] { "MCP2210 GPIO outputs: 0x80", "MCP2210 GPIO outputs: 0x00" }, errors);
        }

        [Theory]
        [InlineData("test")]
        [InlineData("Video")]
        public void NoModulePrintsNotConnected(string program)
        {
            // With zero devices, GetConnectedDevCount returns 0, so the first printed line is
            // enough to check.
            var (output, _) = Run(program, new Dictionary<string, string> { ["MCP2210_DEVICES"] = "0" },
                (output, errors) => output.Count > 0);

            Assert.Equal("Error! Not connected module!", output.FirstOrDefault());
        }
    }
}
