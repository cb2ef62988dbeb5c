/*
 * These tests check edge rules that the user jobs rely on: blank input and cancelled questions,
 * paused and background recording time, database seeding and id reuse, tile matching, playback
 * volume, and every delete route. They use the same PhoneTest helpers, and each one starts from a
 * fresh install.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Phone.Shell;
using Xunit;

namespace VoiceNotes.Tests {
    /// The rules the jobs rest on.
    public class RuleTests : PhoneTest {
        [Fact]
        public void HarmlessMistakesAreCaught() {
            // A blank title on Settings is not saved.
            Do("appbar 设置");
            // The title is only spaces, so the earlier 记录 is kept.
            Do("type TxbTitle    ");
            Do("appbar 保存");
            Assert.Contains("TxbTitle: [记录]", Do("appbar 设置"));
            Do("back");
            // Blank remarks become none, and the tile shows the creation time instead.
            Record(1);
            Do("hold wrapPanel 0 编辑详细信息");
            Do("type tbRemarks   ");
            // With no remarks, the tile falls back to the creation time in its second field.
            Assert.Contains("HubTile: [0] 记录1 | " + Note("记录1").CreateTime + " |", Do("appbar 保存"));
            Assert.Null(Note("记录1").Remarks);
            // Cancel on a question changes nothing.
            Do("hold wrapPanel 0 删除", "cancel");
            Do("tap hbList");
            Do("appbar 全部删除", "cancel");
            Do("hold lstVoice 0 删除", "cancel");
            Do("tap lstVoice 0");
            Do("appbar 删除", "cancel");
            // All four cancelled deletes leave the note and its audio file in place.
            Assert.Single(App.VM.ItemsVoice);
            Assert.True(Store.FileExists(Note("记录1").SavePath));
        }

        [Fact]
        public void PausedRecordingTimeIsNotCounted() {
            Do("tap imgMicp");
            Do("wait 1");
            Assert.Contains("tbTips: paused", Do("tap imgPause"));
            // These three seconds spent paused are not counted.
            Do("wait 3");
            Assert.Contains("tbTips: 录音...", Do("tap imgPause"));
            Do("wait 1");
            Do("tap imgStop");
            Assert.Equal(2, Note("记录1").PlayLength);
            // The two recorded seconds give 2 × 32000 = 64000 bytes, so no paused audio was
            // written.
            Assert.Equal(64000, Note("记录1").VoiceByte);
        }

        [Fact]
        public void UnderVoiceKeepsRecordingAfterLeavingThePage() {
            Do("appbar 设置");
            Do("tap Ckbscreen");
            // Turning on Ckbscreen turns idle detection off when saved.
            Assert.Contains("(idle detection off)", Do("appbar 保存"));
            Do("tap imgMicp");
            Do("wait 1");
            Do("tap hbList");
            Do("wait 2");
            // With that option on, recording goes on while the list page is shown, for 1 + 2 = 3
            // s.
            Assert.Contains("tbTime: 00:00:03", Do("back"));
            Do("tap imgStop");
            Assert.Equal(3, Note("记录1").PlayLength);
        }

        [Fact]
        public void TheDatabaseIsSeededOnceAndIdsAreNotReused() {
            Record(1);
            Record(1);
            // The newest note, VoiceId 2, is deleted.
            Do("hold wrapPanel 0 删除", "ok");
            Restart();
            // Restarting does not seed the categories again.
            Assert.Equal(5, App.VM.ItemsTag.Count);
            Record(1);
            // The new note gets id 3, so the deleted id 2 is not reused.
            Assert.Equal(new[] { 1, 3 }, App.VM.ItemsVoice.Select(v => v.VoiceId).OrderBy(id => id));
        }

        [Fact]
        public void TilesOfNotes1And12StayApart() {
            for (int i = 0; i < 12; i++) Record(1);
            Do("tap hbList");
            // List index 11 and index 0 are pinned; deleting index 0 must leave only the tile
            // whose link ends in VoiceId=12.
            Do("hold lstVoice 11 固定到主屏幕");
            Do("hold lstVoice 0 固定到主屏幕");
            Assert.Equal(2, ShellTile.ActiveTiles.Count());
            Do("hold lstVoice 0 删除", "ok");
            // A match on the text "VoiceId=1" alone would also hit "VoiceId=12", so the remaining
            // link is checked in full.
            Assert.EndsWith("VoiceId=12", ShellTile.ActiveTiles.Single().NavigationUri.ToString());
        }

        [Fact]
        public void OnlyTheVolumeOptionPlaysAtFullVolume() {
            Do("appbar 设置");
            Do("tap Ckbedit");
            Do("appbar 保存");
            Record(1);
            Do("tap wrapPanel 0");
            Do("tap imgPlay");
            Do("wait 3");
            Do("back");
            Do("appbar 设置");
            Do("tap Ckbedit");
            Do("tap Ckbvolueme");
            Do("appbar 保存");
            Do("tap wrapPanel 0");
            Do("tap imgPlay");
            Do("wait 3");
            var played = ((MemoryStream)Phone.Speaker).ToArray();
            // The first playback, with only Ckbedit on, is still scaled by 0.85.
            Assert.Equal((short)Math.Round(BitConverter.ToInt16(Sound, 2) * (double)0.85f), BitConverter.ToInt16(played, 2));
            // The second playback fills bytes 32000 onward of the speaker stream and equals the
            // recorded second unchanged, which is full volume.
            Assert.Equal(Sound.Take(32000), played.Skip(32000));
        }

        [Fact]
        public void EveryDeletePathRemovesTheNoteItsFilesAndTile() {
            for (int i = 0; i < 3; i++) {
                Record(1);
                Do("hold wrapPanel 0 编辑详细信息");
                Do("tap lp 0");
                ChoosePhoto();
                Do("appbar 保存");
                Do("hold wrapPanel 0 固定到主屏幕");
                // Only one note exists in each pass, so Last is the note just made.
                var note = App.VM.ItemsVoice.Last();
                Do("tap hbList");
                // Pass 0 deletes from the list, pass 1 from category 0's page, and pass 2 from the
                // play page while it plays.
                if (i == 0) Do("hold lstVoice 0 删除", "ok");
                if (i == 1) Do("tap lstTag 0");
                if (i == 1) Do("hold lstVoice 0 删除", "ok");
                if (i == 2) Do("tap lstVoice 0");
                if (i == 2) Do("tap imgPlay");
                if (i == 2) Do("wait 0.5");
                if (i == 2) Do("appbar 删除", "ok");
                Assert.Empty(App.VM.ItemsVoice);
                Assert.False(Store.FileExists(note.SavePath));
                // The deleted note's picture was the only file in the shared folder.
                Assert.Empty(Store.GetFileNames("Shared\\ShellContent\\*"));
                Assert.Empty(ShellTile.ActiveTiles);
                // A note deleted while it plays is heard no more.
                Do("wait 2");
                Assert.Equal(0, Phone.Speaker.Length);
                while (!Do("show").StartsWith("== VoiceNotes.MainPage")) Do("back");
            }
        }
    }
}
