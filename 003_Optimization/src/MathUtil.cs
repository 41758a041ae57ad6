// global namespace: used by the engine and by LinearAlgebra
internal class MathUtil
{
	/// <summary>
	/// A rows x columns array of zeros. </summary>
	internal static double[][] CreateZeroArray(int rows, int columns)
	{
		double[][] array = new double[rows][];
		for (int i = 0; i < rows; i++)
		{
			array[i] = new double[columns];
		}
		return array;
	}
}
