using System.Collections.Generic;

namespace UploadImg
{
    /// <summary>
    /// 任务（相册）列表界面的数据源
    /// </summary>
    public class VM_TaskPage
    {
        private List<VM_TaskInfo> taskList = new List<VM_TaskInfo>();
        public List<VM_TaskInfo> TaskList
        {
            get { return taskList; }
            set { taskList = value ?? new List<VM_TaskInfo>(); }
        }
    }
}
