using System;
using System.Collections.Generic;
using System.Linq;
using Velneto.LorsaTix.OS.Xml;
using Velneto.LorsaTix.UI.XmlTaskInterface;
using Xunit;
using Argument = Velneto.LorsaTix.OS.Xml.OsXmlTask.Argument;

namespace Velneto.LorsaTix.Tests
{
    /// <summary>
    /// The XML task argument classes of the driver UI: reports read from the argument tree of a
    /// task as the driver sends it, commands built for the driver.
    /// </summary>
    public class XmlTaskInterfaceTests
    {
        /// <summary>
        /// The arguments of the one command of a task text, read the way TaskInDispatcher reads it.
        /// </summary>
        private static List<Argument> Report(string a_strCommandXml)
        {
            OsXmlTask osxmltask = new OsXmlTask();
            Assert.True(osxmltask.FromXml("<task bytes='00000000000000000000' taskid='7'>" + a_strCommandXml + "</task>"));
            return osxmltask.Commands[0].Arguments;
        }

        [Fact]
        public void SettingsReportsGiveValuesEnumsRangesStringsAndAccesses()
        {
            ReportValuesArgs reportvalues = new ReportValuesArgs(Report(
                "<reportvalues><id>resolution</id><value>300</value><text>300 dpi</text>" +
                "<id>papersource</id><value>adf</value><enum><value>adf</value><value>flatbed</value></enum></reportvalues>"));
            Assert.Equal(new[] { "resolution", "papersource" }, reportvalues.ValueItems.Select(v => v.Id));
            Assert.Equal("300 dpi", reportvalues.ValueItems[0].Text);
            Assert.Equal(new[] { "adf", "flatbed" }, reportvalues.ValueItems[1].EnumList);

            ReportEnumArgs reportenum = new ReportEnumArgs(Report(
                "<reportenum><id>papersource</id><access>readwrite</access><valuecurrent>adf</valuecurrent>" +
                "<enumitemlist><enumitem><value>adf</value><text>Feeder</text></enumitem><enumitem><value>flatbed</value><text>Flatbed</text></enumitem></enumitemlist></reportenum>"));
            Assert.Equal("papersource", reportenum.EnumItem.Id);
            Assert.Equal("readwrite", reportenum.EnumItem.Access);
            Assert.Equal("adf", reportenum.EnumItem.ValueCurrent);
            Assert.Equal(new[] { "Feeder", "Flatbed" }, reportenum.EnumItem.Options.Select(v => v.Text));
            Assert.Equal("Flatbed", reportenum.Text("flatbed"));
            // the flat form: value/text pairs directly in the report
            ReportEnumArgs reportenumFlat = new ReportEnumArgs(Report("<reportenum><id>color</id><value>bw</value><text>Black</text><value>rgb</value><text>Color</text></reportenum>"));
            Assert.Equal(new[] { "bw", "rgb" }, reportenumFlat.EnumItem.Options.Select(v => v.Value));

            ReportRangeArgs reportrange = new ReportRangeArgs(Report(
                "<reportrange><id>brightness</id><access>readonly</access><valuecurrent>10</valuecurrent><range><rangemin>-50</rangemin><rangemax>50</rangemax><rangestep>5</rangestep></range></reportrange>"));
            Assert.Equal(new long[] { -50, 50, 5 }, new[] { reportrange.RangeItem.Min, reportrange.RangeItem.Max, reportrange.RangeItem.Step });
            Assert.Equal("10", reportrange.RangeItem.ValueCurrent);

            ReportStringArgs reportstring = new ReportStringArgs(Report("<reportstring><id>documentname</id><access>readwrite</access><valuecurrent>scan</valuecurrent><stringmaxlength>32</stringmaxlength></reportstring>"));
            Assert.Equal(32, reportstring.StringItem.StringMaxLength);
            Assert.Equal("scan", reportstring.StringItem.ValueCurrent);

            ReportAccessesArgs reportaccesses = new ReportAccessesArgs(Report("<reportaccesses><id>a</id><access>readonly</access><id>b</id><id>c</id><access>hidden</access></reportaccesses>"));
            Assert.Equal(new[] { "a=readonly", "c=hidden" }, reportaccesses.AccessItems.Select(a => a.Id + "=" + a.Access));

            ReportUndefinesArgs reportundefines = new ReportUndefinesArgs(Report("<reportundefines><id>gamma</id><id>sharpen</id></reportundefines>"));
            Assert.Equal(new[] { "gamma", "sharpen" }, reportundefines.Undefines);

            ReportLabelsArgs reportlabels = new ReportLabelsArgs(Report("<reportlabels><label>button_ok</label><text>OK</text><label>button_cancel</label><text>Cancel</text></reportlabels>"));
            Assert.Equal(new[] { "button_ok:OK", "button_cancel:Cancel" }, reportlabels.LabelItems.Select(l => l.Id + ":" + l.Text));
        }

