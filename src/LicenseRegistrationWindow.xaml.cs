/*
 * Dialog that shows the current license state and takes a license key. The constructor localizes
 * the labels, builds the information text from MainWindow's static licenseKey, computerName and
 * userName, and fills the text box with the stored key. Register trims the input and passes it to
 * ValidateLicenseKey. On success it stores the key in MainWindow.licenseKey and closes with
 * DialogResult true; a rejected key clears MainWindow.licenseKey and shuts the whole application
 * down. Cancel, or Escape in the key box, closes the dialog with DialogResult false.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FileTimeChanger
{
    public partial class LicenseRegistrationWindow : Window
    {
        /// <summary>
        /// Becomes true only after a key passes validation in this dialog; a rejected key resets it
        /// to false.
        /// </summary>
        public bool IsRegistered { get; private set; }

        public LicenseRegistrationWindow()
        {
            InitializeComponent();
            InitializeLocalization();
            // The registered or unregistered wording is chosen from MainWindow.licenseKey at
            // construction time, so it shows the state before anything is typed here.
            SetupInformationText();

            // ウィンドウが表示された後にフォーカスを設定
            this.Loaded += (s, e) =>
            {
                LicenseKeyTextBox.Focus();
            };

            // A stored key, if there is one, is shown for editing; otherwise the box starts empty.
            LicenseKeyTextBox.Text = MainWindow.licenseKey != null ? MainWindow.licenseKey : string.Empty;
        }

        private void SetupInformationText()
        {
            try
            {
                string infoMessage;
                // There are four message variants: Japanese or other language, times whether a key
                // is already stored. The 30-day trial length is written into the text itself.
                if (LocalizationHelper.IsJapanese)
                {
                    if (string.IsNullOrEmpty(MainWindow.licenseKey))
                    {
                        infoMessage = "ライセンスが「未登録」です。" + Environment.NewLine + Environment.NewLine +
                        "【ライセンス登録方法】" + Environment.NewLine +
                        "1. 以下のサイトよりライセンスキーを購入" + Environment.NewLine +
                        "　　https://www.software-shop.example/software/file-time-changer/" + Environment.NewLine +
                        "2. 購入したライセンスキーを、以下のテキスト欄に入力" + Environment.NewLine +
                        "3. 正常に登録されると、以下の制限機能が解除されます。" + Environment.NewLine +
                        $"　・試用期間は{30}日間" + Environment.NewLine +
                        "　・期限切れの場合、ファイルの「変更日」以外は編集不可";
                    }
                    else
                    {
                        infoMessage = "ライセンス：登録済み" + Environment.NewLine + Environment.NewLine +
                        "【ライセンス所有者情報】" + Environment.NewLine +
                        $"　コンピュータ名: {MainWindow.computerName}" + Environment.NewLine +
                        $"　ユーザー名: {MainWindow.userName}" + Environment.NewLine + Environment.NewLine +
                        "※ライセンスキーは無くさないよう大切に保管してください。";
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(MainWindow.licenseKey))
                    {
                        infoMessage = "The license is \"unregistered.\"" + Environment.NewLine + Environment.NewLine +
                        "【How to Register】" + Environment.NewLine +
                        "1. Purchase a license key from the following site:" + Environment.NewLine +
                        "　　https://www.software-shop.example/software/file-time-changer/" + Environment.NewLine +
                        "2. Enter the purchased license key in the text box below" + Environment.NewLine +
                        "3. Once you have successfully registered, the following restrictions will be lifted:" + Environment.NewLine +
                        $"　- The trial period is {30} days." + Environment.NewLine +
                        "　- After expiration, editing is restricted except for file modified dates.";
                    }
                    else
                    {
                        infoMessage = "License: Registered" + Environment.NewLine + Environment.NewLine +
                        "<License Owner Information>" + Environment.NewLine +
                        $"  Computer Name: {MainWindow.computerName}" + Environment.NewLine +
                        $"  User Name: {MainWindow.userName}" + Environment.NewLine + Environment.NewLine +
                        "* Please keep your license key safe and secure.";
                    }
                }
                // Any exception while building the text is swallowed, which leaves
                // InformationTextBox as it was.
                InformationTextBox.Text = infoMessage;
            }
            catch (Exception)
            {
            }
        }

        private void InitializeLocalization()
        {
            try
            {
                // Any failure here is swallowed, so the window keeps whatever titles and captions
                // it had before.
                if (LocalizationHelper.IsJapanese)
                {
                    this.Title = $"{MainWindow.aplTitle} - ライセンス登録";
                    LicenseKeyLabel.Text = "ライセンスキー:";
                    RegisterButton.Content = "登録";
                    CancelButton.Content = "キャンセル";
                }
                else
                {
                    this.Title = $"{MainWindow.aplTitle} - License Registration";
                    LicenseKeyLabel.Text = "License Key:";
                    RegisterButton.Content = "Register";
                    CancelButton.Content = "Cancel";
                }
            }
            catch (Exception)
            {
            }
        }

        private void LicenseKeyTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Input made only of whitespace keeps Register disabled, which matches the trimmed
            // empty check in RegisterButton_Click.
            RegisterButton.IsEnabled = !string.IsNullOrWhiteSpace(LicenseKeyTextBox.Text);
        }

        private void LicenseKeyTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enterキーが押されたら登録を実行
                if (RegisterButton.IsEnabled)
                {
                    // The click handler is called directly only when the button is enabled, so
                    // Enter on blank input does nothing. Marking the key as handled stops it from
                    // going any further.
                    RegisterButton_Click(sender, e);
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                // Escキーが押されたらキャンセルを実行
                CancelButton_Click(sender, e);
                e.Handled = true;
            }
        }

        private void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Trimming means the stored key never carries leading or trailing spaces.
                string licenseKey = LicenseKeyTextBox.Text?.Trim();
                if (string.IsNullOrEmpty(licenseKey))
                {
                    ShowErrorMessage(LocalizationHelper.IsJapanese ? "ライセンスキーを入力してください。" : "Please enter a license key.");
                    return;
                }

                // ライセンスキーの検証
                bool isValid = ValidateLicenseKey(licenseKey);

                if (isValid)
                {
                    // ライセンス情報を保存
                    MainWindow.licenseKey = licenseKey;
                    IsRegistered = true;

                    ShowSuccessMessage(LocalizationHelper.IsJapanese ? "ライセンスキーが正常に登録されました。" : "License key has been successfully registered.");
                    // The caller that opened the dialog gets true as its result.
                    DialogResult = true;
                    Close();
                }
                else
                {
                    // After the warning, a rejected key clears the stored key and ends the
                    // application through Shutdown instead of letting the user try again.
                    ShowErrorMessage(LocalizationHelper.IsJapanese ? "無効なライセンスキーです。" : "Invalid license key.");
                    IsRegistered = false;
                    MainWindow.licenseKey = null;
                    App.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the steps above are shown as a warning, and the dialog stays
                // open.
                ShowErrorMessage(LocalizationHelper.IsJapanese ? $"ライセンス登録中にエラーが発生しました: {ex.Message}" : $"An error occurred during license registration: {ex.Message}");
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Being static, this can check a key without a window instance. Whitespace-only input
        /// fails at once. Otherwise the key is passed to ClassEncrypt.DecryptString together with
        /// the executing assembly's simple name, and any non-empty result counts as valid. Every
        /// exception becomes false, so callers only ever get a yes or no answer.
        /// </summary>
        internal static bool ValidateLicenseKey(string licenseKey)
        {
            try
            {
                // ライセンスキーの形式チェック
                if (string.IsNullOrWhiteSpace(licenseKey))
                    return false;

                try
                {
                    var assemblyName = Assembly.GetExecutingAssembly().GetName();
                    string? decrypted = ClassEncrypt.DecryptString(licenseKey, assemblyName.Name);
                    // A null result is turned into an empty string, so null and "" both count as
                    // invalid.
                    if (string.IsNullOrEmpty(decrypted ?? string.Empty))
                        return false;

                    // 検証が成功した場合はtrueを返す
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Failures use a warning icon and an error title; the success helper below uses an
        /// information icon. Both pick the title by language.
        /// </summary>
        private void ShowErrorMessage(string message)
        {
            MessageBox.Show(message,
                            LocalizationHelper.IsJapanese ? "ライセンス登録エラー" : "License Registration Error",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
        }

        private void ShowSuccessMessage(string message)
        {
            MessageBox.Show(message,
                            LocalizationHelper.IsJapanese ? "ライセンス登録" : "License Registration",
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
        }
    }
}
