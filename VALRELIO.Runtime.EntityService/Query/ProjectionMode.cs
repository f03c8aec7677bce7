namespace VALRELIO.Runtime.EntityService.Query
{
	/// <summary>
	/// 取离合投影模式，与Hiberante的<code>FetchMode</code>类似，包含排除和包含两种模式
	/// </summary>
    public enum ProjectionMode
	{
		/// <summary>
		/// 包含模式，只提取属性集中的属性
		/// </summary>
		Include,
		/// <summary>
		/// 排除模式，不提取属性集中的属性
		/// </summary>
		Exclude
	}
}
