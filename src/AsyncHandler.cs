namespace UploadImg
{
    /// <summary>
    /// 后台执行用的委托（BeginInvoke）
    /// </summary>
    public delegate void AsyncHandler();
}
