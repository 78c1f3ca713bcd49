using System.IO;
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs
{
	/// <summary>
	/// Import of the older text format. CASSYs reads the line of a block that names its kind and
	/// passes the reader on with the channel line as the current line: module, old AB (the input
	/// index), channel index, measurement, origin, quantity index, range index, and from parameter
	/// 10 on gate time, radius and the timer settings that CASSYQuantity.Read takes.
	/// </summary>
	public abstract partial class CASSYIO
	{
		/// <summary>
		/// Reads one channel: the channel line, then name, symbol, unit and limits (see
		/// CASSYQuantity.Read). The gate time of the block applies when the channel line holds none,
		/// the delay to a quantity that has one.
		/// </summary>
		internal CASSYIO Read(AnsiStreamReader reader, double gateTime, double delay, TextWriter writer) {
			bool channelGateTime = reader.PeekParameterCount > 10;
			CASSYQuantity quantity = SelectOldQuantity(reader.PeekParameterAsInt(1), reader.PeekParameterAsInt(2),
				reader.PeekParameterAsInt(5), reader.PeekParameterAsInt(6));
			quantity.Read(reader, writer);
			IGateTime igt = quantity as IGateTime;
			if (igt != null && !channelGateTime) {
				igt.GateTime = gateTime;
			}
			IStepWithDelay step = quantity as IStepWithDelay;
			if (step != null) {
				step.Delay = delay;
			}
			return this;
		}

		/// <summary>
		/// Reads an MCA run: one line "14 module ab" followed by the run settings (see
		/// AnsiMcaSettings), then a comment line. The first quantity of the input is selected.
		/// </summary>
		internal AnsiMcaSettings Read(AnsiStreamReader reader, TextWriter writer, int runIndex) {
			writer.WriteLine(reader.PeekLine());
			SelectOldQuantity(reader.PeekParameterAsInt(2), 0, 0, -1);
			AnsiMcaSettings settings = new AnsiMcaSettings(reader, AB, runIndex);
			writer.WriteLine(settings.Comment);
			return settings;
		}

		/// <summary>
		/// Reads a switched output (relay, source, digital output): its one line "module ab" names
		/// the output by its old AB. The output is set to the value of the block, and gets its
		/// symbol if it has an editable one.
		/// </summary>
		internal CASSYIO Read(AnsiStreamReader reader, bool value, string symbol, TextWriter writer) {
			writer.WriteLine(reader.PeekLine());
			CASSYQuantity quantity = SelectOldQuantity(reader.PeekParameterAsInt(1), -1, -1, -1);
			reader.ReadLine();
			IOutputFormula output = quantity as IOutputFormula;
			if (output != null) {
				output.Parser.Formula = value ? "1" : "0";
				output.Parser.Value = value ? 1 : 0;
			}
			IEditQuantity edit = quantity as IEditQuantity;
			if (edit != null && !string.IsNullOrEmpty(symbol)) {
				edit.Symbol = symbol;
			}
			return this;
		}

		/// <summary>
		/// Inputs that do not map old indexes themselves take the quantity at the quantity index.
		/// A channel that names no quantity of this input cannot be read.
		/// </summary>
		CASSYQuantity SelectOldQuantity(int inputIndex, int channelIndex, int quantityIndex, int rangeIndex) {
			CASSYQuantity quantity = GetCASSYQuantityFromOldIndexes(inputIndex, channelIndex, quantityIndex, rangeIndex);
			if (quantity == null && quantityIndex >= 0 && quantityIndex < Count) {
				quantity = this[quantityIndex];
			}
			if (quantity == null) {
				throw new FileLoadException();
			}
			quantity.Selected = true;
			return quantity;
		}
	}
}
