namespace Obrotro.Agent.Tools
{
    public enum ImageId
    {
        /// <summary>
        /// Refreshing is the first member, so it is the default ImageId.
        /// </summary>
        Refreshing,
        Abort,
        Ok,

        /// <summary>
        /// The commit action icons: a started action shows Unknown until it ends in Success or
        /// Failure.
        /// </summary>
        Unknown,
        Failure,
        Success
    }
}
