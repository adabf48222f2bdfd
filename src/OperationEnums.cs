using System.Windows;

namespace SelmeTro
{
    /// <summary>
    /// 用户操作事件类型
    /// </summary>
    enum eOperationType
    {
        /// <summary>
        /// Kinds of user operation events, 0 to 7.
        /// </summary>
        CREATE_TASK         =   0,  //任务操作
        ADD_PROGRAM         =   1,  //添加节目
        REMOVE_TASK_OR_PROGRAM  =   2,  //删除任务或删除节目
        RUNNING_TIMING      =   3,  //启动定时
        STOP_TIMING         =   4,  //停止定时
        IMPORT_TIMING_TASK  =   5,  //导入定时任务
        EXPORT_TIMING_TASK  =   6,  //导出定时任务
        REMOVE_ALL_TIMGING  =   7,  //清空列表
    }

    /// <summary>
    /// 列表操作标识
    /// </summary>
    public enum eListDspSt
    {
        /// <summary>
        /// 0 means shown and 1 means hidden.
        /// </summary>
        TERMINALLIST_NORMAL     =   0,//1 正常状态 
        TERMINALLIST_HIDLE      =   1,//1 隐藏状态
    }

    /// <summary>
    /// 终端过滤模式
    /// </summary>
    public enum eTerminalFilterMode
    {
        /// <summary>
        /// ALL is 0 and includes both online and site devices.
        /// </summary>
        TERMINALLIST_ALL      =   0,//设备在线+场地设备
        TERMINALLIST_ONLINE   =   1,//设备在线
        TERMINALLIST_OFFLINE  =   2,//离线终端
    }

    /// <summary>
    /// 终端操作类型说明
    /// </summary>
    enum eTerminalOperationType
    {
        /// <summary>
        /// Kinds of terminal operations, 0 to 6.
        /// </summary>
        TERMINAL_VOL_CONTROL        =   0,  //终端音量控制
        CREATE_PLAYER_TASK          =   1,  //创建网络播放
        REMOVE_PLAYER_TASK          =   2,  //删除网络播放
        DEL_ALL_PLAYER_TASK         =   3,  //删除所有网络播放
        CREATE_GROUP                =   4,  //添加分组
        REMOVE_GROUP                =   5,  //删除分组
        DEL_ALL_GROUP               =   6,  //删除所有分组
    }

    //联网播放
    /// <summary>
    ///联网播放界面 按钮更新状态 
    /// </summary>
    public enum eNetPlayWindState
    {
        /// <summary>
        /// 0 is the normal layout and 1 is the minimised player layout.
        /// </summary>
        NETPLAYER_WDST_NORMAL   =   0,//无播放音乐及时状态
        NETPLAYER_WDST_MIN      =   1,//播放音乐及时最小状态
    }

    /// <summary>
    /// 日志删除方式
    /// </summary>
    public enum eLogDeleteType
    {
        /// <summary>
        /// 0 deletes every log. Values 1 to 4 narrow the deletion by year, month, a single log or a
        /// time range.
        /// </summary>
        DEL_ALL_LOG             =   0,  //删除全部日志
        DEL_SPCIFY_YEAR_LOG     =   1,  //删除指定年份日志
        DEL_SPCIFY_MONTH_LOG    =   2,  //删除指定月份日志
        DEL_SPCIFY_LOG          =   3,  //删除指定日志
        DEL_SPCIFY_TIME_LOG     =   4,  //删除指定时间日志
    }

    /// <summary>
    /// 日志编辑菜单项
    /// </summary>
    enum eLogEditItems
    {
        /// <summary>
        /// Menu item positions, 0 to 4.
        /// </summary>
        LOG_ITEM                =   0,  //日志
        LOG_REFRESH_ITEM        =   1,  //刷新
        LOG_DELETE_ITEM         =   2,  //删除
        LOG_EMPTY_ITEM          =   3,  //清空
        LOG_EXPORT_ITEM         =   4,  //导出
    }

    /// <summary>
    /// 系统参数项
    /// </summary>
    enum eSystemParameterItems
    {
        /// <summary>
        /// Parameter item indexes: 0 remembers the user, 1 sets the UI language.
        /// </summary>
        USER_REMEMBER_ITEM      =   0,  //记住用户
        UI_LANGUAGE_ITEM        =   1,  //界面语言
    }

    /// <summary>
    /// 用户权限配置
    /// </summary>
    public enum eUserLevelsCfg
    {
        /// <summary>
        /// Permission levels start at 1, so 0 is not a defined permission.
        /// </summary>
        LEVEL_TERMINAL_MDF_CFG  =   1,  //终端配置
        LEVEL_PLAYER_MDF_CFG    =   2,  //播放配置
        LEVEL_SYSTEM_MDF_CFG    =   3,  //系统配置
        LEVEL_TIME_MDF_CFG      =   4,  //定时配置
        LEVEL_FIRE_MDF_CFG      =   5,  //火灾联动配置
        LEVEL_USER_MDF_CFG      =   6,  //用户配置
        LEVEL_OTHER_MDF_CFG     =   7,  //其他配置
    }
}