        [Fact]
        public void StartReportsGiveUiCreateInterfaceOpenAndSessionBegin()
        {
            UICreateArgs uicreate = new UICreateArgs(Report("<uicreate><uimode>showinteractivemultifeed</uimode><modal>true</modal><parenthandle>1a2b</parenthandle><debugtab>log</debugtab></uicreate>"));
            Assert.Equal("showinteractivemultifeed", uicreate.UiMode);
            Assert.True(uicreate.Modal);
            Assert.Equal(new IntPtr(0x1a2b), uicreate.ParentHandle);
            Assert.Equal("log", uicreate.DebugTab);

            InterfaceOpenArgs interfaceopen = new InterfaceOpenArgs(Report(
                "<interfaceopen><reportinquiry><processid>42</processid><model>i1150</model><fwdownload>true</fwdownload>" +
                "<supported><id>interactivemultifeed</id></supported><sortbarcode>true</sortbarcode><profilemax>80</profilemax><profileconfig>x</profileconfig>" +
                "<stamp><enum><id>stampgraphicfileformat</id><value>bmp</value><value>png</value></enum></stamp>" +
                "<languageinfo><language>Deutsch</language><languageiso>de-DE</languageiso><languagertl>false</languagertl></languageinfo></reportinquiry></interfaceopen>"));
            ReportInquiryArgs inquiry = interfaceopen.ReportInquiry;
            Assert.Equal(42, inquiry.ProcessId);
            Assert.Equal("i1150", inquiry.ModelName);
            Assert.True(inquiry.FwDownload && inquiry.SupportedInteractiveMultifeed && inquiry.SortBarcode && inquiry.SupportedSorting);
            Assert.Equal(80, inquiry.ProfileMax);
            Assert.Equal(0, inquiry.ProfileConfig);
            Assert.Equal(new[] { "bmp", "png" }, inquiry.StampFormats);
            Assert.Equal("de-DE", inquiry.LanguageIso);

            SessionBeginArgs sessionbegin = new SessionBeginArgs(Report(
                "<sessionbegin><languageinfo><language>Hebrew</language><languagertl>true</languagertl></languageinfo><mainform>Scanner</mainform><model>i1150</model>" +
                "<reportlabels><label>da_m_help</label><text>Help</text></reportlabels></sessionbegin>"));
            Assert.True(sessionbegin.LanguageRtl);
            Assert.Equal("Scanner", sessionbegin.MainForm);
            Assert.Equal("Help", sessionbegin.ReportLabels.LabelItems.Single().Text);

            Assert.Equal("preview", new ShowBeginArgs(Report("<showbegin><useraction>preview</useraction></showbegin>")).UserAction);
            Assert.Equal("rescan", new UserInputArgs(Report("<userinput><useraction>rescan</useraction></userinput>")).UserAction);
            Assert.Equal("settings", new SetContextArgs(Report("<setcontext><context>settings</context></setcontext>")).Context);
        }

