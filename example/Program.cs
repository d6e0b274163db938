/*
 * Drives the tower light from start to finish: opens it with everything reset, lights a colour on
 * each of three layers and starts the buzzer, reads each layer and the buzzer back, then clears,
 * disposes and unloads LansaNex.dll. Any TLCfgException along the way is printed with its ErrorID.
 */
using System;
using EZ_USB;
using EZ_USB.TLComLib;
using EZ_USB.TLComLib.LEDControl;

namespace Example
{
    // Uses the tower light the way a VBA macro does.
    class Program
    {
        static void Main()
        {
            try
            {
                EZ_TLCom tl = new EZ_TLCom();
                // Results are only printed, not checked, so a failed Open does not stop the sends
                // below.
                Console.WriteLine("Open: " + tl.Open(true));
                Console.WriteLine("IsConnected: " + tl.IsConnected());

                tl.SendCMD(new LedSetting { LayerNo = TLEnum.LED_LYE.ONE, RedStatus = TLEnum.LED.ON, Pattern = TLEnum.LED_PTN.ON });
                tl.SendCMD(new LedSetting { LayerNo = TLEnum.LED_LYE.TWO, GreenStatus = TLEnum.LED.ON, Pattern = TLEnum.LED_PTN.BLINK_1 });
                tl.SendCMD(new LedSetting { LayerNo = TLEnum.LED_LYE.THREE, BlueStatus = TLEnum.LED.ON, Pattern = TLEnum.LED_PTN.ON });
                tl.SendCMD(new BuzzerSetting { Tone = TLEnum.BZR_TON.HI, Volume = TLEnum.BZR_VOL.MID, Pattern = TLEnum.BZR_PTN.PTN_1 });

                foreach (TLEnum.SRD_KND kind in new[] { TLEnum.SRD_KND.LED_01, TLEnum.SRD_KND.LED_02, TLEnum.SRD_KND.LED_03 })
                {
                    StatusRead status = new StatusRead { Kind = kind };
                    // SendCMD fills in the StatusRead it is given, so its fields are read after
                    // the call.
                    tl.SendCMD(status);
                    Console.WriteLine($"{kind}: red {status.RedStatus}, green {status.GreenStatus}, blue {status.BlueStatus}, pattern {status.LedPattern}");
                }
                StatusRead buzzer = new StatusRead { Kind = TLEnum.SRD_KND.BUZZER };
                tl.SendCMD(buzzer);
                Console.WriteLine($"BUZZER: tone {buzzer.Tone}, volume {buzzer.Volume}, pattern {buzzer.BuzPattern}");

                tl.ClearTL();
                tl.Dispose();
                EZ_TLCom.UnloadModule("LansaNex.dll");
            }
            catch (TLCfgException ex)
            {
                // X8 pads the ErrorID to eight hex digits.
                Console.WriteLine($"{ex.Message} (ErrorID 0x{ex.ErrorID:X8})");
            }
        }
    }
}
