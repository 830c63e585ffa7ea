/*
 * Runs EXEPARFILE.exe under mono as a separate process against a scratch directory and checks its
 * exit code and the files it leaves behind: the model input indump.tmp, the model output
 * macro.out, and an error log named after the parameter file. The constructor fills a fresh
 * directory with copies of the program, its library and the model, plus a parameter file and two
 * driving files. Dispose deletes that directory. Run starts the process in whatever workingDir
 * holds at call time, so a test may change it first. Each failure case expects exit code 255 and a
 * logged message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace ExecuteMACROParameterfile.Tests
{
    public class ExeParFileTests : IDisposable
    {
        /// <summary>
        /// The rainfall path points into a directory that doesn't exist, while MetFile is relative.
        /// The first test expects both to be rewritten to files beside the program, joined with a
        /// backslash.
        /// </summary>
        private const string Setup = "RainfallFile=/nowhere/rain.txt\nMetFile=met.txt\nMACROOutputFile=macro.out\n";

        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own GUID-named directory and
        /// no files are shared.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "exeparfile-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Not readonly, so a test can move the process's working directory before calling Run.
        /// </summary>
        private string workingDir;

        public ExeParFileTests()
        {
            workingDir = Directory.CreateDirectory(dir).FullName;
            foreach (string file in new[] { "EXEPARFILE.exe", "MACRO5.dll", "Macro52Model.exe" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(dir, file));
            }
            File.WriteAllText(Path.Combine(dir, "run.par"), Setup);
            // The blank line is deliberate: the model counts only non-empty lines, so rain.txt
            // yields 3 and met.txt yields 2.
            File.WriteAllText(Path.Combine(dir, "rain.txt"), "1 0.0\n\n2 4.5\n3 1.2\n");
            File.WriteAllText(Path.Combine(dir, "met.txt"), "1 12.1 5.0\n2 13.0 4.0\n");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private int Run(params string[] args)
        {
            // UseShellExecute must be false for the EnvironmentVariables setting below to reach
            // the process.
            ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(dir, "EXEPARFILE.exe") + " " + string.Join(" ", args)) { WorkingDirectory = workingDir, UseShellExecute = false };
            // MONO_IOMAP=all lets mono accept backslash separators and match file names
            // case-insensitively. The backslash paths and the RUN.PAR case depend on this.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                // Allows at most 60 seconds. ExitCode is only valid once the process has exited.
                Assert.True(process.WaitForExit(60000), "EXEPARFILE.exe did not finish");
                return process.ExitCode;
            }
        }

        private string Read(string file)
        {
            return File.ReadAllText(Path.Combine(dir, file));
        }

        [Fact]
        public void RunUsesTheDrivingFileBesideTheProgramAndStartsTheModel()
        {
            Assert.Equal(0, Run("run.par"));
            string rain = dir + "\\rain.txt";
            Assert.Equal("RainfallFile=" + rain + "\r\nMetFile=" + dir + "\\met.txt\r\nMACROOutputFile=macro.out\r\n", Read("indump.tmp"));
            // Line endings are normalised because the model writes lines with WriteLine.
            Assert.Equal(rain + " 3\n" + dir + "\\met.txt 2\n", Read("macro.out").Replace("\r\n", "\n"));
            Assert.False(File.Exists(Path.Combine(dir, "run.err")));
        }

        [Fact]
        public void ParameterFileIsLoadedFromTheProgramDirectoryWhateverTheWorkingDirectory()
        {
            workingDir = Directory.CreateDirectory(Path.Combine(dir, "elsewhere")).FullName;
            Assert.Equal(0, Run("run.par"));
            Assert.Contains("MetFile=" + dir + "\\met.txt", Read("indump.tmp"));
        }

        [Fact]
        public void WaitOptionStartsTheModelWithoutWaiting()
        {
            Assert.Equal(0, Run("run.par", "/w"));
            string output = Path.Combine(dir, "macro.out");
            // Polls up to 300 times at 100 ms, about 30 seconds in all. With /w, the program
            // returns before the model has finished writing macro.out.
            for (int tries = 0; tries < 300 && !(File.Exists(output) && Read("macro.out").Contains("met.txt 2")); tries++)
            {
                Thread.Sleep(100);
            }
            Assert.Contains("met.txt 2", Read("macro.out"));
            Assert.False(File.Exists(Path.Combine(dir, "run.err")));
        }

        [Theory]
        [InlineData("run.par", "run.err")]
        [InlineData("RUN.PAR", "RUN.err")]
        public void UnknownOptionIsLoggedAndTheRunGoesOn(string parameterFile, string errorFile)
        {
            File.WriteAllText(Path.Combine(dir, parameterFile), Setup);
            Assert.Equal(0, Run(parameterFile, "-fast"));
            // Two spaces separate the program name from the message.
            Assert.Contains("EXEPARFILE.exe  Unknown argument: -fast", Read(errorFile));
            Assert.Equal(Setup, Read(parameterFile));
            Assert.Contains("rain.txt 3", Read("macro.out"));
        }

        [Fact]
        public void MissingArgumentsExitWithMinusOne()
        {
            // An exit code of -1 is seen as 255 because the process exit status is reported modulo
            // 256.
            Assert.Equal(255, Run());
        }

        [Theory]
        [InlineData("model", "EXEPARFILE.exe: Macro52Model.exe is missing")]
        [InlineData("parameter file", "EXEPARFILE.exe: Parameter file missing.")]
        [InlineData("entries", "EXEPARFILE.exe: Failed to load simulation from parameter file")]
        [InlineData("rainfall", "EXEPARFILE.exe Rainfall file not found: /nowhere/rain.txt")]
        [InlineData("met", "EXEPARFILE.exe Met file file not found: /nowhere/met.txt")]
        public void FailedCheckIsLoggedAndExitsWithMinusOne(string missing, string logged)
        {
            switch (missing)
            {
                case "model": File.Delete(Path.Combine(dir, "Macro52Model.exe")); break;
                case "parameter file": File.Delete(Path.Combine(dir, "run.par")); break;
                case "entries": File.WriteAllText(Path.Combine(dir, "run.par"), "RainfallFile=rain.txt\nMetFile=met.txt\n"); break;
                case "rainfall": File.Delete(Path.Combine(dir, "rain.txt")); break;
                // Both the entry and the file change here, so the rainfall check still passes and
                // the met check is the one that fails.
                case "met": File.WriteAllText(Path.Combine(dir, "run.par"), Setup.Replace("met.txt", "/nowhere/met.txt")); File.Delete(Path.Combine(dir, "met.txt")); break;
            }
            Assert.Equal(255, Run("run.par"));
            Assert.Contains(logged, Read("run.err"));
            // The checks fail before the model input file is written.
            Assert.False(File.Exists(Path.Combine(dir, "indump.tmp")));
        }

        [Theory]
        [InlineData("input file", "EXEPARFILE.exe Failed to write MACRO input file")]
        [InlineData("model", "EXEPARFILE.exe Failed to start the simulation")]
        public void FailedModelRunIsLoggedAndExitsWithMinusOne(string failing, string logged)
        {
            if (failing == "input file")
            {
                // A directory named indump.tmp makes writing the input file fail.
                Directory.CreateDirectory(Path.Combine(dir, "indump.tmp"));
            }
            else
            {
                // A text file in place of the model makes starting it fail.
                File.WriteAllText(Path.Combine(dir, "Macro52Model.exe"), "not a program");
            }
            Assert.Equal(255, Run("run.par"));
            Assert.Contains(logged, Read("run.err"));
        }
    }
}
