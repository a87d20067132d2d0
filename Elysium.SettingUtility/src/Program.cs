/*
 * Passes its own arguments, re-quoted, to the setting utility executable, waits for it to finish
 * and returns its exit code.
 */
using System;
using System.Diagnostics;

namespace Elysium.SettingUtility;

class Program
{
    static int Main(string[] args)
    {
        var fileName = Launcher.ExePath;
        string arguments = CommandLineBuilder.Build(args);

        try
        {
            return RunProcess(fileName, arguments);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error in {fileName} {arguments}\n{ex.Message}");
            // Exit code reported when starting or waiting on the child throws, for example when
            // the executable is missing.
            return 9999;
        }
    }

    public static int RunProcess(string fileName, string arguments)
    {
        using (Process process = new Process())
        {
            process.StartInfo.FileName = fileName;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            // Blocks until the child exits, so ExitCode can be read below.
            process.WaitForExit();

            return process.ExitCode;
        }
    }
}
