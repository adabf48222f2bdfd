/*
 * A helper that climbs the WPF visual tree from an element, the element itself included, through
 * VisualTreeHelper.GetParent, returning the first match of type T or null at the root.
 */
using System.Windows;
using System.Windows.Media;
using System.Net.NetworkInformation;
using SelmeTro.login;

namespace SelmeTro
{
    public static class Utils
    {
        /// <summary>
        /// 在父容器中搜索指定类型的元素
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject obj) where T : class
        {
            while (obj != null)
            {
                if (obj is T)
                    return obj as T;

                obj = VisualTreeHelper.GetParent(obj);
            }
            return null;
        }


    }


}
