/*
 * Builds one NHibernate hbm XML document for each eligible persistent entity that the metadata
 * engine visits, and returns the documents as an array. The parameterless Translate passes a null
 * filter, which lets the filter check below pass every entity. In application debug mode each
 * document is also written to an or-m/hibernate directory. That directory is deleted and recreated
 * on each call, and the saves run on background tasks while translation continues.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Threading.Tasks;
using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Core;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Entity;
using VALRELIO.Runtime.EntityService.Entity.Meta2HBM.HBM;

namespace VALRELIO.Runtime.EntityService.Entity.Meta2HBM
{
    internal class Metadata2HbmTranslator : IMetadata2HbmTranslator
    {
        #region IMeta2HbmTranslator 成员

        public XmlDocument[] Translate()
        {
            return Translate(null);
        }

        public XmlDocument[] Translate(EntityFilterPredicate filter)
        {
            IMetadataEngine engine = MetadataEngineFactory.Engine;
            var hbmDocuments = new List<XmlDocument>();

            bool debugMode = SystemInfo.Instance.ApplicationDebugMode;
            string dir = null;
            if (debugMode)
            {
                // In integration mode the output root is the product's FileStorage\DataFiles
                // folder under the configured directory; otherwise it is the application
                // directory.
                if (VALRELIOConfigurationManager.IsIntegration)
                {
                    dir = Path.Combine(VALRELIOConfigurationManager.VALRELIODirectory,
                    "data", VALRELIOConfigurationManager.ProductCode,
                    "FileStorage\\DataFiles\\");
                }
                else
                {
                    dir = VALRELIOConfigurationManager.AppDirectory;
                }

                dir = Path.Combine(dir, "or-m", "hibernate");

                // Deleting the whole folder first removes mapping files from earlier runs,
                // including files for entities that no longer translate.
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
                Directory.CreateDirectory(dir);
            }

            // The visitor asks only for entity root objects and casts each one to IEntityInfo.
            // Non-persistent entities add nothing, and this callback never sets cancel.
            engine.VisitObjects(delegate(IRootMetadataObject rootObject, ref bool cancel)
                                    {
                                        IEntityInfo entity = (IEntityInfo)rootObject;

                                        var persistEntity = entity as IPersistentEntityInfo;
                                        if (persistEntity != null)
                                        {
                                            // Abstract entities are skipped unless
                                            // AllowSubUseMyTable is set. The filter then applies
                                            // only to entities that pass this check.
                                            if (persistEntity.IsAbstracted && !persistEntity.AllowSubUseMyTable)
                                            {
                                                return;
                                            }

                                            if (filter != null && !filter(persistEntity))
                                            {
                                                return;
                                            }

                                            MappingTranslator translator =
                                                MappingTranslatorFactory.CreatePersistentMappingTranslator(
                                                    persistEntity);
                                            var hbmDoc = translator.Translate();

                                            if (debugMode)
                                            {
                                                // The file name is the entity's full name plus
                                                // .hbm.xml, so A.B.Order becomes A.B.Order.hbm.xml.
                                                string fileName = Path.Combine(dir, entity.FullName + ".hbm.xml");
                                                // The task is started but not awaited. Files may
                                                // therefore still be written after Translate
                                                // returns, and a failed save does not surface in
                                                // this method.
                                                Task.Factory.StartNew(CreateSaveTask(hbmDoc, fileName));
                                            }

                                            hbmDocuments.Add(hbmDoc);
                                        }
                                    }
                , RootObjectType.Entity);
            return hbmDocuments.ToArray();
        }

        /// <summary>
        /// Each call builds its own closure, so every task saves its own document to its own path.
        /// </summary>
        private static Action CreateSaveTask(XmlDocument hbmDoc, string fileName)
        {
            return () => hbmDoc.Save(fileName);
        }

        #endregion
    }
}
