using System.Collections.Generic;

namespace BRASATEC.Data.Conjoint.Design
{
	/// <summary>
	/// The tasks of one design version, in order.
	/// </summary>
	public class ConjointDesignVersion : List<ConjointTask>
	{
		public int TaskCount { get { return Count; } }
	}
}
