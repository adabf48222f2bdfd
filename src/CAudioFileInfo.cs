
namespace SelmeTro
{
    /// <summary>
    /// 音频文件信息 (曲目列表中的一行)
    /// Name is the full path of the file; the other members are the Shell detail columns
    /// (size, type, artists, album, length "h:mm:ss", bit rate, protection) as text. The lists
    /// are bound to ListViews and the details are filled in after the rows are shown, so every
    /// member raises PropertyChanged.
    /// </summary>
    public class CAudioFileInfo : CNotifyObject
    {
        private string _Name;
        private string _Size;
        private string _Type;
        private string _Artists;
        private string _Album;
        private string _TotalPlayTime;
        private string _BitRate;
        private string _ProtectedState;

        public string Name
        {
            get { return _Name; }
            set { _Name = value; OnPropertyChanged("Name"); }
        }

        public string Size
        {
            get { return _Size; }
            set { _Size = value; OnPropertyChanged("Size"); }
        }

        public string Type
        {
            get { return _Type; }
            set { _Type = value; OnPropertyChanged("Type"); }
        }

        public string Artists
        {
            get { return _Artists; }
            set { _Artists = value; OnPropertyChanged("Artists"); }
        }

        public string Album
        {
            get { return _Album; }
            set { _Album = value; OnPropertyChanged("Album"); }
        }

        public string TotalPlayTime
        {
            get { return _TotalPlayTime; }
            set { _TotalPlayTime = value; OnPropertyChanged("TotalPlayTime"); }
        }

        public string BitRate
        {
            get { return _BitRate; }
            set { _BitRate = value; OnPropertyChanged("BitRate"); }
        }

        public string ProtectedState
        {
            get { return _ProtectedState; }
            set { _ProtectedState = value; OnPropertyChanged("ProtectedState"); }
        }

        /// <summary>
        /// 复制本对象的内容到目标对象 (this is the source, dst receives every member)
        /// </summary>
        /// <param name="dst">目标对象</param>
        public void AudioFileCopy(CAudioFileInfo dst)
        {
            if (dst == null || dst == this)
            {
                return;
            }
            dst.Name = Name;
            dst.Size = Size;
            dst.Type = Type;
            dst.Artists = Artists;
            dst.Album = Album;
            dst.TotalPlayTime = TotalPlayTime;
            dst.BitRate = BitRate;
            dst.ProtectedState = ProtectedState;
        }
    }
}
