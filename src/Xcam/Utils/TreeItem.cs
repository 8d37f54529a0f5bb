/*
 * Defines an abstract tree node whose children are reached by index through two members that
 * subclasses supply. Its single generic search starts at the given node rather than at this
 * object. It returns the first node that is of type T and satisfies the predicate, or null if none
 * is found.
 */
using System;
using System.Collections.Generic;

namespace Xcam.Utils
{
    /// <summary>
    /// Tree data structure.
    /// </summary>
    public abstract class TreeItem
    {
        public enum SearchType { DFS, BFS }

        public abstract int ChildrenCount { get; }
        public abstract TreeItem GetChildAt(int index);

        /// <summary>
        /// Searches node and its children in index order, depth-first or breadth-first, and returns the first item satisfying IsGoal.
        /// </summary>
        public TreeItem FindItem<T>(SearchType searchType, TreeItem node, Predicate<T> IsGoal)
        {
            // Breadth-first search visits nodes level by level in child-index order, using a
            // queue. Nodes that are not of type T are not tested but are still expanded.
            if (searchType == SearchType.BFS)
            {
                Queue<TreeItem> queue = new Queue<TreeItem>();
                queue.Enqueue(node);
                while (queue.Count > 0)
                {
                    TreeItem current = queue.Dequeue();
                    if (current is T && IsGoal((T)(object)current))
                    {
                        return current;
                    }
                    for (int j = 0; j < current.ChildrenCount; ++j)
                    {
                        queue.Enqueue(current.GetChildAt(j));
                    }
                }
                return null;
            }

            // Depth-first search is a recursive pre-order walk: the node is tested before its
            // children, and the first child subtree with a match wins. Recursion depth equals tree
            // depth.
            if (node is T && IsGoal((T)(object)node))
            {
                return node;
            }

            for (int i = 0; i < node.ChildrenCount; ++i)
            {
                TreeItem item = FindItem(searchType, node.GetChildAt(i), IsGoal);

                if (item != null)
                {
                    return item;
                }
            }

            return null;
        }
    }
}
