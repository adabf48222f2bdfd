/*
 * Lists terminals and shows a configuration page for whichever one is selected, in a frame beside
 * the list. Pages are created lazily, one per equipment type, and reused on later selections. Each
 * page gets two subscriptions when it is created. One opens a SystemTerminalList picker, and
 * GetUserSpecifyTerminal routes the chosen terminals back to the page for the selected type. The
 * other asks EqtIdChangedCallBack whether an equipment number is already in use. InitEqtCfgWnd
 * must supply the shared terminal collection before any selection, and bit 0 of the logged-on
 * user's level decides whether the selected terminal is editable.
 */
namespace SelmeTro.SysCfg
{
    using SelmeTro.Other;
    using SelmeTro.Terminal;
    using SelmeTro.TerminalConfig;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    public class TerminalCfg : Page, IComponentConnector
    {
        /// <summary>
        /// Terminal selected most recently. The page lambdas read it when their event fires, not
        /// when they were attached, so they always use the current selection's type.
        /// </summary>
        private CTerminalInfo lastSelTmnBuf;
        /// <summary>
        /// Configuration pages, one per equipment type, each created on the first selection of that
        /// type and reused afterwards.
        /// </summary>
        private AmpCfg ampCfg;
        private SmallpoxCfg smallCfg;
        private HangingCfg hangingCfg;
        private InternetCfg internetCfg;
        private PagingMic pagingMic;
        private CallPanel callPanel;
        private AudioEncoder audioEncoder;
        private FirePanel firePanel;
        private NetDecoder netDecoder;
        internal ListView lstViewTerminalList;
        internal Frame eqtCfgFram;
        private bool _contentLoaded;
        /// <summary>
        /// Shared collection assigned by InitEqtCfgWnd; it is bound to the list view and also
        /// passed to pages and picker dialogs.
        /// </summary>
        private ObservableCollection<CTerminalInfo> terminalStList;

        public TerminalCfg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before any selection, because the selection handler and callbacks read
        /// terminalStList. The collection object itself is bound, so later changes to it appear in
        /// the list view.
        /// </summary>
        public void InitEqtCfgWnd(ObservableCollection<CTerminalInfo> tmn)
        {
            terminalStList = tmn;
            lstViewTerminalList.ItemsSource = terminalStList;
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (!_contentLoaded)
            {
                _contentLoaded = true;
                Application.LoadComponent(this, new Uri("/NET-5 CONTROL;component/syscfg/terminalcfg.xaml", UriKind.Relative));
            }
        }

        private void lstViewTerminalList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The as-cast gives null when the selection is cleared; then nothing changes and the
            // frame keeps its last page.
            CTerminalInfo selectedItem = lstViewTerminalList.SelectedItem as CTerminalInfo;
            if (selectedItem != null)
            {
                // The previous terminal's read-only flag is reset, so at most the current
                // selection is left locked.
                if (lastSelTmnBuf != null)
                {
                    lastSelTmnBuf.readOnlyFlag = false;
                }
                lastSelTmnBuf = selectedItem;
                // Bit 0 of the current user's level grants editing. For example, a level of 3
                // gives 3 & 1 = 1 (editable), and a level of 2 gives 0 (read-only).
                if ((CLogonInfo.curUsers[CLogonInfo.CurUserIndex].LevelUser & 1) == 1)
                {
                    lastSelTmnBuf.readOnlyFlag = false;
                }
                else
                {
                    lastSelTmnBuf.readOnlyFlag = true;
                }
                // Equipment types with no case here leave the frame showing whatever page it had.
                switch (selectedItem.EqtType)
                {
                    case 11:
                        // Handlers are attached only in this creation branch, so selecting the
                        // same type again does not subscribe twice.
                        if (ampCfg == null)
                        {
                            ampCfg = new AmpCfg();
                            // AmpCfg, SmallpoxCfg, HangingCfg and NetDecoder raise the picker
                            // request through ttrg; the other pages raise it on themselves.
                            // GetUserSpecifyTerminal routes results back along the same split.
                            ampCfg.ttrg.GetSystTerminalHandlerMsg += (m, ev) => SelTerminalCallBack(lastSelTmnBuf.EqtType);
                            // The sender is cast to CDetEqtIdPar so that EqtIdChangedCallBack
                            // writes its answer into the same object the page raised.
                            ampCfg.tcomp.EqtIdChangedMsg += (m, ev) => EqtIdChangedCallBack((CDetEqtIdPar)m);
                        }
                        ampCfg.InitTerminalAmp(lastSelTmnBuf);
                        eqtCfgFram.Content = ampCfg;
                        return;
                    case 12:
                        if (smallCfg == null)
                        {
                            smallCfg = new SmallpoxCfg();
                            smallCfg.ttrg.GetSystTerminalHandlerMsg += (m, ev) => SelTerminalCallBack(lastSelTmnBuf.EqtType);
                            smallCfg.tcomp.EqtIdChangedMsg += (m, ev) => EqtIdChangedCallBack((CDetEqtIdPar)m);
                        }
                        // SmallpoxCfg also receives the whole terminal list, as NetDecoder does
                        // further down.
                        smallCfg.InitParameterAndUpUI(lastSelTmnBuf, terminalStList);
                        eqtCfgFram.Content = smallCfg;
                        return;
                    case 13:
                        if (hangingCfg == null)
                        {
                            hangingCfg = new HangingCfg();
                            hangingCfg.ttrg.GetSystTerminalHandlerMsg += (m, ev) => SelTerminalCallBack(lastSelTmnBuf.EqtType);
                            hangingCfg.tcomp.EqtIdChangedMsg += (m, ev) => EqtIdChangedCallBack((CDetEqtIdPar)m);
                        }
                        hangingCfg.InitParameterAndUpUI(lastSelTmnBuf);
                        eqtCfgFram.Content = hangingCfg;
                        return;
                    case 9:
                        if (internetCfg == null)
                        {
                            internetCfg = new InternetCfg();
                            internetCfg.GetSystTerminalHandlerMsg += (m, ev) => SelTerminalCallBack(lastSelTmnBuf.EqtType);
                            internetCfg.tcomp.EqtIdChangedMsg += (m, ev) => EqtIdChangedCallBack((CDetEqtIdPar)m);
                        }
                        internetCfg.InitTerminalIntercomMic(lastSelTmnBuf);
                        eqtCfgFram.Content = internetCfg;
                        return;
                    case 10:
                        if (pagingMic == null)
                        {
                            pagingMic = new PagingMic();
                            pagingMic.GetSystTerminalHandlerMsg += (m, ev) => SelTerminalCallBack(lastSelTmnBuf.EqtType);
                            pagingMic.tcomp.EqtIdChangedMsg += (m, ev) => EqtIdChangedCallBack((CDetEqtIdPar)m);
                        }
                        pagingMic.InitParameterAndUpUI(lastSelTmnBuf);
                        eqtCfgFram.Content = pagingMic;
                        return;
                    case 14:
                        if (callPanel == null)
                        {
                            callPanel = new CallPanel();
                            callPanel.GetSystTerminalHandlerMsg += (m, ev) => SelTerminalCallBack(lastSelTmnBuf.EqtType);
                            callPanel.tcomp.EqtIdChangedMsg += (m, ev) => EqtIdChangedCallBack((CDetEqtIdPar)m);
                        }
                        callPanel.InitParameterAndUpUI(lastSelTmnBuf);
                        eqtCfgFram.Content = callPanel;
                        return;
                    case 0x10:
                        if (audioEncoder == null)
                        {
                            audioEncoder = new AudioEncoder();
                            audioEncoder.GetSystTerminalHandlerMsg += (m, ev) => SelTerminalCallBack(lastSelTmnBuf.EqtType);
                            audioEncoder.tcomp.EqtIdChangedMsg += (m, ev) => EqtIdChangedCallBack((CDetEqtIdPar)m);
                        }
                        audioEncoder.InitParameterAndUpUI(lastSelTmnBuf);
                        eqtCfgFram.Content = audioEncoder;
                        return;
                    case 15:
                        if (firePanel == null)
                        {
                            firePanel = new FirePanel();
                            firePanel.GetSystTerminalHandlerMsg += (m, ev) => SelTerminalCallBack(lastSelTmnBuf.EqtType);
                            firePanel.tcomp.EqtIdChangedMsg += (m, ev) => EqtIdChangedCallBack((CDetEqtIdPar)m);
                        }
                        firePanel.InitParameterAndUpUI(lastSelTmnBuf);
                        eqtCfgFram.Content = firePanel;
                        return;
                    case 0x11:
                        if (netDecoder == null)
                        {
                            netDecoder = new NetDecoder();
                            netDecoder.ttrg.GetSystTerminalHandlerMsg += (m, ev) => SelTerminalCallBack(lastSelTmnBuf.EqtType);
                            netDecoder.tcomp.EqtIdChangedMsg += (m, ev) => EqtIdChangedCallBack((CDetEqtIdPar)m);
                            // NetDecoder has an extra call-id request. It opens the picker with
                            // the sender passed in, and sends the chosen collection to
                            // GetCallIdCallBack.
                            netDecoder.GetCallIdHandlerMsg += (m, ev) =>
                            {
                                SystemTerminalList list = new SystemTerminalList(terminalStList, m, true);
                                list.userSelectedTerminalInfoMsg += (evn, msg) => netDecoder.GetCallIdCallBack((ObservableCollection<CTerminalInfo>)evn);
                                list.ShowDialog();
                            };
                        }
                        netDecoder.InitTerminalDecodrUI(lastSelTmnBuf, terminalStList);
                        eqtCfgFram.Content = netDecoder;
                        // This break ends the method, just as the return statements of the other
                        // cases do.
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the terminal picker as a modal dialog. ShowDialog blocks until it closes, and any
        /// selection made meanwhile reaches GetUserSpecifyTerminal with the eqtType captured from
        /// the caller.
        /// </summary>
        private void SelTerminalCallBack(int eqtType)
        {
            SystemTerminalList list = new SystemTerminalList(terminalStList, null, true);
            list.userSelectedTerminalInfoMsg += (evn, msg) => GetUserSpecifyTerminal((ObservableCollection<CTerminalInfo>)evn, eqtType);
            list.ShowDialog();
            list.userSelectedTerminalInfoMsg -= (evn, msg) => GetUserSpecifyTerminal((ObservableCollection<CTerminalInfo>)evn, eqtType);
        }

        /// <summary>
        /// Sets alreadyBeingFlag when any listed terminal already has the requested EqtNum,
        /// stopping at the first match. It never sets the flag to false, so the raiser sees false
        /// only if it was false before the call.
        /// </summary>
        private void EqtIdChangedCallBack(CDetEqtIdPar idPar)
        {
            foreach (CTerminalInfo item in terminalStList)
            {
                if (item.EqtNum == idPar.eqt_id)
                {
                    idPar.alreadyBeingFlag = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Hands the picked terminals to the page for eqtType, using the same ttrg-or-page split as
        /// the subscriptions; types without a case are ignored.
        /// </summary>
        private void GetUserSpecifyTerminal(ObservableCollection<CTerminalInfo> terminal, int eqtType)
        {
            switch (eqtType)
            {
                case 11:
                    ampCfg.ttrg.GetSpecifyTerminalCallback(terminal);
                    return;

                case 12:
                    smallCfg.ttrg.GetSpecifyTerminalCallback(terminal);
                    return;

                case 13:
                    hangingCfg.ttrg.GetSpecifyTerminalCallback(terminal);
                    return;

                case 9:
                    internetCfg.GetSpecifyTerminalCallback(terminal);
                    return;

                case 10:
                    pagingMic.GetSpecifyTerminalCallback(terminal);
                    return;

                case 14:
                    callPanel.GetSpecifyTerminalCallback(terminal);
                    return;

                case 0x10:
                    audioEncoder.GetSpecifyTerminalCallback(terminal);
                    return;

                case 15:
                    firePanel.GetSpecifyTerminalCallback(terminal);
                    return;

                case 0x11:
                    netDecoder.ttrg.GetSpecifyTerminalCallback(terminal);
                    return;
            }
        }

        /// <summary>
        /// Id 1 is the terminal list view, which gets the selection handler, and id 2 is the frame
        /// that hosts the configuration pages.
        /// </summary>
        [DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    lstViewTerminalList = (ListView) target;
                    lstViewTerminalList.SelectionChanged += new SelectionChangedEventHandler(this.lstViewTerminalList_SelectionChanged);
                    return;

                case 2:
                    eqtCfgFram = (Frame) target;
                    return;
            }
            _contentLoaded = true;
        }
    }
}
