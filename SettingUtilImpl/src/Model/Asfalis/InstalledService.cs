/*
 * Pairs a service id with a CAD version whose component exists.
 */
namespace SettingUtilImpl.Model.Asfalis
{
    public class InstalledService
    {
        public string ServiceId { get; set; }
        public string CadVersion { get; set; }
    }
}
