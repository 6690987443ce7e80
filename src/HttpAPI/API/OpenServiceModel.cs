namespace UtilityLibrary.HttpAPI.API
{
    /// <summary>
    /// 开放服务用户信息
    /// </summary>
    public class OpenServiceModel
    {
        /// <summary>
        /// PK_Id
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 手机
        /// </summary>
        public string Mobile { get; set; }

        /// <summary>
        /// 单位名称
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// 项目编号
        /// </summary>
        public int AppId { get; set; }

        /// <summary>
        /// 项目名称
        /// </summary>
        public string AppName{ get; set; }
    }
}
