using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;

namespace SettingUtilImpl.Model.UseCase
{
    /// <summary>シナリオ格納ディレクトリを管理し、プリファレンスJsonファイルへ反映する機能を提供します。</summary>
    internal class PreferenceSUScenarioDirectoryManager
    {
        /// <summary>設定情報に関わる情報（ユーザやバージョン情報）</summary>
        private int _user;
        private string _appName;
        private string _appVersion;
        /// <summary>
        /// インスタンスの初期化
        /// </summary>
        /// <param name="user"></param>
        /// <param name="appName"></param>
        /// <param name="appVersion"></param>
        public PreferenceSUScenarioDirectoryManager(int user, string appName, string appVersion)
        {
            _user = user;
            _appName = appName;
            _appVersion = appVersion;
        }

        /// <summary>
        /// SU設定を取得するwrapper
        /// </summary>
        private bool LoadSettings(out PreferenceSUData pref)
        {
            return PreferenceSU.LoadSettings(_user, _appName, _appVersion, new System.DateTime(), out pref, out _);
        }
        /// <summary>
        /// SU設定を書き込むwrapper
        /// </summary>
        private bool WriteSettings(PreferenceSUData pref)
        {
            return PreferenceSU.WriteSettings(_user, _appName, _appVersion, pref, out _);
        }

        /// <summary>
        /// シナリオ格納ディレクトリを追加する
        /// </summary>
        public bool AddScenarioDirectory(string scenarioLabel, string scenarioDir, string csvFilePath)
        {
            if (!LoadSettings(out PreferenceSUData pref))
            {
                return false;
            }
            if (!AddScenarioDirectoryImpl(pref, scenarioLabel, scenarioDir, csvFilePath))
            {
                return false;
            }
            return WriteSettings(pref);
        }
        /// <summary>
        /// シナリオディレクトリ情報の更新の実体
        /// </summary>
        private static bool AddScenarioDirectoryImpl(PreferenceSUData pref, string scenarioLabel, string scenarioDir, string csvFilePath)
        {
            // Null or empty folder and CSV arguments are skipped, so one call can add a single
            // folder, a CSV list, or both; a CSV file that can't be read fails the call.
            if (!string.IsNullOrEmpty(scenarioDir))
            {
                pref.ScenarioDirectoryList.Add(new PreferenceSUData.ScenarioInfo(scenarioDir, scenarioLabel));
            }
            if (!string.IsNullOrEmpty(csvFilePath))
            {
                if (!LoadScenarioDirectoryFromCsvFile(csvFilePath, out List<PreferenceSUData.ScenarioInfo> scenarioList))
                {
                    return false;
                }
                // Entries are appended without duplicate checks, so the same folder can be listed
                // more than once.
                pref.ScenarioDirectoryList.AddRange(scenarioList);
            }
            return true;
        }
        /// <summary>
        /// ラベルとディレクトリのペアが格納されたcsvファイルからディレクトリ一覧を取得し、SU設定情報に挿入する
        /// </summary>
        private static bool LoadScenarioDirectoryFromCsvFile(string csvFilePath, out List<PreferenceSUData.ScenarioInfo> scenarioList)
        {
            scenarioList = new List<PreferenceSUData.ScenarioInfo>();
            try
            {
                using (var parser = new TextFieldParser(csvFilePath))
                {
                    parser.SetDelimiters(new string[] { "," });
                    parser.HasFieldsEnclosedInQuotes = true;

                    while (!parser.EndOfData)
                    {
                        // Column 0 is the directory and column 1 the optional label; further
                        // columns are ignored.
                        string[] item = parser.ReadFields();
                        if (item != null && item.GetLength(0) >= 1)
                        {
                            scenarioList.Add(new PreferenceSUData.ScenarioInfo(item[0], item.GetLength(0) > 1 ? item[1] : null));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A file that can't be read to its end adds nothing.
                PreferenceSUCommon.Logger.Error(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// シナリオ格納ディレクトリを削除する
        /// </summary>
        public bool RemoveScenarioDirectory(string label)
        {
            if (!LoadSettings(out PreferenceSUData pref))
            {
                return false;
            }
            // An empty list is refused here because the removal below reads element [0].
            if (pref.ScenarioDirectoryList.Count < 1)
            {
                return false;
            }

            RemoveScenarioDirectoryImpl(pref, label);
            return WriteSettings(pref);
        }

        /// <summary>
        /// シナリオディレクトリ情報の更新の実体
        /// </summary>
        public static void RemoveScenarioDirectoryImpl(PreferenceSUData pref, string label)
        {
            // A null label removes all entries except the first.
            if (label == null)
            {
                pref.ScenarioDirectoryList = new List<PreferenceSUData.ScenarioInfo>() { pref.ScenarioDirectoryList[0] };
                return;
            }
            // [0]は削除対象外
            var firstScenario = pref.ScenarioDirectoryList[0];
            // Entries other than the first with the matching label are removed; if the list
            // empties anyway, the saved first entry is put back, so at least one entry remains.
            pref.ScenarioDirectoryList.RemoveAll(item => item != firstScenario && item.Label == label);
            if (pref.ScenarioDirectoryList.Count < 1)
            {
                pref.ScenarioDirectoryList.Add(firstScenario);
            }
        }
    }
}
