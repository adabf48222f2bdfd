
/*
 * Declares an event-handler signature that takes a sender and AudioNotificationEventArgs.
 */
namespace SelmeTro.Media.Volume
{
    public delegate void AudioNotificationDelegate(object sender, AudioNotificationEventArgs e);
}
