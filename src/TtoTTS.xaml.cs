/*
 * Turns typed text into speech through the SAPI COM library, either playing it aloud or writing it
 * to a WAV file. Window_Loaded creates the voice, the file stream and the speak flags, and both
 * buttons depend on it having run first. The slider handlers copy rate and volume into the two
 * properties, and each button applies them to the voice just before speaking. The speed and volume
 * text boxes accept only unmodified digits, Backspace and the arrow keys, and Enter moves focus to
 * the matching slider.
 */
namespace SelmeTro
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Microsoft.Win32;
    using SpeechLib;

    public partial class TtoTTS : Window
    {
        /// <summary>
        /// Created once in Window_Loaded and reopened for every save, so each save writes to a
        /// fresh file.
        /// </summary>
        SpFileStream ttsFileStream;                     // SpFileStream对象用来对文件流进行读写。
        SpeechStreamFileMode ttsFileMode;               // SpeechStreamFileMode类型的值用来指定打开文件流的模式和对于文件的访问权限。
        SpObjectTokenClass ttsObjToken;                 // SpObjectTokenClass类对象用于创建、枚举、检查语音引擎的属性信息，保存在每种语言的语音库中。
        SpeechVoiceSpeakFlags ttsflag;                  // SpeechVoiceSpeakFlags值用来指定控制Speak方法和Speak命名使用的默认朗读选项。
        SpVoice ttsVoice;                               // SpVoice类根据文本内容创造语音，为进行语音合成提供对每种语言朗读的方法。
        /// <summary>
        /// Held as a field so the logging step after the dialog can read the final,
        /// extension-corrected FileName.
        /// </summary>
        private SaveFileDialog wavDlg;

        /// <summary>
        /// TTS语音合成速度值
        /// </summary>
        public int ttsRate { get; set; }

        /// <summary>
        /// TTS语音合成音量值
        /// </summary>
        public int ttsVolume { get; set; }

        public TtoTTS() { InitializeComponent(); }

        /// <summary>
        /// 语音合成页面加载事件
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Every speech object is created here rather than in the constructor, so the buttons
            // must not run before the window has loaded.
            ttsFileStream = new SpFileStreamClass();
            // SSFMCreateForWrite creates the target file, overwriting any existing file with the
            // same name.
            ttsFileMode = SpeechStreamFileMode.SSFMCreateForWrite;
            ttsObjToken = new SpObjectTokenClass();
            // Async makes Speak return at once, so the audition button does not block the UI; the
            // save path waits explicitly instead.
            ttsflag = SpeechVoiceSpeakFlags.SVSFlagsAsync;
            ttsVoice = new SpVoiceClass();

            // SAPI takes rate in the range -10 to 10 and volume in the range 0 to 100.
            ttsRate = 0;        // 默认合成速度为0
            ttsVolume = 100;    // 默认合成音量为100
        }

        /// <summary>
        /// 文本框输入事件--保存按钮
        /// </summary>
        private void btnTtsSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only an exactly empty string is rejected; text made only of spaces still goes on
                // to be spoken.
                if (tboxText.Text == "")
                {
                    MessageBox.Show(TryFindResource("strTtsErrorPrompt") as string,
                        TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // 调整音量
                ttsVoice.Volume = ttsVolume;

                // 调整速度
                ttsVoice.Rate = ttsRate;

                // 定义输出文件路径
                wavDlg = new SaveFileDialog();
                wavDlg.Filter = "All files (*.*)|*.*|wav files (*.wav)|*.wav";
                wavDlg.Title = "Save to a wav file.";
                // FilterIndex is 1-based, so 2 preselects the wav filter.
                wavDlg.FilterIndex = 2;
                wavDlg.RestoreDirectory = true;
                var isChsSel = wavDlg.ShowDialog();

                // 输出wav文件
                if (isChsSel == true)
                {
                    // 自动修正文件后缀为wav
                    string wavext = Path.GetExtension(wavDlg.FileName);
                    // For example, "speech" becomes "speech.wav", "speech.mp3" becomes
                    // "speech.wav", and "speech.WAV" is kept because the comparison ignores case.
                    if (wavext == "")
                    {
                        wavDlg.FileName += ".wav";
                    }
                    else if (wavext.ToLower() != ".wav")
                    {
                        wavDlg.FileName = Path.ChangeExtension(wavDlg.FileName, ".wav");
                    }
                    ttsFileStream.Open(wavDlg.FileName, ttsFileMode, false);
                    ttsVoice.AudioOutputStream = ttsFileStream;
                    ttsVoice.Speak(tboxText.Text, ttsflag);
                    // Speak is asynchronous, so without this wait Close would run while audio was
                    // still being written, cutting off the file.
                    ttsVoice.WaitUntilDone(-1);                 //等待转换结束
                    ttsFileStream.Close();
                    // Clearing the stream sends later audition playback back to the default audio
                    // device instead of the closed file.
                    ttsVoice.AudioOutputStream = null;
                }

                // A log line is written only when logging is enabled and the user actually chose a
                // file.
                if (CCommParameter.enableRecLogFlag)
                    if (isChsSel == true)
                    {
                        string strCmd = " [ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] "
                                        + TryFindResource("ttslogfn") + " [ " + wavDlg.FileName + " ] ";
                        CCommParameter.LogInstance.WriteLog(strCmd);
                    }
            }
            catch
            {
                // Any exception in the save path, including one thrown when the file cannot be
                // opened, shows this same prompt.
                MessageBox.Show(TryFindResource("ttsfilebusy") as string,
                    TryFindResource("panel_logdlgprompt") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Key.D0-Key.D9,Key.NumPad0-Key.NumPad9,Key.Back,Key.Left,Key.Right
        /// </summary>
        private void KeyInputSpaceDet(KeyEventArgs e)
        {
            // The range tests depend on D0 to D9 and NumPad0 to NumPad9 having consecutive values
            // in the Key enum.
            if (((int)e.Key >= (int)Key.D0 && (int)e.Key <= (int)Key.D9) 
                || ((int)e.Key >= (int)Key.NumPad0 && (int)e.Key <= (int)Key.NumPad9) 
                || (e.Key == Key.Back || e.Key == Key.Left || e.Key == Key.Right))
            {
                // Allowed keys are still blocked while Shift, Ctrl or Alt is held, so shifted
                // digit symbols cannot be typed.
                if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                    e.Handled = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 语音速度文本框键盘输入事件
        /// </summary>
        private void tboxTtsSpeed_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            KeyInputSpaceDet(e);

            // Enter is already marked handled by KeyInputSpaceDet, so it inserts nothing and only
            // moves focus.
            if (e.Key == Key.Enter) slTtsSpeed.Focus();
        }

        /// <summary>
        /// 语音音量文本框键盘输入事件
        /// </summary>
        private void tboxTtsVol_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            KeyInputSpaceDet(e);

            if (e.Key == Key.Enter) slTtsVol.Focus();
        }

        /// <summary>
        /// 语音速度滑块值改变事件
        /// </summary>
        private void slTtsSpeed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates, so a slider value of 2.7 gives a rate of 2.
            ttsRate = (int)slTtsSpeed.Value;
        }

        /// <summary>
        /// 语音音量滑块值改变事件
        /// </summary>
        private void slTtsVol_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ttsVolume = (int)slTtsVol.Value;
        }

        /// <summary>
        /// 文本框输入事件--试听按钮
        /// </summary>
        private void btnAudition_Click(object sender, RoutedEventArgs e)
        {
            if (tboxText.Text == "")
            {
                MessageBox.Show(TryFindResource("strTtsErrorPrompt") as string,
                    TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // 调整音量
            ttsVoice.Volume = ttsVolume;

            // 调整速度
            ttsVoice.Rate = ttsRate;

            // 朗读声音
            ttsVoice.Speak(tboxText.Text, ttsflag);
        }
    }
}
