/*
 * The tests check task actions that store each task as an XML file named after the task under
 * WindowsRoot/tasks. The XML is read as UTF-16. They cover adding, running and removing a logon
 * task, adding a task only once, and calls whose arguments match no accepted form.
 */
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace SetupActions.Tests
{
    public class ScheduledTaskTests
    {
        [Fact]
        public void AutoStart_AddsRunsAndRemovesTheLogOnTask()
        {
            using var installation = new Installation();
            var client = installation.Script(Path.Combine(installation.Root, "client", "client.sh"), "pwd > started");
            var task = Path.Combine(installation.WindowsRoot, "tasks", "Example Client.xml");

            // The Add form takes a task name and a command path.
            Assert.Equal(0, installation.Run("AutoStart", "Add", "Example Client", client));
            var xml = File.ReadAllText(task, Encoding.Unicode);
            Assert.Contains("<LogonTrigger>", xml);
            Assert.Contains($"<Command>{client}</Command>", xml);
            // An AutoStart task has empty arguments, and its working folder is the command's
            // folder.
            Assert.Contains("<Arguments></Arguments>", xml);
            Assert.Contains($"<WorkingDirectory>{Path.GetDirectoryName(client)}</WorkingDirectory>", xml);

            Assert.Equal(0, installation.Run("AutoStart", "Run", "Example Client"));
            var started = Path.Combine(Path.GetDirectoryName(client), "started");
            // Run returns before the task's script finishes, so the test waits up to 5000 ms. It
            // waits for non-empty content because the shell creates the file empty before pwd
            // writes to it.
            SpinWait.SpinUntil(() => File.Exists(started) && File.ReadAllText(started).Length > 0, 5000);
            Assert.Equal(Path.GetDirectoryName(client) + "\n", File.ReadAllText(started));

            Assert.Equal(0, installation.Run("AutoStart", "Remove", "Example Client"));
            Assert.False(File.Exists(task));
        }

        [Fact]
        public void ScheduleDbMaintainerTask_AddsTheNightlyTaskOnceAndRemovesIt()
        {
            using var installation = new Installation();
            var maintainer = Path.Combine(installation.Root, "DbMaintainer");
            var task = Path.Combine(installation.WindowsRoot, "tasks", "DbMaintainer.xml");

            Assert.Equal(0, installation.Run("ScheduleDbMaintainerTask", "Add", "DbMaintainer", maintainer));
            var xml = File.ReadAllText(task, Encoding.Unicode);
            Assert.Contains("<CalendarTrigger>", xml);
            Assert.Contains($"<Command>{maintainer}</Command>", xml);
            // The maintainer task, unlike AutoStart, is given the argument --ACS.
            Assert.Contains("<Arguments>--ACS</Arguments>", xml);

            // Adding a task name that already exists fails with a non-zero exit code.
            Assert.NotEqual(0, installation.Run("ScheduleDbMaintainerTask", "Add", "DbMaintainer", maintainer));

            Assert.Equal(0, installation.Run("ScheduleDbMaintainerTask", "Remove", "DbMaintainer"));
            Assert.False(File.Exists(task));
        }

        [Theory]
        [InlineData("AutoStart", "Add", "Example Client")]
        [InlineData("ScheduleDbMaintainerTask", "Remove", "DbMaintainer", "extra")]
        public void TaskActions_ArgumentsThatMatchNoForm_ExitOne(params string[] arguments)
        {
            using var installation = new Installation();

            Assert.Equal(1, installation.Run(arguments));
            Assert.False(Directory.Exists(installation.WindowsRoot));
        }
    }
}
