using System;
using System.IO;

namespace EasyVideoWin.Tests
{
    /// <summary>
    /// Points the program's settings folder (under the application data folder: XDG_CONFIG_HOME
    /// on Linux) at a fresh temporary directory for each test, and back afterwards.
    /// </summary>
    public abstract class SettingsFolderTest : IDisposable
    {
        private readonly string _savedConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        protected readonly string _configHome = NewConfigHome();

        protected SettingsFolderTest()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);
        }

        public virtual void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _savedConfigHome);
            Directory.Delete(_configHome, true);
        }

        protected static string NewConfigHome()
        {
            string path = Path.Combine(Path.GetTempPath(), "evw-settings-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
