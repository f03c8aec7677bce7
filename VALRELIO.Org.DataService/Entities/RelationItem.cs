/*
 * Represents one department, user, role, role group or post node. UserRelationInfo fills in its
 * ParentItem link and its OwnerChains while building chains, and GetAllParentItem then walks those
 * links upward.
 */
using System;
using System.Collections.Generic;

namespace VALRELIO.Org.DataService.Entities
{
    [Serializable]
    public class RelationItem
    {
        /// <summary>
        /// 当前节点的组织结构
        /// </summary>
        public OrgObjectType ObjType { get; set; }
        /// <summary>
        /// 能到达当前节点的链路的集合
        /// </summary>
        public List<RelationChain> OwnerChains { get; set; }
        /// <summary>
        /// 节点对应实体ID
        /// </summary>
        public string ObjectId { get; set; }
        /// <summary>
        ///节点对应实体完整Id
        /// </summary>
        
        public string ObjectFullId { get; set; }
        /// <summary>
        ///节点对应实体名称
        /// </summary>
        public string ObjectName { get; set; }
        /// <summary>
        ///节点对应实体完整名称
        /// </summary>
        public string ObjectFullName { get; set; }
        /// <summary>
        ///节点对应实体父Id
        /// </summary>
        public string ObjectParentID { get; set; }
        /// <summary>
        /// 节点是否是用户直属部门
        /// </summary>
        public bool ObjectIsDirectly { get; set; }
        /// <summary>
        /// 当前节点的父节点
        /// </summary>
        public RelationItem ParentItem { get; set; }
        /// <summary>
        /// 获取父级关系
        /// </summary>
        public List<RelationItem> GetAllParentItem()
        {
            // Follows ParentItem links from the nearest parent to the topmost one and leaves out
            // this item. For post P under dept B under dept A the result is [B, A], and an item
            // without a parent gives an empty list.
            List<RelationItem> reval = new List<RelationItem>();
            RelationItem parent = this;
            while (parent.ParentItem != null)
            {
                reval.Add(parent.ParentItem);
                parent = parent.ParentItem;
            }
            return reval;
        }
        /// <summary>
        /// Both constructors allocate OwnerChains, so code that adds chains to it never sees null.
        /// </summary>
        public RelationItem()
        {
            OwnerChains = new List<RelationChain>();
        }
        public RelationItem(RelationChain chain)
        {
            OwnerChains = new List<RelationChain>();
            OwnerChains.Add(chain);
        }
    }
}
