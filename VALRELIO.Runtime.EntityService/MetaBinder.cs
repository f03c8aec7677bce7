/*
 * Keeps serialized hbm mappings in a static list between two steps. LoadHbm translates the
 * metadata and stores each document as an XML string, and BindEntities adds those strings to an
 * NHibernate Configuration. LoadHbm has to run first; until it does, BindEntities adds nothing.
 */
using System;
using System.IO;
using System.Collections;
using VALRELIO.Runtime.EntityService.Entity.Meta2HBM;
using VALRELIO.Runtime.Core;
using NHibernate.Cfg;

namespace VALRELIO.Runtime.EntityService
{
    internal class MetaBinder
    {
        private static ArrayList hbmMappings = new ArrayList();

        public static void LoadHbm()
        {
            // Clearing first means a second load replaces the stored mappings instead of appending
            // duplicates.
            hbmMappings.Clear();
            var translator = new Metadata2HbmTranslator();
            var hbmDocuments = translator.Translate();
            Array.ForEach(hbmDocuments, delegate(System.Xml.XmlDocument hbmDoc)
                                            {
                                                var writer = new StringWriter();
                                                hbmDoc.Save(writer);
                                                hbmMappings.Add(writer.ToString());
                                            });
        }

        public static void BindEntities(Configuration config)
        {
            foreach (string mapping in hbmMappings)
            {
                config.AddXmlString(mapping);
            }
        }
    }
}
