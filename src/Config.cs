using System.Collections.Generic;


namespace PHPPlugin
{
    /// <summary>
    /// 描述客户端PHP插件配置的类型
    /// </summary>
    public class Config
    {
        /// <summary>
        /// 执行的php文件名称（不含.php后缀名）
        /// </summary>
        public string FileName = "";

        /// <summary>
        /// 传入PHP中要处理的变量列表
        /// </summary>
        public List<string> VarList = new List<string>();

        /// <summary>
        /// 插件类型0：直接插入到文档；1：生成缓存结果
        /// </summary>
        public int FileType = 0;
    }
}
