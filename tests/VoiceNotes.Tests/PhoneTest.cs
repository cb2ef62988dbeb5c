/*
 * These helpers run each test against a freshly installed app on the phone host and give it
 * text-command, storage and media helpers. The constructor wipes the host, starts the app with
 * Sound as microphone input and an empty speaker stream, and every command's output goes to
 * Output. Parallel runs are turned off because the host, App.VM and the isolated store are shared
 * across all tests.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using PhoneHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VoiceNotes.Tests {
    /// A newly installed app on the stand-in phone, with 5 s of sound at the microphone.
    public abstract class PhoneTest {
        /// <summary>
        /// Five seconds of 16-bit samples at 16000 per second, 160000 bytes, from a fixed formula,
        /// so tests can compare recorded and played bytes exactly.
        /// </summary>
        protected static readonly byte[] Sound = Enumerable.Range(0, 16000 * 5).SelectMany(i => BitConverter.GetBytes((short)(i * 37 % 20000 - 10000))).ToArray();
        protected readonly StringWriter Output = new StringWriter();
        protected readonly Phone Phone;

        protected PhoneTest() {
            // Wipes the state left by the previous test before the host is built.
            Phone.Fresh();
            Phone = new Phone(typeof(App).Assembly, new StringReader(""), Output) { MicInput = new MemoryStream(Sound), Speaker = new MemoryStream() };
            Phone.Start();
        }

        protected static IsolatedStorageFile Store {
            get { return IsolatedStorageFile.GetUserStoreForApplication(); }
        }

        /// Runs a command; answer is what the person says to a question it asks.
        protected string Do(string command, string answer = "") {
            // Input is replaced on each call, so an answer can never carry over to a later
            // command's question.
            Phone.Input = new StringReader(answer);
            return Phone.Run(command);
        }

        protected string Record(int seconds) {
            Do("tap imgMicp");
            Do("wait " + seconds);
            // Returns the screen shown after the stop tap, which includes the new note's tile.
            return Do("tap imgStop");
        }

        protected void Restart() {
            Phone.Close();
            Phone.Start();
        }

        /// <summary>
        /// Throws unless exactly one note has this title, which also checks that titles are unique.
        /// </summary>
        protected Model.Voice Note(string title) {
            return App.VM.ItemsVoice.Single(v => v.Title == title);
        }

        /// The lines of the screen that show a HubTile or a list item.
        protected static string[] Lines(string screen, string start) {
            // Lines are trimmed before the prefix check, so indented screen lines still match.
            return screen.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith(start)).ToArray();
        }

        protected static byte[] Jpeg() {
            using (var bitmap = new SkiaSharp.SKBitmap(400, 300)) {
                bitmap.Erase(SkiaSharp.SKColors.Orange);
                var data = new MemoryStream();
                bitmap.Encode(data, SkiaSharp.SKEncodedImageFormat.Jpeg, 90);
                return data.ToArray();
            }
        }

        protected string ChoosePhoto() {
            string path = Path.Combine(Path.GetTempPath(), "voicenotes-photo.jpg");
            File.WriteAllBytes(path, Jpeg());
            // The temp file's path is the answer to the photo chooser opened by tapping hbPlay.
            return Do("tap hbPlay", path);
        }
    }
}
