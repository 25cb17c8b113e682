using System;
using System.IO;
using Xunit;

// The tests change the working folder, which the program's relative paths rest on.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Maestro.CashRegister.App.Tests
{
    /// <summary>
    /// A new empty folder, made the working folder for one test: root\work, with root free for
    /// files beside it.
    /// </summary>
    public sealed class WorkingFolder : IDisposable
    {
        private readonly string previous = Directory.GetCurrentDirectory();

        public WorkingFolder()
        {
            Root = Path.Combine(Path.GetTempPath(), "maestro-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Root, "work"));
            Directory.SetCurrentDirectory(Path.Combine(Root, "work"));
        }

        public string Root { get; private set; }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(Root, true);
        }
    }
}
