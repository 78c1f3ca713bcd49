/*
 * Fits the free parameters of a parsed formula to sampled data by minimizing the residual norm
 * with a Powell search. Initialize sets up the parser's channels: channel 0 is the independent
 * variable x, and each initial value gets a channel lettered from "A" upward. Calculate copies the
 * x samples into channel 0, runs a coarse pass over a subsampled range and then a fine pass, with
 * GetErrorValue as the objective. Trial parameters reach the formula only by being written into
 * the shared parser channels through translate, so Calculate must run after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace PelvoTia.Evaluations
{
	public class FreeFitCalculator : IDisposable
	{
		private Parser parser;
		private Powell powell;
		private Channel y;
		private int minIndex;
		private int maxIndex;
		private int stepSize;
		/// <summary>
		/// Maps each fit parameter's position in the Powell vector to its channel index in
		/// AllChannels.
		/// </summary>
		private int[] translate;
		private double[] initialValues;
		private double[] actualValues;
		public string Formula
		{
			get
			{
				return parser.Formula;
			}
		}
		public string MathFormula
		{
			get
			{
				return parser.MathFormula;
			}
		}
		public double[] ActualValues
		{
			get
			{
				return GetActualValues();
			}
		}
		public bool[] ConstValues
		{
			get
			{
				return GetConstValues();
			}
		}
		public bool[] UsedValues
		{
			get
			{
				return GetUsedValues();
			}
		}
		public FreeFitCalculator(string formula, double[] initialValues, bool[] constValues)
		{
			parser = new Parser();
			Initialize(formula, initialValues, constValues);
		}
		public FreeFitCalculator(Parser parser, double[] initialValues)
		{
			this.parser = parser;
			Initialize(null, initialValues, null);
		}
		private void Initialize(string formula, double[] initialValues, bool[] constValues)
		{
			// Channel 0 is x, so the parameter with input index i lives at channel i + 1.
			parser.AllChannels.Clear();
			parser.AllChannels.Add(new Channel());
			parser.AllChannels.Last.Symbol = "x";
			for (int i = 0; i < initialValues.Length; i++)
			{
				parser.AllChannels.Add(new Channel());
				parser.AllChannels.Last.Symbol = ((char)(65 + i)).ToString();
				parser.AllChannels.Last.ConstValue = true;
				parser.AllChannels.Last.Value = initialValues[i];
			}
			if (formula != null)
			{
				parser.Formula = formula;
			}
			// Constant flags are applied only when the formula parsed without error.
			if (parser.ErrorPosition < 0 && constValues != null)
			{
				for (int i = 0; i < constValues.Length; i++)
				{
					if (constValues[i])
					{
						parser.RemoveFitParameter(parser.AllChannels[i + 1]);
					}
				}
			}
			// For example, if A and C are fit parameters but B is not, translate becomes {1, 3}
			// and the Powell vector has two entries.
			List<int> list = new List<int>();
			for (int j = 1; j < parser.AllChannels.Count; j++)
			{
				if (parser.IsFitParameter(parser.AllChannels[j]))
				{
					list.Add(j);
				}
			}
			translate = list.ToArray();
			this.initialValues = new double[translate.Length];
			for (int k = 0; k < translate.Length; k++)
			{
				this.initialValues[k] = parser.AllChannels[translate[k]].Value;
			}
			actualValues = (double[])this.initialValues.Clone();
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		protected virtual void Dispose(bool disposing)
		{
			if (disposing && parser != null)
			{
				parser.Dispose();
			}
		}
		internal double GetValue(double x)
		{
			parser.AllChannels[0].Value = x;
			return parser.Value;
		}
		private double[] GetActualValues()
		{
			double[] array = new double[parser.AllChannels.Count - 1];
			for (int i = 0; i < array.Length; i++)
			{
				Channel channel = parser.AllChannels[i + 1];
				array[i] = channel.Value;
			}
			return array;
		}
		private bool[] GetConstValues()
		{
			bool[] array = new bool[parser.AllChannels.Count - 1];
			for (int i = 0; i < array.Length; i++)
			{
				Channel channel = parser.AllChannels[i + 1];
				// True only for channels the formula uses but that are not being fitted.
				array[i] = (!parser.IsFitParameter(channel) && parser.UsedChannels.IndexOf(channel) >= 0);
			}
			return array;
		}
		private bool[] GetUsedValues()
		{
			bool[] array = new bool[parser.AllChannels.Count - 1];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = (parser.UsedChannels.IndexOf(parser.AllChannels[i + 1]) >= 0);
			}
			return array;
		}
		public FreeFitResult Calculate(Channel xChannel, Channel yChannel, int minIndex, int maxIndex, int timeoutms)
		{
			y = yChannel;
			this.minIndex = minIndex;
			this.maxIndex = maxIndex;
			// maxIndex is not checked here; if it is below minIndex, the sample loops do nothing.
			if (minIndex < 0)
			{
				return FreeFitResult.BadValue;
			}
			for (int i = minIndex; i <= maxIndex; i++)
			{
				parser.AllChannels[0][i] = xChannel[i];
			}
			stepSize = 1;
			// Keeps the coarse pass to roughly 200 samples. For the range 0..1000, the step goes
			// 1, 2, 4, 8, giving 125 samples at step 8.
			while ((maxIndex - minIndex) / stepSize > 200)
			{
				stepSize *= 2;
			}
			int parameterCount = initialValues.Length;
			// Identity matrix: the starting search directions are the coordinate axes, one per
			// parameter.
			double[][] p = new double[parameterCount][];
			for (int i = 0; i < parameterCount; i++)
			{
				p[i] = new double[parameterCount];
				for (int j = 0; j < parameterCount; j++)
				{
					p[i][j] = ((i == j) ? 1 : 0);
				}
			}
			powell = new Powell(GetErrorValue, timeoutms);
			powell.Calculate(actualValues, p, 0.001);
			// The tighter, full-resolution pass runs only if the coarse pass ended normally.
			if (!powell.TimeoutOrTerminated)
			{
				stepSize = 1;
				powell.Calculate(actualValues, p, 1E-05);
			}
			// Restores both the vector and the channels, so the parser again evaluates with the
			// initial parameters.
			if (powell.Terminated)
			{
				actualValues = (double[])initialValues.Clone();
				for (int k = 0; k < translate.Length; k++)
				{
					parser.AllChannels[translate[k]].Value = initialValues[k];
				}
			}
			if (powell.Terminated)
			{
				return FreeFitResult.BadValue;
			}
			if (powell.TimeoutOrTerminated)
			{
				return FreeFitResult.Timeout;
			}
			return FreeFitResult.Ok;
		}
		private double GetErrorValue(double[] p, double x, double[] xi)
		{
			for (int i = 0; i < translate.Length; i++)
			{
				// With xi given, the point tested is p + x*xi along the current search line;
				// otherwise it is p itself.
				parser.AllChannels[translate[i]].Value = ((xi != null) ? (p[i] + x * xi[i]) : p[i]);
			}
			double sumOfSquares = 0.0;
			bool anyValid = false;
			for (int i = minIndex; i <= maxIndex; i += stepSize)
			{
				ChannelValue xValue = parser.AllChannels[0][i];
				ChannelValue yValue = y[i];
				if (ChannelValue.Valid(xValue, yValue))
				{
					// parser[i] evaluates the formula at sample i, using the channel values just
					// written.
					double residual = parser[i] - yValue.ConvertedValue;
					if (!double.IsNaN(residual) && !double.IsInfinity(residual))
					{
						sumOfSquares += residual * residual;
						anyValid = true;
					}
				}
			}
			// If no sample gave a finite residual, the error is counted and infinity is returned
			// so this point always loses.
			if (!anyValid)
			{
				powell.ErrorCount++;
			}
			if (!anyValid)
			{
				return double.PositiveInfinity;
			}
			// The square root of the sum is taken, not a mean, so the value depends on how many
			// samples are used.
			return Math.Sqrt(sumOfSquares);
		}
	}
}
