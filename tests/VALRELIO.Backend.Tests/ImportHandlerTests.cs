/*
 * Checks how import handlers are found: VALRELIORuntime.Start registers handlers from
 * configuration, ImportHandlerFactory builds one by key, and ImportHandlerListener reports a
 * malformed or missing section. Some tests swap in an in-memory configuration by writing private
 * static fields through reflection, and Dispose sets both fields to null after every test so the
 * next test does not inherit that document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using VALRELIO.AppFrame.Common;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.DataObject.Entity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VALRELIO.Backend.Tests
{
    /// <summary>
    /// A plug-in as a caller of the library writes one: it passes every entity and records the context.
    /// </summary>
    public class CountingImportHandler : IImportHandler
    {
        /// <summary>
        /// Copies the context's time entry into the result and counts one passed row per entity;
        /// the entry must be a string or null, or the cast throws.
        /// </summary>
        public HandleResult Execute(IList<IEntity> entityList, ImportContext context)
        {
            HandleResult result = new HandleResult();
            result.Time = (string)context["time"];
            foreach (IEntity entity in entityList)
            {
                result.AddPassCount();
            }
            return result;
        }
    }

    public class ImportHandlerTests : IDisposable
    {
        /// <summary>
        /// Reflection handles on the private static configuration document and on the cached
        /// handler section.
        /// </summary>
        static readonly FieldInfo _document = typeof(VALRELIOConfigurationManager).GetField("_document", BindingFlags.NonPublic | BindingFlags.Static);
        static readonly FieldInfo _section = typeof(ImportHandlerConfigSection).GetField("_config", BindingFlags.NonPublic | BindingFlags.Static);

        public void Dispose()
        {
            _document.SetValue(null, null);
            _section.SetValue(null, null);
        }

        static void UseConfig(string sections)
        {
            XmlDocument doc = new XmlDocument();
            // Wraps the given sections in the root element and its namespace, then clears the
            // cached section so it is read again from this document.
            doc.LoadXml("<valrelio xmlns=\"http://www.braletor.com/valrelio/6.0/xsd\">" + sections + "</valrelio>");
            _document.SetValue(null, doc);
            _section.SetValue(null, null);
        }

        [Fact]
        public void StartRegistersTheConfiguredHandlersAndRunsOne()
        {
            VALRELIORuntime.Start();

            IImportHandler handler = ImportHandlerFactory.CreateImportHandler("count");
            ImportContext context = new ImportContext();
            context["time"] = "2026-12-10";
            HandleResult result = handler.Execute(new List<IEntity> { EntityFactory.CreateEntity("ET.OrderLine") }, context);

            // The key count must be mapped to CountingImportHandler in the configuration that
            // Start reads.
            Assert.IsType<CountingImportHandler>(handler);
            Assert.Equal("2026-12-10", result.Time);
            Assert.Equal(1, result.PassRowCount);
        }

        [Fact]
        public void UnknownKeyGivesTheFactorysError()
        {
            VALRELIORuntime.Start();

            Exception e = Assert.Throws<Exception>(() => ImportHandlerFactory.CreateImportHandler("none"));
            // An unknown key throws a plain Exception whose message says no matching handler was
            // found.
            Assert.Equal("没有找到相关处理器！", e.Message);
        }

        [Fact]
        public void SectionThatDoesNotDeserializeGivesFormatError()
        {
            // The section here has an empty namespace and an empty handlers list.
            UseConfig("<importHandlerListener xmlns=\"\"><handlers /></importHandlerListener>");

            VALRELIOConfigurationException e = Assert.Throws<VALRELIOConfigurationException>(
                () => new ImportHandlerListener().OnStart(new RuntimeEventArgs()));
            Assert.Equal("000003$CONFIG_FILE_FORMAT_ERROR", e.Code);
        }

        [Fact]
        public void MissingSectionIsLoggedByTheListener()
        {
            UseConfig("<listeners />");
            // The log file is deleted first so the assertion only sees what this OnStart call
            // wrote.
            File.Delete(VALRELIOLogManager.LogFile);

            // A missing section is written to the log instead of thrown, unlike the malformed
            // section in the previous test.
            new ImportHandlerListener().OnStart(new RuntimeEventArgs());

            Assert.Contains("未找到配置文件节点", File.ReadAllText(VALRELIOLogManager.LogFile));
        }
    }
}
