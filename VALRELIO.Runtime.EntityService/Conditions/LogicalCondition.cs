/*
 * Builds boolean condition trees: AndCondition and OrCondition join two child conditions with the
 * keyword their Op returns, and NotCondition negates one child. Rendering to HQL or GSQL recurses
 * into the children and wraps each result in parentheses, so the nesting is kept without relying
 * on operator precedence. ConvertToQueryCondition copies each node and converts its children,
 * which leaves the original tree unchanged. The DatabaseName setter pushes a name down to both
 * children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.EntityService.Query;

namespace VALRELIO.Runtime.EntityService.Conditions
{
    internal abstract class LogicalCondition : Condition
    {
        private Condition _left;
        private Condition _right;

        /// <summary>
        /// Keyword placed between the two rendered sides; each subclass fixes it, "and" or "or".
        /// </summary>
        protected abstract string Op { get; }

       
        public Condition Left
        {
            get { return _left; }
            set { _left = value; }
        }

        public Condition Right
        {
            get { return _right; }
            set { _right = value; }
        }

        /// <summary>
        /// Works as a pass-through: reading gives null, and writing forwards the value to whichever
        /// children are set, so setting it on the top node also reaches nested logical nodes
        /// through repeated forwarding.
        /// </summary>
        internal override string DatabaseName
        {
            get { return null; }
            set
            {
                if(_left != null) _left.DatabaseName = value;
                if(_right != null) _right.DatabaseName = value;
            }
        }

        /// <summary>
        /// Both sides must be set. The left side is rendered first against the same paramList, so
        /// any arguments it adds come before the right side's. Example: a left side of "a.X = :P0",
        /// a right side of "a.Y is null" and the Op "and" give "(a.X = :P0 and a.Y is null)".
        /// </summary>
        public override string ToHQLString(IPersistentEntityInfo entityInfo, string alias, ArgumentCollection paramList)
        {
            StringBuilder strExpr = new StringBuilder();

            string leftExpr = _left.ToHQLString(entityInfo, alias,paramList);
            string rightExpr = _right.ToHQLString(entityInfo, alias,paramList);
            strExpr.Append("(").Append(leftExpr).Append(" ").Append(Op).Append(" ").Append(rightExpr).Append(")");
            return strExpr.ToString();
        }

        public override string ToGSQLString(IEntityInfo entityInfo)
        {
            StringBuilder strExpr = new StringBuilder();

            string leftExpr = _left.ToGSQLString(entityInfo);
            string rightExpr = _right.ToGSQLString(entityInfo);
            strExpr.Append("(").Append(leftExpr).Append(" ").Append(Op).Append(" ").Append(rightExpr).Append(")");
            return strExpr.ToString();
        }

        /// <summary>
        /// MemberwiseClone keeps the concrete subclass, so an AndCondition stays an AndCondition.
        /// The children are then replaced with converted copies, so the clone does not share them
        /// with the original.
        /// </summary>
        internal override Condition ConvertToQueryCondition(IDictionary<string, string> propertyPathAliasMap)
        {
            LogicalCondition clone = MemberwiseClone() as LogicalCondition;
            clone._left = _left.ConvertToQueryCondition(propertyPathAliasMap);
            clone._right = _right.ConvertToQueryCondition(propertyPathAliasMap);
            return clone;
        }

        /// <summary>
        /// Unlike the renderers, this tolerates missing sides and shows them as "empty".
        /// </summary>
        public override string ToString()
        {
            return '(' + (_left == null ? "empty" : _left.ToString()) + ' ' + Op + ' ' + (_right == null ? "empty" : _right.ToString()) + ')';
        }
    }

    internal class AndCondition : LogicalCondition
    {
        protected override string Op
        {
            get { return "and"; }
        }
    }

    internal class OrCondition : LogicalCondition
    {
        protected override string Op
        {
            get { return "or"; }
        }

    }

    internal class NotCondition : Condition
    {
        private Condition _condition;

        #region Properties

        public Condition Condition
        {
            get { return _condition; }
            set { _condition = value; }
        }

        #endregion Properties

        #region IExpression Members

        public override string ToHQLString(IPersistentEntityInfo entityInfo, string alias, ArgumentCollection paramList)
        {
            return ToSql(() => _condition.ToHQLString(entityInfo, alias,paramList));
        }

        public override string ToGSQLString(IEntityInfo entityInfo)
        {
            return ToSql(() => _condition.ToGSQLString(entityInfo));
        }

        /// <summary>
        /// Shared by both renderers. The callback supplies the inner text, which is wrapped as "not
        /// (...)"; for example, "a.X is null" becomes "not (a.X is null)". The wrapped condition
        /// must be set.
        /// </summary>
        private string ToSql(Func<string> callback)
        {
            StringBuilder stb = new StringBuilder();
            stb.Append("not (");
            stb.Append(callback());
            stb.Append(")");
            return stb.ToString();
        }

        /// <summary>
        /// Uses the same copy-then-convert approach as LogicalCondition, but with a single child.
        /// </summary>
        internal override Condition ConvertToQueryCondition(IDictionary<string, string> propertyPathAliasMap)
        {
            NotCondition clone = MemberwiseClone() as NotCondition;
            clone._condition = _condition.ConvertToQueryCondition(propertyPathAliasMap);
            return clone;
        }

        public override string ToString()
        {
            return string.Format("not ({0})", _condition == null ? "empty" : _condition.ToString());
        }
        #endregion IExpression Members

    }
}
