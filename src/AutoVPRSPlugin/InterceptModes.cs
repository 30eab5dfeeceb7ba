namespace AutoVPRSPlugin
{
    /// <summary>
    /// Режимы перехвата сообщений.
    /// </summary>
    public enum InterceptModes
    {
        /// <summary>
        /// NotSet is 3, after All, so adding modes must keep the existing numbers.
        /// </summary>
        None = 0,
        OnlyIntercept = 1,
        All = 2,
        NotSet = 3
    }
}
