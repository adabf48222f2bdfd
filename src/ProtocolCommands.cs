/*
 * Holds the one-byte codes of the device network protocol. eGrpCmd has header marks and codes
 * named for group networking and configuration reads. eServerCmd has further header marks plus
 * stream, trigger, configuration, SD-card file transfer, function-key, group, firmware and reset
 * codes. Both enums are int-based and reuse values heavily, so a number means something only next
 * to the member the code compares it with, and a value cast back to either enum prints whichever
 * of its names the runtime picks.
 */
using System.Net.Sockets;

namespace SelmeTro
{ 
    #region 通讯命令参数
    /// <summary>
    /// 组网命令
    /// </summary>
    public enum eGrpCmd
    {
        /// <summary>
        /// 0x5A followed by 0xA5 is the same lead-in as AUDIO_STREAM_HEAD_MARK1 and
        /// AUDIO_STREAM_HEAD_MARK2 in eServerCmd, so these two leading bytes alone do not tell the
        /// two packet kinds apart.
        /// </summary>
        CMD_HEAD_MARK1              =   0x5A,       //包头标志1
        CMD_HEAD_MARK2              =   0xA5,       //包头标志2
        CMD_CTL_CMD                 =   0x02,       //控制命令
        CMD_GET_CFG_CMD             =   0x03,       //获取配置命令
        CMD_GET_All_OR_SP_EQT_CFG   =   0x00,
        CMD_GET_CFG_EQT             =   0x01,
        CMD_TERMINAL_RETURN_ST      =   0x02,
        CMD_SERVER_MDF_S_IP_PORT    =   0x03,
        /// <summary>
        /// These repeat 0x00 and 0x01, which CMD_GET_All_OR_SP_EQT_CFG and CMD_GET_CFG_EQT already
        /// use, so Enum.GetName cannot tell which of the pair a received value was meant as.
        /// </summary>
        CMD_EX_ALL_EQT_CMD          =   0x00,       //全部设备
        CMD_EX_SPECIFY_EQT_CMD      =   0x01,       //指定设备
    }

