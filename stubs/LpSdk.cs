// Stand-in for the host's SDK, which can't be had here: only the members that src/ calls.
using System;
using System.Collections.Generic;

namespace LpSdk
{
    /// <summary>
    /// 执行环境的文档
    /// </summary>
    public interface IDocument
    {
    }

    /// <summary>
    /// 任务变量
    /// </summary>
    public class VariableInfo
    {
        public string VariableName { get; set; } = "";

        public Enum.VariableType VariableType { get; set; }

        public string VariableStr { get; set; } = "";

        public int VariableInt { get; set; }

        public List<string> VariableList { get; set; } = new List<string>();

        public bool ReadOnly { get; set; }
    }
}

namespace LpSdk.Enum
{
    /// <summary>
    /// 变量类型
    /// </summary>
    public enum VariableType
    {
        Text,
        Event,
        List
    }
}

namespace LpSdk.UI
{
    /// <summary>
    /// 宿主的变量选择窗口
    /// </summary>
    public static class ShowSelectVariableFrm
    {
        /// <summary>
        /// 由宿主设置：返回用户从任务变量中选中的变量名，未选时为空列表
        /// </summary>
        public static Func<bool, bool, bool, bool, bool, List<string>> Invoke;
    }
}
