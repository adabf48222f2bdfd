/*
 * Lets the user move MP3 and WAV audio files either into a folder on the PC or onto a terminal's
 * music or prompt storage, and delete files held on a terminal. Radio buttons choose the source (a
 * PC file list or a terminal) and the destination (a PC folder or a terminal). btnRtoLCtl_Click
 * snapshots the selected files into selTuneList, checks the destination, locks the panels and
 * starts a worker thread running TransformAudioFilesThread. The worker copies 1024-byte chunks to
 * disk, or sends them as numbered packets through CommFunction.SynTuneCmd, waiting on
 * CCommParameter.gUdpAckEvent with retries. Terminal choice goes out through SelTerminalHandlerMsg
 * and comes back through GetTerminalInfoCallBack, with DscCallFlag telling which side asked. The
 * single ftp parameter object and audioFilesRunFlag are shared by the UI handlers and the worker.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Input;
using System.Data;
using System.Windows.Shapes;
using System.Threading;
using Shell32;
using System.IO;
using CommFunction = SelmeTro.CommFunction;

namespace SelmeTro.Other
{
    /// <summary>
    /// AudioFilesTransmit.xaml 的交互逻辑
    /// </summary>
    public partial class AudioFilesTransmit : Window
    {
        /// <summary>
        /// Lets SetProgressBar re-invoke itself on the dispatcher thread when the worker calls it.
        /// </summary>
        private delegate void SetProgressBarHandle(double value);

        /// <summary>
        /// Raised by both terminal selection buttons right after they set DscCallFlag;
        /// GetTerminalInfoCallBack is the public entry that takes a terminal list and reads that
        /// flag to decide which side to fill.
        /// </summary>
        public event EventHandler SelTerminalHandlerMsg;
        /// <summary>
        /// Files picked on the PC, bound to the left list. The worker removes an entry once it has
        /// been copied to a PC folder.
        /// </summary>
        public ObservableCollection<CSdFilesInfo> srcTuneList;
        /// <summary>
        /// Working snapshot of the selected items, rebuilt by btnRtoLCtl_Click before a transfer
        /// and by DeleteSdTune before a delete. The worker walks it and clears it when the batch
        /// ends.
        /// </summary>
        public ObservableCollection<CSdFilesInfo> selTuneList;
        /// <summary>
        /// Files already copied into the PC output folder, shown in the right list while the
        /// destination is a PC folder. It is emptied when a destination terminal is requested.
        /// </summary>
        public ObservableCollection<CSdFilesInfo> dscTuneList;

        /// <summary>
        /// Handle of the worker. The worker sets it to null when it returns, and cancel interrupts
        /// it if it is set.
        /// </summary>
        private Thread transmiteFiles;                         //传送线程
        /// <summary>
        /// True when the destination side asked for a terminal, false when the source side did;
        /// GetTerminalInfoCallBack binds the matching text box and list.
        /// </summary>
        private bool DscCallFlag;                              //选择终端标志
        /// <summary>
        /// First terminal of the last non-empty callback list. Both the source and the destination
        /// side share it, and an empty callback leaves it unchanged.
        /// </summary>
        private CTerminalInfo selTerminal;                     //数字键盘选择的终端信息

        /// <summary>
        /// Folder picked for PC output, with a trailing backslash added for paths longer than four
        /// characters, so a file name can be appended directly.
        /// </summary>
        private string strServerOutputPath;                    //播放文件路径
        /// <summary>
        /// Destination captured when a transfer starts: the PC folder path, or the marker "tmn" for
        /// a terminal. The worker prefixes copied file names with it and writes it to the log.
        /// </summary>
        private string strOutputPath;                          //发送方路径文件 

        /// <summary>
        /// Captured at transfer start from the source radio button; the worker branches on it for
        /// every file.
        /// </summary>
        private bool SrcServerFlag;                            //数据源方向标志判断
        /// <summary>
        /// Captured at transfer start; true sends files to the PC folder, false sends them to
        /// selTerminal.
        /// </summary>
        private bool DscServerFlag;                            //数据目的方向标志

        /// <summary>
        /// Set true by the worker when it starts, and cleared by cancel or by the worker's own end.
        /// Every copy and send loop re-checks it, and the list-editing handlers refuse to act while
        /// it is true.
        /// </summary>
        private bool audioFilesRunFlag;                        //文件转换线程启动标记
        /// <summary>
        /// One 1024-byte chunk buffer reused for every read. Each packet hands the same array to
        /// ftp.buffer, with ftp.len giving how much of it is valid.
        /// </summary>
        private byte[] buffer;                                 //要转换数据传送给终端的数据缓存   
        /// <summary>
        /// Destination storage for the current transfer: 0 for music, 1 for prompts. It is sent as
        /// musicOrPromptFloder and chooses the position-picker logic.
        /// </summary>
        private byte promptPos { get; set; }                   //提示音位置

        /// <summary>
        /// Chunk size for both copy loops; a read that returns fewer bytes than this is taken as
        /// the end of the file.
        /// </summary>
        private int dataLen = 1024;          //发送数据长度
        /// <summary>
        /// Single command parameter object reused by deletes, transfers and cancels. Fields carry
        /// over between commands; for example, cur_tun_index is set once at transfer start and then
        /// advanced after each prompt file.
        /// </summary>
        CFilesTransmitPara ftp = new CFilesTransmitPara();
        public AudioFilesTransmit()
        {
            InitializeComponent();
            InitVariableAndUICtl();
        }
        /// <summary> 
        /// 变量和UI控件初始化
        /// </summary>
        public void InitVariableAndUICtl()
        {
            // 463 is the collapsed window height without the progress area; a transfer start
            // raises it to 705, and cancel or the end of the worker restores 463.
            AudioFileTransmitWndCtl.Height = 463;
            // Defaults: PC files as the source, terminal music as the destination. The
            // terminal-source controls stay disabled until the source is switched.
            rBtnServerFilesPathCtl.IsChecked = true;
            btnSelSrcAudioFliesCtl.IsEnabled = true;
            btnSelTerminalCtl.IsEnabled = false;
            rBtnSrcMusicCtl.IsChecked = true;
            rBtnSrcPromptCtl.IsChecked = false;
            rBtnSrcTerminalCtl.IsEnabled = false;
            rBtnSrcMusicCtl.IsEnabled = false;
            rBtnSrcPromptCtl.IsEnabled = false;

            rBtnDscServerFilesPathCtl.IsChecked = false;
            btnSelOutputPathCtl.IsEnabled = false;
            rBtnDscTerminalCtl.IsChecked = true;
            btnSelOutTerminalIpAdrCtlCtl.IsEnabled = true;
            rBtnDscMusicCtl.IsChecked = true;
            rBtnDscPromptCtl.IsChecked = false;

            // No terminal is chosen yet, so this only sets the group header and leaves the output
            // list unbound.
            OutputPathDisplay();

            // The three prompt-position pickers stay hidden until PrompDisplayCtl sees a terminal
            // and a prompt destination.
            spPPosCtl.Visibility = Visibility.Collapsed;
            spCallPosCtl.Visibility = Visibility.Collapsed;
            spPIPosCtl.Visibility = Visibility.Collapsed;

            srcTuneList = new ObservableCollection<CSdFilesInfo>();       //加载源文件缓存
            dscTuneList = new ObservableCollection<CSdFilesInfo>();       //加载源文件缓存
            lvAudioFileLst.ItemsSource = srcTuneList;
            lvOutAudioFileLst.ItemsSource = null;
        }
        /// <summary>
        /// 数据源方向  远端音频文件操作 Enable控制
        /// </summary>
        /// <param name="enablecfg">使能参数 为True 为远端时带参数</param>
        private void SrcUiControlEnableCtl(bool enablecfg)
        {
            // True means PC source: the file picker is enabled and the terminal picker, the
            // music/prompt choice and refresh are disabled. False reverses every one of them.
            btnSelSrcAudioFliesCtl.IsEnabled = enablecfg;
            btnSelTerminalCtl.IsEnabled = !enablecfg;
            rBtnSrcMusicCtl.IsEnabled = !enablecfg;
            rBtnSrcPromptCtl.IsEnabled = !enablecfg;
            pmenuRefalshAudioFileCtl.IsEnabled = !enablecfg;
        }
        /// <summary>
        /// 调用windows外壳组件获取音频文件信息
        /// </summary>
        /// <param name="tList">音频文件列表集合</param>
        /// <param name="startpos">起始解码位置</param>
        private void ParseAudioFile(ObservableCollection<CSdFilesInfo> tList, int startpos)
        {
            // Starts at startpos so entries parsed earlier are not read again. For example, with 3
            // files already listed and 2 added, startpos is 3, and indices 3 and 4 are parsed.
            for (int i = startpos; i < tList.Count; i++)
            {
                string fpwName = tList[i].SdFilesName;
                string detailstr = string.Empty;
                // A Shell COM object is created for every file; the folder namespace is opened
                // from the file's directory and the item is looked up by its bare name.
                Shell32.Shell sa = new Shell32.ShellClass();

                if (fpwName != null)
                {
                    Shell32.Folder sds = sa.NameSpace(System.IO.Path.GetDirectoryName(fpwName));

                    // A null folder leaves the text "xx" in bit rate, type and play time. The
                    // worker later parses bit rate and play time from these strings, so their
                    // format matters.
                    if (sds != null)
                    {
                        Shell32.FolderItem flItem = sds.ParseName(System.IO.Path.GetFileName(fpwName));

                        // Only the four column indices named in the condition are read; the switch
                        // routes each one to its property.
                        for (int j = 0; j < 30; j++)
                        {
                            if (j == 1 || j == 2 || j == 27 || j == 28)
                            {
                                detailstr = sds.GetDetailsOf(flItem, j);
                                switch (j)
                                {
                                    case 1:
                                        tList[i].strFilesSize = detailstr;      //文件大小
                                        break;
                                    case 2:
                                        tList[i].SdFileType = detailstr;        //文件类型
                                        break;
                                    case 27:
                                        tList[i].SdPlayTimeLength = detailstr; //文件播放时长       
                                        break;
                                    case 28:
                                        tList[i].SdBitRate = detailstr;        //音频文件比特率
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                    else
                    {
                        tList[i].SdBitRate = "xx";
                        tList[i].SdFileType = "xx";
                        tList[i].SdPlayTimeLength = "xx";
                    }
                }
            }
        }

        /// <summary>
        /// 指定源文件路径
        /// </summary>
        private void SpecifyPatch()
        {
            // Multiple selection is allowed, and the filter limits the dialog to .mp3 and .wav.
            Microsoft.Win32.OpenFileDialog sfdlg = new Microsoft.Win32.OpenFileDialog();

            sfdlg.Filter = "audio files |*.mp3;*.wav;";
            sfdlg.Multiselect = true;

            bool? res = sfdlg.ShowDialog();

            if (res == true)
            {
                // The count is captured before the new files are appended, so ParseAudioFile only
                // fills in details for the added entries.
                int curIndex = srcTuneList.Count;  //联合音频时 增量解析

                foreach (string fullpath in sfdlg.FileNames)
                {
                    CSdFilesInfo af = new CSdFilesInfo();
                    af.SdFilesName = fullpath;
                    srcTuneList.Add(af);
                }

                ParseAudioFile(srcTuneList, curIndex);

            }
        }

        /// <summary>
        /// 数据源方向 服务器端
        /// </summary>
        private void rBtnServerFilesPathCtl_Click(object sender, RoutedEventArgs e)
        {
            SrcUiControlEnableCtl(true);
        }
        /// <summary>
        /// 数据源方向 源文件选择
        /// </summary>
        private void btnSelSrcAudioFliesCtl_Click(object sender, RoutedEventArgs e)
        {
            // The same guard appears in most handlers: while the worker runs, the lists and paths
            // it reads must not change.
            if (audioFilesRunFlag == true)
            {
               MessageBox.Show(this.TryFindResource("audio_files_terrorp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Question);
               return;
            }
            SpecifyPatch();
        }

        private void lvAudioFileLst_KeyDown(object sender, KeyEventArgs e)
        {
            // The Delete key goes through the context-menu handler, which applies the same running
            // check.
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                pmentAudioFileRemoveCtl_Click(null, null);

            }
        }

        private void lvAudioFileLst_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (audioFilesRunFlag == true)
            {
                MessageBox.Show(this.TryFindResource("audio_files_terrorp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Question);
                return;
            }

            // A double-click only acts in PC-source mode: with a selection it starts the transfer,
            // and without one it opens the file picker.
            if (rBtnServerFilesPathCtl.IsChecked == true)
            {
                if (lvAudioFileLst.SelectedIndex != -1)
                {
                    btnRtoLCtl_Click(null, null);
                }
                else
                {
                    SpecifyPatch();
                }
            }
        }
        /// <summary>
        /// 数据源方向 终端端
        /// </summary>
        private void rBtnSrcTerminalCtl_Click(object sender, RoutedEventArgs e)
        {
            // A terminal source forces the destination to a PC folder and disables the terminal
            // destination controls, matching the refusal in rBtnDscTerminalCtl_Click.
            SrcUiControlEnableCtl(false);

            rBtnDscServerFilesPathCtl.IsChecked = true;
            btnSelOutputPathCtl.IsEnabled = true;
            rBtnDscTerminalCtl.IsChecked = false;
            btnSelOutTerminalIpAdrCtlCtl.IsEnabled = false;
            rBtnDscMusicCtl.IsEnabled = false;
            rBtnDscPromptCtl.IsEnabled = false;

        }
        /// <summary>
        /// 终端选择
        /// </summary>
        private void btnSelTerminalCtl_Click(object sender, RoutedEventArgs e)
        {
            // Marks the request as coming from the source side, so the callback binds
            // tboxTerminalIpAdrCtl and lvAudioFileLst.
            DscCallFlag = false;

            if (SelTerminalHandlerMsg != null)
            {
                SelTerminalHandlerMsg(sender, e);
            }
        }
        //列表终端 选项刷新
        private void pmenuRefalshAudioFileCtl_Click(object sender, RoutedEventArgs e)
        {
            // Refresh here only clears the selection; it does not reload anything.
            lvAudioFileLst.SelectedItems.Clear();
        }
        /// <summary>
        ///列表终端 选项删除
        /// </summary>
        private void pmentAudioFileRemoveCtl_Click(object sender,RoutedEventArgs e)
        {
            if (audioFilesRunFlag == true)
            {
                MessageBox.Show(this.TryFindResource("audio_files_terrorp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Question);
                return;
            }

            if (rBtnServerFilesPathCtl.IsChecked == true)
            {
                // The selection is copied to a list first, because removing items from srcTuneList
                // changes SelectedItems while it is being enumerated.
                List<CSdFilesInfo> removeItems = lvAudioFileLst.SelectedItems.Cast<CSdFilesInfo>().ToList();
                foreach (CSdFilesInfo item in removeItems)
                {
                    srcTuneList.Remove(item);
                }
            }
        }

        /// <summary>
        /// 数据目的方向 服务端处理
        /// </summary>
        private void rBtnDscServerFilesPathCtl_Click(object sender, RoutedEventArgs e)
        {
            // Enables the folder button, disables the terminal controls, and rebinds the right
            // list to dscTuneList.
            DscOutputUiControl(true);
            OutputPathDisplay();
        }
        /// <summary>
        ///  数据目的方向 终端端处理
        /// </summary>
        private void rBtnDscTerminalCtl_Click(object sender, RoutedEventArgs e)
        {
            // A terminal destination is only allowed while the source is the PC. Otherwise a
            // warning is shown and the radio button is unchecked again.
            if (rBtnSrcTerminalCtl.IsChecked == false)
            {
                DscOutputUiControl(false);
                OutputPathDisplay();
            }
            else
            {
                MessageBox.Show(this.TryFindResource("audio_files_toterrorp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Hand);
                rBtnDscTerminalCtl.IsChecked = false;
            }
        }

        /// <summary>
        /// 目的方向 控件功能Enable控制
        /// </summary>
        /// <param name="enableflag">使能参数</param>
        private void DscOutputUiControl(bool enableflag)
        {
            // True means PC folder destination: only the folder button is enabled. False enables
            // the terminal button and the music/prompt choice.
            btnSelOutputPathCtl.IsEnabled = enableflag;
            btnSelOutTerminalIpAdrCtlCtl.IsEnabled = !enableflag;
            rBtnDscMusicCtl.IsEnabled = !enableflag;
            rBtnDscPromptCtl.IsEnabled = !enableflag;
        }
        /// <summary>
        /// 目的方向显示控制
        /// </summary>
        private void OutputPathDisplay()
        {
            // Builds the group header from a resource string plus the destination, and binds the
            // right list to match it.
            string tmstr = null;
            if (rBtnDscServerFilesPathCtl.IsChecked == true)
            {
                if (strServerOutputPath != null)
                {
                    // Long paths are shortened to their last 34 characters after "<...\". For
                    // example, a 50-character path shows Substring(16, 34).
                    if (strServerOutputPath.Length > 34)
                    {
                        tmstr = (this.TryFindResource("audio_files_dscpath") as string) + ": <..." + "\\" + strServerOutputPath.Substring(strServerOutputPath.Length - 34, 34) + " >";
                    }
                    else
                    {
                        tmstr = (this.TryFindResource("audio_files_dscpath") as string) + ": <" + strServerOutputPath + " >";
                    }
                }
                else
                {
                    tmstr = (this.TryFindResource("audio_files_dscpath") as string) + ": < >";
                }
                // In PC-folder mode the list shows files copied in this session. In terminal mode
                // it shows the terminal's music or prompt collection, or nothing when no terminal
                // is chosen.
                lvOutAudioFileLst.ItemsSource = dscTuneList;
                OutPathGrpCtl.Header = tmstr;
            }
            else
            {
                if (rBtnDscMusicCtl.IsChecked == true)
                {
                    tmstr = (this.TryFindResource("audio_files_dscpath") as string) + ": <" + this.TryFindResource("audio_files_srcterminalmusic") + " >";

                    if (selTerminal != null)
                    {
                        lvOutAudioFileLst.ItemsSource = selTerminal.sdFileMusicInfo;
                    }
                    else
                    {
                        lvOutAudioFileLst.ItemsSource = null;
                    }
                }
                else
                {
                    tmstr = (this.TryFindResource("audio_files_dscpath") as string) + ": <" + this.TryFindResource("audio_files_srcterminalprompt") + " >";

                    if (selTerminal != null)
                    {
                        lvOutAudioFileLst.ItemsSource = selTerminal.sdFilePromptInfo;
                    }
                    else
                    {
                        lvOutAudioFileLst.ItemsSource = null;
                    }
                }
                OutPathGrpCtl.Header = tmstr;
            }
        }

        /// <summary>
        /// 输出目标是终端时删除终端上音频文件
        /// </summary>
        private void DeleteSdTune()
        {
            // Deletes the selected files from the chosen terminal one at a time, after a Yes/No
            // confirmation. Each file is first removed from the terminal's local collection, and
            // then a group command is sent and acknowledged. The first timed-out acknowledgement
            // stops the remaining deletes, while the local removals already made stay in place.
            if (rBtnDscTerminalCtl.IsChecked == true)
            {
                if (lvOutAudioFileLst.SelectedItems.Count > 0)
                {
                    if (MessageBox.Show(this.TryFindResource("audio_files_aginafdelp") as string, null, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        bool ret = false;

                        ftp.tun = selTerminal;

                        // fileCtn starts at the number selected and is decremented before each
                        // send, so the terminal sees how many remain after this one. With 3
                        // selected, the values sent are 2, 1 and 0.
                        ftp.fileCtn = (byte)lvOutAudioFileLst.SelectedItems.Count;               //文件个数
                        // Music is folder 0 and prompts are folder 1, following the destination
                        // radio button.
                        ftp.musicOrPromptFloder = (byte)((rBtnDscMusicCtl.IsChecked == true) ? 0 : 1);//==0 表示为音乐文件
                        ftp.cmdType = eServerCmd.AUDIO_STREAM_RTCP_EX_GROUP_CMD;

                        // The selection is snapshotted because removing entries from the bound
                        // collection below changes lvOutAudioFileLst.SelectedItems.
                        if (selTuneList == null)
                        {
                            selTuneList = new ObservableCollection<CSdFilesInfo>();
                        }
                        else
                        {
                            selTuneList.Clear();
                        }

                        foreach (CSdFilesInfo item in lvOutAudioFileLst.SelectedItems)
                        {
                            selTuneList.Add(item);
                        }

                        // There is no increment: RemoveAt(i) shrinks the list, so i stays 0 and
                        // each pass takes the front entry until the snapshot is empty.
                        for (int i = 0; i < selTuneList.Count; )
                        {
                            CSdFilesInfo afs = selTuneList[i];
                            ftp.name = afs.SdFilesName;                                    //文件名
                            selTuneList.RemoveAt(i);

                            if (rBtnDscMusicCtl.IsChecked == true)
                            {
                                // mh tracks the position so RemoveAt can be used, and the break
                                // right after it stops the foreach before it touches the modified
                                // collection. Only the first entry with a matching name is
                                // removed.
                                int mh = 0;
                                foreach (CSdFilesInfo item in selTerminal.sdFileMusicInfo)
                                {
                                    if (ftp.name == item.SdFilesName)
                                    {
                                        selTerminal.sdFileMusicInfo.RemoveAt(mh);
                                        break;

                                    }
                                    mh++;
                                }
                            }
                            else
                            {
                                int mh = 0;
                                foreach (CSdFilesInfo item in selTerminal.sdFilePromptInfo)
                                {
                                    if (ftp.name == item.SdFilesName)
                                    {
                                        selTerminal.sdFilePromptInfo.RemoveAt(mh);
                                        break;

                                    }
                                    mh++;
                                }
                            }

                            ftp.fileCtn--;
                            // cur_tun_index and the expected acknowledgement number are both set
                            // to i, which is 0 on every pass, and the terminal MAC is published in
                            // CCommParameter before the send.
                            ftp.cur_tun_index = i;


                            CCommParameter.strAckMac = selTerminal.EqtMac;
                            CCommParameter.gAckPktNum = ftp.cur_tun_index;

                            // Up to four sends, each waiting 5000 ms on gUdpAckEvent, so one file
                            // can take about 20 seconds before it is given up.
                            int timeoutretry = 4;

                            do
                            {
                                CommFunction.SynTuneCmd(ftp);
                                ret = CCommParameter.gUdpAckEvent.WaitOne(5000);

                                if (ret == true)
                                {
                                    break;
                                }

                            } while ((--timeoutretry) > 0);

                            if (ret != true)
                            {
                                // Returning here leaves the snapshot partly consumed; the next
                                // delete rebuilds it from the current selection.
                                MessageBox.Show(this.TryFindResource("audio_files_tovertimep") as string, null, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }

                        }

                    }
                }
            }
        }
        /// <summary>
        /// 双击删除终端上的音频文件
        /// </summary>
        /// <param name="sender">触发对象</param>
        /// <param name="e">事件参数</param>
        private void lvOutAudioFileLst_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (audioFilesRunFlag == true)
            {
                MessageBox.Show(this.TryFindResource("audio_files_terrorp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Question);
                return;
            }
            // A double-click on a terminal file deletes the selected files after confirmation;
            // DeleteSdTune itself ignores the PC-folder destination.
            DeleteSdTune();
        }

        private void lvOutAudioFileLst_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                // Delete goes through the menu handler, which first requires a non-empty
                // selection.
                pmentDscAudioFileRemoveCtl_Click(null, null);
            }
        }

        /// <summary>
        /// 选择文件输出路径
        /// </summary>
        private void btnSelOutputPathCtl_Click(object sender, RoutedEventArgs e)
        {
            if (audioFilesRunFlag == true)
            {
                MessageBox.Show(this.TryFindResource("audio_files_terrorp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Question);
                return;
            }
            System.Windows.Forms.FolderBrowserDialog thisDialog = new System.Windows.Forms.FolderBrowserDialog();

            // The dialog description reuses a button caption resource with its "..." removed.
            thisDialog.Description = (this.TryFindResource("btnTextWavToMp3OutPath") as string).Replace("...", "");

            thisDialog.ShowDialog();

            // An empty SelectedPath, as after a cancelled dialog, keeps the previous output path.
            if (thisDialog.SelectedPath != string.Empty)
            {
                // A drive root such as "C:\" already ends in a separator, while longer paths get
                // one appended. For example, "D:\Audio" becomes "D:\Audio\", and the worker
                // appends "a.mp3" to give "D:\Audio\a.mp3".
                if (thisDialog.SelectedPath.Length > 4)
                {
                    strServerOutputPath = thisDialog.SelectedPath + "\\";
                }
                else
                {
                    strServerOutputPath = thisDialog.SelectedPath;
                }
                OutputPathDisplay();
            }
        }
        /// <summary>
        /// 目的方向 选择音频文件
        /// </summary>
        private void rBtnDscMusicCtl_Click(object sender, RoutedEventArgs e)
        {
            // Switching between music and prompt rebinds the terminal list and shows or hides the
            // prompt-position picker.
            OutputPathDisplay();
            PrompDisplayCtl();
        }
        /// <summary>
        ///目的方向 选择提示音
        /// </summary>
        private void rBtnDscPromptCtl_Click(object sender, RoutedEventArgs e)
        {
            OutputPathDisplay();
            PrompDisplayCtl();
        }
        /// <summary>
        /// 选择目的终端
        /// </summary>
        private void btnSelOutTerminalIpAdrCtlCtl_Click(object sender, RoutedEventArgs e)
        {
            if (audioFilesRunFlag == true)
            {
                MessageBox.Show(this.TryFindResource("audio_files_terrorp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Question);
                return;
            }
            // Marks the request as coming from the destination side and empties the PC-copied list
            // before asking for a terminal.
            DscCallFlag = true;
            if (dscTuneList != null)
            {
                dscTuneList.Clear();
            }
            if (SelTerminalHandlerMsg != null)
            {
                SelTerminalHandlerMsg(sender, e);
            }
        }

        private void pmenuRefalshSdAudioFileCtl_Click(object sender, RoutedEventArgs e)
        {
            if (audioFilesRunFlag == true)
            {
                MessageBox.Show(this.TryFindResource("audio_files_terrorp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OK, MessageBoxImage.Question);
                return;
            }

            // Refresh only applies to a terminal destination; without a terminal, OK on the
            // warning opens the terminal picker.
            if (rBtnDscTerminalCtl.IsChecked == true)
            {
                if (selTerminal == null)
                {
                    if(MessageBox.Show(this.TryFindResource("audio_files_tmnnullp") as string, null, MessageBoxButton.OKCancel, MessageBoxImage.Warning)==MessageBoxResult.OK)
                    {
                        btnSelOutTerminalIpAdrCtlCtl_Click(sender, e);
                    }
                    return;
                }

                // The cached music or prompt collection is cleared before the query command is
                // sent, so the list is empty until new data arrives.
                if (rBtnDscMusicCtl.IsChecked == false)
                {
                    if (selTerminal.sdFilePromptInfo != null)
                    {
                        selTerminal.sdFilePromptInfo.Clear();
                    }
                }
                else
                {
                    if (selTerminal.sdFileMusicInfo != null)
                    {
                        selTerminal.sdFileMusicInfo.Clear();
                    }
                }
                CommFunction.GetTerminalSdFielsInfoCmd(selTerminal, (rBtnDscMusicCtl.IsChecked == true) ? eServerCmd.WACK_GET_ITC_MUSIC_FILE_INFO_CMD : eServerCmd.WACK_GET_ITC_PROMPT_FILE_INFO_CMD);
            }
        }

        private void pmentDscAudioFileRemoveCtl_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a selection; the running check is made only after that.
            if (lvOutAudioFileLst.SelectedItems.Count > 0)
            {
                if (audioFilesRunFlag == true)
                {
                    MessageBox.Show(this.TryFindResource("audio_files_terrorp") as string, "", MessageBoxButton.OK, MessageBoxImage.Question);
                    return;
                }
                DeleteSdTune();
            }
        }
        /// <summary>
        /// 判断提示音区可见性
        /// </summary>
        private void PrompDisplayCtl()
        {
            // Terminals fall into three groups, each with its own position picker: IDU1000
            // variants use the call-position picker, IDU100MII uses the PI picker, and all other
            // types use the P picker. A picker is shown only while the prompt destination is
            // chosen; with no terminal, all three are hidden.
            if (selTerminal != null)
            {
                if (selTerminal.EqtType == (byte)eEqtType.IDU1000 || selTerminal.EqtType == (byte)eEqtType.IDU1000_DIN
                    || selTerminal.EqtType == (byte)eEqtType.IDU1000_KD)
                {
                    if (rBtnDscPromptCtl.IsChecked == true)
                    {
                        spCallPosCtl.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        spCallPosCtl.Visibility = Visibility.Collapsed;
                    }
                    spPPosCtl.Visibility = Visibility.Collapsed;
                    spPIPosCtl.Visibility = Visibility.Collapsed;
                }
                else if (selTerminal.EqtType == (byte)eEqtType.IDU100MII)
                {
                    spCallPosCtl.Visibility = Visibility.Collapsed;
                    spPPosCtl.Visibility = Visibility.Collapsed;
                    if (rBtnDscPromptCtl.IsChecked == true)
                    {
                        spPIPosCtl.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        spPIPosCtl.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    spCallPosCtl.Visibility = Visibility.Collapsed;
                    spPIPosCtl.Visibility = Visibility.Collapsed;
                    if (rBtnDscPromptCtl.IsChecked == true)
                    {
                        spPPosCtl.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        spPPosCtl.Visibility = Visibility.Collapsed;
                    }
                }
            }
            else
            {
                spCallPosCtl.Visibility = Visibility.Collapsed;
                spPPosCtl.Visibility = Visibility.Collapsed;
                spPIPosCtl.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// 获取终端设备(本命令发出时，数值结构中只含终端设备 eMAC 属性的赋值）
        /// </summary>
        /// <param name="terminal">设备对象</param>
        public void GetTerminalInfoCallBack(ObservableCollection<CTerminalInfo> terminal)
        {
            // Only the first terminal in the list is used. An empty list clears the binding of the
            // requesting side but keeps selTerminal, so a later transfer can still use the
            // previous terminal.
            if (terminal.Count > 0)
            {
                selTerminal = terminal.ElementAt(0);

                // DscCallFlag decides whether the terminal fills the destination box and right
                // list or the source box and left list, and the music/prompt radio on that side
                // picks the collection.
                if (DscCallFlag == true)
                {
                    tboxOutTerminalIpAdrCtl.DataContext = selTerminal;

                    if (rBtnDscMusicCtl.IsChecked == true)
                    {
                        lvOutAudioFileLst.ItemsSource = selTerminal.sdFileMusicInfo;
                    }
                    else
                    {
                        lvOutAudioFileLst.ItemsSource = selTerminal.sdFilePromptInfo;
                    }
                }
                else
                {
                    tboxTerminalIpAdrCtl.DataContext = selTerminal;

                    if (rBtnSrcMusicCtl.IsChecked == true)
                    {
                        lvAudioFileLst.ItemsSource = selTerminal.sdFileMusicInfo;
                    }
                    else
                    {
                        lvAudioFileLst.ItemsSource = selTerminal.sdFilePromptInfo;
                    }
                }
            }
            else//获取数字键盘数据为空
            {
                if (DscCallFlag == true)
                {
                    tboxOutTerminalIpAdrCtl.DataContext = null;
                    lvOutAudioFileLst.ItemsSource = null;
                }
                else
                {
                    tboxTerminalIpAdrCtl.DataContext = null;
                    lvAudioFileLst.ItemsSource = null;
                }
            }
            // Recomputed on every callback, because the terminal type decides which position
            // picker applies.
            PrompDisplayCtl();
        }
        /// <summary>
        /// 取消文件传送
        /// </summary>
        private void btnCancelTransmiteCtl_Click(object sender, RoutedEventArgs e)
        {
            // Only while a transfer runs: a cancel command is sent for the current terminal and
            // storage, the run flag is cleared so the worker loops stop at their next check, and
            // the panels are unlocked. The height reset and Interrupt happen even when nothing is
            // running.
            if (audioFilesRunFlag == true)
            {
                ftp.tun = selTerminal;
                btnRtoLCtl.IsEnabled = true;
                ftp.musicOrPromptFloder = promptPos;
                ftp.cmdType = eServerCmd.DOWN_SERVER_CANCEL_EX_CMD;
                CommFunction.SynTuneCmd(ftp);
                audioFilesRunFlag = false;

                OutPathGrpCtl.IsEnabled = true;
                grpSFile.IsEnabled = true;
            }
            AudioFileTransmitWndCtl.Height = 463;

            if (transmiteFiles != null)
            {
                // Interrupt only takes effect while the worker is blocked in a sleep or wait.
                transmiteFiles.Interrupt();
            }
        }
        /// <summary>
        /// 传送进度条显示
        /// </summary>
        /// <param name="value">当前传送字节值</param>
        private void SetProgressBar(double value)
        {
            // From the worker this calls itself through Dispatcher.Invoke and blocks until the UI
            // thread has set the value.
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(new SetProgressBarHandle(SetProgressBar), new object[] { value });
                return;
            }
            progressbCtl.Value = (double)value;
        }
        /// <summary>
        /// Runs on the worker thread and walks selTuneList file by file. UI updates go through
        /// Dispatcher.Invoke, and the batch stops on a cancel, a failed acknowledgement or an
        /// exception. tuncnt indexes selTuneList in step with the foreach for the terminal branch,
        /// and prValue accumulates bytes for the progress bar.
        /// </summary>
        private void TransformAudioFilesThread()
        {
            audioFilesRunFlag = true;

            int recvLen = 0;
            int tuncnt=0;
            double prValue = 0;

            buffer = new byte[dataLen];
            // fileCtn holds the batch size, and alreadyDwFilesCtn counts completed terminal
            // transfers; it is incremented once per file when the closing command is sent.
            ftp.fileCtn = (byte)selTuneList.Count;
            ftp.alreadyDwFilesCtn = 0;

            if (CCommParameter.enableRecLogFlag == true)
            {
                // A copy to a folder on the PC names the folder, a transfer to a terminal names
                // the terminal.
                string str = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] -> ' " + (DscServerFlag == true ? strOutputPath : selTerminal.EqtName) + " ' " + (this.TryFindResource("log_filets") as string) + " (" + selTuneList.Count.ToString() + " )";
                CCommParameter.LogInstance.WriteLog(str);
            }

            foreach (CSdFilesInfo afs in selTuneList)
            {
                if (SrcServerFlag == true)                  // 数据来源于服务器端
                {
                    if (DscServerFlag == true)              //向服务端发送 
                    {
                        // The destination name is the text after the last backslash. For example,
                        // "C:\m\a.mp3" with output "D:\Audio\" gives "D:\Audio\a.mp3".
                        string[] ffMz = afs.SdFilesName.Split('\\');
                        string fullFilesName = strOutputPath + ffMz[ffMz.Count() - 1];

                        try
                        {
                            if (File.Exists(fullFilesName) == true)
                            {
                                File.Delete(fullFilesName);         //防止从服务器文件目录下发送
                            }
                            // Both streams are closed when a read or write fails, and the batch stops.
                            using (FileStream fsWrite = File.Create(fullFilesName), fsRead = new FileStream(afs.SdFilesName, FileMode.Open, FileAccess.Read))
                            {
                                // Invoke blocks until the label and the bar range have been set on
                                // the UI thread, so the bar maximum is this file's length before
                                // any progress is reported.
                                this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                                {
                                    lableCurFilesCtl.Content = (this.TryFindResource("audio_files_dscbeing") as string) + " [ " + afs.SdFilesName + " ]";
                                    progressbCtl.Maximum = fsRead.Length;
                                    progressbCtl.Minimum = 0;
                                }));              //当前传送文件
                                // Copies in 1024-byte chunks and flushes each one. For a 2500-byte
                                // file, the reads return 1024, 1024 and 452, and the short read
                                // ends the loop. A file whose length is an exact multiple of 1024
                                // ends with one empty read that writes nothing.
                                do
                                {
                                    recvLen = fsRead.Read(buffer, 0, dataLen);
                                    fsWrite.Write(buffer, 0, recvLen);
                                    fsWrite.Flush();

                                    // Bytes copied so far are pushed to the bar through the
                                    // marshalling helper.
                                    prValue += recvLen;
                                    SetProgressBar(prValue);

                                } while (recvLen == dataLen && audioFilesRunFlag == true);
                                // A cancel stops the copy; the partly copied file stays out of the list.
                                if (audioFilesRunFlag != true)
                                {
                                    break;
                                }
                                //在目标路径创建成功文件后删除源列表数据项,使用dispatcher解决UI控件创建主线程和当前操控UI控件线程冲突
                                this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                                {
                                    for (int i = 0; i < srcTuneList.Count; i++)
                                    {
                                        if (afs.SdFilesName == srcTuneList[i].SdFilesName)
                                        {
                                            srcTuneList.RemoveAt(i);
                                            break;
                                        }
                                    }
                                    afs.SdFilesName = ffMz[ffMz.Count() - 1];      //为在界面显示方便         
                                    dscTuneList.Add(afs);
                                }));
                                // Resets the bar before the next file sets a new maximum.
                                SetProgressBar(0);
                                fsRead.Close();
                                fsWrite.Close();
                            }
                        }
                        catch
                        {
                            break;
                        }
                    }
                    else     //数据源方向 发送的文件来源于服务器端 目的方向文件接收来源于 终端端 
                    {
                        // eflag holds the last acknowledgement result and sendEnd marks that the
                        // whole batch must stop; both are tested after the try block.
                        bool eflag = true;
                        bool sendEnd = false;
                        string[] ffMz = afs.SdFilesName.Split('\\');
                        
                        try
                        {
                            using (FileStream fsRead = new FileStream(afs.SdFilesName, FileMode.Open, FileAccess.Read))
                            {
                                prValue = 0;
                                //更新UI当前发送的文件名 和 显示区长度
                                this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                                {
                                    lableCurFilesCtl.Content = (this.TryFindResource("audio_files_dscbeing") as string) + " [ " + afs.SdFilesName + " ]";
                                    progressbCtl.Maximum = fsRead.Length;
                                    progressbCtl.Minimum = 0;
                                }));              //当前传送文件
                                // The terminal MAC is published for acknowledgement matching, and
                                // ftp carries terminal, storage and bare file name for every
                                // packet of this file.
                                CCommParameter.strAckMac = selTerminal.EqtMac;

                                ftp.tun = selTerminal;           //数据输出终端
                                ftp.musicOrPromptFloder = promptPos; //数据输出目的地
                                ftp.name = ffMz[ffMz.Count() - 1];          //数据输出 文件名 

                                if (tuncnt < selTuneList.Count)
                                {
                                    // The bit-rate text is cut by dropping its first character and
                                    // its last four before parsing, so it assumes the shell's
                                    // detail string has one leading character and a four-character
                                    // unit suffix. If TryParse fails, bit_rate is set to zero. A
                                    // string shorter than five characters throws, and the catch
                                    // below stops the batch.
                                    int.TryParse(selTuneList.ElementAt(tuncnt).SdBitRate.Substring(1, selTuneList.ElementAt(tuncnt).SdBitRate.Length - 5), out ftp.bit_rate); //数据输出 比特率
                                    // Play time "h:m:s" becomes seconds. For example, "00:03:25"
                                    // gives 0*3600 + 3*60 + 25 = 205. Any part that fails to parse
                                    // adds nothing, and a string without exactly three parts sends
                                    // 0.
                                    string[] curSpentTime = selTuneList.ElementAt(tuncnt).SdPlayTimeLength.Split(':');

                                    if (curSpentTime.Count() == 3)
                                    {
                                        int tmphtime;
                                        if (int.TryParse(curSpentTime[0], out tmphtime) == true)
                                        {
                                            ftp.play_time = tmphtime * 3600;
                                        }

                                        if (int.TryParse(curSpentTime[1], out tmphtime) == true)
                                        {
                                            ftp.play_time += tmphtime * 60;
                                        }

                                        if (int.TryParse(curSpentTime[2], out tmphtime) == true)
                                        {
                                            ftp.play_time += tmphtime;
                                        }
                                    }
                                    else
                                    {
                                        ftp.play_time = 0;
                                    }
                                    // The first command announces the file with its name, bit rate
                                    // and play time. Data packets follow only after it is
                                    // acknowledged.
                                    ftp.cmdType = eServerCmd.GRP_STREAM_STC; //歌曲传送第一包
                                    CCommParameter.gAckPktNum = 170;

                                    // Three sends, 2000 ms each. Without an acknowledgement the
                                    // failure is logged and the batch stops without sending data.
                                    int ackctn = 3;
                                    do
                                    {
                                        CommFunction.SynTuneCmd(ftp);
                                        eflag = CCommParameter.gUdpAckEvent.WaitOne(2000);
                                        if (eflag == true)
                                        {
                                            break;
                                        }
                                    } while ((--ackctn) > 0);

                                    if (eflag != true)
                                    {
                                        if (CCommParameter.enableRecLogFlag == true)
                                        {
                                            string str = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + (this.TryFindResource("log_filetsnotack") as string);
                                            CCommParameter.LogInstance.WriteLog(str);
                                        }
                                        sendEnd = true;
                                    }
                                    else
                                    {
                                        // Data packets are numbered from 0 through pktCtn, and
                                        // gAckPktNum is set to that number before each send.
                                        ftp.cmdType = eServerCmd.GRP_STREAM_TFIRE; //后续包数据传送
                                        ftp.pktCtn = 0;//发送包数制 ，保证数据顺序

                                        do
                                        {
                                            recvLen = fsRead.Read(buffer, 0, dataLen);              //偏移起始位置 开始读取对应长度数据
                                            ftp.buffer = buffer;
                                            ftp.len = recvLen;
                                            CCommParameter.gAckPktNum = ftp.pktCtn;
                                            //超时重发机制

                                            ackctn = 3;
                                            // Three sends per packet, 8000 ms each. A packet that
                                            // is never acknowledged still counts toward progress,
                                            // and then ends the file loop below.
                                            do
                                            {
                                                CommFunction.SynTuneCmd(ftp);
                                                eflag = CCommParameter.gUdpAckEvent.WaitOne(8000);
                                                if (eflag == true)
                                                {
                                                    break;
                                                }
                                            } while ((--ackctn) > 0);

                                            prValue += recvLen;
                                            ftp.pktCtn++;
                                            SetProgressBar(prValue);//发送一包数据更新可视化进度条
                                            //传送分包数据进度更新
                                            this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                                            {
                                                // Percentage of bytes sent, truncated to a byte. For
                                                // example, 512 of 2048 bytes shows 25%.
                                                lableCurProcessCtl.Content = (this.TryFindResource("audio_files_transmiting") as string) + " " + (byte)((prValue / fsRead.Length) * 100) + "%";
                                            }));

                                            // A short read marks the last packet. For a 3000-byte
                                            // file, packets 0 and 1 carry 1024 bytes and packet 2
                                            // carries 952; an exact multiple of 1024 ends with a
                                            // zero-length packet.
                                            if (eflag != true || recvLen < dataLen)
                                            {//升级完一个文件出行 传送完毕命令
                                                if (eflag != true && CCommParameter.enableRecLogFlag == true)
                                                {
                                                    string str = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + (this.TryFindResource("log_filetsnotack") as string);
                                                    CCommParameter.LogInstance.WriteLog(str);
                                                }
                                                break;
                                            }
                                        } while (audioFilesRunFlag == true);

                                        // The closing command goes out only if every packet was
                                        // acknowledged and no cancel happened. It carries the
                                        // whole file length, and pktCtn is stepped back to the
                                        // last packet number sent; with packets 0 to 2, pktCtn
                                        // reaches 3 in the loop and goes back to 2.
                                        if (eflag == true && audioFilesRunFlag == true)
                                        {
                                            Thread.Sleep(100);// 自定义100ms延时
                                            ftp.cmdType =eServerCmd.AUDIO_STREAM_RTCP_EX_CMD;
                                            ftp.len = (int)fsRead.Length; //接收到终端应答后进行下包数据
                                            ftp.alreadyDwFilesCtn++;
                                            ftp.pktCtn--; //文件序号不加 其余都加
                                            CCommParameter.gAckPktNum = 0;
                                            //超时重发机制
                                            ackctn = 3;
                                            do
                                            {
                                                CommFunction.SynTuneCmd(ftp);
                                                eflag = CCommParameter.gUdpAckEvent.WaitOne(2000);
                                                if (eflag == true)
                                                {
                                                    break;
                                                }
                                            } while ((--ackctn) > 0);

                                            // A missing acknowledgement for the closing command
                                            // stops the batch; on success the bar resets for the
                                            // next file.
                                            if (eflag != true)
                                            {
                                                if (CCommParameter.enableRecLogFlag == true)
                                                {
                                                    string str = "[ " + CLogonInfo.curUsers[CLogonInfo.CurUserIndex].UserName + " ] " + (this.TryFindResource("log_filetsnotack") as string);
                                                    CCommParameter.LogInstance.WriteLog(str);
                                                }
                                                sendEnd = true;
                                            }
                                            else
                                            {
                                                SetProgressBar(0);//发送成功进度条归零
                                            }
                                        }

                                        // On success the file is closed and tuncnt advances. For
                                        // prompt destinations, the terminal group's position
                                        // picker moves forward one slot, capped at 6, 8 or 1, and
                                        // ftp.cur_tun_index is incremented so the next prompt goes
                                        // to the next position. For example, an IDU100MII picker
                                        // at 8 goes to 9 and is set back to 8.
                                        if (sendEnd == false)
                                        {
                                            //UI 底部控件用户操作显示
                                            fsRead.Close();
                                            tuncnt++;

                                            Thread.Sleep(50);// 延时
                                            this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                                            {
                                                if (promptPos == 1)
                                                {
                                                    if (selTerminal.EqtType == (byte)eEqtType.IDU1000 || selTerminal.EqtType == (byte)eEqtType.IDU1000_DIN
                                                        || selTerminal.EqtType == (byte)eEqtType.IDU1000_KD)
                                                    {
                                                        if ((++cboxCallPosCtl.SelectedIndex) > 6)
                                                        {
                                                            cboxCallPosCtl.SelectedIndex = 6;
                                                        }

                                                    }
                                                    else if (selTerminal.EqtType == (byte)eEqtType.IDU100MII)
                                                    {
                                                        if ((++cboxPIPosCtl.SelectedIndex) > 8)
                                                        {
                                                            cboxPIPosCtl.SelectedIndex = 8;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if ((++cboxPPosCtl.SelectedIndex) > 1)
                                                        {
                                                            cboxPPosCtl.SelectedIndex = 1;
                                                        }
                                                    }
                                                    ftp.cur_tun_index++;    //音频位置索引自增
                                                }
                                            }));
                                        }
                                    }
                                }
                                else
                                {
                                    sendEnd = true;
                                }
                            }
                        }
                        catch
                        {
                            // A file that cannot be read or parsed also stops the batch, since
                            // tuncnt would no longer match the next file.
                            sendEnd = true;
                        }

                        // Any failure, cancel or unacknowledged packet ends the whole batch, not
                        // just this file.
                        if (sendEnd == true || audioFilesRunFlag != true || eflag != true)//出现问题退出发送
                        {
                            break;
                        }
                    }
                }
                else  //数据源方向 发送的文件来源于 终端端
                {//使用dispatcher解决UI控件创建主线程和当前操控UI控件线程冲突
                    using (FileStream fsRead = new FileStream(afs.SdFilesName, FileMode.Open, FileAccess.Read))
                    {
                        this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                        {
                            lableCurFilesCtl.Content = (this.TryFindResource("audio_files_dscbeing") as string) + "[ " + afs.SdFilesName + " ]";
                            progressbCtl.Maximum = fsRead.Length;
                            progressbCtl.Minimum = 0;
                        }));              //当前传送文件
                    }
                    Thread.Sleep(100);
                }
            }
            //发送线程正常结束或者出错退出
            if (audioFilesRunFlag == true)
            {
                selTuneList.Clear();
                audioFilesRunFlag = false;
                this.Dispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
                {
                    AudioFileTransmitWndCtl.Height = 463;
                    btnRtoLCtl.IsEnabled = true;

                    OutPathGrpCtl.IsEnabled = true;
                    grpSFile.IsEnabled = true;

                }));
            }
            transmiteFiles = null;
        }
        /// <summary>
        /// 执行文件发送按下 开始转换线程开始(方向判断在线程中)
        /// </summary>
        private void btnRtoLCtl_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, all files are selected; an empty list returns at once.
            bool firstFlag = true;

            if (lvAudioFileLst.SelectedItems.Count == 0)
            {
                lvAudioFileLst.SelectAll();
                if (lvAudioFileLst.SelectedItems.Count == 0)
                {
                    return;
                }
            }


            // At most 255 files, because the count goes to the terminal in the byte field
            // ftp.fileCtn.
            if (lvAudioFileLst.SelectedItems.Count > 255)
            {
                MessageBox.Show(this.TryFindResource("audio_files_cerrorp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                lvAudioFileLst.SelectedIndex = -1;
                return;
            }
            promptPos = (byte)((rBtnDscMusicCtl.IsChecked == true) ? 0 : 1);         //数据输出目的地

            if (selTuneList == null)
            {
                selTuneList = new ObservableCollection<CSdFilesInfo>();
            }
            else
            {
                selTuneList.Clear();
            }

            foreach (CSdFilesInfo item in lvAudioFileLst.SelectedItems)
            {
                // Prompt files must be larger than 1024 bytes and no larger than 512000. Other
                // files get a warning and are skipped; for example, a 600000-byte file is dropped
                // while the rest continue.
                if (promptPos == 1) //提示音时 数据检查
                {
                    FileInfo finfo = new FileInfo(item.SdFilesName);
                    if (finfo.Length <= 512000 && finfo.Length > 1024)
                    {
                        // Only the first accepted prompt asks for confirmation; Cancel aborts the
                        // whole start, and later prompt files are added without asking.
                        if (firstFlag == false || (firstFlag == true && MessageBox.Show(this.TryFindResource("audio_files_delbefofilep") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK))
                        {
                            selTuneList.Add(item);
                            // The first prompt takes its start position from the picker of the
                            // terminal's group; without a terminal, the P picker is used.
                            if (firstFlag == true)       //解析语音位置
                            {
                                firstFlag = false;

                                if (selTerminal != null && (selTerminal.EqtType == (byte)eEqtType.IDU1000 || selTerminal.EqtType == (byte)eEqtType.IDU1000_DIN
                                    || selTerminal.EqtType == (byte)eEqtType.IDU1000_KD))
                                {
                                    ftp.cur_tun_index = cboxCallPosCtl.SelectedIndex;
                                }
                                else if (selTerminal != null && selTerminal.EqtType == (byte)eEqtType.IDU100MII)
                                {
                                    ftp.cur_tun_index = cboxPIPosCtl.SelectedIndex;
                                }
                                else
                                {
                                    ftp.cur_tun_index = cboxPPosCtl.SelectedIndex;
                                }
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show(this.TryFindResource("audio_files_selfiletoolenp") as string, null, MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    selTuneList.Add(item);
                }

            }
            // If every prompt file was rejected, nothing starts.
            if (selTuneList.Count == 0)
            {
                return;
            }
            if (rBtnDscServerFilesPathCtl.IsChecked == true)
            {
                // A PC folder destination needs a chosen path; otherwise the user may open the
                // folder picker, and this click does not start a transfer.
                if (strServerOutputPath != null)
                {
                    strOutputPath = strServerOutputPath;
                    DscServerFlag = true;
                    imgDsc.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Other/icon/pc.png", UriKind.Relative));
                }
                else
                {
                    if (MessageBox.Show(this.TryFindResource("audio_files_pathnullp") as string, null, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                    {
                        // The PC folder destination has no path set, so the folder picker opens.
                        btnSelOutputPathCtl_Click(null, null);
                    }
                    return;
                }
            }
            else
            {
                // Both storage choices need a terminal; with none, the user may open the terminal
                // picker, and this click does not start a transfer.
                if (rBtnDscMusicCtl.IsChecked == true)     //在这个分支前 保证了必须有音频数据
                {
                    if (selTerminal == null)
                    {
                        if (MessageBox.Show(this.TryFindResource("audio_files_pathnullp") as string, null, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                        {
                            btnSelOutTerminalIpAdrCtlCtl_Click(null, null);
                        }
                        return;
                    }
                }
                else
                {
                    if (selTerminal == null)
                    {
                        if (MessageBox.Show(this.TryFindResource("audio_files_pathnullp") as string, null, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                        {
                            btnSelOutTerminalIpAdrCtlCtl_Click(null, null);
                        }
                        return;
                    }
                }
                // "tmn" is only used by the logging line as the destination text for terminal
                // transfers.
                strOutputPath = "tmn";
                DscServerFlag = false;
                imgDsc.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Other/icon/tmn.png", UriKind.Relative));
            }

            // The window is enlarged to show the progress area, and the total label uses the
            // current selection count.
            AudioFileTransmitWndCtl.Height = 705;
            lableTotalFilesCtl.Content = (this.TryFindResource("audio_files_dsctotal") as string) + " [ " + lvAudioFileLst.SelectedItems.Count.ToString() + " ]" + (this.TryFindResource("audio_files_dscfile") as string);
            lableCurProcessCtl.Content = this.TryFindResource("audio_files_transmiting") as string;

            // The source direction is captured here because the worker reads the flag instead of
            // the radio button.
            SrcServerFlag = (rBtnServerFilesPathCtl.IsChecked == true) ? true : false;
            if (SrcServerFlag == true)
            {//图段方向指示
                imgSrc.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Other/icon/pc.png", UriKind.Relative));
            }
            else
            {
                imgSrc.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Other/icon/tmn.png", UriKind.Relative));
            }

            // A previous handle is only dropped, not stopped; starting is already blocked while
            // audioFilesRunFlag is true, because the panels and button are disabled.
            if (transmiteFiles != null)
            {
                transmiteFiles = null;
            }

            // Both panels and the transfer button are locked for the duration of the transfer.
            // The worker or cancel re-enables them.
            OutPathGrpCtl.IsEnabled = false;
            grpSFile.IsEnabled = false;
            btnRtoLCtl.IsEnabled = false;

            // The worker sets audioFilesRunFlag itself, so there is a short window after Start
            // before the running guards apply; the disabled controls cover that window.
            transmiteFiles = new Thread(delegate()
            {
                TransformAudioFilesThread();        //开始执行线程
            });
            transmiteFiles.Start();
        }

    }
}
