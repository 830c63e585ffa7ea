// Stand-in for the simulation model Macro52Model.exe, which can't be had: it reads indump.tmp from
// its working directory and writes, into the output file named there, each driving file's path and
// its number of non-empty lines. A driving file without data is logged to macro_log.txt and ends
// the run with exit code 1, leaving the output file in place.
using System.Collections.Generic;
using System.IO;
using System.Linq;

internal static class Program
{
    private static int Main()
    {
        Dictionary<string, string> setup = File.ReadAllLines("indump.tmp").Where(line => line.Contains("="))
            .ToDictionary(line => line.Substring(0, line.IndexOf('=')), line => line.Substring(line.IndexOf('=') + 1));
        using (StreamWriter output = new StreamWriter(setup["MACROOutputFile"]))
        {
            foreach (string drivingFile in new[] { setup["RainfallFile"], setup["MetFile"] })
            {
                int lines = File.ReadLines(drivingFile).Count(line => line.Trim().Length > 0);
                output.WriteLine(drivingFile + " " + lines);
                if (lines == 0)
                {
                    File.WriteAllText("macro_log.txt", "No data in driving file " + drivingFile + "\r\n");
                    return 1;
                }
            }
        }
        return 0;
    }
}
