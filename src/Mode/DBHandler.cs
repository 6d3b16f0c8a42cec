namespace UploadImg.Mode
{
    public class DBHandler
    {
        /// <summary>
        /// 准备本地数据库：打开连接，数据库文件不存在时随之创建
        /// </summary>
        public static void PrepareDB()
        {
            SqliteDBHelper.GetScalar("PRAGMA user_version");
        }
    }
}