    /// <summary>
    /// 服务器命令
    /// </summary>
    public enum eServerCmd
    {
        /// <summary>
        /// The underlying type is int, so writing a member into a byte buffer needs a (byte) cast;
        /// that cast is lossless for every member here except UDP_MAX_PKT_LEN.
        /// </summary>
        GRP_PA_PKT_FLAG1                        =   0x02,
        GRP_PA_PKT_FLAG2                        =   0x57,
        /// <summary>
        /// Like 0x5A/0xA5 and 0x36/0x63 below, the pair 0x27/0x72 is a byte followed by its
        /// nibble-swapped form.
        /// </summary>
        TCP_CTL_HEAD_MARK1                      =   0x27,
        TCP_CTL_HEAD_MARK2                      =   0x72,
        AUDIO_STREAM_HEAD_MARK1                 =   0x5A,
        AUDIO_STREAM_HEAD_MARK2                 =   0xA5,
        GRP_STREAM_STT                          =   0x00,
        GRP_STREAM_TTS                          =   0x01,
        GRP_STREAM_MEIP                         =   0x02,
        GRP_STREAM_STC                          =   0x03,
        GRP_STREAM_TFIRE                        =   0x04,
        GRP_STREAM_STOP                         =   0x05,               //复位触发（6c）
        /// <summary>
        /// This alias equals GRP_STREAM_STT, so both names compare equal, and a switch can list
        /// only one of them as a case label.
        /// </summary>
        GRP_STREAM_TAUDIO                       =   GRP_STREAM_STT,     //用户终端列表（话筒管理）
        AUDIO_STREAM_CTL_CMD                    =   0x04,
        AUDIO_STREAM_EX_CMD                     =   0x04,
        AUDIO_STREAM_STARTUP_MARK               =   0xA0,
        AUDIO_STREAM_RTCP_STOP_MARK             =   0xA1,
        AUDIO_STREAM_RTCP_EX_CMD                =   0x05,
        AUDIO_STREAM_RTCP_EX_GROUP_CMD          =   0x07,
        AUDIO_STREAM_RTCP_SW_TUNE_CMD           =   0x09,
        AUDIO_STREAM_RTCP_PAUSH_CMD             =   0x0A,
        AUDIO_STREAM_RTCP_SW_TUNE_EX_CMD        =   0x27,
        AUDIO_STREAM_RTCP_PAUSE_EX_CMD          =   0x33,
        AUDIO_STREAM_RTCP_ST_MARK               =   0x88,
        AUDIO_STREAM_RTCP_MARK                  =   AUDIO_STREAM_RTCP_ST_MARK,  //RTCP缓冲状态
        /// <summary>
        /// This is a length, not a byte code. Cast to byte it becomes 120 (1400 is 0x578), so keep
        /// it as an int. At this limit a 3000-byte payload would span three packets.
        /// </summary>
        UDP_MAX_PKT_LEN                         =   1400,   //UDP包最大长度
        AUDIO_NORMAL_PKT_FLAG                   =   0x01,
        AUDIO_NORMAL_PKT_END_FLAG               =   0xEF,
        /// <summary>
        /// Two overlapping trigger code sets follow. In this set 2 is SYSTEM_TRG_STOP_TRG, while in
        /// the next set 2 is SYSTEM_TRG_LINK, so check which set a comparison belongs to.
        /// </summary>
        SYSTEM_TRG_RESET_TRG                    =   0x00,
        SYSTEM_TRG_EXE_TRG                      =   0x01,
        SYSTEM_TRG_STOP_TRG                     =   0x02,
        SYSTEM_TRG_EXE_LINK_TRG                 =   0x03,
        SYSTEM_TRG_CMD                          =   0x00,
        SYSTEM_TRG_RESET                        =   0x00,
        SYSTEM_TRG_EXECUTE                      =   0x01,
        SYSTEM_TRG_LINK                         =   0x02,
        SYSTEM_TRG_NTF_INFO                     =   0x03,
        SYSTEM_TRG_RST_FLAG1                    =   0x36,
        SYSTEM_TRG_RST_FLAG2                    =   0x63,
        SYSTEM_TRG_STATEUP                      =   0xA0,
        SYSTEM_TRG_STOP                         =   0xA1,
        CFG_MDF_CMD                             =   0x03,
        CFG_MDF_EX_CMD                          =   0x01,
        /// <summary>
        /// Right is 1 and left is 2, not the other way round; 0 selects both channels.
        /// </summary>
        RL_BOTH_SEL                             =   0x00,   //左右声道
        R_CH_SEL                                =   0x01,   //右声道
        L_CH_SEL                                =   0x02,   //左声道
        EQT_RUNTIME_CMD                         =   0x05,
        EQT_VOL_EX_CMD                          =   0x01,
        EQT_RL_EX_CMD                           =   0x02,
        EQT_ID_IP_MDF_CMD                       =   0x04,
        SYSTEM_EQT_CB_ZONE_IMPD_CMD             =   0x06,
        EQT_STATE_UPDATE_CMD                    =   0x01,
        EX_GRP_PI_GRP_INFO_CMD                  =   0x04,
        GRP_SD_CARD_FLES_CMD                    =   0x8A,
        GRP_SD_CARD_DATA_ACK_CMD                =   0x06,
        UDP_RETURN_GROUP_INFO_CMD               =   0x88,
        SERVER_ZDERCODER_CTL_CMD                =   0x04,
        SERVER_ZDERCODER_CTL_EX_CMD             =   0x0B,
        GET_SD_MUSIC_INFO                       =   0x00,
        GET_SD_PROMPT_INFO                      =   0x01,
        CUR_AUDIO_PLAYING                       =   GET_SD_MUSIC_INFO,  //SD卡音乐文件
        WACK_GET_ITC_MUSIC_FILE_INFO_CMD        =   GET_SD_MUSIC_INFO,
        WACK_GET_ITC_PROMPT_FILE_INFO_CMD       =   GET_SD_PROMPT_INFO,
        UDP_SD_AUDIO_FILES_CMD                  =   0x02,
        GRP_SD_AUDIO_FILES_CMD                  =   0x09,
        GET_SD_AUDIO_FILES_EX_CMD               =   0x00,
        RETURN_SD_AUDIO_FILES_EX_CMD            =   0x01,
        RETURN_SD_AUDIO_FILES_END_EX_CMD        =   0x02,
        RETURN_SD_FLIES_CMD                     =   0x99,
        RETURN_SD_AUDIO_FILES_END_FLAG          =   0xAA,
        DOWN_SERVER_FILE_TO_MUSIC_START_EX_CMD  =   0x03,
        DOWN_SERVER_FILE_TO_MUSIC_DATA_EX_CMD   =   0x04,
        DOWN_SERVER_FILE_TO_MUSIC_END_EX_CMD    =   0x05,
        DOWN_SERVER_CANCEL_EX_CMD               =   0x55,
        DOWN_SERVER_FILE_TO_MUSIC_ACK_CMD       =   0x06,
        SERVER_DEL_SD_TUNE_EX_CMD               =   0x07,
        DOWN_SERVER_FILE_PKT_CTN                =   16,
        /// <summary>
        /// Each upload code is its download counterpart plus 0x10: start 0x03 to 0x13, data 0x04 to
        /// 0x14, end 0x05 to 0x15, and ack 0x06 to 0x16.
        /// </summary>
        UP_SERVER_FILE_TO_MUSIC_START_EX_CMD    =   0x13,
        UP_SERVER_FILE_TO_MUSIC_DATA_EX_CMD     =   0x14,
        UP_SERVER_FILE_TO_MUSIC_END_EX_CMD      =   0x15,
        UP_SERVER_FILE_TO_MUSIC_ACK_CMD         =   0x16,
        EACH_PKT_MAX_TUNE_QT                    =   16,
        PT_TYPE_MP3                             =   101,
        PT_TYPE_WAV                             =   102,
        GRP_RETURN_FNKEY_INFO_CMD               =   0x89,
        FNKEY_CMD                               =   0x01,
        GROUP_FNKEY_CMD                         =   0x08,
        /// <summary>
        /// The sub-codes 0x80 to 0x82 reappear as UDP_GRP_EX_*, and 0x80 and 0x81 as TMANGER_EX_*,
        /// so these values alone do not identify which command group a sub-code belongs to.
        /// </summary>
        FNKEY_EX_CMD_GET                        =   0x80,
        FNKEY_EX_CMD_CFG                        =   0x81,
        FNKEY_EX_END_CMD                        =   0x82,
        FNKEY_EX_EXE_CMD                        =   0x83,
        UDP_RETURN_GRP_INFO_CMD                 =   0x00,
        GROUP_INFO_CMD                          =   0x07,
        UDP_GRP_EX_CMD_GET                      =   0x80,
        UDP_GRP_EX_CMD_CFG                      =   0x81,
        UDP_GRP_EX_END_CMD                      =   0x82,
        UDP_RETURN_TMANGER_INFO_CMD             =   0x02,
        TMANGER_INFO_CMD                        =   0x09,
        TMANGER_RETURN_CMD                      =   0x8A,
        TMANGER_EX_CMD_GET                      =   0x80,
        TMANGER_EX_CMD_CFG                      =   0x81,
        FIRMWARE_UPGRADE_CMD                    =   0x05,
        GRP_FIRMWARE_START_CMD                  =   0x0A,
        /// <summary>
        /// The firmware sub-codes run 0x60 to 0x63 in the order ex, ack, data, end; 0x63 is also
        /// SYSTEM_TRG_RST_FLAG2.
        /// </summary>
        FIRMWARE_UPGRADE_EX_CMD                 =   0x60,
        GRP_FIRMWARE_ACK_CMD                    =   0x8B,
        FIRMWARE_UPGRADE_EX_ACK_CMD             =   0x61,
        FIRMWARE_UPGRADE_EX_DATA_CMD            =   0x62,
        FIRMWARE_UPGRADE_EX_END_CMD             =   0x63,
        MDF_ID_AND_IP_ACK                       =   0x44,
        ERROR_SEL_CMD                           =   0xFF,
        RESET_EQT_EX_CMD                        =   0x04,
        /// <summary>
        /// RESET_EQT_EX1_CMD and EQT_DHCP_SERVER_SEL_EX_CMD both equal 0x05, so the command in use
        /// decides how that value is read.
        /// </summary>
        RESET_EQT_EX1_CMD                       =   0x05,
        EQT_DHCP_SERVER_SEL_EX_CMD              =   0x05,
        EQT_DHCP_SERVER_SEL_EX1_CMD             =   0x06,
        EQT_DHCP_SERVE_SFT_ROUTERS              =   0x00,
        EQT_DHCP_SERVE_SFT                      =   0x01,
        RESET_ALL_TO_FACTORY_EX_CMD             =   0x00,
        RESET_SP_TO_FACTORY_EX_CMD              =   0x01,
        RESET_SP_IP_TO_FACTORY_EX_CMD           =   0x02,
        SYS_TERMINAL_TIMING_CMD                 =   0x0C,
        SYS_TERMINAL_TIMING_EX_CMD              =   0x00,
        SYS_TERMINAL_GMANAGER_CMD               =   0x0D,
        SYS_TERMINAL_GMANAGER_EX_CMD            =   0x81,
        SYS_TERMINAL_GMANAGER_SER               =   0x00,
        SYS_TERMINAL_GMANAGER_MIC               =   0x01,
        AEC_SAVE_CMD                            =   0x05,
        CFG_SYN_ACK_CMD                         =   0xFE,
    }
    #endregion 通讯命令参数
}
