using NUnit.Framework;
namespace manifestDependencyBackupTool.Tests
{
    public class ProgramTests
    {
        [Test]
        public void Trivial() { Assert.That(1, Is.EqualTo(1)); }
    }
}
