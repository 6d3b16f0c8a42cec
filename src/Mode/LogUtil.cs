using System;
using System.IO;

namespace UploadImg.Mode
{
    public class LogUtil
    {
        private static readonly object lockObj = new object();

        /// <summary>
        /// 异常日志：追加时间及异常信息
        /// </summary>
        public static void writeExceptionLog(Exception e)
        {
            try
            {
                lock (lockObj)
                {
                    File.AppendAllText(Path.Combine(APPConst.UserTempPath, "Exception.log"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + e + Environment.NewLine);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 将路径等文本写入指定的文件（供更新程序读取）
        /// </summary>
        public static void writePathLog(string path, string text)
        {
            try
            {
                File.WriteAllText(path, text);
            }
            catch (Exception ex)
            {
                writeExceptionLog(ex);
            }
        }
    }
}
