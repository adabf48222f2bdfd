namespace SelmeTro.PaTask
{
    /// <summary>
    /// 功能键播放模式（报文中的一个字节，数值同 eNePlayMode）。
    /// A byte wrapper rather than an enum: the key's FnPlayMode is read as (PlayFunctionMode)byte
    /// and also used as a byte play mode.
    /// </summary>
    public struct PlayFunctionMode
    {
        private readonly byte value;

        private PlayFunctionMode(byte v)
        {
            value = v;
        }

        public static implicit operator PlayFunctionMode(byte v)
        {
            return new PlayFunctionMode(v);
        }

        public static implicit operator byte(PlayFunctionMode m)
        {
            return m.value;
        }
    }
}
