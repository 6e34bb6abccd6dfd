/*
 * Checks that the generated version constants agree: IsDirtyString mirrors IsDirty, Commit is a
 * prefix of Sha, and SemVer takes its major and minor parts from BaseVersion.
 */
using Xunit;

namespace Normevio.Tests
{
    public class ThisAssemblyTests
    {
        [Fact]
        public void VersionConstantsAreInStep()
        {
            Assert.Equal(ThisAssembly.Git.IsDirty ? "true" : "false", ThisAssembly.Git.IsDirtyString);
            Assert.StartsWith(ThisAssembly.Git.Commit, ThisAssembly.Git.Sha);
            // SemVer.Patch carries the commit count, not BaseVersion.Patch.
            Assert.Equal(ThisAssembly.Git.Commits, ThisAssembly.Git.SemVer.Patch);
            Assert.Equal(ThisAssembly.Git.BaseVersion.Major, ThisAssembly.Git.SemVer.Major);
            Assert.Equal(ThisAssembly.Git.BaseVersion.Minor, ThisAssembly.Git.SemVer.Minor);
        }
    }
}
