namespace Obrotro.Agent.Tools
{
    public enum ImageId
    {
        /// <summary>
        /// Refreshing is the first member, so it is the default ImageId.
        /// </summary>
        Refreshing,
        Abort,
        Ok
    }
}
