using System.Collections.Concurrent;
using System.Text;

namespace Obrotro.Xaxd.Utils.Objectpool
{
    /// <summary>
    /// A small pool of <see cref="StringBuilder"/> instances, so that formatting helpers do not
    /// allocate a new builder on every call.
    /// </summary>
    public static class StringBuilderPool
    {
        /// <summary>
        /// Builders grown past this capacity are dropped rather than kept in the pool.
        /// </summary>
        private const int MaxPooledCapacity = 4096;

        private const int MaxPooledCount = 32;

        private static readonly ConcurrentBag<StringBuilder> Pool = new ConcurrentBag<StringBuilder>();

        /// <summary>
        /// Takes an empty builder from the pool, or a new one when the pool is empty.
        /// </summary>
        /// <returns>An empty string builder.</returns>
        public static StringBuilder Allocate()
        {
            StringBuilder sb;
            return Pool.TryTake(out sb) ? sb : new StringBuilder();
        }

        /// <summary>
        /// Clears a builder and returns it to the pool. The caller must not use it afterwards.
        /// </summary>
        /// <param name="sb">A builder obtained from <see cref="Allocate"/>.</param>
        public static void Free(StringBuilder sb)
        {
            sb.Clear();
            if (sb.Capacity <= MaxPooledCapacity && Pool.Count < MaxPooledCount)
            {
                Pool.Add(sb);
            }
        }
    }
}
