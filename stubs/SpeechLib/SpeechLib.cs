// Stand-in for the SpeechLib COM interop of Microsoft SAPI 5 (SpVoice, SpFileStream, ...).
// Only what TtoTTS.xaml.cs uses is here. Speaking is handed on to System.Speech
// (SpeechSynthesizer, part of .NET Framework), which on Windows uses the same installed SAPI
// voices: it speaks to the default sound device, or writes a WAV file when a SpFileStream is
// attached as AudioOutputStream. As in SAPI, calls to Speak are queued and run one after another.
using System;
using System.IO;
using System.Speech.Synthesis;
using System.Threading.Tasks;

namespace SpeechLib
{
    /// <summary>
    /// SAPI SpeechStreamFileMode (only the value the program uses; numeric value as in SAPI).
    /// </summary>
    public enum SpeechStreamFileMode
    {
        SSFMCreateForWrite = 3,
    }

    /// <summary>
    /// SAPI SpeechVoiceSpeakFlags (only the value the program uses; numeric value as in SAPI).
    /// </summary>
    [Flags]
    public enum SpeechVoiceSpeakFlags
    {
        SVSFlagsAsync = 1,
    }

    /// <summary>
    /// A voice token (SAPI SpObjectToken). The program creates one and never uses it.
    /// </summary>
    public class SpObjectTokenClass
    {
    }

    /// <summary>
    /// A WAV file that a voice can speak into (SAPI ISpeechFileStream).
    /// </summary>
    public interface SpFileStream
    {
        void Open(string FileName, SpeechStreamFileMode FileMode, bool DoEvents);

        void Close();
    }

    public class SpFileStreamClass : SpFileStream
    {
        /// <summary>Path of the opened file, or null when the stream is closed.</summary>
        internal string FileName { get; private set; }

        /// <summary>
        /// Creates (or truncates) the file for writing, as SSFMCreateForWrite does. Fails, as SAPI
        /// does, when the file cannot be created, e.g. because another program holds it.
        /// </summary>
        public void Open(string FileName, SpeechStreamFileMode FileMode, bool DoEvents)
        {
            if (FileName == null)
                throw new ArgumentNullException("FileName");
            if (FileMode != SpeechStreamFileMode.SSFMCreateForWrite)
                throw new NotSupportedException("Only SSFMCreateForWrite is supported.");
            string full = Path.GetFullPath(FileName);
            using (new FileStream(full, System.IO.FileMode.Create, FileAccess.Write, FileShare.Read))
            {
            }
            this.FileName = full;
        }

        public void Close()
        {
            FileName = null;
        }
    }

    /// <summary>
    /// SAPI ISpeechVoice.
    /// </summary>
    public interface SpVoice
    {
        /// <summary>0..100</summary>
        int Volume { get; set; }

        /// <summary>-10..10</summary>
        int Rate { get; set; }

        /// <summary>The file to speak into; null means the default sound device.</summary>
        SpFileStream AudioOutputStream { get; set; }

        int Speak(string Text, SpeechVoiceSpeakFlags Flags);

        bool WaitUntilDone(int msTimeout);
    }

    public class SpVoiceClass : SpVoice
    {
        private readonly object queueLock = new object();
        private Task queue = Task.FromResult(0);
        private int streamNumber = 0;
        private int volume = 100;
        private int rate = 0;

        public int Volume
        {
            get { return volume; }
            set
            {
                if (value < 0 || value > 100)
                    throw new ArgumentOutOfRangeException("Volume");
                volume = value;
            }
        }

        public int Rate
        {
            get { return rate; }
            set
            {
                if (value < -10 || value > 10)
                    throw new ArgumentOutOfRangeException("Rate");
                rate = value;
            }
        }

        public SpFileStream AudioOutputStream { get; set; }

        /// <summary>
        /// Queues the text behind anything still being spoken. Volume, rate and output are taken as
        /// they are now. Without SVSFlagsAsync the call returns when the text has been spoken.
        /// Returns the number of the queued stream (1, 2, ...).
        /// </summary>
        public int Speak(string Text, SpeechVoiceSpeakFlags Flags)
        {
            if (Text == null)
                throw new ArgumentNullException("Text");

            int vol = volume;
            int rt = rate;
            string wavFile = null;
            if (AudioOutputStream != null)
            {
                SpFileStreamClass fs = AudioOutputStream as SpFileStreamClass;
                if (fs == null || fs.FileName == null)
                    throw new InvalidOperationException("The output stream is not open.");
                wavFile = fs.FileName;
            }

            Task job;
            int number;
            lock (queueLock)
            {
                // Each text runs on a pool thread with its own synthesizer, so nothing waits on the
                // caller's (UI) thread; a failed earlier text does not stop the later ones.
                job = queue.ContinueWith(t => SpeakNow(Text, vol, rt, wavFile), TaskScheduler.Default);
                queue = job;
                number = ++streamNumber;
            }

            if ((Flags & SpeechVoiceSpeakFlags.SVSFlagsAsync) == 0)
            {
                job.GetAwaiter().GetResult();
            }
            return number;
        }

        /// <summary>
        /// Waits until everything queued has been spoken; msTimeout &lt; 0 waits without limit.
        /// Returns false on timeout. An error of the last text is thrown here.
        /// </summary>
        public bool WaitUntilDone(int msTimeout)
        {
            Task last;
            lock (queueLock)
            {
                last = queue;
            }
            if (!last.Wait(msTimeout < 0 ? System.Threading.Timeout.Infinite : msTimeout))
                return false;
            return true;
        }

        private static void SpeakNow(string text, int vol, int rt, string wavFile)
        {
            using (SpeechSynthesizer synth = new SpeechSynthesizer())
            {
                synth.Volume = vol;
                synth.Rate = rt;
                if (wavFile != null)
                {
                    synth.SetOutputToWaveFile(wavFile);
                }
                else
                {
                    synth.SetOutputToDefaultAudioDevice();
                }
                synth.Speak(text);
                // Releases the WAV file (its header is completed here).
                synth.SetOutputToNull();
            }
        }
    }
}