        [Fact]
        public void MessageAndDialogReportsGiveTheirFields()
        {
            MessageShowArgs messageshow = new MessageShowArgs(Report("<messageshow><messagetype>SHOW_MESSAGE_WITH_PROGRESS_BAR</messagetype><text>Warming up</text><messagetimeout>30</messagetimeout><clearbuttontext>Stop</clearbuttontext></messageshow>"));
            Assert.Equal(new[] { "SHOW_MESSAGE_WITH_PROGRESS_BAR", "Warming up", "30", "Stop" }, new[] { messageshow.MessageType, messageshow.Text, messageshow.MessageTimeout, messageshow.ClearButtonText });
            Assert.Equal("SHOW_MESSAGE_ONLY", new MessageClearArgs(Report("<messageclear><messagetype>SHOW_MESSAGE_ONLY</messagetype></messageclear>")).MessageType);

            DialogShowArgs dialogshow = new DialogShowArgs(Report("<dialogshow><dialogtype>jam</dialogtype><text>Paper jam</text><buttons>ok</buttons></dialogshow>"));
            Assert.Equal(new[] { "jam", "Paper jam", "ok" }, new[] { dialogshow.DialogType, dialogshow.Text, dialogshow.Buttons });
            DialogUpdateArgs dialogupdate = new DialogUpdateArgs(Report("<dialogupdate><dialogtype>jam</dialogtype><text>Cleared</text></dialogupdate>"));
            Assert.Equal("Cleared", dialogupdate.Text);
            Assert.Equal("jam", new DialogClearArgs(Report("<dialogclear><dialogtype>jam</dialogtype></dialogclear>")).DialogType);

            NotifyDeviceStatusArgs notify = new NotifyDeviceStatusArgs(Report("<notifydevicestatus><id>cover</id><value>open</value><text>Cover open</text><id>lamp</id><value>ok</value><text>Lamp ready</text></notifydevicestatus>"));
            Assert.Equal(new[] { "cover:open:Cover open", "lamp:ok:Lamp ready" }, notify.ValueItems.Select(v => v.Id + ":" + v.Value + ":" + v.Text));
        }

        [Fact]
        public void ImageDataFileWindowAndRegionReportsGiveTheirGeometry()
        {
            ReportImageArgs reportimage = new ReportImageArgs(Report("<reportimage><cameraid>front</cameraid><imageformat>bmp</imageformat><imagewidth>850</imagewidth><imageheight>1100</imageheight><imagesize>935000</imagesize><imageresolutionx>100 dpi</imageresolutionx><imagefilename>a.bmp</imagefilename></reportimage>"));
            Assert.Equal(new object[] { "front", "bmp", 850, 1100, 935000, 100, "a.bmp" },
                new object[] { reportimage.CameraId, reportimage.ImageFormat, reportimage.ImageWidth, reportimage.ImageHeight, reportimage.ImageSize, reportimage.ImageResolutionX, reportimage.ImageFilename });

            DataFileArgs datafile = new DataFileArgs(Argument.CreateDataFile("datafile", "/tmp/x.bin", 4096, 512).Arguments);
            Assert.Equal(new object[] { "/tmp/x.bin", 4096L, 512L }, new object[] { datafile.File, datafile.Size, datafile.Offset });

            ReportWindowsArgs reportwindows = new ReportWindowsArgs(Report("<reportwindows><windowid>1</windowid><imageoffsetx>120</imageoffsetx><imagewidth>6000</imagewidth><windowid>2</windowid><imageheight>4800</imageheight><imageskewangle>15</imageskewangle></reportwindows>"));
            Assert.Equal(new[] { "1:120,0,6000,0,0", "2:0,0,0,4800,15" }, reportwindows.Windows.Select(w => w.Id + ":" + w.OffsetX + "," + w.OffsetY + "," + w.Width + "," + w.Height + "," + w.SkewAngle));

            ReportWindowListArgs reportwindowlist = new ReportWindowListArgs(Report("<reportwindowlist><windowitem><windowtag>front_1</windowtag><cameratype>front</cameratype><windowenabled>true</windowenabled></windowitem><windowitem><windowtag>rear_1</windowtag></windowitem></reportwindowlist>"));
            Assert.Equal(new[] { "front_1", "rear_1" }, reportwindowlist.WindowListArray.Select(w => w.WindowTag));
            Assert.True(reportwindowlist.WindowListArray[0].WindowEnabled);

            // one group per camera and window of each setting
            const string strGroup = "<value>{0}</value><text>{0} dpi</text><cameratype>{1}</cameratype><windowtype>1</windowtype>";
            ReportAllCameraWindowValuesArgs cameravalues = new ReportAllCameraWindowValuesArgs(Report("<reportallcamerawindowvalues><id>resolution</id>" +
                string.Format(strGroup, "300", "front") + string.Format(strGroup, "200", "rear") + "<id>threshold</id>" + string.Format(strGroup, "90", "front") + "</reportallcamerawindowvalues>"));
            Assert.Equal(new[] { "resolution:300:front", "resolution:200:rear", "threshold:90:front" }, cameravalues.ValueItems.Select(v => v.Id + ":" + v.Value + ":" + v.Camera));

            UiConvert.Units = Velneto.LorsaTix.OS.Units.Unit.Inches;
            UiConvert.UnitsText = "in";
            UiConvert.DisplayFactorFor1200Inch = 1.0 / 1200;
            RegionArgs region = new RegionArgs(Report("<region><reportrange><id>imageoffsetx</id><valuecurrent>120</valuecurrent><range><rangemin>0</rangemin><rangemax>10200</rangemax><rangestep>12</rangestep></range></reportrange>" +
                "<imageoffsety>1200</imageoffsety><range><rangemin>0</rangemin><rangemax>14000</rangemax></range><imagewidth>4200</imagewidth><imageheight>5400</imageheight><imageskewangle>12500</imageskewangle><imageskewangle>bad</imageskewangle><regionstatus>Valid</regionstatus></region>"));
            Assert.Equal(new[] { 120, 1200, 4200, 5400 }, new[] { region.X, region.Y, region.Width, region.Height });
            Assert.Equal(1.25, region.Angle);
            Assert.Equal(14000, region.RangeY.Max);
            Assert.Equal("Valid", region.Status);
            Assert.Single(region.ReportRanges);
        }

