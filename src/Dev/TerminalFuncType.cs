namespace SelmeTro.Dev
{
    /// <summary>
    /// 功能键类型（报文中的一个字节，数值同 eIntercomMicFnType：0 本地SD卡 … 4 服务器）。
    /// A byte wrapper rather than an enum: the key's FnType is read as (TerminalFuncType)byte
    /// and also compared with ints and written into packets as a byte.
    /// </summary>
    public struct TerminalFuncType
    {
        private readonly byte value;

        private TerminalFuncType(byte v)
        {
            value = v;
        }

        public static implicit operator TerminalFuncType(byte v)
        {
            return new TerminalFuncType(v);
        }

        public static implicit operator byte(TerminalFuncType t)
        {
            return t.value;
        }
    }
}
