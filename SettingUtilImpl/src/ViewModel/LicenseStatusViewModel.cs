/*
 * Holds a license status string, fixed at construction, for a view to bind and display.
 */
using Elysium.ApplicationBase;

namespace SettingUtilImpl.ViewModel
{
	public class LicenseStatusViewModel : ViewModelBase
	{
		private readonly string _licenseStatus;

		public LicenseStatusViewModel(string licenseStatus)
		{
			_licenseStatus = licenseStatus;
		}

		public string LicenseStatus
		{
			get { return _licenseStatus; }
		}
	}
}
