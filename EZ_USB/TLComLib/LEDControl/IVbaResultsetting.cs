/*
 * Dual COM interface for reading device status: Kind is the only writable member and selects what
 * to read; the other getters expose LED and buzzer values.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace EZ_USB.TLComLib.LEDControl
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IVbaResultsetting
    {
        [Description("読み出すステータスの種類")]
        TLEnum.SRD_KND Kind { get; set; }

        [Description("赤色LEDの読み込み値")]
        TLEnum.LED RedStatus { get; }

        [Description("緑色LEDの読み込み値")]
        TLEnum.LED GreenStatus { get; }

        [Description("青色LEDの読み込み値")]
        TLEnum.LED BlueStatus { get; }

        /// <summary>
        /// Named LedPattern and BuzPattern rather than Pattern, because this one interface holds
        /// both patterns.
        /// </summary>
        [Description("LEDの点滅パターンの読み込み値")]
        TLEnum.LED_PTN LedPattern { get; }

        [Description("音程の読み込み値")]
        TLEnum.BZR_TON Tone { get; }

        [Description("音量の読み込み値")]
        TLEnum.BZR_VOL Volume { get; }

        [Description("Buzzerの鳴動パターンの読み込み値")]
        TLEnum.BZR_PTN BuzPattern { get; }
    }
}
