// Stand-in for the SDK class of the USB licence key (encryption dongle), which cannot be had.
// Only the member the program calls (MainWindow.xaml.cs:56,101) is here. It never looks for a
// device and always answers "no key present", so the dongle licence path can never be taken;
// the program then falls back to its file-based licence check (CRegOperation).
namespace SelmeTro
{
    public class SoftKey
    {
        /// <summary>
        /// 未找到加密锁 (the SDK's convention: 0 = key found and verified, any other value = no key)
        /// </summary>
        public const int KEY_NOT_FOUND = -1;

        /// <summary>
        /// 检测加密锁: checks the key by a challenge/answer pair. Without the key's SDK there is no
        /// key to ask, so the result is always KEY_NOT_FOUND (non-zero).
        /// </summary>
        public int CheckKeyByEncstring_New()
        {
            return KEY_NOT_FOUND;
        }
    }
}
