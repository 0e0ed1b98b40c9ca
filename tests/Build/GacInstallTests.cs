/*
 * Runs GacInstall.exe under mono as a separate process on a throwaway strong-named assembly and
 * checks install, uninstall and the failure exit code. Every run works in a fresh temp directory
 * whose config points GacRoot at a folder inside it, and the whole directory is deleted
 * afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Security.Cryptography;
using Xunit;

namespace Tests.Build
{
    public class GacInstallTests
    {
        static int Run(string dir, params string[] args)
        {
            // Arguments are joined with spaces, so none may contain one; a run that takes over 60
            // seconds fails the test.
            var info = new ProcessStartInfo("mono", "GacInstall.exe " + string.Join(" ", args)) { WorkingDirectory = dir, UseShellExecute = false };
            using (var p = Process.Start(info)) { Assert.True(p.WaitForExit(60000)); return p.ExitCode; }
        }

        [Fact]
        public void InstallsAStrongNamedAssemblyAndUninstallRemovesIt()
        {
            string dir = Path.Combine(Path.GetTempPath(), "gacinstall-" + Guid.NewGuid().ToString("N"));
            string gac = Path.Combine(dir, "root");
            Directory.CreateDirectory(gac);
            try
            {
                string bin = Path.GetDirectoryName(typeof(GacInstallTests).Assembly.Location);
                foreach (var f in new[] { "GacInstall.exe", "Quavinia.EnterpriseServices.dll" })
                    File.Copy(Path.Combine(bin, f), Path.Combine(dir, f));
                // Named after the exe and placed beside it, this file is read as its application
                // config and sets GacRoot to the test's own folder.
                File.WriteAllText(Path.Combine(dir, "GacInstall.exe.config"),
                    "<configuration><appSettings><add key=\"GacRoot\" value=\"" + gac + "\"/></appSettings></configuration>");

                var name = new AssemblyName("GacProbe") { Version = new Version(1, 2, 3, 4),
                    KeyPair = new StrongNameKeyPair(new RSACryptoServiceProvider(1024).ExportCspBlob(true)) };
                var ab = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, dir);
                ab.DefineDynamicModule("GacProbe", "GacProbe.dll");
                ab.Save("GacProbe.dll");

                Assert.Equal(0, Run(dir, "GacProbe.dll"));
                // The installed copy is expected under mono/gac/GacProbe below the root, as
                // exactly one file.
                string installed = Path.Combine(gac, "mono", "gac", "GacProbe");
                Assert.Single(Directory.GetFiles(installed, "GacProbe.dll", SearchOption.AllDirectories));

                // Uninstall's exit code is not checked, only that no file remains below the
                // assembly's folder, which may still exist empty.
                Run(dir, "/u", "GacProbe.dll");
                Assert.False(Directory.Exists(installed) && Directory.GetFiles(installed, "*", SearchOption.AllDirectories).Length > 0);

                // no argument, or an assembly that isn't there, fails with exit code 1
                Assert.Equal(1, Run(dir));
                Assert.Equal(1, Run(dir, "Missing.dll"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
