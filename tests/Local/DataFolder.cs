using System;
using System.IO;
using ProductionControl.Local;
using Xunit;

// Paths.Root is one static value, so tests that point it at their own folder run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProductionControl.Tests.Local
{
    /// <summary>Points Paths.Root at a new temporary Data folder and removes it afterwards.</summary>
    public sealed class DataFolder : IDisposable
    {
        readonly string previous = Paths.Root;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "pc-tests-" + Guid.NewGuid().ToString("N"));

        public DataFolder()
        {
            Paths.Root = Path.Combine(Folder, "Data");
        }

        public string Data { get { return Paths.Root; } }

        public void Dispose()
        {
            Paths.Root = previous;
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        }
    }
}
