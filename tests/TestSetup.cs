using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// Windows Forms under Mono (X11 driver, libgdiplus with pango) is not thread-safe: test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestFramework("CMOSMEATools.Tests.TestSetup", "CMOSMEATools.Tests")]

namespace CMOSMEATools.Tests
{
    /// <summary>
    /// The xunit framework with one setting for the whole test assembly, made before any test runs.
    /// </summary>
    public class TestSetup : XunitTestFramework
    {
        /// <summary>
        /// Under Mono every new control installs a Windows Forms synchronization context on its thread, replacing
        /// the test's own; nothing pumps its queue here, so an await after it (in that test or a later one run on
        /// the same thread) would never resume. The tests create their controls without it.
        /// </summary>
        public TestSetup(IMessageSink messageSink)
            : base(messageSink)
        {
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }
    }
}
