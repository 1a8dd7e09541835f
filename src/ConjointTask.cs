namespace BRASATEC.Data.Conjoint.Design
{
	/// <summary>
	/// One task of a design: a row of attribute level codes per concept.
	/// </summary>
	public class ConjointTask
	{
		public double[][] Concepts { get; set; }
		public int ConceptCount { get { return Concepts.Length; } }
		public int AttributeCount { get { return Concepts.Length > 0 ? Concepts[0].Length : 0; } }
		public double[] this[int k] { get { return Concepts[k]; } }
	}
}
