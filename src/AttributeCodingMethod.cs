/*
 * Two ways an attribute's level codes are treated.
 */
namespace BRASATEC.Data.Conjoint.Attributes.Abstractions
{
	public enum AttributeCodingMethod
	{
		Categorical,
		Linear
	}
}
