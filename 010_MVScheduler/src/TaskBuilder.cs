using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.DortaTro.WPFCore;

namespace MVScheduler
{
    /// <summary>
    /// Builds the task definitions of the add/edit task windows: the schedule tree from and back to
    /// definitions, the trigger from the chosen repeat, and a task from the MV application's
    /// "add this test to the scheduler" request.
    /// </summary>
    public static class TaskBuilder
    {
        public const int Once = 0, Hourly = 1, Daily = 2, Weekly = 3, Monthly = 4;

        /// <summary>
        /// Devices the scheduler can verify: the service's AMS devices whose type code
        /// IsDeviceSupported accepts.
        /// </summary>
        public static List<AMSDeviceInfo> GetSupportedDevices(AMSDeviceInfoList devices)
        {
            return devices == null ? new List<AMSDeviceInfo>()
                : devices.Where(d => Global.IsDeviceSupported(Global.ParseAndGetDeviceTypeCode(d.AMSId, d.Protocol))).ToList();
        }

        /// <summary>
        /// A trigger that first fires at start (for weekly and monthly repeats, on the first chosen
        /// day from start on) and then repeats as chosen. days holds the weekdays (index 0 Sunday)
        /// or the days of the month (index 1 to 31).
        /// </summary>
        public static TriggerSettings CreateTrigger(int repeat, DateTime start, int interval, bool[] days)
        {
            TriggerSettings trigger;
            switch (repeat)
            {
                case Hourly:
                    trigger = new TriggerSettingsHourly() { Interval = interval };
                    break;
                case Daily:
                    trigger = new TriggerSettingsDaily() { Interval = interval };
                    break;
                case Weekly:
                    trigger = new TriggerSettingsWeekly() { DaysOfWeek = days };
                    for (int i = 0; i < 7 && !days[(int)start.DayOfWeek]; i++)
                        start = start.AddDays(1);
                    break;
                case Monthly:
                    trigger = new TriggerSettingsMonthly() { DaysOfMonth = days };
                    for (int i = 0; i < 62 && !days[start.Day]; i++)
                        start = start.AddDays(1);
                    break;
                default:
                    trigger = new TriggerSettingsDaily();
                    break;
            }
            trigger.TriggerTime = start;
            trigger.Enabled = true;
            return trigger;
        }

        /// <summary>
        /// The tree of the scheduled tasks: a Group node with its devices for each group, a Device
        /// node for each task of its own.
        /// </summary>
        public static List<TaskNode> CreateNodes(IEnumerable<SnapOnTaskDefinition> tasks)
        {
            List<TaskNode> nodes = new List<TaskNode>();
            foreach (SnapOnTaskDefinition task in tasks)
            {
                MeterVerificationGroupTaskDefinition group = task as MeterVerificationGroupTaskDefinition;
                if (group != null)
                {
                    TaskNode groupNode = new TaskNode() { Name = group.Name, NodeType = "Group", Definition = group };
                    foreach (MeterVerificationTaskDefinition device in group.DeviceList)
                        groupNode.Children.Add(CreateDeviceNode(device.AMSDeviceInfo, device, "DeviceUnderGroup"));
                    nodes.Add(groupNode);
                }
                else if (task is MeterVerificationTaskDefinition)
                {
                    MeterVerificationTaskDefinition device = (MeterVerificationTaskDefinition)task;
                    nodes.Add(CreateDeviceNode(device.AMSDeviceInfo, device, "Device"));
                }
            }
            return nodes;
        }

        public static TaskNode CreateDeviceNode(AMSDeviceInfo deviceInfo, MeterVerificationTaskDefinition definition, string nodeType)
        {
            return new TaskNode() { Name = deviceInfo.AMSTag, NodeType = nodeType, DeviceInfo = deviceInfo, Definition = definition };
        }

