/*
 * Serves typed reads and writes over layered settings, with one cached SUSettings per (user, app
 * name, app version) held in a process-wide singleton. Single-value reads walk the layer order
 * from GetPriorityForRead and take the first layer that holds the key, while the CAD id, CAD
 * version and all-CAD-settings readers merge every layer. Writes change only the named layer and
 * then persist it through WriteSettings(int, string, string). Between Lock and Unlock cached
 * layers are not reloaded and writes are queued, so a batch reaches each file once. Most methods
 * return 0 for success and 1 for failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SettingUtilImpl.Model;

namespace SettingUtilImpl
{
	/// <summary>
	/// SU設定ファイルを管理する
	/// </summary>
	public partial class SUSettingsManager
	{
		/// <summary>
		/// The constructor is private, so this is the only instance and every caller shares its
		/// cache, queue and lock flag.
		/// </summary>
		private static readonly SUSettingsManager _instance = new SUSettingsManager();

		/// <summary>
		/// An entry is added on first access to a layer and removed only by ClearSettings.
		/// </summary>
		private readonly Dictionary<Tuple<int, string, string>, SUSettings> settingsMap = new Dictionary<Tuple<int, string, string>, SUSettings>();

		/// <summary>
		/// Layers changed while locked, each listed at most once, written out by Unlock.
		/// </summary>
		private readonly List<Tuple<int, string, string>> modifiedSettings = new List<Tuple<int, string, string>>();

		/// <summary>
		/// While true, GetSettings returns cached data without calling LoadSettings and
		/// WriteSettings queues instead of writing.
		/// </summary>
		private bool isLocked = false;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		private SUSettingsManager() { }

		/// <summary>
		/// SUSettingsManager クラスのインスタンスを取得する
		/// </summary>
		/// <returns>SUSettingsManager クラスのインスタンス</returns>
		public static SUSettingsManager GetInstance()
		{
			return _instance;
		}

		internal SUSettings GetSettings(int iUser, string appName, string appVersion)
		{
			var key = Tuple.Create(iUser, appName, appVersion);
			return GetSettings(key);
		}

		internal SUSettings GetSettings(Tuple<int, string, string> key)
		{
			if (settingsMap.ContainsKey(key))
			{
				// Outside a batch LoadSettings runs on every access; inside one the cached data,
				// with its unsaved changes, is returned as is.
				if (!isLocked) settingsMap[key].LoadSettings();
				return settingsMap[key];
			}
			else
			{
				// The lookup runs before the new entry is added to settingsMap, so it must not ask
				// for this same key.
				var logRootDirectory = GetLogRootDirectoryRecursively(key.Item1, key.Item2, key.Item3);
				var newSetting = new SUSettings(key.Item1, key.Item2, key.Item3, logRootDirectory);
				settingsMap.Add(key, newSetting);
				return newSetting;
			}
		}

		/// <summary>
		/// Finds a log root directory for a new layer by reading LogRootDirectory from the layers
		/// after it in read order and taking the first non-empty value.
		/// </summary>
		private string GetLogRootDirectoryRecursively(int user, string appName, string appVersion)
		{
			// User 2 is widened to -1 so its search also covers users 1 and 0; for (2, "A", "1")
			// the order after removing the first entry is (2,null,"1"), (2,null,null), then
			// (1,"A","1"), (1,null,"1"), (1,null,null) and the same three for user 0.
			var keys = GetPriorityForRead(user == 2 ? -1 : user, appName, appVersion);

			if (keys.Count <= 1)
			{
				return null;
			}

			// Index 0 is always the requested key itself; reading it would call GetSettings for a
			// key not yet in settingsMap and construct it again without end.
			keys.RemoveAt(0);

			foreach (var setting in keys)
			{
				string logRootDirectory = null;
				// Each ReadSettings call walks that layer's own chain, so layers further down may
				// be built on demand here, each running its own log root search.
				if (ReadSettings(key: "LogRootDirectory",
					value: out logRootDirectory,
					iUser: setting.Item1,
					appName: setting.Item2,
					appVersion: setting.Item3) == 0 && !string.IsNullOrEmpty(logRootDirectory))
				{
					return logRootDirectory;
				}
			}

			return null;
		}
	}

	/// <summary>
	/// SU設定ファイルを管理する
	/// </summary>
	public partial class SUSettingsManager
	{
		/// <summary>
		/// Returns 0 with the value of the first layer in read order that holds key; otherwise
		/// value stays null and 1 is returned, also when a required version is missing.
		/// </summary>
		public int ReadSettings(string key, out string value, int iUser, string appName, string appVersion)
		{
			value = null;
			if (this.IsInvalidVersion(appVersion))
			{
				return 1;
			}

			foreach (var setting in GetPriorityForRead(iUser, appName, appVersion))
			{
				if (GetSettings(setting).GetPrefData().ReadSettings(key, out value))
				{
					return 0;
				}
			}
			return 1;
		}

		public int WriteSettings(string key, string value, int iUser, string appName, string appVersion)
		{
			// Negative users are rejected because a write goes to exactly one layer, and -1 only
			// names a combined read order.
			if (iUser < 0) return 1;
			// The value is set in memory first; if the file write then fails, 1 is returned but
			// the in-memory change stays in the cached layer.
			if (GetSettings(iUser, appName, appVersion).GetPrefData().WriteSettings(key, value))
			{
				return WriteSettings(iUser, appName, appVersion) ? 0 : 1;
			}
			return 1;
		}

		/// <summary>
		/// Writes every pair to one layer inside a lock, so that layer's file is written once when
		/// the transaction is disposed. A failing pair does not stop the rest; 1 means at least one
		/// pair failed, and an empty map gives 0. The status covers only the in-memory updates,
		/// since the file write happens in Unlock.
		/// </summary>
		public int WriteSettingsAtOnce(
			Dictionary<string, string> map, int iUser, string appName, string appVersion)
		{
			var isCompleted = true;

			using (new SettingWriteTransaction(this))
			{
				foreach (var item in map)
				{
					if (this.WriteSettings(item.Key, item.Value, iUser, appName, appVersion) != 0)
					{
						isCompleted = false;
					}
				}
			}

			return isCompleted ? 0 : 1;
		}

		public int ReadIntegerSettings(string key, out int value, int iUser, string appName, string appVersion)
		{
			value = 0;
			// Takes the first layer whose typed read succeeds; value is 0 when none does.
			foreach (var setting in GetPriorityForRead(iUser, appName, appVersion))
			{
				if (GetSettings(setting).GetPrefData().ReadIntegerSettings(key, out value))
				{
					return 0;
				}
			}
			return 1;
		}

		public int ReadBoolSettings(string key, out bool value, int iUser, string appName, string appVersion)
		{
			value = false;
			foreach (var setting in GetPriorityForRead(iUser, appName, appVersion))
			{
				if (GetSettings(setting).GetPrefData().ReadBoolSettings(key, out value))
				{
					return 0;
				}
			}
			return 1;
		}

		public int ReadDoubleSettings(string key, out double value, int iUser, string appName, string appVersion)
		{
			value = 0;
			foreach (var setting in GetPriorityForRead(iUser, appName, appVersion))
			{
				if (GetSettings(setting).GetPrefData().ReadDoubleSettings(key, out value))
				{
					return 0;
				}
			}
			return 1;
		}

		public int WriteIntegerSettings(string key, int value, int iUser, string appName, string appVersion)
		{
			if (iUser < 0) return 1;
			if (GetSettings(iUser, appName, appVersion).GetPrefData().WriteIntegerSettings(key, value))
			{
				return WriteSettings(iUser, appName, appVersion) ? 0 : 1;
			}
			return 1;
		}

		public int WriteBoolSettings(string key, bool value, int iUser, string appName, string appVersion)
		{
			if (iUser < 0) return 1;
			if (GetSettings(iUser, appName, appVersion).GetPrefData().WriteBoolSettings(key, value))
			{
				return WriteSettings(iUser, appName, appVersion) ? 0 : 1;
			}
			return 1;
		}

		public int WriteDoubleSettings(string key, double value, int iUser, string appName, string appVersion)
		{
			if (iUser < 0) return 1;
			if (GetSettings(iUser, appName, appVersion).GetPrefData().WriteDoubleSettings(key, value))
			{
				return WriteSettings(iUser, appName, appVersion) ? 0 : 1;
			}
			return 1;
		}

		/// <summary>
		/// Same first-match walk, keyed by CAD id, CAD version and setting key.
		/// </summary>
		public int ReadCadSettings(string cadId, string cadVersion, string key, out string value, int iUser, string appName, string appVersion)
		{
			value = null;
			foreach (var setting in GetPriorityForRead(iUser, appName, appVersion))
			{
				if (GetSettings(setting).GetPrefData().ReadCadSettings(cadId, cadVersion, key, out value))
				{
					return 0;
				}
			}
			return 1;
		}

		public int ReadCadIntegerSettings(string cadId, string cadVersion, string key, out int value, int iUser, string appName, string appVersion)
		{
			value = 0;
			foreach (var setting in GetPriorityForRead(iUser, appName, appVersion))
			{
				if (GetSettings(setting).GetPrefData().ReadCadIntegerSettings(cadId, cadVersion, key, out value))
				{
					return 0;
				}
			}
			return 1;
		}

		public int ReadCadDoubleSettings(string cadId, string cadVersion, string key, out double value, int iUser, string appName, string appVersion)
		{
			value = 0;
			foreach (var setting in GetPriorityForRead(iUser, appName, appVersion))
			{
				if (GetSettings(setting).GetPrefData().ReadCadDoubleSettings(cadId, cadVersion, key, out value))
				{
					return 0;
				}
			}
			return 1;
		}

		public int ReadCadBoolSettings(string cadId, string cadVersion, string key, out bool value, int iUser, string appName, string appVersion)
		{
			value = false;
			foreach (var setting in GetPriorityForRead(iUser, appName, appVersion))
			{
				if (GetSettings(setting).GetPrefData().ReadCadBoolSettings(cadId, cadVersion, key, out value))
				{
					return 0;
				}
			}
			return 1;
		}

		public int WriteCadSettings(string cadId, string cadVersion, string key, string value, int iUser, string appName, string appVersion)
		{
			if (iUser < 0) return 1;
			if (GetSettings(iUser, appName, appVersion).GetPrefData().WriteCadSettings(cadId, cadVersion, key, value))
			{
				return WriteSettings(iUser, appName, appVersion) ? 0 : 1;
			}
			return 1;
		}

		/// <summary>
		/// Each record is (CAD id, CAD version, key, value), all written to one layer in a single
		/// batch as in WriteSettingsAtOnce.
		/// </summary>
		public int WriteAllCadSettingsAtOnce(
			List<Tuple<string, string, string, string>> records, int iUser, string appName, string appVersion)
		{
			var isCompleted = true;

			using (new SettingWriteTransaction(this))
			{
				foreach (var record in records)
				{
					if (this.WriteCadSettings(
						record.Item1, record.Item2, record.Item3, record.Item4, iUser, appName, appVersion) != 0)
					{
						isCompleted = false;
					}
				}
			}

			return isCompleted ? 0 : 1;
		}

		public int WriteCadIntegerSettings(string cadId, string cadVersion, string key, int value, int iUser, string appName, string appVersion)
		{
			if (iUser < 0) return 1;
			if (GetSettings(iUser, appName, appVersion).GetPrefData().WriteCadIntegerSettings(cadId, cadVersion, key, value))
			{
				return WriteSettings(iUser, appName, appVersion) ? 0 : 1;
			}
			return 1;
		}

		public int WriteCadBoolSettings(string cadId, string cadVersion, string key, bool value, int iUser, string appName, string appVersion)
		{
			if (iUser < 0) return 1;
			if (GetSettings(iUser, appName, appVersion).GetPrefData().WriteCadBoolSettings(cadId, cadVersion, key, value))
			{
				return WriteSettings(iUser, appName, appVersion) ? 0 : 1;
			}
			return 1;
		}

		public int WriteCadDoubleSettings(string cadId, string cadVersion, string key, double value, int iUser, string appName, string appVersion)
		{
			if (iUser < 0) return 1;
			if (GetSettings(iUser, appName, appVersion).GetPrefData().WriteCadDoubleSettings(cadId, cadVersion, key, value))
			{
				return WriteSettings(iUser, appName, appVersion) ? 0 : 1;
			}
			return 1;
		}

		public int ReadCadId(out string[] cadIds, int iUser, string appName, string appVersion)
		{
			cadIds = null;
			if (this.IsInvalidVersion(appVersion))
			{
				return 1;
			}

			var cadIdList = new List<string>();
			// Every layer contributes here, not just the first match.
			foreach (var setting in GetPriorityForRead(iUser, appName, appVersion))
			{
				string[] ids;
				if (GetSettings(setting).GetPrefData().ReadCadId(out ids))
				{
					cadIdList.AddRange(ids);
				}
			}
			// Sorting before Distinct leaves a sorted list without repeats: layers holding
			// {"B","A"} and {"A","C"} give {"A","B","C"}.
			cadIdList.Sort();
			cadIds = cadIdList.Distinct().ToArray();

			// 1 means no layer listed any CAD id; cadIds is then an empty array, not null.
			return cadIds.Length == 0 ? 1 : 0;
		}

		public int ReadCadId(out List<string> cadIdList, int iUser, string appName, string appVersion)
		{
			cadIdList = null;

			var ret = this.ReadCadId(out string[] idArray, iUser, appName, appVersion);
			// On failure cadIdList stays null rather than empty.
			if (ret == 0) cadIdList = new List<string>(idArray);

			return ret;
		}

		/// <summary>
		/// Merges the versions of one CAD id across all layers, sorted and without repeats, like
		/// ReadCadId.
		/// </summary>
		public int ReadCadVersion(string cadId, out string[] cadVersions, int iUser, string appName, string appVersion)
		{
			cadVersions = null;

			var cadVersionList = new List<string>();
			foreach (var setting in GetPriorityForRead(iUser, appName, appVersion))
			{
				string[] versions;
				if (GetSettings(setting).GetPrefData().ReadCadVersion(cadId, out versions))
				{
					cadVersionList.AddRange(versions);
				}
			}
			cadVersionList.Sort();
			cadVersions = cadVersionList.Distinct().ToArray();

			return cadVersions.Length == 0 ? 1 : 0;
		}

		public int ReadAllCadSettings(out string[] cadIds, out string[] cadVersions, out string[] settingKeys, out string[] settingValues, int iUser, string appName, string appVersion)
		{
			cadIds = null;
			cadVersions = null;
			settingKeys = null;
			settingValues = null;

			var settingList = new List<string[]>();//{CADのID、CADのバージョン、設定、設定値}の配列を複数格納する
			if (this.IsInvalidVersion(appVersion))
			{
				return 1;
			}

			foreach (var setting in GetPriorityForRead(iUser, appName, appVersion))
			{
				string[] ids, versions, keys, values;
				if (GetSettings(setting).GetPrefData().ReadAllCadSettings(out ids, out versions, out keys, out values))
				{
					for (var i = 0; i < ids.Length; i++)
					{
						//リストにまだ存在していなければリストに追加
						if (settingList.Find(entry => (entry[0] == ids[i] && entry[1] == versions[i] && entry[2] == keys[i])) == null)
						{
							settingList.Add(new string[4] { ids[i], versions[i], keys[i], values[i] });
						}
					}
				}
			}

			//リストで、CADのIDとバージョンと設定でソートする(IDが同じならバージョンでソート、バージョンが同じなら設定でソート)
			//s = {cadId, cadVersion, key, value}
			settingList.Sort((a, b) =>
			{
				// Only id, version and key are compared, and after the merge those three are
				// unique per entry.
				for (int i = 0; i < 3; i++)
				{
					var diff = string.Compare(a[i], b[i]);
					if (diff != 0)
					{
						return diff;
					}
				}

				return 0;
			});

			var cadIdList = new List<string>();
			var cadVersionList = new List<string>();
			var settingKeyList = new List<string>();
			var settingValueList = new List<string>();

			//リストからCADのIDとバージョンと設定と設定値を抜き出す
			foreach (var setting in settingList)
			{
				cadIdList.Add(setting[0]);
				cadVersionList.Add(setting[1]);
				settingKeyList.Add(setting[2]);
				settingValueList.Add(setting[3]);
			}

			cadIds = cadIdList.ToArray();
			cadVersions = cadVersionList.ToArray();
			settingKeys = settingKeyList.ToArray();
			settingValues = settingValueList.ToArray();

			// 1 when no layer held any CAD setting; the four arrays are then empty.
			return cadIds.Length == 0 ? 1 : 0;
		}

		public int ReadAllCadSettings(out List<Tuple<string, string, string, string>> records,
							    int iUser, string appName, string appVersion)
		{
			// On failure records is an empty list, not null.
			records = new List<Tuple<string, string, string, string>>();

			var ret = this.ReadAllCadSettings(
						out var cadIdArray, out var cadVersionArray, out var settingKeyArray, out var settingValueArray,
						iUser, appName, appVersion);
			if (ret != 0) return ret;

			for (int i = 0; i < settingKeyArray.Length; ++i)
			{
				records.Add(new Tuple<string, string, string, string>(
						cadIdArray[i], cadVersionArray[i], settingKeyArray[i], settingValueArray[i]));
			}

			return ret;
		}

		public int GetInstallDirectory(out string installDir, string appName, string appVersion)
		{
			// Install data is always read from the common layer of the latest version, whatever
			// layer the caller works with.
			if (GetSettings(0, null, PreferenceSU.LatestVersion.Version).GetPrefData().GetInstallDirectory(appName, appVersion, out installDir))
			{
				return 0;
			}
			return 1;
		}

		public int GetInstallVersions(out List<string> versionList, string appName)
		{
			versionList = null;

			// versionList stays null when the lookup fails.
			if (GetSettings(0, null, PreferenceSU.LatestVersion.Version).GetPrefData().GetInstallVersions(appName, out string[] versions))
			{
				versionList = versions.ToList();
				return 0;
			}
			return 1;
		}

		public int GetSettingsDirectory(out string settingsDir, int iUser, string appName, string appVersion)
		{
			// The status is 0 whatever the lookup finds, so callers must check settingsDir for
			// null or empty.
			GetSettings(iUser, appName, appVersion).GetSettingsDirectory(out settingsDir);

			return 0;
		}

		public int ReadDirectoryPath(string key, out string settingsDir, int iUser, string appName, string appVersion)
		{
			settingsDir = null;
			foreach (var setting in GetPriorityForRead(iUser, appName, appVersion))
			{
				if (GetSettings(setting).GetPrefData().ReadDirectoryPath(key, out settingsDir))
				{
					return 0;
				}
			}
			return 1;
		}

		public int WriteDirectoryPath(string key, string settingsDir, int iUser, string appName, string appVersion)
		{
			if (iUser < 0) return 1;
			if (GetSettings(iUser, appName, appVersion).GetPrefData().WriteDirectoryPath(key, settingsDir))
			{
				return WriteSettings(iUser, appName, appVersion) ? 0 : 1;
			}
			return 1;
		}

		public int ReadScenarioDirectory(out List<PreferenceSUData.ScenarioInfo> scenarioList, int iUser, string appName, string appVersion)
		{
			scenarioList = null;
			foreach (var setting in GetPriorityForRead(iUser, appName, appVersion))
			{
				// The scenario list comes from the first layer whose read succeeds; layers are not
				// merged.
				if (GetSettings(setting).GetPrefData().ReadScenarioDirectory(out scenarioList))
				{
					return 0;
				}
			}
			return 1;
		}

		public int WriteScenarioDirectory(List<PreferenceSUData.ScenarioInfo> scenarioList, int iUser, string appName, string appVersion)
		{
			if (iUser < 0) return 1;
			if (GetSettings(iUser, appName, appVersion).GetPrefData().WriteScenarioDirectory(scenarioList))
			{
				return WriteSettings(iUser, appName, appVersion) ? 0 : 1;
			}
			return 1;
		}

		public int ReadTranslationSettings(string cadId, string key, out string value, int iUser, string appName, string appVersion)
		{
			value = null;
			if (this.IsInvalidVersion(appVersion))
			{
				return 1;
			}

			foreach (var setting in GetPriorityForRead(iUser, appName, appVersion))
			{
				if (GetSettings(setting).GetPrefData().ReadTranslationSettings(cadId, key, out value))
				{
					return 0;
				}
			}
			return 1;
		}

		public int WriteTranslationSettings(string cadId, string key, string value, int iUser, string appName, string appVersion)
		{
			if (iUser < 0) return 1;
			if (GetSettings(iUser, appName, appVersion).GetPrefData().WriteTranslationSettings(cadId, key, value))
			{
				return WriteSettings(iUser, appName, appVersion) ? 0 : 1;
			}
			return 1;
		}

		public int ReadTranslationIntegerSettings(string cadId, string key, out int value, int iUser, string appName, string appVersion)
		{
			value = 0;
			foreach (var setting in GetPriorityForRead(iUser, appName, appVersion))
			{
				if (GetSettings(setting).GetPrefData().ReadTranslationIntegerSettings(cadId, key, out value))
				{
					return 0;
				}
			}
			return 1;
		}

		public int ReadTranslationBoolSettings(string cadId, string key, out bool value, int iUser, string appName, string appVersion)
		{
			value = false;
			foreach (var setting in GetPriorityForRead(iUser, appName, appVersion))
			{
				if (GetSettings(setting).GetPrefData().ReadTranslationBoolSettings(cadId, key, out value))
				{
					return 0;
				}
			}
			return 1;
		}

		public int ReadTranslationDoubleSettings(string cadId, string key, out double value, int iUser, string appName, string appVersion)
		{
			value = 0;
			foreach (var setting in GetPriorityForRead(iUser, appName, appVersion))
			{
				if (GetSettings(setting).GetPrefData().ReadTranslationDoubleSettings(cadId, key, out value))
				{
					return 0;
				}
			}
			return 1;
		}

		public int WriteTranslationIntegerSettings(string cadId, string key, int value, int iUser, string appName, string appVersion)
		{
			if (iUser < 0) return 1;
			if (GetSettings(iUser, appName, appVersion).GetPrefData().WriteTranslationIntegerSettings(cadId, key, value))
			{
				return WriteSettings(iUser, appName, appVersion) ? 0 : 1;
			}
			return 1;
		}

		public int WriteTranslationBoolSettings(string cadId, string key, bool value, int iUser, string appName, string appVersion)
		{
			if (iUser < 0) return 1;
			if (GetSettings(iUser, appName, appVersion).GetPrefData().WriteTranslationBoolSettings(cadId, key, value))
			{
				return WriteSettings(iUser, appName, appVersion) ? 0 : 1;
			}
			return 1;
		}

		public int WriteTranslationDoubleSettings(string cadId, string key, double value, int iUser, string appName, string appVersion)
		{
			if (iUser < 0) return 1;
			if (GetSettings(iUser, appName, appVersion).GetPrefData().WriteTranslationDoubleSettings(cadId, key, value))
			{
				return WriteSettings(iUser, appName, appVersion) ? 0 : 1;
			}
			return 1;
		}

		public int ClearSettings(int user, string appName, string appVersion)
		{
			// After a successful clear the cache entry is dropped, so the write that follows
			// builds a fresh SUSettings (defaults, then whatever LoadSettings finds) and writes
			// it; inside a batch that write is queued instead. The status is 0 even when the clear
			// fails.
			if (PreferenceSU.Clear(user, appName, appVersion))
			{
				settingsMap.Remove(Tuple.Create(user, appName, appVersion));
				WriteSettings(user, appName, appVersion);
			}
			return 0;
		}

		/// <summary>
		/// Builds the read order from most to least specific. For (1, "A", "3") it is (1,"A","3"),
		/// (1,null,"3"), (1,null,null); with an app name but no version only (1,"A",v) and
		/// (1,null,v); with no app name just the key itself. Only -1 joins users 2, 1 and 0; other
		/// negatives get a single entry.
		/// </summary>
		internal static List<Tuple<int, string, string>> GetPriorityForRead(int user, string appName, string appVersion)
		{
			var priorityList = new List<Tuple<int, string, string>>();
			// ユーザー番号が負数の場合（-1）
			// チーム設定、ユーザー設定、SU共通設定の順で読み込む
			if (user == -1)
			{
				priorityList.AddRange(
					GetPriorityForRead(2, appName, appVersion));
				priorityList.AddRange(
					GetPriorityForRead(1, appName, appVersion));
				priorityList.AddRange(
					GetPriorityForRead(0, appName, appVersion));
			}
			// ユーザー番号が負数以外の場合
			else
			{
				priorityList.Add(Tuple.Create(user, appName, appVersion));

				// アプリ名が指定されている場合
				if (!string.IsNullOrEmpty(appName))
				{
					// アプリで共通の設定
					priorityList.Add(Tuple.Create(user, (string)null, appVersion));
					// アプリバージョンが指定されている場合
					if (!string.IsNullOrEmpty(appVersion))
					{
						// SUITE用設定
						priorityList.Add(Tuple.Create(user, (string)null, (string)null));
					}
				}
			}
			return priorityList;
		}

		/// <summary>
		/// False when the layer's file could not be written; a queued write counts as done.
		/// </summary>
		internal bool WriteSettings(int user, string appName, string appVersion)
		{
			if (isLocked)
			{
				// Keys are matched field by field, so each layer is written at most once however
				// many writes touch it during the batch.
				if (modifiedSettings.Find(queued => (queued.Item1 == user
					&& queued.Item2 == appName && queued.Item3 == appVersion)) == null)
				{
					modifiedSettings.Add(Tuple.Create(user, appName, appVersion));
				}
				return true;
			}
			else
			{
				// Outside a batch the layer file is written at once; GetSettings also builds the
				// layer if it is not cached.
				return GetSettings(user, appName, appVersion).WriteSettings();
			}
		}

		/// <summary>
		/// SUSettingsManager へのアクセスをロックする
		/// </summary>
		public void Lock()
		{
			// A plain flag, not a counter: nested transactions share it, and the first Unlock
			// writes the queue and ends the batch for all of them.
			isLocked = true;
		}

		/// <summary>
		/// SUSettingsManager へのアクセスを解除する
		/// </summary>
		public void Unlock()
		{
			// The flag is cleared after the flush, so the GetSettings calls below do not reload
			// from disk over the unsaved in-memory changes.
			foreach (var setting in modifiedSettings)
			{
				// A layer dropped from the cache by ClearSettings during the batch is built again
				// here before its write.
				GetSettings(setting).WriteSettings();
			}
			modifiedSettings.Clear();
			isLocked = false;
		}

		/// <summary>
		/// SUのバージョンを利用する製品であるか否か
		/// </summary>
		private bool IsVersionRequired()
		{
			return PreferenceSUCommon.Is3DxSUITE();
		}

		/// <summary>
		/// バージョンが未設定状態（exsetupに値が渡されていない状態）であるか否か
		/// </summary>
		private bool IsInvalidVersion(string version)
		{
			// With a version required, null and "" are both rejected; otherwise every value
			// passes, null included.
			return this.IsVersionRequired() && string.IsNullOrEmpty(version);
		}
	}
}