        [Fact]
        public void ProfileLogVersionSimulationAndSocketReportsGiveTheirFields()
        {
            ReportProfilesArgs profiles = new ReportProfilesArgs(Report("<reportprofiles><suppliedmodified>true</suppliedmodified>" +
                "<profileitem><value>p1</value><text>Default</text><default>true</default><readonly>true</readonly></profileitem><profileitem><value>p2</value><text>Mine</text></profileitem><profileitem><text>no value</text></profileitem></reportprofiles>"));
            Assert.True(profiles.SuppliedModified);
            Assert.Equal(new[] { "p1", "p2" }, profiles.Profiles.Select(p => p.Value));
            Assert.True(profiles.Profiles[0].Default && profiles.Profiles[0].ReadOnly);
            Assert.Equal("Mine", new ReportProfileItemArgs(Report("<reportprofileitem><profileitem><value>p2</value><text>Mine</text></profileitem></reportprofileitem>")).ProfileItem.Text);
            ReportProfilesDirectoryArgs profilesdirectory = new ReportProfilesDirectoryArgs(Report("<r><directory>/p</directory><directoryuserstamps>/s</directoryuserstamps></r>"));
            Assert.Equal(new[] { "/p", "/s" }, new[] { profilesdirectory.Directory, profilesdirectory.DirectoryUserStamps });

            ReportLogArgs log = new ReportLogArgs(Report("<reportlog><logtype>driver</logtype><totalbytes>1234</totalbytes><logfilename>d.log</logfilename></reportlog>"));
            Assert.Equal(new object[] { "driver", 1234, "d.log" }, new object[] { log.LogType, log.TotalBytes, log.LogFilename });
            Assert.Equal("/logs", new ReportLogDirectoryArgs(Report("<r><directory>/logs</directory></r>")).Directory);

            ReportAllVersionsArgs versions = new ReportAllVersionsArgs(Report("<reportallversions><drvassistui>1.0</drvassistui><driver>5.2</driver><firmwareadf>F1</firmwareadf><cdversion>9</cdversion></reportallversions>"));
            Assert.Equal(new[] { "5.2", "F1", "9", "" }, new[] { versions.DriverVersion, versions.FirmwareVersionAdf, versions.CdVersion, versions.HippoVersionAdf });

            Assert.Equal(new[] { "speed:fast" }, new ReportSimulationArgs(Report("<reportsimulation><speed>fast</speed></reportsimulation>")).SimulationItems.Select(v => v.Id + ":" + v.Value));
            Assert.Equal(new[] { "m1", "m2" }, new ReportSimulationModelsArgs(Report("<r><id>m1</id><id>m2</id></r>")).Models);
            Assert.Equal(new[] { "fb" }, new ReportSimulationFlatbedArgs(Report("<r><id>fb</id></r>")).Flatbed);
            Assert.Equal("duplex:true", new ReportSimulationInquiryArgs(Report("<r><id>duplex</id><value>true</value><text>Duplex</text></r>")).ValueItems.Select(v => v.Id + ":" + v.Value).Single());

            ReportSocketArgs socket = new ReportSocketArgs(Report("<reportsocket><sockettype>taskdrivertoui</sockettype><ipaddressv4>127.0.0.1</ipaddressv4><ipport>5001</ipport></reportsocket>"));
            Assert.Equal(new[] { "taskdrivertoui", "127.0.0.1", "5001" }, new[] { socket.SocketType, socket.IPAddress, socket.IPPort });
            Assert.Equal("busy", new ReportStatusArgs(Report("<reportstatus><status>busy</status></reportstatus>")).Status);
        }

