/*
 * Holds the red, green and blue LED states, the blink pattern and the layer number, and validates
 * each against its TLEnum type when it is set. MakeSendCMD serializes them into an eleven-byte
 * LED-set telegram with TLCommand's size-field and checksum helpers. The layer byte comes first in
 * the data, even though it is declared last among the properties.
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
    public class LedSetting : TLCommand, IVbaLedsetting
    {
        /// <summary>
        /// Eleven bytes: ESC, command, two size bytes, five data bytes, checksum and CR.
        /// </summary>
        private const Int32 SEND_CMD_SIZE = 11;
        private const UInt16 SEND_DATA_SIZE = 5;
        private const Int32 RSP_ALL_SIZE = 7;
        private const UInt16 RSP_DATA_SIZE = 1;

        /// <summary>
        /// Each field stores the byte value of its enum, and MakeSendCMD copies it unchanged into
        /// the data area.
        /// </summary>
        private byte _bRedStatus;
        private byte _bGreenStatus;
        private byte _bBlueStatus;
        private byte _bPattern;
        private byte _bLayerNo;

        public LedSetting()
        {
            // Zero is defined in LED, LED_PTN and LED_LYE (OFF, OFF, ONE), so a new instance
            // describes layer ONE with all colours off and no blinking.
            _bRedStatus = 0;
            _bGreenStatus = 0;
            _bBlueStatus = 0;
            _bPattern = 0;
            _bLayerNo = 0;
            _ErrMessage = "";
        }

        public EZ_USB.TLComLib.TLEnum.LED RedStatus
        {
            get
            {
                return (EZ_USB.TLComLib.TLEnum.LED)_bRedStatus;
            }

            set
            {
                // Enum.IsDefined accepts only 0, 1 and 2 for LED. Assigning (LED)3 throws
                // TLCfgException with ERROR_CLASS_PROPERTY_RANGEOVER and leaves the previous value
                // in place.
                if (System.Enum.IsDefined(typeof(EZ_USB.TLComLib.TLEnum.LED), value))
                {
                    _bRedStatus = (byte)value;
                }
                else
                {
                    throw new TLCfgException("赤色LEDの設定値が範囲外です。 設定値：" + value.ToString(), TLCfgErrDefine.ERROR_CLASS_PROPERTY_RANGEOVER);
                }
            }
        }

        public EZ_USB.TLComLib.TLEnum.LED GreenStatus
        {
            get
            {
                return (EZ_USB.TLComLib.TLEnum.LED)_bGreenStatus;
            }

            set
            {
                if (System.Enum.IsDefined(typeof(EZ_USB.TLComLib.TLEnum.LED), value))
                {
                    _bGreenStatus = (byte)value;
                }
                else
                {
                    throw new TLCfgException("緑色LEDの設定値が範囲外です。 設定値：" + value.ToString(), TLCfgErrDefine.ERROR_CLASS_PROPERTY_RANGEOVER);
                }
            }
        }

        public EZ_USB.TLComLib.TLEnum.LED BlueStatus
        {
            get
            {
                return (EZ_USB.TLComLib.TLEnum.LED)_bBlueStatus;
            }

            set
            {
                if (System.Enum.IsDefined(typeof(EZ_USB.TLComLib.TLEnum.LED), value))
                {
                    _bBlueStatus = (byte)value;
                }
                else
                {
                    throw new TLCfgException("青色LEDの設定値が範囲外です。 設定値：" + value.ToString(), TLCfgErrDefine.ERROR_CLASS_PROPERTY_RANGEOVER);
                }
            }
        }


        public EZ_USB.TLComLib.TLEnum.LED_PTN Pattern
        {
            get
            {
                return (EZ_USB.TLComLib.TLEnum.LED_PTN)_bPattern;
            }

            set
            {
                // LED_PTN defines only 0 to 3; any other value throws before the field changes.
                if (System.Enum.IsDefined(typeof(EZ_USB.TLComLib.TLEnum.LED_PTN), value))
                {
                    _bPattern = (byte)value;
                }
                else
                {
                    throw new TLCfgException("LEDの点滅パターンの設定値が範囲外です。 設定値：" + value.ToString(), TLCfgErrDefine.ERROR_CLASS_PROPERTY_RANGEOVER);
                }
            }
        }

        public EZ_USB.TLComLib.TLEnum.LED_LYE LayerNo
        {
            get
            {
                return (EZ_USB.TLComLib.TLEnum.LED_LYE)_bLayerNo;
            }

            set
            {
                // LED_LYE defines 0 to 2 (ONE, TWO, THREE), so the stored byte is one less than
                // the layer word.
                if (System.Enum.IsDefined(typeof(EZ_USB.TLComLib.TLEnum.LED_LYE), value))
                {
                    _bLayerNo = (byte)value;
                }
                else
                {
                    throw new TLCfgException("レイヤーナンバーの設定値が範囲外です。 設定値：" + value.ToString(), TLCfgErrDefine.ERROR_CLASS_PROPERTY_RANGEOVER);
                }
            }
        }

        /// <summary>
        /// デバイスに送信する電文を作る
        /// </summary>
        /// <returns></returns>
        protected override byte[] MakeSendCMD()
        {
            byte[] bResult = new byte[SEND_CMD_SIZE];
            // Eight bytes: the command, both size bytes and the five data bytes, i.e. everything
            // between ESC and the checksum.
            byte[] bCheckTarget = new byte[SEND_CMD_SIZE - 3];

            // PKT_START_ESC
            bResult[ESC_OFFSET] = PKT_START_ESC;    //ESC

            // CMD
            bResult[CMD_OFFSET] = CMD_LED_SGLSET;

            // DataSize
            convByteOrder(SEND_DATA_SIZE).CopyTo(bResult, DATASIZE_OFFSET);

            // Data
            bResult[4] = _bLayerNo;
            // The data order is layer, red, green, blue, pattern. Moving these assignments changes
            // which value lands in each data slot of the telegram.
            bResult[5] = _bRedStatus;
            bResult[6] = _bGreenStatus;
            bResult[7] = _bBlueStatus;
            bResult[8] = _bPattern;

            // CheckSum
            Array.Copy(bResult, CMD_OFFSET, bCheckTarget, 0, bCheckTarget.Length);
            // Example: layer TWO, red ON, green OFF, blue DUTY and pattern BLINK_1 give 1B 01 00
            // 05 01 01 00 02 02. The sum 01+00+05+01+01+00+02+02 = 0C becomes byte 9, and byte 10
            // is 0D.
            bResult[9] = CreateCheckSum(bCheckTarget, bCheckTarget.Length);

            // CR
            bResult[10] = PKT_END_CR;

            return bResult;
        }
    }
}
