/*
 * Turns a free-form condition expression into HQL or GSQL by scanning it with one regex and
 * rewriting each token it finds. Quoted string literals are kept as written, :name parameters
 * become bound query parameters in HQL or literals in GSQL, and bare identifiers that match a
 * persistent property by name or column name become a property path or a column name. Both output
 * forms go through Translate, which takes the two per-format conversions as delegates. The
 * expression and its parameter map are fixed at construction, where an optional check rejects
 * statement separators and comment markers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using VALRELIO.Runtime.EntityService.Common;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.EntityService.Conditions
{
    /// <summary>
    /// 原始表达式条件：表达式中的属性名或列名替换为HQL属性路径（或GSQL列名），:参数名 替换为参数（或GSQL字面量），
    /// 字符串字面量原样保留
    /// </summary>
    internal class RawExpressionCondition : Condition
    {
        /// <summary>
        /// At each position a quoted literal is tried first, with '' counted as an escaped quote,
        /// so colons and names inside it are never rewritten. Next comes :param, then a name not
        /// preceded by a word character, dot or colon and not followed by a word character, dot or
        /// '(', so qualified paths and function calls are left alone. For example, in "Age &gt;
        /// :min and upper(Code) = 'x:y'" the tokens Age, :min and Code are rewritten, while upper
        /// and the literal are not.
        /// </summary>
        private static readonly Regex _tokens = new Regex(@"'(?:[^']|'')*'|:(?<param>\w+)|(?<![\w.:])(?<name>[A-Za-z_]\w*)(?![\w.(])");
        private static readonly string[] _invalidChars = { ";", "--", "/*", "*/" };

        private readonly string _rawExpression;
        private readonly IDictionary<string, object> _parameters;

        public RawExpressionCondition(string rawExpression, bool needCheckingInjection)
            : this(rawExpression, new Dictionary<string, object>(), needCheckingInjection)
        {
        }

        public RawExpressionCondition(string rawExpression, IDictionary<string, object> parameters, bool needCheckingInjection)
        {
            if (needCheckingInjection && _invalidChars.Any(rawExpression.Contains))
            {
                throw new VALRELIODasException(DasErrorCode.RAW_EXPRESSION_NOT_ALLOW_INVALID_CHARS, rawExpression);
            }
            _rawExpression = rawExpression;
            // A null map becomes an empty one, so any :param in the expression then fails in
            // Translate with a parameter error instead of a null reference.
            _parameters = parameters ?? new Dictionary<string, object>();
        }

        public override string ToHQLString(IPersistentEntityInfo entityInfo, string alias, ArgumentCollection paramList)
        {
            // For HQL each parameter value is added to paramList and replaced by the parameter
            // name it is given there. Properties are qualified with the alias when there is one,
            // so alias "e" and property Age give "e.Age".
            return Translate(entityInfo,
                value => paramList.Add(value).SqlParameterName,
                property => string.IsNullOrEmpty(alias) ? property.Name : alias + "." + property.Name);
        }

        public override string ToGSQLString(IEntityInfo entityInfo)
        {
            return Translate(entityInfo, ConvertToGSqlLiteral, property => property.ColumnName);
        }

        private string Translate(IEntityInfo entityInfo, System.Func<object, string> parameter, System.Func<IPersistentPropertyInfo, string> field)
        {
            // Names are resolved only against a persistent entity; for any other entity info only
            // parameters are rewritten, and names stay as written.
            IPersistentEntityInfo persistentEntity = entityInfo as IPersistentEntityInfo;
            return _tokens.Replace(_rawExpression, match =>
            {
                if (match.Groups["param"].Success)
                {
                    object value;
                    // A :name with no entry in the map throws, so every parameter used in the
                    // expression must be supplied.
                    if (!_parameters.TryGetValue(match.Groups["param"].Value, out value))
                    {
                        throw new VALRELIODasException(DasErrorCode.RAW_EXPRESSION_PARAMETER_ERROR, _rawExpression, match.Groups["param"].Value);
                    }
                    return parameter(value);
                }
                if (match.Groups["name"].Success && persistentEntity != null)
                {
                    string name = match.Groups["name"].Value;
                    // The property name is tried first, then the column name ignoring case, so an
                    // expression may use either. An indexer result that is not a persistent
                    // property falls through to the column search.
                    IPersistentPropertyInfo property = entityInfo[name] as IPersistentPropertyInfo
                        ?? persistentEntity.GetAllPersistentProperties().FirstOrDefault(p => string.Equals(p.ColumnName, name, System.StringComparison.OrdinalIgnoreCase));
                    if (property != null)
                    {
                        return field(property);
                    }
                }
                // Literals, keywords such as and/or, and names that match no property are returned
                // unchanged.
                return match.Value;
            });
        }

        internal override Condition ConvertToQueryCondition(IDictionary<string, string> propertyPathAliasMap)
        {
            // The same instance is returned, so no alias mapping is applied to names in the raw
            // expression.
            return this;
        }

        public override string ToString()
        {
            return _rawExpression;
        }
    }
}
