/*
 * Builds entity queries with QueryFactory on the test metadata and checks the HQL they render, the
 * arguments they collect and the errors they raise as VALRELIODasException codes. Hql hands each
 * query to a session of a session factory that is built lazily, once, from
 * EntityMappingTests.MappedConfiguration, so every expected string has also been parsed by
 * NHibernate against the generated mappings, with matching named parameters. The later tests cover
 * the helper types: projection lookups, projection lists and the indented string writers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NHibernate;
using VALRELIO.Runtime.EntityService.Common;
using VALRELIO.Runtime.EntityService.Conditions;
using VALRELIO.Runtime.EntityService.Projections;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.EntityService.Utils;
using Xunit;

namespace VALRELIO.Backend.Tests
{
    /// <summary>
    /// Entity queries built on the tests' metadata: their HQL, checked by NHibernate against the generated mappings, and arguments.
    /// </summary>
    public class EntityQueryTests
    {
        /// <summary>
        /// Built on first use and then shared by every test in the class, so the mappings are bound
        /// once per run.
        /// </summary>
        static readonly Lazy<ISessionFactory> _factory = new Lazy<ISessionFactory>(() => EntityMappingTests.MappedConfiguration().BuildSessionFactory());

        static IEntityQuery Query(string entityName)
        {
            // QueryFactory.Create returns a more general type, which is cast here; the tests rely
            // on two queries of one entity getting the same Alias.
            return (IEntityQuery)QueryFactory.Create(entityName);
        }

        /// <summary>
        /// The query's HQL with its white space collapsed, after NHibernate has parsed it and found the same parameters.
        /// </summary>
        static string Hql(IEntityQuery query, ArgumentCollection args)
        {
            string hql = query.ToHQLString(args);
            using (ISession session = _factory.Value.OpenSession())
            {
                NHibernate.IQuery parsed = session.CreateQuery(hql);
                // The parameter names sorted on both sides must be equal: each argument must
                // appear as a named parameter in the HQL, and NHibernate must find no parameter
                // that has no argument.
                Assert.Equal(args.Select(a => a.ParameterName).OrderBy(n => n), parsed.NamedParameters.OrderBy(n => n));
            }
            // White space is collapsed to single spaces so the expected strings do not depend on
            // the line breaks or indentation the query writer emits.
            return Regex.Replace(hql, @"\s+", " ").Trim();
        }

        [Fact]
        public void QueryWithJoinConditionsSortsAndProjectionsBecomesHql()
        {
            IEntityQuery query = Query("ET.Order");
            string a = query.Alias;
            // Joins Customer under the alias c, which later conditions and sorts use as an
            // expression prefix.
            query.AddJoin("Customer", JoinType.LeftJoin, a, "c");
            query.AddCondition(Condition.Equal("Code", "A-1") & (Condition.GreatThan("Amount", 10m) | !Condition.IsNull("Memo")));
            query.AddCondition(Condition.Like("Title", "%单%", "zh_CN", true));
            // Junction is the query's top-level conjunction, so these two conditions join the
            // others with and, without parentheses of their own.
            query.Junction.Add(Condition.In("Id", new[] { 1, 2 })).Add(Condition.Between("Amount", 1m, 9m));
            query.AddCondition(Condition.EqualExpression("c.Name", "Acme"));
            query.AddSort(Sort.Desc("Amount"));
            query.AddSort(Sort.AscExpression("c.Name"));
            query.Projection = Projection.List().Add(Projection.NewSelectProjection("Code")).Add(Projection.NewSelectProjection("Customer.Name"));
            ArgumentCollection args = query.CreateArguments();

            // Parameters are numbered P0, P1 and so on in the order their values are met. The In
            // over two values takes two (P3, P4) and Between takes two (P5, P6). The composite
            // first condition gets its own parentheses, the culture turns Title into Title.zh_CN,
            // and the nested projection path Customer.Name gets the alias Customer_Name.
            Assert.Equal("select " + a + ".Code as Code, " + a + ".Customer.Name as Customer_Name from ET.Order as " + a
                + " left join " + a + ".Customer as c where ((" + a + ".Code = :P0 and (" + a + ".Amount > :P1 or not (" + a + ".Memo is null)))"
                + " and " + a + ".Title.zh_CN like :P2 escape '\\' and " + a + ".Id in (:P3,:P4) and " + a + ".Amount between :P5 and :P6"
                + " and c.Name = :P7) order by " + a + ".Amount desc,c.Name asc", Hql(query, args));
            // Argument values come in parameter order, each In element as a separate argument.
            Assert.Equal(new object[] { "A-1", 10m, "%单%", 1, 2, 1m, 9m, "Acme" }, args.Select(arg => arg.Value));
            // ToDictionary keys each value by its parameter name without the colon.
            Assert.Equal("A-1", args.ToDictionary()["P0"]);
        }

        [Fact]
        public void EachConditionKindRendersItsHqlAndArguments()
        {
            IEntityQuery query = Query("ET.OrderLine");
            string a = query.Alias;
            var cases = new List<Tuple<Condition, string, object[]>>
            {
                Tuple.Create((Condition)Condition.Conjunction(), "1=1", new object[0]),
                Tuple.Create((Condition)Condition.Disjunction(), "1=0", new object[0]),
                Tuple.Create(Condition.AlwaysFalse(), "1 = 0", new object[0]),
                Tuple.Create((Condition)Condition.Disjunction().Add(Condition.LessThan("Quantity", 3)).Add(Condition.GreatEqual("Quantity", 9)),
                    "(" + a + ".Quantity < :P0 or " + a + ".Quantity >= :P1)", new object[] { 3, 9 }),
                Tuple.Create(Condition.Or(Condition.LessEqual("Quantity", 1), Condition.Not(Condition.IsNotNull("Product"))),
                    "(" + a + ".Quantity <= :P0 or not (" + a + ".Product is not null))", new object[] { 1 }),
                Tuple.Create(Condition.AllEqual(new Dictionary<string, object> { { a + ".Product", "pen" } }), "(" + a + ".Product = :P0)", new object[] { "pen" }),
                Tuple.Create(Condition.LikeExpression(a + ".Product", Condition.PrepareLikePattern("50%_off", "default") + "%", true),
                    a + ".Product like :P0 escape '\\'", new object[] { "50\\%\\_off%" }),
                Tuple.Create(Condition.Raw("F_PRODUCT = :p and Quantity > 5 and upper(guid) like 'Q%'", new Dictionary<string, object> { { "p", "pen" } }, true),
                    a + ".Product = :P0 and " + a + ".Quantity > 5 and upper(" + a + ".guid) like 'Q%'", new object[] { "pen" }),
                Tuple.Create(Condition.In("Quantity", new int[0]), "1=0", new object[0])
            };
            foreach (var c in cases)
            {
                IEntityQuery q = Query("ET.OrderLine");
                q.AddCondition(c.Item1);
                ArgumentCollection args = q.CreateArguments();
                Assert.EndsWith(" where (" + c.Item2 + ")", Hql(q, args));
                Assert.Equal(c.Item3, args.Select(arg => arg.Value));
            }
        }

        [Fact]
        public void ContainsOfAPlainStringTestsTheCultureOfTheProperty()
        {
            IEntityQuery query = Query("ET.Order");
            query.AddCondition(Condition.Contains("Title", "a", "en_US"));

            // Contains on a plain string writes its value into the HQL as the literal '%,a,%' and
            // collects no argument; Hql would fail if a parameter were left over.
            Assert.EndsWith(" where ((" + query.Alias + ".Title.en_US like '%,a,%'))", Hql(query, query.CreateArguments()));
        }

        [Fact]
        public void ACloneTakesItsConditionsAloneAndExpressionSortsKeepTheirCalls()
        {
            IEntityQuery query = Query("ET.OrderLine");
            string a = query.Alias;
            query.AddCondition(Condition.Equal("Product", "pen"));
            // The clone copies the conditions present at this point; the condition added to it
            // afterwards does not reach the original query.
            IEntityQuery clone = query.Clone();
            clone.AddCondition(Condition.GreatThan("Quantity", 2));

            Assert.EndsWith(" where (" + a + ".Product = :P0)", Hql(query, query.CreateArguments()));
            Assert.EndsWith(" where ((" + a + ".Product = :P0) and " + a + ".Quantity > :P1)", Hql(clone, clone.CreateArguments()));
            // An expression sort keeps its text as written, function call included, and only
            // appends the direction; no entity is needed, so null is passed.
            Assert.Equal("coalesce(F_A, F_B) desc", Sort.DescExpression("coalesce(F_A, F_B)").ToGSQLString(null));
        }

        [Fact]
        public void LookupsFindTheRootPathAndClearOnlyAPathThatExists()
        {
            ProjectionLookup lookup = new ProjectionLookup();
            lookup.AddProjection(ProjectionMode.Include, "", "Code");
            lookup.AddProjection(ProjectionMode.Include, "Lines", "Product");
            // Neither path was added, so both clears leave the lookup unchanged, and the nested
            // "Lines.Head" does not touch "Lines".
            lookup.Clear("Customer");
            lookup.Clear("Lines.Head");

            // The empty string is the root path and is a key like any other.
            Assert.True(lookup.ContainsKey(""));
            Assert.Single(lookup[""].Values);
            Assert.Single(lookup["Lines"].Values);
        }

        [Fact]
        public void RawConditionTranslatesToColumnsForGSqlAndRejectsInjectionAndMissingParameters()
        {
            Condition raw = Condition.Raw("Product = :p or Quantity > 1", new Dictionary<string, object> { { "p", "it's" } }, true);
            // For GSQL, property names become column names and the parameter value is written
            // inline as an SQL literal with its quote doubled.
            Assert.Equal("F_PRODUCT = 'it''s' or F_QUANTITY > 1", raw.ToGSQLString(Query("ET.OrderLine").Entity));

            // The semicolon is refused when the raw condition is created, before it joins any
            // query.
            VALRELIODasException injected = Assert.Throws<VALRELIODasException>(() => Condition.Raw("1=1; drop table T_ET_LINE", true));
            Assert.Equal(DasErrorCode.RAW_EXPRESSION_NOT_ALLOW_INVALID_CHARS, injected.ErrorCode);
            IEntityQuery query = Query("ET.OrderLine");
            // A parameter named without a value is accepted here and only found when the HQL is
            // written.
            query.AddCondition(Condition.Raw("Product = :missing", false));
            VALRELIODasException missing = Assert.Throws<VALRELIODasException>(() => query.ToHQLString(query.CreateArguments()));
            Assert.Equal(DasErrorCode.RAW_EXPRESSION_PARAMETER_ERROR, missing.ErrorCode);
        }

        [Fact]
        public void JoinOnUnknownPropertyOrReferenceIsRefused()
        {
            IEntityQuery query = Query("ET.Order");

            // Code is a plain property, not a reference, so it cannot be joined.
            VALRELIODasException property = Assert.Throws<VALRELIODasException>(() => query.AddJoin("Code", JoinType.InnerJoin, query.Alias));
            // The alias "nobody" matches no entity in the query, so the join has nowhere to
            // attach.
            VALRELIODasException reference = Assert.Throws<VALRELIODasException>(() => query.AddJoin("Customer", JoinType.InnerJoin, "nobody"));
            Assert.Equal(DasErrorCode.CANNOT_FIND_PROPERTY_PROPERTY_IN_ENTITY, property.ErrorCode);
            Assert.Equal(DasErrorCode.CANNOT_FIND_REFERENCE_ENTITY_IN_ENTITY_QUERY, reference.ErrorCode);
        }

        [Fact]
        public void ProjectionListFindsItsPropertyAmongExpressionsAndNestedLists()
        {
            // Contains searches nested lists as well and skips expression projections; here Code
            // is found after count(*) and an empty nested list.
            ProjectionList list = Projection.List().Add(Projection.NewExpression("count(*)")).Add(Projection.List()).Add(Projection.NewSelectProjection("Code"));

            Assert.True(list.Contains("Code"));
            Assert.False(list.Contains("Amount"));
        }

        [Fact]
        public void StringWritersAppendTheRangeFromStartToEnd()
        {
            // Append copies characters from start up to but not including end: "order by " is 9
            // characters, so 9 to 15 is the 6 characters of F_CODE.
            IIndentedStringWriter indented = new IndentedStringWriterImpl().Append("order by F_CODE, F_ID", 9, 15);
            // "where " is 6 characters, so 6 to 9 is {0}, which the simple writer keeps as literal
            // text rather than formatting it.
            IIndentedStringWriter simple = new SimpleIndentedStringWriterImpl().Append("where {0} = 1", 6, 9);

            Assert.Equal("F_CODE", indented.ToString());
            Assert.Equal("{0}", simple.ToString());
        }
    }
}
