/*
 * Base of the query condition tree, and the factory that builds it. Static methods create concrete
 * nodes: SimpleCondition pairs a projection with a value and an operator string,
 * ProjectionCondition compares two projections, and And, Or, Not and junction nodes combine other
 * conditions. Subclasses render themselves to HQL or GSQL and convert to query conditions.
 * Factories whose names end in Expression build raw-expression projections through
 * Projection.NewExpression; the property-name factories use Projection.New with an optional
 * culture key. Static helpers also write values as GSQL literals and escape LIKE patterns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.DataObject.Enums;
using VALRELIO.Runtime.EntityService.Projections;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.Core.Databases;
using VALRELIO.Runtime.GSql.Client.Translator;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.Metadata.Model.Entity;

namespace VALRELIO.Runtime.EntityService.Conditions
{
    public abstract class Condition
    {
        /// <summary>
        /// The backslash that PrepareLikePattern puts before %, _ and itself, and that is handed to
        /// TranslatorFactory for database-specific escaping.
        /// </summary>
        public const char EscapeChar = '\\';

        /// <summary>
        /// Each condition starts with the database name "default" until DatabaseName is set.
        /// </summary>
        private string _databaseName = "default";

        public abstract string ToHQLString(IPersistentEntityInfo entityInfo, string alias, ArgumentCollection paramList);

        public abstract string ToGSQLString(IEntityInfo entityInfo);

        internal abstract Condition ConvertToQueryCondition(IDictionary<string, string> propertyPathAliasMap);

        internal virtual string DatabaseName
        {
            get { return _databaseName; }
            set { _databaseName = value; }
        }

        protected Condition() { }

        #region 逻辑运算

        /// <summary>
        /// And
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        /// <returns></returns>
        public static Condition operator &(Condition lhs, Condition rhs)
        {
            // A null operand counts as no condition: c & null returns c, and null & null returns
            // null, so optional conditions can be folded together without checks.
            if (lhs == null) return rhs;
            if (rhs == null) return lhs;
            return new AndCondition { Left = lhs, Right = rhs };
        }

        /// <summary>
        /// Or
        /// </summary>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        /// <returns></returns>
        public static Condition operator |(Condition lhs, Condition rhs)
        {
            // Same null handling as &: c | null returns c rather than an OrCondition with an empty
            // side.
            if (lhs == null) return rhs;
            if (rhs == null) return lhs;
            return new OrCondition { Left = lhs, Right = rhs };
        }

        /// <summary>
        /// 非运算
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public static Condition operator !(Condition condition)
        {
            // Negating null gives null, not a NotCondition around nothing.
            if (condition == null) return null;
            return new NotCondition { Condition = condition };
        }
        #endregion

        /// <summary>
        /// 各个表达式传入的时候已经验证了指定的属性是否存在
        /// </summary>
        /// <param name="expressionValues"></param>
        /// <returns></returns>
        public static Condition AllEqual(IDictionary<string, object> expressionValues)
        {
            // Each dictionary entry becomes one EqualExpression in a single conjunction; for
            // example {a: 1, b: 2} gives a = 1 and b = 2. An empty dictionary returns a
            // conjunction with no children.
            Junction junction = Conjunction();
            foreach (KeyValuePair<string, object> expressionValue in expressionValues)
            {
                junction.Add(EqualExpression(expressionValue.Key, expressionValue.Value));
            }
            return junction;
        }

        #region 逻辑运算
        /// <summary>
        /// Unlike operator &amp;, this always builds an AndCondition, even when one side is null.
        /// </summary>
        public static Condition And(Condition lhs, Condition rhs)
        {
            return new AndCondition { Left = lhs, Right = rhs };
        }
        public static Junction Conjunction()
        {
            return new ConjunctionCondition();
        }

        public static Junction Disjunction()
        {
            return new DisjunctionCondition();
        }
        #endregion

        #region 表达式，简单操作符号
        public static Condition EqualExpression(string expression, object value)
        {
            // Operator strings carry their own surrounding spaces, so renderers can join
            // projection, operator and value directly.
            return new SimpleCondition { Projection = Projection.NewExpression(expression), Value = value, Op = " = " };
        }

        /// <summary>
        /// 不增加SQL占位符
        /// select col1, col2 
        /// from table1
        /// where 1 = 1
        /// </summary>
        /// <returns></returns>
        public static Condition AlwaysTrue()
        {
            // Both sides are literal expressions, so the condition renders as 1 = 1 with no bound
            // value.
            return new ProjectionCondition { Left = Projection.NewExpression("1"), Right = Projection.NewExpression("1"), Op = " = " };
        }

        /// <summary>
        /// 不增加SQL占位符
        /// select col1, col2 
        /// from table1
        /// where 1 = 0
        /// </summary>
        /// <returns></returns>
        public static Condition AlwaysFalse()
        {
            // Renders as 1 = 0, matching no row, again without a bound value.
            return new ProjectionCondition { Left = Projection.NewExpression("1"), Right = Projection.NewExpression("0"), Op = " = " };
        }

        /// <summary>
        /// where t__col = :param__1
        /// param__1 = value
        /// 之所以使用了KeySimpleCondition类用来作为InnerEntity，是为了在转成GSQL的时候，不添加#{} 作为占位符
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static Condition KeyEqualConditionExpression(string expression, object value)
        {
            return new KeySimpleCondition { Projection = Projection.NewExpression(expression), Value = value, Op = " = " };
        }

        public static Condition GreatEqualExpression(string expression, object value)
        {
            return new SimpleCondition { Projection = Projection.NewExpression(expression), Value = value, Op = " >= " };
        }

        public static Condition GreatThanExpression(string expression, object value)
        {
            return new SimpleCondition { Projection = Projection.NewExpression(expression), Value = value, Op = " > " };
        }

        public static Condition LessEqualExpression(string expression, object value)
        {
            return new SimpleCondition { Projection = Projection.NewExpression(expression), Value = value, Op = " <= " };
        }

        public static Condition LessThanExpression(string expression, object value)
        {
            return new SimpleCondition { Projection = Projection.NewExpression(expression), Value = value, Op = " < " };
        }

        public static Condition IsNotNullExpression(string expression)
        {
            return new NotNullCondition { Projection = Projection.NewExpression(expression) };
        }
        #endregion

        #region 混合类型条件，包含了两个SimpleCondition

        public static Condition InExpression(string expression, System.Collections.IEnumerable values)
        {
            // The values sequence is stored as given; it is not enumerated or checked here.
            return new InCondition { Projection = Projection.NewExpression(expression), Values = values };
        }

        public static Condition BetweenExpression(string expression, object lower, object higher)
        {
            return new BetweenCondition { Projection = Projection.NewExpression(expression), Lower = lower, Higher = higher };
        }
        #endregion

        #region 其它条件
        public static Condition IsNullExpression(string expression)
        {
            return new NullCondition
                {
                    Projection = Projection.NewExpression(expression)
                };
        }

        /// <summary>
        /// 构建Like表达式，表达式中出现了坏字符时，会自动进行转义
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="value"></param>
        /// <param name="escape">是否进行转义,默认false</param>
        /// <returns></returns>
        public static Condition LikeExpression(string expression, string value, bool escape = false)
        {
            // The value is stored as given, with no % wildcards added; Escape is only recorded
            // here for the renderer.
            return new SimpleCondition { Projection = Projection.NewExpression(expression), Value = value, Op = " like ", Escape = escape };
        }

        public static Condition Not(Condition condition)
        {
            // Unlike operator !, a null condition is still wrapped in a NotCondition.
            return new NotCondition { Condition = condition };
        }
        public static Condition Or(Condition lhs, Condition rhs)
        {
            return new OrCondition { Left = lhs, Right = rhs };
        }

        #endregion

        #region 两个projection做运算
        public static Condition EqualExpression(Projection left, Projection right)
        {
            return new ProjectionCondition { Left = left, Right = right, Op = " = " };
        }

        public static Condition GreatEqualExpression(Projection left, Projection right)
        {
            return new ProjectionCondition { Left = left, Right = right, Op = " >= " };
        }

        public static Condition GreatThanExpression(Projection left, Projection right)
        {
            return new ProjectionCondition { Left = left, Right = right, Op = " > " };
        }

        public static Condition LessEqualExpression(Projection left, Projection right)
        {
            return new ProjectionCondition { Left = left, Right = right, Op = " <= " };
        }

        public static Condition LessThanExpression(Projection left, Projection right)
        {
            return new ProjectionCondition { Left = left, Right = right, Op = " < " };
        }

        public static Condition LikeExpression(Projection left, Projection right, bool escape = false)
        {
            // Compares two projections with like; Escape is recorded for the renderer, as in the
            // value form.
            return new ProjectionCondition { Left = left, Right = right, Op = " like ", Escape = escape };
        }

        public static Condition NotEqualExpression(Projection left, Projection right)
        {
            return new ProjectionCondition { Left = left, Right = right, Op = " <> " };
        }

        #endregion

        /// <summary>
        /// 转化为GSQL字面量格式(不能处理IList并且所有的字符串需要加单引号，不支持Blob和二进制)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ConvertToGSqlLiteral(object value)
        {
            // Builds a typed time literal of the form {format'text'}; "t" writes the time only,
            // "ts" the date and time to whole seconds, and "tm" adds milliseconds. Only "ts" is
            // passed below.
            Func<DateTime, string, string> timePattern = (dt, format) =>
            {
                StringBuilder builder = new StringBuilder();
                builder.Append("{").Append(format).Append('\'');
                switch (format)
                {
                    case "t":
                        builder.Append(dt.ToString("HH:mm:ss"));
                        break;
                    case "ts":
                        builder.Append(dt.ToString("yyyy-MM-dd HH:mm:ss"));
                        break;
                    case "tm":
                        builder.Append(dt.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        break;
                }
                builder.Append("'}");
                return builder.ToString();
            };
            // Null becomes an empty string, not a NULL literal.
            if (value == null)
            {
                return String.Empty;
            }
            // A DateTime is written as {ts'yyyy-MM-dd HH:mm:ss'}, so any milliseconds are dropped.
            if (value is DateTime)
            {
                return timePattern((DateTime)value, "ts");
            }

            // Single quotes are doubled inside the quoted text; for example it's becomes 'it''s'.
            if (value is String || value is Char)
            {
                return "'" + value.ToString().Replace("'", "''") + "'";
            }

            // Booleans are written as the digits 1 and 0, unquoted.
            if (value is Boolean)
            {
                Boolean b = (Boolean)value;
                if (!b) return "0";
                return "1";
            }
            if (value is VALRELIOEnum)
            {
                // A single enum is written as its Value in quotes.
                return "'" + ((VALRELIOEnum)value).Value + "'";
            }

            // Enum list values are joined with commas inside one pair of quotes; for example
            // values A and B give 'A,B'.
            if (value is IGTPEnumList)
            {
                return "'" + String.Join(",", ((IGTPEnumList)value).Values) + "'";
            }
            if (value is DataDict)
            {
                // Data dictionary values and lists are written through their internal QueryValue.
                return "'" + ((IDataDictInternal)value).QueryValue + "'";
            }
            if (value is StringList)
            {
                // A string list uses its FullString, with single quotes doubled as for plain
                // strings.
                return "'" + ((StringList)value).FullString.Replace("'", "''") + "'";
            }
            if (value is DataDictList)
            {
                return "'" + ((IDataDictInternal)value).QueryValue + "'";
            }
            // Any other type, numbers included, is written unquoted through ToString.
            return value.ToString();
        }

        /// <summary>
        /// pattern不含默认的占位符%
        /// </summary>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public static string PrepareLikePattern(String pattern)
        {
            // Capacity of twice the input length covers the worst case, where every character gets
            // an escape in front. A null pattern throws on Length.
            StringBuilder builder = new StringBuilder(pattern.Length * 2);
            PrepareLikePattern(pattern, builder);
            return builder.ToString();
        }

        public static string PrepareLikePattern(String pattern, string databaseName)
        {
            // Escapes in two stages: first the generic backslash escaping, then database-specific
            // handling for the provider registered under databaseName.
            return PrepareLikePatternWithDatabase(PrepareLikePattern(pattern), databaseName);
        }

        /// <summary>
        /// input 不包含sql中默认的占位转义字符，如果已经包含了一些系统中的如同express等的转义可能，
        /// 这样也不会有什么副作用，只是因为重复转义而已，不会影响最终的结果。
        /// 比如使用EndWith，如果使用了默认转义，这里的意义不大，如果不用默认转义只能在这里进行处理转义。
        /// 统一使用默认的转义方式
        /// </summary>
        /// <param name="input"></param>
        /// <param name="builder"></param>
        internal static void PrepareLikePattern(string input, StringBuilder builder)
        {
            // Each %, _ or backslash gets a backslash in front, and every other character is
            // copied unchanged; for example 50%_a\ becomes 50\%\_a\\. Input that is already
            // escaped is simply escaped again.
            int length = input.Length;
            for (int i = 0; i < length; i++)
            {
                char c = input[i];
                switch (c)
                {
                    case '%':
                    case '_':
                    case EscapeChar:
                        builder.Append(EscapeChar);
                        break;
                }
                builder.Append(c);
            }
        }

        //根据数据库而进行转义
        internal static String PrepareLikePatternWithDatabase(string input, string databaseName)
        {
            // The provider for databaseName supplies the database type that TranslatorFactory uses
            // to adapt the pattern.
            IGTPDbProvider provider = VALRELIODbProviderFactory.GetDbProvider(databaseName);
            return TranslatorFactory.PrepareLikePattern(input, Condition.EscapeChar, provider.DatabaseType);
        }

        #region Custom Condition create method, avoid NHibernate bad performance
        /// <summary>
        /// 构建仅使用“=”操作符的条件表达式，避免使用Projection解析关联属性的聚合根
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        /// <param name="cultureKey">语言版本属性名或本地资源名</param>
        /// <returns></returns>
        public static Condition Equal(String propertyName, object value, string cultureKey = null)
        {
            // Builds the projection from the property name and culture key, not from a raw
            // expression as EqualExpression does.
            return new SimpleCondition { Projection = Projection.New(propertyName, cultureKey), Value = value, Op = " = " };
        }

        internal static Condition Contains(String propertyName, object value, string cultureKey = null)
        {
            // Defaults to ContainType.All, so every part of the value must match.
            return Contains(propertyName, value, ContainType.All, cultureKey);
        }

        /// <summary>
        /// 包含模式的查询，支持 Any|All，
        /// 支持 string 类型的 VALRELIOStringArray，VALRELIOStringList 系统特有对象，由于包括 Like 的拼接，会自动用“,”来做字符串连接（默认情况下系统对集合的处理方法是用“|”分割字符串集合）
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        /// <param name="containType"></param>
        /// <param name="cultureKey">语言版本属性名或本地资源名</param>
        /// <returns></returns>
        internal static Condition Contains(String propertyName, object value, ContainType containType,
                                           string cultureKey = null)
        {
            // Splits the value into parts, turns each part into its own like condition, and
            // combines them in a conjunction for All or a disjunction for Any. For example, a
            // StringList of a and b with All gives prop like '%,a,%' and prop like '%,b,%'. A
            // value of any other type adds no parts and returns an empty junction.
            List<object> childValues = new List<object>();
            //分解枚举和列表类型的值
            if (value is StringList)
            {
                childValues.AddRange(((StringList)value).List); //因为 StringList 已经解析过字符串，所以这里用 .List ，避免二次解析错误
            }
            else if (value is IGTPEnumList)
            {
                childValues.AddRange(((IGTPEnumList)value).Values);
            }
            else if (value is VALRELIOEnum)
            {
                var valrelioEnum = value as VALRELIOEnum;
                // A composite enum is split into its member values, and each value becomes its own
                // part.
                if (valrelioEnum.IsComposite) //分解组合枚举
                {
                    var valrelioEnums = valrelioEnum.ToArray();
                    childValues.AddRange(valrelioEnums.Select(valrelioEnum2 => valrelioEnum2.Value));
                }
                else
                {
                    // A single, non-composite enum returns one condition directly, with no
                    // junction around it.
                    return Contains(Projection.New(propertyName, cultureKey), valrelioEnum.Value);
                }
            }
            else if (value is DataDict)
            {
                childValues.Add(value);
            }
            else if (value is DataDictList)
            {
                //分解数据字典列表
                childValues.AddRange((value as DataDictList).ToArray());
            }
            else if (value is string)
            {
                childValues.Add(value);
            }

            Junction junction = null;
            switch (containType)
            {
                case ContainType.All:
                    junction = Conjunction();
                    break;
                case ContainType.Any:
                    junction = Disjunction();
                    break;
            }
            // The branch follows the original value's type: data dictionary parts go to the
            // dictionary path, and every other part is cast to string.
            if (value is DataDict || value is DataDictList) //包含数据字典
            {
                foreach (DataDict child in childValues)
                {
                    junction.Add(Contains(Projection.New(propertyName, cultureKey), child));
                }
            }
            else
            {
                foreach (string child in childValues)
                {
                    junction.Add(Contains(Projection.New(propertyName, cultureKey), child));
                }
            }
            return junction;
        }

        /// <summary>
        /// 枚举或数据字典为空、或为空字符串时，不会构建查询该属性的条件
        /// </summary>
        /// <param name="projection"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static Condition Contains(Projection projection, object value)
        {
            //查找数据字典
            if (value is IDataDictInternal)
            {
                //数据字典，value会被 .ToString() 转换成字符串，也就是屏蔽了传入的数据字典
                return new SimpleCondition { Projection = projection, Op = " like ", Value = value };
            }
            else
            {
                // A string part becomes the literal '%,value,%' with single quotes doubled, so it
                // matches only where the column text holds the value with a comma right before and
                // after it; null becomes '%,,%'. The value is not LIKE-escaped, so any % or _ in
                // it is taken as a wildcard. A data dictionary part instead becomes a
                // SimpleCondition that carries the dictionary itself as its value.
                return new ProjectionCondition { Left = projection, Right = Projection.NewExpression(string.Format("'%{0}{1}{0}%'", ",", ((string)value ?? string.Empty).Replace("'", "''"))), Op = " like " };
            }
        }

        /// <summary>
        /// 构建仅使用“>”操作符的条件表达式，避免使用Projection解析关联属性的聚合根
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        /// <param name="cultureKey">语言版本属性名或本地资源名</param>
        /// <returns></returns>
        public static Condition GreatThan(String propertyName, object value, string cultureKey = null)
        {
            return new SimpleCondition { Projection = Projection.New(propertyName, cultureKey), Value = value, Op = " > " };
        }

        /// <summary>
        /// 构建仅使用“>=”操作符的条件表达式，避免使用Projection解析关联属性的聚合根
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        /// <param name="cultureKey">语言版本属性名或本地资源名</param>
        /// <returns></returns>
        public static Condition GreatEqual(String propertyName, object value, string cultureKey = null)
        {
            return new SimpleCondition { Projection = Projection.New(propertyName, cultureKey), Value = value, Op = " >= " };
        }

        /// <summary>
        /// 构建仅使用“<=”操作符的条件表达式，避免使用Projection解析关联属性的聚合根
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        /// <param name="cultureKey">语言版本属性名或本地资源名</param>
        /// <returns></returns>
        public static Condition LessEqual(String propertyName, object value, string cultureKey = null)
        {
            return new SimpleCondition { Projection = Projection.New(propertyName, cultureKey), Value = value, Op = " <= " };
        }

        /// <summary>
        /// 构建仅使用“<”操作符的条件表达式，避免使用Projection解析关联属性的聚合根
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        /// <param name="cultureKey">语言版本属性名或本地资源名</param>
        /// <returns></returns>
        public static Condition LessThan(String propertyName, object value, string cultureKey = null)
        {
            return new SimpleCondition { Projection = Projection.New(propertyName, cultureKey), Value = value, Op = " < " };
        }

        /// <summary>
        /// 构建仅使用“not null”操作符的条件表达式，避免使用Projection解析关联属性的聚合根
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="cultureKey">语言版本属性名或本地资源名</param>
        /// <returns></returns>
        public static Condition IsNotNull(String propertyName, string cultureKey = null)
        {
            return new NotNullCondition { Projection = Projection.New(propertyName, cultureKey) };
        }

        /// <summary>
        /// 构建仅使用“Like”操作符的条件表达式，避免使用Projection解析关联属性的聚合根
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        /// <param name="cultureKey">语言版本属性名或本地资源名</param>
        /// <param name="escape">是否进行转义,默认false</param>
        /// <returns></returns>
        public static Condition Like(String propertyName, object value, string cultureKey = null, bool escape = false)
        {
            // Same as LikeExpression but built from a property name; the value is stored as given,
            // with no wildcards added.
            return new SimpleCondition { Projection = Projection.New(propertyName, cultureKey), Value = value, Op = " like ", Escape = escape };
        }

        /// <summary>
        /// 构建一个仅使用“IN”操作符的条件表达式，避免使用Projection解析关联属性的聚合根
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="values"></param>
        /// <param name="cultureKey">语言版本属性名或本地资源名</param>
        /// <returns></returns>
        public static Condition In(String propertyName, System.Collections.IEnumerable values, string cultureKey = null)
        {
            // The values sequence is stored as given and is not enumerated here.
            return new InCondition { Projection = Projection.New(propertyName, cultureKey), Values = values };
        }

        /// <summary>
        /// 构建一个仅使用“Between”操作符的条件表达式，避免使用Projection解析关联属性的聚合根
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="lower"></param>
        /// <param name="higher"></param>
        /// <param name="cultureKey">语言版本属性名或本地资源名</param>
        /// <returns></returns>
        public static Condition Between(String propertyName, object lower, object higher, string cultureKey = null)
        {
            return new BetweenCondition { Projection = Projection.New(propertyName, cultureKey), Lower = lower, Higher = higher };
        }

        /// <summary>
        /// 构建一个仅使用“Is Null”操作符的条件表达式，避免使用Projection解析关联属性的聚合根
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="cultureKey">语言版本属性名或本地资源名</param>
        /// <returns></returns>
        public static Condition IsNull(String propertyName, string cultureKey = null)
        {
            return new NullCondition { Projection = Projection.New(propertyName, cultureKey) };
        }

        /// <summary>
        /// 构建一个可以直接生成SQL的条件表达式，
        /// <para>rawExpression不要使用任何关联属性(eg.company.username)，应该使用表列名(username)，</para>
        /// 因为和数据库类型、位置无关(仅支持单表条件)，引擎会自动替换实体属性名为数据库字段名。
        /// </summary>
        /// <param name="rawExpression"></param>
        /// <param name="needCheckingInjection"></param>
        /// <returns></returns>
        public static Condition Raw(string rawExpression, bool needCheckingInjection)
        {
            // The expression and the injection-check flag are both passed on to
            // RawExpressionCondition unchanged.
            return new RawExpressionCondition(rawExpression, needCheckingInjection);
        }

        /// <summary>
        /// 构建一个可以直接生成SQL的条件表达式，
        /// <para>rawExpression不要使用任何关联属性(eg.company.username)，应该使用表列名(username)，</para>
        /// 因为和数据库类型、位置无关(仅支持单表条件)，引擎会自动替换实体属性名为数据库字段名。
        /// </summary>
        /// <param name="rawExpression"></param>
        /// <param name="parameters"></param>
        /// <param name="needCheckingInjection"></param>
        /// <returns></returns>
        public static Condition Raw(string rawExpression, IDictionary<string, object> parameters, bool needCheckingInjection)
        {
            // Same as the other Raw overload, with a dictionary of named parameters passed along
            // with the expression.
            return new RawExpressionCondition(rawExpression, parameters, needCheckingInjection);
        }
        #endregion
    }
}
