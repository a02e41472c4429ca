namespace TorviVio
{
    /// <summary>
    /// 调用启动统计服务时的返回值
    /// </summary>
    public enum StartServiceResult
    {
        /// <summary>
        /// 启动成功
        /// </summary>
        StartSucceed,
        /// <summary>
        /// 已经启动过
        /// </summary>
        AleadyStarted,
         /// <summary>
           /// 出现未知异常（比如未配置服务器地址）
           /// </summary>
        UnknownException
    }
}
