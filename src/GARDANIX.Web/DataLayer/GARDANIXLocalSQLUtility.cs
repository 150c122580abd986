/*
 * Runs one command line through the Windows command shell and returns what it printed, cut down to
 * the text between the echoed command and the shell's last line break. The command is written to
 * the shell's standard input, and its standard output is read in one piece.
 */
using System.Data.SqlClient;
using System.Diagnostics;

namespace GARDANIX.Web.DataLayer
{
    public class GARDANIXLocalSQLUtility
    {
        public string executeCmd(string sCmd)
        {
            Process p = new Process();
            p.StartInfo.FileName = System.Environment.ExpandEnvironmentVariables("%SystemRoot%") + "\\System32\\cmd.exe";
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            p.Start();

            // Closing standard input after writing lets the shell reach end of input and exit, so
            // ReadToEnd below can return.
            p.StandardInput.WriteLine(sCmd);
            p.StandardInput.Flush();          
            p.StandardInput.Close();

            string all = p.StandardOutput.ReadToEnd();  // Get the result of the running program in cmd

            // Part of processing result 
            int intStartIndex = all.IndexOf(sCmd) + sCmd.Length + 2;
            // The start skips the echoed command plus its two-character line break, so for "ver"
            // echoed at index 10 the start is 15. Substring throws if the last line break comes
            // before that start.
            int intLastIndex = all.LastIndexOf("\r\n");
            all = all.Substring(intStartIndex, intLastIndex - intStartIndex);
            return all;
        }
    }
}
