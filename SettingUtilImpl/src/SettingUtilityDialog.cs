/*
 * Opens the settings window modally for one app and version, after choosing the version to show,
 * the UI language and the list of installed versions to offer. A folder picker callback reaches
 * the view model through UserInteraction, and the window closes when the view model raises
 * RequestClose. Show blocks until the window closes and then returns 0.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using SettingUtilImpl.ViewModel;
using System;
using System.Linq;
using Elysium.ApplicationBase;
using SettingUtilImpl.View;
using SettingUtilImpl.Model;
using System.Threading;
using System.Globalization;
using System.Windows;

namespace SettingUtilImpl
{
	/// <summary>
	/// SU設定ダイアログを表示する
	/// </summary>
	public class SettingUtilityDialog
	{
		// 設定画面用のコールバック関数
		protected static UserInteraction UserInteraction
		{
			get
			{
				// A new callback object is built on every read of this property.
				return new UserInteraction()
				{
					// ディレクトリ選択ダイアログを表示する
					DirectorySelectionFunc = (currentSelection, message) =>
					{
						var result = new UserInteraction.DirectorySelectionResult();

						// 参照ボタンが押下されたときの処理
						var dlg = new CommonOpenFileDialog()
						{
							IsFolderPicker = true,
							InitialDirectory = currentSelection,
							Title = message,
						};
						// フォルダ選択画面が開く
						if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
						{
							result.IsOk = true;

							// 選択したフォルダのパスが返る
							result.SelectedPath = dlg.FileName;
						}

						return result;
					}
				};
			}
		}

		/// <summary>
		/// SU設定ダイアログを表示する
		/// </summary>
		/// <param name="appName">APP_ID</param>
		/// <param name="appVersion">APP_VERSION</param>
		/// <param name="user">ユーザー番号</param>
		/// <param name="cadId">CADID</param>
		/// <param name="licenseOnly">ライセンスタブのみ表示する</param>
		public static int Show(string appName, string appVersion, string givenLanguage, int user = -1, string cadId = null, bool licenseOnly = false,
			Func<IntPtr, bool> activateDialogFunc = null)
		{
			// SUITEから呼び出されたか否か
			var isSuiteRelated = !string.IsNullOrEmpty(appVersion);

			// 画面で利用するバージョン値
			var useAppVersion = (string.IsNullOrEmpty(appName) && !isSuiteRelated) ? PreferenceSU.LatestVersion.Version : appVersion;

			// ライセンスタブに表示するバージョンのリスト
			var installedVersions = isSuiteRelated ? null : PreferenceSU.InstalledVersions.Select(v => v.Version);

			// 渡された言語情報を設定し、未指定時は設定済みの言語情報を設定
			var language = givenLanguage ?? (new PreferenceLoader().Load(appName: appName, version: useAppVersion).Language);
			// ?? replaces only null, so an empty givenLanguage skips the loader and leaves the UI
			// culture unchanged; an unknown culture name makes the CultureInfo constructor throw.
			if (!string.IsNullOrEmpty(language))
			{
				// Set before the view model and window are created, so resource lookups made while
				// building them use this language.
				Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
			}

			var viewModel = new PreferenceViewModel(appName, useAppVersion, user: user, userInteraction: UserInteraction, versions: installedVersions, licenseOnly: licenseOnly);

			// CADIDが渡されている場合
			if (cadId != null)
			{
				// Any non-null id is passed on, including an empty string.
				viewModel.SetSelectedCadPreferenceViewModelFromCadId(cadId);
			}

			var window = new PreferenceWindow() { DataContext = viewModel };
			viewModel.RequestClose += (sender, e) => window.Close();

			// SU設定ダイアログの表示後最初のアクティベーションは描画完了後に行う必要がある
			if (activateDialogFunc != null)
			{
				window.ContentRendered += (sender, e) => activateDialogFunc(window.Handle);
			}

			// Blocks until the window closes; the result of the dialog is not used, and the status
			// is always 0.
			window.ShowDialog();

			return 0;
		}
	}
}
