/*
 * Runs a MACRO simulation from a parameter file named on the command line, as a console helper
 * that reports problems only by appending timestamped lines to an error file and returning -1, or
 * 0 on success. Main chains the steps in order: check that Macro52Model.exe and the parameter file
 * exist in the program directory, read the switches, load the parameter file into a
 * CMACROSimulation, resolve the rainfall and met file paths, write indump.tmp and launch the model
 * with a hidden window. After the launch, the output file and macro_log.txt are deleted when both
 * exist. A failed step skips the steps after it, but macro.sta in the program directory is removed
 * on every path before exit.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using MACRO5;
using System;
using System.IO;
using System.Linq;

namespace ExecuteMACROParameterfile
{
    internal static class MainExecuteMACROParameterFile
    {
        [STAThread]
        public static int Main(string[] cmdArgs)
        {
            // Exit code: it stays 0 unless a step fails, and every failure branch sets it to -1.
            int result = 0;
            // The files this helper checks, writes or deletes are looked up in this directory, the
            // folder of the executable, not in the working directory.
            string path = global::ExecuteMACROParameterfile.My.MyProject.Application.Info.DirectoryPath;
            // Stays empty until an argument is present; each log call below appends a line to this
            // path with a date and time prefix.
            string errfilename = "";
            // True means the model run is awaited; only a /W switch turns it off.
            bool b_wait = true;
            if (cmdArgs.Length > 0)
            {
                // The error file name is built from the first argument by replacing every "par"
                // with "err", in any part of the name and in any case, so "run.PAR" gives
                // "run.err". The error file always sits in the program directory.
                errfilename = global::ExecuteMACROParameterfile.My.MyProject.Application.Info.DirectoryPath + "\\" + Strings.Replace(cmdArgs[0], "par", "err", 1, -1, CompareMethod.Text);
                // The checks short-circuit: a false from any of them sets result to -1 and skips
                // every later step except the macro.sta cleanup at the end.
                if (!CheckFiles(path, ref errfilename, cmdArgs))
                {
                    result = -1;
                }
                else if (!SetInputArguments(ref cmdArgs, ref b_wait, errfilename))
                {
                    result = -1;
                }
                else
                {
                    // Constructed with null and filled only by the load step that follows; the
                    // later steps read its Setup for the driving data and output file paths.
                    CMACROSimulation m_sim = new CMACROSimulation(null);
                    if (!LoadFromParameterFile(ref m_sim, path + "\\" + cmdArgs[0], errfilename))
                    {
                        result = -1;
                    }
                    else if (!CheckForDrivingData(ref m_sim, errfilename))
                    {
                        result = -1;
                    }
                    else
                    {
                        // The input file write and the model launch sit in separate try blocks so
                        // each failure gets its own message; after a failed write, the launch is
                        // skipped by the result check.
                        try
                        {
                            string indumpFile = path + "\\indump.tmp";
                            // Failure to write the input file is logged, the model is not started
                            // and the exit code is -1.
                            m_sim.WriteIndump(ref indumpFile);
                        }
                        catch (Exception ex)
                        {
                            // SetProjectError and ClearProjectError keep the Visual Basic Err
                            // object in step with the catch; the real handling is the log write
                            // and the result change between them.
                            ProjectData.SetProjectError(ex);
                            global::ExecuteMACROParameterfile.My.MyProject.Computer.FileSystem.WriteAllText(errfilename, Conversions.ToString(DateAndTime.Now) + " EXEPARFILE.exe Failed to write MACRO input file: " + ex.Message + "\r\n", true);
                            result = -1;
                            ProjectData.ClearProjectError();
                        }
                        try
                        {
                            if (result == 0)
                            {
                                // With b_wait true and a timeout of -1, Shell blocks until the
                                // model exits; with /W it returns at once, so the cleanup below
                                // runs straight after the launch.
                                Interaction.Shell(global::ExecuteMACROParameterfile.My.MyProject.Application.Info.DirectoryPath + "\\Macro52Model.exe", AppWinStyle.Hide, b_wait, -1);
                            }
                        }
                        catch (Exception ex)
                        {
                            ProjectData.SetProjectError(ex);
                            global::ExecuteMACROParameterfile.My.MyProject.Computer.FileSystem.WriteAllText(errfilename, Conversions.ToString(DateAndTime.Now) + " EXEPARFILE.exe Failed to start the simulation: " + ex.Message + "\r\n", true);
                            result = -1;
                            ProjectData.ClearProjectError();
                        }
                        // This cleanup also runs when the write or launch failed; its own failure
                        // is logged but does not change the exit code.
                        try
                        {
                            // Both files must exist for either to be deleted: if only one is
                            // present, both are left in place.
                            if (global::ExecuteMACROParameterfile.My.MyProject.Computer.FileSystem.FileExists(global::ExecuteMACROParameterfile.My.MyProject.Application.Info.DirectoryPath + "\\macro_log.txt") && global::ExecuteMACROParameterfile.My.MyProject.Computer.FileSystem.FileExists(m_sim.Setup.MACROOutputFile))
                            {
                                global::ExecuteMACROParameterfile.My.MyProject.Computer.FileSystem.DeleteFile(m_sim.Setup.MACROOutputFile, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.DeletePermanently);
                                global::ExecuteMACROParameterfile.My.MyProject.Computer.FileSystem.DeleteFile(global::ExecuteMACROParameterfile.My.MyProject.Application.Info.DirectoryPath + "\\macro_log.txt", Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.DeletePermanently);
                            }
                        }
                        catch (Exception ex)
                        {
                            ProjectData.SetProjectError(ex);
                            global::ExecuteMACROParameterfile.My.MyProject.Computer.FileSystem.WriteAllText(errfilename, Conversions.ToString(DateAndTime.Now) + " EXEPARFILE.exe An error occured: " + ex.Message + "\r\n", true);
                            ProjectData.ClearProjectError();
                        }
                    }
                }
            }
            else
            {
                // Here errfilename is still empty, so this write has no usable target; its error
                // is ignored, so the helper still removes macro.sta and exits with -1.
                try
                {
                    global::ExecuteMACROParameterfile.My.MyProject.Computer.FileSystem.WriteAllText(errfilename, Conversions.ToString(DateAndTime.Now) + " EXEPARFILE.exe: Arguments missing\r\n", true);
                }
                catch (Exception projectError)
                {
                    ProjectData.SetProjectError(projectError);
                    ProjectData.ClearProjectError();
                }
                result = -1;
            }
            try
            {
                // Runs on every path, including a missing argument, and any error here is
                // swallowed without a log line.
                if (global::ExecuteMACROParameterfile.My.MyProject.Computer.FileSystem.FileExists(global::ExecuteMACROParameterfile.My.MyProject.Application.Info.DirectoryPath + "\\macro.sta"))
                {
                    global::ExecuteMACROParameterfile.My.MyProject.Computer.FileSystem.DeleteFile(global::ExecuteMACROParameterfile.My.MyProject.Application.Info.DirectoryPath + "\\macro.sta", Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.DeletePermanently);
                }
            }
            catch (Exception projectError)
            {
                ProjectData.SetProjectError(projectError);
                ProjectData.ClearProjectError();
            }
            return result;
        }

        /// <summary>
        /// Wraps the simulation's own loader so any exception becomes a logged line and a false.
        /// The logged message is fixed and does not include the exception text, and m_sim is passed
        /// by ref but not replaced here.
        /// </summary>
        private static bool LoadFromParameterFile(ref CMACROSimulation m_sim, string cmdarg, string errfilename)
        {
            bool result = true;
            try
            {
                m_sim.LoadFromParameterFile(cmdarg);
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                global::ExecuteMACROParameterfile.My.MyProject.Computer.FileSystem.WriteAllText(errfilename, Conversions.ToString(DateAndTime.Now) + " EXEPARFILE.exe: Failed to load simulation from parameter file\r\n", true);
                result = false;
                ProjectData.ClearProjectError();
            }
            return result;
        }

        /// <summary>
        /// Scans every argument after the first, since index 0 is the parameter file name. Only the
        /// first two characters count, upper-cased, so /w, /W and /wait all turn waiting off. Any
        /// other argument is logged as unknown but does not fail the run; false comes only from an
        /// exception, for example when the error file cannot be written.
        /// </summary>
        private static bool SetInputArguments(ref string[] cmdargs, ref bool b_wait, string errfilename)
        {
            bool result = true;
            try
            {
                for (int argIndex = 1; argIndex <= cmdargs.Length - 1; argIndex++)
                {
                    string argPrefix = Strings.UCase(Strings.Left(cmdargs[argIndex], 2));
                    if (Operators.CompareString(argPrefix, "/W", false) == 0)
                    {
                        b_wait = false;
                    }
                    else
                    {
                        global::ExecuteMACROParameterfile.My.MyProject.Computer.FileSystem.WriteAllText(errfilename, Conversions.ToString(DateAndTime.Now) + " EXEPARFILE.exe  Unknown argument: " + cmdargs[argIndex] + "\r\n", true);
                    }
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                global::ExecuteMACROParameterfile.My.MyProject.Computer.FileSystem.WriteAllText(errfilename, Conversions.ToString(DateAndTime.Now) + " EXEPARFILE.exe An error occured: " + ex.Message + "\r\n", true);
                result = false;
                ProjectData.ClearProjectError();
            }
            return result;
        }

        /// <summary>
        /// Returns false at the first missing file, checking the model executable before the
        /// parameter file, so at most one missing-file line is logged per run. errfilename is taken
        /// by ref but left unchanged. An exception, such as one from a malformed path, is logged
        /// with its message and also gives false.
        /// </summary>
        private static bool CheckFiles(string path, ref string errfilename, string[] cmdargs)
        {
            try
            {
                {
                    var withBlock = global::ExecuteMACROParameterfile.My.MyProject.Computer.FileSystem;
                    if (!withBlock.FileExists(path + "\\Macro52Model.exe"))
                    {
                        withBlock.WriteAllText(errfilename, Conversions.ToString(DateAndTime.Now) + " EXEPARFILE.exe: Macro52Model.exe is missing\r\n", true);
                        return false;
                    }
                    // The parameter file name is resolved relative to the program directory, not
                    // the working directory, and loaded from there; a full path in the argument
                    // is appended to the directory as it stands.
                    if (!withBlock.FileExists(path + "\\" + cmdargs[0]))
                    {
                        withBlock.WriteAllText(errfilename, Conversions.ToString(DateAndTime.Now) + " EXEPARFILE.exe: Parameter file missing.\r\n", true);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                global::ExecuteMACROParameterfile.My.MyProject.Computer.FileSystem.WriteAllText(errfilename, Conversions.ToString(DateAndTime.Now) + " EXEPARFILE.exe " + ex.Message + "\r\n", true);
                ProjectData.ClearProjectError();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolves the rainfall file and then the met file the same way. A file with the same name
        /// in the program directory wins, and its full path replaces the one from the parameter
        /// file; otherwise the original path must exist. For example, a RainfallFile of
        /// C:\data\rain.bin with rain.bin present in the program directory becomes the program
        /// directory plus \rain.bin. A missing rainfall file returns false before the met file is
        /// checked.
        /// </summary>
        private static bool CheckForDrivingData(ref CMACROSimulation m_sim, string errfile)
        {
            bool result;
            try
            {
                {
                    var withBlock = global::ExecuteMACROParameterfile.My.MyProject.Computer.FileSystem;
                    if (withBlock.FileExists(global::ExecuteMACROParameterfile.My.MyProject.Application.Info.DirectoryPath + "\\" + Path.GetFileName(m_sim.Setup.RainfallFile)))
                    {
                        m_sim.Setup.RainfallFile = global::ExecuteMACROParameterfile.My.MyProject.Application.Info.DirectoryPath + "\\" + Path.GetFileName(m_sim.Setup.RainfallFile);
                    }
                    else if (!withBlock.FileExists(m_sim.Setup.RainfallFile))
                    {
                        withBlock.WriteAllText(errfile, Conversions.ToString(DateAndTime.Now) + " EXEPARFILE.exe Rainfall file not found: " + m_sim.Setup.RainfallFile + "\r\n", true);
                        return false;
                    }
                    if (withBlock.FileExists(global::ExecuteMACROParameterfile.My.MyProject.Application.Info.DirectoryPath + "\\" + Path.GetFileName(m_sim.Setup.MetFile)))
                    {
                        m_sim.Setup.MetFile = global::ExecuteMACROParameterfile.My.MyProject.Application.Info.DirectoryPath + "\\" + Path.GetFileName(m_sim.Setup.MetFile);
                    }
                    else if (!withBlock.FileExists(m_sim.Setup.MetFile))
                    {
                        withBlock.WriteAllText(errfile, Conversions.ToString(DateAndTime.Now) + " EXEPARFILE.exe Met file file not found: " + m_sim.Setup.MetFile + "\r\n", true);
                        return false;
                    }
                }
                result = true;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                global::ExecuteMACROParameterfile.My.MyProject.Computer.FileSystem.WriteAllText(errfile, Conversions.ToString(DateAndTime.Now) + " EXEPARFILE.exe Error checking for driving data: " + ex.Message + "\r\n", true);
                result = false;
                ProjectData.ClearProjectError();
            }
            return result;
        }

        /// <summary>
        /// Left-pads a number to three digits: 7 gives 007, 42 gives 042, and 123 or more is
        /// returned as is. Every value up to 9, negatives included, only takes the 00 prefix, so -5
        /// gives 00-5.
        /// </summary>
        private static string sta_string(int i)
        {
            string result;
            if (i <= 9)
            {
                result = "00" + Conversions.ToString(i);
            }
            else if (i <= 99)
            {
                result = "0" + Conversions.ToString(i);
            }
            else
            {
                result = Conversions.ToString(i);
            }
            return result;
        }
    }
}
