using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Tests
{
    /// <summary>
    /// Runs a built program as a user does: with mono and MONO_IOMAP=all, standard input
    /// redirected, from a copy of its output folder that lies four levels below a folder holding a
    /// copy of XLSX/, as 00N_x/src/bin/Debug lies below the root.
    /// </summary>
    internal static class ProgramRun
    {
        private static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

        /// <summary>
        /// A fresh working folder with the output of the project's src, less what earlier runs
        /// wrote there: pages, schemas and the XML beside each schema.
        /// </summary>
        public static string Setup(string project)
        {
            string top = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));
            CopyFolder(Path.Combine(Root, "XLSX"), Path.Combine(top, "XLSX"));
            string folder = Path.Combine(top, project, "src", "bin", "Debug");
            CopyFolder(Path.Combine(Root, project, "src", "bin", "Debug"), folder);
            foreach (string file in Directory.GetFiles(folder, "*.htm"))
                File.Delete(file);
            foreach (string file in Directory.GetFiles(folder, "*.xsd"))
            {
                File.Delete(file);
                File.Delete(Path.ChangeExtension(file, ".xml"));
            }
            return folder;
        }

        /// <summary>What the program prints when started in folder with these arguments.</summary>
        public static string Run(string folder, string exe, params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", exe + string.Concat(args.Select(a => " \"" + a + "\"")));
            info.WorkingDirectory = folder;
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private static string FindRoot(string folder)
        {
            while (!File.Exists(Path.Combine(folder, "Samples.sln")))
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            return folder;
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        }
    }
}
