/*
 * Holds one user's departments, posts, roles and role groups and links them into chains that can
 * be walked from a held item up to the top of its tree. Callers first store items with
 * AddUserRelationItem under KeyFormatter keys, then call BuildUserRelationChain. That call builds
 * one chain per directly held department and one per role, attaches posts to those departments,
 * and finally collects the items reached by more than one chain as cross items. The read-only
 * properties filter the three dictionaries by ObjType and return fresh arrays, so chain and cross
 * results stay empty until the build has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRELIO.Org.DataService.Entities
{
    [Serializable]
    public class UserRelationInfo
    {

        /// <summary>
        /// 将实体映射到RelationItem存储到Dictionary提升访问速度
        /// Key:ObjectType_ObjectId
        /// Value:RelationItem
        /// </summary>
        private Dictionary<String, RelationItem> userInfoItems = null;
        /// <summary>
        /// 获取从根节点到叶子节点的链路，便于从叶子节点向上回溯
        /// Key:ObjectId
        /// Value:RelationChain
        /// </summary>
        private Dictionary<String, RelationChain> userInfoChain = null;
        /// <summary>
        /// 获取存在交叉节点的RelationItem，
        /// 一对多的情况下会出现交叉节点
        /// </summary>
        private Dictionary<String, RelationItem> crossItems = null;

        /// <summary>
        /// 当前用户的Id
        /// </summary>
        
        public String UserID { get; set; }
        /// <summary>
        /// 主部门Id
        /// </summary>
        public String PrimaryDeptID { get; set; }
        /// <summary>
        /// 用户存在的交叉部门
        /// </summary>
        public RelationItem[] CrossDeptItems
        {
            // Reads crossItems, which only BuildCrossItem fills, so this is empty before
            // BuildUserRelationChain; each call returns a new array.
            get
            {
                List<RelationItem> reval = crossItems
                    .Where(temp => temp.Value.ObjType == OrgObjectType.Dept)
                    .Select(temp => temp.Value)
                    .ToList();
                return reval.ToArray();
            }
        }
        /// <summary>
        /// 用户存在的交叉工作组
        /// </summary>
        public RelationItem[] CrossRoleGroupItems
        {
            // Works like CrossDeptItems but keeps role groups, for example a group that is the
            // parent of two roles the user holds.
            get
            {
                List<RelationItem> reval = crossItems
                    .Where(temp => temp.Value.ObjType == OrgObjectType.RoleGroup)
                    .Select(temp => temp.Value)
                    .ToList();
                return reval.ToArray();
            }
        }
        /// <summary>
        /// 获取用户所有有关联的部门链路
        /// </summary>
        public RelationChain[] UserDeptChain
        {
            // Returns the Dept-rooted chains made by BuildDeptUserRelationChain, one per directly
            // held department; it is empty before the build.
            get
            {
                List<RelationChain> reval = userInfoChain
                    .Where(temp => temp.Value.ObjType == OrgObjectType.Dept || temp.Value.ObjType == OrgObjectType.Post)
                    .Select(temp => temp.Value)
                    .ToList();
                return reval.ToArray();
            }
        }
        /// <summary>
        /// 获取用户所有有关联的角色链路
        /// </summary>
        public RelationChain[] UserRoleChain
        {
            // Gives one chain per Role item, each leading up through role groups via
            // ConstructChain.
            get
            {
                List<RelationChain> reval = userInfoChain
                    .Where(temp => temp.Value.ObjType == OrgObjectType.Role)
                    .Select(temp => temp.Value)
                    .ToList();
                return reval.ToArray();
            }
        }
        /// <summary>
        /// 获取用户所有有关联的部门
        /// </summary>
        public RelationItem[] DeptItems
        {
            get
            {
                // Posts are grouped with departments here, and unlike UserRelDeptItems this also
                // returns stored departments that are not flagged as directly held.
                List<RelationItem> reval = userInfoItems
                    .Where(temp => temp.Value.ObjType == OrgObjectType.Dept || temp.Value.ObjType == OrgObjectType.Post)
                    .Select(temp => temp.Value)
                    .ToList();
                return reval.ToArray();
            }
        }
        /// <summary>
        /// 获取用户所有有关联的角色
        /// </summary>
        public RelationItem[] RoleItems
        {
            get
            {
                List<RelationItem> reval = userInfoItems
                    .Where(temp => temp.Value.ObjType == OrgObjectType.Role)
                    .Select(temp => temp.Value)
                    .ToList();
                return reval.ToArray();
            }
        }
        /// <summary>
        /// 获取用户所有有关联的工作组
        /// </summary>
        public RelationItem[] RoleGroupItems
        {
            get
            {
                List<RelationItem> reval = userInfoItems
                    .Where(temp => temp.Value.ObjType == OrgObjectType.RoleGroup)
                    .Select(temp => temp.Value)
                    .ToList();
                return reval.ToArray();
            }
        }
        /// <summary>
        ///  用户直属部门
        /// </summary>
        public RelationItem[] UserRelDeptItems
        {
            get
            {
                // Returns only items flagged ObjectIsDirectly; these are the same departments that
                // become chain roots in BuildDeptUserRelationChain.
                List<RelationItem> reval = userInfoItems
                    .Where(temp => temp.Value.ObjType == OrgObjectType.Dept && temp.Value.ObjectIsDirectly)
                    .Select(temp => temp.Value)
                    .ToList();
                return reval.ToArray();
            }
        }
        /// <summary>
        /// 用户直属组
        /// </summary>
        public RelationItem[] UserRelRoleGroupItems
        {
            get
            {
                // Role chain building starts from every role and does not look at this flag.
                List<RelationItem> reval = userInfoItems
                    .Where(temp => temp.Value.ObjType == OrgObjectType.RoleGroup && temp.Value.ObjectIsDirectly)
                    .Select(temp => temp.Value)
                    .ToList();
                return reval.ToArray();
            }
        }
        /// <summary>
        /// 用户主部门
        /// </summary>
        public RelationItem primaryDept;
        /// <summary>
        /// Caches the result in primaryDept only once it is non-null, so while nothing matches the
        /// lookup repeats on each read. PrimaryDeptID is tried first as a post, which gives that
        /// post's ParentItem (set only during the build), and then as a department. A department
        /// match replaces the post result: with PrimaryDeptID D1, the item at _Dept_D1 wins over
        /// the parent of _Post_D1.
        /// </summary>
        public RelationItem PrimaryDept
        {
            get
            {
                if (primaryDept == null)
                {
                    if (userInfoItems.ContainsKey(KeyFormatter.GetKey(OrgObjectType.Post.ToString(), PrimaryDeptID)))
                    {
                        //主岗位部门部门ID
                        primaryDept = userInfoItems[KeyFormatter.GetKey(OrgObjectType.Post.ToString(), PrimaryDeptID)].ParentItem;
                    }
                    if (userInfoItems.ContainsKey(KeyFormatter.GetKey(OrgObjectType.Dept.ToString(), PrimaryDeptID)))
                    {
                        primaryDept = userInfoItems[KeyFormatter.GetKey(OrgObjectType.Dept.ToString(), PrimaryDeptID)];
                    }
                }

                return primaryDept;
            }
        }

        /// <summary>
        /// 获取当前节点的信息
        /// </summary>
        /// <param name="objId">节点Id</param>
        /// <param name="objType">节点类型</param>
        public RelationItem GetItemById(String objId, OrgObjectType objType)
        { 
            // Scans every entry instead of indexing the dictionary, so that a Dept or Post request
            // matches either type with the same id. First throws InvalidOperationException when
            // nothing matches, whereas GetUserRelationItem returns null.
            return userInfoItems
                    .Where(temp =>
                    {
                        //objType为部门或者岗位是同时查询
                        if (objType.Equals(OrgObjectType.Dept) || objType.Equals(OrgObjectType.Post))
                        {
                            // If a department and a post share objId, the one met first while
                            // enumerating the dictionary is returned.
                            return temp.Key == KeyFormatter.GetKey(OrgObjectType.Dept.ToString(), objId)
                                || temp.Key == KeyFormatter.GetKey(OrgObjectType.Post.ToString(), objId);
                        }
                        return temp.Key == KeyFormatter.GetKey(objType.ToString(), objId);
                    })
                    .Select(temp => temp.Value)
                    .First();
        }
        /// <summary>
        ///  获取部门下所有岗位
        /// </summary>
        /// <param name="deptid">部门Id</param>
        public RelationItem[] GetPostByDept(string deptid)
        {
            // Matches on ObjectParentID alone, so it also works before the build and is not
            // limited to directly held departments.
            List<RelationItem> reval = userInfoItems
                    .Where(temp => temp.Value.ObjType == OrgObjectType.Post && temp.Value.ObjectParentID == deptid)
                    .Select(temp => temp.Value)
                    .ToList();
            return reval.ToArray();
        }
        /// <summary>
        /// 添加统一的节点到Dictionary中
        /// </summary>
        /// <param name="objType">节点类型</param>
        /// <param name="item">节点</param>
        internal void AddUserRelationItem(OrgObjectType objType, RelationItem item)
        {
            // A null item is ignored; otherwise the item ends up stored under its key and replaces
            // any earlier item there. The key is built from objType, not item.ObjType, so the two
            // must agree for typed lookups to find the item.
            if (item != null)
            {
                //对节点信息做一个统一存储
                // Key:ObjectType_ObjectId
                String ItemKey = KeyFormatter.GetKey(objType.ToString(), item.ObjectId);
                if (!userInfoItems.ContainsKey(ItemKey))
                {
                    userInfoItems.Add(ItemKey, new RelationItem());
                }
                userInfoItems[ItemKey] = item;
            }
        }
        /// <summary>
        /// 更新userInfoItems中的节点
        /// </summary>
        internal void UpdateUserRelationItem(OrgObjectType objType, RelationItem item)
        {
            // Unlike AddUserRelationItem, this leaves a missing key absent and only replaces
            // existing entries.
            if (item != null)
            {
                //对节点信息做一个统一存储
                // Key:ObjectType_ObjectId
                String ItemKey = KeyFormatter.GetKey(objType.ToString(), item.ObjectId);
                if (userInfoItems.ContainsKey(ItemKey))
                {
                    userInfoItems[ItemKey] = item;
                }
            }
        }
        /// <summary>
        /// 获取添加到UserRelationInfo节点
        /// </summary>
        /// <param name="objType">节点类型</param>
        /// <param name="objId">节点Id</param>
        internal  RelationItem GetUserRelationItem(OrgObjectType objType, String objId)
        {
            //对节点信息做一个统一存储
            // Key:ObjectType_ObjectId
            String ItemKey = KeyFormatter.GetKey(objType.ToString(), objId);
            // Returns null for an unknown key instead of throwing, so callers must check the
            // result.
            if (userInfoItems.ContainsKey(ItemKey))
            {
                return userInfoItems[ItemKey];
            }
            return null;
        }
        /// <summary>
        /// 构建用户关系链
        /// </summary>
        internal void BuildUserRelationChain()
        {
            //1.构建部门用户关系链
            BuildDeptUserRelationChain();
            //2.构建角色组用户关系链
            BuildRoleUserRelationChain();
            //3.构建交叉节点
            BuildCrossItem();
        }
        /// <summary>
        /// 构建部门用户关系链
        /// </summary>
        private void BuildDeptUserRelationChain()
        {
            // Only departments flagged ObjectIsDirectly become chain roots; their ancestor
            // departments join those chains through ConstructChain instead of getting chains of
            // their own.
            List<RelationItem> directlyItems = new List<RelationItem>();
            //从根节点往叶子节点遍历
            //筛选出单位集合
            directlyItems = userInfoItems
            .Where(temp => temp.Value.ObjectIsDirectly && temp.Value.ObjType == OrgObjectType.Dept)
            .Select(temp => temp.Value)
            .ToList();

            foreach (var item in directlyItems)
            {
                //创建新的根节点
                RelationChain NewRootChain = new RelationChain(this);
                NewRootChain.ObjectId = item.ObjectId;
                NewRootChain.ObjType = item.ObjType;
                NewRootChain.RootItem = item;
                if (!NewRootChain.ALLItems.ContainsKey(item.ObjectId))
                {
                    // ALLItems uses the same KeyFormatter keys as userInfoItems, e.g. _Dept_D1.
                    NewRootChain.ALLItems.Add(KeyFormatter.GetKey(item.ObjType.ToString(), item.ObjectId), item);
                }
                //找到直属单位下面的挂接岗位
                List<RelationItem> MountPosts = userInfoItems
                    .Where(temp => temp.Value.ObjType == OrgObjectType.Post && temp.Value.ObjectParentID == item.ObjectId)
                    .Select(temp => temp.Value)
                    .ToList();

                //关联直属单位和下级岗位的关系，并构建关系链
                foreach (var post in MountPosts)
                {
                    // Each post whose ObjectParentID equals this department's id gets the
                    // department as ParentItem and this chain as an owner, and MountItems keys it
                    // by its bare post id.
                    post.ParentItem = item;
                    post.OwnerChains.Add(NewRootChain);
                    NewRootChain.MountItems.Add(post.ObjectId, post);

                }
                // Walks parent ids upward among Dept items only, so a department whose parent id
                // has no matching Dept item makes First throw.
                ConstructChain(item, NewRootChain, OrgObjectType.Dept);
                //将根节点关联到自己的Owner链
                item.OwnerChains.Add(NewRootChain);

                //最后将完整的链路保存到字典
                userInfoChain.Add(KeyFormatter.GetKey(NewRootChain.ObjType.ToString(),NewRootChain.ObjectId), NewRootChain);
            }
        }
        /// <summary>
        /// 构建角色组用户关系链
        /// </summary>
        private void BuildRoleUserRelationChain()
        {
            // Every Role item starts a chain, whether or not it is flagged ObjectIsDirectly.
            List<RelationItem> ActorItems = new List<RelationItem>();
            //从根节点往叶子节点遍历
            //筛选出角色
            ActorItems = userInfoItems
            .Where(temp => temp.Value.ObjType == OrgObjectType.Role)
            .Select(temp => temp.Value)
            .ToList();

            // A role's ObjectParentID is resolved against RoleGroup items, so its chain runs
            // through its role group and that group's ancestors.
            foreach (var item in ActorItems)
            {
                RelationChain NewRootChain = new RelationChain(this);
                NewRootChain.ObjectId = item.ObjectId;
                NewRootChain.ObjType = item.ObjType;
                NewRootChain.RootItem = item;
                if (!NewRootChain.ALLItems.ContainsKey(item.ObjectId))
                {
                    NewRootChain.ALLItems.Add(KeyFormatter.GetKey(item.ObjType.ToString(), item.ObjectId), item);
                }
                //找到角色所属的角色组
                ConstructChain(item, NewRootChain, OrgObjectType.RoleGroup);

                //将根节点关联到自己的Owner链
                item.OwnerChains.Add(NewRootChain);
                //最后将完整的链路保存到字典
                userInfoChain.Add(KeyFormatter.GetKey(NewRootChain.ObjType.ToString(), NewRootChain.ObjectId), NewRootChain);
            }
        }
        /// <summary>
        /// 构建节点链路
        /// </summary>
        /// <param name="item">当前节点</param>
        /// <param name="chain">当前节点对应的链路</param>
        /// <param name="objType">要构建的链路</param>
        private void ConstructChain(RelationItem item, RelationChain chain, OrgObjectType objType)
        {
            //找到从当前节点下到根节点的链路
            RelationItem temp = item;
            // Climbs until an item has a null or empty ObjectParentID, so parent ids must lead to
            // such a top item. Each step links the child to its parent and records the chain on
            // the parent; the starting item is not linked here, because callers add the chain to
            // it afterwards.
            while (!String.IsNullOrEmpty(temp.ObjectParentID))
            {
                // The type filter keeps a department and a role group with the same id apart;
                // First throws InvalidOperationException when no item of objType has that id.
                temp.ParentItem = userInfoItems.Values.First(p => p.ObjectId == temp.ObjectParentID && p.ObjType == objType);
                //构建从当前节点到根节点的链路
                //将父节点关联到到当前节点的链路中
                temp.ParentItem.OwnerChains.Add(chain);
                temp = temp.ParentItem;
                if (!chain.ALLItems.ContainsKey(temp.ObjectId))
                {
                    // An ancestor shared by two chains appears in the ALLItems of both.
                    chain.ALLItems.Add(KeyFormatter.GetKey(temp.ObjType.ToString(), temp.ObjectId), temp);
                }
            }
        }
        /// <summary>
        /// 将交叉节点放置到集合中
        /// </summary>
        private void BuildCrossItem()
        {
            string key;
            // Must run after both chain builders, since OwnerChains counts are final only then. If
            // departments B and C both sit under A, A holds chain B and chain C and is collected
            // as a cross item.
            foreach (var item in userInfoItems.Values)
            {
                if (item.OwnerChains.Count > 1)
                {
                    key = KeyFormatter.GetKey(item.ObjType.ToString(), item.ObjectId);
                    if (!crossItems.ContainsKey(key))
                    {
                        crossItems.Add(key, item);
                    }
                }
            }
        }
        /// <summary>
        /// 构造一个对象，用于管理角色用户组织关系
        /// </summary>
        public UserRelationInfo()
        {
            // All three dictionaries start empty, so the filtering properties return empty arrays
            // rather than throwing before any items are added.
            this.userInfoItems = new Dictionary<string, RelationItem>();
            this.userInfoChain = new Dictionary<string, RelationChain>();
            this.crossItems = new Dictionary<string, RelationItem>();
        }
    }
}
