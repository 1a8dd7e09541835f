namespace BRASATEC.Data.Cbc.Abstractions
{
	/// <summary>
	/// The dual-none answer of a task, coded 0, 1 and 2 in the respondent file.
	/// </summary>
	public enum CbcDualNoneResponse
	{
		Both,
		Acceptable,
		Preferred
	}
}
