/*
 * Builds a SQL LIKE comparison between two operands. Only the right-hand text is changed: it may
 * be wrapped in concat(...) with '%' wildcards by match mode, and it is run through a
 * database-specific preparation step. When Escape is null and the mode is not Raw,
 * Condition.PrepareLikePattern also runs. If either preparation reports a change, _prepared is
 * set, and BuildSuffixString then appends an escape clause. The expression must therefore be built
 * before the suffix, so the flag is current.
 */
using System.Text;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.Metadata.Attributes.Entity.Domain;
using VALRELIO.Runtime.Metadata.Model.Domain;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.EntityService.Conditions
{
    internal class LikeCondition:ProjectionCondition
    {
        #region 字段

        /// <summary>
        /// Null means the pattern is passed through Condition.PrepareLikePattern; true or false
        /// skips that step, and true also forces the escape clause.
        /// </summary>
        private bool? _escape = null;

        /// <summary>
        /// Set by GetExpression and read by BuildSuffixString; once true it stays true for later
        /// calls on this instance.
        /// </summary>
        private bool _prepared;

        private DsMatchMode _matchMode = DsMatchMode.Raw;

        #endregion
        #region 属性
        /// <summary>
        /// 匹配模式
        /// </summary>
        public DsMatchMode MatchMode { get { return _matchMode; } set { _matchMode = value; } }

        public bool? Escape
        {
            get { return _escape; }
            set { _escape = value; }
        }

        public override string Op
        {
            get { return " like "; }
            // The operator is fixed; any attempt to set it throws InvalidOperationException.
            set { throw new System.InvalidOperationException(); }
        }
        #endregion
        #region GetGSQLExpression
        protected override string GetGSQLExpression(IEntityInfo entityInfo, bool castToUpper, bool isLeft)
        {
            string sqlString = InnerGetGSQLExpression(entityInfo, castToUpper, isLeft);
            return GetExpression(sqlString, isLeft);
        }

        protected string GetExpression(string sqlString,bool isLeft)
        {
            // Left-hand text is never wrapped or prepared.
            if (isLeft) return sqlString;
            string fPre = "";
            string fPost = "";
            // Example: Like with right text 'abc' yields concat('%', 'abc', '%'); LeftLike yields
            // concat('abc', '%').
            DsMatchMode mm = _matchMode;
            switch (mm)
            {
                case DsMatchMode.RightLike:
                    fPre = "concat('%', ";
                    fPost = ")";
                    break;
                case DsMatchMode.LeftLike:
                    fPre = "concat(";
                    fPost = ", '%')";
                    break;
                case DsMatchMode.Like:
                    fPre = "concat('%', ";
                    fPost = ", '%')";
                    break;
                case DsMatchMode.Raw:
                    break;
            }

            string pData;
            //根据数据库的类型进行处理
            bool bPrepared = Condition.PrepareLikePatternWithDatabase(sqlString, DatabaseName, out pData);
            sqlString = pData;

            StringBuilder sb = new StringBuilder();
            sb.Append(fPre);
            if (mm != DsMatchMode.Raw)
            {
                if (!_escape.HasValue)
                {
                    // Writes the prepared pattern straight into sb after the concat prefix and ORs
                    // its report into bPrepared.
                    bPrepared |= Condition.PrepareLikePattern(sqlString, sb);
                }
                else
                {
                    sb.Append(sqlString);
                }
            }
            else
            {
                sb.Append(sqlString);
            }

            // Only ever raises the flag and never clears it.
            if (bPrepared)
            {
                _prepared = bPrepared;
            }

            sb.Append(fPost);

            return sb.ToString();
        }

        protected override string GetHQLExpression(IPersistentEntityInfo entityInfo,string alias, bool castToUpper, ArgumentCollection paramList, bool isLeft)
        {
            string sqlString = base.GetHQLExpression(entityInfo, alias, castToUpper, paramList, isLeft);
            return GetExpression(sqlString, isLeft);
        }
        #endregion
        protected override void BuildSuffixString(StringBuilder builder)
        {
            // Escape set to false does not suppress the clause when a preparation step already set
            // _prepared.
            if (_prepared || (_escape != null && _escape.Value))
            {
                builder.Append(" escape '\\'");
            }
        }

        public override string ToString()
        {
            // Renders from the operands' own ToString rather than GSQL or HQL, so the text is
            // informational; it is empty if either operand is missing.
            if (Left == null || Right == null) return "";
            var sb = new StringBuilder();

            sb.Append(GetExpression(Left.ToString(), true)).Append(" ").Append(Op).Append(" ").Append(GetExpression(Right.ToString(), false));
            BuildSuffixString(sb);
            return sb.ToString();
        }
    }
}
