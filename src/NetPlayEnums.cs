namespace SelmeTro
{
    /// <summary>
    /// 播放模式
    /// </summary>
    public enum eNePlayMode
    {
        /// <summary>
        /// The play mode numbers 0 to 4 match eTimeTunePlayMode one for one.
        /// </summary>
        LIST_PLAY           =   0,//列表播放
        ORDER_PLAY          =   1,//顺序播放
        ONE_REPEAT_PLAY     =   2,//单曲循环播放
        ONE_SINGLE_PLAY     =   3,//单曲播放
        RANDOM_PLAY         =   4,//随机播放
    }

    public enum eNetPlayState
    {
        /// <summary>
        /// Player state: 0 stopped, 1 playing, 2 paused.
        /// </summary>
        NETPLAYER_STOP      =   0,//停止状态
        NETPLAYER_PLAYING   =   1,//播放状态
        NETPLAYER_PAUSE     =   2,//暂停状态
    }

    public enum ePlayImageState
    {
        /// <summary>
        /// Icon states, 0 and 1.
        /// </summary>
        NETPLAYER_ICON_PAUSE    =   0,
        NETPLAYER_ICON_PLAYING  =   1,
    }
}
