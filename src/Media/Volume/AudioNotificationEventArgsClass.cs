using System;

namespace SelmeTro.Media.Volume
{
    /// <summary>
    /// Event data of AudioNotificationDelegate (AudioNotificationEventArgs.cs). No code in the
    /// project raises or reads it, so it carries nothing beyond EventArgs.
    /// </summary>
    public class AudioNotificationEventArgs : EventArgs
    {
    }
}
