/*
 * Base for tests that need isolated settings: each test instance creates a new, uniquely named
 * temporary root and points XDG_CONFIG_HOME beneath it. It also sets invariant cultures on the
 * current thread, and Dispose deletes the root.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace prileren.Tests
{
    /// <summary>
    /// Points %AppData% (XDG_CONFIG_HOME under Mono) at a fresh temporary folder and fixes the culture.
    /// </summary>
    public abstract class TempAppData : IDisposable
    {
        protected readonly string Root;

        protected TempAppData()
        {
            Root = Path.Combine(Path.GetTempPath(), "prileren-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
        }

        public virtual void Dispose()
        {
            // Errors while deleting are swallowed, so a file still held open cannot fail a test
            // that has already passed.
            try { Directory.Delete(Root, true); } catch { }
        }
    }
}
