// Stand-in for the Windows Script Host's shortcuts (the IWshRuntimeLibrary COM interop), which
// does not exist outside Windows. A shortcut is kept as a plain text file of "Property=value"
// lines instead of a binary .lnk, so that Save writes the properties and CreateShortcut on an
// existing file reads them back.
using System.Collections.Generic;
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Description { get; set; }

        string Arguments { get; set; }

        string WorkingDirectory { get; set; }

        string TargetPath { get; set; }

        string IconLocation { get; set; }

        void Save();
    }

    public class WshShell
    {
        /// <summary>
        /// This stub accepts any path, whereas the Windows Script Host's CreateShortcut raises an
        /// error for a path that does not end in .lnk or .url.
        /// </summary>
        public IWshShortcut CreateShortcut(string pathLink)
        {
            var shortcut = new WshShortcut(pathLink);
            if (File.Exists(pathLink))
            {
                shortcut.Load();
            }
            return shortcut;
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string path;

        public WshShortcut(string path)
        {
            this.path = path;
        }

        public string Description { get; set; }

        public string Arguments { get; set; }

        public string WorkingDirectory { get; set; }

        public string TargetPath { get; set; }

        public string IconLocation { get; set; }

        public void Save()
        {
            File.WriteAllLines(path, new[]
            {
                "Description=" + Description,
                "Arguments=" + Arguments,
                "WorkingDirectory=" + WorkingDirectory,
                "TargetPath=" + TargetPath,
                "IconLocation=" + IconLocation
            });
        }

        internal void Load()
        {
            var values = new Dictionary<string, string>();
            foreach (var line in File.ReadAllLines(path))
            {
                var separator = line.IndexOf('=');
                if (separator > 0)
                {
                    values[line.Substring(0, separator)] = line.Substring(separator + 1);
                }
            }
            values.TryGetValue("Description", out var description);
            values.TryGetValue("Arguments", out var arguments);
            values.TryGetValue("WorkingDirectory", out var workingDirectory);
            values.TryGetValue("TargetPath", out var targetPath);
            values.TryGetValue("IconLocation", out var iconLocation);
            Description = description;
            Arguments = arguments;
            WorkingDirectory = workingDirectory;
            TargetPath = targetPath;
            IconLocation = iconLocation;
        }
    }
}
