using BRASATEC.Data.Conjoint.Design;

namespace BRASATEC.Data.Cbc.Abstractions
{
	/// <summary>
	/// A design task with a respondent's answers: one response value per concept, and the dual-none answer.
	/// </summary>
	public class CbcChoiceTask : ConjointTask
	{
		public double[] Responses { get; set; }
		public CbcDualNoneResponse DualResponseChoice { get; set; }
	}
}
