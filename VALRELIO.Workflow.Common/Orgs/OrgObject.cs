/*
 * Holds an organisation member's full ID and full name. ObjectKind is worked out again on every
 * read from the suffix of the last segment of FullID, so it always follows the current FullID.
 */
using System;

using VALRELIO.Workflow.Common;

namespace VALRELIO.Workflow.Orgs
{
    /// <summary>
    /// 组织对象：全ID（如 "/1.O/5.D/12.S"）和全名称（如 "/总部/财务部/张三"）
    /// </summary>
    [Serializable]
    public class OrgObject
    {
        private string _fullID;
        private string _fullName;

        public string FullID
        {
            get { return _fullID; }
            set { _fullID = value; }
        }

        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }

        public OrgObjectKind ObjectKind
        {
            get
            {
                // "/1.O/5.D/12.S" gives last segment "12.S" and suffix "S", which falls to Person.
                // "/1.O/5.D" gives Dept. A null FullID, a last segment with no '.', an unknown
                // suffix, or a lowercase "d" also give Person.
                switch (StringUtils.GetFileSuffix(_fullID))
                {
                    case "O":
                        return OrgObjectKind.OrgUnit;
                    case "D":
                        return OrgObjectKind.Dept;
                    case "R":
                        return OrgObjectKind.Role;
                    case "DR":
                        return OrgObjectKind.DynaRole;
                    case "P":
                        return OrgObjectKind.Post;
                    default:
                        return OrgObjectKind.Person;
                }
            }
        }
    }
}
