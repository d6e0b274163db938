/*
 * Exception that carries a numeric error ID, thrown by EZ_TLCom with TLCfgErrDefine or device
 * codes.
 */
using System;

namespace EZ_USB.TLComLib
{
    public class TLCfgException : System.ApplicationException
    {
		/// <summary>
		/// Stays 0 with the inner-exception constructor.
		/// </summary>
		private uint mErrorID;

        // コンストラクタ
        public TLCfgException(string msg, Exception inner) : base(msg, inner){}
		public TLCfgException(string msg, uint ErrID) : base(msg) { mErrorID = ErrID; }

		// プロパティ化
		public uint ErrorID
		{
			get { return mErrorID; }
		}
	}
}
