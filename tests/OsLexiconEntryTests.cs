using System;
using System.IO;
using Velneto.LorsaTix.OS.Lexicon;
using Velneto.LorsaTix.OS.Xml;
using Xunit;

namespace Velneto.LorsaTix.Tests
{
    /// <summary>
    /// OsLexiconEntry over the device stand-in (out/solrodor/device.dll): a task each way and a callback.
    /// </summary>
    public class OsLexiconEntryTests
    {
        private static readonly string Device = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(OsLexiconEntryTests).Assembly.Location), "..", "solrodor", "device.dll"));

        [Fact]
        public void TaskAndCallbackGoThroughTheLibrary()
        {
            var entry = new OsLexiconEntry();
            Assert.False(entry.Load(Device + ".missing", "DeviceEvent"));
            Assert.False(entry.Load(Device, "NoSuchEntry"));
            Assert.True(entry.Load(Device, "DeviceEvent", "APP", "DEV"));
            string got = null;
            int user = 0;
            try
            {
                var open = new OsXmlTask.Command("interfaceopen");
                open.Arguments.Add(new OsXmlTask.Argument("callername", "test"));
                open.Arguments.Add(entry.SetEventCallback((xml, arg) => { got = xml; user = arg; return 5; }, false, "monitor", "events", 42));
                OsXmlTask reply = entry.SendTask(new OsXmlTask(7, open));
                Assert.Equal(7, reply.ReplyId);
                Assert.Equal(OsXmlTask.Status.Success, reply.ReplyStatus);

                Assert.Equal(OsXmlTask.Status.Fail, entry.SendTask(new OsXmlTask(8, new OsXmlTask.Command("registerend"))).ReplyStatus);

                reply = entry.SendTask(new OsXmlTask(9, new OsXmlTask.Command("raiseevent")));
                Assert.Equal(OsXmlTask.Status.Success, reply.ReplyStatus);
                Assert.Equal("<callback><event>filtersupdated</event></callback>", got);
                Assert.Equal(42, user);
                Assert.Equal(5, reply.FindCommand("raiseevent").FindArgument("result").FromInt(0));

                Assert.Equal(OsXmlTask.Status.Success, entry.SendTask(new OsXmlTask(10, new OsXmlTask.Command("interfaceclose"))).ReplyStatus);
            }
            finally
            {
                entry.Unload();
            }
            Assert.Equal("", entry.SendTask("<task/>"));
        }
    }
}
