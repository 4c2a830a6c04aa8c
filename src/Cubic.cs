public class Cubic {

	// Cubic ease-in-out of t over duration d, from b to b + c.
	public static double EaseInOut(double t, double b, double c, double d) {
		t /= d / 2;
		if (t < 1) {
			return c / 2 * t * t * t + b;
		}
		t -= 2;
		return c / 2 * (t * t * t + 2) + b;
	}
}
