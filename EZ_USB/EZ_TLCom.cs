/*
 * Wraps one USB device session. The static constructor first writes an embedded native library
 * next to the working directory. Open then connects through mLansaNex with a device ID and
 * interface GUID parts, and SendCMD writes a TLCommand's bytes to the out pipe. When the command
 * expects a reply, SendCMD reads header plus body back through RecvResponseData. mIsOpen is the
 * shared state: Open sets it, while write, read, timeout failures and IsConnected finding no
 * device clear it, so Open must be called again before the next SendCMD.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Management;	// 検索用に使用
using EZ_USB.TLComLib;
using EZ_USB.TLComLib.LEDControl;

namespace EZ_USB
{
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    public class EZ_TLCom : IVbaOpen, IDisposable
    {
		/// <summary>
		/// Used by UnloadModule to release a loaded native module by its base address.
		/// </summary>
		[DllImport("kernel32", SetLastError=true)]
		static extern bool FreeLibrary(IntPtr hModule);

		/// <summary>
		/// Out pipe ID; reads use the same ID with bit 7 set (0x82), the USB IN-direction flag.
		/// </summary>
		private const byte PIPE_ID = 0x02;
		private const string DEVICEID = "Vid_16DE&Pid_000C";
		private const uint GUID_DATA1 = 0x58D07210;
		private const ushort GUID_DATA2 = 0x27C1;
		private const ushort GUID_DATA3 = 0x11DD;
		private const byte GUID_DATA4_0 = 0xBD;
		private const byte GUID_DATA4_1 = 0x0B;
		private const byte GUID_DATA4_2 = 0x08;
		private const byte GUID_DATA4_3 = 0;
		private const byte GUID_DATA4_4 = 0x20;
		private const byte GUID_DATA4_5 = 0x0C;
		private const byte GUID_DATA4_6 = 0x9A;
		private const byte GUID_DATA4_7 = 0x66;
		private const string RES_DLL_FILE_NAME = "LansaNex.dll";
		/// <summary>
		/// Response header length; bytes 2 and 3 hold the big-endian body length.
		/// </summary>
		private const int RES_HEADER_SIZE = 4;
		/// <summary>
		/// Extra bytes that follow the length-counted body and are read with it.
		/// </summary>
		private const int IDENTITYID_SIZE = 2;
		/// <summary>
		/// With TIMEOUT_INTERVAL this allows up to 1000 polls of 10 ms, about 10 s of sleeping,
		/// before a read gives up.
		/// </summary>
		private const int TIMEOUT_COUNT = 1000;
		private const int TIMEOUT_INTERVAL = 10;

        private MelneTix.LansaNex mLansaNex = null;
		private bool mIsOpen = false;
		private int mErrorCode = (int)TLComLib.TLCfgErrDefine.SUCCESS;
		private bool disposedValue;

		public EZ_TLCom()
		{
			mLansaNex = new MelneTix.LansaNex();
		}

		// static部 （クラスコンストラクタ）
		static EZ_TLCom()
		{
			// The path is relative, so it is checked and written in the current directory, and
			// only when the file is missing. An exception thrown here reaches callers wrapped in
			// TypeInitializationException, as with any static constructor.
			if ( false == File.Exists(RES_DLL_FILE_NAME))
			{
				// リソースからDLLを読み出す
				Byte[] DllByte = Properties.Resources.LansaNex;

				// DLLを展開させるfileStream生成
				FileStream fs = null;

				// write DLL
				try
				{
					// 実行ファイルにDLLを展開　実行ファイルと同じフォルダに読み込ませる
					fs = new FileStream(RES_DLL_FILE_NAME, FileMode.Create);
					fs.Write(DllByte, 0, DllByte.Length);
				}
				catch (Exception err)
				{
					throw new TLCfgException("DLL展開失敗" + " メッセージ：" + err.Message, TLCfgErrDefine.ERROR_APPLI_EXCEPTION);
				}
				finally
				{
					if (fs != null)
					{
						fs.Close();
					}
				}
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			// disposedValue makes a second call a no-op, which matters because the finalizer also
			// runs this path.
			if (!disposedValue)
			{
				mLansaNex.Dispose();
				// SendCMD checks for this null to reject use after disposal.
				mLansaNex	= null;
				disposedValue	= true;
			}
		}

		~EZ_TLCom()
		{
			// このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
			Dispose(disposing: false);
		}

		public void Dispose()
		{
			// このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
			Dispose(disposing: true);
		}

		/// <summary>
		/// アプリケーションの最終エラー内容を取得する
		/// </summary>
		/// <returns>エラーコード(エラーなし：SUCCESS)</returns>
		public int GetLastError()
		{
			return mErrorCode;
		}

		/// <summary>
		/// デバイスとのオープン状態確認
		/// </summary>
		/// <returns>オープン状態</returns>
		public bool IsOpen()
		{
			return mIsOpen;
		}

		/// <summary>
		/// ターミナルドライバとの接続
		/// </summary>
		/// <returns>成功：True/失敗：False</returns>
		public bool Open()
		{
			return Open(false);
		}

		/// <summary>
		/// ターミナルドライバとの接続
		/// </summary>
		/// <param name="Initial">初期値設定</param>
		/// <returns>成功：True/失敗：False</returns>
		public bool Open(bool Initial)
		{
			// Returns without re-checking the device, so a stale true holds until a failed
			// transfer or IsConnected clears it.
			if (true == IsOpen())
			{
				return true;
			}

			if (!File.Exists(RES_DLL_FILE_NAME))
			{
				throw new TLCfgException("アンマネージDLL読出し失敗", TLCfgErrDefine.ERROR_APPLI_EXCEPTION);
			}

			// DLLファイル作成後に通信をするので、少し経ってからデバイス接続を行う
			System.Threading.Thread.Sleep(1000);

			///////// デバイス接続開始
			mIsOpen = mLansaNex.Open(DEVICEID, GUID_DATA1, GUID_DATA2, GUID_DATA3, GUID_DATA4_0, GUID_DATA4_1, GUID_DATA4_2, GUID_DATA4_3, GUID_DATA4_4, GUID_DATA4_5, GUID_DATA4_6, GUID_DATA4_7);
			// Recorded whether or not the open succeeded, so GetLastError reflects this attempt.
			mErrorCode = (int)mLansaNex.GetLastError();

			if (true == mIsOpen && true == Initial)
			{
				// 接続完了したらターミナルレイヤーを初期化する
				ClearTL();
			}

			return mIsOpen;
		}

		// ターミナル初期化用 
		public void ClearTL()
		{
			try
			{
				// Each default LedSetting is sent once per layer ONE to THREE, followed by one
				// default BuzzerSetting. Any SendCMD failure, including not being open,
				// propagates.
				LedSetting led = new LedSetting();
				BuzzerSetting bz = new BuzzerSetting();

				led.LayerNo = TLEnum.LED_LYE.ONE;
				SendCMD(led);

				led.LayerNo = TLEnum.LED_LYE.TWO;
				SendCMD(led);

				led.LayerNo = TLEnum.LED_LYE.THREE;
				SendCMD(led);

				SendCMD(bz);
			}
			catch (Exception ex)
			{
				throw ex;
			}

			return;
		}

		/// <summary>
		///  コマンド送信
		/// </summary>
		public void SendCMD(TLCommand Command)
		{
			if (false == IsOpen())
			{
				throw new TLCfgException("デバイスとの未接続状態。", TLCfgErrDefine.ERROR_USBCOM_NOTOPEN);
			}

			// mLansaNex is null after Dispose.
			if (null == mLansaNex)
			{
				throw new TLCfgException("内部データが異常です。", TLCfgErrDefine.ERROR_USBCOM_NULL);
			}

			byte[] SendData = Command.MakeSendCommand();
			byte[] ResCmd;

			if (null == SendData)
			{
				throw new TLCfgException("送信コマンド用データが異常です。", TLCfgErrDefine.ERROR_USBCOM_BUFERROR);
			}

			if (0 == SendData.Length)
			{
				throw new TLCfgException("送信コマンド用データの作成に失敗しました。", TLCfgErrDefine.ERROR_USBCOM_BUFERROR);
			}

			// A failed write marks the session closed, so Open must be called again.
			if (false == mLansaNex.WritePipe(PIPE_ID, SendData))
			{
				mIsOpen = false;
				throw new TLCfgException("コマンド送信に失敗しました。", mLansaNex.GetLastError());
			}

			if (true == Command.hasResponse())
			{
				// CheckResponse and SetResponse both receive the combined header-plus-body array.
				ResCmd = RecvResponseData();
				Command.CheckResponse(ResCmd);
				Command.SetResponse(ResCmd);
			}

			return;
		}

		private byte[] RecvResponseData()
		{
			try
			{
				int ReadSize = 0;
				byte[] ResHeader = new byte[RES_HEADER_SIZE];
				int ResDataSize = 0;
				int ReadDataSize = 0;
				byte[] ResData = new byte[ResDataSize];
				int TimeOut = 0;

				while (true)
				{
					////////////////////////////////////////////////////////////
					/// レスポンスのヘッダサイズ（４バイト）読み出し
					if (RES_HEADER_SIZE > ReadSize)
					{
						// ReadPipe's return is added to ReadSize, so a partial read continues at
						// that offset on the next poll.
						ReadSize += mLansaNex.ReadPipe((byte)(PIPE_ID | 0x80), ref ResHeader, ReadSize, RES_HEADER_SIZE - ReadSize);

						/// 受信エラーの場合は通信エラーのままとする
						uint err = mLansaNex.GetLastError();
						if (err != 0)
						{
							mIsOpen = false;
							throw new TLCfgException("受信応答無しエラー(ヘッダ部)", err);
						}

						/// 受信したデータがヘッダサイズと同じならヘッダ情報から次の受信のサイズを計算する。
						if (RES_HEADER_SIZE == ReadSize)
						{
							///	ヘッダ情報には２～３バイト目のサイズにはデータ長が記載されており、
							///	続く２バイトは通信識別ID＝０が記載されているので、取り出す。
							ResDataSize = ResHeader[2] * 256 + ResHeader[3] + IDENTITYID_SIZE;
							// 受信バッファを初期化
							ResData = new byte[ResDataSize];
						}
					}

					////////////////////////////////////////////////////////////
					/// レスポンスのデータ部（受信ヘッダから取り出したサイズ分）読み出し
					/// 
					if (RES_HEADER_SIZE <= ReadSize)
					{
						ReadDataSize += mLansaNex.ReadPipe((byte)(PIPE_ID | 0x80), ref ResData, ReadDataSize, ResDataSize - ReadDataSize);

						/// 受信エラーの場合は通信エラーのままとする
						uint err = mLansaNex.GetLastError();
						if (err != 0)
						{
							mIsOpen = false;
							throw new TLCfgException("受信応答無しエラー(データ部)", err);
						}

						/// レスポンスデータがヘッダ情報のデータサイズと一緒だったら
						/// ヘッダ情報とデータ情報の配列を結合した配列で返す
						if (ResDataSize == ReadDataSize)
						{
							byte[] recvData = new byte[RES_HEADER_SIZE + ResDataSize];
							ResHeader.CopyTo(recvData, 0);
							ResData.CopyTo(recvData, RES_HEADER_SIZE);

							return recvData;
						}
					}

					/// TIMEOUT_COUNT回以上読み出しでデータが完成しない場合
					/// タイムアウトエラーで返す。
					if (TIMEOUT_COUNT <= TimeOut)
					{
						break;
					}
					/// 10m Second
					System.Threading.Thread.Sleep(TIMEOUT_INTERVAL);
					TimeOut += 1;
				}

				mIsOpen = false;
				throw new TLCfgException("タイムアウト発生", TLCfgErrDefine.ERROR_USBCOM_TIMEOUT);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public bool IsConnected()
		{
			bool isConnected = false;

			try
			{
				// Matches any Plug and Play entity whose device ID starts with the USB
				// vendor/product prefix. A ManagementException is swallowed and reported as not
				// connected.
				using (ManagementObjectSearcher MgtObjSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity WHERE DeviceID Like \"USB\\\\Vid_16DE&Pid_000C\\\\%\""))
				using (ManagementObjectCollection MgtObjs = MgtObjSearcher.Get())
				{
					foreach (ManagementObject MgtObj in MgtObjs)
					{
						// 接続済みなら配線するフラグを立てる。
						isConnected = true;
						MgtObj.Dispose();
					}
				}
			}
			catch (ManagementException)
			{
			}

			// Only clears mIsOpen and never sets it, so reconnecting still requires Open.
			if (true == mIsOpen && false == isConnected )
			{
				mIsOpen = isConnected;
			}

			return isConnected;
		}

		/// <summary>
		/// 指定した名前のアンマネージDLLを解放する
		/// </summary>
		/// <param name="moduleName">解放するDLLのモジュール名</param>
		public static void UnloadModule(string moduleName)
		{
			ProcessModuleCollection modules = System.Diagnostics.Process.GetCurrentProcess().Modules;
			foreach (ProcessModule module in modules)
			{
				// DLLファイル名で判定
				if (module.ModuleName == moduleName)
				{
					// Called once for every module whose name matches exactly, using
					// case-sensitive comparison.
					FreeLibrary(module.BaseAddress);
				}
			}
		}
	}
}
