/*
 * How a respondent row gives answers: choice, value or best-worst.
 */
namespace BRASATEC.Data.Cbc.Abstractions
{
	public enum CbcChoiceTaskResponseType
	{
		PerTask,
		PerConcept,
		BestWorst
	}
}
