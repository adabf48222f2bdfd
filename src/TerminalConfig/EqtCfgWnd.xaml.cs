/*
 * Shows the settings panel for one device in a single window. InitWndParameter reads the device
 * type from a CTerminalInfo, creates that type's panel on first use, places it in cfgFram, sets
 * the title from a resource and subscribes to the panel's events. When a panel asks for system
 * devices or reports a changed device ID, the window re-raises the payload as the sender of its
 * own GetSystTerminalHandlerMsg or MdfEqtIdHandlerMsg event. The owner answers a device request by
 * calling GetTerminalInfoCallBack with the device list and a CIntercomDestEqtPar, whose eqt_type
 * picks the cached panel that receives the list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Net.Sockets;


namespace SelmeTro.TerminalConfig
{
    /// <summary>
    /// Describes which device type a device-list reply is for; GetTerminalInfoCallBack reads
    /// eqt_type to choose the receiving panel and, for decoders, callIdCall to choose between the
    /// two decoder callbacks.
    /// </summary>
    public class CIntercomDestEqtPar
    {
        public bool enableFilter;  //显示过滤标志
        public bool eqtMangerFlag; //设备管理调用标志
        public int eqt_type;       //设备类型
        /// <summary>
        /// Only the value 1 is tested, and only for TYPE_AUDIO_DECODER: 1 sends the reply to
        /// NetDecoder.GetCallIdCallBack, and any other value sends it to
        /// NetDecoder.ttrg.GetSpecifyTerminalCallback.
        /// </summary>
        public int callIdCall;     //回呼ID调用
    }

    /// <summary>
    /// Pairs a device type with a device ID; the constructor does not set alreadyBeingFlag, so it
    /// starts as false.
    /// </summary>
    public class CDetEqtIdPar
    {
        public bool alreadyBeingFlag; //当前设备是否已占用
        public int eqt_type;          //当前设备类型
        public int eqt_id;            //当前设备ID

        public CDetEqtIdPar(int type, int eqtid)
        {
            this.eqt_type = type;
            this.eqt_id = eqtid;
        }
    }

    //
    // 设备参数设置窗口
    //
    public partial class EqtCfgWnd : Window
    {
        /// <summary>
        /// Each panel field starts null and is created the first time its device type is shown,
        /// then reused on later InitWndParameter calls. GetTerminalInfoCallBack relies on that
        /// cached instance.
        /// </summary>
        private AmpCfg ampCfg;//功放类设备参数设置版面对象
        private InternetCfg internetCfg;//网络口讲话器类设备参数设置版面对象
        private SmallpoxCfg  smapoxCfg;//痘形扬声器类设备参数设置版面对象
        private HangingCfg   hangingCfg;//挂壁式滤波扬声器设备参数设置版面对象
        private FirePanel  faCfg;//消防设备接口参数设置版面对象
        private CallPanel  callPanel;//呼叫面板参数设置版面对象
        private PagingMic pagingMic;//寻呼话筒参数设置版面对象
        private AudioEncoder audioEncoder;//音频编码器设备参数设置版面对象
        private NetDecoder netDecoder;//网络解码器设备参数设置版面对象
        private PhoneInterfaceCfg phoneCfg;
        /// <summary>
        /// Holds the same collection reference the caller passed in, not a copy, so later changes
        /// to the caller's collection are visible here. It is handed to the SmallpoxCfg and
        /// NetDecoder panels only.
        /// </summary>
        private ObservableCollection<CTerminalInfo> terminalStList;//系统所有设备类表指针
        
        /// <summary>
        /// Raised with the panel's payload as sender and null EventArgs, so subscribers must read
        /// the request from the sender argument.
        /// </summary>
        public event EventHandler GetSystTerminalHandlerMsg; //设备添加消息句柄
        /// <summary>
        /// Raised the same way as GetSystTerminalHandlerMsg: the changed-ID payload from a panel's
        /// tcomp arrives as sender, with null EventArgs.
        /// </summary>
        public event EventHandler MdfEqtIdHandlerMsg; //设备ID修改消息句柄
        
        // 构造函数
        public EqtCfgWnd()
        {
            // Must run first, because eqtCfgMainFrame is created by the XAML loaded here and is
            // used by the sizing code below.
            this.InitializeComponent();

            //
            // 设置设备参数配置窗口大小
            //
            eqtCfgMainFrame.Height = System.Windows.SystemParameters.WorkArea.Height - 40;
            // Height always leaves 40 units of the work area free. Width is only reduced on narrow
            // work areas: an 800-wide area gives 760. A 1024-wide area skips this branch and
            // leaves the width unchanged here.
            if (System.Windows.SystemParameters.WorkArea.Width <= 800)
            {
                eqtCfgMainFrame.Width = System.Windows.SystemParameters.WorkArea.Width - 40;
            }
        }

        // 函数：初始化 EqtCfgWnd 窗口
        public void InitWndParameter(CTerminalInfo tmnbuf, ObservableCollection<CTerminalInfo> cur_stl)
        {
            // Stored before the switch so that the SmallpoxCfg and NetDecoder cases can pass the
            // list on to their panels.
            terminalStList = cur_stl;
            // The integer EqtType is cast to the enum without a check. A value that matches no
            // case falls through the switch, so no panel is shown and the title is not changed.
            eSysEqtType deltype = (eSysEqtType)tmnbuf.EqtType;
            switch (deltype)
            {
                case eSysEqtType.TYPE_TERMINAL_AMP: // 设备类型：功放
                    // Creating the panel only when the field is null keeps one instance per device
                    // type. The same object is initialised again with the new device each time
                    // this type is opened.
                    if (ampCfg == null)
                    {
                        ampCfg = new AmpCfg();
                    }
                    ampCfg.InitTerminalAmp(tmnbuf);
                    cfgFram.Content = ampCfg;
                    // TryFindResource returns null when the key is missing, and the as-cast then
                    // sets the title to null rather than throwing.
                    eqtCfgMainFrame.Title = this.TryFindResource("amp_cfg") as String;

                    //增加设备参数设置间关联函数
                    ampCfg.ttrg.GetSystTerminalHandlerMsg += (m, ev) =>
                    {
                        selTerminalCallBack(m);
                    };

                    ampCfg.tcomp.EqtIdChangedMsg += (m, ev) =>
                    {
                        EqtIdMdfCallback(m);
                    };
                    break;

                case eSysEqtType.TYPE_SMALLPOX_SPEAKER: // 设备类型：痘形扬声器
                    if (smapoxCfg == null)
                    {
                        smapoxCfg = new SmallpoxCfg();
                    }

                    // Unlike most panels, SmallpoxCfg also receives the full device list at
                    // initialisation time.
                    smapoxCfg.InitParameterAndUpUI(tmnbuf, terminalStList);
                    // 函数：调用 SmallpoxCfg 版面显示函数
                    cfgFram.Content = smapoxCfg;
                    eqtCfgMainFrame.Title = this.TryFindResource("smallpox_cfg") as String;

                    //增加设备参数设置间关联函数
                    smapoxCfg.ttrg.GetSystTerminalHandlerMsg += (m, ev) =>
                    {
                        selTerminalCallBack(m);
                    };

                    smapoxCfg.tcomp.EqtIdChangedMsg += (m, ev) =>
                    {
                        EqtIdMdfCallback(m);
                    };
                    break;

                case eSysEqtType.TYPE_WALL_HANGING_SPEAKER: // 设备类型：挂壁式滤波扬声器
                    if (hangingCfg == null)
                    {
                        hangingCfg = new HangingCfg();
                    }

                    hangingCfg.InitParameterAndUpUI(tmnbuf);
                    cfgFram.Content = hangingCfg;
                    eqtCfgMainFrame.Title = this.TryFindResource("wallhaning_cfg") as String;

                    //增加设备参数设置间关联函数
                    hangingCfg.ttrg.GetSystTerminalHandlerMsg += (m, ev) =>
                    {
                        selTerminalCallBack(m);
                    };

                    hangingCfg.tcomp.EqtIdChangedMsg += (m, ev) =>
                    {
                        EqtIdMdfCallback(m);
                    };
                    break;

                case eSysEqtType.TYPE_INTERCOM_MIC: // 设备类型：网络口对讲话器
                    if (internetCfg == null)
                    {
                        internetCfg = new InternetCfg();
                    }

                    internetCfg.InitTerminalIntercomMic(tmnbuf);
                    cfgFram.Content = internetCfg;
                    eqtCfgMainFrame.Title = this.TryFindResource("intercom_cfg") as String;

                    //增加设备参数设置间关联函数
                    internetCfg.GetSystTerminalHandlerMsg += (m, ev) =>
                    {
                        selTerminalCallBack(m);
                    };

                    internetCfg.tcomp.EqtIdChangedMsg += (m, ev) =>
                    {
                        EqtIdMdfCallback(m);
                    };
                    break;

                case eSysEqtType.TYPE_MICROPHONE: // 设备类型：寻呼话筒
                    if (pagingMic == null)
                    {
                        pagingMic = new PagingMic();
                    }

                    pagingMic.InitParameterAndUpUI(tmnbuf);
                    cfgFram.Content = pagingMic;
                    eqtCfgMainFrame.Title = this.TryFindResource("rm_cfg") as String;

                    //增加设备参数设置间关联函数
                    pagingMic.GetSystTerminalHandlerMsg += (m, ev) =>
                    {
                        selTerminalCallBack(m);
                    };

                    pagingMic.tcomp.EqtIdChangedMsg += (m, ev) =>
                    {
                        EqtIdMdfCallback(m);
                    };
                    break;

                case eSysEqtType.TYPE_INTERCOM_PANEL:// 设备类型：对讲呼叫面板
                    if (callPanel == null)
                    {
                        callPanel = new CallPanel();
                    }

                    callPanel.InitParameterAndUpUI(tmnbuf);
                    cfgFram.Content = callPanel;
                    eqtCfgMainFrame.Title = this.TryFindResource("call_panel_cfg") as String;

                    //增加设备参数设置间关联函数
                    callPanel.GetSystTerminalHandlerMsg += (m, ev) =>
                    {
                        selTerminalCallBack(m);
                    };

                    callPanel.tcomp.EqtIdChangedMsg += (m, ev) =>
                    {
                        EqtIdMdfCallback(m);
                    };
                    break;

                case eSysEqtType.TYPE_AUDIO_ENCODE: // 设备类型：音频编码器设备类型
                        //
                        //function: 实例化 AudioEncoder 的类
                        //
                        if (audioEncoder == null)
                        {
                            audioEncoder = new AudioEncoder();
                        }

                        //
                        // 函数：调用 InitParameterAndUpUI 函数初始化 
                        // AudioEncoder 参数与界面信息
                        //
                        audioEncoder.InitParameterAndUpUI(tmnbuf);

                        //
                        // 函数：调用 AudioEncoder 版面显示函数
                        //
                        this.cfgFram.Content = this.audioEncoder;
                        this.eqtCfgMainFrame.Title = this.TryFindResource("audio_encoder_cfg") as String;

                        //增加设备参数设置间关联函数
                        audioEncoder.GetSystTerminalHandlerMsg += (m, ev) =>
                        {
                            selTerminalCallBack(m);
                        };

                        audioEncoder.tcomp.EqtIdChangedMsg += (m, ev) =>
                        {
                            EqtIdMdfCallback(m);
                        };
                        break;

                case eSysEqtType.TYPE_FIRE_INTERFACE: //设备类型：消防接口
                    if (faCfg == null)
                    {
                        faCfg = new FirePanel();
                    }

                    faCfg.InitParameterAndUpUI(tmnbuf);
                    cfgFram.Content = faCfg;
                    eqtCfgMainFrame.Title = this.TryFindResource("fire_interface_cfg") as String;

                    //增加设备参数设置间关联函数
                    faCfg.GetSystTerminalHandlerMsg += (m, ev) =>
                    {
                        selTerminalCallBack(m);
                    };

                    faCfg.tcomp.EqtIdChangedMsg += (m, ev) =>
                    {
                        EqtIdMdfCallback(m);
                    };
                    break;

                case eSysEqtType.TYPE_AUDIO_DECODER: // 设备类型：音频解码器
                    //
                    //function: 实例化 NetDecoder 的类
                    //
                    if (netDecoder == null)
                    {
                        netDecoder = new NetDecoder();
                    }

                    //
                    // 函数：调用 NetDecoder 参数初始化界面函数
                    //
                    netDecoder.InitTerminalDecodrUI(tmnbuf, terminalStList);
                    
                    // 函数：调用 NetDecoder 版面显示函数
                    this.cfgFram.Content = netDecoder;
                    this.eqtCfgMainFrame.Title = this.TryFindResource("audio_decoder_cfg") as String;

                    //增加设备参数设置间关联函数
                    netDecoder.ttrg.GetSystTerminalHandlerMsg += (m, ev) =>
                    {
                        selTerminalCallBack(m);
                    };

                    netDecoder.tcomp.EqtIdChangedMsg += (m, ev) =>
                    {
                        EqtIdMdfCallback(m);
                    };

                    // A second kind of request from the decoder goes through the same outgoing
                    // event as the ttrg request. The owner tells the two apart by setting
                    // callIdCall in the CIntercomDestEqtPar it sends back: 1 for this call-ID
                    // request.
                    netDecoder.GetCallIdHandlerMsg += (m, ev) =>
                    {
                        selTerminalCallBack(m);
                    };

                    break;

                case eSysEqtType.TYPE_PHONE_INTERFACE:
                    if (phoneCfg == null)
                    {
                        phoneCfg = new PhoneInterfaceCfg();
                    }

                    // The phone panel has no ttrg member. Its device request comes from
                    // GetSystTerminalIdHandlerMsg, and its reply goes to
                    // phoneCfg.GetSpecifyTerminalCallback.
                    phoneCfg.InitTerminalDecodrUI(tmnbuf);
                    this.cfgFram.Content = phoneCfg;
                    this.eqtCfgMainFrame.Title = this.TryFindResource("audio_phonei_cfg") as String;

                    phoneCfg.tcomp.EqtIdChangedMsg += (m, ev) =>
                    {
                        EqtIdMdfCallback(m);
                    };

                    phoneCfg.GetSystTerminalIdHandlerMsg += (m, ev) =>
                    {
                        selTerminalCallBack(m);
                    };

                    break;
            }
        }

        // 函数：设备ID修改回调函数
        public void EqtIdMdfCallback(Object parameter)
        {
            // The null check means a change is silently dropped when nothing is subscribed; the
            // parameter is passed through untouched as sender.
            if (this.MdfEqtIdHandlerMsg != null)
            {
                MdfEqtIdHandlerMsg(parameter, (EventArgs)null);
            }
        }

        //
        // 函数：当选中要组播设备时响应
        //
        public void selTerminalCallBack(Object parameter)
        {
            // Called by every panel's device request, including the decoder's call-ID request, so
            // subscribers see one event for all device types. They must tell requests apart from
            // the sender payload.
            if (this.GetSystTerminalHandlerMsg != null)
            {
                GetSystTerminalHandlerMsg(parameter, (EventArgs)null);
            }
        }

        //
        // 函数：设备设备信息返回函数
        //
        public void GetTerminalInfoCallBack(ObservableCollection<CTerminalInfo> tmn, Object ppar)
        {
            // The direct cast throws InvalidCastException if ppar is not a CIntercomDestEqtPar. A
            // null ppar casts to null and then fails on the eqt_type read below.
            CIntercomDestEqtPar dest_eqt_par = (CIntercomDestEqtPar)ppar;

            //功放
            if (dest_eqt_par.eqt_type == (int)eSysEqtType.TYPE_TERMINAL_AMP)
            {
                this.ampCfg.ttrg.GetSpecifyTerminalCallback(tmn);
            }

            //痘形扬声器
            else if (dest_eqt_par.eqt_type == (int)eSysEqtType.TYPE_SMALLPOX_SPEAKER)
            {
                this.smapoxCfg.ttrg.GetSpecifyTerminalCallback(tmn);
            }

            //挂壁式滤波扬声器
            else if (dest_eqt_par.eqt_type == (int)eSysEqtType.TYPE_WALL_HANGING_SPEAKER)
            {
                this.hangingCfg.ttrg.GetSpecifyTerminalCallback(tmn);
            }

            //对讲话筒
            else if (dest_eqt_par.eqt_type == (int)eSysEqtType.TYPE_INTERCOM_MIC)
            {
                this.internetCfg.GetSpecifyTerminalCallback(tmn);
            }

            //寻呼话筒
            else if (dest_eqt_par.eqt_type == (int)eSysEqtType.TYPE_MICROPHONE)
            {
                this.pagingMic.GetSpecifyTerminalCallback(tmn);
            }

            //对讲通话面板
            else if (dest_eqt_par.eqt_type == (int)eSysEqtType.TYPE_INTERCOM_PANEL)
            {
                this.callPanel.GetSpecifyTerminalCallback(tmn);
            }

            //音频编码器
            else if (dest_eqt_par.eqt_type == (int)eSysEqtType.TYPE_AUDIO_ENCODE)
            {
                audioEncoder.GetSpecifyTerminalCallback(tmn);
            }

            //消防设备接口
            else if (dest_eqt_par.eqt_type == (int)eSysEqtType.TYPE_FIRE_INTERFACE)
            {
                this.faCfg.GetSpecifyTerminalCallback(tmn);
            }

            //音频解码器
            else if (dest_eqt_par.eqt_type == (int)eSysEqtType.TYPE_AUDIO_DECODER)
            {
                // Example: eqt_type = TYPE_AUDIO_DECODER with callIdCall = 1 goes to
                // GetCallIdCallBack; callIdCall = 0 goes to the ttrg device selector instead.
                if(((CIntercomDestEqtPar)ppar).callIdCall == 1)
                {
                    netDecoder.GetCallIdCallBack(tmn);
                }
                else
                {
                    netDecoder.ttrg.GetSpecifyTerminalCallback(tmn);
                }
            }

            //电话接口
            else if (dest_eqt_par.eqt_type == (int)eSysEqtType.TYPE_PHONE_INTERFACE)
            {
                // Last branch; any eqt_type not listed above ends here without effect.
                phoneCfg.GetSpecifyTerminalCallback(tmn);
            }
        }

        //
        //function: 窗体关闭消息响应
        //
        private void eqtCfgMainFrame_Closed(object sender, EventArgs e)
        {
            // Runs when eqtCfgMainFrame closes. Each block is guarded by a null check because only
            // panels for device types actually opened in this window were ever created.
            if (this.ampCfg != null)
            {
                ampCfg.ttrg.GetSystTerminalHandlerMsg -= (m, ev) =>
                {
                    selTerminalCallBack(eSysEqtType.TYPE_TERMINAL_AMP);
                };

                ampCfg.tcomp.EqtIdChangedMsg -= (m, ev) =>
                {
                    EqtIdMdfCallback(m);
                };
            }

            if (smapoxCfg != null)
            {
                smapoxCfg.ttrg.GetSystTerminalHandlerMsg -= (m, ev) =>
                {
                    selTerminalCallBack(eSysEqtType.TYPE_SMALLPOX_SPEAKER);
                };

                smapoxCfg.tcomp.EqtIdChangedMsg -= (m, ev) =>
                {
                    EqtIdMdfCallback(m);
                };
            }

            if (hangingCfg != null)
            {
                hangingCfg.ttrg.GetSystTerminalHandlerMsg -= (m, ev) =>
                {
                    selTerminalCallBack(eSysEqtType.TYPE_WALL_HANGING_SPEAKER);
                };

                hangingCfg.tcomp.EqtIdChangedMsg -= (m, ev) =>
                {
                    EqtIdMdfCallback(m);
                };
            }

            if (internetCfg != null)
            {
                internetCfg.GetSystTerminalHandlerMsg -= (m, ev) =>
                {
                    selTerminalCallBack(eSysEqtType.TYPE_INTERCOM_MIC);
                };

                internetCfg.tcomp.EqtIdChangedMsg -= (m, ev) =>
                {
                    EqtIdMdfCallback(m);
                };
            }

            if (pagingMic != null)
            {
                pagingMic.GetSystTerminalHandlerMsg -= (m, ev) =>
                {
                    selTerminalCallBack(eSysEqtType.TYPE_MICROPHONE);
                };

                pagingMic.tcomp.EqtIdChangedMsg -= (m, ev) =>
                {
                    EqtIdMdfCallback(m);
                };
            }

            if (callPanel != null)
            {
                callPanel.GetSystTerminalHandlerMsg -= (m, ev) =>
                {
                    selTerminalCallBack(eSysEqtType.TYPE_INTERCOM_PANEL);
                };

                callPanel.tcomp.EqtIdChangedMsg -= (m, ev) =>
                {
                    EqtIdMdfCallback(m);
                };
            }

            if (audioEncoder != null)
            {
                //移除设备参数设置间关联函数
                audioEncoder.GetSystTerminalHandlerMsg -= (m, ev) =>
                {
                    selTerminalCallBack(eSysEqtType.TYPE_AUDIO_ENCODE);
                };

                audioEncoder.tcomp.EqtIdChangedMsg -= (m, ev) =>
                {
                    EqtIdMdfCallback(m);
                };
            }

            if (faCfg != null)
            {
                faCfg.GetSystTerminalHandlerMsg -= (m, ev) =>
                {
                    selTerminalCallBack(eSysEqtType.TYPE_FIRE_INTERFACE);
                };

                faCfg.tcomp.EqtIdChangedMsg -= (m, ev) =>
                {
                    EqtIdMdfCallback(m);
                };
            }

            if(netDecoder != null)
            {
                //移除设备参数设置间关联函数
                netDecoder.ttrg.GetSystTerminalHandlerMsg -= (m, ev) =>
                {
                    selTerminalCallBack(eSysEqtType.TYPE_FIRE_INTERFACE);
                };

                netDecoder.tcomp.EqtIdChangedMsg -= (m, ev) =>
                {
                    EqtIdMdfCallback(m);
                };
            }

            // phoneCfg has no ttrg member, so its block uses tcomp and
            // GetSystTerminalIdHandlerMsg, matching the events used in its InitWndParameter case.
            if (phoneCfg != null)
            {
                //移除设备参数设置间关联函数
                phoneCfg.tcomp.EqtIdChangedMsg -= (m, ev) =>
                {
                    EqtIdMdfCallback(m);
                };

                phoneCfg.GetSystTerminalIdHandlerMsg -= (m, ev) =>
                {
                    selTerminalCallBack(m);
                };
            }
        }
    }
}