        [Fact]
        public void SortManagerReportGivesBarcodePatchSizeAndMultifeedConfigurations()
        {
            const string strEnum = "<reportenum><id>{0}</id><valuecurrent>{1}</valuecurrent><enumitemlist><enumitem><value>{1}</value><text>{2}</text></enumitem></enumitemlist></reportenum>";
            SortMgrReportArgs sortmgrreport = new SortMgrReportArgs(Report("<sortmgrreport><sortmgrreporttype>completelist</sortmgrreporttype>" +
                "<sortbarcodeconfig><sortbarcodeenable>true</sortbarcodeenable><sortbarcoderulegroup><sortmgrid>g1</sortmgrid>" +
                "<sortbarcoderule><sortmgrid>r1</sortmgrid>" + string.Format(strEnum, "sortbarcodetype", "qr", "QR code") +
                "<barcode>" + string.Format(strEnum, "barcodesearchmode", "horizontal", "Horizontal") + "<region><imageoffsetx>120</imageoffsetx><imageoffsety>1200</imageoffsety><imagewidth>4200</imagewidth><imageheight>5400</imageheight></region></barcode>" +
                "</sortbarcoderule></sortbarcoderulegroup></sortbarcodeconfig>" +
                "<sortpatchconfig><sortpatchenable>true</sortpatchenable><sortpatchrule><sortmgrid>p1</sortmgrid>" + string.Format(strEnum, "sortpatchtype", "patch2", "Patch 2") + "<sortpatchpaperdestination>pocket1</sortpatchpaperdestination></sortpatchrule></sortpatchconfig>" +
                "<sortsizeconfig><sortsizeenable>true</sortsizeenable><sortsizerule><sortmgrid>s1</sortmgrid><sortsizelengthmode>between</sortsizelengthmode><sortsizelength1>1200</sortsizelength1></sortsizerule></sortsizeconfig>" +
                "<sortmultifeedconfig>" + string.Format(strEnum, "sortmultifeedpaperdestination", "pocket2", "Pocket 2") + "<sortmultifeedenable>true</sortmultifeedenable><sortmultifeedpaperdestination>pocket2</sortmultifeedpaperdestination></sortmultifeedconfig>" +
                "</sortmgrreport>"));
            Assert.Equal(SortMgrReportArgs.ReportType.CompleteList, sortmgrreport.Type);

            SortBarcodeRuleArgs rule = sortmgrreport.BarcodeConfig.Groups.Single().Rules.Single();
            Assert.True(sortmgrreport.BarcodeConfig.IsEnable);
            Assert.Equal("qr", rule.Type);
            Assert.Equal("Horizontal", rule.BarcodeOrientationText());
            UiConvert.Units = Velneto.LorsaTix.OS.Units.Unit.Inches;
            UiConvert.UnitsText = "in";
            UiConvert.DisplayFactorFor1200Inch = 1.0 / 1200;
            Assert.Equal("(0.10 , 1.00) (3.50 x 4.50) in", rule.BarcodeAreaText());
            // the barcode's reports join the rule's under the prefix "barcode"
            Assert.Contains(rule.ReportEnums, e => e.EnumItem.Id.StartsWith("barcode") && e.EnumItem.Id.Contains("barcodesearchmode"));

            SortPatchRuleArgs patchrule = sortmgrreport.PatchConfig.Rules.Single();
            Assert.True(sortmgrreport.PatchConfig.IsEnable);
            Assert.Equal(new[] { "p1", "patch2", "Patch 2", "pocket1" }, new[] { patchrule.Id, patchrule.PatchType, patchrule.PatchTypeText(), patchrule.Destination });

            Assert.Equal(new object[] { "s1", "between", 1200 }, new object[] { sortmgrreport.SizeConfig.Rules.Single().Id, sortmgrreport.SizeConfig.Rules[0].LengthMode, sortmgrreport.SizeConfig.Rules[0].Length1 });
            Assert.True(sortmgrreport.MultifeedConfig.IsEnable);
            Assert.Equal("pocket2", sortmgrreport.MultifeedConfig.Destination);
            Assert.Equal("Pocket 2", sortmgrreport.MultifeedConfig.ReportEnums.Single().Text("pocket2"));

            // a configuration saved as XML text reads the same
            SortPatchConfigArgs patchconfig = new SortPatchConfigArgs(sortmgrreport.PatchConfig.XmlText);
            Assert.Equal("pocket1", patchconfig.Rules.Single().Destination);
        }

