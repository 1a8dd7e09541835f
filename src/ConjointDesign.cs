using System.Collections.Generic;

namespace BRASATEC.Data.Conjoint.Design
{
	/// <summary>
	/// The versions of a design, in order: version n is at index n - 1.
	/// </summary>
	public class ConjointDesign : List<ConjointDesignVersion>
	{
	}
}
