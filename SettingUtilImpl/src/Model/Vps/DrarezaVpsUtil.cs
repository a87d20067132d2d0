/*
 * Builds the file paths used to turn a temporary Creo2VPS parameter file into the instruction file
 * a VPS job folder uses, runs the converter executable, and then cleans up. Every path property is
 * derived from the injected Preference and returns an empty string when it is null.
 * ApplyCreo2VpsTempPrmToDrarezaVpsIni drives the flow: it calls RunCreo2VpsPre, which goes through
 * RunExeCommon, then copies the resulting ini into the job folder and optionally into application
 * data via CopyCreo2VpsFile, and finally calls RemoveTempFiles. The temporary prm or ini must
 * already be in the temporary directory before that call.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using SettingUtilImpl.Properties;
using InstallerHelper.DrarezaInstaller.Preference;

namespace SettingUtilImpl.Model.Vps
{
    /// <summary>
    /// VPS展開用ユーティリティ
    /// </summary>
    public class DrarezaVpsUtil
    {
        private readonly ILog _logger;
        /// <summary>
        /// May be null; each path property checks it first and returns an empty string instead of
        /// throwing.
        /// </summary>
        private readonly Preference _preference;

        public DrarezaVpsUtil(Preference preference)
        {
            _preference = preference;
            _logger = PreferenceSU.GetLogger(typeof(Preference));
        }

        /// <summary>
        /// Creo2vps 初期値ファイルパス
        /// </summary>
        public string Creo2VpsDefaultIniPath
        {
            get
            {
                if (_preference == null)
                {
                    return "";
                }

                // Path.Combine joins the module directory with the configured relative path; if
                // the configured path is rooted, it is used as is.
                return Path.Combine(_preference.AsfalisModuleDirectory, _preference.ApplicationConfiguration.DrarezaVpsOption.Creo2vpsDefaultIniPath);
            }
        }


        /// <summary>
        /// Creo2VPS 変換指示書が最後に使用されたファイルへのパス
        /// </summary>
        public string Creo2VpsIniPath
        {
            get
            {
                if (_preference == null)
                {
                    return "";
                }

                // Only the file name of the configured default is kept, so the last-used copy sits
                // in the product application data folder under the same name, e.g. a default of
                // "conf\a.ini" gives "a.ini" there.
                string initFileName = Path.GetFileName(_preference.ApplicationConfiguration.DrarezaVpsOption.Creo2vpsDefaultIniPath);
                return _preference.GetPathInProductApplicationData(initFileName);
            }
        }

        /// <summary>
        /// Creo2vps 変換指示書 一時ファイルへのパス
        /// </summary>
        public string Creo2VpsIniTempPath
        {
            get
            {
                if (_preference == null)
                {
                    return "";
                }

                string initFileName = Path.GetFileName(_preference.ApplicationConfiguration.DrarezaVpsOption.Creo2vpsDefaultIniPath);
                // Same file name as the default ini, but in the temporary directory; this is the
                // file the converter writes and the job folder receives.
                return Path.Combine(_preference.GetTemporaryDirectory(), initFileName);
            }
        }

        /// <summary>
        /// Creo2VPS テンポラリパラメータファイルへのパス
        /// </summary>
        public string Creo2VpsPrmTempPath
        {
            get
            {
                if (_preference == null)
                {
                    return "";
                }

                // Derived from the temporary ini path by swapping the extension, e.g.
                // "<temp>\a.ini" becomes "<temp>\a.prm", so both temporary files share a base
                // name.
                return Path.ChangeExtension(Creo2VpsIniTempPath, ".prm");
            }
        }

        #region creo2vps ログ
        //  変換指示書→パラメータファイル変換
        /// <summary>
        /// Creo2VPS ログファイル Ini to Prm
        /// </summary>
        public string Creo2VpsPreLogIniToPrmPath
        {
            get
            {
                if (_preference == null)
                {
                    return "";
                }

                // Fixed name in the temporary directory, for the ini-to-prm direction of the
                // converter.
                return Path.Combine(_preference.GetTemporaryDirectory(), "creo2vpsPre_ini2prm.log");
            }
        }

        //  パラメータファイル→変換指示書変換
        /// <summary>
        /// Creo2VPS ログファイル Prm to Ini
        /// </summary>
        public string Creo2VpsPreLogPrmToIniPath
        {
            get
            {
                if (_preference == null)
                {
                    return "";
                }

                // Log for the prm-to-ini direction, which is the one
                // ApplyCreo2VpsTempPrmToDrarezaVpsIni runs.
                return Path.Combine(_preference.GetTemporaryDirectory(), "creo2vpsPre_prm2ini.log");
            }
        }
        #endregion

        /// <summary>
        /// テンポラリファイルを削除
        /// </summary>
        public void RemoveTempFiles()
        {
            // Covers both logs and both temporary inputs and outputs; each path is tried on its
            // own, so one failed delete does not stop the rest. With a null Preference every path
            // is empty, File.Exists returns false, and nothing is deleted.
            List<string> tempFiles = new List<string>()
                     {
                        Creo2VpsPreLogIniToPrmPath,
                        Creo2VpsPreLogPrmToIniPath,
                        Creo2VpsPrmTempPath,
                        Creo2VpsIniTempPath,
                     };

            tempFiles.ForEach((item) =>
            {
                RemoveTempFilesImpl(item);
            });
        }

        /// <summary>
        /// テンポラリファイルを削除
        /// </summary>
        /// <param name="path">ファイルパス</param>
        private void RemoveTempFilesImpl(string path)
        {
            try
            {
                //ファイルが存在する場合、削除する
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                // The failure is only logged as a warning and swallowed, so cleanup never throws
                // to the caller.
                _logger.Warn(string.Format("Falied to remove temp file {0}", path));
                _logger.Warn(ex.Message);
            }
        }

        /// <summary>
        /// Copy Creo2VPS File
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="copyOnlyIfNoExist"></param>
        /// <returns></returns>
        public bool CopyCreo2VpsFile(string from, string to, bool copyOnlyIfNoExist)
        {
            try
            {
                // Copies unless copyOnlyIfNoExist is set and the target already exists; in that
                // case nothing is copied and the method still returns true.
                if (!copyOnlyIfNoExist || !File.Exists(to))
                {
                    // Overwrite is allowed, so an existing target is replaced whenever the copy
                    // happens.
                    File.Copy(from, to, true);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(string.Format("Failed to copy {0} to {1}.", from, to));
                _logger.Error(string.Format("{0}.", ex.Message));
                // Any copy error, such as a missing source or a locked target, is logged and
                // reported as false rather than thrown.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creo2VPS 一時パラメータファイルをVPS実行に使用するファイルに適用
        /// </summary>
        /// <returns>
        /// 処理に成功しすると true <br />
        /// 失敗すると false を返す。
        /// </returns>
        public bool ApplyCreo2VpsTempPrmToDrarezaVpsIni(string jobWorkDir)
        {
            // Stays 0 when no temporary parameter file exists, which counts as success and lets
            // the existing temporary ini be copied unchanged.
            var ret = 0;
            try
            {
                //VPSJOBディレクトリが作成されていないなら、作成する。
                if (!Directory.Exists(jobWorkDir))
                {
                    // CreateDirectory also creates any missing parent folders.
                    Directory.CreateDirectory(jobWorkDir);
                }

                // The converter runs only when the temporary prm exists; it reads the prm, writes
                // the temporary ini and logs to the prm-to-ini log.
                if (File.Exists(Creo2VpsPrmTempPath))
                {
                    // PRMファイルをVPSジョブフォルダを書き換える。
                    ret = RunCreo2VpsPre(Creo2VpsPrmTempPath, Creo2VpsIniTempPath, Creo2VpsPreLogPrmToIniPath);

                    if (ret != 0)
                    {
                        var message =
                            string.Format(Resources.Creo2VpsPreExeFailed, ret);
                        // Negative codes are errors shown to the user in a message box; positive
                        // codes are only logged as warnings and the flow continues, e.g. exit code
                        // 2 still copies the ini and returns true.
                        if (ret < 0)
                        {
                            _logger.Error(message);
                            MessageBox.Show(message);
                        }
                        else
                        {
                            _logger.Warn(message);
                        }
                    }
                }

                //処理に失敗しても、
                if (ret >= 0)
                {
                    // An instruction file already in the job folder is replaced.
                    File.Copy(Creo2VpsIniTempPath, Path.Combine(jobWorkDir, Path.GetFileName(Creo2VpsIniPath)), true);
                    // Saving into application data overwrites the last-used instruction file;
                    // CopyCreo2VpsFile only logs a failure, so it does not change ret or the
                    // return value.
                    if (_preference.SavePreviousTranslationOption)
                    {
                        //処方情報をDiproProduct.Configurationにコピー
                        CopyCreo2VpsFile(Creo2VpsIniTempPath, Creo2VpsIniPath, false);
                    }
                }

                // テンポラリファイルを削除
                RemoveTempFiles();
            }
            catch (Exception ex)
            {
                // An exception skips the remaining copies and the temporary-file cleanup, leaving
                // those files in place, and forces a false result.
                _logger.Error("Failed to apply parameter file to drareza vps ini");
                _logger.Error(ex.Message);
                ret = -1;
            }
            // Returns true when the converter was skipped (no temporary parameter file, so ret
            // stays 0) or exited with a positive code; a negative code, including -1 for a
            // missing executable, or an exception gives false.
            return ret >= 0;
        }

        /// <summary> VPS 展開(mechanica pre要素ファイル)実行ファイルパス </summary>
        public string Creo2VpsPreExepath
        {
            get
            {
                if (_preference == null)
                {
                    return "";
                }

                // The three executable paths are resolved the same way, relative to the module
                // directory.
                return Path.Combine(_preference.AsfalisModuleDirectory, _preference.ApplicationConfiguration.DrarezaVpsOption.Creo2vpsPreExePath);
            }
        }

        /// <summary> VPS 展開(mechanica edit要素ファイル)実行ファイルパス </summary>
        public string Creo2VpsEditExepath
        {
            get
            {
                if (_preference == null)
                {
                    return "";
                }

                return Path.Combine(_preference.AsfalisModuleDirectory, _preference.ApplicationConfiguration.DrarezaVpsOption.Creo2vpsEditExePath);
            }
        }

        /// <summary> VPS 展開(mechanica after要素ファイル)実行ファイルパス </summary>
        public string Creo2VpsAfterExepath
        {
            get
            {
                if (_preference == null)
                {
                    return "";
                }

                return Path.Combine(_preference.AsfalisModuleDirectory, _preference.ApplicationConfiguration.DrarezaVpsOption.Creo2vpsAfterExePath);
            }
        }

        /// <summary>
        /// ファイルの存在を確認する。
        /// </summary>
        /// <param name="path">存在を確認するパス</param>
        /// <returns>ファイルが存在すると :true <br />存在しないと :false</returns>
        private bool CheckFileExsitence(string path)
        {
            // Logs the missing path as an error before returning false.
            if (!File.Exists(path))
            {
                _logger.Error(string.Format("File does not exist. ({0})", path));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 変換指示書="-i "<paramref name="inputPath" />"-o"<paramref name="outputPath" />→実行ファイルを起動
        /// </summary>
        /// <param name="inputPath">入力ファイルのパス</param>
        /// <param name="outputPath">出力ファイルのパス</param>
        /// <param name="logfilePath">ログのパス</param>
        /// <returns>終了コード</returns>
        public int RunCreo2VpsPre(string inputPath, string outputPath, string logfilePath)
        {
            // Builds e.g. -i "<prm>" -o "<ini>" -L "<log>"; each path is quoted so spaces in
            // folder names survive.
            var args = string.Format("-i \"{0}\" -o \"{1}\" -L \"{2}\"", inputPath, outputPath, logfilePath);

            return RunExeCommon(Creo2VpsPreExepath, args);
        }

        /// <summary>
        /// 実行ファイルを起動
        /// </summary>
        /// <param name="exePath">実行ファイルのパス</param>
        /// <param name="arguments">引数</param>
        /// <returns>終了コード</returns>
        private int RunExeCommon(string exePath, string arguments)
        {
            // When the existence check fails, nothing is started and -1 comes back, which callers
            // treat as an error.
            if (!CheckFileExsitence(Creo2VpsPreExepath))
            {
                return -1;
            }
            // Runs without a console window and without the shell, so exePath must point at an
            // executable file rather than a document.
            var ps = new ProcessStartInfo
            {
                FileName = exePath,
                Arguments = arguments,
                CreateNoWindow = true,
                UseShellExecute = false,
            };
            using (var process = Process.Start(ps))
            {
                // Blocks the calling thread until the converter exits; its exit code is returned
                // unchanged.
                if (process != null) process.WaitForExit();

                return process.ExitCode;
            }
        }
    }
}
