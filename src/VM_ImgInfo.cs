/*
 * A bindable record for one image in the upload list. ImgName, UploadProgress, ImgPath,
 * StatusImgPath, EndTime, IsSelected and UploadInfoStatus raise PropertyChanged, so bound views
 * refresh when they change. The path, hash, size, dimension and URL properties are plain storage,
 * so views bound to them do not update after the first read. UploadStatus raises no event itself
 * and instead assigns StatusImgPath.
 */
using System.ComponentModel;
using UploadImg.Mode;

namespace UploadImg
{
    /// <summary>
    /// 界面显示用图片信息
    /// </summary>
    public class VM_ImgInfo : INotifyPropertyChanged
    {
        public string ImgName { get { return imgName; } set { this.imgName = value; OnPropertyChanged("ImgName"); } }
        private string imgName = " ";
        public string UploadProgress { get { return uploadProgress; } set { this.uploadProgress = value; OnPropertyChanged("UploadProgress"); } }
        /// <summary>
        /// Starts as the text "0/100 " until the upload sets real progress.
        /// </summary>
        private string uploadProgress =  "0/100 ";
        public string SourceImgPath { get { return sourceImgPath; } set { sourceImgPath = value; } }
        private string sourceImgPath = " ";
        public string UploadImgPath { get { return uploadImgPath; } set { uploadImgPath = value; } }
        private string uploadImgPath = " ";
        public string ImgPath { get { return imgPath; } set { this.imgPath = value; OnPropertyChanged("ImgPath"); } }
        private string imgPath = " ";
        /// <summary>
        /// 上传状态
        /// </summary>
        public bool UploadStatus { get { return uploadStatus; } set { uploadStatus = value; if (value) { StatusImgPath = ""; } else { StatusImgPath = ""; } } }
        private bool uploadStatus = false;
        public string StatusImgPath { get { return statusImgPath; } set { this.statusImgPath = value; OnPropertyChanged("StatusImgPath"); } }
        private string statusImgPath = " ";
        /// <summary>
        /// 完成时间
        /// </summary>
        public string EndTime { get { return endTime; } set { endTime = value; OnPropertyChanged("EndTime"); } }
        private string endTime = "";
        /// <summary>
        /// 是否选择标识
        /// </summary>
        public bool IsSelected { get { return isSelected; } set { isSelected = value; OnPropertyChanged("IsSelected"); } }
        private bool isSelected = false;
        /// <summary>
        /// 图片信息上传状态
        /// </summary>
        public bool UploadInfoStatus { get { return uploadInfoStatus; } set { uploadInfoStatus = value; OnPropertyChanged("UploadInfoStatus"); } }
        private bool uploadInfoStatus = false;
        /// <summary>
        /// From here on the properties hold upload metadata as strings and raise no change events.
        /// </summary>
        public string PhotoIdMD5 { get { return photoIdMD5; } set { photoIdMD5 = value; } }
        private string photoIdMD5 = "";

        public string PhotoSize { get { return photoSize; } set { photoSize = value; } }
        private string photoSize = "";

        public string PhotoHeight { get { return photoHeight; } set { photoHeight = value; } }
        private string photoHeight = "";

        public string PhotoWidth { get { return photoWidth; } set { photoWidth = value; } }
        private string photoWidth = "";
        public string PhotoUrl { get { return photoUrl; } set { photoUrl = value; } }
        private string photoUrl = "";
        public string PhotoWarterUrl { get { return photoWarterUrl; } set { photoWarterUrl = value; } }
        private string photoWarterUrl = "";
        public string PhotoWaterSize { get { return photoWaterSize; } set { photoWaterSize = value; } }
        private string photoWaterSize = "";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Without subscribers nothing is raised; a null name tells WPF bindings that every
        /// property may have changed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
