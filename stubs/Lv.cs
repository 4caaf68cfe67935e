// Stand-in for the host's SDK, which can't be had here: only the members that src/ calls.
using System.IO;
using System.Text;

namespace Lv
{
    /// <summary>
    /// 文件操作
    /// </summary>
    public static class IO
    {
        public static void SaveFile(string path, string text, Encoding encoding)
        {
            File.WriteAllText(path, text, encoding);
        }
    }

    /// <summary>
    /// 进程操作
    /// </summary>
    public static class Process
    {
        /// <summary>
        /// 在工作目录中运行程序，等待其退出并返回标准输出
        /// </summary>
        public static string StartProcess(string file, string workingDirectory, string arguments, System.Diagnostics.ProcessWindowStyle windowStyle, Encoding encoding)
        {
            var info = new System.Diagnostics.ProcessStartInfo(file, arguments)
            {
                // MONO_IOMAP maps backslashes in the file name, not in the working folder
                WorkingDirectory = workingDirectory.Replace('\\', Path.DirectorySeparatorChar),
                WindowStyle = windowStyle,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = encoding
            };
            using (var p = System.Diagnostics.Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }
    }
}

namespace Lv.UI
{
    /// <summary>
    /// 设计器放置的小选择按钮
    /// </summary>
    public class Select : System.Windows.Forms.Control
    {
    }
}
