/*
 * Declares a data logger's port, open, enabled and complete flags and data path, and a DataLogger
 * factory that takes an ILineCounter.
 */
namespace WELVAVEX.Api
{
	public interface IDataLogger 
	{
		CASSYTypes CASSYClassType		{ get; }
		string CommPort					{ get; }
		bool IsOpen						{ get; }
		bool DataLoggerEnabled			{ get; }
		bool DataLoggerComplete			{ get; }
		string DataPath					{ get; }

		DataLogger GetDataLogger(ILineCounter lineCounter);
	}
}
