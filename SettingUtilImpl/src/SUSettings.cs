/*
 * Keeps one settings layer, named by user number, app name and app version, in memory and moves it
 * to and from its file through PreferenceSU. The constructor starts from the default data for that
 * layer, loads over it, and then applies a log root directory passed in by the caller.
 * SettingWriteTransaction brackets a batch of writes: it locks the manager when built and unlocks
 * it on Dispose, so it belongs in a using block.
 */
using SettingUtilImpl.Model;

namespace SettingUtilImpl
{
	/// <summary>
	/// SU設定ファイルを１つ保持するクラスです。
	/// </summary>
	internal class SUSettings
	{
		private readonly int _user;
		private readonly string _appName;
		private readonly string _appVersion;
		/// <summary>
		/// Timestamp of the last successful load or write; it starts as default(DateTime) and is
		/// passed to PreferenceSU.LoadSettings on every load.
		/// </summary>
		private System.DateTime _time;
		private PreferenceSUData _prefData = null;

		/// <summary>
		/// 設定ファイルのパスを指定してSUSettingsクラスを生成します。
		/// </summary>
		/// <param name="iUser">USER</param>
		/// <param name="appName">APP_ID</param>
		/// <param name="appVersion">APP_VERSION</param>
		public SUSettings(int iUser, string appName, string appVersion, string logRootDirectory)
		{
			_user = iUser;
			_appName = appName;
			_appVersion = appVersion;
			_prefData = new PreferenceSUData(null, PreferenceSUCommon.CreateSUPreferenceDataDefinedPath(_user, _appName, _appVersion));

			// resetとスキーマのデフォルト値のタイミングの齟齬を回避するために、
			// リセットが機能するのがSU共通設定のときだけスキーマのデフォルト値を採用する
			if (iUser != 0 || appName != null || appVersion != null)
			{
				_prefData.EnableScenarioExecute = null;
				_prefData.SavePreviousTranslationOption = null;
				_prefData.LicenseType = null;
			}

			_time = default(System.DateTime);
			LoadSettings();
			// Applied after LoadSettings because a successful load assigns a new _prefData, which
			// would drop a default set earlier.
			if (!string.IsNullOrEmpty(logRootDirectory)) _prefData.SetDefaultLogRootDirectory(logRootDirectory);
		}

		/// <summary>
		/// ファイルからデータをロードします。
		/// </summary>
		/// <returns>ロードに成功(true)/ロードに失敗(false)</returns>
		internal bool LoadSettings()
		{
			PreferenceSUData preferenceSUData;
			System.DateTime timestamp;
			// When PreferenceSU reports no load, the current data and timestamp stay as they are.
			if (PreferenceSU.LoadSettings(_user, _appName, _appVersion, _time, out preferenceSUData, out timestamp))
			{
				_prefData = preferenceSUData;
				_time = timestamp;
			}

			return true;
		}

		/// <summary>
		/// ファイルにデータを保存します。
		/// </summary>
		/// <returns>保存に成功(true)/保存に失敗(false)</returns>
		internal bool WriteSettings()
		{
			System.DateTime timestamp;
			if (PreferenceSU.WriteSettings(_user, _appName, _appVersion, _prefData, out timestamp))
			{
				// The next LoadSettings call then passes the timestamp of this write instead of
				// the earlier load's.
				_time = timestamp;
				return true;
			}

			return false;
		}

		/// <summary>
		/// SU共通設定の初期化を行う
		/// </summary>
		/// <returns>成功(true)/失敗(false)</returns>
		internal bool Initialize()
		{
			var args = new Model.UseCase.InitializeArguments();
			args.User = this._user;
			args.AppName = this._appName;
			args.AppVersion = this._appVersion;

			return PreferenceSU.Initialize(args);
		}

		/// <summary>
		/// 設定ファイル参照先ディレクトリを取得する
		/// </summary>
		/// <param name="settingsDir">設定ファイル参照先</param>
		internal bool GetSettingsDirectory(out string settingsDir)
		{
			settingsDir = PreferenceSU.GetSettingsDirectory(_user, _appName, _appVersion);

			// True only when PreferenceSU yields a non-empty path.
			return !string.IsNullOrEmpty(settingsDir);
		}

		internal Model.PreferenceSUData GetPrefData()
		{
			return _prefData;
		}
	}

	internal class SettingWriteTransaction : System.IDisposable
	{
		private readonly SUSettingsManager settingsManager;

		internal SettingWriteTransaction(SUSettingsManager settingsManager)
		{
			this.settingsManager = settingsManager;
			// Creating the object starts the batch; Dispose ends it, and Unlock then writes the
			// queued layers.
			this.settingsManager.Lock();
		}

		public void Dispose()
		{
			settingsManager.Unlock();
		}
	}
}
