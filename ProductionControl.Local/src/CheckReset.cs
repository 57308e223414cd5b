/*
 * Removes every inspection after the user confirms, keeping a file backup first. Confirm saves,
 * asks, and on success calls Execute and switches the window to the empty view. Execute locks each
 * file to be removed, copies those files and the state files into a new timestamped folder, then
 * clears acts, deleted acts and numbering counters, saves the state and deletes the files. If
 * clearing fails, the old state and any deleted files are restored before the exception is
 * rethrown to Confirm, which logs and shows it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace ProductionControl.Local
{
  internal static class CheckReset
  {
    internal static void Confirm(UiContext ui)
    {
      if (!Saving.Save(ui, false)) return;
      int checks = ui.State.Acts.Count;
      int deleted = ui.State.DeletedActs == null ? 0 : ui.State.DeletedActs.Count;
      // No is the default button, so pressing Enter does not start the clearing.
      var answer = MessageBox.Show(ui.Window, "Полностью очистить программу от проверок?\n\nПроверок: " + checks + "; в восстановлении: " + deleted + ". Будут очищены их фотографии, выпуски и готовые Word/Excel в папке программы. Нумерация начнётся заново.\n\nКаталог нарушений и структура подразделений сохранятся. Перед очисткой программа сохранит резервную копию.", "Очистка всех проверок", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
      if (answer != MessageBoxResult.Yes) return;
      try
      {
        string backup = Execute(ui.State);
        PhotoPreview.Close(ui);
        EmptyActView.Clear(ui);
        ui.Find<System.Windows.Controls.TextBlock>("BottomStatus").Text = "Проверки очищены. Резервная копия: " + backup;
      }
      catch (Exception ex)
      {
        ErrorLog.Write(ex, "Очистка проверок");
        MessageBox.Show(ui.Window, ex.Message, "Очистка не выполнена");
      }
    }

    internal static string Execute(AppState state)
    {
      var files = Files();
      // Each file is opened exclusively and closed at once. If another process holds any of them,
      // this throws before anything is copied or changed.
      foreach (string path in files) using (var stream = File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
      string root = AppDomain.CurrentDomain.BaseDirectory;
      string backups = Path.Combine(root, "Резервные копии");
      // Six hex characters from a new GUID keep two resets in the same second from sharing a
      // folder.
      string folder = backups + Path.DirectorySeparatorChar +
        "Перед очисткой " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") +
        "-" + Guid.NewGuid().ToString("N").Substring(0, 6);
      Directory.CreateDirectory(folder);
      var stateFiles = new[] { Path.Combine(Paths.Root, "state.json"), Path.Combine(Paths.Root, "state.json.bak") }.Where(File.Exists);
      var backupSources = files.Concat(stateFiles).ToList();
      var copies = new Dictionary<string, string>();
      int index = 0;
      foreach (string path in backupSources)
      {
        // Copies are named by a five-digit running index plus the original extension, such as
        // 00000.jpg and 00001.docx. Files with equal names from different folders therefore cannot
        // collide. The manifest written below maps each copy back to its source path.
        string copy = Path.Combine(folder, index++.ToString("D5") + Path.GetExtension(path));
        File.Copy(path, copy, false);
        copies.Add(path, copy);
      }
      File.WriteAllLines(Path.Combine(folder, "Состав резервной копии.txt"), copies.Select(p => Path.GetFileName(p.Value) + " — " + p.Key), System.Text.Encoding.UTF8);
      // The old values are captured so the catch block can restore them. Acts is copied to a list
      // because Clear empties that same collection.
      var oldActs = state.Acts.ToList();
      var oldDeleted = state.DeletedActs;
      var oldCounters = state.ActNumberCounters;
      try
      {
        state.Acts.Clear();
        state.DeletedActs = new List<Act>();
        state.ActNumberCounters = new List<ActNumberCounter>();
        Store.Save(state);
        Store.Save(state);
        // Files are deleted only after the cleared state has been saved.
        foreach (string path in files) File.Delete(path);
        return folder;
      }
      catch
      {
        // An act is re-added only if it is missing, so acts that are still present are not
        // duplicated.
        foreach (var act in oldActs) if (!state.Acts.Contains(act)) state.Acts.Add(act);
        state.DeletedActs = oldDeleted;
        state.ActNumberCounters = oldCounters;
        // Only sources that no longer exist are copied back from the backup folder, so files that
        // were never deleted are left as they are.
        foreach (var copy in copies) if (!File.Exists(copy.Key)) File.Copy(copy.Value, copy.Key);
        Store.Save(state);
        throw;
      }
    }

    internal static List<string> Files()
    {
      var result = new List<string>();
      foreach (string folderName in new[] { "photos", "releases" })
      {
        string folder = Paths.Asset(folderName);
        if (Directory.Exists(folder)) result.AddRange(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
      }
      string exports = ExportFolder.DirectoryPath();
      if (Directory.Exists(exports)) result.AddRange(Directory.GetFiles(exports, "*", SearchOption.TopDirectoryOnly).Where(path => new[] { ".docx", ".xlsx" }.Contains(Path.GetExtension(path).ToLowerInvariant())));
      // Duplicates are removed ignoring case, as Windows paths do, so each file is locked, backed
      // up and deleted once.
      return result.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }
  }
}
