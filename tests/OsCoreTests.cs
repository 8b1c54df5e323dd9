using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.OS.Xml;
using Xunit;

namespace Velneto.LorsaTix.Tests
{
    public class OsCoreTests
    {
        [Fact]
        public void XmlTaskRoundTripsWithItsByteLength()
        {
            var command = new OsXmlTask.Command("set");
            command.Arguments.Add(new OsXmlTask.Argument("id", "papersource"));
            command.Arguments.Add(new OsXmlTask.Argument("text", "a < b & ]]> é", true));
            command.Arguments.Add(new OsXmlTask.Argument("group", "", false, new List<OsXmlTask.Argument> { new OsXmlTask.Argument("x", "1") }));
            var task = new OsXmlTask(7, command) { ReplyId = 3, ReplyStatus = OsXmlTask.Status.NotConfigured };
            string xml = task.ToXml();

            string header = xml.Substring(0, 100);
            int size = int.Parse(header.Substring(header.IndexOf("bytes='")).Substring(7, 20));
            Assert.Equal(Encoding.UTF8.GetByteCount(xml), size);

            var back = new OsXmlTask();
            Assert.True(back.FromXml(xml));
            Assert.Equal(7, back.TaskId);
            Assert.Equal(3, back.ReplyId);
            Assert.Equal(OsXmlTask.Status.NotConfigured, back.ReplyStatus);
            var set = back.FindCommand("set");
            Assert.Equal("papersource", set.FindArgument("id").Value);
            Assert.Equal("a < b & ]]> é", set.FindArgument("text").Value);
            Assert.True(set.FindArgument("text").CData);
            Assert.Equal("", set.FindArgument("group").Value);
            Assert.Equal(1, set.FindArgument("group").FindArgument("x").FromInt(0));
            Assert.Equal(xml, back.ToXml());
            Assert.False(new OsXmlTask().FromXml("<task"));
        }

        [Fact]
        public void IpcMessageReachesTheReader()
        {
            string file = Path.Combine(Env.NewDir("ipc"), "ipc.xml");
            var received = new List<string>();
            var got = new ManualResetEventSlim();
            var reader = new OsIpc();
            Assert.True(reader.StartReader((type, data) => { if (type != OsIpcEventType.Deleted && data != "") { received.Add(type + ":" + data); got.Set(); } }, file));
            var writer = new OsIpc();
            Assert.True(writer.StartWriter(file));
            Assert.True(writer.Write("start"));
            Assert.True(got.Wait(5000));
            reader.Stop();
            Assert.Contains(received, r => r.EndsWith(":start"));
            Assert.False(reader.Write("x"));
        }

        [Fact]
        public void LogLandsInTheFolderOsCfgNamesAndFollowsTheLevel()
        {
            OsCfg.OsServicesStart("<arguments><uniquename>logtest</uniquename><entity>application</entity><loglevel>0</loglevel></arguments>");
            OsLog.WriteMessage("plain message", 0);
            OsLog.WriteDebugMessage("hidden debug");
            OsLog.WriteDebugMessageAlways("always debug", 0, true);
            OsLog.UpdateDebugSettings(1);
            OsLog.WriteDebugMessage("shown debug", OsLog.SeverityLevel.Debug);
            OsCfg.OsServicesStop();
            string log = File.ReadAllText(OsCfg.GetLogFile("logtest.log"));
            Assert.StartsWith(Env.Root, OsCfg.GetLogDirectory());
            Assert.Contains("plain message", log);
            Assert.Contains("always debug", log);
            Assert.Contains("shown debug", log);
            Assert.DoesNotContain("hidden debug", log);
        }

        [Fact]
        public void ConvertBase64BothWaysWithDefault()
        {
            string encoded = OsConvert.StringToBase64("drvlet é");
            Assert.Equal("drvlet é", OsConvert.StringFromBase64(encoded));
            Assert.Equal("bad", OsConvert.StringFromBase64("%%%", "bad"));
            Assert.Equal("", OsConvert.StringToBase64(null));
        }
    }
}
