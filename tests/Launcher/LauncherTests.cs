/*
 * Checks that Launcher.exe starts ProductionControl.exe from the Программа folder beside it, with
 * that folder as the working directory. The test compiles a tiny program that writes its current
 * directory to started.txt and copies the launcher into a fresh temp folder. It then runs the
 * launcher in a separate AppDomain based on that folder and polls for the marker file.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.CSharp;
using Xunit;

namespace ProductionControl.Tests.Launcher
{
    public class LauncherTests
    {
        [Fact]
        public void StartsTheProgramFromItsFolderWithThatFolderAsWorkingDirectory()
        {
            // A unique folder for each run, removed in the finally block.
            string root = Path.Combine(Path.GetTempPath(), "pc-launcher-" + Guid.NewGuid().ToString("N"));
            string program = Path.Combine(root, "Программа");
            Directory.CreateDirectory(program);
            try
            {
                // A stand-in ProductionControl.exe that records the directory it was started in.
                var options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(program, "ProductionControl.exe") };
                var result = new CSharpCodeProvider().CompileAssemblyFromSource(options,
                    "class P { static void Main() { System.IO.File.WriteAllText(\"started.txt\", System.Environment.CurrentDirectory); } }");
                Assert.False(result.Errors.HasErrors);
                string launcher = Path.Combine(root, "Launcher.exe");
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Launcher.exe"), launcher);

                // ApplicationBase = root makes root the launcher's own folder; the domain is
                // unloaded once the launcher returns.
                var domain = AppDomain.CreateDomain("launcher", null, new AppDomainSetup { ApplicationBase = root });
                try { domain.ExecuteAssembly(launcher); }
                finally { AppDomain.Unload(domain); }

                string marker = Path.Combine(program, "started.txt");
                var clock = Stopwatch.StartNew();
                while (!File.Exists(marker) && clock.Elapsed < TimeSpan.FromSeconds(20)) Thread.Sleep(100);
                Thread.Sleep(200);
                // Trailing separators are trimmed on both sides, so paths with and without one
                // compare equal.
                Assert.Equal(Path.GetFullPath(program).TrimEnd(Path.DirectorySeparatorChar), File.ReadAllText(marker).TrimEnd(Path.DirectorySeparatorChar));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
