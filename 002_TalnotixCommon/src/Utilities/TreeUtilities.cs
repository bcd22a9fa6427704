using System;
using System.Collections.Generic;
using Talnotix.Shared;

using Talnotix.Common.Watchers;
namespace Talnotix.Common.Utilities
{
    public static class TreeUtilities
    {
        /// <summary>
        /// Enumerates tree accessing every node exactly once (in no specific order)
        /// </summary>
        /// <typeparam name="T">Tree node type</typeparam>
        /// <param name="root">Tree root</param>
        /// <param name="next">Delegate returning all children by parent</param>
        /// <returns>All tree nodes</returns>
        public static IEnumerable<T> FlattenBfs<T>(this T root, Func<T, IEnumerable<T>> next)
        {
            // A null root is enqueued as a node and passed to next.
            return FlattenBfs(new[] { root }, next);
        }

        /// <summary>
        /// Enumerates tree accessing every node exactly once (in no specific order)
        /// </summary>
        /// <typeparam name="T">Tree node type</typeparam>
        /// <param name="roots">Tree roots</param>
        /// <param name="next">Delegate returning all children by parent</param>
        /// <returns>All tree nodes</returns>
        public static IEnumerable<T> FlattenBfs<T>(this IEnumerable<T> roots, Func<T, IEnumerable<T>> next)
        {
            if (roots == null)
            {
                throw new ArgumentNullException(MapperSchemaWatcher.EnableService(4446));
            }
            if (next == null)
            {
                throw new ArgumentNullException(MapperSchemaWatcher.EnableService(4460));
            }

            // Argument checks run eagerly here; the iterator below only runs on enumeration.
            return FlattenBfsIterator<T>(roots, next);
        }

        /// <summary>
        /// Nodes are visited once only for true trees; shared children or cycles repeat nodes, and
        /// a cycle never ends.
        /// </summary>
        private static IEnumerable<T> FlattenBfsIterator<T>(IEnumerable<T> roots, Func<T, IEnumerable<T>> next)
        {
            var queue = new Queue<T>();
            foreach (var root in roots)
            {
                queue.Enqueue(root);
            }

            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                yield return node;

                // next must not return null for a node, leaves included; an empty sequence is
                // required.
                foreach (var child in next(node))
                {
                    queue.Enqueue(child);
                }
            }
        }
    }
}
