/*
 * Tags a class or interface with the metadata full name of its business entity, which can later be
 * read through MetadataName.
 */
using System;

namespace VALRELIO.Runtime.Core.Loaders
{
    /// <summary>
    /// 标记一个类型对应的业务实体（元数据全名）
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class BusinessAttribute : Attribute
    {
        public BusinessAttribute(string metadataName)
        {
            MetadataName = metadataName;
        }

        public string MetadataName { get; private set; }
    }
}
