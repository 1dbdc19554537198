namespace ALLATO.Core.ModelEntities.Persistency
{
	/// <summary>
	/// The priorities of the document's database queries, in the order the query queue serves them
	/// (its five priorities, the first one first).
	/// </summary>
	internal enum PriorityLevel
	{
		RealTime = 0,
		High = 1,
		Normal = 2,
		Low = 3,
		Idle = 4
	}
}
