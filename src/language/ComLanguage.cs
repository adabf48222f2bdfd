/*
 * Switches the interface language at run time by loading a standalone ResourceDictionary xaml file
 * and swapping it into the application's merged dictionaries. Assigning CurrentLanguageFile drives
 * the whole path: LoadLanguageFile resolves and parses the file, and ReplaceLanguageDictionary
 * puts it where the previous language dictionary was. The static currentDictionary remembers the
 * dictionary this class inserted, because a dictionary read with XamlReader has no Source and
 * IsLanguageDictionary could not recognise it. The App.xaml dictionary is found by its Source path
 * only on the first switch.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Markup;

///////////////////////////////////////////////////////////////////////////////////////////////////
// * 功能: 界面语言切换
// * 描述：语言文件是程序目录下的独立 ResourceDictionary xaml 文件（language\zh-CN.xaml、
//         language\en-US.xaml，文件名来自 Settings.clanguage / elanguage），设置
//         CurrentLanguageFile 时读入该文件，并替换 Application 资源中原来的语言字典。
///////////////////////////////////////////////////////////////////////////////////////////////////
namespace SelmeTro.language
{
    public static class ComLanguage
    {
        /// <summary>
        /// 当前使用的语言文件名
        /// </summary>
        private static string currentLanguageFile;

        /// <summary>
        /// 由本类载入并合并到 Application 资源中的语言字典
        /// </summary>
        private static ResourceDictionary currentDictionary;

        /// <summary>
        /// 当前语言文件（相对程序目录的路径，或绝对路径）。赋值时立即载入该文件并替换界面语言；
        /// 文件不存在或不是 ResourceDictionary 时抛出异常，原来的语言保持不变。
        /// </summary>
        public static string CurrentLanguageFile
        {
            get
            {
                return currentLanguageFile;
            }
            set
            {
                // Loading happens before anything is replaced, and the name is stored last. A
                // missing or malformed file therefore throws here and leaves both the shown
                // language and CurrentLanguageFile unchanged.
                ResourceDictionary dictionary = LoadLanguageFile(value);
                ReplaceLanguageDictionary(dictionary);
                currentLanguageFile = value;
            }
        }

        /// <summary>
        /// 读入语言文件，返回其中的 ResourceDictionary
        /// </summary>
        /// <param name="file">语言文件名</param>
        private static ResourceDictionary LoadLanguageFile(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentException("The language file name is empty.", "file");
            }

            // A relative name is taken from the program directory, not the working directory; for
            // example, language\en-US.xaml becomes that path under
            // AppDomain.CurrentDomain.BaseDirectory.
            string path = Path.IsPathRooted(file) ? file : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);

            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                ResourceDictionary dictionary = XamlReader.Load(fs) as ResourceDictionary;
                if (dictionary == null)
                {
                    throw new InvalidDataException("'" + path + "' does not hold a ResourceDictionary.");
                }
                return dictionary;
            }
        }

        /// <summary>
        /// 用新的语言字典替换 Application 资源中最后一个语言字典（没有则添加），
        /// DynamicResource 引用随之更新
        /// </summary>
        /// <param name="dictionary">新的语言字典</param>
        private static void ReplaceLanguageDictionary(ResourceDictionary dictionary)
        {
            if (Application.Current == null)
            {
                throw new InvalidOperationException("No WPF application is running.");
            }

            Collection<ResourceDictionary> merged = Application.Current.Resources.MergedDictionaries;

            int index = -1;
            if (currentDictionary != null)
            {
                // IndexOf gives -1 if the remembered dictionary has since been removed from the
                // merged list, and the Source search below then takes over.
                index = merged.IndexOf(currentDictionary);
            }

            //第一次切换时，查找 App.xaml 中以 Source 合并的默认语言字典
            if (index < 0)
            {
                for (int i = merged.Count - 1; i >= 0; i--)
                {
                    if (IsLanguageDictionary(merged[i]))
                    {
                        index = i;
                        break;
                    }
                }
            }

            if (index >= 0)
            {
                // Replacing at the same index keeps the language dictionary's place in the merged
                // list. Later merged entries win lookups, so its precedence against the other
                // dictionaries stays as it was.
                merged[index] = dictionary;
            }
            else
            {
                merged.Add(dictionary);
            }

            currentDictionary = dictionary;
        }

        /// <summary>
        /// 判断合并字典是否为从 language 目录载入的语言字典
        /// </summary>
        private static bool IsLanguageDictionary(ResourceDictionary dictionary)
        {
            if (dictionary == null || dictionary.Source == null)
            {
                return false;
            }

            string source = dictionary.Source.OriginalString.Replace('\\', '/');
            return source.IndexOf("language/", StringComparison.OrdinalIgnoreCase) >= 0
                && source.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase);
        }
    }
}
