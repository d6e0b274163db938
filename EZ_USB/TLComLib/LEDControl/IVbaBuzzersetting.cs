/*
 * Dual COM interface carrying a buzzer's tone, volume and pattern as readable and writable TLEnum
 * values.
 */
using System.ComponentModel;


using System.Runtime.InteropServices;
using EZ_USB.TLComLib.LEDControl;


namespace EZ_USB.TLComLib.LEDControl
{
    /// <summary>
    /// Dual lets scripting clients bind late while compiled clients call through the vtable.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IVbaBuzzersetting
    {
        [Description("音程の設定値")]
        TLEnum.BZR_TON Tone { get; set; }

        [Description("音量の設定値")]
        TLEnum.BZR_VOL Volume { get; set; }
        
        [Description("鳴動パターンの設定値")]
        TLEnum.BZR_PTN Pattern { get; set; }
    }
}
