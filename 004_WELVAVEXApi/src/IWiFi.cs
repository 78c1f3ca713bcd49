/*
 * Declares read-only WiFi availability, association and connection, RSSI, version, IP and MAC
 * addresses, sequence number, batch status and OTA percent, plus a settable WiFiMode.
 */
namespace WELVAVEX.Api
{
	public interface IWiFi
	{
		bool WiFiAvailable				{ get; }
		bool WiFiAssociated				{ get; }
		bool WiFiConnected				{ get; }
		WiFiMode WiFiMode				{ get; set; }
		int WiFiRssi					{ get; }
		int WiFiVersion					{ get; }
		int IPAddress					{ get; }
		long MacAddress					{ get; }
		int WiFiSequenceNumber			{ get; }
		WiFiBatchStatus WiFiBatchStatus { get; }
		int WiFiOtaPercent				{ get; }
	}
}
