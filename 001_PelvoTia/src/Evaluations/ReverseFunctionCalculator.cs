/*
 * Inverts a function numerically. Calculate starts from xValue and runs a Powell minimization
 * along one unit direction to find the x where |f(x) − y| is smallest. It writes that x back into
 * xValue unless the search was terminated, in which case it returns BadValue. GetErrorValue is the
 * objective; it reads y and powell, both set at the start of each Calculate call, and counts
 * infinite function values as errors.
 */
using System;

namespace PelvoTia.Evaluations
{
	public class ReverseFunctionCalculator
	{
		private Powell powell;
		private Function f;
		private double y;

		public ReverseFunctionCalculator (Function function)
		{
			f = function;
		}

		public FreeFitResult Calculate (ref double xValue, double yValue, int timeoutms)
		{
			y = yValue;
			double[] p = new double[1] { xValue };
			double[][] xi = new double[1][] { new double[1] { 1 } };
			powell = new Powell (GetErrorValue, timeoutms);
			powell.Calculate (p, xi, 1e-5);
			if (!powell.Terminated) xValue = p [0];
			if (!powell.Terminated)
				return powell.TimeoutOrTerminated ? FreeFitResult.Timeout : FreeFitResult.Ok;
			return FreeFitResult.BadValue;
		}

		private double GetErrorValue (double[] p, double x, double[] xi)
		{
			double d = xi != null ? p [0] + x * xi [0] : p [0];
			double d1 = f (d);
			if (Double.IsInfinity (d1)) ++powell.ErrorCount;
			return Math.Abs (d1 - y);
		}
	}
}
