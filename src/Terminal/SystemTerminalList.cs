/*
 * Shows a window in which the user picks terminals, and optionally whole terminal groups, and
 * hands the picks back through the userSelectedTerminalInfoMsg event. A constructor filters the
 * caller's terminal collection into the main list, collapses the group and zone columns, and
 * restores the list's selection mode from the operation config file. Choosing a decoder whose
 * extended type is 1 opens an eight-checkbox panel that edits that terminal's zone byte in memory.
 * Choosing such a decoder inside a group opens a second panel, and there each zone change is also
 * written to XML through SavetoXML. Apply gathers the selected terminals, turns the members of
 * every selected group into new CTerminalInfo objects, raises the event and closes the window.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using SelmeTro.TerminalConfig;
using SelmeTro.TermianlEqtInfo;



namespace SelmeTro.Terminal
{
    public partial class SystemTerminalList : Window
    {
        /// <summary>
        /// Set once by each constructor. When false, the group list and group member columns stay
        /// collapsed and Apply ignores group selections.
        /// </summary>
        private bool displayGroupFlag;
        /// <summary>
        /// Group names in the same order as CommFunction.terminalGroup, so a list box index is also
        /// an index into that collection. SelectionChanged and SavetoXML both depend on this.
        /// </summary>
        private ObservableCollection<string> systemGroupNameList;

        /// <summary>
        /// Width of the terminal zone panel column as defined in XAML, saved before the column is
        /// collapsed so it can be restored when a zone-capable decoder is selected.
        /// </summary>
        public GridLength EightZoneSelWidthDisplay;
        /// <summary>
        /// Width of the group member zone panel column (gridDisplayCtl column 4), saved for the
        /// same reason as EightZoneSelWidthDisplay.
        /// </summary>
        public GridLength gEightZoneSelWidthDisplay;
        /// <summary>
        /// Decoder whose zone checkboxes are showing in the terminal panel. The checkbox handlers
        /// change its SelZone directly, and because the list shows the caller's own objects, the
        /// change stays on that object.
        /// </summary>
        private CTerminalInfo curDecodrEqt;
        /// <summary>
        /// Group member whose zone checkboxes are showing in the group panel. Its ZoneSelStatuse is
        /// edited in place and then saved by SavetoXML.
        /// </summary>
        private CGrpEqtInfo curgDecodrEqt;
        /// <summary>
        /// Last zone value known for curgDecodrEqt. SavetoXML writes to XML only when
        /// ZoneSelStatuse differs from it.
        /// </summary>
        private byte selZoneBak;
        /// <summary>
        /// Index of the group whose members are showing, used by SavetoXML when the group list
        /// allows several selections. It stays -1 until a group has been shown.
        /// </summary>
        private int displayedGroupIndex = -1;


        /// <summary>
        /// When group display is off, collapses the group list and member columns to zero width.
        /// When it is on, fills the name list from CommFunction.terminalGroup. Either way it
        /// collapses both zone panels so they appear only after a suitable decoder is selected.
        /// </summary>
        private void SystemGroupDisplay()
        {
            if (!displayGroupFlag)
            {
                gridDisplayCtl.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);
                gridDisplayCtl.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Pixel);
            }
            else
            {
                // With a null group collection the list box is left without a source, so the group
                // column shows empty.
                if (CommFunction.terminalGroup != null)
                {
                    if (this.systemGroupNameList == null)
                    {
                        this.systemGroupNameList = new ObservableCollection<string>();
                    }
                    // Names are appended without clearing. Each constructor calls this only once,
                    // so the list matches terminalGroup one to one.
                    foreach (var gitem in CommFunction.terminalGroup)
                    {
                        systemGroupNameList.Add(gitem.GroupName);
                    }
                    this.listboxSysGroup.ItemsSource = this.systemGroupNameList;
                }
                
            }
            // Both zone panels start hidden whatever the flag is, so the other constructors need
            // not hide them.
            gridDisplayCtl.ColumnDefinitions[4].Width = new GridLength(0, GridUnitType.Pixel);
            EightZoneDisplayCtl.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
        }



        public eTerminalSelectMode selectionMode { get; set; }

        public event EventHandler userSelectedTerminalInfoMsg;

        /// <summary>
        /// Full constructor. parameter must be a CIntercomDestEqtPar or null; a null value passes
        /// the cast, while any other type throws InvalidCastException. systemGrpFlag controls
        /// whether groups can be shown and picked.
        /// </summary>
        public SystemTerminalList(ObservableCollection<CTerminalInfo> terinfo, object parameter,bool systemGrpFlag)
        {
            CIntercomDestEqtPar tmpeqtpar = (CIntercomDestEqtPar)parameter;
            InitializeComponent();
            // The XAML widths are read before they are set to zero, because this is the only place
            // where their original values are kept.
            EightZoneSelWidthDisplay = EightZoneDisplayCtl.ColumnDefinitions[1].Width;
            EightZoneDisplayCtl.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
            gEightZoneSelWidthDisplay = gridDisplayCtl.ColumnDefinitions[4].Width;
            gridDisplayCtl.ColumnDefinitions[4].Width = new GridLength(0, GridUnitType.Pixel);

            // The window height always fits the work area minus 100. The width is reduced only on
            // work areas 800 pixels wide or narrower.
            selTerminalWnd.Height = SystemParameters.WorkArea.Height - 100;
            if (SystemParameters.WorkArea.Width <= 800)
            {
                selTerminalWnd.Width = SystemParameters.WorkArea.Width - 100;
            }



            displayGroupFlag = systemGrpFlag;
            SystemGroupDisplay();

            // Choosing the list contents: with the filter on, the destination type and callIdCall
            // pick a narrow set. With eqtMangerFlag set, every terminal is shown. Otherwise,
            // including when parameter is null, the broad default set is used.
            if (tmpeqtpar != null && tmpeqtpar.enableFilter)
            {
                if (tmpeqtpar.eqt_type == STATUS.TERMIANL_GB_LC)
                {
                    // If the destination is a GB local terminal, only SIP local terminals are
                    // offered. Each query filters terinfo lazily and yields the same CTerminalInfo
                    // objects, not copies.
                    var intercomQuery = from r in terinfo
                                        where r.EqtType == STATUS.TERMIANL_SIP_LC
                                        select r;
                    this.lstViewTerminalList.ItemsSource = intercomQuery;
                }
                else if (tmpeqtpar != null && tmpeqtpar.enableFilter && tmpeqtpar.callIdCall == 1)
                {
                    // callIdCall equal to 1 adds signalling decoders to the GB and SIP local
                    // terminals.
                    var intercomMonitorQuery = from r in terinfo
                                               where r.EqtType == STATUS.TERMIANL_GB_LC || r.EqtType == STATUS.TERMIANL_SIP_LC ||
                                               (r.EqtType == STATUS.TERMIANL_DECODER && r.EqtExType == STATUS.TERMIANL_DECODER_SIGN)
                                               select r;
                    this.lstViewTerminalList.ItemsSource = intercomMonitorQuery;
                }
                else
                {
                    var terminalQuery = from r in terinfo
                                        where r.EqtType == STATUS.TERMIANL_GB_LC || r.EqtType == STATUS.TERMIANL_SIP_LC || r.EqtType == STATUS.TERMIANL_SIP_PC
                                        select r;
                    this.lstViewTerminalList.ItemsSource = terminalQuery;
                }

            }
            else if (tmpeqtpar != null && tmpeqtpar.eqtMangerFlag)
            {
                this.lstViewTerminalList.ItemsSource = terinfo;
            }
            else
            {
                // The default set covers GB and SIP local terminals, SIP PC and MC terminals, EIA
                // close and 8-zone terminals, and decoders or SMA devices whose MonitrolCfg is 0.
                // decoderCfg and smaCfg are read only after the type test succeeds, because &&
                // stops at a false test.
                var terQuery = from r in terinfo
                               where (r.EqtType == STATUS.TERMIANL_GB_LC
                               || r.EqtType == STATUS.TERMIANL_SIP_LC
                               || r.EqtType == STATUS.TERMIANL_SIP_PC || r.EqtType== STATUS.TERMIANL_SIP_MC
                              || (r.EqtType == STATUS.TERMIANL_DECODER && r.decoderCfg.MonitrolCfg == 0) ||
                              (r.EqtType == STATUS.TERMIANL_SMA && r.smaCfg.MonitrolCfg == 0) ||
                              (r.EqtType == STATUS.TERMIANL_EIA_CLOSE) ||
                               (r.EqtType == STATUS.TERMIANL_8ZONE))
                               select r;
                this.lstViewTerminalList.ItemsSource = terQuery;
            }

            // If the config file is missing, the node is added and Extended (keyboard and mouse
            // multi-select) becomes the default. Otherwise the stored text chooses the mode.
            if (!XmlOperation.FileDetAndCreate(XmlOperation.operationCfgpath))
            {
                XmlOperation.AddTerminalSelWindOperCfgNode();
                selectionMode = eTerminalSelectMode.KEY_MOUSE_MUL;
                pmenuSingleSelModeCtl.IsChecked = false;
                pmentMouseMulSelCtl.IsChecked = false;
                pmentKeyboardMulSelCtl.IsChecked = true;
                lstViewTerminalList.SelectionMode = SelectionMode.Extended;
            }
            else
            {
                string str = string.Empty;
                XmlOperation.GetTerminalSelWindOperCfgNode(XmlOperation.terminalWindSelModeStr, ref str);
                // The stored strings are SelectionMode.ToString() values written by the SelMode
                // methods. Any other text, including an empty one, falls back to single selection.
                if (str == "Extended")
                {
                    // false stops the value that was just read from being written back.
                    this.SelModeKeyAndMouseMulSel(false);
                }
                else if (str == "Multiple")
                {
                    this.SelModeMouseMulSel(false);
                }
                else
                {
                    this.SelModeMouseSingleSel(false);
                }
            }
        }


       

        /// <summary>
        /// Variant with no destination parameter. The list always shows the decoder, SMA, EIA close
        /// and 8-zone set, and the selection mode then comes from the config file.
        /// </summary>
        public SystemTerminalList(ObservableCollection<CTerminalInfo> terinfo, bool systemGrpFlag)
        {
            InitializeComponent();

            displayGroupFlag = systemGrpFlag;
            SystemGroupDisplay();
            /*全双工组网只有解码器配置为0和全双工终端出现在前端*/
            var mtqQuery = from r in terinfo
                           where
                              (r.EqtType == STATUS.TERMIANL_DECODER && r.decoderCfg.MonitrolCfg == 0) ||
                              (r.EqtType == STATUS.TERMIANL_SMA && r.smaCfg.MonitrolCfg == 0) ||
                              (r.EqtType == STATUS.TERMIANL_EIA_CLOSE) ||
                              (r.EqtType == STATUS.TERMIANL_8ZONE)
                           select r;
            this.lstViewTerminalList.ItemsSource = mtqQuery;
            // This Single setting is replaced by the config block below, which always sets a mode.
            lstViewTerminalList.SelectionMode = SelectionMode.Single;
            pmentMouseMulSelCtl.IsEnabled = true;
            pmentKeyboardMulSelCtl.IsEnabled = true;
            pmenuSelAllCtl.IsEnabled = true;

            if (!XmlOperation.FileDetAndCreate(XmlOperation.operationCfgpath))
            {
                XmlOperation.AddTerminalSelWindOperCfgNode();
                selectionMode = eTerminalSelectMode.KEY_MOUSE_MUL;
                pmenuSingleSelModeCtl.IsChecked = false;
                pmentMouseMulSelCtl.IsChecked = false;
                pmentKeyboardMulSelCtl.IsChecked = true;
                lstViewTerminalList.SelectionMode = SelectionMode.Extended;
            }
            else
            {
                string str = string.Empty;
                XmlOperation.GetTerminalSelWindOperCfgNode(XmlOperation.terminalWindSelModeStr, ref str);
                if (str == "Extended")
                {
                    this.SelModeKeyAndMouseMulSel(false);
                }
                else if (str == "Multiple")
                {
                    this.SelModeMouseMulSel(false);
                }
                else
                {
                    this.SelModeMouseSingleSel(false);
                }
            }
        }

        /// <summary>
        /// Variant that shows every terminal in terinfo unfiltered, with group display turned off.
        /// </summary>
        public SystemTerminalList(ObservableCollection<CTerminalInfo> terinfo)
        {
            InitializeComponent();


            displayGroupFlag = false;
            SystemGroupDisplay();

            this.lstViewTerminalList.ItemsSource = terinfo;
            lstViewTerminalList.SelectionMode = SelectionMode.Single;
            pmentMouseMulSelCtl.IsEnabled = true;
            pmentKeyboardMulSelCtl.IsEnabled = true;
            pmenuSelAllCtl.IsEnabled = true;

            if (!XmlOperation.FileDetAndCreate(XmlOperation.operationCfgpath))
            {
                XmlOperation.AddTerminalSelWindOperCfgNode();
                selectionMode = eTerminalSelectMode.KEY_MOUSE_MUL;
                pmenuSingleSelModeCtl.IsChecked = false;
                pmentMouseMulSelCtl.IsChecked = false;
                pmentKeyboardMulSelCtl.IsChecked = true;
                lstViewTerminalList.SelectionMode = SelectionMode.Extended;
            }
            else
            {
                string str = string.Empty;
                XmlOperation.GetTerminalSelWindOperCfgNode(XmlOperation.terminalWindSelModeStr, ref str);
                if (str == "Extended")
                {
                    this.SelModeKeyAndMouseMulSel(false);
                }
                else if (str == "Multiple")
                {
                    this.SelModeMouseMulSel(false);
                }
                else
                {
                    this.SelModeMouseSingleSel(false);
                }
            }
        }
        /// <summary>
        /// Switches the terminal list to single selection and keeps the three menu checkmarks
        /// mutually exclusive. saveflag persists the mode, so a menu choice survives to the next
        /// time the window opens.
        /// </summary>
        private void SelModeMouseSingleSel(bool saveflag)
        {
            selectionMode = eTerminalSelectMode.SINGLE_SEL;
            pmenuSingleSelModeCtl.IsChecked = true;
            pmentMouseMulSelCtl.IsChecked = false;
            pmentKeyboardMulSelCtl.IsChecked = false;
            lstViewTerminalList.SelectionMode = SelectionMode.Single;
            if (saveflag)
            {
                // The saved text is the enum name "Single". The constructors read back any string
                // other than "Extended" or "Multiple" as single mode.
                XmlOperation.MdfTerminalSelWindOperCfgNode(XmlOperation.terminalWindSelModeStr, lstViewTerminalList.SelectionMode.ToString());
            }
        }
        private void pmenuSingleSelModeCtl_Click(object sender, RoutedEventArgs e)
        {

            // Picking the mode that is already active returns at once, so the config file is not
            // written again.
            if (selectionMode == eTerminalSelectMode.SINGLE_SEL)
            {
                return;
            }
            SelModeMouseSingleSel(true);
        }
        /// <summary>
        /// Same pattern as SelModeMouseSingleSel, for SelectionMode.Multiple, where each click
        /// toggles an item. Saved as "Multiple".
        /// </summary>
        private void SelModeMouseMulSel(bool saveflag)
        {
            selectionMode = eTerminalSelectMode.MOUSE_MUL_SEL;
            pmenuSingleSelModeCtl.IsChecked = false;
            pmentMouseMulSelCtl.IsChecked = true;
            pmentKeyboardMulSelCtl.IsChecked = false;
            lstViewTerminalList.SelectionMode = SelectionMode.Multiple;
            if (saveflag)
            {
                XmlOperation.MdfTerminalSelWindOperCfgNode(XmlOperation.terminalWindSelModeStr, lstViewTerminalList.SelectionMode.ToString());
            }
        }
        private void pmentMouseMulSelCtl_Click(object sender, RoutedEventArgs e)
        {
            if (selectionMode == eTerminalSelectMode.MOUSE_MUL_SEL)
            {
                return;
            }
            SelModeMouseMulSel(true);
        }
        /// <summary>
        /// Same pattern for SelectionMode.Extended, where Ctrl and Shift extend the selection.
        /// Saved as "Extended", which is also the default when no config file exists.
        /// </summary>
        private void SelModeKeyAndMouseMulSel(bool saveflag)
        {
            selectionMode = eTerminalSelectMode.KEY_MOUSE_MUL;
            pmenuSingleSelModeCtl.IsChecked = false;
            pmentMouseMulSelCtl.IsChecked = false;
            pmentKeyboardMulSelCtl.IsChecked = true;
            lstViewTerminalList.SelectionMode = SelectionMode.Extended;
            if (saveflag)
            {
                XmlOperation.MdfTerminalSelWindOperCfgNode(XmlOperation.terminalWindSelModeStr, lstViewTerminalList.SelectionMode.ToString());
            }
        }
        private void pmentKeyboardMulSelCtl_Click(object sender, RoutedEventArgs e)
        {
            if (selectionMode == eTerminalSelectMode.KEY_MOUSE_MUL)
            {
                return;
            }
            SelModeKeyAndMouseMulSel(true);
        }

        /// <summary>
        /// Apply. Terminals selected in the main list are passed as they are. Each selected group
        /// name adds new CTerminalInfo objects built from that group's members. The list is sent as
        /// the event sender, and the window closes even when nothing was selected.
        /// </summary>
        private void btnAppSelCtl_Click(object sender, RoutedEventArgs e)
        {
            if (lstViewTerminalList.SelectedItems.Count > 0 || listboxSysGroup.SelectedItems.Count>0)
            {
                ObservableCollection<CTerminalInfo> ter_list = new ObservableCollection<CTerminalInfo>();

                foreach (CTerminalInfo item in lstViewTerminalList.SelectedItems)
                {
                    ter_list.Add(item);
                }

                // Group picks count only when group display is on. The list box selection is still
                // tested above, but with the flag off it is never filled.
                if (this.displayGroupFlag)
                {
                    foreach (string item in listboxSysGroup.SelectedItems)
                    {
                        // Every group whose name matches adds its members. Nothing is
                        // de-duplicated, so a terminal that is both selected directly and part of
                        // a selected group appears twice.
                        for (int i = 0; i < CommFunction.terminalGroup.Count; i++)
                        {
                            if (CommFunction.terminalGroup[i].GroupName == item)
                            {
                                foreach (CGrpEqtInfo item2 in CommFunction.terminalGroup[i].GrpTerminalInfo)
                                {
                                    // Only address, port, name, ID, type and zone byte are copied.
                                    // For example, a member with ZoneSelStatuse 0x05 yields
                                    // SelZone 0x05.
                                    CTerminalInfo cter = new CTerminalInfo();
                                    cter.EqtIpAdr = item2.tIP;
                                    cter.EqtPort = (UInt16)item2.tPort;
                                    cter.EqtName = item2.tName;
                                    cter.EqtNum = item2.tID;
                                    cter.EqtType = item2.tType;
                                    cter.SelZone = item2.ZoneSelStatuse;
                                    ter_list.Add(cter);
                                }
                            }
                        }
                    }
                }

                if (userSelectedTerminalInfoMsg != null)
                {
                    // The sender argument carries the result list, not the window. Handlers must
                    // cast it to ObservableCollection<CTerminalInfo>.
                    userSelectedTerminalInfoMsg(ter_list, e);
                }
            }

            this.Close();
        }

        private void btnCancelCtl_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// SelectAll on a ListBox in Single mode throws InvalidOperationException. In that mode the
        /// user is first asked whether to switch to Extended.
        /// </summary>
        private void pmenuSelAllCtl_Click(object sender, RoutedEventArgs e)
        {
            if (lstViewTerminalList.SelectionMode != SelectionMode.Single)
            {
                lstViewTerminalList.SelectAll();
            }
            else
            {
                // Only Yes switches the mode, saves it and selects all. No and Cancel leave the
                // list unchanged.
                if (MessageBox.Show(this.FindResource("terminal_selallpormp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    selectionMode = eTerminalSelectMode.KEY_MOUSE_MUL;
                    pmenuSingleSelModeCtl.IsChecked = false;
                    pmentMouseMulSelCtl.IsChecked = false;
                    pmentKeyboardMulSelCtl.IsChecked = true;
                    lstViewTerminalList.SelectionMode = SelectionMode.Extended;
                    XmlOperation.MdfTerminalSelWindOperCfgNode(XmlOperation.terminalWindSelModeStr, lstViewTerminalList.SelectionMode.ToString());
                    lstViewTerminalList.SelectAll();
                }
            }
        }


        /// <summary>
        /// Select-all for the group list, asking before leaving Single mode. Here the switch goes
        /// to Multiple and, unlike the terminal list, is not saved to the config file.
        /// </summary>
        private void pmenuGrpSelAllCtl_Click(object sender, RoutedEventArgs e)
        {
            bool enables = false;
            if (listboxSysGroup.SelectionMode != SelectionMode.Single)
            {
                enables = true;
            }
            else
            {
                if (MessageBox.Show(this.TryFindResource("seleqt_errp") as string, this.TryFindResource("pangel_TIPS") as string, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                {
                    enables = true;
                    listboxSysGroup.SelectionMode = SelectionMode.Multiple;
                    pmenuGrpSingleSelModeCtl.IsChecked = false;
                    pmentGrpMouseMulSelCtl.IsChecked = true;
                    pmentGrpKeyboardMulSelCtl.IsChecked = false;
                }
            }
            if (enables)
            {
                listboxSysGroup.SelectAll();
            }
        }

        /// <summary>
        /// Clearing the selection lets the group list start single mode with no leftover picks. The
        /// member list keeps showing the last displayed group.
        /// </summary>
        private void pmenuGrpSingleSelModeCtl_Click(object sender, RoutedEventArgs e)
        {
            listboxSysGroup.SelectionMode = SelectionMode.Single;
            listboxSysGroup.SelectedIndex = -1;
            pmenuGrpSingleSelModeCtl.IsChecked = true;
            pmentGrpMouseMulSelCtl.IsChecked = false;
            pmentGrpKeyboardMulSelCtl.IsChecked = false;
        }

        private void pmentGrpMouseMulSelCtl_Click(object sender, RoutedEventArgs e)
        {
            listboxSysGroup.SelectionMode = SelectionMode.Multiple;
            pmenuGrpSingleSelModeCtl.IsChecked = false;
            pmentGrpMouseMulSelCtl.IsChecked = true;
            pmentGrpKeyboardMulSelCtl.IsChecked = false;
        }

        private void pmentGrpKeyboardMulSelCtl_Click(object sender, RoutedEventArgs e)
        {
            listboxSysGroup.SelectionMode = SelectionMode.Extended;
            pmenuGrpSingleSelModeCtl.IsChecked = false;
            pmentGrpMouseMulSelCtl.IsChecked = false;
            pmentGrpKeyboardMulSelCtl.IsChecked = true;
        }

        /// <summary>
        /// Shows the members of the group just selected. Deselecting everything (SelectedIndex -1)
        /// leaves the member list and displayedGroupIndex as they were.
        /// </summary>
        private void listboxSysGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listboxSysGroup.SelectedIndex != -1)
            {
                if (listboxSysGroup.SelectionMode == SelectionMode.Single)
                {
                    // In single mode the list box index equals the terminalGroup index, because
                    // the name list was built in the same order.
                    displayedGroupIndex = listboxSysGroup.SelectedIndex;
                    this.lstViewGrouIncludeTerminalList.ItemsSource = CommFunction.terminalGroup[listboxSysGroup.SelectedIndex].GrpTerminalInfo;
                }
                else
                {
                    // In the multi-select modes, the most recently added selected item decides
                    // which group is displayed. Its index is recorded for SavetoXML, which cannot
                    // rely on SelectedIndex here.
                    displayedGroupIndex = listboxSysGroup.Items.IndexOf(listboxSysGroup.SelectedItems[listboxSysGroup.SelectedItems.Count - 1]);
                    this.lstViewGrouIncludeTerminalList.ItemsSource = CommFunction.terminalGroup[displayedGroupIndex].GrpTerminalInfo;
                }
            }
        }
        /// <summary>
        /// Opens the zone panel for a decoder whose extended type is 1 and hides it for any other
        /// terminal. With Multiple or Extended modes, SelectedValue follows the first selected
        /// item.
        /// </summary>
        private void lstViewTerminalList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null value, as after pmentReflash clears the selection, changes nothing, so the
            // panel keeps its current state.
            if (this.lstViewTerminalList.SelectedValue != null)
            {
                CTerminalInfo dqter = this.lstViewTerminalList.SelectedValue as CTerminalInfo;
                if (dqter.EqtType == STATUS.TERMIANL_DECODER && dqter.EqtExType == 1)
                {
                    curDecodrEqt = dqter;
                    // The checkboxes are set from the decoder's byte before the all-zones box is
                    // updated and the panel is shown, so the panel never shows the previous
                    // decoder's zones.
                    UpSpecifyDecoderSelZone();
                    AllSellCtl();
                    gExZoneSelCtl.Header = curDecodrEqt.EqtName;
                    EightZoneDisplayCtl.ColumnDefinitions[1].Width = EightZoneSelWidthDisplay;
                }
                else
                {
                    EightZoneDisplayCtl.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
                }
            }
        }

        /// <summary>
        /// The all-zones box is ticked only when all eight bits are set. For example, 0xFF ticks
        /// it, and 0x7F (zone 8 cleared) unticks it.
        /// </summary>
        private void AllSellCtl()
        {
            if (curDecodrEqt.SelZone == 0xFF)
            {
                this.chSelAllZone.IsChecked = true;
            }
            else
            {
                this.chSelAllZone.IsChecked = false;
            }
        }

        /// <summary>
        /// Zone N maps to bit N-1 of SelZone. For example, 0x05 ticks zones 1 and 3 and leaves the
        /// other six unticked.
        /// </summary>
        private void UpSpecifyDecoderSelZone()
        {
            chSelZone01.IsChecked = ((curDecodrEqt.SelZone & 0x01) > 0) ? true : false;
            chSelZone02.IsChecked = ((curDecodrEqt.SelZone & 0x02) > 0) ? true : false;
            chSelZone03.IsChecked = ((curDecodrEqt.SelZone & 0x04) > 0) ? true : false;
            chSelZone04.IsChecked = ((curDecodrEqt.SelZone & 0x08) > 0) ? true : false;
            chSelZone05.IsChecked = ((curDecodrEqt.SelZone & 0x10) > 0) ? true : false;
            chSelZone06.IsChecked = ((curDecodrEqt.SelZone & 0x20) > 0) ? true : false;
            chSelZone07.IsChecked = ((curDecodrEqt.SelZone & 0x40) > 0) ? true : false;
            chSelZone08.IsChecked = ((curDecodrEqt.SelZone & 0x80) > 0) ? true : false;
        }

        /// <summary>
        /// Sets or clears all eight bits at once. Setting IsChecked in code does not raise Click,
        /// so the per-zone handlers do not run again. If the byte already has the target value,
        /// nothing is touched.
        /// </summary>
        private void chSelAllZone_Click(object sender, RoutedEventArgs e)
        {
            if (chSelAllZone.IsChecked == true)
            {
                if (curDecodrEqt.SelZone != 0xFF)
                {
                    curDecodrEqt.SelZone = 0xFF;

                    chSelZone01.IsChecked = true;
                    chSelZone02.IsChecked = true;
                    chSelZone03.IsChecked = true;
                    chSelZone04.IsChecked = true;
                    chSelZone05.IsChecked = true;
                    chSelZone06.IsChecked = true;
                    chSelZone07.IsChecked = true;
                    chSelZone08.IsChecked = true;
                }
            }
            else
            {
                if (curDecodrEqt.SelZone != 0)
                {
                    curDecodrEqt.SelZone = 0;

                    chSelZone01.IsChecked = false;
                    chSelZone02.IsChecked = false;
                    chSelZone03.IsChecked = false;
                    chSelZone04.IsChecked = false;
                    chSelZone05.IsChecked = false;
                    chSelZone06.IsChecked = false;
                    chSelZone07.IsChecked = false;
                    chSelZone08.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Each per-zone handler ORs in its bit when ticked and ANDs with the inverted mask when
        /// unticked, then resyncs the all-zones box. For example, 0x05 with zone 1 unticked gives
        /// 0x05 &amp; 0xFE = 0x04.
        /// </summary>
        private void chSelZone01_Click(object sender, RoutedEventArgs e)
        {
            if (chSelZone01.IsChecked == true)
            {
                curDecodrEqt.SelZone |= 1;
            }
            else
            {
                curDecodrEqt.SelZone &= 0xFE;
            }
            AllSellCtl();
        }

        private void chSelZone02_Click(object sender, RoutedEventArgs e)
        {
            if (chSelZone02.IsChecked == true)
            {
                curDecodrEqt.SelZone |= 0x02;
            }
            else
            {
                curDecodrEqt.SelZone &= 0xFD;
            }
            AllSellCtl();
        }

        private void chSelZone03_Click(object sender, RoutedEventArgs e)
        {
            if (chSelZone03.IsChecked == true)
            {
                curDecodrEqt.SelZone |= 0x04;
            }
            else
            {
                curDecodrEqt.SelZone &= 0xFB;
            }
            AllSellCtl();
        }

        private void chSelZone04_Click(object sender, RoutedEventArgs e)
        {
            if (chSelZone04.IsChecked == true)
            {
                curDecodrEqt.SelZone |= 0x08;
            }
            else
            {
                curDecodrEqt.SelZone &= 0xF7;
            }
            AllSellCtl();
        }

        private void chSelZone05_Click(object sender, RoutedEventArgs e)
        {
            if (chSelZone05.IsChecked == true)
            {
                curDecodrEqt.SelZone |= 0x10;
            }
            else
            {
                curDecodrEqt.SelZone &= 0xEF;
            }
            AllSellCtl();
        }

        private void chSelZone06_Click(object sender, RoutedEventArgs e)
        {
            if (chSelZone06.IsChecked == true)
            {
                curDecodrEqt.SelZone |= 0x20;
            }
            else
            {
                curDecodrEqt.SelZone &= 0xDF;
            }
            AllSellCtl();
        }

        private void chSelZone07_Click(object sender, RoutedEventArgs e)
        {
            if (chSelZone07.IsChecked == true)
            {
                curDecodrEqt.SelZone |= 0x40;
            }
            else
            {
                curDecodrEqt.SelZone &= 0xBF;
            }
            AllSellCtl();
        }

        private void chSelZone08_Click(object sender, RoutedEventArgs e)
        {
            if (chSelZone08.IsChecked == true)
            {
                curDecodrEqt.SelZone |= 0x80;
            }
            else
            {
                curDecodrEqt.SelZone &= 0x7F;
            }
            AllSellCtl();
        }

        /// <summary>
        /// Saves curgDecodrEqt's zone byte to the group's XML node, but only if it differs from
        /// selZoneBak. The group position comes from SelectedIndex in single mode and from
        /// displayedGroupIndex otherwise, and the member position comes from the member list.
        /// </summary>
        private void SavetoXML()
        {
            if (selZoneBak != curgDecodrEqt.ZoneSelStatuse)
            {
                // The backup is updated before the position check, so a change that returns early
                // is not retried with the same value.
                selZoneBak = curgDecodrEqt.ZoneSelStatuse;
                CSelParentOrSubNode node = new CSelParentOrSubNode();
                if (listboxSysGroup.SelectionMode == SelectionMode.Single)
                {
                    node.pPos = listboxSysGroup.SelectedIndex;
                }
                else
                {
                    node.pPos = displayedGroupIndex;
                }
                node.subFlag = true;
                node.subPos = lstViewGrouIncludeTerminalList.SelectedIndex;
                // With no group or no member selected, no write is made.
                if (node.pPos < 0 || node.subPos < 0)
                {
                    return;
                }
                // The value written is read back from CommFunction.terminalGroup at the resolved
                // positions. That is the same object as curgDecodrEqt only while the member list
                // still shows that group.
                XmlOperation.ModifyAttribute(node, CommFunction.terminalGroup[node.pPos].GrpTerminalInfo[node.subPos].ZoneSelStatuse.ToString(),
                                          6);
            }
        }

        /// <summary>
        /// Resyncs the group all-zones box as AllSellCtl does, then calls SavetoXML, which skips
        /// the write if the byte has not changed since selZoneBak.
        /// </summary>
        private void gAllSellCtl()
        {
            if (curgDecodrEqt.ZoneSelStatuse == 0xFF)
            {
                this.chgSelAllZone.IsChecked = true;
            }
            else
            {
                this.chgSelAllZone.IsChecked = false;

            }
            SavetoXML();
        }


        /// <summary>
        /// Same bit-to-checkbox mapping as UpSpecifyDecoderSelZone, applied to the group member's
        /// ZoneSelStatuse.
        /// </summary>
        private void gUpSpecifyDecoderSelZone()
        {
            chgSelZone01.IsChecked = ((curgDecodrEqt.ZoneSelStatuse & 0x01) > 0) ? true : false;
            chgSelZone02.IsChecked = ((curgDecodrEqt.ZoneSelStatuse & 0x02) > 0) ? true : false;
            chgSelZone03.IsChecked = ((curgDecodrEqt.ZoneSelStatuse & 0x04) > 0) ? true : false;
            chgSelZone04.IsChecked = ((curgDecodrEqt.ZoneSelStatuse & 0x08) > 0) ? true : false;
            chgSelZone05.IsChecked = ((curgDecodrEqt.ZoneSelStatuse & 0x10) > 0) ? true : false;
            chgSelZone06.IsChecked = ((curgDecodrEqt.ZoneSelStatuse & 0x20) > 0) ? true : false;
            chgSelZone07.IsChecked = ((curgDecodrEqt.ZoneSelStatuse & 0x40) > 0) ? true : false;
            chgSelZone08.IsChecked = ((curgDecodrEqt.ZoneSelStatuse & 0x80) > 0) ? true : false;
        }

        /// <summary>
        /// Group version of chSelAllZone_Click. In addition, it saves to XML each time the byte
        /// actually changes.
        /// </summary>
        private void chgSelAllZone_Click(object sender, RoutedEventArgs e)
        {
            if (chgSelAllZone.IsChecked == true)
            {
                if (curgDecodrEqt.ZoneSelStatuse != 0xFF)
                {
                    curgDecodrEqt.ZoneSelStatuse = 0xFF;
                    chgSelZone01.IsChecked = true;
                    chgSelZone02.IsChecked = true;
                    chgSelZone03.IsChecked = true;
                    chgSelZone04.IsChecked = true;
                    chgSelZone05.IsChecked = true;
                    chgSelZone06.IsChecked = true;
                    chgSelZone07.IsChecked = true;
                    chgSelZone08.IsChecked = true;
                    SavetoXML();
                }
            }
            else
            {
                if (curgDecodrEqt.ZoneSelStatuse != 0)
                {
                    curgDecodrEqt.ZoneSelStatuse = 0;
                    chgSelZone01.IsChecked = false;
                    chgSelZone02.IsChecked = false;
                    chgSelZone03.IsChecked = false;
                    chgSelZone04.IsChecked = false;
                    chgSelZone05.IsChecked = false;
                    chgSelZone06.IsChecked = false;
                    chgSelZone07.IsChecked = false;
                    chgSelZone08.IsChecked = false;
                    SavetoXML();
                }
            }
        }

        /// <summary>
        /// Group per-zone handlers use the same masks as the terminal ones. The save happens inside
        /// gAllSellCtl.
        /// </summary>
        private void chgSelZone01_Click(object sender, RoutedEventArgs e)
        {
            if (chgSelZone01.IsChecked == true)
            {
                curgDecodrEqt.ZoneSelStatuse |= 1;
            }
            else
            {
                curgDecodrEqt.ZoneSelStatuse &= 0xFE;
            }
            gAllSellCtl();
        }

        private void chgSelZone02_Click(object sender, RoutedEventArgs e)
        {
            if (chgSelZone02.IsChecked == true)
            {
                curgDecodrEqt.ZoneSelStatuse |= 0x02;
            }
            else
            {
                curgDecodrEqt.ZoneSelStatuse &= 0xFD;
            }
            gAllSellCtl();
        }

        private void chgSelZone03_Click(object sender, RoutedEventArgs e)
        {
            if (chgSelZone03.IsChecked == true)
            {
                curgDecodrEqt.ZoneSelStatuse |= 0x04;
            }
            else
            {
                curgDecodrEqt.ZoneSelStatuse &= 0xFB;
            }
            gAllSellCtl();
        }

        private void chgSelZone04_Click(object sender, RoutedEventArgs e)
        {
            if (chgSelZone04.IsChecked == true)
            {
                curgDecodrEqt.ZoneSelStatuse |= 0x08;
            }
            else
            {
                curgDecodrEqt.ZoneSelStatuse &= 0xF7;
            }
            gAllSellCtl();
        }

        private void chgSelZone05_Click(object sender, RoutedEventArgs e)
        {
            if (chgSelZone05.IsChecked == true)
            {
                curgDecodrEqt.ZoneSelStatuse |= 0x10;
            }
            else
            {
                curgDecodrEqt.ZoneSelStatuse &= 0xEF;
            }
            gAllSellCtl();
        }

        private void chgSelZone06_Click(object sender, RoutedEventArgs e)
        {
            if (chgSelZone06.IsChecked == true)
            {
                curgDecodrEqt.ZoneSelStatuse |= 0x20;
            }
            else
            {
                curgDecodrEqt.ZoneSelStatuse &= 0xDF;
            }
            gAllSellCtl();
        }

        private void chgSelZone07_Click(object sender, RoutedEventArgs e)
        {
            if (chgSelZone07.IsChecked == true)
            {
                curgDecodrEqt.ZoneSelStatuse |= 0x40;
            }
            else
            {
                curgDecodrEqt.ZoneSelStatuse &= 0xBF;
            }
            gAllSellCtl();
        }

        private void chgSelZone08_Click(object sender, RoutedEventArgs e)
        {
            if (chgSelZone08.IsChecked == true)
            {
                curgDecodrEqt.ZoneSelStatuse |= 0x80;
            }
            else
            {
                curgDecodrEqt.ZoneSelStatuse &= 0x7F;
            }
            gAllSellCtl();
        }

        /// <summary>
        /// Opens the group zone panel for a member decoder with ExtType 1, and hides it for other
        /// members.
        /// </summary>
        private void lstViewGrouIncludeTerminalList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.lstViewGrouIncludeTerminalList.SelectedValue != null)
            {
                CGrpEqtInfo dqter = this.lstViewGrouIncludeTerminalList.SelectedValue as CGrpEqtInfo;
                if (dqter.tType == STATUS.TERMIANL_DECODER && dqter.ExtType == 1 )
                {
                    // selZoneBak is set before gAllSellCtl runs, so its SavetoXML call sees no
                    // change and writing to the file on selection is avoided.
                    selZoneBak = dqter.ZoneSelStatuse;
                    curgDecodrEqt = dqter;
                    gUpSpecifyDecoderSelZone();
                    gAllSellCtl();
                    ggExZoneSelCtl.Header = curgDecodrEqt.tName;
                    gridDisplayCtl.ColumnDefinitions[4].Width = gEightZoneSelWidthDisplay;
                }
                else
                {
                    gridDisplayCtl.ColumnDefinitions[4].Width = new GridLength(0, GridUnitType.Pixel);
                }
            }
        }

        /// <summary>
        /// Clears the main list selection. The SelectionChanged handler ignores the null value, so
        /// the zone panel is not hidden by this.
        /// </summary>
        private void pmentReflash_Click(object sender, RoutedEventArgs e)
        {
            this.lstViewTerminalList.SelectedItem = null;
        }
    }
}
