// Stand-in for setcatenv.exe, the CAD system's own tool that writes a CAD environment file.
// The CAD system is a host program that is not rebuilt here; this plain console program reads the
// arguments InstallerHelper.V6 passes (-cf base file, -e environment name, -p install path,
// -d target directory) and writes <d>/<e>.txt from the base file with the install path.
using System;
using System.Collections.Generic;
using System.IO;

class Program
{
    static int Main(string[] args)
    {
        var options = new Dictionary<string, string>();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            options[args[i]] = args[i + 1];
        }
        if (!options.TryGetValue("-cf", out var baseFile) || !File.Exists(baseFile)
            || !options.TryGetValue("-e", out var envName) || !options.TryGetValue("-d", out var directory))
        {
            Console.Error.WriteLine("setcatenv: -cf <existing base file>, -e <name> and -d <directory> are required");
            return 1;
        }
        options.TryGetValue("-p", out var installPath);
        var lines = new List<string> { "CATInstallPath=" + installPath };
        lines.AddRange(File.ReadAllLines(baseFile));
        File.WriteAllLines(Path.Combine(directory, envName + ".txt"), lines);
        Console.WriteLine("setcatenv: wrote " + envName);
        return 0;
    }
}
