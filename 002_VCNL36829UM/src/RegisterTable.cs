namespace VCNL36829UM
{
    /// <summary>
    /// Each page's High and Low classes hold bit-field values already shifted into place within
    /// that byte, so several fields of one byte can be ORed together before writing.
    /// </summary>
    public class RegisterTable
    {
        /// <summary>
        /// 1) In VCNL36829UM, there are total 11 register pages
        /// 2) Format to access any register
        ///     - Class name specifies register page name
        ///     - Address property within the class is used to fetch the valid page address
        ///     - For setting any page, PackRegister(field, enums) API is used
        ///     - For reading register, UnPackRegister(field, enums) API is used
        /// 3) Example:
        ///     - Assuming for register page PS_CONF2, you want to change the value of PS_IT[3:0] from 0000 to 1111, steps are 
        ///         - In Class PS_CONF2, Go to sub class "High"
        ///         - Enum class inside "High" represents name of the field inside register
        ///         - In this case, field name is "PS_IT". To access PS_IT, pass enum value of PS_IT as field argument in PackRegister(field, enums) API
        ///         - Next, members of enumerator class PS_IT describes Possible Value of PS_IT. To access desired value, pass the enum member as enum argument in PackRegister(field, enums) API
        /// 4) Same implementaion for other register pages as well.
        /// </summary>
        public RegisterTable() { }

        public static class PS_CONF1
        {
            public static Command_Code Address { get { return Command_Code.PS_CONF1; } }
            public static class High
            {
                /// <summary>
                /// PS_INT is a two-bit field at bits 7:6; 192 sets both bits, 128 only bit 7, 64
                /// only bit 6.
                /// </summary>
                public enum PS_INT { PS_INT_EN = 192, PS_INT_FIRST_HIGH = 128, PS_INT_LOGIC_MODE = 64, PS_INT_DIS = 0 };
                /// <summary>
                /// PS_PERS occupies bits 5:4, so the four settings step by 16 from 0 to 48.
                /// </summary>
                public enum PS_PERS { PS_PERS_4 = 48, PS_PERS_3 = 32, PS_PERS_2 = 16, PS_PERS_1 = 0 };
                public enum PS_SD { PS_SD_EN = 1, PS_SD_DIS = 0 };
                public enum PS_SMART_PERS { PS_SMART_PERS_EN = 8, PS_SMART_PERS_DIS = 0 };
                public enum PS_SP_INT { PS_SP_INT_EN = 4, PS_SP_INT_DIS = 0 };
                public enum PS_START_INT { PS_START_INT_EN = 2, PS_START_INT_DIS = 0 };
            }

            public static class Low
            {
                public enum PS_CAL { PS_CAL_EN = 128, PS_CAL_DIS = 0 };
                /// <summary>
                /// PS_MODE and PS_TRIG share this byte with PS_ON and PS_CAL at distinct bits (16,
                /// 32, 1, 128), so their values can be combined without overlap.
                /// </summary>
                public enum PS_MODE { PS_MODE_AF_MODE = 16, PS_MODE_AUTO_MODE = 0 };
                public enum PS_ON { PS_ON_EN = 1, PS_ON_DIS = 0 };
                public enum PS_TRIG { PS_TRIG_EN = 32, PS_TRIG_DIS = 0 };
            }
        }

        public static class PS_CONF2
        {
            public static Command_Code Address { get { return Command_Code.PS_CONF2; } }
            public static class High
            {
                /// <summary>
                /// PS_IT fills the low four bits; each step of one adds one unit T, so 0x0 is 1T
                /// and 0xF is 16T.
                /// </summary>
                public enum PS_IT { PS_IT_16T = 0xF, PS_IT_15T = 0xE, PS_IT_14T = 0xD, PS_IT_13T = 0xC, PS_IT_12T = 0xB, PS_IT_11T = 0xA, PS_IT_10T = 0x9, PS_IT_9T = 0x8, PS_IT_8T = 0x7, PS_IT_7T = 0x6, PS_IT_6T = 0x5, PS_IT_5T = 0x4, PS_IT_4T = 0x3, PS_IT_3T = 0x2, PS_IT_2T = 0x1, PS_IT_1T = 0x0 };
            }

            public static class Low
            {
                /// <summary>
                /// The whole low byte is a single 8-bit value, so only a full mask is listed rather
                /// than named settings.
                /// </summary>
                public enum PS_WAIT { PS_WAIT_MASK = 0xFF };
            }
        }

        public static class PS_CONF3
        {
            public static Command_Code Address { get { return Command_Code.PS_CONF3; } }
            public static class High
            {
                public enum PD1_EN { PD1_EN_EN = 0x1, PD1_EN_DIS = 0x0 };
                public enum PD2_EN { PD2_EN_EN = 0x2, PD2_EN_DIS = 0x0 };
                public enum PD3_EN { PD3_EN_EN = 0x4, PD3_EN_DIS = 0x0 };
                /// <summary>
                /// PS_GAIN is a two-bit field at bits 5:4; x4 is the all-zero setting, not x1.
                /// </summary>
                public enum PS_GAIN { PS_GAIN_x1 = 0x20, PS_GAIN_x2 = 0x10, PS_GAIN_x4 = 0x0 };
                public enum PS_HG { PS_HG_x2 = 0x40, PS_HG_x1 = 0x0 };
            }

            public static class Low
            {
                /// <summary>
                /// PS_CURRENT uses bits 2:0; values 1 has no name here, and 0 stands for the
                /// default current.
                /// </summary>
                public enum PS_CURRENT { PS_CURRENT_18mA = 7, PS_CURRENT_16mA = 6, PS_CURRENT_14mA = 5, PS_CURRENT_12mA = 4, PS_CURRENT_10mA = 3, PS_CURRENT_8mA = 2, PS_CURRENT_DEFAULT = 0 };
                public enum PS_CURRENT_EN { PS_CURRENT_EN = 8, PS_CURRENT_DIS = 0 };
            }
        }

        public static class PS_CONF4
        {
            public static Command_Code Address { get { return Command_Code.PS_CONF4; } }
            public static class High
            {
                public enum PS_SC { PS_SC_EN = 2, PS_SC_DIS = 0 };
                /// <summary>
                /// PS_SC_LEVEL sits at bits 3:2, so levels step by 4 from 0 to 12.
                /// </summary>
                public enum PS_SC_LEVEL { PS_SC_LEVEL4 = 12, PS_SC_LEVEL3 = 8, PS_SC_LEVEL2 = 4, PS_SC_LEVEL1 = 0 };
            }
        }

        public static class PS_CONF5
        {
            public static Command_Code Address { get { return Command_Code.PS_CONF5; } }
        }

        public static class PS_THDL
        {
            public static Command_Code Address { get { return Command_Code.PS_THDL; } }
        }

        public static class PS_THDH
        {
            public static Command_Code Address { get { return Command_Code.PS_THDH; } }
        }

        public static class PS_CANC
        {
            public static Command_Code Address { get { return Command_Code.PS_CANC; } }
            public static class Low
            {
                public enum PS_OFFSET_EN { PS_OFFSET_EN = 0x80, PS_OFFSET_DIS = 0 };
            }
        }

        public static class PS_DATA
        {
            public static Command_Code Address { get { return Command_Code.PS_DATA; } }
        }

        public static class INT_FLAG
        {
            public static Command_Code Address { get { return Command_Code.INT_FLAG; } }
        }

        public static class ID
        {
            public static Command_Code Address { get { return Command_Code.ID; } }
        }

        /// <summary>
        /// The two sensors' I2C addresses.
        /// </summary>
        public enum SLAVE_ADDRESS_STATE { SLAVE_ADDRESS_0X60 = 0x60, SLAVE_ADDRESS_0X51 = 0x51 };

        /// <summary>
        /// Command codes are register addresses and are not contiguous: 0x07 is skipped, and the
        /// data, flag and ID registers start at 0xF8.
        /// </summary>
        public enum Command_Code
        {
            PS_CONF1 = 0x00,
            PS_CONF2 = 0x01,
            PS_CONF3 = 0x02,
            PS_CONF4 = 0x03,
            PS_THDL = 0x04,
            PS_THDH = 0x05,
            PS_CANC = 0x06,
            PS_CONF5 = 0x08,
            PS_DATA = 0xF8,
            INT_FLAG = 0xF9,
            ID = 0xFA,
        };
    }
}
