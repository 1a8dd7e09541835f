namespace BRASATEC.Extensions.Core
{
	public static class MatrixExtensions
	{
		/// <summary>
		/// Returns a jagged matrix with every row allocated.
		/// </summary>
		public static T[][] AllocateMatrix<T>(int iRows, int iColumns)
		{
			var matrix = new T[iRows][];
			for (int i = 0; i < iRows; ++i)
				matrix[i] = new T[iColumns];
			return matrix;
		}
	}
}
