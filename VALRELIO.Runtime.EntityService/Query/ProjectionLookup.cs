namespace VALRELIO.Runtime.EntityService.Query
{
    /// <summary>
    /// 投影选择集定义
    /// </summary>
    public class ProjectionLookup : EntityLookup<Projections.Projection>
    {
        /// <summary>
        /// 添加投影属性
        /// </summary>
        /// <param name="mode">投影模式</param>
        /// <param name="relationPath">访问关系路径</param>
        /// <param name="propertyNames">属性名</param>
        public void AddProjection(ProjectionMode mode, string relationPath, params string[] propertyNames)
        {
            // A null path is turned into an empty string, so AddValue always gets a non-null key.
            relationPath = relationPath ?? string.Empty;
            // Each name gets its own SelectProjection under the same path and mode. An empty name
            // list adds nothing.
            foreach (string propertyName in propertyNames)
            {
                Projections.Projection projection = new Projections.SelectProjection() { PropertyName = propertyName };
                AddValue(relationPath, projection, mode);
            }
        }
    }
}
