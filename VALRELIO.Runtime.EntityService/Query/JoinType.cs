namespace VALRELIO.Runtime.EntityService.Query
{
	/// <summary>
	/// SQL联接权枚举类型
	/// </summary>
    public enum JoinType
	{
		/// <summary>
		/// Values follow declaration order: LeftJoin 0, RightJoin 1, InnerJoin 2.
		/// </summary>
		LeftJoin,
		RightJoin,
		InnerJoin
	}
}
