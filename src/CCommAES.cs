/*
 * Builds a machine code from WMI hardware values, and encrypts or decrypts strings with AES under
 * one fixed key. GetMechanicalCode joins the processor ID and the C: volume serial number, then
 * keeps the first 24 characters. AesEncode and AesDecode are inverses. They share the key field,
 * ECB mode and PKCS7 padding, and pass ciphertext as Base64. For any non-empty s,
 * AesDecode(AesEncode(s)) returns s.
 */
#region "命名空间"

using System;
using System.Management;
using System.Runtime.Remoting.Channels;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

#endregion
namespace SelmeTro
{
    public static class CCommAES
    {
        #region aes加密相关
        /// <summary>
        /// 获取硬盘Serial Number.
        /// </summary>
        /// <returns></returns>
        private static string GetDiskVolumSerialNumber()
        {
            // win 7下可能需要以管理员的方式运行才能正常获取，否则有可能会提示无权限？
            var sDriverlogic = new ManagementObject("win32_logicaldisk.deviceid=\"c:\"");
            // Get loads the instance's properties from WMI, so GetPropertyValue can then read
            // VolumeSerialNumber.
            sDriverlogic.Get();
            return sDriverlogic.GetPropertyValue("VolumeSerialNumber").ToString();
        }
        /// <summary>
        /// 获取CPU Serial Number.
        /// </summary>
        /// <returns></returns>
        public static string GetCpuSerialNumber()
        {
            string cpuSerialNo = null;
            var cpuMc = new ManagementClass("win32_Processor");
            var cpuMn = cpuMc.GetInstances();
            // Each returned processor overwrites cpuSerialNo, so the last instance's ID wins. When
            // WMI returns no instances, the method returns null.
            foreach (var o in cpuMn)
            {
                var mo = (ManagementObject)o;
                cpuSerialNo = mo.Properties["Processorid"].Value.ToString();
            }
            return cpuSerialNo;
        }

        /// <summary>
        /// 获取机器码.
        /// </summary>
        /// <returns></returns>
        public static string GetMechanicalCode()
        {
            // 防止分离CPU序列号和硬盘的软件,所以将两者结合起来
           return (GetCpuSerialNumber() + GetDiskVolumSerialNumber()).Substring(0, mechanicalcodelen);
        }
        /// <summary>
        /// Null or empty input returns null. Otherwise the UTF-8 bytes are encrypted in ECB mode,
        /// so the same plaintext always gives the same Base64 text. CRegOperation depends on this
        /// when it compares strings it has re-encrypted against stored ones.
        /// </summary>
        public static string AesEncode(string strSysID)
        {
            if (string.IsNullOrEmpty(strSysID))
            {
                return null;
            }

            var encodeBytes = Encoding.UTF8.GetBytes(strSysID);

            var aesRd = new RijndaelManaged();
            // Encode and decode must derive the key the same way. With a different key, the PKCS7
            // padding check fails on decryption and TransformFinalBlock throws
            // CryptographicException.
            aesRd.Key = Encoding.UTF8.GetBytes(aescode);
            aesRd.Mode = CipherMode.ECB;
            aesRd.Padding = PaddingMode.PKCS7;
            var rdEncyrpt = aesRd.CreateEncryptor();
            var resultBytes = rdEncyrpt.TransformFinalBlock(encodeBytes, 0, encodeBytes.Length);

            return Convert.ToBase64String(resultBytes, 0, resultBytes.Length);

        }

        /// <summary>
        /// Reverses AesEncode: Base64-decode, decrypt with the same key, mode and padding, then
        /// read the bytes as UTF-8. Input that is not valid Base64, or was not made under this key,
        /// throws instead of returning null.
        /// </summary>
        public static string AesDecode(string strAesID)
        {
            if (string.IsNullOrEmpty(strAesID))
            {
                return null;
            }
            // Convert.FromBase64String(s) 加密密文二进制取出来保存的字符串，base 64 解码
            byte[] deCodeBytes = Convert.FromBase64String(strAesID);

            var aesRd = new RijndaelManaged();//使用aes算法.
            aesRd.Key = Encoding.UTF8.GetBytes(aescode);// CipherMode 模式
            aesRd.Mode = CipherMode.ECB;// PaddingMode 填充方式
            aesRd.Padding = PaddingMode.PKCS7;
            var rdDecyrpt = aesRd.CreateDecryptor();//实例化一个 ICryptoTransform 接口
            // 用当前对象指定的key和IV将指定的部分字节数组 (InputBlockSize)转换到目标字节数组
            byte[] resultBytes = rdDecyrpt.TransformFinalBlock(deCodeBytes, 0, deCodeBytes.Length);

            return Encoding.UTF8.GetString(resultBytes);
        }

        /// <summary>
        /// AES加密秘钥
        /// </summary>
        private static readonly string aescode = "AES_KEY_PLACEHOLDER_24BY";
        
        /// <summary>
        /// 机器码的长度.
        /// </summary>
        /// <returns>默认截取左侧24位.</returns>
        private static readonly int mechanicalcodelen = 24;
        #endregion
    }
}
