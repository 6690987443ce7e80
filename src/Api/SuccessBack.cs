using UtilityLibrary.Api;

namespace UtilityLibrary.Api
{
    /// <summary>
    /// 返回成功失败
    /// </summary>
    public class SuccessBack:ApiBack
    {
        /// <summary>
        /// 标识成功或失败
        /// </summary>
        public bool success { get; set; }
    }
}
