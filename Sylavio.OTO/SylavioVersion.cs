using System;

namespace Sylavio.OTO
{
    public class SylavioVersion
    {
        public enum SylavioVersionEnum
        {
            /// <summary>
            /// The numeric values are what get stored and compared, so changing one breaks data
            /// saved under the old number.
            /// </summary>
            SylavioVersionBasis = 2201,     // Basic Version, 基本版
            SylavioVersionView = 2203,      // View Version, 鑑賞版
            SylavioVersionMember = 2205,    // Member Version, 會員版
            SylavioVersionVogue = 2207,     // Vogue Version, 流行版
            SylavioVersionStandard = 2209,  // Standard Version, 標準版
            SylavioVersionGreat = 2211,     // Great Version, 偉大版
            SylavioVersionLuxury = 2213,    // Luxury Version, 豪華版

            // 以下的版本是 Carpa.Web.Script 的版本
            SylavioVersionRespect = 8,         // (Carpa.Web), 尊敬版本
            SylavioVersionShock = 9,           // 震撼版本
            /// <summary>
            /// R1, R2 and R3 share the value 10, so they compare equal and converting 10 back to
            /// this enum cannot tell them apart.
            /// </summary>
            SylavioVersionR1 = 10,             // Release 1.0 Version, 正式版 1.0
            SylavioVersionR2 = 10,             // Release 2.0 Version, 正式版 2.0
            SylavioVersionR3 = 10,             // Release 3.0 Version, 正式版 3.0
        }

        /// <summary>
        /// These constants repeat the enum values as plain ints and have to be kept in step with
        /// the enum by hand.
        /// </summary>
        public const int SylavioVersionBasis = 2201;     // Basic Version, 基本版
        public const int SylavioVersionView = 2203;      // View Version, 鑑賞版
        public const int SylavioVersionMember = 2205;    // Member Version, 會員版
        public const int SylavioVersionVogue = 2207;     // Vogue Version, 流行版
        public const int SylavioVersionStandard = 2209;  // Standard Version, 標準版
        public const int SylavioVersionGreat = 2211;     // Great Version, 偉大版
        public const int SylavioVersionLuxury = 2213;    // Luxury Version, 豪華版

        // 以下的版本是 Carpa.Web.Script 的版本
        public const int SylavioVersionRespect = 8;         // (Carpa.Web), 尊敬版本
        public const int SylavioVersionShock = 9;           // 震撼版本
        public const int SylavioVersionR1 = 10;             // Release 1.0 Version, 正式版 1.0
        public const int SylavioVersionR2 = 10;             // Release 2.0 Version, 正式版 2.0
        public const int SylavioVersionR3 = 10;             // Release 3.0 Version, 正式版 3.0
    }
}
