/*
 * Lets the user pick audio files from a terminal's SD card listing: the music list when opened for
 * CUR_AUDIO_PLAYING and the prompt list otherwise. In GRP_STREAM_TTS mode the list allows a single
 * selection, and the choice is reported as an index through UseDoubleClickHandlerMsg. In every
 * other mode the list allows several selections, and the ListView itself is passed to
 * UseSelMusicHandlerMsg for the subscriber to read. The OK button, Enter and Escape clear
 * cancelOnClose before the window closes. Any other close runs the cancel path in Window_Closing,
 * which reports -1 in TTS mode or otherwise clears the tune index list the choice would have gone
 * to.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;

namespace SelmeTro.TerminalConfig
{
    /// <summary>
    /// TerminalPromptSelWnd.xaml 的交互逻辑
    /// </summary>
    public partial class TerminalPromptSelWnd : Window
    {
        /// <summary>
        /// True until the OK button, Enter or Escape clears it; Window_Closing undoes the selection
        /// only while it is still true.
        /// </summary>
        private bool cancelOnClose = true;
        private CTerminalInfo tBuf;
        /// <summary>
        /// The command this window serves; it decides both the selection mode and which file list
        /// is bound.
        /// </summary>
        private eServerCmd filesPos;
        private int selIndex;       // select index 
        /// <summary>
        /// Function key index from the three-argument constructor, used without shifting to find
        /// the tune list to clear on cancel.
        /// </summary>
        private int curFkIndex;
        /// <summary>
        /// True for the mic function-key constructor and false for the trigger constructor; it
        /// picks which list Window_Closing clears.
        /// </summary>
        private bool fnOrTrgFlag = true;
        public delegate void UserDoubleClickMsg(int selIndex);
        public delegate void UserSelMusickMsg(ListView lv);
        public event UserDoubleClickMsg UseDoubleClickHandlerMsg;
        public event UserSelMusickMsg UseSelMusicHandlerMsg;

        public TerminalPromptSelWnd(CTerminalInfo tmn, eServerCmd pos, int sel_index)
        {
            InitializeComponent();
            tBuf = tmn;
            filesPos = pos;
            selIndex = sel_index;
            // In TTS mode the caller's index is one higher than the list position: 0 becomes -1,
            // which WPF treats as no selection, and 3 becomes 2.
            if (eServerCmd.GRP_STREAM_TTS == filesPos)
            {
                if (selIndex == 0)
                {
                    selIndex = -1;
                }
                else
                {
                    selIndex--;
                }
                ltviewSdAudioFilesListCtl.SelectionMode = SelectionMode.Single;
                ltviewSdAudioFilesListCtl.SelectedIndex = selIndex;
            }
            else
            {
                // Kept as given, without the shift, because it indexes fnKey rather than the list.
                curFkIndex = sel_index;
                ltviewSdAudioFilesListCtl.SelectionMode = SelectionMode.Multiple;  // multiple select in end trigger 
            }

            if (filesPos == eServerCmd.CUR_AUDIO_PLAYING)
            {
                ltviewSdAudioFilesListCtl.ItemsSource = tBuf.sdFileMusicInfo;
            }
            else
            {
                ltviewSdAudioFilesListCtl.ItemsSource = tBuf.sdFilePromptInfo;
            }
            fnOrTrgFlag = true;   // internet mic and remote mic 
        }

        public TerminalPromptSelWnd(CTerminalInfo tmn, eServerCmd pos)    // Drivers->Trigger Response port 
        {
            InitializeComponent();
            tBuf = tmn;
            filesPos = pos;
            fnOrTrgFlag = false;
            // selIndex still holds its default of 0 here, so in TTS mode the list opens with
            // nothing selected and Escape reports -1.
            if (eServerCmd.GRP_STREAM_TTS == filesPos)
            {
                if (selIndex == 0)
                {
                    selIndex = -1;
                }
                else
                {
                    selIndex--;
                }
                ltviewSdAudioFilesListCtl.SelectionMode = SelectionMode.Single;
                ltviewSdAudioFilesListCtl.SelectedIndex = selIndex;
            }
            else
            {
                ltviewSdAudioFilesListCtl.SelectionMode = SelectionMode.Multiple;
            }
            if (filesPos == eServerCmd.CUR_AUDIO_PLAYING)
            {
                ltviewSdAudioFilesListCtl.ItemsSource = tBuf.sdFileMusicInfo;
            }
            else
            {
                ltviewSdAudioFilesListCtl.ItemsSource = tBuf.sdFilePromptInfo;
            }
        }

        /// <summary>
        /// Empties the cached list and clears its done flag before asking the terminal for its file
        /// list again, so the bound view empties at once.
        /// </summary>
        private void pmentReSynCtl_Click(object sender, RoutedEventArgs e)
        {
            if (filesPos == eServerCmd.CUR_AUDIO_PLAYING)
            {
                tBuf.bGetSdCardMusicFilesOK = false;
                tBuf.sdFileMusicInfo.Clear();
            }
            else
            {
                tBuf.sdFilePromptInfo.Clear();
                tBuf.bGetSdCardPromptFilesOK = false;
            }
            CommFunction.GetTerminalSdFielsInfoCmd(tBuf, filesPos);
        }

        private void btnMicGrpAppCfg_Click(object sender, RoutedEventArgs e)
        {
            // In TTS mode the OK button reports the single selected index (-1 if nothing is
            // selected); in other modes it hands over the ListView so the subscriber can read its
            // selection.
            cancelOnClose = false;
            if (eServerCmd.GRP_STREAM_TTS == filesPos)
            {
                if (UseDoubleClickHandlerMsg != null)
                {
                    UseDoubleClickHandlerMsg(ltviewSdAudioFilesListCtl.SelectedIndex);
                }
            }
            else
            {
                if (UseSelMusicHandlerMsg != null)
                {
                    UseSelMusicHandlerMsg(ltviewSdAudioFilesListCtl);
                }
            }
            Close();
        }

        /// <summary>
        /// Runs for every close, including after OK, so cancelOnClose must be cleared before Close()
        /// wherever a choice was made.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // On cancel, TTS mode reports index -1. Other modes empty the matching TuneIndexList,
            // chosen by fnOrTrgFlag and the terminal's EqtType; for any other equipment type
            // nothing is cleared.
            if (eServerCmd.GRP_STREAM_TTS == filesPos)
            {
                if (cancelOnClose == true && UseDoubleClickHandlerMsg != null)
                {
                    UseDoubleClickHandlerMsg(-1);
                }
            }
            else   // undo in selected filename processing 
            {
                if (cancelOnClose == true)
                {
                    if(fnOrTrgFlag == true)   // internet mic and remote mic 
                    {
                        if (tBuf.EqtType == (int)eEquipmentType.EQT_INTERNET_MIC)
                        {
                            tBuf.internetMic.fnKey[curFkIndex].TuneIndexList.Clear();
                        }
                        else if (tBuf.EqtType == (int)eEquipmentType.EQT_REMOTE_MIC)
                        {
                            tBuf.rmMic.fnKey[curFkIndex].TuneIndexList.Clear();
                        }
                    }
                    else
                    {
                        // Trigger mode always clears trgCfg[0].
                        tBuf.trgCfg[0].TuenIndexList.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Both the list and the window handle KeyDown, so one key press can arrive here twice; by
        /// then cancelOnClose is already false and Close is called again on a closing window.
        /// </summary>
        private void serverCommProcess(KeyEventArgs e)
        {
            // Only Enter or Escape clears the flag, as they report the choice themselves; after
            // any other key, closing the window still runs the cancel path in Window_Closing.
            if (e.Key == Key.Enter || e.Key == Key.Escape)
            {
                cancelOnClose = false;
                if (eServerCmd.GRP_STREAM_TTS == filesPos)    // server name cancel process 
                {
                    if (UseDoubleClickHandlerMsg != null)  // Enter works like a double click
                    {
                        // In TTS mode Escape reports the index the window opened with, after the
                        // shift, rather than the current selection.
                        if (e.Key == Key.Escape)
                        {
                            UseDoubleClickHandlerMsg(selIndex);
                        }
                        else
                        {
                            UseDoubleClickHandlerMsg(ltviewSdAudioFilesListCtl.SelectedIndex);
                        }
                    }
                }
                else
                {
                    // In the other modes Escape reports nothing but has already cleared
                    // cancelOnClose, so closing leaves the tune lists untouched.
                    if (e.Key == Key.Enter)    // tune bell cancel process 
                    {
                        if (UseSelMusicHandlerMsg != null)
                        {
                            UseSelMusicHandlerMsg(ltviewSdAudioFilesListCtl);
                        }
                    }
                }
                // Window.GetWindow on a Window returns that window, so this closes this dialog.
                Window.GetWindow(this).Close();
            }
        }

        private void ltviewSdAudioFilesListCtl_KeyDown(object sender, KeyEventArgs e)
        {
            serverCommProcess(e);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            serverCommProcess(e);
        }
    }
}
