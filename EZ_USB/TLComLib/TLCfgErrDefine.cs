/*
 * Defines the numeric error codes carried by TLCfgException, grouped by their upper bits:
 * 0x01000000 for application errors, 0x01100000 for the property range error, and 0x010000xx for
 * USB communication and response errors.
 */
namespace EZ_USB.TLComLib
{
    /// <summary>
    /// タワーライトのエラー定義クラス
    /// </summary>
    public class TLCfgErrDefine
    {
        public TLCfgErrDefine()
        {
        }

        public static uint SUCCESS = 0x000000;
        public static uint ERROR_APPLI_EXCEPTION = 0x01000000;

        /// <summary>
        /// LedSetting and BuzzerSetting use this code in their enum-checked property setters.
        /// </summary>
        public static uint ERROR_CLASS_PROPERTY_RANGEOVER = 0x01100000;

        public static uint ERROR_USBCOM_NULL = 0x01000001;
        public static uint ERROR_USBCOM_NOTOPEN = 0x01000002;
        public static uint ERROR_USBCOM_BUFERROR = 0x01000003;
        public static uint ERROR_USBCOM_CONSTRUCT = 0x01000018;
        public static uint ERROR_USBCOM_TIMEOUT = 0x01000004;

        public static uint ERROR_USBCOM_RES_LEDSIZE = 0x01000005;
        public static uint ERROR_USBCOM_RES_LEDCHKSUM = 0x01000006;
        public static uint ERROR_USBCOM_RES_LEDSTS_READ = 0x01000007;
        public static uint ERROR_USBCOM_RES_BUZSIZE = 0x01000008;
        public static uint ERROR_USBCOM_RES_BUZCHKSUM = 0x01000009;
        public static uint ERROR_USBCOM_RES_BUZSTS_READ = 0x01000010;
        public static uint ERROR_USBCOM_RES_PTN_READSIZE = 0x01000011;
        public static uint ERROR_USBCOM_RES_PTN_READCHKSUM = 0x01000012;
        public static uint ERROR_USBCOM_RES_PTN_READSTS_READ = 0x01000013;
        public static uint ERROR_USBCOM_RES_CFG_RD_KIND1 = 0x01000014;
        public static uint ERROR_USBCOM_RES_CFG_RD_KIND2 = 0x01000015;
        /// <summary>
        /// TLCommand uses this code for every framing fault in a reply: length too short, wrong
        /// ESC, size mismatch, wrong checksum or missing CR.
        /// </summary>
        public static uint ERROR_USBCOM_RES_FORMAT = 0x01000016;
        /// <summary>
        /// Used when the reply's first data byte is not ACK.
        /// </summary>
        public static uint ERROR_USBCOM_RES_NACK = 0x01000017;
    }
}
