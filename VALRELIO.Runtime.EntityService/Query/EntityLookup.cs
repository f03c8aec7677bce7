/*
 * Stores values in a tree keyed by dot-separated relation paths, where each node holds a list of
 * values and a dictionary of child nodes by name. AddValue walks or creates one node per path
 * segment and appends the value to the last node. GetNode, GetValues, ContainsKey and the indexer
 * only walk existing nodes and give null when a segment is missing. The empty path stands for the
 * root node. Clear either replaces the whole tree or empties one node's values while keeping its
 * children.
 */
using System;
using System.Collections.Generic;

namespace VALRELIO.Runtime.EntityService.Query
{
    /// <summary>
    /// 实体查找基类
    /// </summary>
    /// <typeparam name="TValue">值类型，允许任何引用类型</typeparam>
    [Serializable]
    public class EntityLookup<TValue> where TValue : class
    {
        #region EntityNode

        /// <summary>
        /// 实体节点，键值对
        /// </summary>
        [Serializable]
        public class EntityNode
        {
            private string _nodeName;
            /// <summary>
            /// Created empty in the constructor and exposed read-only, so callers add to the list
            /// rather than replace it.
            /// </summary>
            private IList<TValue>             _values;
            private IDictionary<string, EntityNode>  _nodes;

            /// <summary>
            /// A child node gets the mode passed when it is created. Later additions through an
            /// existing child leave that mode unchanged.
            /// </summary>
            private ProjectionMode _mode;

            /// <summary>
            /// 节点名称
            /// </summary>
            public string NodeName
            {
                get { return _nodeName; }
                set { _nodeName = value; }
            }

            /// <summary>
            /// 节点值
            /// </summary>
            public IList<TValue> Values
            {
                get { return _values; }
            }

            /// <summary>
            /// 子节点列表
            /// </summary>
            public IDictionary<string, EntityNode> Nodes
            {
                get { return _nodes; }
            }

            /// <summary>
            /// 访问当前节点的引用路径（投影模式）
            /// </summary>
            public ProjectionMode Mode
            {
                get { return _mode; }
                set { _mode = value; }
            }

            /// <summary>
            /// 构造
            /// </summary>
            public EntityNode()
            {
                _nodes = new Dictionary<string, EntityNode>();
                _values = new List<TValue>();
            }
        }
        #endregion

        private EntityNode _rootNode;

        /// <summary>
        /// 构造
        /// </summary>
        public EntityLookup()
        {
            this._rootNode = new EntityNode();  
        }

        /// <summary>
        /// 将一个值添加到查询参照条件中
        /// </summary>
        /// <param name="relationPath">访问关系路径</param>
        /// <param name="value">值</param>
        /// <param name="mode">投影模式</param>
        protected void AddValue(string relationPath, TValue value, ProjectionMode mode)
        {
            // Splitting "" yields one empty segment, which the private overload treats as the
            // root. A path such as "a.b" yields two segments.
            string[] nodes = relationPath.Split('.');

            this.AddValue(nodes, value, mode);
        }

        private void AddValue(string[] nodeNames, TValue value, ProjectionMode mode)
        {
            EntityNode node = _rootNode;

            // Only the exact empty path targets the root, and each such call overwrites the root's
            // mode with the new one.
            if (nodeNames.Length == 1 && nodeNames[0] == "")
            {
                node.Mode = mode;
                node.NodeName = "";

                node.Values.Add(value);
                return;
            }

            for (int i = 0; i < nodeNames.Length; i++)
            {
                String subnodeName = nodeNames[i];

                EntityNode subnode;

                // The Count check only short-circuits the lookup, since an empty dictionary would
                // also miss in ContainsKey.
                if (node.Nodes.Count == 0)
                {
                    subnode = null;
                }
                else
                {
                    if (node.Nodes.ContainsKey(subnodeName))
                    {
                        subnode = node.Nodes[subnodeName];
                    }
                    else
                    {
                        subnode = null;
                    }
                }

                // A missing segment creates its node with the mode of this call. For example,
                // adding at "a.b" and then at "a.c" creates "a" only once, with the first call's
                // mode.
                if (subnode == null)
                {
                    subnode = new EntityNode();
                    subnode.NodeName = subnodeName;
                    subnode.Mode = mode;

                    node.Nodes[subnodeName] = subnode;
                }
                node = subnode;
            }
            // Duplicates are kept, because each call appends to the list.
            node.Values.Add(value);
        }

