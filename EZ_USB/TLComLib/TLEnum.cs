/*
 * Byte-backed enums whose numeric values are written unchanged into telegram data bytes. The
 * setters of LedSetting and BuzzerSetting check values with Enum.IsDefined against these types, so
 * adding or renumbering a member changes which bytes can be sent.
 */
using System.Runtime.InteropServices;

namespace EZ_USB.TLComLib
{
    /// <summary>
    /// パラメータ値に使用する列挙型を管理
    /// </summary>
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    public static class TLEnum
    {
        /// <summary>
        /// ブザー鳴動パターン
        /// </summary>
        [ComVisibleAttribute(true)]
        public enum BZR_PTN : byte
        {
            /// <summary>
            /// OFF is zero, the value a new BuzzerSetting starts with.
            /// </summary>
            OFF		= 0x00,
            PTN_1	= 0x01,
            PTN_2	= 0x02,
            PTN_3	= 0x03,
            PTN_4	= 0x04,
        }

        /// <summary>
        /// ブザー音程
        /// </summary>
        [ComVisibleAttribute(true)]
        public enum BZR_TON : byte
        {
            /// <summary>
            /// The lower value is the high tone: HI is 0 and LOW is 1.
            /// </summary>
            HI	= 0x00,
            LOW = 0x01,
        }

        /// <summary>
        /// ブザー音量
        /// </summary>
        [ComVisibleAttribute(true)]
        public enum BZR_VOL : byte
        {
            /// <summary>
            /// Volume runs from loudest at 0 to smallest at 2.
            /// </summary>
            BIG	= 0x00,
            MID = 0x01,
            SML = 0x02,
        }

        /// <summary>
        /// LED(Red/Blue/Green)の状態
        /// </summary>
        [ComVisibleAttribute(true)]
        public enum LED : byte
        {
            /// <summary>
            /// Shared by the red, green and blue fields of LedSetting; zero switches a colour off.
            /// </summary>
            OFF		= 0x00,
            ON		= 0x01,
            DUTY	= 0x02,
        }

        /// <summary>
        /// LED(ランプ)の点滅パターン
        /// </summary>
        [ComVisibleAttribute(true)]
        public enum LED_PTN : byte
        {
            OFF			= 0x00,
            ON			= 0x01,
            BLINK_1	    = 0x02,
            BLINK_2		= 0x03,
        }

        /// <summary>
        /// LED(ランプ)の表示をデフォルトの動作に戻す
        /// </summary>
        [ComVisibleAttribute(true)]
        public enum LED_LYE : byte
        {
            /// <summary>
            /// Layer numbers start at 0 for ONE.
            /// </summary>
            ONE	= 0x00,
            TWO	= 0x01,
            THREE = 0x02,
        }

        /// <summary>
        /// 読出し対象
        /// </summary>
        [ComVisibleAttribute(true)]
        public enum SRD_KND : byte
        {
            LED_01 = 0x00,
            LED_02 = 0x01,
            LED_03 = 0x02,
            BUZZER = 0x03,
        }
    }
}
