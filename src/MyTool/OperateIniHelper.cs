/*
 * Reads and writes INI settings through the kernel32 profile-string functions, in a file under the
 * startup folder whose subfolder and name are set at construction. Any file name given gets the
 * .ini extension, and the full path is rebuilt on every read of IniFilePath. Reading a missing or
 * blank key writes "0" for it and returns "0". After a write, the file and a sibling name ending
 * in _closed.ini are passed to Tool.EncryptFile.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace MyTool
{
    public class OperateIniHelper
    {

        /// <summary>
        /// Public and static, so a change applies to every instance, both to names set later and to
        /// each derived _closed name.
        /// </summary>
        public static string Suffix = ".ini";

        private string _iniFilePath = "Config";

        private string _iniFileName = "Default.ini";

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int WritePrivateProfileString(string section, string key, string value, string filePath);
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder returnValue, int size, string filePath);


        public string IniFilePath
        {
            get
            {

                // The setter stores only the subfolder, while the getter returns the full path,
                // for example StartupPath\MyAlgorithm\MyAlgorithm_1.ini.
                return Path.Combine(Application.StartupPath, _iniFilePath, _iniFileName);
            }

            set
            {
                _iniFilePath = value;
            }
        }

        public string IniFileName
        {
            get
            {
                return _iniFileName;

            }
            set
            {
                // The name is cut at its last dot, so "a.txt" becomes "a.ini", "a.b.c" becomes
                // "a.b.ini" and "a" becomes "a.ini".
                var indexOf = value.LastIndexOf('.');
                if (indexOf == -1)
                    _iniFileName = value + Suffix;
                else
                    _iniFileName = value.Substring(0, indexOf) + Suffix;

            }
        }

        /// <summary>
        /// A call with no arguments binds to this overload, not the all-optional one, so the
        /// defaults Config and Default.ini stay and no folder is created.
        /// </summary>
        public OperateIniHelper()
        {

        }

        /// <summary>
        /// 配置文件操作辅助类
        /// </summary>
        /// <param name="iniFileName">文件名称</param>
        /// <param name="iniFilePath">文件目录</param>
        public OperateIniHelper(string iniFileName = "MyAlgorithm_1", string iniFilePath = "MyAlgorithm")
        {

            // The name is set before the folder check because IniFilePath's getter reads it; the
            // check creates the subfolder and its result is ignored.
            IniFileName = iniFileName;
            IniFilePath = iniFilePath;
            GetValidFilePath(IniFilePath);

        }



        /// <summary>
        /// 写入INI文件
        /// </summary>
        /// <param name="section">项目名称(如 [DataBase])</param>
        /// <param name="key">键 (如 Server)</param>
        /// <param name="value">值</param>
        public void SetValue(string section, string key, object value, string path = "")
        {

            // An empty or null path selects IniFilePath, and a null value writes nothing.
            if (!string.IsNullOrEmpty(path) && value != null)
            {

                WritePrivateProfileString(section.Trim(), key.Trim(), value.ToString(), path);


                // 保存之后 ，另存为 闭合文件 

                var indexof = path.LastIndexOf('.');
                if (indexof != -1)
                {
                    // For C:\App\MyAlgorithm\MyAlgorithm_1.ini this gives
                    // C:\App\MyAlgorithm\MyAlgorithm_1_closed.ini.
                    var closedPath = path.Substring(0, indexof) + "_closed" + Suffix;
                    Tool.EncryptFile(path, closedPath, "", "");
                }





            }
            else if (value != null)
            {
                WritePrivateProfileString(section.Trim(), key.Trim(), value.ToString(), IniFilePath);

                // 保存之后 ，另存为 闭合文件 

                var indexof = IniFilePath.LastIndexOf('.');
                if (indexof != -1)
                {
                    var closedPath = IniFilePath.Substring(0, indexof) + "_closed" + Suffix;
                    Tool.EncryptFile(IniFilePath, closedPath, "", "");
                }


            }



        }

        public string GetValue(string section, string key, string path = "")
        {
            // Values longer than 254 characters are cut, since the buffer capacity is passed as
            // the size.
            StringBuilder temp = new StringBuilder(255);
            // A relative path is taken under the startup folder, so the read and the default
            // written below use the same file.
            if (!string.IsNullOrEmpty(path))
                path = Path.GetFullPath(Path.Combine(Application.StartupPath, path));
            // The check also creates the file's folder; an explicit path that fails it falls back
            // to reading IniFilePath.
            if (path != "" && path != null && GetValidFilePath(path).Item1)
                GetPrivateProfileString(section.Trim(), key.Trim(), string.Empty, temp, temp.Capacity, path);
            else if (GetValidFilePath(IniFilePath).Item1)
                GetPrivateProfileString(section.Trim(), key.Trim(), string.Empty, temp, temp.Capacity, IniFilePath);

            // 设置默认值 
            if (string.IsNullOrEmpty(temp.ToString().Trim()))
            {
                // A missing key reads as empty because string.Empty is the default passed, so a
                // first read of [Main] Speed stores Speed=0 and returns "0".
                var defaultStr = "0";
                if (path != "" && path != null)
                    this.SetValue(section.Trim(), key.Trim(), defaultStr, path);
                else
                    this.SetValue(section.Trim(), key.Trim(), defaultStr, "");
                return defaultStr;
            }
            else
                return temp.ToString();



        }


        /// <summary>
        /// 获取有效的文件路径
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static (bool, string) GetValidFilePath(string path)
        {
            try
            {
                if (path == "" || path == null)
                    return (false, null);

                // Only an absolute, normalized path passes (compared ignoring case);
                // "Config\a.ini" or a path with ".." fails, and its folder is not created.
                var isValid = Path.GetFullPath(path) is string fullPath
                              && !string.IsNullOrWhiteSpace(fullPath)
                              && path.Equals(fullPath, StringComparison.OrdinalIgnoreCase);


                if (isValid)
                {
                    var directoryPath = Path.GetDirectoryName(path);
                    // directoryPath is null for a root path, which is why the null check is there.
                    if (!Directory.Exists(directoryPath) && directoryPath != null)
                    {
                        try
                        {
                            Directory.CreateDirectory(directoryPath);
                        }
                        catch
                        {
                            return (false, null);
                        }
                    }
                }


                // The path as given is returned, not the normalized form.
                return (isValid, path);
            }
            catch
            {
                // Any exception, such as from illegal characters in GetFullPath, makes the path
                // invalid.
                return (false, null);
            }
        }
    }
}
