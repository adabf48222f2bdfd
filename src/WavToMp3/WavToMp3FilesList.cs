
namespace SelmeTro.WavToMp3
{
    /// <summary>
    /// WAV转MP3文件列表中的一行: 序号, 文件名
    /// wavFileName is bound ({Binding wavFileName}) and is changed to the MP3 name by the
    /// conversion thread while the row is shown, so it raises PropertyChanged.
    /// </summary>
    public class WavToMp3FilesList : CNotifyObject
    {
        private string _wavFileName;

        /// <summary>
        /// 序号 (1 for the first file listed)
        /// </summary>
        public int FileIndex { get; private set; }

        /// <summary>
        /// 文件全路径 (after conversion: the MP3 name)
        /// </summary>
        public string wavFileName
        {
            get { return _wavFileName; }
            set
            {
                _wavFileName = value;
                OnPropertyChanged("wavFileName");
            }
        }

        public WavToMp3FilesList(int index, string fileName)
        {
            FileIndex = index;
            _wavFileName = fileName;
        }
    }
}
