// Stand-in for the CSCore audio library (not served by any registry).
// The program uses only the two event-argument types below, as the parameter types of the
// handlers that SelmeTro.Media.CAudioCapRec raises (its capture itself runs on NAudio); no member
// of either is read.
using System;

namespace CSCore.SoundIn
{
    /// <summary>
    /// Raised each time the sound card has delivered a block (the converted data is read from
    /// CAudioCapRec.convertedSource).
    /// </summary>
    public class DataAvailableEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Raised once when a capture has ended, by a stop request or by an error.
    /// </summary>
    public class RecordingStoppedEventArgs : EventArgs
    {
    }
}
