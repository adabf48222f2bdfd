/*
 * A window that gathers .wav files from a chosen folder, converts them to MP3 on a worker thread
 * and moves each finished entry from the input list to the output list. Window_Loaded must run
 * first, because it creates the two observable collections bound to the list views that every
 * handler uses. The start handler sets isConverting and launches WavToMp3ProcessThread, which
 * changes the collections, progress bar and layout only through Dispatcher.Invoke. The flag then
 * blocks folder changes, removals and a second start until the worker's finally block clears it.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using System.Threading;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Threading;

namespace SelmeTro.WavToMp3
{
    public partial class WavConverterToMp3 : Window
    {
        /// <summary>
        /// Height of grid row 4 (the progress area), saved at load so the start handler can show
        /// the row again after it has been collapsed to zero.
        /// </summary>
        public GridLength processHightVal { get; set; }

        ObservableCollection<WavToMp3FilesList> wavFiles;

        ObservableCollection<WavToMp3FilesList> wavOutFiles;

        string inputPath;

        string outputPath;

        /// <summary>
        /// Set on the UI thread before the worker starts and cleared through the dispatcher when
        /// the worker ends, whether it succeeds or fails.
        /// </summary>
        bool isConverting;

        public WavConverterToMp3()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            wavFiles = new ObservableCollection<WavToMp3FilesList>();
            this.lvCtlWavFileLst.ItemsSource = wavFiles;

            wavOutFiles = new ObservableCollection<WavToMp3FilesList>();
            this.lvCtlWavOutFileLst.ItemsSource = wavOutFiles;

            pmentAudioFileRemoveCtl.IsEnabled = false;
            btnCtlWavtomp3Start.IsEnabled = false;

            // Remember the designed height before collapsing the row, because the start handler
            // restores it from this value.
            this.processHightVal = this.gridHightCtl.RowDefinitions[4].Height;
            this.gridHightCtl.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Pixel);
            progressbCtl.Visibility = System.Windows.Visibility.Hidden;
        }

        private void btnCtlEnterFilesPath_Click(object sender, RoutedEventArgs e)
        {
            if (isConverting) return;
            System.Windows.Forms.FolderBrowserDialog displayPath = new System.Windows.Forms.FolderBrowserDialog();
            displayPath.Description = (this.TryFindResource("btnTextWavToMp3InPath") as string).Replace("...", "");
            displayPath.ShowDialog();

            // A cancelled dialog leaves SelectedPath empty, so the current list and inputPath stay
            // as they were.
            if (displayPath.SelectedPath != string.Empty)
            {
                wavFiles.Clear();
                inputPath = displayPath.SelectedPath;

                int i = 0;

                // Only the top level of the folder is scanned. A file is kept when its last three
                // characters match "wav" in any case, so "a.WAV" is listed, and entries are
                // numbered from 1 in scan order.
                foreach (var path in System.IO.Directory.GetFiles(inputPath))
                {
                    if (path.Substring(path.Length - 3, 3).ToLower() == "wav")
                    {
                        WavToMp3FilesList fileList = new WavToMp3FilesList(++i, path);
                        wavFiles.Add(fileList);
                    }
                }
            }
            // These two controls are enabled only while at least one file is listed.
            pmentAudioFileRemoveCtl.IsEnabled = wavFiles.Count > 0;
            btnCtlWavtomp3Start.IsEnabled = wavFiles.Count > 0;
        }

        private void btnCtlOutFilesPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog displayPath = new System.Windows.Forms.FolderBrowserDialog();
            displayPath.Description = (this.TryFindResource("btnTextWavToMp3OutPath") as string).Replace("...", "");
            displayPath.ShowDialog();

            if (displayPath.SelectedPath != string.Empty)
            {
                outputPath = displayPath.SelectedPath;

                // Keep the label text before the first colon and append the new path, for example
                // "Output: C:\old" becomes "Output:  D:\new".
                string[] tempstr = (this.lbFileOutPath.Content as string).Split(':');

                lbFileOutPath.Content = tempstr[0] + ":  " + outputPath;
            }
        }

        delegate void SetProgressBarHandle(int value);

        /// <summary>
        /// 设置进度条
        /// </summary>
        /// <param name="value">进度条的值</param>
        private void SetProgressBar(int value)
        {
            // If called from the worker, the call is re-sent to the window's thread with Invoke,
            // which waits for it to finish, and on that thread the value is set directly.
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(new SetProgressBarHandle(SetProgressBar), value);
            }
            else
            {
                this.progressbCtl.Value = value;
            }
        }

        private void WavToMp3ProcessThread()
        {
            WavToMp3 wavConv = new WavToMp3();

            try
            {
                bool processFlag = false;
                int processValue = 0;

                // The index never advances. Each pass converts the first entry and then removes it
                // on the UI thread, so the next check sees a shorter list, and the loop ends when
                // the list is empty.
                for (int i = 0; i < wavFiles.Count; )
                {
                    // With no output folder chosen, the MP3 is written next to the source, in
                    // inputPath followed by a backslash.
                    wavConv.ConvertWavMP3(wavFiles[i].wavFileName, true, outputPath == null ? inputPath + @"\" : outputPath);

                    string[] tempstr = wavFiles[i].wavFileName.Split('\\');
                    // With no output folder, the shown name keeps the input folder, for example
                    // "C:\rec\a.wav" becomes "C:\rec\a.mp3". With an output folder, only the file
                    // name is kept.
                    wavFiles[i].wavFileName = (outputPath == null ? inputPath + @"\" : "") + tempstr[tempstr.Length - 1].Replace(".wav", ".mp3");

                    // processValue counts finished files. The start handler set Maximum to the
                    // starting count, so after three files the bar reads 3 of 3.
                    processValue++;
                    SetProgressBar(processValue);

                    // Invoke at Send priority waits until the entry has moved, so wavFiles[i]
                    // still refers to the same item when it is read inside the delegate, and the
                    // list is shorter before the loop checks again.
                    this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(delegate
                    {
                        wavOutFiles.Add(wavFiles[i]);
                        wavFiles.RemoveAt(i);
                    }));

                    processFlag = true;
                }

                //完成动作
                this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(delegate
                {
                    // Collapse the progress row again once all files are done.
                    this.gridHightCtl.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Pixel);
                }));

                // A log entry is written only if logging is enabled and at least one file was
                // converted. TryFindResource checks the calling thread, so the lookups here and
                // for the message below run on the window's.
                if (CCommParameter.enableRecLogFlag && processFlag)
                {
                    string strtemp = " [ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] "
                        + (this.Dispatcher.Invoke(() => this.TryFindResource("btnTextlogwmp3ctn")) as string) + " [ "
                        + processValue + " ] "
                        + (this.Dispatcher.Invoke(() => this.TryFindResource("btnTextlogwmp3")) as string) + " [ "
                        + ((outputPath == null) ? (inputPath + @"\") : outputPath)
                        + " ] ";

                    CCommParameter.LogInstance.WriteLog(strtemp);
                }

                this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(delegate { MessageBox.Show(this.TryFindResource("strWavToMp3Comper") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Asterisk); }));
            }
            catch (Exception error)
            {
                // Any exception stops the remaining files. Its details are written to an error log
                // under the application's base folder, and then the progress row is hidden and the
                // message is shown on the UI thread.
                CreateLogFiles createLogFile = new CreateLogFiles();
                createLogFile.ErrorLog(AppDomain.CurrentDomain.BaseDirectory, error.ToString() + " " + error.StackTrace + "  " + error.Source);
                this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(delegate
                {
                    this.gridHightCtl.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Pixel);
                    MessageBox.Show(error.Message, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Error);
                }));
            }
            finally
            {
                // Clearing the flag in finally re-opens the guarded handlers after both success
                // and failure.
                this.Dispatcher.Invoke(new ThreadStart(delegate { isConverting = false; }));
                GC.SuppressFinalize(wavConv);
            }
        }

        private void btnCtlWavtomp3Start_Click(object sender, RoutedEventArgs e)
        {
            if (isConverting) return;
            // A start with an empty list only shows a notice and leaves the layout unchanged.
            if (wavFiles.Count == 0)
            {
                MessageBox.Show(this.TryFindResource("strWavToMp3FileNull") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Question);
            }
            else
            {
                // Each run begins with an empty output list, so only the files of this run appear
                // there.
                wavOutFiles.Clear();

                this.gridHightCtl.RowDefinitions[4].Height = this.processHightVal;
                this.progressbCtl.Visibility = System.Windows.Visibility.Visible;
                this.progressbCtl.Minimum = 0;
                this.progressbCtl.Maximum = wavFiles.Count;

                // The flag is set on the UI thread before Start, so a second click can't start
                // another worker before this one has run.
                Thread thread = new Thread(new ThreadStart(delegate { WavToMp3ProcessThread(); }));
                isConverting = true;
                thread.Start();
            }
        }

        private void lvCtlWavFileLst_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click with nothing selected opens the input folder picker, and one on a
            // selected row removes that row unless a conversion is running.
            if (lvCtlWavFileLst.SelectedIndex == -1)
            {
                btnCtlEnterFilesPath_Click(null, null);
            }
            else if (!isConverting)
            {
                wavFiles.RemoveAt(lvCtlWavFileLst.SelectedIndex);
                pmentAudioFileRemoveCtl.IsEnabled = wavFiles.Count > 0;
                btnCtlWavtomp3Start.IsEnabled = wavFiles.Count > 0;
            }
        }

        private void lvCtlWavOutFileLst_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click with nothing selected opens the output folder picker, and one on a
            // selected row removes it from the output list.
            if (lvCtlWavOutFileLst.SelectedIndex == -1)
            {
                btnCtlOutFilesPath_Click(null, null);
            }
            else
            {
                wavOutFiles.RemoveAt(lvCtlWavOutFileLst.SelectedIndex);
            }
        }

        private void pmenuAddAudioFileCtl_Click(object sender, RoutedEventArgs e)
        {
            btnCtlEnterFilesPath_Click(null, null);
        }

        private void pmentAudioFileRemoveCtl_Click(object sender, RoutedEventArgs e)
        {
            if (lvCtlWavFileLst.SelectedIndex != -1 && !isConverting)
            {
                wavFiles.RemoveAt(lvCtlWavFileLst.SelectedIndex);
            }
            // Recomputed even when nothing was removed, so both controls follow the current count.
            pmentAudioFileRemoveCtl.IsEnabled = wavFiles.Count > 0;
            btnCtlWavtomp3Start.IsEnabled = wavFiles.Count > 0;
        }

        private void pmenuOpenAudioFileCtl_Click(object sender, RoutedEventArgs e)
        {
            btnCtlOutFilesPath_Click(null, null);
        }
    }
}
