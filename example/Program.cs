// The example host: does the host's part for one PHP action, which the real host can't do here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LitJson;

using LpAction;
using LpSdk;
using LpSdk.UI;

namespace PHPPlugin.Example
{
    /// <summary>
    /// 示例宿主：配置、检查并执行一个PHP插件动作
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment for the edit form and the modal variable
        /// picker.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Exit codes: 2 for bad usage, 1 when run mode fails the check or DoAction throws,
            // otherwise 0; edit mode returns 0 even when the check fails.
            if (args.Length != 3 || (args[0] != "edit" && args[0] != "run"))
            {
                Console.WriteLine("用法: Example.exe edit|run VARIABLES.json ACTION.txt");
                return 2;
            }
            IActionPlugin plugin = new PHP();
            var vars = JsonMapper.ToObject<List<VariableInfo>>(File.ReadAllText(args[1]));
            // A missing action file acts as a new action with an empty PluginTag, and edit mode
            // creates the file.
            var action = new PluginAction { PluginTag = File.Exists(args[2]) ? File.ReadAllText(args[2]) : "" };
            if (args[0] == "edit")
            {
                Console.WriteLine("PluginName: " + plugin.PluginName);
                Console.WriteLine("SuportHTTP: " + plugin.SuportHTTP);
                // The panel's variable picker calls this hook; its five flags are ignored and the
                // dialog offers the names from the JSON file.
                ShowSelectVariableFrm.Invoke = (a, b, c, d, e) => SelectVariables(vars);
                var ui = plugin.CreateUI(action);
                var form = new Form { Text = plugin.PluginName, ClientSize = ui.Size };
                form.Controls.Add(ui);
                Application.Run(form);
                // Application.Run blocks until the form closes, and the panel edits
                // action.PluginTag in place, so this saves the final configuration.
                File.WriteAllText(args[2], action.PluginTag);
            }
            string check = plugin.CheckAction(vars, action);
            Console.WriteLine("CheckAction: " + (check ?? "null"));
            if (args[0] == "edit") return 0;
            if (check != null) return 1;
            try
            {
                Console.WriteLine(plugin.DoAction(null, vars, action));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
            // Printed after DoAction so values the script wrote back are visible.
            Console.WriteLine(JsonMapper.ToJson(vars));
            return 0;
        }

        /// <summary>
        /// 列出任务变量供勾选，返回勾选的变量名
        /// </summary>
        static List<string> SelectVariables(List<VariableInfo> vars)
        {
            var list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
            list.Items.AddRange(vars.Select(v => v.VariableName).ToArray());
            var ok = new Button { Text = "确定", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            var form = new Form { Text = "选择变量", AcceptButton = ok };
            form.Controls.AddRange(new Control[] { list, ok });
            // Checked names come back in list order; closing without OK returns an empty list, as
            // the hook requires.
            return form.ShowDialog() == DialogResult.OK ? list.CheckedItems.Cast<string>().ToList() : new List<string>();
        }
    }
}
