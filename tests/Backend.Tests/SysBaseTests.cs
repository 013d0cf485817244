/*
 * Checks that a SysBase subclass calls its own config reload method when its level-one config file
 * is rewritten. WatchedSys returns fixed values for the settings SysBase needs. It reads its
 * config folder from a static field, and its method with the watcher-style name only sets an
 * event. The test builds a temporary config tree, constructs the class against a missing folder
 * and then a real one, rewrites the file and waits for the event.
 */
using System;
using System.IO;
using System.Threading;
using incbase;
using incbase.Ini;
using Xunit;

namespace Backend.Tests
{
    public class SysBaseTests
    {
        private class WatchedSys : SysBase
        {
            /// <summary>
            /// Static, so the test can set the folder before each constructor runs.
            /// </summary>
            public static string Folder;
            /// <summary>
            /// Set only by the method below, so a successful wait proves that SysBase invoked it.
            /// </summary>
            public readonly ManualResetEventSlim Reloaded = new ManualResetEventSlim();
            public override int ServerCode { get { return 1; } }
            public override string ProjectName { get { return "P"; } }
            public override ConfigBase.DatabaseBase DBDefault { get { return null; } }
            public override bool IsDebug { get { return true; } }
            public override void Func_Init() { }
            public override string PathConfigBase { get { return Folder; } }

            public void fsw_config_ini_lv1_P()
            {
                Reloaded.Set();
            }
        }

        [Fact]
        public void RewritingTheLv1ConfigRunsItsFswMethod()
        {
            // The trailing slash is needed because the paths below are joined to it with plain
            // string concatenation.
            string folder = Path.Combine(Path.GetTempPath(), "sys" + Guid.NewGuid().ToString("N")) + "/";
            // Directory 1 matches ServerCode, and the P in the file name matches ProjectName.
            Directory.CreateDirectory(folder + "1/lv1");
            string file = folder + "1/lv1/ini_lv1_P.config";
            File.WriteAllText(file, "{\"a\":1}");
            try
            {
                // With no config folder there is nothing to watch, and it still constructs.
                WatchedSys.Folder = folder + "none/";
                new WatchedSys();

                WatchedSys.Folder = folder;
                WatchedSys sys = new WatchedSys();
                File.WriteAllText(file, "{\"a\":2}");
                // Times out as a failure after ten seconds instead of hanging if no reload ever
                // happens.
                Assert.True(sys.Reloaded.Wait(10000));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
