/*
 * Tests drive Global's task-sync methods against a fake scheduler service set as the WCF channel
 * proxy, checking the service calls recorded, the shared task list and how often TaskListModified
 * fires. Each test instance's constructor swaps in a fresh connection and an empty list and
 * subscribes its own counter. The "Global" collection keeps these tests from running in parallel
 * with other tests in that collection.
 */
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.DortaTro.WPFCore;
using Xunit;

namespace MVScheduler.Tests
{
    /// <summary>
    /// Global keeps the scheduler's task list in step with the service: add, update, remove and the
    /// whole-list diff of the add-task window.
    /// </summary>
    [Collection("Global")]
    public class GlobalTaskSyncTests
    {
        private readonly FakeSchedulerService _Service = new FakeSchedulerService();
        /// <summary>
        /// Counts TaskListModified raises within this test only, since the handler added in the
        /// constructor closes over this instance.
        /// </summary>
        private int _Modified;

        public GlobalTaskSyncTests()
        {
            // Every service call made through Global now lands in _Service.Calls, which the
            // assertions compare as "Method id" strings.
            Global.WCFConnection = new WCFClient() { _ChannelProxy = _Service };
            Global.TaskDefinitionList = new SnapOnTaskDefinitionList();
            Global.TaskListModified += () => _Modified++;
        }

        private static MeterVerificationTaskDefinition Task(string id)
        {
            return new MeterVerificationTaskDefinition() { ID = id, Name = "FT-" + id };
        }

        [Fact]
        public void AddThenUpdateGoesToServiceAndList()
        {
            Global.UpdateOrCreateTask(Task("1"));
            MeterVerificationTaskDefinition changed = Task("1");
            changed.MVOutputType = 2;
            // The same ID a second time goes out as UpdateTask, not AddTask, and the list entry is
            // replaced by the new object.
            Global.UpdateOrCreateTask(changed);

            Assert.Equal(new[] { "AddTask 1", "UpdateTask 1" }, _Service.Calls);
            Assert.Same(changed, Global.TaskDefinitionList["1"]);
            Assert.Equal(2, _Modified);
        }

        [Fact]
        public void RefusedAddLeavesListAndRaisesNothing()
        {
            // A refused add must leave the list untouched and raise no event.
            _Service.Accept = false;
            Global.UpdateOrCreateTask(Task("1"));

            Assert.Empty(Global.TaskDefinitionList);
            Assert.Equal(0, _Modified);
        }

        [Fact]
        public void RemoveTakesTaskOffServiceAndList()
        {
            MeterVerificationTaskDefinition task = Task("1");
            Global.UpdateOrCreateTask(task);
            Global.RemoveTask(task);

            Assert.Contains("RemoveTask 1", _Service.Calls);
            Assert.Empty(Global.TaskDefinitionList);
            // The add and the remove each raise one event, giving 2.
            Assert.Equal(2, _Modified);
        }

        /// <summary>
        /// The window's list against the current one: a task left out is removed on the service, a
        /// new task is added, a changed task or group (here a device left out) replaces the old,
        /// and the merged list is sent.
        /// </summary>
        [Fact]
        public void TaskListDiffRemovesAddsAndReplaces()
        {
            MeterVerificationGroupTaskDefinition group = new MeterVerificationGroupTaskDefinition() { ID = "G", Name = "Line 1" };
            group.DeviceList.Add(Task("G1"));
            group.DeviceList.Add(Task("G2"));
            foreach (SnapOnTaskDefinition task in new SnapOnTaskDefinition[] { Task("1"), Task("2"), group })
                Global.TaskDefinitionList.Add(task);

            MeterVerificationGroupTaskDefinition newGroup = new MeterVerificationGroupTaskDefinition() { ID = "G", Name = "Line 1" };
            newGroup.DeviceList.Add(Task("G1"));
            MeterVerificationTaskDefinition changed = Task("2");
            changed.Name = "FT-renamed";
            // Current 1, 2, G against new 2, G, 3: task 1 is missing, so one RemoveTask goes out;
            // the rest is sent as one AddOrUpdateTaskList in the window's order and raises a
            // single event.
            Global.UpdateOrCreateTaskList(new List<SnapOnTaskDefinition>() { changed, newGroup, Task("3") });

            Assert.Equal(new[] { "RemoveTask 1", "AddOrUpdateTaskList 2,G,3" }, _Service.Calls);
            Assert.Same(changed, Global.TaskDefinitionList["2"]);
            Assert.Equal(new[] { "G1" }, ((MeterVerificationGroupTaskDefinition)Global.TaskDefinitionList["G"]).DeviceList.Select(d => d.ID));
            Assert.Equal(new[] { "G1" }, ((MeterVerificationGroupTaskDefinition)_Service.Tasks["G"]).DeviceList.Select(d => d.ID));
            Assert.Equal(1, _Modified);
        }
    }
}
