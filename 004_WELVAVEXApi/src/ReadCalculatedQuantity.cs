/*
 * Declares a delegate taking an input type, a reader, a writer, a Poisson source index and a
 * Poisson gate time.
 */
using System.IO;

namespace WELVAVEX.Api
{
	public delegate void ReadCalculatedQuantity(int inputType, AnsiStreamReader reader, TextWriter writer, int poissonSourceIndex, double poissonGateTime);
}
