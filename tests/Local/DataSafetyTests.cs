/*
 * Covers the two operations that protect or clear local data. Backup.Create zips the whole Data
 * folder into a new archive. CheckReset.Execute copies every inspection file to a backup folder
 * beside the executable, writes a list of what it copied, then empties the acts, trash and
 * counters and deletes those files. Both are checked for refusing bad targets and for leaving data
 * as it was when a file is locked or saving fails. BesideExe records what already exists beside
 * the executable and deletes whatever a test adds.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ProductionControl.Local;
using Xunit;

namespace ProductionControl.Tests.Local
{
    public class DataSafetyTests
    {
        /// <summary>
        /// Creates the parent folders first so a file can be written at any depth, and returns the
        /// path for later checks.
        /// </summary>
        static string Put(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void BackupZipsEverythingUnderData()
        {
            using (var data = new DataFolder())
            {
                Put(Path.Combine(data.Data, "state.json"), "{}");
                Put(Path.Combine(data.Data, "photos", "a", "p.jpg"), "фото");
                // A sibling whose name starts like the Data folder is outside it.
                string zip = Path.Combine(data.Folder, "Data.zip");
                Backup.Create(zip);
                // The archive is the only file written into data.Folder.
                Assert.Equal(new[] { zip }, Directory.GetFiles(data.Folder));
                string copy = Path.Combine(data.Folder, "copy");
                ZipFile.ExtractToDirectory(zip, copy);
                // Both files are in the archive, the photo under its path relative to Data.
                Assert.Equal(2, Directory.GetFiles(copy, "*", SearchOption.AllDirectories).Length);
                Assert.Equal("фото", File.ReadAllText(Path.Combine(copy, "photos", "a", "p.jpg")));
            }
        }

        [Fact]
        public void BackupRefusesATargetInsideDataAnExistingFileAndMissingData()
        {
            using (var data = new DataFolder())
            {
                string existing = Path.Combine(data.Folder, "old.zip");
                // With no Data folder yet, the backup fails before anything is written.
                Assert.Throws<DirectoryNotFoundException>(() => Backup.Create(existing));
                Put(Path.Combine(data.Data, "state.json"), "{}");
                // A target inside Data is refused, and its folder is not created.
                Assert.Throws<InvalidDataException>(() => Backup.Create(Path.Combine(data.Data, "backups", "b.zip")));
                Assert.False(Directory.Exists(Path.Combine(data.Data, "backups")));
                Put(existing, "прежний");
                // An existing archive is not overwritten: the call throws and the old contents
                // stay.
                Assert.Throws<IOException>(() => Backup.Create(existing));
                Assert.Equal("прежний", File.ReadAllText(existing));
                Assert.Single(Directory.GetFiles(data.Folder));
            }
        }

        // CheckReset writes beside the executable; whatever a test adds there is removed.
        static void BesideExe(Action<string, string> test)
        {
            string exports = ExportFolder.DirectoryPath(), backups = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Резервные копии");
            // Folders that did not exist before the test are removed entirely afterwards.
            var folders = new[] { exports, backups }.Where(d => !Directory.Exists(d)).ToList();
            // Entries present before the test are kept; only the ones it adds are deleted in the
            // finally block.
            var before = new[] { exports, backups }.Where(Directory.Exists).SelectMany(Directory.GetFileSystemEntries).ToList();
            try { test(exports, backups); }
            finally
            {
                foreach (string entry in new[] { exports, backups }.Where(Directory.Exists).SelectMany(Directory.GetFileSystemEntries).Except(before))
                    if (Directory.Exists(entry)) Directory.Delete(entry, true); else File.Delete(entry);
                foreach (string folder in folders) if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ClearingAllInspectionsBacksUpThenClearsStateAndFiles()
        {
            BesideExe((exports, backups) =>
            {
                using (var data = new DataFolder())
                {
                    var state = Store.Load();
                    var act = Defaults.NewAct();
                    ActNumbering.Assign(state, act);
                    state.Acts.Add(act);
                    state.DeletedActs = new System.Collections.Generic.List<Act> { Defaults.NewAct() };
                    // Saved twice so that both state.json and state.json.bak exist for the reset
                    // to back up.
                    Store.Save(state);
                    Store.Save(state);
                    string photo = Put(Path.Combine(data.Data, "photos", act.Id, "p.jpg"), "фото");
                    string release = Put(Path.Combine(data.Data, "releases", act.Id, "1", "act.docx"), "выпуск");
                    string word = Put(Path.Combine(exports, "a.docx"), "word");
                    string other = Put(Path.Combine(exports, "a.txt"), "прочее");

                    // Returns the backup folder it created.
                    string folder = CheckReset.Execute(state);

                    Assert.StartsWith(Path.Combine(backups, "Перед очисткой "), folder);
                    var manifest = File.ReadAllLines(Path.Combine(folder, "Состав резервной копии.txt"));
                    // Five files were copied: the photo, the release, the .docx export and both
                    // state files; a.txt is not among them.
                    Assert.Equal(5, manifest.Length);
                    foreach (string path in new[] { photo, release, word, Path.Combine(data.Data, "state.json"), Path.Combine(data.Data, "state.json.bak") })
                    {
                        string line = manifest.Single(l => l.EndsWith(" — " + path));
                        // Each list line starts with the copy's file name inside the backup
                        // folder, up to the first space, and ends with " — " and the original
                        // path.
                        Assert.True(File.Exists(Path.Combine(folder, line.Substring(0, line.IndexOf(' ')))));
                    }
                    Assert.Empty(state.Acts);
                    Assert.Empty(state.DeletedActs);
                    Assert.Empty(state.ActNumberCounters);
                    Assert.Empty(Store.Load().Acts);
                    // The .bak is rewritten too, so the cleared act's id is gone from both state
                    // files.
                    Assert.DoesNotContain(act.Id, File.ReadAllText(Path.Combine(data.Data, "state.json.bak")));
                    Assert.False(File.Exists(photo) || File.Exists(release) || File.Exists(word));
                    // In the exports folder only the .docx is removed; a.txt stays.
                    Assert.True(File.Exists(other));
                }
            });
        }

        [Fact]
        public void ClearingStopsOnALockedFileAndRollsBackWhenSavingFails()
        {
            BesideExe((exports, backups) =>
            {
                using (var data = new DataFolder())
                {
                    var state = Store.Load();
                    var act = Defaults.NewAct();
                    state.Acts.Add(act);
                    string photo = Put(Path.Combine(data.Data, "photos", act.Id, "p.jpg"), "фото");
                    int copies = Directory.Exists(backups) ? Directory.GetDirectories(backups).Length : 0;
                    // The photo is opened with no sharing, so copying or deleting it fails.
                    using (File.Open(photo, FileMode.Open, FileAccess.Read, FileShare.None))
                        Assert.ThrowsAny<IOException>(() => CheckReset.Execute(state));
                    // The failed reset leaves no new backup folder behind and keeps the act in
                    // state.
                    Assert.Equal(copies, Directory.Exists(backups) ? Directory.GetDirectories(backups).Length : 0);
                    Assert.Same(act, state.Acts.Single());

                    // A folder in place of state.json makes every save fail.
                    Directory.CreateDirectory(Path.Combine(data.Data, "state.json"));
                    Assert.ThrowsAny<IOException>(() => CheckReset.Execute(state));
                    Assert.Same(act, state.Acts.Single());
                    // When the save fails, the act is back in state and its photo is not deleted.
                    Assert.True(File.Exists(photo));
                }
            });
        }
    }
}
