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
        IActionPlugin plugin = new PHP();

        /// <summary>
        /// 把脚本放入程序目录的Plugins文件夹
        /// </summary>
        static void WritePlugin(string name, string code)
        {
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "Plugins");
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "Plugins/" + name + ".php", code);
        }

        /// <summary>
        /// 像用户点击一样触发控件的Click事件
        /// </summary>
        static void Click(Control control)
        {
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
            Assert.Equal("请先完成PHP插件配置", plugin.CheckAction(vars, new PluginAction()));
            Assert.Equal("找不到插件:" + AppDomain.CurrentDomain.BaseDirectory + "Plugins\\none.php",
                plugin.CheckAction(vars, new PluginAction { PluginTag = "{\"FileName\":\"none\",\"VarList\":[\"a\"]}" }));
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

            cb.SelectedItem = "first";
            Assert.Equal("{\"FileName\":\"first\",\"VarList\":[\"a\",\"b\"],\"FileType\":0}", action.PluginTag);

            ShowSelectVariableFrm.Invoke = (a, b, c, d, e) => new List<string> { "b", "c" };
            Click(ui.Controls["select1"]);
            Assert.Equal("{\"FileName\":\"first\",\"VarList\":[\"a\",\"b\",\"c\"],\"FileType\":0}", action.PluginTag);

            lb.SelectedItem = "a";
            Click(ui.Controls["btnRemove"]);
            Assert.Equal("{\"FileName\":\"first\",\"VarList\":[\"b\",\"c\"],\"FileType\":0}", action.PluginTag);
        }
    }
}
