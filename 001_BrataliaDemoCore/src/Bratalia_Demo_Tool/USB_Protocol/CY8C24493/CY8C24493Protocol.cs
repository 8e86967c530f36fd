/*
 * Declares an internal class with only an empty parameterless constructor.
 */
namespace Bratalia_Demo_Tool.USB_Protocol.CY8C24493
{
    class CY8C24493Protocol
    {
        public CY8C24493Protocol()
        {
        }
    }
}
