/*
 * Declares an attribute, allowed only on classes, whose constructor takes the name of a
 * configuration section.
 */
using System;

namespace VALRELIO.Runtime.Config
{
    /// <summary>
    /// 标明配置节在 valrelio.config 中的名称
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SectionAttribute : Attribute
    {
        public SectionAttribute(string sectionName)
        {
        }
    }
}
