using Spring.Data.Common;

namespace NHibernate.Dialect.Resolver
{
    /// <summary>
    /// 抽象的方言解析类，主要用于自行扩展方言类。
    /// </summary>
    public abstract class AbstractDialectResolver : IDialectResolver
    {
        /// <summary>
        /// 解析方言类的抽象方法，用户可通过继承AbstractDialectResolver类重写该方法，完成自定义方言类的功能。
        /// </summary>
        /// <param name="provider">数据源提供器</param>
        /// <returns>解析得到的方言</returns>
        public abstract Dialect ResolveDialect(IDbProvider provider);
    }
}
