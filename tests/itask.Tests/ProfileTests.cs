using System.IO;
using Xunit;
using static itask.Tests.Project;
using static itask.Tests.PersistenceTests;

namespace itask.Tests
{
    public class ProfileTests
    {
        [Fact]
        public void AChangedGlobalFiresTheProfilesItFits()
        {
            // pHot fires when P_TEMP > 30. pAny, with ALL, fires on every change of P_TEMP.
            load("", profile("pHot", "P_TEMP", ">", "30", "pHotTask") + profile("pAny", "P_TEMP", "ALL", "", "pAnyTask"), "",
                task("pHotTask", "GLOBAL ADD|P_HOT|1") + task("pAnyTask", "GLOBAL ADD|P_ANY|1"));
            Globals.setGlobal("P_HOT", "0");
            Globals.setGlobal("P_ANY", "0");
            Globals.setGlobal("P_TEMP", "25");
            Globals.setGlobal("P_TEMP", "31");
            Globals.setGlobal("P_TEMP", "35");
            // Setting the same value again fires nothing: four sets give P_ANY 3. Only 31 and 35
            // are hot, so P_HOT is 2.
            Globals.setGlobal("P_TEMP", "35");
            Assert.Equal("2", Globals.getGlobal("P_HOT"));
            Assert.Equal("3", Globals.getGlobal("P_ANY"));
            // PENABLED lists the enabled profiles, one name per line.
            Assert.Contains("pHot", Globals.getGlobal("PENABLED").Split('\n'));

            // A disabled profile leaves PENABLED and stops firing. 40 would fit "> 30", but P_HOT
            // stays 2.
            Profiles.writeProfile("pHot", "enabled", "false");
            Assert.DoesNotContain("pHot", Globals.getGlobal("PENABLED").Split('\n'));
            Globals.setGlobal("P_TEMP", "20");
            Globals.setGlobal("P_TEMP", "40");
            Assert.Equal("2", Globals.getGlobal("P_HOT"));

            // A removed profile fires no more and leaves PENABLED.
            Profiles.writeProfile("pAny", "removed", "true");
            Globals.setGlobal("P_TEMP", "41");
            // The pAny count of 5 comes from 20 and 40. 41, set after removal, adds nothing.
            Assert.Equal("5", Globals.getGlobal("P_ANY"));
            Assert.DoesNotContain("pAny", Globals.getGlobal("PENABLED").Split('\n'));
        }

        [Fact]
        public void EditingKeepsTheProjectFileInStep()
        {
            string dir = load("", profile("pEdit", "P_E", "=", "a", "pEditTask"), "", task("pEditTask", "GLOBAL WRITE|P_E_OUT|hit"));
            // A file of tasks alone is passed over.
            File.WriteAllText(Path.Combine(dir, "tasks.xml"), "<setting><tasks></tasks></setting>");
            // "&" and "<" are stored so they read back unchanged.
            Profiles.writeProfile("pEdit", "value", "b & <c>");
            Profiles.writeProfile("pEdit", "name", "pEdited");
            Profiles.addProfile("pNew", "P_E", "CONTAINS", "z", "pEditTask");
            Assert.Equal("b & <c>", Profiles.readProfile("pEdited", "value"));
            Assert.Contains("pEdited", Profiles.listProfiles().Split('\n'));
            Assert.DoesNotContain("pEdit", Profiles.listProfiles().Split('\n'));

            // A renamed profile leaves its file and is written anew under its new name.
            Assert.Equal(0, count(dir, "test.xml", "//profile"));
            // Each profile is written to "配置-" plus its name. The value reads back with "&" and
            // "<" intact.
            Assert.Equal("b & <c>", text(dir, "配置-pEdited.xml", "//profile[name='pEdited']/value"));
            Assert.Equal("CONTAINS", text(dir, "配置-pNew.xml", "//profile[name='pNew']/op"));

            Profiles.writeProfile("pNew", "removed", "true");
            Assert.DoesNotContain("pNew", Profiles.listProfiles().Split('\n'));
            // A removed profile's file keeps no profile.
            Assert.Equal(0, count(dir, "配置-pNew.xml", "//profile"));
        }
    }

    public class PersistenceTests
    {
        public static string text(string dir, string file, string xpath)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(Path.Combine(dir, file));
            // A path with no match makes SelectSingleNode return null, and this throws
            // NullReferenceException.
            return doc.SelectSingleNode(xpath).InnerText;
        }

