/*
 * Reads and writes key values in Windows INI files through the kernel32 profile-string functions,
 * so it runs only where those functions exist. read returns the default when the file is missing.
 * write first creates the folder and an empty file, then reports whether the write call returned
 * nonzero.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
namespace BraneRio
{
    /// <summary>
    /// 操作.ini文件的类
    /// </summary>
    public class OperateIniFile
    {
        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern long GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// 读Ini文件
        public static string read(string Section, string Key, string defaultText, String iniFilePath)
        {
            
            Console.WriteLine("iniFilePath:" + iniFilePath);
            
            if (File.Exists(iniFilePath))
            {
                // The buffer holds 1024 characters including the terminator, so a longer value
                // comes back cut to 1023 characters.
                StringBuilder temp = new StringBuilder(1024);
                // When the section or key is absent, the API copies defaultText into the buffer,
                // so both branches can return the default.
                GetPrivateProfileString(Section, Key, defaultText, temp, 1024, iniFilePath);
                return temp.ToString();
            }
            else
            {
                return defaultText;
            }
        }

        public static bool write(string Section, string Key, string Value, string iniFilePath)
        {
            string path=Path.GetDirectoryName(Path.GetFullPath(iniFilePath));
            //如果不存在就创建pathPath文件夹  
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }  
            //如果不存在就创建ini文件  
            if (!File.Exists(iniFilePath))
            {  
                // Close releases the handle opened by File.Create, so the profile function can
                // open the file afterwards.
                File.Create(iniFilePath).Close();  
            }  
            // WritePrivateProfileString returns zero on failure, and write maps that to false.
            long OpStation = WritePrivateProfileString(Section, Key, Value, iniFilePath);
            if (OpStation == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        
    } 
}
