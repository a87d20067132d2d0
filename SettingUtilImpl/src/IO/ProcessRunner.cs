using System.Diagnostics;

namespace SettingUtilImpl.IO
{
    public interface IProcessRunner
    {
        void RunAsAdministratorSync(string fileName, string arguments);
    }

    /// <summary>Starts a program elevated (verb RunAs) and waits for it to end.</summary>
    public class ProcessRunnerLite : IProcessRunner
    {
        public void RunAsAdministratorSync(string fileName, string arguments)
        {
            var info = new ProcessStartInfo(fileName, arguments) { Verb = "RunAs", UseShellExecute = true };
            using (var process = Process.Start(info))
            {
                process?.WaitForExit();
            }
        }
    }
}
