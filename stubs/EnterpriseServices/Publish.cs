// Stand-in for System.EnterpriseServices.Internal.Publish (GacInstall, GacRemove), which Mono leaves
// unimplemented: the work is handed on to Mono's gacutil. The appSettings entry "GacRoot", when set,
// is passed as gacutil's -root, so the GAC under that folder is used instead of the machine's.
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace System.EnterpriseServices.Internal
{
    public class Publish
    {
        public void GacInstall(string AssemblyPath)
        {
            RunGacutil("-i", Quote(LocalPath(AssemblyPath)));
        }

        public void GacRemove(string AssemblyPath)
        {
            // gacutil -u takes the assembly's display name, not its path.
            RunGacutil("-u", Quote(AssemblyName.GetAssemblyName(LocalPath(AssemblyPath)).FullName));
        }

        private static string LocalPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        private static string Quote(string value)
        {
            return "\"" + value + "\"";
        }

        private static void RunGacutil(string command, string argument)
        {
            string arguments = command + " " + argument;
            string root = ConfigurationManager.AppSettings["GacRoot"];
            if (!string.IsNullOrEmpty(root))
                arguments += " -root " + Quote(root);

            ProcessStartInfo info = new ProcessStartInfo("gacutil", arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("gacutil " + arguments + " failed: " + output);
            }
        }
    }
}
