/*
 * Base for bound data objects. OnPropertyChanged raises PropertyChanged for a named property.
 * SetField stores into a backing field and raises the event only when the new value differs under
 * the type's default equality comparer.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SelmeTro
{
    /// <summary>
    /// 属性变化通知：终端数据绑定到界面后在原处更新，界面随之刷新
    /// </summary>
    public abstract class CNotifyObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying to a local keeps a handler removed between the null check and the call from
            // causing a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged only when it differs from the old one.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Example: setting a property from 5 to 5 returns false and raises nothing; reference
            // types without their own Equals, such as collections, compare by instance.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            // CallerMemberName fills propertyName with the calling property's name when the setter
            // omits it.
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
