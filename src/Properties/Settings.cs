//------------------------------------------------------------------------------
// 应用程序设置类，按 Visual Studio 设置设计器生成的形式手工编写（项目中没有 Settings.settings）。
// 所有设置均为 string 类型、应用程序范围（只读），代码中没有任何地方写入或保存设置。
// 默认值说明：
//   - XML 配置文件路径都相对于程序目录（XmlOperation 在前面加上 BaseDirectory），
//     并位于以根节点名 xmlfileroot 命名的文件夹中（FileDetAndCreate 只创建该文件夹）。
//   - 图片路径为相对 Uri（new Uri(path, UriKind.Relative)），即程序集中的 Resource 资源。
//   - 托盘图标接在 Application.StartupPath 之后，是随程序发布的独立文件。
//------------------------------------------------------------------------------

namespace SelmeTro.Properties
{
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Created once by the static initializer when the Settings type is first used, and wrapped
        /// by Synchronized so that property reads from several threads go through one locked
        /// instance; callers using Default all share its loaded values.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Access point for every setting, as in Settings.Default.xmlfileroot; with no setter, the
        /// shared instance cannot be replaced from outside the class.
        /// </summary>
        public static Settings Default
        {
            get
            {
                // Returns the field with no null check or lazy creation, which works because
                // static field initializers have run before any static member of the class is
                // reached.
                return defaultInstance;
            }
        }

