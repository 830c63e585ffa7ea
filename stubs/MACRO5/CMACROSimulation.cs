// Stand-in for the MACRO5 library's CMACROSimulation, which no registry serves: only the members
// that EXEPARFILE calls. A parameter file and the model input file hold one Name=Value a line.
using System.Collections.Generic;
using System.IO;

namespace MACRO5
{
    public class CMACROSetup
    {
        public string RainfallFile;
        public string MetFile;
        public string MACROOutputFile;
    }

    public class CMACROSimulation
    {
        public CMACROSetup Setup = new CMACROSetup();

        public CMACROSimulation(object parent)
        {
        }

        /// <summary>
        /// Throws when the file can't be read or lacks one of the three setup entries.
        /// </summary>
        public void LoadFromParameterFile(string file)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(file))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                {
                    values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
            Setup.RainfallFile = Entry(values, "RainfallFile", file);
            Setup.MetFile = Entry(values, "MetFile", file);
            Setup.MACROOutputFile = Entry(values, "MACROOutputFile", file);
        }

        public void WriteIndump(ref string file)
        {
            File.WriteAllText(file, "RainfallFile=" + Setup.RainfallFile + "\r\nMetFile=" + Setup.MetFile + "\r\nMACROOutputFile=" + Setup.MACROOutputFile + "\r\n");
        }

        private static string Entry(Dictionary<string, string> values, string name, string file)
        {
            string value;
            if (!values.TryGetValue(name, out value))
            {
                throw new InvalidDataException(name + " is missing in " + file);
            }
            return value;
        }
    }
}
