
namespace SelmeTro
{
    /// <summary>
    /// 终端SD卡文件信息 / 待下发的音频文件
    /// SdFilesName is the file name on the card, or the local path of a file to be sent. The
    /// lists are bound to ListViews and filled in (and renamed) after the rows are shown, so every
    /// member raises PropertyChanged.
    /// </summary>
    public class CSdFilesInfo : CNotifyObject
    {
        private string _SdFilesName;
        private string _strFilesSize;
        private string _SdFileType;
        private string _SdPlayTimeLength;
        private string _SdBitRate;

        /// <summary>
        /// 文件名
        /// </summary>
        public string SdFilesName
        {
            get { return _SdFilesName; }
            set { _SdFilesName = value; OnPropertyChanged("SdFilesName"); }
        }

        /// <summary>
        /// 文件大小
        /// </summary>
        public string strFilesSize
        {
            get { return _strFilesSize; }
            set { _strFilesSize = value; OnPropertyChanged("strFilesSize"); }
        }

        /// <summary>
        /// 文件类型
        /// </summary>
        public string SdFileType
        {
            get { return _SdFileType; }
            set { _SdFileType = value; OnPropertyChanged("SdFileType"); }
        }

        /// <summary>
        /// 播放时长
        /// </summary>
        public string SdPlayTimeLength
        {
            get { return _SdPlayTimeLength; }
            set { _SdPlayTimeLength = value; OnPropertyChanged("SdPlayTimeLength"); }
        }

        /// <summary>
        /// 比特率
        /// </summary>
        public string SdBitRate
        {
            get { return _SdBitRate; }
            set { _SdBitRate = value; OnPropertyChanged("SdBitRate"); }
        }
    }
}