        // 语言资源文件（相对程序目录）

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("language\\zh-CN.xaml")]
        public string clanguage
        {
            // There is no setter: application-scoped values are read-only at run time, so a value
            // is changed by editing the applicationSettings section of the program's .config file;
            // with no entry there, the DefaultSettingValue attribute's text is returned.
            get
            {
                // The indexer key must match the property name exactly, or the first read throws
                // SettingsPropertyNotFoundException; the returned object is cast to string, which
                // holds because every property here is declared as string.
                return ((string)(this["clanguage"]));
            }
        }

        /// <summary>
        /// Same form as clanguage, one relative .xaml path per language; a further language needs
        /// its own property and key, because the indexer only knows declared properties.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("language\\en-US.xaml")]
        public string elanguage
        {
            get
            {
                return ((string)(this["elanguage"]));
            }
        }

        // 配置文件：根节点名同时也是程序目录下的配置文件夹名

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SystemCfg")]
        public string xmlfileroot
        {
            // All eight file paths below begin with SystemCfg, the default of this setting;
            // changing only this value in the config file would make FileDetAndCreate create a
            // folder those paths do not point into, so change them together.
            get
            {
                return ((string)(this["xmlfileroot"]));
            }
        }

        /// <summary>
        /// In the default, the doubled backslash is C# escaping for one, giving
        /// SystemCfg\netplayCfg.xml; the element names used inside that file come from strUserTGrp
        /// and strNetPlayTask.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SystemCfg\\netplayCfg.xml")]
        public string netplaycfg
        {
            get
            {
                return ((string)(this["netplaycfg"]));
            }
        }

        /// <summary>
        /// The value is relative with no leading separator; put after BaseDirectory, which ends in
        /// a separator, it yields &lt;BaseDirectory&gt;SystemCfg\OperationCfg.xml, while an
        /// absolute path entered here would be glued onto BaseDirectory and give an unusable path.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SystemCfg\\OperationCfg.xml")]
        public string strOpCfg
        {
            get
            {
                return ((string)(this["strOpCfg"]));
            }
        }

        /// <summary>
        /// Reading a file setting never touches the disk; it only returns the path text, so a
        /// missing or misspelled file shows up only where the file is opened.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SystemCfg\\timingTaskCfg.xml")]
        public string timgPath
        {
            get
            {
                return ((string)(this["timgPath"]));
            }
        }

        /// <summary>
        /// Each file setting needs its own file name, because two settings holding the same path
        /// would point two sets of data at one XML document.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SystemCfg\\Config.xml")]
        public string strOtherCfgPath
        {
            get
            {
                return ((string)(this["strOtherCfgPath"]));
            }
        }

        /// <summary>
        /// Keep this value relative: Path.Combine discards the first part when the second is
        /// rooted, and plain joining would produce an unusable path, so either way the program
        /// directory would be lost.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SystemCfg\\TrgCfgInfo.xml")]
        public string strTrgCfgInfo
        {
            get
            {
                return ((string)(this["strTrgCfgInfo"]));
            }
        }

        /// <summary>
        /// Application settings are loaded on first access and then kept, so a change to the
        /// .config file is seen after the program restarts, unless Reload is called.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SystemCfg\\FnKeyCfg.xml")]
        public string strFnKeyCfgInfo
        {
            get
            {
                return ((string)(this["strFnKeyCfgInfo"]));
            }
        }

        /// <summary>
        /// Auto-configuration file, in the same folder and under the same rules as the paths above.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SystemCfg\\SysAutoCfg.xml")]
        public string strSysAutoCfg
        {
            get
            {
                return ((string)(this["strSysAutoCfg"]));
            }
        }

        /// <summary>
        /// Last file path under SystemCfg; from here on the settings are element names, help paths,
        /// addresses, ports, labels and image paths.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SystemCfg\\UserInfoCfg.xml")]
        public string strUserInfo
        {
            get
            {
                return ((string)(this["strUserInfo"]));
            }
        }

        // netplayCfg.xml中的节点名

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("TerminalGrp")]
        public string strUserTGrp
        {
            // Used as an XML element name, not a path, so it must stay a legal XML name (no
            // spaces, not starting with a digit); renaming it leaves elements in existing
            // netplayCfg.xml files under the old name.
            get
            {
                return ((string)(this["strUserTGrp"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("NetPlay")]
        public string strNetPlayTask
        {
            // Must differ from strUserTGrp, otherwise group and task elements would share a name
            // and could not be told apart by it.
            get
            {
                return ((string)(this["strNetPlayTask"]));
            }
        }

        // 帮助文档（相对当前目录）

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("help")]
        public string strUserHelp
        {
            // Resolved against the process's current directory, which equals the program folder
            // only when the program is started from there, for example not when it is launched
            // through a shortcut with another working folder.
            get
            {
                return ((string)(this["strUserHelp"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("help\\manual.pdf")]
        public string streManual
        {
            // Lies inside the folder named by strUserHelp, but the two values are independent, so
            // moving the help folder means editing both.
            get
            {
                return ((string)(this["streManual"]));
            }
        }

        // 托盘图标（接在程序目录之后）

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("\\Image\\tray.ico")]
        public string strTrayIcon
        {
            // Application.StartupPath has no trailing separator, which is why the value starts
            // with a backslash: a program in C:\Pa gives C:\Pa\Image\tray.ico, while without the
            // backslash the result would be C:\PaImage\tray.ico.
            get
            {
                return ((string)(this["strTrayIcon"]));
            }
        }

        // 网络默认参数

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("127.0.0.1")]
        public string strLoopAdr
        {
            // IPv4 loopback as text; callers have to parse it, for example with IPAddress.Parse,
            // and packets sent to it never leave this computer.
            get
            {
                return ((string)(this["strLoopAdr"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("127.0.0.1")]
        public string strServerIp
        {
            // Defaults to the same loopback text as strLoopAdr, so until the .config file gives
            // the server's address, the server is looked for on this computer.
            get
            {
                return ((string)(this["strServerIp"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("18000")]
        public string strServerPort
        {
            // The port is kept as text: it parses to 18000, and a non-numeric value or one outside
            // 0-65535 fails only when it is turned into a number or endpoint, not when it is read
            // here.
            get
            {
                return ((string)(this["strServerPort"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("239.0.0.1")]
        public string strSystemGrpAdr
        {
            get
            {
                return ((string)(this["strSystemGrpAdr"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1234")]
        public string strSystemGrpPort
        {
            // Pairs with strSystemGrpAdr to form the group endpoint; senders and receivers must
            // use the same port, 1234 after parsing.
            get
            {
                return ((string)(this["strSystemGrpPort"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("239.10.0.1")]
        public string strNRtpIPAdr
        {
            get
            {
                return ((string)(this["strNRtpIPAdr"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20000")]
        public string strNRtcPort
        {
            // Parses to 20000; the default ports 18000, 1234, 20000, 1127 and 25000 are all
            // different, so none of them clash on one computer.
            get
            {
                return ((string)(this["strNRtcPort"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("127.0.0.1")]
        public string strTDTIp
        {
            // Loopback by default, like strServerIp; it reaches only a peer on the same computer
            // until the .config file supplies another address.
            get
            {
                return ((string)(this["strTDTIp"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1127")]
        public string strTDTp
        {
            // Parses to 1127, well below 49152, the start of the range Windows normally hands out
            // for outgoing connections, so a random client port will not take it.
            get
            {
                return ((string)(this["strTDTp"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("25000")]
        public string strTTGPort
        {
            // 25000 after parsing; text edited to include letters or a decimal point will not
            // parse as an integer port.
            get
            {
                return ((string)(this["strTTGPort"]));
            }
        }

        // 默认名称

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Task")]
        public string strDfTName
        {
            // Default name text "Task"; as an application setting, it can differ per installation
            // without rebuilding, unlike a constant.
            get
            {
                return ((string)(this["strDfTName"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Copy-")]
        public string strDfPName
        {
            // Default text "Copy-"; the trailing hyphen belongs to the value, so any text added
            // after it follows directly with no space.
            get
            {
                return ((string)(this["strDfPName"]));
            }
        }

        // 列表显示文字

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("MP3")]
        public string strFileTypeMp3
        {
            // List label for the MP3 type, shown as written; like the WAV label below, it is plain
            // text taken from this setting, not from the clanguage or elanguage files.
            get
            {
                return ((string)(this["strFileTypeMp3"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("WAV")]
        public string strFileTypeWav
        {
            get
            {
                return ((string)(this["strFileTypeWav"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("******")]
        public string strUserCode
        {
            get
            {
                return ((string)(this["strUserCode"]));
            }
        }

        /// <summary>
        /// √ and the × below are non-ASCII, so this source file has to be saved in an encoding that
        /// keeps them, such as UTF-8, or they turn into other characters when compiled.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("√")]
        public string strEnableCfg
        {
            get
            {
                return ((string)(this["strEnableCfg"]));
            }
        }

        /// <summary>
        /// Must stay different from strEnableCfg, otherwise enabled and disabled entries would look
        /// alike in the list.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("×")]
        public string strDisableCfg
        {
            get
            {
                return ((string)(this["strDisableCfg"]));
            }
        }

        // 分组、定时任务树图标

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/group.png")]
        public string grpNode
        {
            // A leading slash makes this relative URI resolve from the application root rather
            // than from the folder of the referring XAML; new Uri(path, UriKind.Relative) does not
            // check that the resource exists, so a wrong name fails only when the image loads.
            get
            {
                return ((string)(this["grpNode"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/terminal.png")]
        public string grpSubNode
        {
            // Second tree image, for the terminal entries under a group node.
            get
            {
                return ((string)(this["grpSubNode"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/defaultgroup.png")]
        public string strDefaultGrpPatch
        {
            // The property name is spelled strDefaultGrpPatch and the indexer key repeats that
            // spelling; renaming one without the other breaks the read.
            get
            {
                return ((string)(this["strDefaultGrpPatch"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/terminalgroup.png")]
        public string strTerminalGrp
        {
            // An image path, unrelated to strUserTGrp above, which is an XML element name,
            // although both concern terminal groups.
            get
            {
                return ((string)(this["strTerminalGrp"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/fnkey.png")]
        public string strFukey
        {
            // Function-key tree image; like all the images here, it must be compiled into the
            // assembly as a Resource for the relative URI to find it.
            get
            {
                return ((string)(this["strFukey"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/timingtask.png")]
        public string strDfTIconPath
        {
            // Idle image of a timing task; strCurExeTask right after it holds the running image,
            // and the two files differ only by the run suffix.
            get
            {
                return ((string)(this["strDfTIconPath"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/timingtaskrun.png")]
        public string strCurExeTask
        {
            get
            {
                return ((string)(this["strCurExeTask"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/timingprogram.png")]
        public string strDfSTIconPath
        {
            // Timing-program pair: strDfSTIconPath when idle and strDfSTIconPPath when running;
            // the names differ by one letter, so check which one a caller reads.
            get
            {
                return ((string)(this["strDfSTIconPath"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/timingprogramrun.png")]
        public string strDfSTIconPPath
        {
            get
            {
                return ((string)(this["strDfSTIconPPath"]));
            }
        }

        // 终端状态图标

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/terminalonline.ico")]
        public string strTerminalOnline
        {
            // Terminal status images start here and use .ico files, unlike the .png images above;
            // only the exact file name with its extension is looked up.
            get
            {
                return ((string)(this["strTerminalOnline"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/terminalwork.ico")]
        public string strTerminalWork
        {
            get
            {
                return ((string)(this["strTerminalWork"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/terminal_fire.ico")]
        public string strTerminalAction
        {
            // The setting is named strTerminalAction while its file is terminal_fire.ico; callers
            // use the setting name, so the file can be renamed by changing this value and the
            // resource together.
            get
            {
                return ((string)(this["strTerminalAction"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/terminaloffline.ico")]
        public string strTerminalOff
        {
            // Offline state, the last of the four terminal status images (online, work, fire,
            // offline).
            get
            {
                return ((string)(this["strTerminalOff"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/phoneringing.png")]
        public string strPhoneCallingw
        {
            // Three phone-state images follow: the ringing, calling and hang-up files, read
            // through strPhoneCallingw, strPhoneCalling and strPhoneCallE respectively.
            get
            {
                return ((string)(this["strPhoneCallingw"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/phonecalling.png")]
        public string strPhoneCalling
        {
            get
            {
                return ((string)(this["strPhoneCalling"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/phonehangup.png")]
        public string strPhoneCallE
        {
            get
            {
                return ((string)(this["strPhoneCallE"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/encoderwork.png")]
        public string strEncoderW
        {
            // The encoder working and stopped images form a pair, as do the monitor, SD card,
            // amplifier, AC power, DC power and trigger images below; each pair needs both files
            // in the assembly.
            get
            {
                return ((string)(this["strEncoderW"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/encoderstop.png")]
        public string strEncoderStop
        {
            get
            {
                return ((string)(this["strEncoderStop"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/monitoractive.png")]
        public string strMonitroActive
        {
            // Monitor pair: monitoractive.png while active and monitornormal.png otherwise, read
            // through strMonitroActive and strMonitroNormal.
            get
            {
                return ((string)(this["strMonitroActive"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/monitornormal.png")]
        public string strMonitroNormal
        {
            get
            {
                return ((string)(this["strMonitroNormal"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/sdcard.png")]
        public string strSdCardNormal
        {
            // SD card pair: sdcard.png when a card is present, sdcardnone.png when none is.
            get
            {
                return ((string)(this["strSdCardNormal"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/sdcardnone.png")]
        public string strSdCardNone
        {
            get
            {
                return ((string)(this["strSdCardNone"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/ampnormal.png")]
        public string strAmpStNormal
        {
            // Amplifier pair: ampnormal.png when normal, ampfault.png for a fault.
            get
            {
                return ((string)(this["strAmpStNormal"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/ampfault.png")]
        public string strAmpStF
        {
            get
            {
                return ((string)(this["strAmpStF"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/acnormal.png")]
        public string strAcPowerNormal
        {
            // AC power pair: acnormal.png and acerror.png.
            get
            {
                return ((string)(this["strAcPowerNormal"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/acerror.png")]
        public string strAcPowerError
        {
            get
            {
                return ((string)(this["strAcPowerError"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/dcnormal.png")]
        public string strDcPowerOk
        {
            // DC pair: dcnormal.png and dcnone.png, read through strDcPowerOk and strDcPowerN.
            get
            {
                return ((string)(this["strDcPowerOk"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/dcnone.png")]
        public string strDcPowerN
        {
            get
            {
                return ((string)(this["strDcPowerN"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/zonenormal.png")]
        public string strZoneNormal
        {
            // Zone images come in three, not two (normal, open and short), so a zone state needs
            // one of three paths.
            get
            {
                return ((string)(this["strZoneNormal"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/zoneopen.png")]
        public string strZoneOpen
        {
            get
            {
                return ((string)(this["strZoneOpen"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/zoneshort.png")]
        public string strZoneShort
        {
            get
            {
                return ((string)(this["strZoneShort"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/trgnormal.png")]
        public string strTrgNormal
        {
            // Trigger state pair, normal and active; the trigger-mode images that follow are a
            // separate set.
            get
            {
                return ((string)(this["strTrgNormal"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/trgactive.png")]
        public string strTrgActive
        {
            get
            {
                return ((string)(this["strTrgActive"]));
            }
        }

        // 触发方式图标

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/trgnone.png")]
        public string strTrgModeNone
        {
            // Four trigger-mode images follow: none, server, microphone audio and line.
            get
            {
                return ((string)(this["strTrgModeNone"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/trgserver.png")]
        public string strTrgModeServer
        {
            get
            {
                return ((string)(this["strTrgModeServer"]));
            }
        }

        /// <summary>
        /// The microphone-audio mode image is read through strTrgMicAudio, which breaks the
        /// strTrgMode naming of the other three, so search for it by that key.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/trgmic.png")]
        public string strTrgMicAudio
        {
            get
            {
                return ((string)(this["strTrgMicAudio"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/trgline.png")]
        public string strTrgModeLine
        {
            get
            {
                return ((string)(this["strTrgModeLine"]));
            }
        }

        // 终端类型图标

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/eqt_intercom.png")]
        public string strEqtIntercom
        {
            // Seventeen terminal-type images start here, against eleven main types in eTpyeDefine
            // plus the extended types in eSpeaker, eSwitchPanel and eDecoder.
            get
            {
                return ((string)(this["strEqtIntercom"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/eqt_cabinet.png")]
        public string strEqtCabinet
        {
            get
            {
                return ((string)(this["strEqtCabinet"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/eqt_pagingmic.png")]
        public string strEqtPagingMic
        {
            get
            {
                return ((string)(this["strEqtPagingMic"]));
            }
        }

        /// <summary>
        /// Ceiling, wall-hanging, horn and column images follow, the same four kinds that eSpeaker
        /// lists for the integrated speaker.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/eqt_ceilingsp.png")]
        public string strEqtCellingsp
        {
            get
            {
                return ((string)(this["strEqtCellingsp"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/eqt_wallhangsp.png")]
        public string strEqtwhsp
        {
            get
            {
                return ((string)(this["strEqtwhsp"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/eqt_hornsp.png")]
        public string strEqtHormsp
        {
            get
            {
                return ((string)(this["strEqtHormsp"]));
            }
        }

        /// <summary>
        /// Spelled YiZhu as in eSpeaker.TYPE_SPEAKER_YIZHU; its file is eqt_columnsp.png.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/eqt_columnsp.png")]
        public string strEqtYiZhu
        {
            get
            {
                return ((string)(this["strEqtYiZhu"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/eqt_wallsp.png")]
        public string strEqtWallsp
        {
            get
            {
                return ((string)(this["strEqtWallsp"]));
            }
        }

        /// <summary>
        /// Differs from strEqtWallsp only by the trailing E in the key and by ex in the file name.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/eqt_wallspex.png")]
        public string strEqtWallspE
        {
            get
            {
                return ((string)(this["strEqtWallspE"]));
            }
        }

        /// <summary>
        /// Fire interface image; eTpyeDefine.TYPE_FIRE_INTERFACE is the matching main type.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/eqt_fireinterface.png")]
        public string strEqtFireInterface
        {
            get
            {
                return ((string)(this["strEqtFireInterface"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/eqt_intercompanel.png")]
        public string strEqtIntercomPanel
        {
            get
            {
                return ((string)(this["strEqtIntercomPanel"]));
            }
        }

        /// <summary>
        /// Encoder and decoder type images; unlike strEncoderW and strEncoderStop above, these show
        /// the kind of terminal, not its working state.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/eqt_encoder.png")]
        public string strEqtEncoder
        {
            get
            {
                return ((string)(this["strEqtEncoder"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/eqt_decoder.png")]
        public string strEqtDecoder
        {
            get
            {
                return ((string)(this["strEqtDecoder"]));
            }
        }

        /// <summary>
        /// Two decoder variants follow strEqtDecoder (eqt_decoderz.png and eqt_decoderf.png), while
        /// eDecoder lists four decoder kinds.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/eqt_decoderz.png")]
        public string strEqtDecoderz
        {
            get
            {
                return ((string)(this["strEqtDecoderz"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/eqt_decoderf.png")]
        public string strEqtDecoderf
        {
            get
            {
                return ((string)(this["strEqtDecoderf"]));
            }
        }

        /// <summary>
        /// Phone interface and power communication board images, matching TYPE_PHONE and
        /// TYPE_POWER_M in eTpyeDefine.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/eqt_phone.png")]
        public string strEqtPhone
        {
            get
            {
                return ((string)(this["strEqtPhone"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/Image/eqt_powerm.png")]
        public string strEqtPowerM
        {
            // Last setting; a new one needs a property here with a matching indexer key and, to
            // differ per installation, an entry in the applicationSettings section of the .config
            // file.
            get
            {
                return ((string)(this["strEqtPowerM"]));
            }
        }
    }
}
