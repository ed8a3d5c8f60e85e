/*
 * Connection states of a serial port and the result codes of its operations, where OK is 0.
 */
namespace NORDELIX.Com
{
	public enum SerialPortState
	{
		Disconnected,
		Connecting,
		Connected,
		Disconnecting
	}

	public enum SerialPortErrorCode
	{
		OK = 0,
		Error = -1,              
		Cancelled = -2,          
		NotSupported = -3,    
		FailedToOpen = -4,    
		NotAvailable = 5,
	}
}