        /// <summary>
        /// The definitions of the tree. A node that already had a definition keeps it (a group gets
        /// its name and devices from the tree); a new node's definition takes the settings, with a
        /// new ID and the AMS tag as its name.
        /// </summary>
        public static List<SnapOnTaskDefinition> CreateTaskList(IEnumerable<TaskNode> nodes, MeterVerificationTaskDefinition settings)
        {
            List<SnapOnTaskDefinition> tasks = new List<SnapOnTaskDefinition>();
            foreach (TaskNode node in nodes)
            {
                if (node.NodeType == "Group")
                {
                    MeterVerificationGroupTaskDefinition group = node.Definition as MeterVerificationGroupTaskDefinition;
                    if (group == null)
                    {
                        group = new MeterVerificationGroupTaskDefinition();
                        ApplySettings(group, settings);
                    }
                    group.Name = node.Name;
                    group.DeviceList = node.Children.Select(child => child.Definition ?? CreateTask(child.DeviceInfo, settings)).ToList();
                    tasks.Add(group);
                }
                else
                {
                    tasks.Add(node.Definition ?? CreateTask(node.DeviceInfo, settings));
                }
            }
            return tasks;
        }

        public static MeterVerificationTaskDefinition CreateTask(AMSDeviceInfo deviceInfo, MeterVerificationTaskDefinition settings)
        {
            MeterVerificationTaskDefinition task = new MeterVerificationTaskDefinition();
            ApplySettings(task, settings);
            task.Name = deviceInfo.AMSTag;
            task.AMSDeviceInfo = deviceInfo;
            return task;
        }

        /// <summary>
        /// Copies the settings of the window (trigger, test, output, customer and e-mail info) into
        /// a definition; one that has no ID yet gets a new one, and is enabled.
        /// </summary>
        public static void ApplySettings(MeterVerificationTaskDefinition task, MeterVerificationTaskDefinition settings)
        {
            if (string.IsNullOrEmpty(task.ID))
            {
                task.ID = Guid.NewGuid().ToString();
                task.Enabled = true;
            }
            task.Trigger = settings.Trigger == null ? null : ObjectCopier.Clone(settings.Trigger);
            task.MVOutputType = settings.MVOutputType;
            task.MeterVerificationTestInfo = settings.MeterVerificationTestInfo;
            task.MeterVerificationCustomerInfo = settings.MeterVerificationCustomerInfo;
            task.MeterVerificationEmailAccountInfo = settings.MeterVerificationEmailAccountInfo;
        }

        /// <summary>
        /// The task the MV application asks for (its AddTask XML): the device of the AMS tag (from
        /// the service's device list when it is there), the test and the customer info.
        /// </summary>
        public static MeterVerificationTaskDefinition CreateTaskFromLaunchXml(string xml, AMSDeviceInfoList devices)
        {
            string amsTag = GetElementText(xml, "AmsTag");
            AMSDeviceInfo deviceInfo = devices == null ? null : devices.FirstOrDefault(d => d.AMSTag == amsTag);
            if (deviceInfo == null)
                deviceInfo = new AMSDeviceInfo() { AMSTag = amsTag, Protocol = GetElementText(xml, "Protocol") };
            MeterVerificationTaskDefinition task = new MeterVerificationTaskDefinition();
            task.Name = amsTag;
            task.AMSDeviceInfo = deviceInfo;
            task.MeterVerificationTestInfo = new MeterVerificationTestInfo(GetElementText(xml, "TestName"), GetElementText(xml, "TestNote"));
            task.MeterVerificationCustomerInfo = new MeterVerificationCustomerInfo(GetElementText(xml, "Owner"), GetElementText(xml, "CompanyName"),
                GetElementText(xml, "ContactName"), GetElementText(xml, "Telephone"));
            return task;
        }

        /// <summary>
        /// The text of the first element of that name; the MV application writes its values
        /// unescaped, so the text is taken as it stands.
        /// </summary>
        private static string GetElementText(string xml, string element)
        {
            int start = xml.IndexOf("<" + element + ">");
            int end = xml.IndexOf("</" + element + ">");
            if (start < 0 || end < start)
                return string.Empty;
            start += element.Length + 2;
            return xml.Substring(start, end - start);
        }
    }
}
