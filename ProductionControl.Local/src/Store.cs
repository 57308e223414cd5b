using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization.Json;

namespace ProductionControl.Local {
    /// <summary>
    /// The whole saved state: Data/state.json, with the previous copy kept as state.json.bak.
    /// </summary>
    public static class Store {
        static string StatePath { get { return Path.Combine(Paths.Root, "state.json"); } }

        // RootLocatedPhotoEntry is named so that a derived photo entry round-trips through a
        // PhotoEntry list.
        static DataContractJsonSerializer Serializer() {
            return new DataContractJsonSerializer(typeof(AppState), new[] { typeof(RootLocatedPhotoEntry) });
        }

        /// <summary>
        /// First start gives an empty state; the migrations in Startup fill the rest. A file that
        /// can't be read or fails validation throws InvalidDataException and is left as it is.
        /// </summary>
        public static AppState Load() {
            string path = StatePath;
            if (!File.Exists(path))
                return new AppState { Acts = new ObservableCollection<Act>(), OwnTemplates = new List<CatalogEntry>() };
            try {
                AppState state;
                using (FileStream stream = File.OpenRead(path))
                    state = (AppState)Serializer().ReadObject(stream);
                if (state == null || state.Acts == null) throw new InvalidDataException("Файл состояния пуст.");
                foreach (Act act in state.Acts) {
                    ActValidation.Validate(act);
                    ActLogicValidation.Validate(act);
                }
                return state;
            } catch (Exception error) {
                throw new InvalidDataException(RecoveryMessage.For(path, "Не удалось прочитать сохранённые данные: " + error.Message), error);
            }
        }

        /// <summary>
        /// The current file becomes state.json.bak, then the new state replaces state.json. Throws
        /// on failure, so callers can roll back.
        /// </summary>
        public static void Save(AppState state) {
            Directory.CreateDirectory(Paths.Root);
            string path = StatePath;
            if (File.Exists(path)) File.Copy(path, path + ".bak", true);
            ExportFile.Write(path, stream => Serializer().WriteObject(stream, state));
        }
    }
}
