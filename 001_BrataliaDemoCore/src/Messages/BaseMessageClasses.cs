/*
 * Message types passed through the CommunityToolkit messenger. Each one stores its payload as the
 * Value of ValueChangedMessage, and its extra read-only properties only project fields of that
 * value.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Bratalia.Demo.Core.Messages;

namespace Bratalia.Demo.Core.Messages
{

    // Proximity Mode Select Changed Message
    public class ProxModeSelectChanged : ValueChangedMessage<(bool IsAutoMode, bool IsAFSingle, bool IsAFCont)>
    {
        public ProxModeSelectChanged((bool IsAutoMode, bool IsAFSingle, bool IsAFCont) Value) : base(Value)
        {
        }

        public bool IsAutoMode => Value.IsAutoMode;
        public bool IsAFSingle => Value.IsAFSingle;
        public bool IsAFCont => Value.IsAFCont;
    }

    
    // slave address select changed message
    public class SlaveAddressSelectChanged : ValueChangedMessage<(bool, bool)>
    {
        public SlaveAddressSelectChanged((bool, bool) value) : base(value)
        {
        }

        /// <summary>
        /// Item1 feeds Is0x60Selected and Item2 feeds Is0x51Selected, so senders must build the
        /// tuple in that order. Nothing forces exactly one of them to be true.
        /// </summary>
        public bool Is0x60Selected => Value.Item1;
        public bool Is0x51Selected => Value.Item2;
    }

    
    // Reading interval message
    public class ReadingIntervalChanged : ValueChangedMessage<double>
    {
        /// <summary>
        /// The interval is stored as given; zero or negative values are not rejected.
        /// </summary>
        public ReadingIntervalChanged(double intervalInMs) : base(intervalInMs)
        {
        }

        public double IntervalInMs => Value;
    }


    // Reading Status Changed Message
    public class ReadingStatusChanged : ValueChangedMessage<bool>
    {
        /// <summary>
        /// No named property is added, so receivers read the flag from Value.
        /// </summary>
        public ReadingStatusChanged(bool isReadingData) : base(isReadingData)
        {
        }
    }


}
