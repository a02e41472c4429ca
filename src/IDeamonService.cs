namespace TorviVio
{
    /// <summary>
    /// 守护统计服务接口
    /// </summary>
    public interface IDeamonService
    {
        /// <summary>
        /// 调用基础统计
        /// </summary>
        /// <param name="eventId">事件ID</param>
        /// <param name="eventTag">时间Tag</param>
        /// <param name="eventDuration">事件持续时间,单位秒</param>
        /// <param name="eventCount">事件的数值</param>
        void AppendAction(int eventId, string eventTag, int eventDuration, int eventCount);

        /// <summary>
        /// 调用应用程序和软件安装统计
        /// </summary>
        /// <param name="eventId">事件ID</param>
        /// <param name="eventTag">时间Tag</param>
        /// <param name="eventDuration">事件持续时间,单位秒</param>
        /// <param name="eventCount">事件的数值</param>
        /// <param name="extraTag">profile</param>
        void AppendActionEx(int eventId, string eventTag, int eventDuration, int eventCount, string extraTag);

        /// <summary>
        /// 调用软件安装统计
        /// </summary>
        /// <param name="package">软件的package name</param>
        /// <param name="name">软件名称</param>
        /// <param name="version">软件版本</param>
        /// <param name="channel">渠道</param>
        /// <param name="source">source</param>
        void AppendInstallAction(string package, string name, string version, string channel, string source);

        /// <summary>
        /// 调用软件下载统计
        /// </summary>
        /// <param name="package">软件的package name</param>
        /// <param name="name">软件名称</param>
        /// <param name="version">软件版本</param>
        /// <param name="channel">渠道</param>
        /// <param name="source">source</param>
        void AppendDownloadAction(string package, string name, string version, string channel, string source);

        /// <summary>
        /// 设置用户账户ID
        /// </summary>
        /// <param name="userAccountId"> 用户ID</param>
        void ChangeUserInfo(string userAccountId);

        /// <summary>
        /// 设置手机信息
        /// </summary>
        /// <param name="imei">手机imei号</param>
        /// <param name="vendor">手机商</param>
        /// <param name="model">手机型号</param>
        /// <param name="osVersion">手机OS版本</param>
        /// <param name="romVersion">手机rom版本</param>
        void ChangePhoneInfo(string imei, string vendor, string model, string osVersion, string romVersion);
    }
}
