/*
 * Two notification payloads: a connection flag wrapped in ValueChangedMessage, and a plain
 * immutable pair of 16-bit thresholds.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Bratalia.Demo.Core.Messages
{

    // device connection status changed message
     public class DeviceConnectionChanged : ValueChangedMessage<bool>
    {
        public bool IsConnected => Value;

        public DeviceConnectionChanged(bool isConnected) : base(isConnected)
        {
        }
    }

     public class ThresholdChangedMessage
    {
        public ushort LowThreshold { get; }
        public ushort HighThreshold { get; }

        /// <summary>
        /// Both limits are stored as given; nothing checks that the low threshold is below the high
        /// one.
        /// </summary>
        public ThresholdChangedMessage(ushort lowThreshold, ushort highThreshold)
        {
            LowThreshold = lowThreshold;
            HighThreshold = highThreshold;
        }
    }

}
