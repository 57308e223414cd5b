/*
 * Tests Store, which saves the whole AppState as state.json in the data folder of the DataFolder
 * scope and loads it back. Save keeps the previous file as state.json.bak. Load refuses a file it
 * cannot parse, or an act that fails validation, with InvalidDataException, and leaves the file
 * untouched.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using ProductionControl.Local;
using Xunit;

namespace ProductionControl.Tests.Local
{
    public class StoreTests
    {
        /// <summary>
        /// The act has one photo under a folder named by the act's id and one
        /// RootLocatedPhotoEntry, so loading must keep the subtype of each entry.
        /// </summary>
        static Act ActWithPhoto(string text)
        {
            var act = Defaults.NewAct();
            var row = Defaults.NewRow();
            row.Description = text;
            row.Photos.Add(new PhotoEntry { Id = "p1", RelativePath = "photos/" + act.Id + "/p1.jpg", Caption = "вид" });
            row.Photos.Add(new RootLocatedPhotoEntry { Id = "p2", RelativePath = "photos/p2.jpg" });
            act.Rows.Add(row);
            return act;
        }

        [Fact]
        public void SavedStateLoadsBackWithActsRowsAndPhotos()
        {
            using (var data = new DataFolder())
            {
                // A fresh data folder loads as an empty state, with no acts and no own templates.
                var state = Store.Load();
                Assert.Empty(state.Acts);
                Assert.Empty(state.OwnTemplates);
                state.Acts.Add(ActWithPhoto("Нет огнетушителя"));
                state.Acts.Add(ActWithPhoto("Загромождён проход"));
                Store.Save(state);

                var loaded = Store.Load();
                Assert.Equal(new[] { "Нет огнетушителя", "Загромождён проход" }, loaded.Acts.Select(a => a.Rows[0].Description));
                Assert.Equal(state.Acts[1].Id, loaded.Acts[1].Id);
                Assert.Equal("вид", loaded.Acts[0].Rows[0].Photos[0].Caption);
                // IsType checks the exact type, so this photo must come back as the subclass and
                // not as a plain PhotoEntry.
                Assert.IsType<RootLocatedPhotoEntry>(loaded.Acts[0].Rows[0].Photos[1]);
            }
        }

        [Fact]
        public void SaveKeepsThePreviousStateAsBak()
        {
            using (var data = new DataFolder())
            {
                var state = Store.Load();
                state.Acts.Add(ActWithPhoto("первая"));
                Store.Save(state);
                state.Acts[0].Rows[0].Description = "вторая";
                Store.Save(state);
                // After the second Save the backup holds the first content and state.json holds
                // the second.
                Assert.Contains("первая", File.ReadAllText(Path.Combine(data.Data, "state.json.bak")));
                Assert.Contains("вторая", File.ReadAllText(Path.Combine(data.Data, "state.json")));
            }
        }

        [Fact]
        public void DamagedOrInvalidStateIsRefusedNamingTheBakAndLeftAsItIs()
        {
            using (var data = new DataFolder())
            {
                var state = Store.Load();
                state.Acts.Add(ActWithPhoto("пункт"));
                Store.Save(state);
                // Saving twice leaves a .bak beside state.json, which is the file the error
                // message points to.
                Store.Save(state);
                string path = Path.Combine(data.Data, "state.json");
                File.WriteAllText(path, "{ не json");
                var error = Assert.Throws<InvalidDataException>(() => Store.Load());
                Assert.Contains("state.json.bak", error.Message);
                // Load refuses the damaged file without rewriting or replacing it.
                Assert.Equal("{ не json", File.ReadAllText(path));

                // A readable file whose act repeats a row id fails ActValidation.
                state.Acts[0].Rows.Add(state.Acts[0].Rows[0]);
                // Save writes the repeated row without complaint; only Load refuses it.
                Store.Save(state);
                Assert.Throws<InvalidDataException>(() => Store.Load());
            }
        }
    }
}
