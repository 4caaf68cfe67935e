// Stand-in for the host's SDK, which can't be had here: only the members that src/ calls.
using System.Collections.Generic;
using System.Windows.Forms;

using LpSdk;

namespace LpAction
{
    /// <summary>
    /// 宿主加载的动作插件接口
    /// </summary>
    public interface IActionPlugin
    {
        string PluginName { get; }

        bool SuportHTTP { get; }

        string CheckAction(List<VariableInfo> varInfo, PluginAction plugin);

        UserControl CreateUI(PluginAction plugin);

        string DoAction(IDocument doc, List<VariableInfo> varInfo, PluginAction plugin);
    }

    /// <summary>
    /// 任务中的一个插件动作
    /// </summary>
    public class PluginAction
    {
        /// <summary>
        /// 插件保存的配置，新动作为空字符串
        /// </summary>
        public string PluginTag { get; set; } = "";
    }
}
