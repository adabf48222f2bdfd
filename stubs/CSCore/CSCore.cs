// Stand-in for the CSCore audio library (not served by any registry).
// The program uses only the two event-argument types below, as the parameter types of the
// handlers that SelmeTro.Media.CAudioCapRec raises (its capture itself runs on NAudio).
// The empty namespaces exist only so that the program's `using CSCore...;` lines resolve;
// nothing in them is used.
using System;

namespace CSCore
{
}

namespace CSCore.Codecs
{
}

namespace CSCore.Codecs.MP3
{
}

namespace CSCore.Codecs.WAV
{
}

namespace CSCore.CoreAudioAPI
{
}

namespace CSCore.SoundOut
{
}

namespace CSCore.SoundIn
{
    /// <summary>
    /// Raised each time the sound card has delivered a block of captured bytes (in the device's own
    /// format; the converted data is read from CAudioCapRec.convertedSource).
    /// </summary>
    public class DataAvailableEventArgs : EventArgs
    {
        public DataAvailableEventArgs(byte[] data, int offset, int bytecount)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            if (offset < 0 || bytecount < 0 || offset + bytecount > data.Length)
                throw new ArgumentOutOfRangeException("bytecount");
            Data = data;
            Offset = offset;
            ByteCount = bytecount;
        }

        /// <summary>The captured bytes; valid only during the event.</summary>
        public byte[] Data { get; private set; }

        public int Offset { get; private set; }

        public int ByteCount { get; private set; }
    }

    /// <summary>
    /// Raised once when a capture has ended, by a stop request or by an error.
    /// </summary>
    public class RecordingStoppedEventArgs : EventArgs
    {
        public RecordingStoppedEventArgs()
            : this(null)
        {
        }

        public RecordingStoppedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        /// <summary>The error that ended the capture, or null after a normal stop.</summary>
        public Exception Exception { get; private set; }

        public bool HasError
        {
            get { return Exception != null; }
        }
    }
}
