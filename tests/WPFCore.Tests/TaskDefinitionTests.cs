using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using System.Xml.Serialization;
using SOLRELIO.DortaTro.WPFCore;
using Xunit;

namespace WPFCore.Tests
{
    /// <summary>
    /// Task definitions as the service keeps them in TaskDefinitions.xml (XmlSerializer, with the
    /// definition types as extra types) and as it sends them to clients (data contracts).
    /// </summary>
    public class TaskDefinitionTests
    {
        private static MeterVerificationTaskDefinition Device(string id, string tag)
        {
            var trigger = new TriggerSettingsWeekly { TriggerTime = new DateTime(2025, 1, 6, 10, 0, 0), Enabled = true };
            trigger.DaysOfWeek[(int)DayOfWeek.Thursday] = true;
            var info = new AMSDeviceInfo { AMSTag = tag, AMSId = "0026" + id, Protocol = "HART", DeviceProperty = new AMSDeviceInfoProperty() };
            info.DeviceProperty["Range"] = "0-10";
            return new MeterVerificationTaskDefinition
            {
                ID = id, Name = tag, Enabled = true, Trigger = trigger, MVOutputType = 2, AMSDeviceInfo = info,
                MeterVerificationTestInfo = new MeterVerificationTestInfo("Weekly", "line 4") { GenerateReport = true },
                MeterVerificationCustomerInfo = new MeterVerificationCustomerInfo("Plant", "ACME", "Ann", "555"),
            };
        }

        [Fact]
        public void DefinitionsRoundTripThroughTheTaskFileXml()
        {
            MeterVerificationTaskDefinition back = MeterVerificationTaskDefinition.FromXML(Device("1", "FT-101").ToXML());
            Assert.Equal("MVTaskExecuter", back.TaskExecuterName);
            Assert.Equal(2, back.MVOutputType);
            Assert.Equal("0-10", back.AMSDeviceInfo.DeviceProperty["Range"]);
            Assert.Equal("ACME", back.MeterVerificationCustomerInfo.CompanyName);
            Assert.True(back.MeterVerificationTestInfo.GenerateReport);
            var weekly = Assert.IsType<TriggerSettingsWeekly>(back.Trigger);
            Assert.True(weekly.DaysOfWeek[(int)DayOfWeek.Thursday]);
            Assert.Equal(new DateTime(2025, 1, 6, 10, 0, 0), weekly.TriggerTime);

            var group = new MeterVerificationGroupTaskDefinition { ID = "G", Name = "Line 4", Trigger = new TriggerSettingsDaily { Interval = 1 } };
            group.DeviceList.Add(Device("1", "FT-101"));
            group.DeviceList.Add(Device("2", "FT-102"));
            var serializer = new XmlSerializer(typeof(SnapOnTaskDefinition),
                new[] { typeof(MeterVerificationTaskDefinition), typeof(MeterVerificationGroupTaskDefinition) });
            var writer = new StringWriter();
            serializer.Serialize(writer, group);
            var groupBack = Assert.IsType<MeterVerificationGroupTaskDefinition>(serializer.Deserialize(new StringReader(writer.ToString())));
            Assert.Equal(new[] { "FT-101", "FT-102" }, groupBack.DeviceList.ConvertAll(d => d.AMSDeviceInfo.AMSTag).ToArray());
            Assert.Equal(1, Assert.IsType<TriggerSettingsDaily>(groupBack.Trigger).Interval);
        }

        [Fact]
        public void TaskListCrossesTheWireWithItsDefinitionTypes()
        {
            var list = new SnapOnTaskDefinitionList();
            var group = new MeterVerificationGroupTaskDefinition { ID = "G", Name = "Line 4", Trigger = new TriggerSettingsDaily() };
            group.DeviceList.Add(Device("1", "FT-101"));
            list.Add(group);
            list.Add(Device("2", "FT-102"));

            var serializer = new DataContractSerializer(typeof(SnapOnTaskDefinitionList));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, list);
            stream.Position = 0;
            var back = (SnapOnTaskDefinitionList)serializer.ReadObject(stream);

            Assert.Equal("FT-101", Assert.IsType<MeterVerificationGroupTaskDefinition>(back["G"]).DeviceList[0].AMSDeviceInfo.AMSTag);
            var device = Assert.IsType<MeterVerificationTaskDefinition>(back["2"]);
            Assert.IsType<TriggerSettingsWeekly>(device.Trigger);
            Assert.Equal("0-10", device.AMSDeviceInfo.DeviceProperty["Range"]);

            // GetTask answers through its interface type, with the known types its contract names.
            OperationDescription getTask = ContractDescription.GetContract(typeof(ISchedulerService)).Operations.Find("GetTask");
            var reply = new DataContractSerializer(typeof(ISnapOnTaskDefinition), getTask.KnownTypes);
            stream = new MemoryStream();
            reply.WriteObject(stream, device);
            stream.Position = 0;
            Assert.Equal("FT-102", Assert.IsType<MeterVerificationTaskDefinition>(reply.ReadObject(stream)).AMSDeviceInfo.AMSTag);
        }
    }
}
