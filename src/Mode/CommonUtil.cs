/*
 * Static helpers that read app settings, delete jpg, jpeg and png files from a folder or from its
 * four-character subfolders, check a version endpoint, download a binary file, read EXIF
 * orientation, load the task list into APPConst.TaskInfoList, and convert between millisecond
 * timestamps and local date strings. The methods keep no state of their own. The version check and
 * the task query read server addresses and the user's identity from APPConst and fetch text
 * through HttpHandler.ReadURLContent. SaveBinaryFile is called only from SaveFileFromUrl. Most
 * methods catch their own exceptions and report failure through a return value or an empty result.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Net;

namespace UploadImg.Mode
{
    public class CommonUtil
    {
        /// <summary>
        /// A missing key yields null, so ToString throws; the catch prints the message and the
        /// method returns the initial empty string.
        /// </summary>
        public static string ReadAppConfig(string Key)
        {
            string Value = string.Empty;
            try
            {
                Value = ConfigurationManager.AppSettings[Key].ToString();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return Value;
        }
        /// <summary>
        /// 获取文件夹中的文件并删除
        /// </summary>
        /// <param name="path">文件夹的路径</param>
        public static void DeleteDirectoryFiles(String path)
        {
            // Only the top level of path is scanned, and subfolder entries fail File.Exists and
            // are skipped. Listing the folder sits outside the try, so a missing path throws to
            // the caller, while each file has its own try so one failed delete does not stop the
            // rest.
            foreach (String d in Directory.GetFileSystemEntries(path))
            {
                try{
                if (File.Exists(d))
                {
                    //如果d是一个路径，并且该路径存在，则说明d是一个文件
                    FileInfo fileInfo = new FileInfo(d);
                    //判断文件是否为之前上传到相册的图片文件（这里路径中不一定只有照片文件，还可能存在其他文件）
                    //删除jpg,jpeg,png格式的文件
                    String extension = fileInfo.Extension.ToLower();
                    // The extension is lower-cased first, so "PHOTO.JPG" matches ".jpg"; files
                    // with any other extension are kept.
                    if (extension.Equals(".jpg") || extension.Equals(".jpeg") || extension.Equals(".png"))
                    {
                        //若果文件有只读属性,去掉只读属性
                        if (fileInfo.Attributes.ToString().IndexOf("ReadOnly") != -1)
                        {
                            // File.Delete refuses read-only files, so the flag is cleared first.
                            // Attributes.ToString lists flag names such as "ReadOnly, Archive",
                            // which is why a substring test is used.
                            fileInfo.Attributes = FileAttributes.Normal;
                        }
                        File.Delete(fileInfo.FullName);
                    }
                }
                }catch(Exception e){
                    Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// 获取子文件夹中文件并删除
        /// </summary>
        /// <param name="sourceFolderPath"></param>
        public static void DeleteSubDirectoryFiles(String sourceFolderPath)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceFolderPath);
            DirectoryInfo[] dirs = dir.GetDirectories();
            // 删除子文件夹中文件
            foreach (DirectoryInfo subDir in dirs)
            {
                // 本地需要管理的文件夹只有带年份的文件夹（年份有4为数字，如：2019）
                if (subDir.Name.Length == 4)
                {
                    // Only subfolders whose name is exactly four characters are searched, and they
                    // are searched recursively. The try wraps a whole subfolder, so the first
                    // failing delete skips the rest of that subfolder, but the loop still moves on
                    // to the next one.
                    try{
                    FileInfo[] filesInfo = subDir.GetFiles("*.*", SearchOption.AllDirectories);
                    foreach (FileInfo fileInfo in filesInfo)
                    {
                        //判断文件是否为之前上传到相册的图片文件
                        //删除jpg,jpeg,and png格式的文件
                        String extension = fileInfo.Extension.ToLower();
                        if (extension.Equals(".jpg") || extension.Equals(".jpeg") || extension.Equals(".png"))
                        {
                            //若果文件有只读属性,去掉只读属性
                            if (fileInfo.Attributes.ToString().IndexOf("ReadOnly") != -1)
                            {
                                fileInfo.Attributes = FileAttributes.Normal;
                            }
                            File.Delete(fileInfo.FullName);
                        }
                    }
                    } catch(Exception e){
                        Console.WriteLine(e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Returns "error" when the HTTP helper reports "error", the exception message on any other
        /// failure, and "" otherwise, whether or not an update exists. An update shows only as
        /// non-empty newversion and verurl, which are set when status is "0" and hasNew is "1".
        /// </summary>
        public static string GetVersionUrl(string version, out string newversion, out string verurl)
        {
            newversion = "";
            verurl = "";
            try
            {
                string apiurl = String.Format(APPConst.URL_VERSION, APPConst.timerbackendServer, version);
                string strRet = HttpHandler.ReadURLContent(apiurl, 5000);
                if ("error".Equals(strRet))
                {
                    Console.WriteLine("GetVersionUrl: " + strRet);
                    return "error";
                }
                JObject root = JObject.Parse(strRet);
                String status = root["status"].ToString();
                String hasNew = root["hasNew"].ToString();

                if (status == "0" && hasNew == "1")
                {
                    // content is turned back into text and parsed again, so it is accepted either
                    // as a nested object or as a JSON string that holds an object.
                    JObject info = JObject.Parse(root["content"].ToString());
                    verurl = info["url"].ToString();
                    newversion = info["version"].ToString();
                    LogUtil.writePathLog(APPConst.PathNewExeLog, verurl);
                }
                return "";
            }
            catch (Exception e)
            {
                LogUtil.writeExceptionLog(e);
                return e.Message;
            }
        }

        /// <summary>
        /// Returns true only when a non-empty file was written. Any existing file is deleted first.
        /// A response whose content type starts with "text/", such as an HTML error page, writes
        /// nothing and counts as failure. Exceptions are logged and give false, and the response is
        /// closed in finally.
        /// </summary>
        public static bool SaveFileFromUrl(string FileName, string Url)
        {
            long responseLength = 0;
            WebResponse response = null;
            try
            {
                File.Delete(FileName);
                HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(Url);
                
                response = request.GetResponse();
                if (!response.ContentType.ToLower().StartsWith("text/"))
                {
                    responseLength = SaveBinaryFile(response, FileName) ? new FileInfo(FileName).Length : 0;
                }
            }
            catch (Exception ex)
            {
                responseLength = 0;
                LogUtil.writeExceptionLog(ex);
            }
            finally
            {
                if (response != null) response.Close();
            }
            if (responseLength <= 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Copies the stream in 1 KB chunks until Read returns 0. Any exception gives false. The
        /// output stream is closed in finally in every case, so the file is released before
        /// SaveFileFromUrl reads its length.
        /// </summary>
        private static bool SaveBinaryFile(WebResponse response, string FileName)
        {
            bool Value = true;
            byte[] buffer = new byte[1024];
            Stream outStream = null;
            try
            {
                if (File.Exists(FileName))
                    File.Delete(FileName);
                outStream = System.IO.File.Create(FileName);
                Stream inStream = response.GetResponseStream();
                int l;
                do
                {
                    l = inStream.Read(buffer, 0, buffer.Length);
                    if (l > 0)
                        outStream.Write(buffer, 0, l);
                }
                while (l > 0);
                outStream.Close();
                inStream.Close();
            }
            catch
            {
                Value = false;
            }
            finally
            {
                if (outStream != null) outStream.Close();
            }
            return Value;
        }

        /// <summary>
        /// Maps the EXIF Orientation tag (0x0112) to the rotation that turns the image upright: 6
        /// gives Rotate90, 8 gives Rotate270, 3 gives Rotate180, and any other value or a missing
        /// tag gives no rotation. isRotate is true only for 90 and 270, where width and height
        /// swap. Image.FromFile is not guarded, so a bad path throws to the caller.
        /// </summary>
        public static RotateFlipType ReadRotateFlipType(string path, out bool isRotate)
        {
            isRotate = false;
            RotateFlipType rotateFlipType = RotateFlipType.RotateNoneFlipNone;
            using (Image image = Image.FromFile(path))
            {
                foreach (System.Drawing.Imaging.PropertyItem item in image.PropertyItems)
                {
                    
                    if (item.Id == 0x0112 /* OrientationId */)
                    {
                        if (item.Value[0] == 6)
                        {
                            rotateFlipType = RotateFlipType.Rotate90FlipNone;
                            isRotate = true;
                        }
                        else if (item.Value[0] == 8)
                        {
                            rotateFlipType = RotateFlipType.Rotate270FlipNone;
                            isRotate = true;
                        }
                        else if (item.Value[0] == 3) {
                            rotateFlipType = RotateFlipType.Rotate180FlipNone;
                        }
                        //重置Exif信息
                        item.Value[0] = 1;
                    }
                }
            }
            return rotateFlipType;
        }

        /// <summary>
        /// 获取作业信息
        /// </summary>
        /// <param name="userType"></param>
        /// <param name="page"></param>
        /// <param name="size"></param>
        public static void QueryAlbumByCameraUserId(String userType="3",int page = 0, int size = int.MaxValue)
        {
            // userType "3" uses the camera-user query, and USER_TYPE_1 or USER_TYPE_2 use the
            // third-party query. Any other value sets an empty list without making a request. Any
            // exception while fetching or parsing also leaves an empty list and is logged.
            try
            {
                //无眼记账户及无眼记快捷登录均可调用该接口获取作业列表，无眼记快捷登录方式使用第三方登录平台的账户信息
                string url = String.Format("{0}/album/queryAlbumByCameraUserId?cameraUserId={1}&page={2}&size={3}", APPConst.photoLoginServer, APPConst.userId,page,size);
                //若为微信或QQ用户，则调用根据Third_User_Id and Third_User_Type 查询Leafnode节点权限相册接口
                if (userType == APPConst.USER_TYPE_1 || userType == APPConst.USER_TYPE_2)
                {
                    url = String.Format("{0}/album/queryLeafAlbumByThirdUserId?thirdUserId={1}&thirdUserType={2}&page={3}&size={4}", APPConst.photoLoginServer, APPConst.thirdUserId,APPConst.thirdUserType,page,size);
                }
                else if (userType != "3")
                {
                    APPConst.TaskInfoList = new List<VM_TaskInfo>();
                    return;
                }
                string strRet = HttpHandler.ReadURLContent(url, 20000);
                JObject root = JObject.Parse(strRet);
                JObject result = JObject.Parse(root["result"].ToString());
                // If the response lacks result or content, the indexer returns null, and ToString
                // throws into the catch.
                string content = result["content"].ToString();

                //字段转换
                String s1 = "is_write,album_level,camera_start_time,parent_album_id,task_start_time,is_leafnode,album_ali_oss_url,uplaodPhotoNum,watermark_stype,is_evdevex_logo,is_open,camera_status,camera_end_time,is_delete,album_size,album_id,album_photo_num,album_key,create_time,task_end_time,task_latest_upload_time,album_type,album_name,albumNamePath,rootAlbumName";
                String s2 = "isWrite,albumLevel,cameraStartTime,parentAlbumId,taskStartTime,isLeafnode,albumAliOssUrl,uplaodPhotoNum,watermarkStype,isEvdevexLogo,isOpen,cameraStatus,cameraEndTime,isDelete,albumSize,albumId,albumPhotoNum,albumKey,createTime,taskEndTime,taskLatestUploadTime,albumType,albumName,albumNamePath,rootAlbumName";
                // s1 and s2 are paired by index, so both must keep the same length and order; for
                // example is_write becomes isWrite and album_id becomes albumId. Replacement works
                // on quoted text, so a string value that exactly equals a server key is renamed as
                // well.
                String[] serverNames = s1.Split(',');
                String[] modelNames = s2.Split(',');
                for (int i = 0; i < serverNames.Length; i++)
                {
                    //替换为需要的字段
                    content = content.Replace("\"" + serverNames[i] + "\"", "\"" + modelNames[i] + "\"");
                }

                //初始化序列化器
                Newtonsoft.Json.JsonSerializer jsonSerializer = new Newtonsoft.Json.JsonSerializer();
                //初始化字符串输入流
                StringReader sr = new StringReader(content);
                //利用JsonNet的解决器将Json串反序列化成相应的model
                object obj = jsonSerializer.Deserialize(new Newtonsoft.Json.JsonTextReader(sr), typeof(List<VM_TaskInfo>));
                APPConst.TaskInfoList = obj as List<VM_TaskInfo>;
                if (APPConst.userType == APPConst.UserType1)
                {
                    // This test reads APPConst.userType, not the userType argument. For that type
                    // every task's EndTime is overwritten with a fixed display text.
                    foreach (var item in APPConst.TaskInfoList)
                    {
                        item.EndTime = "无限制　　　";
                    }
                }
            }
            catch (Exception e)
            {
                APPConst.TaskInfoList = new List<VM_TaskInfo>();
                LogUtil.writeExceptionLog(e);
            }
        }

        /// <summary>
        /// 将毫秒数转化为时间日期
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string GetDateFromMs(string s)
        {
            try
            {
                // s is taken as milliseconds since the Unix epoch, so "1500" becomes 1.5 seconds
                // past it. Input that does not parse returns an empty string.
                double seconds = double.Parse(s) / 1000;

                DateTime time = TimeZone.CurrentTimeZone.ToLocalTime(DateTime.Parse("1970-01-01 00:00:00")).AddSeconds(seconds);

                string timeText = time.ToString("yyyy-MM-dd HH:mm:ss");
                Console.WriteLine("------------" + timeText);
                return timeText;
            }
            catch
            {
                return "";
            }

        }

        //DateTime时间格式转换为Unix时间戳格式
        public static long ConvertDateTimeInt(string time)
        {
            DateTime dt;
            long t = 0;
            try
            {
                // Input that does not parse as a date returns 0.
                if(DateTime.TryParse(time, out dt))
                {
                    DateTime dt1 = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
                    TimeSpan toNow = dt.Subtract(dt1);
                    string st = toNow.Ticks.ToString();
                    // Ticks are 100-nanosecond units, so dropping the last four digits divides by
                    // 10,000 and truncates to whole milliseconds: 15,000,000 ticks becomes 1500. A
                    // span of four digits or fewer throws here, and the catch returns 0.
                    st = st.Substring(0, st.Length - 4);
                    t = long.Parse(st);
                }
                

            }
            catch (Exception e)
            {
                LogUtil.writeExceptionLog(e);
                t = 0;
            }
            return t;

        }

        //获取当前DateTime时间格式的Unix时间戳格式
        public static long ConvertDateTimeIntByNow()
        {
            long t = 0;
            try
            {
                // Same millisecond calculation as ConvertDateTimeInt, applied to the current local
                // time.
                DateTime dt = DateTime.Now;
                System.DateTime dt1 = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
                TimeSpan toNow = dt.Subtract(dt1);
                string st = toNow.Ticks.ToString();
                st = st.Substring(0, st.Length - 4);
                t = long.Parse(st);
            }
            catch (Exception e)
            {
                LogUtil.writeExceptionLog(e);
                t = 0;
            }
            return t;

        }
    }
}
