using System.IO;
using System.Linq;
using PhoneHost;
using VoiceNotes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VoiceNotes.Tests {
    /// One test a job of the app, each on a fresh install, driven through the stand-in phone.
    public class JobTests {
        private readonly Phone phone = new Phone(typeof(App).Assembly, new StringReader(""), new StringWriter());

        public JobTests() {
            Phone.Fresh();
            phone.Start();
        }

        /// Runs a command; answer is what the person says to a question it asks.
        private string Do(string command, string answer = "") {
            phone.Input = new StringReader(answer);
            return phone.Run(command);
        }

        [Fact]
        public void StartCreatesTheDatabaseWithFiveCategories() {
            Assert.Equal(new[] { "备忘录", "会议记录", "待办事项", "买东西", "其他类别" }, App.VM.ItemsTag.Select(t => t.TagName));
            Assert.StartsWith("== VoiceNotes.MainPage ==", Do("show"));
        }
    }
}
