/*
 * Holds one chain rooted at a department or role the user holds. RootItem is where the chain
 * starts, and ALLItems collects that item and each ancestor under KeyFormatter keys. MountItems
 * holds the posts hung under a root department, keyed by bare ObjectId.
 */
using System;
using System.Collections.Generic;

namespace VALRELIO.Org.DataService.Entities
{
    [Serializable]
    public class RelationChain
    {
        public string ObjectId{ get; set; }
        public OrgObjectType ObjType { get; set; }
        public UserRelationInfo OwnerRelInfo { get; set; }
        public Dictionary<string,RelationItem> ALLItems { get; set; }
        public Dictionary<string, RelationItem> MountItems { get; set; }
        public RelationItem RootItem { get; set; }

        public RelationChain(UserRelationInfo relInfo)
        {
            this.OwnerRelInfo=relInfo;
            this.ALLItems= new Dictionary<string,RelationItem>();
            this.MountItems = new Dictionary<string, RelationItem>();
        }        
    }
}
