namespace GacInstall
{
    using System;
    using System.EnterpriseServices.Internal;
    using System.IO;

    /// <summary>
    /// Class that installs and uninstall assemblies to the global cache assembly.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Method to start the program.
        /// </summary>
        /// <param name="args">Params used by the program.</param>
        private static void Main(string[] args)
        {
            // Missing arguments and any failure from Publish land in the catch below, so the tool
            // exits with code 1 in every error case.
            try
            {
                string file = string.Empty;
                Publish oPublish = new Publish();

                // Only "/u" selects removal; any other first argument is itself taken as the
                // assembly path to install.
                string operation = args[0];
                switch (operation)
                {
                    case "/u":
                        file = GetAssemblyPath(args[1]);
                        oPublish.GacRemove(file);
                        break;
                    default:
                        file = GetAssemblyPath(args[0]);
                        oPublish.GacInstall(file);
                        break;
                }
            }
            catch (Exception)
            {
                Environment.ExitCode = 1;
            }
        }

        /// <summary>
        /// Method to return the full path of the file passed as parameter.
        /// </summary>
        /// <param name="file">File to be path obtained.</param>
        /// <returns>Return the file's path.</returns>
        private static string GetAssemblyPath(string file)
        {
            string fullPathAssembly = file;

            // A path counts as absolute only if it contains ":\". A UNC path like
            // \\server\share\a.dll lacks this and gets the current folder prefixed.
            if (!fullPathAssembly.Contains(":\\"))
            {
                fullPathAssembly = Directory.GetCurrentDirectory() + "\\" + fullPathAssembly;
            }

            return fullPathAssembly;
        }
    }
}
