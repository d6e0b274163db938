/*
 * Dual COM interface holding read-write LED settings: a TLEnum.LED state per red, green and blue
 * channel, a blink pattern and a layer.
 */
using System.ComponentModel;


using System.Runtime.InteropServices;
using EZ_USB.TLComLib.LEDControl;


namespace EZ_USB.TLComLib.LEDControl
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IVbaLedsetting
    {
        [Description("赤色LEDの設定値")]
        TLEnum.LED RedStatus { get; set; }

        [Description("緑色LEDの設定値")]
        TLEnum.LED GreenStatus { get; set; }

        [Description("青色LEDの設定値")]
        TLEnum.LED BlueStatus { get; set; }

        [Description("LEDの点滅パターンの設定値")]
        TLEnum.LED_PTN Pattern { get; set; }

        /// <summary>
        /// The layer is an enum value rather than a plain integer.
        /// </summary>
        [Description("レイヤーナンバー")]
        TLEnum.LED_LYE LayerNo { get; set; }
    }
}
