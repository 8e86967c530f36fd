// Stand-in for the UsbLibrary package's UsbHidPort (not served here). CY8C24894_Protocol only
// stores the port and calls none of its members, so the stand-in has none.
namespace UsbLibrary;

public class UsbHidPort
{
}
