/*
 * Reads back the device's LED or buzzer status for the chosen Kind. A caller sets Kind, and
 * MakeSendCMD builds a request carrying that one kind byte. CheckResponse validates the reply's
 * frame and then, in this class's override, its ACK and value ranges. SetResponse copies the
 * reply's bytes into private fields, which the read-only properties cast back to enums. Kind
 * steers both the request and the parsing, so it must hold the same value from sending until
 * SetResponse has run.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;     //Guid属性や、ComVisible属性を使用する際に必要

namespace EZ_USB.TLComLib.LEDControl
{
    //インターフェースを自動的に作成せず、
    //明示的にインターフェースを指定している
    //これ以外は、ClassInterfaceType.AutoDispatchが初期値
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    public class StatusRead : TLCommand, IVbaResultsetting
    {
        private const Int32 SEND_CMD_SIZE = 7;
        private const UInt16 SEND_DATA_SIZE = 1;

        /// <summary>
        /// Full LED reply: header 4, ACK 1, data 5, checksum 1, CR 1, giving 12. The buzzer reply
        /// is 4 + 1 + 3 + 2 = 10.
        /// </summary>
        private const Int32 REC_RSP_LED_SIZE = 12;
        /// <summary>
        /// These two sizes are declared alongside the full reply lengths but are not read anywhere
        /// in this class.
        /// </summary>
        private const Int32 REC_RSP_LED_RSIZE = 6;
        private const Int32 REC_RSP_BUZ_SIZE = 10;
        private const Int32 REC_RSP_BUZ_RSIZE = 4;

        /// <summary>
        /// Each read fills only one group of fields. An LED read leaves the buzzer fields
        /// untouched, and a buzzer read leaves the LED fields untouched, so the other group keeps
        /// its earlier values.
        /// </summary>
        private byte _bRedStatus;
        private byte _bGreenStatus;
        private byte _bBlueStatus;
        private byte _bLedPattern;
        private byte _bTone;
        private byte _bVolume;
        private byte _bBuzPattern;
        /// <summary>
        /// Stores the kind selected through the Kind setter. Its value is the single data byte of
        /// the request.
        /// </summary>
        private byte _bKind;

        /// <summary>
        /// Every field starts at 0, so each property returns the enum member for 0 until a reply
        /// has been parsed.
        /// </summary>
        public StatusRead()
        {
            _bRedStatus = 0;
            _bGreenStatus = 0;
            _bBlueStatus = 0;
            _bLedPattern = 0;
            _bTone = 0;
            _bVolume = 0;
            _bBuzPattern = 0;
            _bKind = 0;

            _ErrMessage = "";
        }

        // Setterを持たないプロパティ（Getterのみ）
        public EZ_USB.TLComLib.TLEnum.LED RedStatus
        {
            // The getters cast stored bytes without checking them. The values are known to be in
            // range only if the reply passed CheckResponse before SetResponse copied it.
            get
            {
                return (EZ_USB.TLComLib.TLEnum.LED)_bRedStatus;
            }
        }

        public EZ_USB.TLComLib.TLEnum.LED GreenStatus
        {
            get
            {
                return (EZ_USB.TLComLib.TLEnum.LED)_bGreenStatus;
            }
        }

        public EZ_USB.TLComLib.TLEnum.LED BlueStatus
        {
            get
            {
                return (EZ_USB.TLComLib.TLEnum.LED)_bBlueStatus;
            }
        }


        public EZ_USB.TLComLib.TLEnum.LED_PTN LedPattern
        {
            get
            {
                return (EZ_USB.TLComLib.TLEnum.LED_PTN)_bLedPattern;
            }
        }

        public EZ_USB.TLComLib.TLEnum.BZR_TON Tone
        {
            get
            {
                return (EZ_USB.TLComLib.TLEnum.BZR_TON)_bTone;
            }
        }

        public EZ_USB.TLComLib.TLEnum.BZR_VOL Volume
        {
            get
            {
                return (EZ_USB.TLComLib.TLEnum.BZR_VOL)_bVolume;
            }
        }

        public EZ_USB.TLComLib.TLEnum.BZR_PTN BuzPattern
        {
            get
            {
                return (EZ_USB.TLComLib.TLEnum.BZR_PTN)_bBuzPattern;
            }
        }

        /// <summary>
        /// Kind chooses both the request sent and how the reply is parsed. It must not change
        /// between sending and handling the response.
        /// </summary>
        public EZ_USB.TLComLib.TLEnum.SRD_KND Kind
        {
            get
            {
                return (EZ_USB.TLComLib.TLEnum.SRD_KND)_bKind;
            }

            set
            {
                // An undefined value throws before anything is stored, so the previous kind stays
                // in effect.
                if (System.Enum.IsDefined(typeof(EZ_USB.TLComLib.TLEnum.SRD_KND), value))
                {
                    _bKind = (byte)value;
                }
                else
                {
                    throw new TLCfgException("読み出すステータスの種類が範囲外です。 設定値：" + value.ToString(), TLCfgErrDefine.ERROR_CLASS_PROPERTY_RANGEOVER);
                }
            }
        }

        /// <summary>
        /// デバイスに送信する電文を作る
        /// </summary>
        /// <returns></returns>
        protected override byte[] MakeSendCMD()
        {
            // The frame is ESC, CMD, size(2), one kind byte, checksum and CR, giving 7 bytes.
            byte[] bResult = new byte[SEND_CMD_SIZE];
            // Four bytes are summed: CMD, the two size bytes and the kind byte. That gives 7 - 3 =
            // 4.
            byte[] bCheckTarget = new byte[SEND_CMD_SIZE - 3];

            // PKT_START_ESC
            bResult[ESC_OFFSET] = PKT_START_ESC;    //ESC

            // CMD
            bResult[CMD_OFFSET] = CMD_STS_READ;

            // DataSize
            convByteOrder(SEND_DATA_SIZE).CopyTo(bResult, DATASIZE_OFFSET);


            // Data 
            bResult[4] = _bKind;

            // CheckSum
            Array.Copy(bResult, CMD_OFFSET, bCheckTarget, 0, bCheckTarget.Length);
            // For example, CMD 0x03 with size 0x00 0x01 and kind 0 gives 0x03 + 0x00 + 0x01 + 0x00
            // = 0x04.
            bResult[5] = CreateCheckSum(bCheckTarget, bCheckTarget.Length);

            // CR
            bResult[6] = PKT_END_CR;

            return bResult;
        }

        /// <summary>
        /// レスポンスを受信し、結果をパラメータへ設定する
        /// </summary>
        /// <param name="response"></param>
        public override void SetResponse(byte[] response)
        {
            // Offsets assume an ACK at offset 4. For LEDs, offset 5 is skipped and red starts at
            // 6. For the buzzer, tone is at 5.
            switch (Kind)
            {
                // All three LED kinds are parsed with the same layout. Only the request byte
                // differs between them.
                case TLEnum.SRD_KND.LED_01:
                case TLEnum.SRD_KND.LED_02:
                case TLEnum.SRD_KND.LED_03:
                    // These indexes must match those checked in CheckResponse_ParameterValues:
                    // RPY_OFFSET + 2 to + 5 is 6 to 9.
                    _bRedStatus = response[6];
                    _bGreenStatus = response[7];
                    _bBlueStatus = response[8];
                    // The reads go up to offset 9, so the reply must be at least the 12-byte LED
                    // reply.
                    _bLedPattern = response[9];
                    break;
                case TLEnum.SRD_KND.BUZZER:
                    // The buzzer fields at offsets 5 to 7 match RPY_OFFSET + 1 to + 3 in the check
                    // below.
                    _bTone = response[5];
                    _bVolume = response[6];
                    // The reads go up to offset 7, which falls within the 10-byte buzzer reply.
                    _bBuzPattern = response[7];
                    break;
                // For any other kind no field changes, so the properties keep returning their
                // previous values.
                default:
                    //タワーライト制御部で、Kindの値をチェックするため、
                    //ここではパラメータを取得しない。何もしない。
                    break;
            }
        }

        /// <summary>
        /// The ACK is checked first so that a failure reply is not parsed as status data.
        /// </summary>
        protected override void CheckResponse_ParameterValues(byte[] response)
        {
            //応答電文を解析する。
            //1.レスポンス結果（ACK/NAK）の確認を実施する。
            if (response[RPY_OFFSET] != RSP_RPY_ACK) throw new TLCfgException("受信データ(レスポンス)の解析エラー。デバイスからのレスポンス結果が失敗で返ってきた。", TLCfgErrDefine.ERROR_USBCOM_RES_NACK);

            //2.Dataを解析する。
            switch (Kind)
            {
                // The byte at RPY_OFFSET + 1 (offset 5) is not validated. Red, green, blue and
                // pattern are checked at offsets 6 to 9.
                case TLEnum.SRD_KND.LED_01:
                case TLEnum.SRD_KND.LED_02:
                case TLEnum.SRD_KND.LED_03:
                    //定義されているRed、Green、Blue、LED Patternをチェック
                    if (!System.Enum.IsDefined(typeof(TLEnum.LED), response[RPY_OFFSET + 2]))
                        throw new TLCfgException("LED(Red)の読出値が異常値です。(StatusRead)", TLCfgErrDefine.ERROR_USBCOM_RES_LEDSTS_READ);
                    if (!System.Enum.IsDefined(typeof(TLEnum.LED), response[RPY_OFFSET + 3]))
                        throw new TLCfgException("LED(Green)の読出値が異常値です。(StatusRead)", TLCfgErrDefine.ERROR_USBCOM_RES_LEDSTS_READ);
                    if (!System.Enum.IsDefined(typeof(TLEnum.LED), response[RPY_OFFSET + 4]))
                        throw new TLCfgException("LED(Blue)の読出値が異常値です。(StatusRead)", TLCfgErrDefine.ERROR_USBCOM_RES_LEDSTS_READ);
                    // The pattern is checked against LED_PTN rather than LED, which matches the
                    // type of the LedPattern property.
                    if (!System.Enum.IsDefined(typeof(TLEnum.LED_PTN), response[RPY_OFFSET + 5]))
                        throw new TLCfgException("LED(Pattern)の読出値が異常値です。(StatusRead)", TLCfgErrDefine.ERROR_USBCOM_RES_LEDSTS_READ);
                    break;

                // The buzzer data begins right after the ACK: tone, volume and pattern sit at
                // offsets 5, 6 and 7.
                case TLEnum.SRD_KND.BUZZER:
                    //定義されているTone,Volume,Patternをチェック
                    if (!System.Enum.IsDefined(typeof(TLEnum.BZR_TON), response[RPY_OFFSET + 1]))
                        throw new TLCfgException("Buzzer(Tone)の読出値が異常値です。(StatusRead)", TLCfgErrDefine.ERROR_USBCOM_RES_BUZSTS_READ);
                    if (!System.Enum.IsDefined(typeof(TLEnum.BZR_VOL), response[RPY_OFFSET + 2]))
                        throw new TLCfgException("Buzzer(Volume)の読出値が異常値です。(StatusRead)", TLCfgErrDefine.ERROR_USBCOM_RES_BUZSTS_READ);
                    if (!System.Enum.IsDefined(typeof(TLEnum.BZR_PTN), response[RPY_OFFSET + 3]))
                        throw new TLCfgException("Buzzer(Pattern)の読出値が異常値です。(StatusRead)", TLCfgErrDefine.ERROR_USBCOM_RES_BUZSTS_READ);
                    break;

                // Other kinds pass after only the ACK check above, so no range error can stop them
                // here.
                default:
                    //レスポンスが無いコマンドの場合は、何もしない。
                    //それ以外はレスポンスを解析しない。読み出し値の関係でエラーになると
                    //その後の処理ができなくなるから。
                    break;
            }
        }
    }
}