        [Fact]
        public void EcdoReportsGivePresetsAndOutlines()
        {
            ReportEcdoArgs ecdo = new ReportEcdoArgs(Report("<reportecdo><ecdo>red</ecdo><text>Red</text><algorithm>a1</algorithm><ecdo>green</ecdo><text>Green</text><algorithm>a2</algorithm><ecdo>blue</ecdo><text>no algorithm</text></reportecdo>"));
            Assert.Equal(new[] { "red:Red", "green:Green" }, ecdo.EcdoItemArray.Select(e => e.Ecdo + ":" + e.Text));

            ReportEcdoCustomSingleArgs single = new ReportEcdoCustomSingleArgs(Report("<r><ecdo>c1</ecdo><text>Custom</text><containsbackground>true</containsbackground>" +
                "<imageoffsetx>1</imageoffsetx><imageoffsety>2</imageoffsety><imagewidth>3</imagewidth><imageheight>4</imageheight>" +
                "<imageoffsetx>5</imageoffsetx><imageoffsety>6</imageoffsety><imagewidth>7</imagewidth><imageheight>8</imageheight></r>"));
            EcdoCustomSingle ecdocustomsingle = single.EcdoCustomSingleArray.Single();
            Assert.True(ecdocustomsingle.ContainsBackground);
            Assert.Equal(new[] { "1,2,3,4", "5,6,7,8" }, ecdocustomsingle.OutlineItemArray.Select(o => o.ImageOffsetX + "," + o.ImageOffsetY + "," + o.ImageWidth + "," + o.ImageHeight));
            Assert.Equal("c9", new ReportEcdoCustomNewArgs(Report("<r><ecdo>c9</ecdo></r>")).Ecdo);
        }

