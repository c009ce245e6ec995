namespace EvneNo.Console.Security
{
    /// <summary>
    /// Login result response.
    /// </summary>
    [GenerateTypeScript("LogOnResult", "Home")]
    public enum LogOnResult
    {
        /// <summary>
        /// User login success.
        /// </summary>
        Success,

        /// <summary>
        /// User login auth failed.
        /// </summary>
        Failed,

        /// <summary>
        /// User is locked.
        /// </summary>
        Locked
    }
}
