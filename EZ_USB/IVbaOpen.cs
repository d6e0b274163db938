/*
 * Declares the dual COM interface through which a client opens the tower-light connection, sends a
 * TLCommand telegram, clears the light, and queries the connection state and the last error code.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace EZ_USB
{
    /// <summary>
    /// タワーライトとの接続・送信用インターフェース
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IVbaOpen
    {
        [Description("オープン処理 true=タワーライト消灯消音")]
        bool Open(bool Initial);

        [Description("最後に発生したエラーコード")]
        int GetLastError();

        [Description("タワーライトクリア")]
        void ClearTL();

        [Description("制御コマンド電文を送信")]
        void SendCMD(EZ_USB.TLComLib.TLCommand Command);

        [Description("TL接続確認")]
        bool IsConnected();

        [Description("PC接続確認")]
        bool IsOpen();
    }
}
