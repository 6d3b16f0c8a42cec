using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;
using UploadImg.Mode;

namespace UploadImg
{
    /// <summary>
    /// 上传界面的数据源
    /// </summary>
    public class VM_ImgPage : INotifyPropertyChanged
    {
        private static VM_ImgPage imgPageObj;
        public static VM_ImgPage GetInstance()
        {
            if (imgPageObj == null)
            {
                imgPageObj = new VM_ImgPage();
            }
            return imgPageObj;
        }

        private VM_ImgPage()
        {
            resetVal(false);
        }

        private string buttonReturn;
        /// <summary>
        /// 返回按钮的文字
        /// </summary>
        public string ButtonReturn
        {
            get { return buttonReturn; }
            set { buttonReturn = value; OnPropertyChanged("ButtonReturn"); }
        }

        private string buttonContent;
        /// <summary>
        /// 上传按钮的文字
        /// </summary>
        public string ButtonContent
        {
            get { return buttonContent; }
            set { buttonContent = value; OnPropertyChanged("ButtonContent"); }
        }

        private int maxValue;
        /// <summary>
        /// 要上传的照片数
        /// </summary>
        public int MaxValue
        {
            get { return maxValue; }
            set { maxValue = value; OnPropertyChanged("MaxValue"); }
        }

        private int percent;
        /// <summary>
        /// 已上传的照片数
        /// </summary>
        public int Percent
        {
            get { return percent; }
            set { percent = value; OnPropertyChanged("Percent"); }
        }

        /// <summary>
        /// 恢复初始值；clearList 为 true 时清空已加载的照片列表
        /// </summary>
        public void resetVal(bool clearList)
        {
            ButtonReturn = "返回任务";
            ButtonContent = "开始上传";
            MaxValue = 0;
            Percent = 0;
            if (clearList)
            {
                APPConst.MainVM.RecordList.Clear();
            }
        }

        /// <summary>
        /// 从合作方服务器获取当前相册的水印并下载到本地临时目录
        /// </summary>
        public void GetWaterMarkInfoFromEvdevexSer()
        {
            try
            {
                string url = string.Format("{0}/photoWatermark/queryWatermarkByAlbumId?albumId={1}", APPConst.evdevexServer, APPConst.CurTaskinfo.albumId);
                JObject root = JObject.Parse(HttpHandler.ReadURLContent(url, 20000));
                List<WaterMarkImgInfo> list = root["result"].ToObject<List<WaterMarkImgInfo>>();
                foreach (WaterMarkImgInfo info in list)
                {
                    info.watermarkImgLocalPath = Path.Combine(APPConst.UserTempPath, Path.GetFileName(new Uri(info.watermarkImgUrl).LocalPath));
                    if (!CommonUtil.SaveFileFromUrl(info.watermarkImgLocalPath, info.watermarkImgUrl))
                    {
                        throw new WebException("水印下载失败：" + info.watermarkImgUrl);
                    }
                }
                APPConst.WaterMarkInfoList = list;
            }
            catch (Exception e)
            {
                APPConst.WaterMarkInfoList = new List<WaterMarkImgInfo>();
                LogUtil.writeExceptionLog(e);
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
