using System;
using System.IO;
using EvleLio.Utils;
using Xunit;

namespace FSMobileApp.Tests
{
    /// <summary>
    /// One database for the whole run, in a folder of its own, as the host sets it up.
    /// </summary>
    public class DatabaseFixture
    {
        public DatabaseFixture()
        {
            var folder = Path.Combine(Path.GetTempPath(), "fsmobile-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("FSMOBILE_DATA_DIR", folder);
            SharedCodeUtils.DatabasePath_iOS = folder;
            DataManager.Instance.InitialiseDatabaseService();
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<DatabaseFixture> { }
}
