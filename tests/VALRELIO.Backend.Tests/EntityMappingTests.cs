/*
 * Builds an NHibernate Configuration from the test metadata through MetaBinder and checks the
 * class mappings it produces: table and column names, per-culture and key columns, lazy
 * properties, bags, one-to-one and foreign keys, and single-table subclassing. MappedConfiguration
 * is shared, because EntityQueryTests builds its session factory from it, so a setting changed
 * here also changes how those tests parse HQL.
 */
using System.Linq;
using NHibernate.Cfg;
using NHibernate.Mapping;
using VALRELIO.Runtime.EntityService;
using Xunit;

namespace VALRELIO.Backend.Tests
{
    /// <summary>
    /// The NHibernate mappings generated from the tests' metadata (metadata/entity-tests.xml).
    /// </summary>
    public class EntityMappingTests
    {
        internal static Configuration MappedConfiguration()
        {
            // The metadata is loaded before any property is set, and BindEntities runs last, once
            // dialect, driver and proxy factory are in place.
            MetaBinder.LoadHbm();
            Configuration config = new Configuration();
            config.SetProperty(Environment.Dialect, typeof(NHibernate.Dialect.PostgreSQL83Dialect).AssemblyQualifiedName);
            config.SetProperty(Environment.ConnectionDriver, typeof(NHibernate.Driver.NpgsqlDriver).AssemblyQualifiedName);
            // With keywords set to none, NHibernate does not open a connection to read the
            // database's reserved words, so these mappings can be built without a reachable
            // database.
            config.SetProperty(Environment.Hbm2ddlKeyWords, "none");
            // Proxy factory from the runtime's own ByteCode namespace; a session factory built
            // from this configuration (EntityQueryTests) needs one to create lazy proxies.
            config.SetProperty(Environment.ProxyFactoryFactoryClass, typeof(VALRELIO.Runtime.EntityService.NHibernate.ByteCode.ProxyFactoryFactory).AssemblyQualifiedName);
            MetaBinder.BindEntities(config);
            return config;
        }

        /// <summary>
        /// Column names of one property in mapping order, so a multi-column property yields
        /// several, e.g. Title yields one name per culture.
        /// </summary>
        static string[] Columns(PersistentClass mapping, string property)
        {
            return mapping.GetProperty(property).ColumnIterator.Select(c => c.Text).ToArray();
        }

        [Fact]
        public void MetadataTranslatesIntoMappingsThatNHibernateBuilds()
        {
            Configuration config = MappedConfiguration();
            // BuildMappings runs NHibernate's second passes, which fill in collection keys and
            // association targets that the asserts below read.
            config.BuildMappings();

            PersistentClass order = config.GetClassMapping("ET.Order");
            Assert.Equal("T_ET_ORDER", order.Table.Name);
            Assert.Equal("F_ID", order.Key.ColumnIterator.Single().Text);
            Assert.Equal(new[] { "F_CREATOR" }, Columns(order, "Creator"));
            // A multilingual property maps to one column per culture, with the culture appended to
            // the base name, in the order zh_CN then en_US.
            Assert.Equal(new[] { "F_TITLE_zh_CN", "F_TITLE_en_US" }, Columns(order, "Title"));
            // Category maps to a value column and a key column with a "_K" suffix;
            // EntitySessionTests reads the DataDict key "S" back from f_category_k.
            Assert.Equal(new[] { "F_CATEGORY", "F_CATEGORY_K" }, Columns(order, "Category"));
            Assert.True(order.GetProperty("Memo").IsLazy);
            // The lowercase property name guid is kept as it is, and this property is lazy like
            // Memo.
            Assert.True(order.GetProperty("guid").IsLazy);
            Assert.Equal("String", order.GetProperty("Code").Type.Name);
            Assert.Equal(18, order.GetProperty("Amount").ColumnIterator.OfType<Column>().Single().Precision);
            Assert.IsType<NHibernate.Mapping.Bag>(order.GetProperty("Lines").Value);
            Assert.Equal("F_ORDER_ID", ((Collection)order.GetProperty("Lines").Value).Key.ColumnIterator.Single().Text);
            Assert.IsType<OneToOne>(order.GetProperty("Ext").Value);
            Assert.Equal(new[] { "F_CUSTOMER_ID" }, Columns(order, "Customer"));

            PersistentClass line = config.GetClassMapping("ET.OrderLine");
            Assert.Equal("ET.Order", ((ManyToOne)line.GetProperty("Head").Value).ReferencedEntityName);
            PersistentClass ext = config.GetClassMapping("ET.OrderExt");
            // OrderExt takes its identifier from its Order through the foreign generator, which is
            // why EntitySessionTests finds the ext row under the order's id.
            Assert.Equal("foreign", ((SimpleValue)ext.Identifier).IdentifierGeneratorStrategy);
            Assert.True(((OneToOne)ext.GetProperty("Order").Value).IsConstrained);

            PersistentClass person = config.GetClassMapping("ET.Person");
            Assert.IsType<SingleTableSubclass>(person);
            Assert.Equal("ET.Party", person.Superclass.EntityName);
            // The discriminator column sits on the root class Party, which Person shares a table
            // with.
            Assert.Equal("F_ENTITY_TYPE", config.GetClassMapping("ET.Party").Discriminator.ColumnIterator.Single().Text);
            // BaseDoc gets no class mapping, so GetClassMapping returns null for it.
            Assert.Null(config.GetClassMapping("ET.BaseDoc"));
        }
    }
}