        /// <summary>
        /// 取得一组值
        /// </summary>
        /// <param name="relationPath">访问关系路径</param>
        /// <returns>假如访问过去的属性值不存在，则返回null</returns>
        protected IList<TValue> GetValues(string relationPath)
        {
            // Unlike AddValue, the empty path becomes zero segments here, so GetNode returns the
            // root without walking.
            string[] nodes = relationPath == "" ? new string[0] : relationPath.Split('.');

            return this.GetValues(nodes);
        }

        /// <summary>
        /// 支持访问路径的取得节点
        /// </summary>
        private EntityNode GetNode(string relationPath)
        {
            // Even "" is split here, giving one empty segment. The indexer handles "" itself
            // before calling this overload.
            string[] nodes = relationPath.Split('.');

            return GetNode(nodes);
        }

        private EntityNode GetNode(string[] nodeNames)
        {
            EntityNode node = _rootNode;

            for (int i = 0; i < nodeNames.Length; i++)
            {
                String subnodeName = nodeNames[i];

                EntityNode subnode;

                if (node.Nodes.Count == 0)
                {
                    subnode = null;
                }
                else
                {
                    if (node.Nodes.ContainsKey(subnodeName))
                    {
                        subnode = node.Nodes[subnodeName];
                    }
                    else
                    {
                        subnode = null;
                    }
                }

                // The walk stops at the first missing segment, and a lookup never changes the
                // tree.
                if (subnode == null)
                {
                    return null;
                }

                node = subnode;
            }
            return node;
        }

        private IList<TValue> GetValues(String[] nodeNames)
        {                                                         
            EntityNode node = this.GetNode(nodeNames);

            if (node == null)
            {
                return null;
            }

            return node.Values;
        }

        /// <summary>
        /// 判断参照条件中是否包含给定的属性
        /// </summary>
        /// <param name="path">访问路径</param>
        public bool ContainsKey(String path)
        {
            // True whenever the node exists, even with an empty value list. For example, the
            // intermediate node "a" counts after a value is added at "a.b".
            return GetValues(path) != null;   //假如属性值集合不存在，那么返回的值为null
        }

        /// <summary>
        /// 清空所有已经设置的校验条件，并将集合重置
        /// </summary>
        public void Clear()
        {
            // The root is replaced rather than cleared, so nodes fetched earlier through the
            // indexer keep their old contents.
            this._rootNode = new EntityNode();  
        }

        /// <summary>
        /// 按照指定的访问路径进行清空
        /// </summary>
        /// <param name="relationPath">访问关系路径</param>
        public void Clear(string relationPath)
        {
            string[] nodes = relationPath == "" ? new string[0] : relationPath.Split('.');

            this.Clear(nodes);
        }

        private void Clear(string[] nodeNames)
        {
            EntityNode node = _rootNode;

            EntityNode subnode = node;

            for (int i = 0; i < nodeNames.Length; i++)
            {
                String subnodeName = nodeNames[i];

                subnode = node.Nodes.Count == 0 || !node.Nodes.ContainsKey(subnodeName) ? null : node.Nodes[subnodeName];

                if (subnode == null)
                {
                    return;
                }

                node = subnode;
            }

            // Only the values are removed; child nodes and their values remain. A path that does
            // not exist is ignored.
            node.Values.Clear();
        }

        /// <summary>
        /// 返回获取器
        /// </summary>
        /// <param name="path">字段名</param>
        /// <returns>按照字段名从参照条件中获取到的结果。</returns>
        public EntityNode this[string path]
        {
            get 
            {
                // The empty path returns the root node, and a missing path gives null.
                if (path == "")
                {
                    return _rootNode;
                }
                return this.GetNode(path); 
            }
        }
    }
}
