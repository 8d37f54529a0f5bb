using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The model keeps its configuration, time line and logs in singletons, so the tests run one at
// a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Xcam.Tests
{
    internal static class TestSetup
    {
        /// <summary>The tests run from the repository root, as a user starts the program.</summary>
        [ModuleInitializer]
        internal static void RunFromRepositoryRoot()
        {
            Directory.SetCurrentDirectory(Repo.Root);
        }
    }
}
