using UploadImg.Mode;

namespace UploadImg
{
    /// <summary>
    /// 相册（上传任务）信息，字段名为 CommonUtil 转换后的名称
    /// </summary>
    public class VM_TaskInfo
    {
        public string albumId { get; set; }
        public string albumName { get; set; }
        /// <summary>
        /// 任务结束时间（毫秒）
        /// </summary>
        public string taskEndTime { get; set; }

        private string endTime;
        /// <summary>
        /// 列表显示的结束时间：未设置时由 taskEndTime 换算
        /// </summary>
        public string EndTime
        {
            get { return endTime ?? CommonUtil.GetDateFromMs(taskEndTime); }
            set { endTime = value; }
        }
    }
}
