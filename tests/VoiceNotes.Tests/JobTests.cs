/*
 * Each test drives one user job through the phone host's text commands and checks the screen text
 * each command returns, along with the view model's lists, isolated storage, the speaker stream or
 * the pinned tiles. The PhoneTest base class gives every test a fresh install with five seconds of
 * microphone sound. Restart closes and reopens the app without wiping storage, so any checks made
 * after it read back what was persisted.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace VoiceNotes.Tests {
    /// One test a job of the app, each from the start page of a newly installed app.
    public class JobTests : PhoneTest {
        [Fact]
        public void StartSeedsTheCategoriesAndShowsTheSixNewestNotes() {
            // The five categories are seeded on first start, in this order, with no action taken.
            Assert.Equal(new[] { "备忘录", "会议记录", "待办事项", "买东西", "其他类别" }, App.VM.ItemsTag.Select(t => t.TagName));
            // Seven one-second notes are recorded, so the six tiles must drop the oldest one and
            // put the seventh first.
            for (int i = 0; i < 7; i++) Record(1);
            var tiles = Lines(Do("show"), "HubTile:");
            Assert.Equal(6, tiles.Length);
            Assert.StartsWith("HubTile: [0] 记录7 |", tiles[0]);
            Assert.DoesNotContain(tiles, t => t.Contains("记录1 |"));
        }

        [Fact]
        public void RecordSavesTheAudioAndANewNote() {
            // The screen returned by the stop tap already shows the new note as the first hub
            // tile.
            Assert.Contains("HubTile: [0] 记录1 |", Record(3));
            Restart();
            var note = Note("记录1");
            Assert.Equal(3, note.PlayLength);
            // Sixteen-bit samples at 16000 per second make 32000 bytes a second, so 3 s × 32000
            // gives 96000.
            Assert.Equal(96000, note.VoiceByte);
            using (var file = Store.OpenFile(note.SavePath, FileMode.Open)) {
                var saved = new MemoryStream();
                file.CopyTo(saved);
                // The saved file holds exactly the first three seconds of the microphone sound.
                Assert.Equal(Sound.Take(96000), saved.ToArray());
            }
            Record(1);
            // The next note is numbered from the count so far, which gives it the title 记录2.
            Assert.Single(App.VM.ItemsVoice, v => v.Title == "记录2");
        }

        [Fact]
        public void LeavingTheMainPageStopsTheRecording() {
            Do("tap imgMicp");
            Do("wait 2");
            // Opening Settings in the middle of a recording stops it after 2 s.
            Assert.StartsWith("== VoiceNotes.Settings", Do("appbar 设置"));
            Do("wait 2");
            // The extra 2 s spent on the Settings page are not added to the note.
            Assert.Equal(2, Note("记录1").PlayLength);
            // Coming back shows no popup still open from the stopped recording.
            Assert.DoesNotContain("popup: open", Do("back"));
        }

        [Fact]
        public void QuitAsksFirstAndStopsTheRecording() {
            Do("tap imgMicp");
            Do("wait 2");
            // Cancelling the quit question keeps the recording running, and the timer still reads
            // 2 s.
            Assert.Contains("tbTime: 00:00:02", Do("back", "cancel"));
            Assert.Contains("? Quit:", Output.ToString());
            Assert.Equal("(the app is closed)\n", Do("back", "ok"));
            // Phone.Fresh is not called, so storage survives and the 2-s note saved on quit can be
            // read back.
            Phone.Start();
            Assert.Equal(2, Note("记录1").PlayLength);
        }

        [Fact]
        public void VoiceListShowsTheNotesAndCategories() {
            Record(3);
            string list = Do("tap hbList");
            Assert.Contains("0: image /Images/default_note_dark.png | 记录1 | 00:00:03", list);
            Assert.Contains("4: 其他类别", list);
            // Tapping a list item opens that note's play page, and tapping a category opens the
            // page for that category.
            Assert.Contains("tbTitle: 记录1", Do("tap lstVoice 0"));
            Do("back");
            Assert.StartsWith("== VoiceNotes.PivotMemos", Do("tap lstTag 4"));
        }

        [Fact]
        public void PivotMemosShowsOneCategory() {
            Record(1);
            // Category picker index 1 is the second seeded category, 会议记录.
            Do("hold wrapPanel 0 编辑详细信息");
            Do("tap lp 1");
            Do("appbar 保存");
            Do("tap hbList");
            string memos = Do("tap lstTag 1");
            Assert.Contains("tbTagName: 会议记录", memos);
            Assert.Single(Lines(memos, "0: "), l => l.Contains("记录1"));
            Do("back");
            // Category index 0 has no notes, because the only note was moved out of it.
            Assert.Empty(Lines(Do("tap lstTag 0"), "0: "));
        }

        [Fact]
        public void PlayPlaysPausesAndResetsAtTheEnd() {
            // Notes recorded within one second share an audio file, so the newest is played.
            Record(1);
            // The first recording used up the first second of microphone sound, so this 3-s note
            // holds bytes 32000 to 127999 of Sound.
            Record(3);
            Do("tap wrapPanel 0");
            Do("tap imgPlay");
            Do("wait 1.5");
            string paused = Do("tap imgPlay");
            Assert.Contains("tbTip: 点击播放", paused);
            Assert.Contains("tbStart: 00:00:02", paused);
            Assert.Contains("rlPlayLen: width 200", paused);
            // While paused, five seconds of waiting leave the screen unchanged.
            Assert.Equal(paused, Do("wait 5"));
            Assert.Contains("tbTip: 点击暂停", Do("tap imgPlay"));
            // Six more seconds take playback past the end, where the time and the progress bar
            // reset to zero.
            string end = Do("wait 6");
            Assert.Contains("tbStart: 00:00:00", end);
            Assert.Contains("rlPlayLen: width 0", end);
            var played = ((MemoryStream)Phone.Speaker).ToArray();
            Assert.Equal(96000, played.Length);
            // Each 16-bit sample is played at 0.85 of its recorded value, compared against the
            // microphone sound from offset 32000.
            for (int i = 0; i < played.Length; i += 2) {
                Assert.Equal((short)Math.Round(BitConverter.ToInt16(Sound, 32000 + i) * (double)0.85f), BitConverter.ToInt16(played, i));
            }
            // Playing the note leaves it at the front of the list.
            Assert.Equal("记录2", App.VM.ItemsVoice[0].Title);
        }

        [Fact]
        public void DetailsSavesTitleRemarksAndCategory() {
            Record(1);
            string details = Do("hold wrapPanel 0 编辑详细信息");
            Assert.Contains("tbTitle: [记录1]", details);
            // The title is typed with spaces around it, and the note is later found under the bare
            // text, so the spaces are trimmed on save.
            Do("type tbTitle  买牛奶 ");
            Do("type tbRemarks 两盒");
            Do("tap lp 3");
            Assert.Contains("HubTile: [0] 买牛奶 | 两盒", Do("appbar 保存"));
            Restart();
            // Picker index 3 is stored as TagId 4, one more than the index.
            Assert.Equal(4, Note("买牛奶").TagId);
            Assert.Equal("两盒", Note("买牛奶").Remarks);
        }

        [Fact]
        public void APictureIsStoredAt173By173AndShown() {
            Record(1);
            Do("hold wrapPanel 0 编辑详细信息");
            ChoosePhoto();
            var note = Note("记录1");
            // The picture is named after the note's audio path with ".jpg" added.
            Assert.Equal(note.SavePath + ".jpg", note.LinkPic);
            // The picture sits under the tile-shared folder, scaled from the 400x300 source to
            // 173x173.
            using (var file = Store.OpenFile("Shared\\ShellContent\\" + note.LinkPic, FileMode.Open))
            using (var picture = SkiaSharp.SKBitmap.Decode(file)) {
                Assert.Equal(173, picture.Width);
                Assert.Equal(173, picture.Height);
            }
            Assert.Contains("image picture 173x173", Do("appbar 保存"));
            Assert.Contains("0: image picture 173x173 | 记录1", Do("tap hbList"));
        }

        [Fact]
        public void PinToStartAndOpenTheTile() {
            Record(2);
            Do("hold wrapPanel 0 固定到主屏幕");
            // Pinning the same note twice from the hub and once from the list still leaves one
            // tile.
            Do("hold wrapPanel 0 固定到主屏幕");
            Do("tap hbList");
            Do("hold lstVoice 0 固定到主屏幕");
            // The tile shows the modify time and the default image, and it links to the play page
            // for VoiceId 1.
            Assert.Equal("[0] 记录1 | " + Note("记录1").ModifyTime + " | /Images/default_note_dark.png -> /PlayPage.xaml?VoiceId=1\n", Do("tiles"));
            Do("tile 0");
            Assert.Contains("tbTitle: 记录1", Do("show"));
            // The app was opened from the tile, so Back from the play page closes it.
            Assert.Equal("(the app is closed)\n", Do("back"));
        }

        [Fact]
        public void DeleteRemovesTheNoteItsFilesAndItsTile() {
            Record(1);
            Do("hold wrapPanel 0 编辑详细信息");
            ChoosePhoto();
            Do("appbar 保存");
            Do("hold wrapPanel 0 固定到主屏幕");
            var note = Note("记录1");
            // The answer "ok" confirms the delete question.
            Do("hold wrapPanel 0 删除", "ok");
            Assert.Empty(App.VM.ItemsVoice);
            Assert.False(Store.FileExists(note.SavePath));
            Assert.False(Store.FileExists("Shared\\ShellContent\\" + note.LinkPic));
            // The note's tile is removed along with the note.
            Assert.Equal("", Do("tiles"));
            // A reload shows that the delete was persisted and not just dropped from the list in
            // memory.
            Restart();
            Assert.Empty(App.VM.ItemsVoice);
        }

        [Fact]
        public void DeleteAllRestartsTheNumbering() {
            Record(1);
            Record(1);
            Do("tap hbList");
            // A pinned tile checks that Delete All also clears tiles.
            Do("hold lstVoice 1 固定到主屏幕");
            string list = Do("appbar 全部删除", "ok");
            Assert.Contains("appbar: 全部删除 (disabled)", list);
            Assert.Empty(Lines(list, "0: image"));
            Assert.Equal("", Do("tiles"));
            // No file matching this pattern is left in the store after Delete All.
            Assert.Empty(Store.GetFileNames("2*"));
            Do("back");
            Record(1);
            Restart();
            // After Delete All the numbering starts again at 1, even after a restart.
            Assert.Equal("记录1", App.VM.ItemsVoice.Single().Title);
        }

        [Fact]
        public void SettingsSavesTheTitleAndTheOptions() {
            Do("appbar 设置");
            Do("type TxbTitle 会议");
            Do("tap Ckbvolueme");
            Do("tap Ckbscreen");
            Do("appbar 保存");
            Restart();
            string settings = Do("appbar 设置");
            Assert.Contains("TxbTitle: [会议]", settings);
            Assert.Contains("Ckbvolueme: [x]", settings);
            // Ckbedit was never tapped, so it stays unchecked across the restart.
            Assert.Contains("Ckbedit: [ ]", settings);
            Assert.Contains("Ckbscreen: [x]", settings);
            Do("appbar 取消");
            Record(1);
            // The saved title becomes the prefix of each new note's numbered title.
            Assert.Equal("会议1", App.VM.ItemsVoice.Single().Title);
        }

        [Fact]
        public void AboutRecommendsOpensThePagesAndMailsSupport() {
            Do("appbar 关于");
            Do("tap ShareThis");
            Do("tap button5");
            Do("tap csmmmooo");
            string shown = Output.ToString();
            // Each of the three taps is shown in the output as an email or browser request.
            Assert.Contains("[email] To:  | Subject: 推荐：VoiceNotes | Body: Hi!", shown);
            Assert.Contains("[browser] http://www.twitter.com/examplestudio", shown);
            Assert.Contains("[email] To: support@example-studio.example | Subject:  | Body: ", shown);
        }
    }
}
