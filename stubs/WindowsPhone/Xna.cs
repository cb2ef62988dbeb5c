// Stand-in for the phone platform: XNA audio (Microsoft.Xna.Framework, .Audio). The microphone hears
// the phone's microphone input and the sound effects play to the phone's speaker, both in the
// phone's time, moved on by FrameworkDispatcher.Update.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Audio;

namespace Microsoft.Xna.Framework {
    /// <summary>
    /// FrameworkDispatcher.Update moves the audio along: it has the default microphone raise each
    /// BufferReady that has fallen due on the phone's clock, and has each sound instance play what
    /// is due.
    /// </summary>
    public static class FrameworkDispatcher {
        public static void Update() {
            Microphone.Default.Update();
            foreach (var instance in DynamicSoundEffectInstance.Instances.ToArray()) instance.Update();
        }
    }
}

namespace Microsoft.Xna.Framework.Audio {
    public enum MicrophoneState { Started, Stopped }

    public enum SoundState { Playing, Paused, Stopped }

    public enum AudioChannels { Mono = 1, Stereo = 2 }

    /// 16 kHz, 16-bit mono PCM; BufferReady once per BufferDuration while started.
    public sealed class Microphone {
        private TimeSpan bufferStart;

        public static Microphone Default { get; private set; } = new Microphone();
        public int SampleRate { get; } = 16000;
        /// <summary>
        /// Any duration is accepted here, whereas the platform's setter throws outside 100 to 1000
        /// milliseconds or off steps of 10.
        /// </summary>
        public TimeSpan BufferDuration { get; set; } = TimeSpan.FromSeconds(1);
        public MicrophoneState State { get; private set; } = MicrophoneState.Stopped;
        public event EventHandler<EventArgs> BufferReady;

        internal static void Reset() {
            Default = new Microphone();
        }

        public int GetSampleSizeInBytes(TimeSpan duration) {
            return (int)(duration.TotalSeconds * SampleRate) * 2;
        }

        public void Start() {
            State = MicrophoneState.Started;
            bufferStart = PhoneHost.Phone.Current.Now;
        }

        public void Stop() {
            State = MicrophoneState.Stopped;
        }

        /// Fills the buffer with what the microphone heard next; silence once the input ends.
        public int GetData(byte[] buffer) {
            Array.Clear(buffer, 0, buffer.Length);
            var input = PhoneHost.Phone.Current.MicInput;
            int read = 0;
            while (input != null && read < buffer.Length) {
                int n = input.Read(buffer, read, buffer.Length - read);
                if (n == 0) break;
                read += n;
            }
            return buffer.Length;
        }

        internal void Update() {
            while (State == MicrophoneState.Started && PhoneHost.Phone.Current.Now - bufferStart >= BufferDuration) {
                bufferStart += BufferDuration;
                BufferReady?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// Plays submitted 16-bit PCM buffers one after another in the phone's time, each to the
    /// phone's speaker scaled by Volume once played; BufferNeeded when the queue runs dry.
    public sealed class DynamicSoundEffectInstance {
        internal static List<DynamicSoundEffectInstance> Instances = new List<DynamicSoundEffectInstance>();
        private readonly Queue<byte[]> queue = new Queue<byte[]>();
        private readonly int bytesPerSecond;
        private TimeSpan played;
        private TimeSpan lastUpdate;

        public DynamicSoundEffectInstance(int sampleRate, AudioChannels channels) {
            bytesPerSecond = sampleRate * 2 * (int)channels;
            Instances.Add(this);
        }

        public float Volume { get; set; } = 1f;
        public SoundState State { get; private set; } = SoundState.Stopped;
        public event EventHandler<EventArgs> BufferNeeded;

        public void SubmitBuffer(byte[] buffer) {
            queue.Enqueue(buffer);
        }

        public void Play() {
            State = SoundState.Playing;
            lastUpdate = PhoneHost.Phone.Current.Now;
        }

        public void Pause() {
            State = SoundState.Paused;
        }

        public void Resume() {
            Play();
        }

        public void Stop() {
            State = SoundState.Stopped;
            queue.Clear();
            played = TimeSpan.Zero;
        }

        internal void Update() {
            if (State != SoundState.Playing) return;
            played += PhoneHost.Phone.Current.Now - lastUpdate;
            lastUpdate = PhoneHost.Phone.Current.Now;
            while (queue.Count > 0 && played >= TimeSpan.FromSeconds((double)queue.Peek().Length / bytesPerSecond)) {
                byte[] buffer = queue.Dequeue();
                played -= TimeSpan.FromSeconds((double)buffer.Length / bytesPerSecond);
                Speak(buffer);
            }
            if (queue.Count == 0) {
                played = TimeSpan.Zero;
                BufferNeeded?.Invoke(this, EventArgs.Empty);
            }
        }

        private void Speak(byte[] buffer) {
            Stream speaker = PhoneHost.Phone.Current.Speaker;
            if (speaker == null) return;
            byte[] scaled = new byte[buffer.Length & ~1];
            for (int i = 0; i < scaled.Length; i += 2) {
                short sample = (short)Math.Round(BitConverter.ToInt16(buffer, i) * (double)Volume);
                scaled[i] = (byte)sample;
                scaled[i + 1] = (byte)(sample >> 8);
            }
            speaker.Write(scaled, 0, scaled.Length);
        }
    }
}
