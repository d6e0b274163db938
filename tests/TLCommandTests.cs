/*
 * Tests the command classes without a device: TLCfgErrDefine's codes are distinct, setters refuse
 * undefined enum values and keep the old one, and CheckResponse rejects reply frames with bad
 * framing, a NAK or undefined status values. Reply builds well-formed frames that tests then
 * corrupt.
 */
using System;
using System.Collections.Generic;
using EZ_USB.TLComLib;
using EZ_USB.TLComLib.LEDControl;
using Xunit;

namespace EZ_USB.Tests
{
    public class TLCommandTests
    {
        internal static void AssertError(uint errorId, Action action)
        {
            // Assert.Throws passes only for exactly TLCfgException, not a subclass, and the
            // ErrorID must match too.
            Assert.Equal(errorId, Assert.Throws<TLCfgException>(action).ErrorID);
        }

        // A reply frame: ESC, command, data length (high byte first), data, checksum, CR.
        static byte[] Reply(byte command, params byte[] data)
        {
            byte[] frame = new byte[data.Length + 6];
            frame[0] = 0x1B;
            frame[1] = command;
            frame[2] = (byte)(data.Length >> 8);
            frame[3] = (byte)data.Length;
            data.CopyTo(frame, 4);
            // The checksum is the byte sum from the command through the data, leaving out ESC and
            // wrapping at 256; Reply(0x01, 0x06) gives 1B 01 00 01 06 08 0D, where 08 =
            // 01+00+01+06.
            for (int i = 1; i < frame.Length - 2; i++) frame[frame.Length - 2] += frame[i];
            frame[frame.Length - 1] = 0x0D;
            return frame;
        }

        [Fact]
        public void ErrorCodesTellEachFailureApart()
        {
            // Callers compare TLCfgException.ErrorID by value.
            uint[] codes = Array.ConvertAll(typeof(TLCfgErrDefine).GetFields(), field => (uint)field.GetValue(null));
            // Each public field is read as a uint constant; two equal values make the set smaller
            // than the array.
            Assert.Equal(codes.Length, new HashSet<uint>(codes).Count);
        }

        [Fact]
        public void SettingsRefuseOutOfRangeValuesAndKeepTheOldOne()
        {
            LedSetting led = new LedSetting { LayerNo = TLEnum.LED_LYE.THREE, RedStatus = TLEnum.LED.DUTY };
            BuzzerSetting buzzer = new BuzzerSetting { Volume = TLEnum.BZR_VOL.SML };
            StatusRead status = new StatusRead { Kind = TLEnum.SRD_KND.BUZZER };

            AssertError(TLCfgErrDefine.ERROR_CLASS_PROPERTY_RANGEOVER, () => led.LayerNo = (TLEnum.LED_LYE)3);
            AssertError(TLCfgErrDefine.ERROR_CLASS_PROPERTY_RANGEOVER, () => led.RedStatus = (TLEnum.LED)3);
            AssertError(TLCfgErrDefine.ERROR_CLASS_PROPERTY_RANGEOVER, () => buzzer.Volume = (TLEnum.BZR_VOL)3);
            AssertError(TLCfgErrDefine.ERROR_CLASS_PROPERTY_RANGEOVER, () => status.Kind = (TLEnum.SRD_KND)4);
            // The failed assignments must leave each earlier value in place.
            Assert.Equal(TLEnum.LED_LYE.THREE, led.LayerNo);
            Assert.Equal(TLEnum.LED.DUTY, led.RedStatus);
            Assert.Equal(TLEnum.BZR_VOL.SML, buzzer.Volume);
            Assert.Equal(TLEnum.SRD_KND.BUZZER, status.Kind);
        }

        [Fact]
        public void CheckResponseRefusesMalformedFrames()
        {
            LedSetting led = new LedSetting();
            led.CheckResponse(Reply(0x01, 0x06));

            // Against 1B 01 00 01 06 08 0D each row sets one wrong byte: ESC to 1A, length 1 to 2,
            // checksum 08 to 00, CR to 0A.
            int[,] faults = { { 0, 0x1A }, { 3, 0x02 }, { 5, 0x00 }, { 6, 0x0A } }; // ESC, length, checksum, CR
            for (int i = 0; i < faults.GetLength(0); i++)
            {
                // A fresh frame per case, so only one byte is ever wrong.
                byte[] reply = Reply(0x01, 0x06);
                reply[faults[i, 0]] = (byte)faults[i, 1];
                AssertError(TLCfgErrDefine.ERROR_USBCOM_RES_FORMAT, () => led.CheckResponse(reply));
            }
        }

        [Fact]
        public void CheckResponseRefusesNakAndUndefinedStatusValues()
        {
            // 0x15 is ASCII NAK, where a well-formed reply carries 0x06, ACK.
            AssertError(TLCfgErrDefine.ERROR_USBCOM_RES_NACK, () => new BuzzerSetting().CheckResponse(Reply(0x02, 0x15)));

            StatusRead layer = new StatusRead { Kind = TLEnum.SRD_KND.LED_02 };
            // Both status frames are well-formed and begin with ACK, so the error comes from their
            // status bytes.
            AssertError(TLCfgErrDefine.ERROR_USBCOM_RES_LEDSTS_READ, () => layer.CheckResponse(Reply(0x03, 0x06, 0x01, 0x01, 0x03, 0x00, 0x00)));

            StatusRead buzzer = new StatusRead { Kind = TLEnum.SRD_KND.BUZZER };
            AssertError(TLCfgErrDefine.ERROR_USBCOM_RES_BUZSTS_READ, () => buzzer.CheckResponse(Reply(0x03, 0x06, 0x00, 0x05, 0x00)));
        }
    }
}
