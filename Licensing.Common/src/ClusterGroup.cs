namespace Licensing.Common
{
    /// <summary>
    /// A failover cluster group and the shared drive it owns, such as "X:\".
    /// </summary>
    public class ClusterGroup
    {
        public string Name { get; set; }

        public string Drive { get; set; }
    }
}
