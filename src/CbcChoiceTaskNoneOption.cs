namespace BRASATEC.Data.Cbc.Abstractions
{
	/// <summary>
	/// None: no none alternative. PerTask: a none alternative in each task. Dual: a dual-none answer after each task.
	/// </summary>
	public enum CbcChoiceTaskNoneOption
	{
		None,
		PerTask,
		Dual
	}
}
