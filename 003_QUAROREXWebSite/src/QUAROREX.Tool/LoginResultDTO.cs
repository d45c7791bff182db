/*
 * Carries a success flag, a message and a return URL, defaulting to false and null.
 */
namespace QUAROREX.Tool
{
    /// <summary>
    /// 操作结果
    /// </summary>
    public class LoginResultDTO
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string ReturnUrl { get; set; }
    }
}
