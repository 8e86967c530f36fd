/*
 * Holds one native device handle kept in the shared handler list.
 */
using System;

namespace Bratalia.Demo.Core.Usb.FT260
{
    public class FT260_Database
    {
        public IntPtr FT260Handle { get; set; }
    }
}
