using System;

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
        /// Recurses into the children of node in index order and returns the first non-null result.
        /// </summary>
        public TreeItem FindItem<T>(SearchType searchType, TreeItem node, Predicate<T> IsGoal)
        {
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
