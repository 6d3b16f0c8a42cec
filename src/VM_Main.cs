/*
 * Drives the main upload window. A folder picked through LoadMemberCmd is scanned, and each file
 * is hashed with MD5, gets a 1440-pixel-wide copy under the user temp folder, and is added to
 * RecordList. UploadCmd runs UploadImages on a worker thread. For each listed file it asks a
 * server on localhost:8000 how many bytes of that MD5 it already holds, then posts the rest in 3
 * KB chunks and reports progress to VM_ImgPage and to the item. APPConst.IS_UPLOADIMG_FLG is
 * shared: it is set while the loop runs and checked before each file, so clearing it elsewhere
 * stops after the current file. Server replies are XML, and their inner text carries the value.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Forms;

using System.Net;
using System.Drawing;
using System.Drawing.Imaging;
using System.Timers;
using System.Security.Cryptography;
using System.Xml;
using UploadImg.Mode;

namespace UploadImg
{
    public class VM_Main : INotifyPropertyChanged
    {
        private string pageTile = APPConst.EXE_MAIN_TITLE;
        private ObservableCollection<VM_ImgInfo> imgList = new ObservableCollection<VM_ImgInfo>();
        private ObservableCollection<VM_ImgInfo> recordList = new ObservableCollection<VM_ImgInfo>();
        private string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        private string verDetail = "当前版本：";
        public VM_Main()
        {
        }

        public string PageTile
        {
            get
            {
                return pageTile;
            }
            set
            {
                pageTile = value;
                OnPropertyChanged("PageTile");
            }
        }

        public ObservableCollection<VM_ImgInfo> RecordList
        {
            get { return recordList; }
            set
            {
                recordList = value;
                OnPropertyChanged("RecordList");
            }
        }
        public string Version
        {
            get { return version; }
            set
            {
                version = value;
                 OnPropertyChanged("Version");
            }
        }
        public string VerDetail
        {
            get { return verDetail; }
            set
            {
                verDetail = value;
                OnPropertyChanged("VerDetail");
            }
        }

        /// <summary>
        /// Holds the folder chosen in the last dialog. Within this class the field hides
        /// System.IO.Path, which is why GetImgInfo writes System.IO.Path in full.
        /// </summary>
        private string Path;
        private RelayCommand loadMemberCmd;
        public ICommand LoadMemberCmd
        {
            get
            {
                if (loadMemberCmd == null)
                {
                    loadMemberCmd = new RelayCommand(param => this.LoadMemberMethod(param));
                }
                return loadMemberCmd;
            }
        }

        public void LoadMemberMethod(object arg)
        {
            //选择文件加载图片
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            // Cancel leaves Path and RecordList as they were. Any other dialog result loads the
            // selected folder.
            DialogResult res = fbd.ShowDialog();
            if (res == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }
            Path = fbd.SelectedPath;
            LoadFolderImages();

        }

        /// <summary>
        /// Adds files from the chosen folder itself and then from every subfolder at any depth, so
        /// each file is added once; calling again adds a second copy of files already listed. Any
        /// error stops the scan, keeping only the files added so far, and goes to the exception log.
        /// </summary>
        private void LoadFolderImages()
        {
            try
            {
                DirectoryInfo dif = new DirectoryInfo(Path);
                // "*.*" matches every file, so each file found is passed to GetImgInfo whatever
                // its type.
                FileInfo[] files = dif.GetFiles("*.*", SearchOption.TopDirectoryOnly);
                foreach (var file in files)
                {
                    RecordList.Add(GetImgInfo(file));
                }


                DirectoryInfo[] difs = dif.GetDirectories();
                foreach (var di in difs)
                {
                    FileInfo[] files1 = di.GetFiles("*.*", SearchOption.AllDirectories);
                    foreach (var f in files1)
                    {
                        RecordList.Add(GetImgInfo(f));
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.writeExceptionLog(ex);
            }
        }
        private VM_ImgInfo GetImgInfo(FileInfo file)
        {
            // Builds one list entry. The file content is hashed, then a resized copy is written,
            // and the hash is what identifies the file to the upload server.
            VM_ImgInfo img = new VM_ImgInfo();
            img.ImgName = file.Name;
            img.ImgPath = file.FullName;
            //压缩图片

            FileStream fs = new FileStream(img.ImgPath, FileMode.Open, FileAccess.Read);
            // The hash covers the whole file content, so two files with identical bytes get the
            // same id.
            string md5str = GetStreamMd5(fs);
            fs.Close();
            img.PhotoIdMD5 = md5str;
            // The display name is replaced by the MD5 hex, so ImgName and PhotoIdMD5 end up equal,
            // and the original name is kept only in ImgPath.
            img.ImgName = md5str;
            // Writes a 1440-pixel-wide copy into the Img folder under APPConst.UserTempPath, under
            // the original file name.
            string imgDir = System.IO.Path.Combine(APPConst.UserTempPath, "Img");
            Directory.CreateDirectory(imgDir);
            // With size 1024, files under 1024 KB are copied unchanged instead of being resized; a
            // 500 KB photo, for example, is copied as is. An existing copy with the same name is
            // overwritten, and the returned bool is not checked.
            CompressImageTo1440Wide(file.FullName, System.IO.Path.Combine(imgDir, file.Name), 90, 1024);
            return img;
        }

        private RelayCommand uploadCmd;
        public ICommand UploadCmd
        {
            get
            {
                if (uploadCmd == null)
                {
                    uploadCmd = new RelayCommand(param => this.UploadMethod(param));
                }
                return uploadCmd;
            }
        }

        public void UploadMethod(object arg)
        {
            AsyncHandler handler = new AsyncHandler(UploadImages);
            // UploadImages runs on a thread-pool thread. UploadCallBack then calls EndInvoke, so
            // an exception thrown during the upload is logged there.
            handler.BeginInvoke(new AsyncCallback(UploadCallBack), arg);

        }

        private void UploadImages()
        {
            long current = 0;
            VM_ImgPage vmImg = VM_ImgPage.GetInstance();
            APPConst.IS_UPLOADIMG_FLG = true;
            // The progress maximum is the item count, and Percent counts finished files rather
            // than a percentage. With 4 files it goes 0, 1, 2, 3, 4.
            vmImg.MaxValue = RecordList.Count;
            vmImg.Percent = 0;
            // Loops over a copy of RecordList, so items added during the upload don't disturb the
            // loop and are not sent in this run.
            foreach (var item in new System.Collections.Generic.List<VM_ImgInfo>(RecordList))
            {
                if (!APPConst.IS_UPLOADIMG_FLG)
                {
                    break;
                }
                // Each file resumes from the offset the server reports for its MD5. The 3 is the
                // chunk size in KB.
                current = GetResumeOffset(item.PhotoIdMD5);
                UpLoadFile(item, 3, current);
                vmImg.Percent++;
            }
            // Cleared when the loop ends normally or is stopped by the flag, so a later UploadCmd
            // starts a new run.
            APPConst.IS_UPLOADIMG_FLG = false;
        }

        /// <summary>
        /// 续传：返回上传进度的当前大小
        /// </summary>
        /// <returns></returns>
        private long GetResumeOffset(string md5str)
        {
            // An empty reply gives 0. Otherwise the XML inner text is read as the byte count, so a
            // reply "<r>6144</r>" gives 6144. Convert.ToInt32 throws on non-numeric text and on
            // counts above Int32.MaxValue, and that error, like a failed download, ends
            // UploadImages and is logged by UploadCallBack.
            WebClient client = new WebClient();
            string url = "http://localhost:8000/GetUplaodStatus?md5String=" + md5str;
            byte[] responseArray = client.DownloadData(url);
            string data = System.Text.Encoding.UTF8.GetString(responseArray);
            if (string.IsNullOrEmpty(data))
            {
                return 0;
            }

            return Convert.ToInt32(GetXMLData(data));
        }

        //开始上传图片 
        public string UpLoadFile(VM_ImgInfo ImgInfo, int byteCount, long current)
        {
            string filePath = ImgInfo.ImgPath;
            // byteCount arrives in KB and becomes bytes, so 3 gives 3072.
            byteCount = byteCount * 1024;
            string FileID = ImgInfo.PhotoIdMD5;
            
            WebClient client = new WebClient();
            FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            System.IO.BinaryReader br = new System.IO.BinaryReader(fileStream);
            long fileSize = fileStream.Length;
            string result = "上传成功";
            // The name sent to the server is the part of the path after the last backslash.
            string fileName = filePath.Substring(filePath.LastIndexOf('\\') + 1);
            try
            {
                if (current > 0)
                {
                    // Seek is relative to the current position, which is 0 on a freshly opened
                    // stream, so reading starts at byte current.
                    fileStream.Seek(current, System.IO.SeekOrigin.Current); //把内容读取都流里，方便断点续传
                }
                // With <= the loop also runs when current equals fileSize, so a file that divides
                // evenly into chunks ends with a zero-length POST.
                while (current <= fileSize) //上传
                {
                    byte[] FileContent;
                    // Worked case with fileSize 7000 and current 6144: 6144 + 3072 > 7000, so the
                    // last buffer holds 7000 − 6144 = 856 bytes.
                    if ((current + byteCount) > fileSize)
                    {
                        FileContent = new byte[fileSize - current];
                        br.Read(FileContent, 0, Convert.ToInt32(fileSize - current)); //发送最后的小于byteCount大小的包
                    }
                    else
                    {
                        FileContent = new byte[byteCount];
                        br.Read(FileContent, 0, byteCount); //发送字节大小最小是byteCount的倍数
                    }
                    try
                    {
                        // end is capped at the file size, so that chunk is sent as
                        // start=6144&end=7000&length=7000.
                        long end = current + byteCount;
                        if (end > fileSize)
                        {
                            end = fileSize;
                        }
                        string url =
                            String.Format("http://localhost:8000/UploadImg?name={0}&id={1}&start={2}&end={3}&length={4}",
                                Uri.EscapeDataString(fileName), FileID, current,end,fileSize);
                        byte[] response = client.UploadData(url, "POST", FileContent);
                        // The reply bytes are decoded with the system default code page and then
                        // read as XML inner text.
                        string ret = GetXMLData(System.Text.Encoding.Default.GetString(response));
                        // Only the text "Failed" aborts the upload. The reader and stream are
                        // closed here, UploadStatus is set false, and "错误" is returned.
                        if (ret.Trim() == "Failed")
                        {
                            result = ret;
                            ImgInfo.UploadStatus = false;
                            br.Close();
                            fileStream.Close();
                            return "错误";
                        }
                        else
                        {
                            // Progress uses end, so in the worked case the item shows "100/100"
                            // after the last chunk. The product end * 100 is computed in long, so
                            // large files don't overflow.
                            int rate = (int)(end * 100 / fileSize);
                            ImgInfo.UploadProgress =String.Format("{0}/100",rate);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A network or XML error leaves the loop and keeps the exception text as
                        // the result, and the stream is still closed below.
                        result = ex.ToString();
                        break;
                    }
                    // current steps a full chunk even after the short last one, which ends the
                    // loop: 6144 + 3072 = 9216 > 7000.
                    current = current + byteCount;
                }

            }
            catch (Exception ex)
            {
                result += ex.ToString();
            }
            try
            {
                // Runs after a normal end and after a caught error, so the file handle is released
                // on both paths.
                br.Close();
                fileStream.Close();
            }
            catch (Exception ex)
            {
                result = ex.ToString();
            }
            GC.Collect();
            // Every path that returns from this method sets UploadStatus to false.
            ImgInfo.UploadStatus = false;
            return result;
        }


        /// <summary>   
        /// 获取所选文件的md5   
        /// </summary>
        /// <returns>md5编码</returns>   
        public static string GetStreamMd5(Stream stream)
        {
            // Hashes from the stream's current position to its end. BitConverter gives text such
            // as "9E-10-…", and removing the dashes leaves 32 upper-case hex characters.
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            Byte[] md5Byte = md5.ComputeHash(stream); //计算md5
            string md5Str = BitConverter.ToString(md5Byte); //转换为字符串用于存储
            md5Str = md5Str.Replace("-", ""); // 替换“-”符号
            return md5Str;
        }


        private void UploadCallBack(IAsyncResult ar)
        {
            try
            {
                ((AsyncHandler)((System.Runtime.Remoting.Messaging.AsyncResult)ar).AsyncDelegate).EndInvoke(ar);
            }
            catch (Exception ex)
            {
                LogUtil.writeExceptionLog(ex);
            }
        }
        #region 压缩图片
        /// <summary>   
        /// 压缩图片文件
        /// </summary>   
        /// <param name="sFile">原图片</param> 
        /// <param name="dFile">压缩后保存位置</param>   
        /// <param name="flag">压缩质量(数字越小压缩率越高)1-100</param>   
        /// <param name="size">压缩后图片的最大大小</param>   
        /// <param name="sfsc">是否是第一次调用</param>   
        /// <returns></returns>   
        public static bool CompressImage(string sFile, string dFile, int flag = 90, int size = 300, bool sfsc = true)
        {
            //如果是第一次调用，原始图像大小小于要压缩的大小，则直接复制文件，并且返回true  
            FileInfo firstFileInfo = new FileInfo(sFile);
            Image iSource = Image.FromFile(sFile);
            ImageFormat tFormat = iSource.RawFormat;
            // Only the first call, with sfsc true, copies a small source as it is; with size 300,
            // a 250 KB file is copied to dFile. This CopyTo does not overwrite, so an existing
            // dFile throws here, outside the try, to the caller.
            if (sfsc == true && firstFileInfo.Length < size * 1024)
            {
                firstFileInfo.CopyTo(dFile);
                iSource.Dispose();
                return true;
            }
            //宽,高压缩比  
            int I_Height = iSource.Height / 2;
            // The canvas is half the source in each dimension, so 4000×3000 gives 2000×1500.
            int I_Width = iSource.Width / 2;
            int oldwidth = 0;
            int oldheight = 0;
            System.Drawing.Size tem_size = new System.Drawing.Size(iSource.Width, iSource.Height);
            // For 4000×3000 the else branch at the inner test runs: oldheight is 1500 and oldwidth
            // is 4000 × 1500 / 3000 = 2000, so the image fills the whole canvas.
            if (tem_size.Width > I_Height || tem_size.Width > I_Width)
            {
                if ((tem_size.Width * I_Height) > (tem_size.Width * I_Width))
                {
                    oldwidth = I_Width;
                    oldheight = I_Width * tem_size.Height / tem_size.Width;
                }
                else
                {
                    oldheight = I_Height;
                    oldwidth = tem_size.Width * I_Height / tem_size.Height;
                }
            }
            else
            {
                oldwidth = tem_size.Width;
                oldheight = tem_size.Height;
            }
            //新建一个bmp图片  
            Bitmap oBitmap = new Bitmap(I_Width, I_Height);
            //新建一个画板  
            Graphics oGraphic = Graphics.FromImage(oBitmap);
            //设置高质量插值法  
            oGraphic.Clear(Color.WhiteSmoke);
            oGraphic.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            //设置高质量,低速度呈现平滑程度  
            oGraphic.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            oGraphic.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            //画图  
            oGraphic.DrawImage(iSource, new Rectangle((I_Width - oldwidth) / 2, (I_Height - oldheight) / 2, oldwidth, oldheight), 0, 0, iSource.Width, iSource.Height, GraphicsUnit.Pixel);
            oGraphic.Dispose();
            //以下代码为保存图片时，设置压缩质量  
            EncoderParameters ep = new EncoderParameters();
            long[] qy = new long[1];
            qy[0] = flag;//设置压缩的比例1-100  
            EncoderParameter eParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, qy);
            ep.Param[0] = eParam;
            try
            {
                ImageCodecInfo[] arrayICI = ImageCodecInfo.GetImageEncoders();
                ImageCodecInfo jpegICIinfo = null;
                for (int x = 0; x < arrayICI.Length; x++)
                {
                    // The encoder is matched by its FormatDescription "JPEG". If none matches, the
                    // bitmap is saved in the source's own format without the quality setting.
                    if (arrayICI[x].FormatDescription.Equals("JPEG"))
                    {
                        jpegICIinfo = arrayICI[x];
                        break;
                    }
                }
                if (jpegICIinfo != null)
                {
                    oBitmap.Save(dFile, jpegICIinfo, ep);//dFile是压缩后的新路径  
                    FileInfo fi = new FileInfo(dFile);
                    // If the saved JPEG is still over size KB, the method calls itself on the
                    // original source with quality lowered by 10 and sfsc false, overwriting
                    // dFile. Quality goes 90, 80, 70 and so on.
                    if (fi.Length > 1024 * size)
                    {
                        flag = flag - 10;
                        CompressImage(sFile, dFile, flag, size, false);
                    }
                }
                else
                {
                    oBitmap.Save(dFile, tFormat);
                }
                return true;
            }
            catch
            {
                // Failures while saving give false. Failures before the try, such as
                // Image.FromFile on a file that isn't an image, reach the caller instead.
                return false;
            }
            finally
            {
                iSource.Dispose();
                oBitmap.Dispose();
            }
        }

        /// <summary>
        /// Follows the same steps as CompressImage but in one pass. The output is always 1440
        /// pixels wide with the aspect ratio kept, and quality is not lowered again if the result
        /// is still large.
        /// </summary>
        public static bool CompressImageTo1440Wide(string sFile, string dFile, int flag = 90, int size = 1024, bool sfsc = true)
        {
            //如果是第一次调用，原始图像大小小于要压缩的大小，则直接复制文件，并且返回true  
            FileInfo firstFileInfo = new FileInfo(sFile);
            Image iSource = Image.FromFile(sFile);
            ImageFormat tFormat = iSource.RawFormat;
            if (sfsc == true && firstFileInfo.Length < size * 1024)
            {
                // Unlike CompressImage, this copy overwrites an existing dFile. Sources under size
                // KB, 1024 by default, are copied without resizing.
                firstFileInfo.CopyTo(dFile, true);
                iSource.Dispose();
                return true;
            }
            // Height is scaled with integer arithmetic, so 4000×3000 gives 1440×1080. A source
            // narrower than 1440 pixels is enlarged.
            int I_Height = (1440 * iSource.Height) / iSource.Width;
            int I_Width = 1440;
          
            Bitmap oBitmap = new Bitmap(I_Width, I_Height);
            //新建一个画板  
            Graphics oGraphic = Graphics.FromImage(oBitmap);
            //设置高质量插值法  
            oGraphic.Clear(Color.WhiteSmoke);
            oGraphic.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            //设置高质量,低速度呈现平滑程度  
            oGraphic.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            oGraphic.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            //画图  
            oGraphic.DrawImage(iSource, new Rectangle(0, 0, I_Width, I_Height), 0, 0, iSource.Width, iSource.Height, GraphicsUnit.Pixel);
            oGraphic.Dispose();
            //以下代码为保存图片时，设置压缩质量  
            EncoderParameters ep = new EncoderParameters();
            long[] qy = new long[1];
            qy[0] = flag;//设置压缩的比例1-100  
            EncoderParameter eParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, qy);
            ep.Param[0] = eParam;
            try
            {
                ImageCodecInfo[] arrayICI = ImageCodecInfo.GetImageEncoders();
                ImageCodecInfo jpegICIinfo = null;
                for (int x = 0; x < arrayICI.Length; x++)
                {
                    if (arrayICI[x].FormatDescription.Equals("JPEG"))
                    {
                        jpegICIinfo = arrayICI[x];
                        break;
                    }
                }
                if (jpegICIinfo != null)
                {
                    oBitmap.Save(dFile, jpegICIinfo, ep);//dFile是压缩后的新路径  
                }
                else
                {
                    oBitmap.Save(dFile, tFormat);
                }
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                iSource.Dispose();
                oBitmap.Dispose();
            }
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Same pattern as the login view model: each setter passes its property name as a literal
        /// that has to match the binding.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// Returns the text of every node joined together, so
        /// "&lt;a&gt;&lt;b&gt;12&lt;/b&gt;&lt;/a&gt;" gives "12". A reply that is not well-formed
        /// XML throws XmlException to the caller.
        /// </summary>
        private string GetXMLData(string data)
        {
            XmlDocument xmldoc = new XmlDocument();
            // With no resolver, the parser does not fetch external DTDs or entities that a reply
            // refers to.
            xmldoc.XmlResolver = null;
            xmldoc.LoadXml(data);
            return xmldoc.InnerText;
        }
    }
}
