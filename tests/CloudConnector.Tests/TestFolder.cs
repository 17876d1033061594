using System;
using System.IO;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CloudConnector.Tests
{
    /// <summary>
    /// A temporary folder for one test, which also holds the user's data folder (the cloud folder's
    /// parent) and desktop; under Mono they follow XDG_DATA_HOME and XDG_DESKTOP_DIR.
    /// </summary>
    public sealed class TestFolder : IDisposable
    {
        public TestFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Desktop);
            Directory.CreateDirectory(System.IO.Path.Combine(Path, "data"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", System.IO.Path.Combine(Path, "data"));
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Desktop);
        }

        public string Path { get; }

        public string Desktop => System.IO.Path.Combine(Path, "desktop");

        public string CloudFolder => MainViewModel.GetPathToQuataRenCloudFolder();

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", null);
            Directory.Delete(Path, true);
        }
    }
}
