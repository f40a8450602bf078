using System;
using SOLRELIO.DortaTro.WPFCore;
using Xunit;

namespace MVScheduler.Tests
{
    /// <summary>
    /// The COM entry: the AMS launch XML and the MV application's "add this test to the scheduler"
    /// XML, as the add-task window turns it into a task.
    /// </summary>
    public class LaunchTests
    {
        [Fact]
        public void AmsLaunchXmlGivesUserName()
        {
            AMSComLaunch launch = new AMSComLaunch();
            GC.SuppressFinalize(launch);
            string amsXml = "<AMSDATA><AMSUSERNAME>jsmith</AMSUSERNAME><AMSTAG>FT-101</AMSTAG></AMSDATA>";

            Assert.Equal("jsmith", launch.GetAmsDataFromXml(amsXml, "AMSUSERNAME"));
            Assert.Null(launch.GetAmsDataFromXml(amsXml, "PROTOCOL"));
            Assert.Null(launch.GetAmsDataFromXml("<A></B><B>", "B"));
        }

        /// <summary>
        /// The COM calls keep the request for the window. Opening the window needs WPF, which Mono
        /// lacks (PresentationFramework does not load), so only what comes before it runs here.
        /// </summary>
        [Fact]
        public void ComEntryKeepsRequest()
        {
            AMSComLaunch launch = new AMSComLaunch();
            GC.SuppressFinalize(launch);
            string addTaskXml = "<AddTask><AmsTag>FT-101</AmsTag></AddTask>";

            Record.Exception(() => launch.AddTasktoSchedule("jsmith", addTaskXml));
            Assert.True(AMSComLaunch.LaunchAddTask);
            Assert.Equal("jsmith", AMSComLaunch.AMSUserName);
            Assert.Equal(addTaskXml, AMSComLaunch.AmsData);

            Record.Exception(() => launch.launchSnapOn("Launch", "<AMSDATA><AMSUSERNAME>ams1</AMSUSERNAME></AMSDATA>"));
            Assert.Equal("ams1", AMSComLaunch.AMSUserName);
        }

        /// <summary>
        /// The XML 008 sends (values unescaped) gives a task for the listed device with its test
        /// and customer info; a tag the service does not list keeps the sent protocol.
        /// </summary>
        [Fact]
        public void AddTaskXmlFromMVGivesTask()
        {
            string xml = @"<?xml version=""1.0""?><AddTask><AmsTag>FT-101</AmsTag><AmsUsername>jsmith</AmsUsername><Protocol>hart</Protocol><TestName>Weekly check</TestName><TestNote>after repair</TestNote><Owner>Plant & Co</Owner><CompanyName>ACME</CompanyName><ContactName>Jo</ContactName><Telephone>555</Telephone></AddTask>";
            AMSDeviceInfoList devices = new AMSDeviceInfoList();
            devices.Add(new AMSDeviceInfo() { AMSTag = "FT-101", AMSId = "17", Protocol = "hart", Status2 = "" });

            MeterVerificationTaskDefinition task = TaskBuilder.CreateTaskFromLaunchXml(xml, devices);

            Assert.Equal("FT-101", task.Name);
            Assert.Same(devices["FT-101"], task.AMSDeviceInfo);
            Assert.Equal("Weekly check", task.MeterVerificationTestInfo.TestName);
            Assert.Equal("after repair", task.MeterVerificationTestInfo.TestNote);
            Assert.Equal("Plant & Co", task.MeterVerificationCustomerInfo.InstrumentOwner);
            Assert.Equal("555", task.MeterVerificationCustomerInfo.ContactNumber);
            Assert.Equal("ff", TaskBuilder.CreateTaskFromLaunchXml(xml.Replace("FT-101", "PT-7").Replace(">hart<", ">ff<"), devices).AMSDeviceInfo.Protocol);
        }
    }
}