        public static int count(string dir, string file, string xpath)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(Path.Combine(dir, file));
            // Gives 0 when nothing matches.
            return doc.SelectNodes(xpath).Count;
        }

        [Fact]
        public void TaskEditsAreWrittenBackAndReload()
        {
            string dir = load("", "", "", task("tEdit", "GLOBAL WRITE|T_E|one"));
            // An empty setting file sits in the folder while the edits below are saved.
            File.WriteAllText(Path.Combine(dir, "empty.xml"), "<setting></setting>");
            // The last argument is the new action's label, read back below.
            Tasks.addAction("tEdit", "GLOBAL", "WRITE", "second");
            Tasks.addActionArg("tEdit", 1, "T_E2");
            Tasks.addActionArg("tEdit", 1, "two & <2>");
            // Replaces argument 1 of action 0, the value "one".
            Tasks.writeActionArg("tEdit", 0, 1, "uno");
            Tasks.writeTask("tEdit", "name", "tEdited");
            Tasks.addTask("tFresh");
            Assert.Contains("tEdited", Tasks.listTasks().Split('\n'));
            Assert.Equal(2, Tasks.getActionSize("tEdited"));
            Assert.Equal("second", Tasks.readAction("tEdited", 1, "label"));
            Assert.True(File.Exists(Path.Combine(dir, "任务-tFresh.xml")));

            // Loads the project again from its files, so the run below uses only what was written.
            Context.init(window);
            Assert.True(Tasks.performTask("tEdited"));
            Assert.Equal("uno", Globals.getGlobal("T_E"));
            Assert.Equal("two & <2>", Globals.getGlobal("T_E2"));

            Tasks.writeAction("tEdited", 0, "removed", "true");
            Assert.Equal(1, Tasks.getActionSize("tEdited"));
            // Once edited, the task is no longer in test.xml. It lives in "任务-" plus its name.
            Assert.Equal(0, count(dir, "test.xml", "//task"));
            // InnerText joins both args: "T_E2" + "two & <2>".
            Assert.Equal("T_E2two & <2>", text(dir, "任务-tEdited.xml", "//task[name='tEdited']/actions/action[@label='second']/args"));
            Assert.Equal(1, count(dir, "任务-tEdited.xml", "//action"));
        }

        [Fact]
        public void SceneEditsAreWrittenBack()
        {
            string dir = load("", "", "<scene><name>sEdit</name><props><prop name=\"text\">t</prop></props><units></units></scene>", "");
            File.WriteAllText(Path.Combine(dir, "other.xml"), "<other></other>");
            Scenes.writeProp("sEdit", "width", "200");
            Scenes.addUnit("sEdit", "ok", UnitTypes.BUTTON);
            Scenes.writeUnitProp("sEdit", "ok", "text", "OK & <go>");
            Scenes.addScene("sNew & co");
            Assert.Equal("200", Scenes.readProp("sEdit", "width"));
            Assert.Equal("ok", Scenes.listUnits("sEdit"));
            Assert.Equal("text", Scenes.listUnitProps("sEdit", "ok"));
            Assert.Equal(UnitTypes.BUTTON, Scenes.readUnit("sEdit", "ok", "type"));
            // Unlike tasks and profiles, an edited scene stays in test.xml until it is renamed.
            Assert.Equal("200", text(dir, "test.xml", "//scene[name='sEdit']/props/prop[@name='width']"));
            Assert.Equal("OK & <go>", text(dir, "test.xml", "//scene[name='sEdit']/units/unit[@type='BUTTON'][name='ok']/props/prop[@name='text']"));
            // A new scene gets its own "场景-" file, with "&" kept in the file name.
            Assert.Equal(1, count(dir, "场景-sNew & co.xml", "//scene[name='sNew & co']"));

            Scenes.writeUnit("sEdit", "ok", "name", "okay");
            Assert.Equal("okay", Scenes.listUnits("sEdit"));
            Scenes.writeUnit("sEdit", "okay", "removed", "true");
            Scenes.writeScene("sNew & co", "removed", "true");
            // The renamed and then removed unit leaves no unit in the file.
            Assert.Equal(0, count(dir, "test.xml", "//unit"));
            Assert.Equal(0, count(dir, "场景-sNew & co.xml", "//scene"));

            // A renamed scene leaves its file and is written anew under its new name.
            Scenes.writeScene("sEdit", "name", "sRenamed");
            Assert.Equal("200", Scenes.readProp("sRenamed", "width"));
            Assert.Equal(0, count(dir, "test.xml", "//scene"));
            Assert.Equal(1, count(dir, "场景-sRenamed.xml", "//scene[name='sRenamed']"));

            // A save that fails is logged.
            File.WriteAllText(Path.Combine(dir, "broken.xml"), "<setting>");
            Scenes.addScene("sLost");
            Assert.Contains("scene[sLost] saveOrUpdate failed", log());
            // Looking up a name that is no longer there throws KeyNotFoundException.
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => Scenes.getScene("sEdit").getUnit("x"));
        }
    }
}
