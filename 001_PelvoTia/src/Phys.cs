/*
 * Holds physical constants in SI units and Planck's law for blackbody spectral exitance, by
 * frequency or by wavelength in nanometres.
 */
using System;

namespace PelvoTia
{
	public abstract class Phys
	{
		public const double h = 6.626068e-34;	// Js Plancksche Wirkungsquantum
		public const double c = 2.99792458e+8;	// m/s Vakuumlichtgeschwindigkeit
		public const double e = 1.6021773e-19;	// As Elementarladung
		public const double k = 1.3806503e-23;	// J/K Boltzmannkonstante

		public static double Mλ(double λ, double T)
		{
			// Converts nm to m. The factor c/λ² turns per-hertz exitance into per-metre exitance,
			// and 1e-9 rescales it per nanometre.
			λ *= 1e-9;
			return 1e-9 * Mν(c / λ, T) * c / λ / λ;
		}

		public static double Mν(double ν, double T)
		{
			return 2 * Math.PI * h * ν * ν * ν / c / c / (Math.Exp(h * ν / k / T) - 1);
		}
	}
}
