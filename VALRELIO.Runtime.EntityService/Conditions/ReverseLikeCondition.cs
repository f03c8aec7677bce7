/*
 * Builds a LIKE in which the operands swap roles. Both overrides fetch text with the inverted
 * isLeft flag but still apply the wildcard and escape handling for the original position. The HQL
 * path also uses InnerGetGSQLExpression and does not use paramList.
 */
using System.Text;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.Metadata.Attributes.Entity.Domain;
using VALRELIO.Runtime.Metadata.Model.Domain;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.EntityService.Conditions
{
    internal class ReverseLikeCondition : LikeCondition
    {
        protected override string GetHQLExpression(IPersistentEntityInfo entityInfo, string alias, bool castToUpper, ArgumentCollection paramList, bool isLeft)
        {
            string sqlString = InnerGetGSQLExpression(entityInfo, castToUpper, !isLeft);
            return GetExpression(sqlString, isLeft);
        }

        protected override string GetGSQLExpression(IEntityInfo entityInfo, bool castToUpper, bool isLeft)
        {
            string sqlString = InnerGetGSQLExpression(entityInfo, castToUpper, !isLeft);
            return GetExpression(sqlString, isLeft);
        }

        public override string ToString()
        {
            if (Left == null || Right == null) return "";
            var sb = new StringBuilder();



            // Right is the tested value and Left is the pattern, so only Left is wrapped in
            // wildcards.
            sb.Append(GetExpression(Right.ToString(), true)).Append(" ").Append(Op).Append(" ").Append(GetExpression(Left.ToString(), false));
            BuildSuffixString(sb);
            return sb.ToString();
        }
    }
}