        [Fact]
        public void CommandsBuildTheirTasks()
        {
            Func<Argument, string> xml = a => a.XmlText;
            Assert.Equal("<create><id>profile</id><profileitem><text><![CDATA[Mine]]></text></profileitem></create>", xml(new CreateArgs("profile", "Mine").ToCommand()));
            Assert.Equal("<getvalues><id>a</id><id>b</id></getvalues>", xml(new GetValuesArgs(new List<string> { "a", "b" }).ToCommand()));
            Assert.Equal("<register><id>a</id></register>", xml(new RegisterArgs(new List<string> { "a" }).ToCommand()));
            Assert.Equal("<get><id>a</id></get>", xml(new GetArgs(new List<string> { "a" }).ToCommand()));
            Assert.Equal("<reset><id>profilelist</id><sharedsettings>true</sharedsettings></reset>", xml(new ResetArgs("profilelist", true).ToCommand()));
            Assert.Equal("<userinput><useraction>accept</useraction></userinput>", xml(new UserInputArgs("accept").ToCommand()));
            Assert.Equal("<messagecleared><button>ok</button></messagecleared>", xml(new MessageClearedArgs("ok", "x").ToCommand()));
            Assert.Equal("<dialogcleared><dialogtype>jam</dialogtype><button>ok</button></dialogcleared>", xml(new DialogClearedArgs("jam", "ok").ToCommand()));
            Assert.Equal("<setdebug><logging>on</logging><logginglevel>2</logginglevel><imagesfromscanner>on</imagesfromscanner><imagestoapp>off</imagestoapp></setdebug>", xml(new DebugArgs("on", "2", true, false).ToCommand()));
            Assert.Equal("<reportstatus><status>success</status></reportstatus>", xml(new ReportStatusArgs().ToCommand()));
            Assert.Equal("<reportinterfaceopen><getlabels><labels>da_m_help</labels></getlabels></reportinterfaceopen>", xml(new ReportInterfaceOpenArgs(new GetLabelsArgs(new List<string> { "da_m_help" })).ToCommand()));
            Assert.Contains("<datafile><filename><![CDATA[f.bin]]></filename><datasize>10</datasize><dataoffset>2</dataoffset></datafile>", xml(new DownloadBeginArgs("f.bin", 10, 2).ToCommand()));
            Assert.StartsWith("<setvalue>", xml(new SetValueArgs(new ValueItem("brightness", "10")).ToCommand(SetValueArgs.Command.Set)));
            Assert.StartsWith("<setvaluelist>", xml(ValueItem.ToCommand(new List<ValueItem> { new ValueItem("a", "1"), new ValueItem("b", "2") })));
            Assert.Equal("<reportsessionbegin></reportsessionbegin>", xml(new ReportSessionBeginArgs().ToCommand()));
            Assert.Equal(new[] { "getecdocustom", "ecdocustomdelete", "ecdocustomreset" }, new[] { EcdoCustomArgs.Command.Get, EcdoCustomArgs.Command.Delete, EcdoCustomArgs.Command.Reset }.Select(c => new EcdoCustomArgs("c1").ToCommand(c).Name));
            Assert.Equal(new[] { "ecdocustomsave", "ecdocustomrename" }, new[] { EcdoCustomSaveRenameArgs.Command.Save, EcdoCustomSaveRenameArgs.Command.Rename }.Select(c => new EcdoCustomSaveRenameArgs("c1", "Mine").ToCommand(c).Name));
            Assert.Equal(new[] { "ecdocustomimport", "ecdocustomexport" }, new[] { EcdoCustomImportExportArgs.Command.Import, EcdoCustomImportExportArgs.Command.Export }.Select(c => new EcdoCustomImportExportArgs("f.xml").ToCommand(c).Name));
            Assert.Contains("<imagewidth>3</imagewidth>", xml(new EcdoCustomSettingsSingleArgs(new EcdoCustomSingle("c1", "Mine", false, new List<OutlineItem> { new OutlineItem(1, 2, 3, 4) })).ToCommand()));
            Assert.Contains("<ecdosingle>", xml(new EcdoCustomSettingsMultipleArgs(new EcdoCustomMultiple("m1", "Multi", new List<string> { "c1", "c2" })).ToCommand()));
            Assert.StartsWith("<diagnosticrun>", xml(new SetValueArgs(new ValueItem("test", "1")).ToCommand(SetValueArgs.Command.DiagnosticRun)));
            foreach (Argument argument in new[] { new RenameArgs("p1", "New").ToCommand(), new DestroyArgs("p1").ToCommand(), new ImportArgs("p1", "f").ToCommand(),
                new ExportArgs("p1", "f").ToCommand(), new GetAllCameraWindowValuesArgs("front").ToCommand(), new GetLogArgs("driver").ToCommand(),
                new SetArgs("a", "1").ToCommand(), new SetSimulationArgs(new List<ValueItem> { new ValueItem("speed", "fast") }).ToCommand(),
                new RequestPreviewArgs(true).ToCommand(), new EcdoArgs("predefined", "en").ToCommand(), new EcdoCustomNewArgs("color").ToCommand(),
                new ReportVersionUserArgs("1.0").ToCommand() })
            {
                // each command travels in a task and comes back whole
                OsXmlTask osxmltask = new OsXmlTask(argument) { TaskId = 3 };
                OsXmlTask osxmltaskRead = new OsXmlTask();
                Assert.True(osxmltaskRead.FromXml(osxmltask.ToXml(null)));
                Assert.Equal(argument.XmlText, osxmltaskRead.Commands.Single().XmlText);
                Assert.NotEmpty(argument.Arguments);
            }
        }

        [Fact]
        public void UiListDataReadsGroupsAndRoundTripsAsText()
        {
            UiListData uilistdata = new UiListData(UiListData.ListType.Complete, Report(
                "<uilistdata><selectedindex>1</selectedindex><group><text>Jobs</text><rows><text>a</text><text>1</text></rows><rows><text>b</text><text>2</text></rows></group><group><text>More</text></group></uilistdata>"));
            Assert.Equal(new[] { "Jobs", "More" }, uilistdata.Groups.Select(g => g.Text));
            Assert.Equal(new[] { "b", "2" }, uilistdata.Groups[0].Rows[1]);
            UiListData uilistdataRead = UiListData.FromString(uilistdata.ToString());
            Assert.Equal(1, uilistdataRead.SelectedIndex);
            Assert.Equal(uilistdata.ToString(), uilistdataRead.ToString());
        }
    }
}
