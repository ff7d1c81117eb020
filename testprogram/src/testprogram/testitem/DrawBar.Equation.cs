/*
 * Evaluates the straight line aX + b at an integer X.
 */
using System.Windows.Forms;


namespace testprogram.testitem{
	public partial class DrawBar : TestItem{
		public int get_y_value_in_equation(double a, double b, int X)
		{
			// The cast truncates toward zero: a=0.5, b=1, X=3 gives 2.
			return (int)(a * X + b);
		}
	}
}
