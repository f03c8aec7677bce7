/*
 * Runs the entity service against PostgreSQL on the tests' own metadata. The class fixture starts
 * the service through its listener and creates the T_ET_* tables once, then each test writes
 * through IEntitySession and checks the rows with raw SQL through TestDb.Sql. The helpers open a
 * session per call inside using, so each insert is finished before the test reads the tables. The
 * tables are not emptied between tests, so each test uses codes and ids of its own (ET-INS,
 * ET-C-UPD and so on) and filters on them. Errors surface as VALRELIODasException with string
 * error codes.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Core.Databases;
using VALRELIO.Runtime.DataObject;
using VALRELIO.Runtime.DataObject.Entity;
using VALRELIO.Runtime.DataObject.Enums;
using VALRELIO.Runtime.DataService;
using VALRELIO.Runtime.EntityService;
using VALRELIO.Runtime.EntityService.Common;
using VALRELIO.Runtime.EntityService.Conditions;
using VALRELIO.Runtime.EntityService.Entity;
using VALRELIO.Runtime.EntityService.Query;
using VALRELIO.Runtime.EntityService.Tools;
using Xunit;

namespace VALRELIO.Backend.Tests
{
    /// <summary>
    /// Starts the entity service as the program does and creates the schema of the tests' metadata (tables T_ET_*).
    /// </summary>
    public class EntitySessionFixture
    {
        /// <summary>
        /// xUnit creates this once for the test class before the first test and shares it among all
        /// of them.
        /// </summary>
        public EntitySessionFixture()
        {
            // The listener's OnStart builds the session factories, which CreateSchema and every
            // Session call below rely on.
            new EntityServiceListener().OnStart(new RuntimeEventArgs());
            SchemaManager.CreateSchema("default");
        }
    }

    /// <summary>
    /// Entity sessions on PostgreSQL, on the tests' own metadata and tables (T_ET_*, nobody else's).
    /// </summary>
    public class EntitySessionTests : IClassFixture<EntitySessionFixture>
    {
        static IEntitySession Session()
        {
            // The tests ask for the "default" factory with true; with false and an unknown name
            // the result is null (see the last test).
            return EntitySessionFactory.GetSessionFactory("default", true).GetSession();
        }

        /// <summary>
        /// Builds an unsaved order with one line per product, each with quantity 1; nothing touches
        /// the database until a session inserts it.
        /// </summary>
        static IEntity NewOrder(string code, params string[] products)
        {
            IEntity order = EntityFactory.CreateEntity("ET.Order");
            order["Code"] = code;
            order["Amount"] = 12.5m;
            foreach (string product in products)
            {
                IEntity line = EntityFactory.CreateEntity("ET.OrderLine");
                line["Product"] = product;
                line["Quantity"] = 1;
                order.GetList("Lines").Add(line);
            }
            return order;
        }

        /// <summary>
        /// Inserts a customer with an assigned string key in its own session, so the row exists
        /// before an order refers to it.
        /// </summary>
        static IEntity Customer(string id)
        {
            IEntity customer = EntityFactory.CreateEntity("ET.Customer");
            customer["Id"] = id;
            customer["Name"] = "Acme";
            using (IEntitySession session = Session())
            {
                session.Insert(customer);
            }
            return customer;
        }

        /// <summary>
        /// Returns the same instance, whose generated keys the insert has filled in, so tests can
        /// chain on it.
        /// </summary>
        static IEntity Inserted(IEntity entity)
        {
            using (IEntitySession session = Session())
            {
                session.Insert(entity);
            }
            return entity;
        }

        /// <summary>
        /// Table names are quoted because they were created in upper case, and unquoted column
        /// names fold to lower case. The id goes in as a quoted literal, which PostgreSQL also
        /// accepts for the integer keys. A missing row and a null column both come back as null.
        /// </summary>
        static object Column(string column, string table, object id)
        {
            return TestDb.Sql("select " + column + " from \"" + table + "\" where f_id = '" + id + "'");
        }

        [Fact]
        public void SchemaManagerDropsCreatesAndUpdatesTheTablesOfTheMetadata()
        {
            // The tests of one class run one at a time in xUnit, so the other tests never see the
            // schema while it is dropped; the test ends with the tables back in place.
            SchemaManager.DropSchema("default");
            Assert.Null(TestDb.Sql("select to_regclass('\"T_ET_ORDER\"')::text"));

            SchemaManager.CreateSchema("default");
            // Removes one column by hand so UpdateSchema has something to add back.
            TestDb.Sql("alter table \"T_ET_EXT\" drop column f_note");
            SchemaManager.UpdateSchema("default");

            Assert.Equal("\"T_ET_ORDER\"", TestDb.Sql("select to_regclass('\"T_ET_ORDER\"')::text"));
            Assert.Equal(1L, TestDb.Sql("select count(*) from information_schema.columns where table_name = 'T_ET_EXT' and column_name = 'f_note'"));
            // Person's f_age sits in T_ET_PARTY next to the discriminator, because the subclass
            // shares the root table.
            Assert.Equal(2L, TestDb.Sql("select count(*) from information_schema.columns where table_name = 'T_ET_PARTY' and column_name in ('f_age', 'f_entity_type')"));
        }

        [Fact]
        public void InsertSavesTheEntityWithItsComposeChildren()
        {
            IEntity order = NewOrder("ET-INS", "pen", "ink");
            MultilingualString title = new MultilingualString();
            title.SetValue("钢笔", "zh_CN");
            title.SetValue("Pen", "en_US");
            order["Title"] = title;
            order["Status"] = EnumFactory.ValueOf("ET.OrderStatus", "New");
            order["Category"] = new DataDict("S", "Stationery");
            order["Tags"] = new StringList("a|b");
            IEntity ext = EntityFactory.CreateEntity("ET.OrderExt");
            ext["Note"] = "gift";
            order["Ext"] = ext;
            IEntity customer = Customer("ET-C-INS");
            order["Customer"] = customer;
            using (IEntitySession session = Session())
            {
                session.Insert(order);
            }

            // The order's integer key is generated on insert and written back into the entity.
            int id = (int)order["Id"];
            Assert.Equal(2L, TestDb.Sql("select count(*) from \"T_ET_LINE\" where f_order_id = " + id));
            // A line key is a generated string of 32 characters.
            Assert.Equal(32, ((string)((IEntity)order.GetList("Lines")[0])["Id"]).Length);
            // The ext row is found under the order's id, since its key is foreign to the order.
            Assert.Equal("gift", TestDb.Sql("select f_note from \"T_ET_EXT\" where f_id = " + id));
            Assert.Equal("Pen", TestDb.Sql("select f_title_en_us from \"T_ET_ORDER\" where f_id = " + id));
            // f_category_k holds the DataDict's key "S".
            Assert.Equal("S", TestDb.Sql("select f_category_k from \"T_ET_ORDER\" where f_id = " + id));
            Assert.Equal("ET-C-INS", Column("f_customer_id", "T_ET_ORDER", id));
            // Insert leaves the same customer instance on the order instead of replacing it.
            Assert.Same(customer, order["Customer"]);
        }

        [Fact]
        public void UpdateCascadesToComposeChildrenAndUpdatesByKeyAndByCondition()
        {
            IEntity customer = Customer("ET-C-UPD");
            // A second order with its own ext, to show later that updating one order's ext leaves
            // the other's row alone.
            IEntity other = NewOrder("ET-UPD-O");
            other["Ext"] = EntityFactory.CreateEntity("ET.OrderExt");
            ((IEntity)other["Ext"])["Note"] = "o";
            Inserted(other);
            IEntity order = NewOrder("ET-UPD", "pen", "ink");
            IEntity ext = EntityFactory.CreateEntity("ET.OrderExt");
            ext["Note"] = "a";
            order["Ext"] = ext;
            Inserted(order);
            IEntity line = EntityFactory.CreateEntity("ET.OrderLine");
            line["Product"] = "nib";
            using (IEntitySession session = Session())
            {
                // Loads the order again so the changes below are made on a session-loaded graph,
                // not on the inserted instance.
                IEntity loaded = session.SelectOne(order.GetEntityKey());
                IList lines = loaded.GetList("Lines");
                IEntity pen = lines.Cast<IEntity>().Single(l => (string)l["Product"] == "pen");
                lines.Remove(pen);
                lines.Cast<IEntity>().Single()["Quantity"] = 5;
                lines.Add(line);
                ((IEntity)loaded["Ext"])["Note"] = "b";
                loaded["Code"] = "ET-UPD1";
                session.Update(loaded);

                // Removing pen from the compose list deletes its row during Update, before the
                // session ends.
                Assert.Null(Column("f_product", "T_ET_LINE", pen["Id"]));
                // Update by key returns the number of rows changed, here the one order.
                Assert.Equal(1, session.Update(order.GetEntityKey(), new Dictionary<string, object> { { "Code", "ET-UPD2" } }));
                // Update by condition changes every matching line; after the first Update the
                // order has ink and nib, so the count is 2.
                Assert.Equal(2, session.Update("ET.OrderLine", new Dictionary<string, object> { { "Quantity", 9 } }, Condition.Equal("Head", loaded)));
                MultilingualString motto = new MultilingualString();
                motto.SetValue("Always", "en_US");
                // A multilingual value in a by-key update is written to the culture's own column.
                Assert.Equal(1, session.Update(customer.GetEntityKey(), new Dictionary<string, object> { { "Motto", motto } }));
            }

            Assert.Equal("ET-UPD2", Column("f_code", "T_ET_ORDER", order["Id"]));
            Assert.Equal("nib", Column("f_product", "T_ET_LINE", line["Id"]));
            // nib was inserted without a quantity; the value 9 comes from the by-condition update.
            Assert.Equal(9, Column("f_quantity", "T_ET_LINE", line["Id"]));
            Assert.Equal("b", Column("f_note", "T_ET_EXT", order["Id"]));
            Assert.Equal("o", Column("f_note", "T_ET_EXT", other["Id"]));
            Assert.Equal("Always", Column("f_motto_en_us", "T_ET_CUSTOMER", customer["Id"]));
        }

        [Fact]
        public void UpdateCascadesOnlyToTheNamedRelations()
        {
            IEntity order = NewOrder("ET-CAS", "pen");
            order["Ext"] = EntityFactory.CreateEntity("ET.OrderExt");
            ((IEntity)order["Ext"])["Note"] = "a";
            Inserted(order);
            using (IEntitySession session = Session())
            {
                IEntity loaded = session.SelectOne(order.GetEntityKey());
                ((IEntity)loaded.GetList("Lines")[0])["Quantity"] = 7;
                ((IEntity)loaded["Ext"])["Note"] = "b";
                // Only the relation named here cascades, so the line's quantity is written and the
                // ext's change is not.
                session.Update(loaded, "Lines");
            }

            Assert.Equal(7, Column("f_quantity", "T_ET_LINE", ((IEntity)order.GetList("Lines")[0])["Id"]));
            // The ext still holds "a", because the Update named only Lines.
            Assert.Equal("a", Column("f_note", "T_ET_EXT", order["Id"]));
        }

        [Fact]
        public void DeleteCascadesOverComposeChildrenAndReportsForeignKeyViolations()
        {
            IEntity customer = EntityFactory.CreateEntity("ET.Customer");
            customer["Id"] = "ET-C-DEL";
            IEntity contact = EntityFactory.CreateEntity("ET.Contact");
            contact["Name"] = "Bob";
            customer.GetList("Contacts").Add(contact);
            // The customer's compose Contacts are inserted with it.
            Inserted(customer);
            IEntity first = NewOrder("ET-DEL1", "pen");
            IEntity ext = EntityFactory.CreateEntity("ET.OrderExt");
            ext["Note"] = "x";
            first["Ext"] = ext;
            first["Customer"] = customer;
            Inserted(first);
            IEntity second = Inserted(NewOrder("ET-DEL2", "ink", "nib"));
            IEntity third = Inserted(NewOrder("ET-DEL3"));
            using (IEntitySession session = Session())
            {
                // The customer is still referenced by the first order, so deleting it raises the
                // foreign-key exception; the session stays usable, and the later deletes run in
                // it.
                VALRELIODasForeignKeyException violation = Assert.Throws<VALRELIODasForeignKeyException>(() => session.Delete(customer));

                // Delete by key, by condition and by entity each return one row; the order's lines
                // and ext go with it.
                Assert.Equal(1, session.Delete(first.GetEntityKey()));
                Assert.Equal(1, session.Delete("ET.Order", Condition.Equal("Code", "ET-DEL2")));
                Assert.Equal(1, session.Delete(third));
                // With the referencing order gone the customer can be deleted, and its contact
                // goes with it.
                Assert.Equal(1, session.Delete(customer));
                Assert.Equal("DB_FOREIGNKEY_ERROR", violation.ErrorCode);
                // The parameters name the referencing entity, the referenced entity and the
                // property that holds the reference.
                Assert.Equal(new object[] { "ET.Order", "ET.Customer", "Customer" }, violation.Parameters);
            }

            Assert.Equal(0L, TestDb.Sql("select count(*) from \"T_ET_ORDER\" where f_code like 'ET-DEL%'"));
            Assert.Equal(0L, TestDb.Sql("select count(*) from \"T_ET_LINE\" where f_order_id in (" + first["Id"] + "," + second["Id"] + ")"));
            Assert.Null(Column("f_note", "T_ET_EXT", first["Id"]));
            Assert.Null(Column("f_name", "T_ET_CONTACT", contact["Id"]));
        }

        [Fact]
        public void SelectReadsByKeyAndQueryWithSortsProjectionsPagesAndExpansions()
        {
            IEntity order = NewOrder("ET-SEL", "pen", "ink", "nib");
            order["Memo"] = "long text";
            order["Customer"] = Customer("ET-C-SEL");
            Inserted(order);
            Inserted(NewOrder("ET-SEL2"));
            using (IEntitySession session = Session())
            {
                IEntity byKey = session.SelectOne(order.GetEntityKey());
                IEntityQuery query = (IEntityQuery)QueryFactory.Create("ET.Order");
                query.AddCondition(Condition.Equal("Code", "ET-SEL"));
                SortLookup sorts = new SortLookup();
                // Sorts the Lines of the result by Product; with false the order is descending,
                // pen, nib, ink.
                sorts.AddSort("Lines", "Product", false);
                ProjectionLookup projections = new ProjectionLookup();
                // Only Code is loaded on the root and only Product on the lines, so the other
                // properties stay null.
                projections.AddProjection(ProjectionMode.Include, "", "Code");
                projections.AddProjection(ProjectionMode.Include, "Lines", "Product");
                IEntity byQuery = session.SelectOne(query, sorts, projections);
                IEntityQuery all = (IEntityQuery)QueryFactory.Create("ET.Order");
                all.AddCondition(Condition.Like("Code", "ET-SEL%"));
                all.AddSort(Sort.Asc("Code"));
                // With the rows sorted by Code, ET-SEL then ET-SEL2, the arguments 1 and 1 give
                // the single row ET-SEL2.
                IList<IEntity> page = session.SelectList<IEntity>(all, 1, 1);
                IEntity expanded = session.SelectList<IEntity>(all)[0];
                IEntityQuery customers = (IEntityQuery)QueryFactory.Create("ET.Customer");
                customers.AddCondition(Condition.Equal("Id", "ET-C-SEL"));
                ProjectionLookup names = new ProjectionLookup();
                names.AddProjection(ProjectionMode.Include, "", "Name");
                // The projection names only Name, yet the key Id is still filled in.
                IEntity named = session.SelectList<IEntity>(customers, names).Single();
                // The full select leaves the lines and the lazy Memo unloaded until these calls
                // load them into the entity.
                session.ExpandRelations(expanded, "Lines");
                session.ExpandLobProperties(expanded, "Memo");

                Assert.Equal(3, byKey.GetList("Lines").Count);
                Assert.Equal("Acme", ((IEntity)byKey["Customer"])["Name"]);
                Assert.Equal(new[] { "pen", "nib", "ink" }, byQuery.GetList("Lines").Cast<IEntity>().Select(l => (string)l["Product"]));
                Assert.Null(byQuery["Amount"]);
                Assert.Null(((IEntity)byQuery.GetList("Lines")[0])["Quantity"]);
                Assert.Equal("ET-SEL2", page.Single()["Code"]);
                Assert.Equal(3, expanded.GetList("Lines").Count);
                Assert.Equal("long text", expanded["Memo"]);
                Assert.Equal("ET-C-SEL", named["Id"]);
            }
        }

        [Fact]
        public void UpdateByKeyClearsAMultilingualPropertySetToNull()
        {
            IEntity customer = Customer("ET-C-NUL");
            MultilingualString motto = new MultilingualString();
            motto.SetValue("Hi", "en_US");
            using (IEntitySession session = Session())
            {
                session.Update(customer.GetEntityKey(), new Dictionary<string, object> { { "Motto", motto } });
                // Setting a multilingual property to null by key clears its culture columns and
                // still counts as one changed row.
                Assert.Equal(1, session.Update(customer.GetEntityKey(), new Dictionary<string, object> { { "Motto", null } }));
            }

            Assert.Null(Column("f_motto_en_us", "T_ET_CUSTOMER", customer["Id"]));
        }

        [Fact]
        public void ALaterTransactionOnTheThreadGetsAFreshConnection()
        {
            // Two sessions run one after the other on the same thread. Both rows must be present,
            // so the second transaction must not run on the connection the first one finished
            // with.
            Inserted(NewOrder("ET-TX1"));
            Inserted(NewOrder("ET-TX2"));

            Assert.Equal(2L, TestDb.Sql("select count(*) from \"T_ET_ORDER\" where f_code in ('ET-TX1', 'ET-TX2')"));
        }

        [Fact]
        public void CountAndExistByQueryConditionAndKey()
        {
            IEntity order = Inserted(NewOrder("ET-CNT", "pen", "ink"));
            using (IEntitySession session = Session())
            {
                IEntityQuery lines = (IEntityQuery)QueryFactory.Create("ET.OrderLine");
                lines.AddCondition(Condition.Equal("Head", order));
                lines.AddSort(Sort.Asc("Product"));
                IEntityQuery none = (IEntityQuery)QueryFactory.Create("ET.OrderLine");
                none.AddCondition(Condition.Equal("Product", "ET-none"));

                // The sort on lines does not change the count.
                Assert.Equal(2, session.Count(lines));
                Assert.Equal(0, session.Count(none));
                Assert.True(session.Exist(lines));
                Assert.False(session.Exist(none));
                Assert.True(session.Exist("ET.Order", Condition.Equal("Code", "ET-CNT")));
                Assert.True(session.Exist(order.GetEntityKey()));
                // A key with no row gives false rather than an error.
                Assert.False(session.Exist(new EntityKey("ET.Order", -1)));
            }
        }

        [Fact]
        public void NativeQueriesOfSeveralEntityQueriesRunAsOneCommand()
        {
            IEntity order = Inserted(NewOrder("ET-NAT", "pen", "ink"));
            using (IEntitySession session = Session())
            {
                INativeQuery native = (INativeQuery)session;
                IEntityQuery lines = (IEntityQuery)QueryFactory.Create("ET.OrderLine");
                lines.AddCondition(Condition.Equal("Head", order));
                IEntityQuery orders = (IEntityQuery)QueryFactory.Create("ET.Order");
                orders.AddCondition(Condition.Equal("Code", "ET-NAT"));
                List<int> rows = new List<int>();

                // Both entity queries go into one command; the reader returns their result sets in
                // the same order, 2 lines and then 1 order.
                System.Data.IDbCommand[] commands = native.CreateBatcherSqlCommands(new[] { lines, orders });
                native.ExecuteReader(commands.Single(), reader =>
                {
                    do
                    {
                        int count = 0;
                        while (reader.Read())
                        {
                            count++;
                        }
                        rows.Add(count);
                    }
                    while (reader.NextResult());
                });

                Assert.True(native.SupportsMultipleQueries);
                Assert.Equal(new[] { 2, 1 }, rows);
            }
        }

        [Fact]
        public void SaveChangesWritesTheTrackedChangesAndSequencesAdvance()
        {
            IEntity order = Inserted(NewOrder("ET-SAV", "pen"));
            using (IEntitySession session = Session())
            {
                IBaseEntity loaded = (IBaseEntity)session.SelectOne(order.GetEntityKey());
                // A freshly loaded entity has no changes to commit.
                Assert.False(loaded.GetChangeSummary().HasCommittableChanges());
                loaded["Code"] = "ET-SAV1";
                long sequence = session.GetNextSequence("ET.TestSequence");

                // Only the property set since the load is tracked as changed.
                Assert.Equal(new[] { "Code" }, loaded.GetChangeSummary().ChangedProperties);
                // SaveChanges writes the tracked change, returns the row count 1 and clears the
                // change summary.
                Assert.Equal(1, session.SaveChanges(loaded));
                Assert.False(loaded.GetChangeSummary().HasCommittableChanges());
                // With a count of 3 the call reserves a block and returns its first value. Tracing
                // from s: this returns s+1 and reserves s+1 to s+3, so the next single call
                // returns s+4.
                Assert.Equal(sequence + 1, session.GetNextSequence("ET.TestSequence", 3));
                Assert.Equal(sequence + 4, session.GetNextSequence("ET.TestSequence"));
            }
            Assert.Equal("ET-SAV1", Column("f_code", "T_ET_ORDER", order["Id"]));
        }

        [Fact]
        public void SequenceBlocksTakenAtOnceDoNotOverlap()
        {
            // One call before the threads start, so they all work on a sequence that is already in
            // use.
            GSqlDataAccess.GetNextSequence("ET.BlockSequence");
            ConcurrentBag<long> ids = new ConcurrentBag<long>();
            Thread[] threads = Enumerable.Range(0, 8).Select(t => new Thread(() =>
            {
                for (int i = 0; i < 100; i++)
                {
                    long first = GSqlDataAccess.GetNextSequence("ET.BlockSequence", 5);
                    for (long id = first; id < first + 5; id++)
                    {
                        ids.Add(id);
                    }
                }
            })).ToArray();
            Array.ForEach(threads, t => t.Start());
            Array.ForEach(threads, t => t.Join());
            // 8 threads × 100 blocks × 5 ids = 4000; any overlap between blocks would make the
            // distinct count smaller.
            Assert.Equal(4000, ids.Distinct().Count());
        }

        [Fact]
        public void EntityWithATableNamedLikeItselfTakesItsKeyFromTheSequence()
        {
            // The entity name matches its table name; its key still comes from the sequence.
            IEntity note = EntityFactory.CreateEntity("ET.T_ET_NOTE");
            note["Text"] = "hello";
            Assert.Equal("hello", Column("f_text", "T_ET_NOTE", Inserted(note)["Id"]));
        }

        [Fact]
        public void ListenerBuildsTheSessionFactoriesAtStartAndAgainOnRefresh()
        {
            EntityServiceListener listener = new EntityServiceListener();
            listener.OnStart(new RuntimeEventArgs());
            NHibernate.ISessionFactory started = EntitySessionFactory.GetSessionFactory("default", true).SessionFactory;
            listener.OnRefresh(new RuntimeEventArgs());
            NHibernate.ISessionFactory refreshed = EntitySessionFactory.GetSessionFactory("default", true).SessionFactory;

            // OnRefresh replaces the session factory with a new instance that still maps the test
            // entities.
            Assert.NotSame(started, refreshed);
            Assert.NotNull(refreshed.GetClassMetadata("ET.Order"));
        }

        [Fact]
        public void DialectComesFromTheConnectionUnlessTheConfigurationNamesOne()
        {
            IGTPDbProvider provider = VALRELIODbProviderFactory.GetDbProvider("default");
            NHibernate.ISessionFactory factory = EntitySessionFactory.GetSessionFactory("default", true).SessionFactory;

            // Without a dialect in the configuration, the one chosen from the PostgreSQL
            // connection is exactly PostgreSQLDialect; IsType does not accept subclasses.
            Assert.IsType<NHibernate.Dialect.PostgreSQLDialect>(((NHibernate.Engine.ISessionFactoryImplementor)factory).Dialect);
            // When the settings name a dialect, that dialect is built instead of the one from the
            // connection.
            Assert.IsType<NHibernate.Dialect.PostgreSQL83Dialect>(NHibernate.Dialect.Resolver.DialectFactory.BuildDialect(
                new Dictionary<string, string> { { NHibernate.Cfg.Environment.Dialect, typeof(NHibernate.Dialect.PostgreSQL83Dialect).AssemblyQualifiedName } }, provider));
        }

        [Fact]
        public void RefreshTakesANullColumnBack()
        {
            IEntity order = Inserted(NewOrder("ET-REF"));
            // A plain NHibernate session on the same factory, so Refresh is NHibernate's own.
            using (NHibernate.ISession session = EntitySessionFactory.GetSessionFactory("default", true).SessionFactory.OpenSession())
            {
                IEntity loaded = (IEntity)session.Get("ET.Order", order["Id"]);
                // The column is set to null outside the session, so the loaded entity still holds
                // the old code until the refresh.
                TestDb.Sql("update \"T_ET_ORDER\" set f_code = null where f_id = " + order["Id"]);
                session.Refresh(loaded);

                Assert.Null(loaded["Code"]);
            }
        }

        [Fact]
        public void UnknownEntityAndMissingAssignedKeyAreRefused()
        {
            IEntity order = Inserted(NewOrder("ET-ERR"));
            using (IEntitySession session = Session())
            {
                // An entity name with no metadata is refused with ENTITY_META_NOT_FOUND.
                VALRELIODasException unknown = Assert.Throws<VALRELIODasException>(() => session.SelectOne(new EntityKey("ET.Nowhere", 1)));
                IEntity loaded = session.SelectOne(order.GetEntityKey());
                loaded["Ext"] = EntityFactory.CreateEntity("ET.OrderExt");
                // The new OrderExt attached to a loaded order has no key, and Update refuses it
                // with NO_PRIMARY_KEY_IN_ASSIGNED_MODE.
                VALRELIODasException missingKey = Assert.Throws<VALRELIODasException>(() => session.Update(loaded));

                Assert.Equal("000015$ENTITY_META_NOT_FOUND", unknown.ErrorCode);
                Assert.Null(EntitySessionFactory.GetSessionFactory("ET-nowhere", false));
                Assert.Equal("000037$NO_PRIMARY_KEY_IN_ASSIGNED_MODE", missingKey.ErrorCode);
            }
        }
    }
}
