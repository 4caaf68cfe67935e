/*
 * Runs a chosen PHP script from the application's Plugins folder as an action plugin, using the
 * bundled PHP runtime under RunTime\PHP. The action's PluginTag holds a JSON Config. CheckAction
 * validates that config, and CreateUI hands it to PHPUI for editing. DoAction picks the configured
 * variables and passes them to DoPHPPlugin, which serializes them to URL-encoded JSON and runs
 * php.exe on LpInterface.php with the script path and the data. It then parses the script's
 * standard output as JSON and writes the values back into the task's variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;
using System.Windows.Forms;

using LpAction;
using LpSdk;
using LpSdk.UI;

namespace PHPPlugin
{
    /// <summary>
    /// PHP插件
    /// </summary>
    public class PHP : IActionPlugin
    {
        string IActionPlugin.PluginName
        {
            get { return "PHP插件"; }
        }

        /// <summary>
        /// 插件是否支持HTTP任务
        /// </summary>
        bool IActionPlugin.SuportHTTP
        {
            get { return false; }
        }

        /// <summary>
        /// 检查插件配置是否存在问题
        /// </summary>
        /// <param name="plugin">插件动作</param>
        /// <returns>字符串为描述错误信息 null表示动作配置没有问题</returns>
        string IActionPlugin.CheckAction(List<VariableInfo> varInfo, PluginAction plugin)
        {
            // An empty tag means no configuration has been saved yet, so there is nothing to
            // deserialize.
            if (string.IsNullOrEmpty(plugin.PluginTag)) return "请先完成PHP插件配置";
            Config cfg = LitJson.JsonMapper.ToObject<Config>(plugin.PluginTag);
            // The script path is built the same way as in DoAction, so the file checked here is
            // the file that will run.
            string s = AppDomain.CurrentDomain.BaseDirectory + "Plugins\\" + cfg.FileName + ".php";

            if (!File.Exists(s)) return "找不到插件:"+s;
            // An action with no variables selected is rejected even when the script exists.
            if (cfg.VarList.Count <= 0) return "请先完成PHP插件配置";

            return null;
        }

        /// <summary>
        /// 创建插件UI实例
        /// </summary>
        /// <param name="plugin">插件动作</param>
        /// <returns>包含插件参数配置的UI实例</returns>
        UserControl IActionPlugin.CreateUI(PluginAction plugin)
        {
            return new PHPUI(plugin);
        }

        /// <summary>
        /// 执行插件
        /// </summary>
        /// <param name="doc">执行环境的文档实例</param>
        /// <param name="plugin">插件动作</param>
        /// <returns>插件执行结果反馈</returns>
        string IActionPlugin.DoAction(IDocument doc, List<VariableInfo> varInfo, PluginAction plugin)
        {
            Config cfg = LitJson.JsonMapper.ToObject<Config>(plugin.PluginTag);

            //查找插件所需变量
            List<VariableInfo> setVarInfo = new List<VariableInfo>();
            foreach (var v in cfg.VarList)
            {
                // Configured names with no matching task variable are dropped silently, and if
                // several variables share a name the first one is used. For example, VarList [a,
                // x] with task variables a and b gives setVarInfo [a].
                var vv = varInfo.FirstOrDefault(u => u.VariableName == v);
                if (vv != null) setVarInfo.Add(vv);
            }

            #region 执行PHP脚本
            //调用插件进行处理
            DoPHPPlugin(varInfo, setVarInfo, AppDomain.CurrentDomain.BaseDirectory + "Plugins\\" + cfg.FileName + ".php");
            #endregion           

            // This success text is returned whenever DoPHPPlugin returns, and any failure surfaces
            // as an exception from that call instead.
            return "PHP插件:" + cfg.FileName + "执行成功！";             
        }

        /// <summary>
        /// 执行PHP插件处理变量
        /// </summary>
        /// <param name="varInfo">本条任务可以使用的变量表</param>
        /// <param name="setVarInfo">传入PHP的变量</param>
        /// <param name="phpfile">PHP插件的文件名</param>
        static void DoPHPPlugin(List<VariableInfo> varInfo, List<VariableInfo> setVarInfo, string phpfile)
        {
            #region 发送JSON数据给PHP开始执行

            //生成发送数据
            LitJson.JsonData jdata = new LitJson.JsonData();
            // Each variable becomes a JSON property keyed by its name: Text as a string, Event as
            // its integer and List as an array of strings, while other types are left out. For
            // example, Text title = "Hi" and List tags = [x, y] give
            // {"title":"Hi","tags":["x","y"]}.
            for (int j = 0; j < setVarInfo.Count; j++)
            {
                switch (setVarInfo[j].VariableType)
                {
                    case LpSdk.Enum.VariableType.Text: jdata[setVarInfo[j].VariableName] = setVarInfo[j].VariableStr;
                        break;
                    case LpSdk.Enum.VariableType.Event: jdata[setVarInfo[j].VariableName] = setVarInfo[j].VariableInt;
                        break;
                    case LpSdk.Enum.VariableType.List:
                        jdata[setVarInfo[j].VariableName] = new LitJson.JsonData();
                        // The new node is marked as an array before any items are appended, so a
                        // list with no items still has array type.
                        jdata[setVarInfo[j].VariableName].SetJsonType(LitJson.JsonType.Array);
                        foreach (string vss in setVarInfo[j].VariableList) jdata[setVarInfo[j].VariableName].Add(vss);
                        break;
                }
            }
            string jsonSend = jdata.ToJson();
            //转为utf8URL格式供PHP处理
            jsonSend = HttpUtility.UrlEncode(jsonSend, Encoding.UTF8);

            //执行插件
            string phppath = AppDomain.CurrentDomain.BaseDirectory + "RunTime\\PHP\\";
            // The script path is URL-encoded like the JSON, so spaces and non-ASCII characters
            // reach PHP as one token without quoting issues.
            phpfile = HttpUtility.UrlEncode(phpfile, Encoding.UTF8);

            // The arguments are the bundled php.ini, a relative path to the LpInterface.php entry
            // script and the encoded target script path; the data is appended below as the fourth
            // argument.
            string pargs = "-c \"" + phppath + "php.ini\" \"LpInterface.php\" \"" + phpfile + "\"";

            //标记文件保存引擎传给PHP的变量名和类型，处理完成后删除
            string importFile = null;           

            // Windows limits command-line length, so large payloads go through a temp file whose
            // path replaces the inline JSON. For example, 200 characters of arguments plus 29,900
            // of encoded JSON give 30,100, which exceeds 30000 and uses the file.
            if (pargs.Length + jsonSend.Length > 30000)
            {
                //添加JSON数据
                importFile = Path.GetTempFileName();               
                // The file holds the same URL-encoded text that would otherwise be passed inline.
                Lv.IO.SaveFile(importFile, jsonSend, Encoding.UTF8);

                //添加传入变量的文件名
                pargs = pargs + " \"" + importFile + "\"";
            }
            else
            {
                pargs = pargs + " \"" + jsonSend + "\"";
            }

            //执行PHP读取接受JSON并生成JSON格式返回处理后的结果
            string jsonReceive = Lv.Process.StartProcess(phppath + "php.exe", phppath, pargs, System.Diagnostics.ProcessWindowStyle.Hidden,Encoding.UTF8);

            //删除临时导入文件
            try
            {
                // The file is deleted before the output is parsed, and any error here is swallowed
                // so that a locked or missing file cannot fail the action.
                if (importFile != null && File.Exists(importFile)) File.Delete(importFile);
            }
            catch { }
            #endregion
            #region 获取PHP返回的JSON数据，更新到变量表
            try
            {
                // The script's whole standard output must be one JSON object keyed by variable
                // names; anything else throws and is handled by the catch below.
                LitJson.JsonData ljd = LitJson.JsonMapper.ToObject(jsonReceive);
                
                // Every task variable can be written back, not only the ones sent in, so a script
                // may set any writable variable by returning its name.
                foreach (var v in varInfo)
                {
                    //跳过只读或者未返回的变量
                    if (v.ReadOnly || !ljd.Keys.Contains(v.VariableName)) continue;

                    // A key whose value maps to null leaves the variable unchanged.
                    LitJson.JsonData jd = ljd[v.VariableName];
                    if (jd == null) continue;
                    // Variables are updated in turn, so those handled before a type mismatch keep
                    // their new values when a later one throws.
                    switch (v.VariableType)
                    {
                        case LpSdk.Enum.VariableType.Text:
                            if (jd.IsString) v.VariableStr = jd.ToString();
                            else
                            {
                                throw new Exception(string.Format("文本变量{0}被Py处理成非文本类型",v.VariableName));
                            }
                            break;
                        case LpSdk.Enum.VariableType.Event:
                            // Only JSON integers are accepted, and the value is parsed back from
                            // its text form.
                            if (jd.IsInt) v.VariableInt = int.Parse(jd.ToString());
                            else
                            {
                                throw new Exception(string.Format("计数器变量{0}被Py处理成非数字类型", v.VariableName));
                            }
                            break;
                        // A returned value that is not an array empties the list rather than
                        // failing, and array items are converted with ToString.
                        case LpSdk.Enum.VariableType.List:
                            List<string> resulData = new List<string>();
                            if (jd.IsArray)
                            {
                                foreach (LitJson.JsonData jdc in jd) resulData.Add(jdc.ToString());
                            }
                            v.VariableList = resulData;
                            break;
                    }
                }
            }
            catch (Exception)
            {
                //取异常中的PHP 返回的标准输出全文返回
                if (!string.IsNullOrEmpty(jsonReceive))//如果脚本没有成功返回JSON数据，就把输出全部返回显示
                {
                    // Every exception from parsing or from the type checks above ends here, so the
                    // thrown message is the script's raw output rather than the type message.
                    throw new Exception(jsonReceive);
                }
                else
                {
                    // When there is no output at all, the message gives the full command line so
                    // the script can be run by hand.
                    throw new Exception("插件存在问题，请命令行测试运行： \"" + phppath + "php.exe\" " + pargs.Trim());
                }
            }
           
            #endregion
        }
    }
}
