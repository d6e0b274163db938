/*
 * Holds the buzzer's tone, volume and pattern, and checks each value against its TLEnum type when
 * it is assigned. MakeSendCMD turns them into a nine-byte buzzer-set telegram, using the framing
 * and checksum helpers of TLCommand.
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
    public class BuzzerSetting : TLCommand, IVbaBuzzersetting
    {
        /// <summary>
        /// Nine bytes: ESC, command, two size bytes, three data bytes, checksum and CR.
        /// SEND_DATA_SIZE is the count of three data bytes that goes into the size field.
        /// </summary>
        private const Int32 SEND_CMD_SIZE = 9;
        private const UInt16 SEND_DATA_SIZE = 3;
        private const Int32 RSP_ALL_SIZE = 7;
        private const UInt16 RSP_DATA_SIZE = 1;

        /// <summary>
        /// Each field holds the raw enum byte, which MakeSendCMD copies unchanged into the data
        /// area in tone, volume, pattern order.
        /// </summary>
        private byte _bTone;
        private byte _bVolume;
        private byte _bPattern;

        public BuzzerSetting()
        {
            // Zero is a defined member of each enum (HI, BIG, OFF), so an instance that is never
            // configured sends high tone, big volume and pattern OFF.
            _bTone = 0;
            _bVolume = 0;
            _bPattern = 0;

            _ErrMessage = "";
        }

        public EZ_USB.TLComLib.TLEnum.BZR_TON Tone
        {
            get
            {
                return (EZ_USB.TLComLib.TLEnum.BZR_TON)_bTone;
            }

            set
            {
                // Enum.IsDefined rejects any cast value outside the listed members, such as
                // (BZR_TON)2, so that byte never reaches the telegram; the exception carries
                // ERROR_CLASS_PROPERTY_RANGEOVER and the field keeps its old value.
                if (System.Enum.IsDefined(typeof(EZ_USB.TLComLib.TLEnum.BZR_TON), value))
                {
                    _bTone = (byte)value;
                }
                else
                {
                    throw new TLCfgException("音程の設定値が範囲外です。 設定値：" + value.ToString(), TLCfgErrDefine.ERROR_CLASS_PROPERTY_RANGEOVER);
                }
            }
        }

        public EZ_USB.TLComLib.TLEnum.BZR_VOL Volume
        {
            get
            {
                return (EZ_USB.TLComLib.TLEnum.BZR_VOL)_bVolume;
            }

            set
            {
                if (System.Enum.IsDefined(typeof(EZ_USB.TLComLib.TLEnum.BZR_VOL), value))
                {
                    _bVolume = (byte)value;
                }
                else
                {
                    throw new TLCfgException("音量の設定値が範囲外です。 設定値：" + value.ToString(), TLCfgErrDefine.ERROR_CLASS_PROPERTY_RANGEOVER);
                }
            }
        }

        public EZ_USB.TLComLib.TLEnum.BZR_PTN Pattern
        {
            get
            {
                return (EZ_USB.TLComLib.TLEnum.BZR_PTN)_bPattern;
            }

            set
            {
                if (System.Enum.IsDefined(typeof(EZ_USB.TLComLib.TLEnum.BZR_PTN), value))
                {
                    _bPattern = (byte)value;
                }
                else
                {
                    throw new TLCfgException("鳴動パターンの設定値が範囲外です。 設定値：" + value.ToString(), TLCfgErrDefine.ERROR_CLASS_PROPERTY_RANGEOVER);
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
            // Six bytes: the command, both size bytes and the three data bytes. ESC, checksum and
            // CR are left out of the sum.
            byte[] bCheckTarget = new byte[SEND_CMD_SIZE - 3];

            // PKT_START_ESC
            bResult[ESC_OFFSET] = PKT_START_ESC;    //ESC

            // CMD
            bResult[CMD_OFFSET] = CMD_BZR_SGLSET;

            // DataSize
            convByteOrder(SEND_DATA_SIZE).CopyTo(bResult, DATASIZE_OFFSET);

            // Data
            bResult[4] = _bTone;
            bResult[5] = _bVolume;
            bResult[6] = _bPattern;

            // CheckSum
            Array.Copy(bResult, CMD_OFFSET, bCheckTarget, 0, bCheckTarget.Length);
            // Example: tone LOW, volume MID and pattern PTN_2 give 1B 02 00 03 01 01 02. The
            // checksum is 02+00+03+01+01+02 = 09, followed by 0D.
            bResult[7] = CreateCheckSum(bCheckTarget, bCheckTarget.Length);

            // CR
            bResult[8] = PKT_END_CR;

            return bResult;
        }
    }
}
