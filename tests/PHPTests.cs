/*
 * Drives the PHP plugin only through IActionPlugin, the way the host does. Each test writes
 * scripts into the Plugins folder beside the test assembly and builds PluginTag JSON with
 * FileName, VarList and FileType. The tests cover the name and HTTP flag, the messages CheckAction
 * returns, the editing panel rewriting PluginTag on each change, and DoAction running a script and
 * writing variables back. Scripts share one folder, so each test uses its own script names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

using LpAction;
using LpSdk;
using LpSdk.UI;

namespace PHPPlugin.Tests
{
    /// <summary>
    /// 按宿主的方式通过IActionPlugin调用PHP插件
    /// </summary>
    public class PHPTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets a fresh plugin.
        /// </summary>
        IActionPlugin plugin = new PHP();

        /// <summary>
        /// xunit的AppDomain在Mono下的BaseDirectory末尾没有分隔符，宿主的有：补上，使Plugins和RunTime位于测试程序集旁
        /// </summary>
        static PHPTests()
        {
            // The property is non-public, so it is reached by reflection; if it were absent,
            // GetValue would throw and the type initializer would fail every test.
            var setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
            // For example, a base of "/tmp/bin" becomes "/tmp/bin/", so BaseDirectory + "Plugins"
            // gives "/tmp/bin/Plugins" and not "/tmp/binPlugins".
            if (!setup.ApplicationBase.EndsWith("/")) setup.ApplicationBase += "/";
        }

        /// <summary>
        /// 把脚本放入程序目录的Plugins文件夹
        /// </summary>
        static void WritePlugin(string name, string code)
        {
            // CreateDirectory does nothing when the folder exists, and WriteAllText overwrites an
            // earlier script of the same name.
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "Plugins");
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Plugins/" + name + ".php", code);
        }

        /// <summary>
        /// 像用户点击一样触发控件的Click事件
        /// </summary>
        static void Click(Control control)
        {
            // OnClick is protected, so reflection raises the Click handlers without showing any
            // window.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void HostReadsNameAndHttpSupport()
        {
            Assert.Equal("PHP插件", plugin.PluginName);
            Assert.False(plugin.SuportHTTP);
        }

        [Fact]
        public void CheckActionAnswersEachConfiguration()
        {
            WritePlugin("check", "<?php");
            var vars = new List<VariableInfo>();
            // An empty PluginTag counts as an unfinished configuration.
            Assert.Equal("请先完成PHP插件配置", plugin.CheckAction(vars, new PluginAction()));
            // A missing script is reported before the variable list is checked, and the path is
            // joined with a backslash on every platform.
            Assert.Equal("找不到插件:" + AppDomain.CurrentDomain.BaseDirectory + "Plugins\\none.php",
                plugin.CheckAction(vars, new PluginAction { PluginTag = "{\"FileName\":\"none\",\"VarList\":[\"a\"]}" }));
            // An existing script with no variables still counts as unfinished; only a script plus
            // at least one variable gives null.
            Assert.Equal("请先完成PHP插件配置", plugin.CheckAction(vars, new PluginAction { PluginTag = "{\"FileName\":\"check\",\"VarList\":[]}" }));
            Assert.Null(plugin.CheckAction(vars, new PluginAction { PluginTag = "{\"FileName\":\"check\",\"VarList\":[\"a\"]}" }));
        }

        [Fact]
        public void PanelReopensAndRewritesPluginTag()
        {
            WritePlugin("first", "<?php");
            WritePlugin("second", "<?php");
            var action = new PluginAction { PluginTag = "{\"FileName\":\"second\",\"VarList\":[\"a\",\"b\"],\"FileType\":0}" };
            var ui = plugin.CreateUI(action);
            var cb = (ComboBox)ui.Controls["cbPluginName"];
            var lb = (ListBox)ui.Controls["lbVarList"];
            Assert.Contains("first", cb.Items.Cast<string>());
            Assert.Equal("second", cb.SelectedItem);
            Assert.Equal(new[] { "a", "b" }, lb.Items.Cast<string>());

            // Changing the selection rewrites PluginTag at once, keeping VarList and the field
            // order FileName, VarList, FileType.
            cb.SelectedItem = "first";
            Assert.Equal("{\"FileName\":\"first\",\"VarList\":[\"a\",\"b\"],\"FileType\":0}", action.PluginTag);

            // The picker returns b and c; b is already listed, so only c is appended, giving a, b,
            // c.
            ShowSelectVariableFrm.Invoke = (a, b, c, d, e) => new List<string> { "b", "c" };
            Click(ui.Controls["select1"]);
            Assert.Equal("{\"FileName\":\"first\",\"VarList\":[\"a\",\"b\",\"c\"],\"FileType\":0}", action.PluginTag);

            lb.SelectedItem = "a";
            Click(ui.Controls["btnRemove"]);
            Assert.Equal("{\"FileName\":\"first\",\"VarList\":[\"b\",\"c\"],\"FileType\":0}", action.PluginTag);

            // The script "gone" does not exist, but the panel still opens and keeps that FileName.
            // The picker hook set above is static and still returns b and c.
            var gone = new PluginAction { PluginTag = "{\"FileName\":\"gone\",\"VarList\":[\"a\"],\"FileType\":0}" };
            Click(plugin.CreateUI(gone).Controls["select1"]);
            Assert.Equal("{\"FileName\":\"gone\",\"VarList\":[\"a\",\"b\",\"c\"],\"FileType\":0}", gone.PluginTag);
        }

        /// <summary>
        /// 以脚本名和变量名生成插件配置
        /// </summary>
        static PluginAction Action(string fileName, params string[] varList)
        {
            return new PluginAction { PluginTag = LitJson.JsonMapper.ToJson(new Config { FileName = fileName, VarList = varList.ToList() }) };
        }

        [Fact]
        public void DoActionRunsScriptAndWritesBackVariables()
        {
            WritePlugin("update", "<?php $vars['t'] .= gettype($vars['e']); $vars['n'] += 1; $vars['l'][] = 'c'; $vars['ro'] = 'x';");
            var vars = new List<VariableInfo>
            {
                new VariableInfo { VariableName = "t", VariableType = LpSdk.Enum.VariableType.Text, VariableStr = "文本" },
                new VariableInfo { VariableName = "n", VariableType = LpSdk.Enum.VariableType.Event, VariableInt = 41 },
                new VariableInfo { VariableName = "l", VariableType = LpSdk.Enum.VariableType.List, VariableList = { "a", "b" } },
                new VariableInfo { VariableName = "e", VariableType = LpSdk.Enum.VariableType.List },
                new VariableInfo { VariableName = "ro", VariableType = LpSdk.Enum.VariableType.Text, VariableStr = "r", ReadOnly = true },
                new VariableInfo { VariableName = "unsent", VariableType = LpSdk.Enum.VariableType.Text, VariableStr = "u" },
            };
            Assert.Equal("PHP插件:update执行成功！", plugin.DoAction(null, vars, Action("update", "t", "n", "l", "e", "ro")));
            // The empty list variable reaches PHP as an array, so gettype yields "array" and it is
            // appended to the text.
            Assert.Equal("文本array", vars[0].VariableStr);
            // Event variables travel as integers: 41 + 1 = 42.
            Assert.Equal(42, vars[1].VariableInt);
            Assert.Equal(new[] { "a", "b", "c" }, vars[2].VariableList);
            Assert.Empty(vars[3].VariableList);
            // The read-only variable keeps "r" even though the script assigned it.
            Assert.Equal("r", vars[4].VariableStr);
            // A variable missing from VarList and not assigned by the script stays as it was.
            Assert.Equal("u", vars[5].VariableStr);
        }

        [Fact]
        public void LongJsonGoesThroughDeletedTempFile()
        {
            // Only "long" is listed, yet t and n come back, so values the script assigns are
            // written back by name.
            WritePlugin("long", "<?php $vars['t'] = $argv[2]; $vars['n'] = strlen($vars['long']);");
            var vars = new List<VariableInfo>
            {
                new VariableInfo { VariableName = "long", VariableType = LpSdk.Enum.VariableType.Text, VariableStr = new string('长', 12000) },
                new VariableInfo { VariableName = "t", VariableType = LpSdk.Enum.VariableType.Text },
                new VariableInfo { VariableName = "n", VariableType = LpSdk.Enum.VariableType.Event },
            };
            plugin.DoAction(null, vars, Action("long", "long"));
            Assert.StartsWith(Path.GetTempPath(), vars[1].VariableStr);
            // The temp file is deleted once the script has run.
            Assert.False(File.Exists(vars[1].VariableStr));
            Assert.Equal(36000, vars[2].VariableInt);
        }

        [Fact]
        public void DoActionErrorsCarryScriptOutput()
        {
            WritePlugin("noise", "<?php echo 'oops';");
            WritePlugin("number", "<?php $vars['t'] = 5;");
            var vars = new List<VariableInfo> { new VariableInfo { VariableName = "t", VariableType = LpSdk.Enum.VariableType.Text } };
            // Output echoed before the JSON breaks parsing, and the exception message carries the
            // raw output, here "oops{...".
            Assert.StartsWith("oops{", Assert.Throws<Exception>(() => plugin.DoAction(null, vars, Action("noise", "t"))).Message);
            // A number returned for a text variable is rejected, and the message is the script's
            // whole output.
            Assert.Equal("{\"t\":5}", Assert.Throws<Exception>(() => plugin.DoAction(null, vars, Action("number", "t"))).Message);
        }
    }
}
