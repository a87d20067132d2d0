/*
 * Builds one settings object from several priority levels. The levels from GetPriorityForRead are
 * reversed and loaded in that order. The first level that loads becomes the result, and each later
 * one is laid over it with OverwriteSettings.
 */
using System;
using System.Linq;

namespace SettingUtilImpl.Model.UseCase
{
    /// <summary>ユーザ毎のSU優先度を考慮したSU設定の読み込み機能を提供します。</summary>
    internal class PreferenceSUSettingsLoaderRecursively : IPreferenceSUSettingsLoaderRecursively
    {
        /// <summary>SU設定を取得する<see cref="IPreferenceSUSettingsLoader"/></summary>
        private IPreferenceSUSettingsLoader SettingsLoader { get; }

        /// <summary>
        /// インスタンスの初期化
        /// </summary>
        /// <param name="settingsLoader">SU設定を取得する<see cref="IPreferenceSUSettingsLoader"/></param>
        public PreferenceSUSettingsLoaderRecursively(IPreferenceSUSettingsLoader settingsLoader)
        {
            SettingsLoader = settingsLoader;
        }

        /// <summary>
        /// 優先度順にユーザ、マシン共通の情報が格納されているファイルからSU設定を取得する。複数取得できた場合は取得順と逆優先度でマージする。
        /// </summary>
        public bool LoadSettingsRecursively(int user, string appName, string appVersion, out PreferenceSUData pref)
        {
            pref = null;
            var prefList = SUSettingsManager.GetPriorityForRead(user, appName, appVersion);
            prefList.Reverse();
            foreach (var priority in prefList)
            {
                if (!SettingsLoader.LoadSettings(priority.Item1, priority.Item2, priority.Item3, default, out PreferenceSUData newPref, out _))
                {
                    // A level that fails to load is skipped, except the last one, which falls back
                    // to empty data built from its defined path.
                    if (!priority.Equals(prefList.Last()))
                    {
                        continue;
                    }
                    newPref = new PreferenceSUData(null, PreferenceSUCommon.CreateSUPreferenceDataDefinedPath(priority.Item1, appName, appVersion));
                }
                if (pref == null)
                {
                    pref = newPref;
                }
                else
                {
                    PreferenceSUDataExtensions.OverwriteSettings(pref, newPref);
                }
            }
            // Because the last level always yields data, this is false only when
            // GetPriorityForRead returns no levels.
            return pref != null;
        }
    }
}
