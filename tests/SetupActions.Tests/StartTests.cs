/*
 * These tests check the program's entry point: with no arguments it logs that and exits 1, while
 * an unknown action is logged by name and still exits 0.
 */
using Xunit;

namespace SetupActions.Tests
{
    public class StartTests
    {
        [Fact]
        public void NoArguments_ExitsOneAndLogs()
        {
            using var installation = new Installation();

            Assert.Equal(1, installation.Run());
            Assert.Contains("No arguments into SetupActions", installation.Log);
        }

        [Fact]
        public void UnknownAction_ExitsZeroAndLogs()
        {
            using var installation = new Installation();

            Assert.Equal(0, installation.Run("Frobnicate"));
            Assert.Contains("Unknown argument to SetupActions: 'Frobnicate'", installation.Log);
        }
    }
}
