/*
 * Abstract base for tower-light commands. Each derived class builds its own telegram in
 * MakeSendCMD, which callers reach through the internal MakeSendCommand, and the device's reply is
 * passed back to CheckResponse. Telegrams are framed as ESC, one command byte, a two-byte
 * big-endian data size, the data bytes, a checksum and CR. CheckResponse validates that framing
 * first and only then runs the virtual parameter check, which by default requires an ACK in the
 * first data byte. The checksum and byte-order helpers are shared by LedSetting and BuzzerSetting,
 * so sent telegrams and replies use the same checksum rule.
 */
using System;
using System.Text;

namespace EZ_USB.TLComLib
{
    /// <summary>
    /// 制御コマンド電文を作る親class
    /// </summary>
    public abstract class TLCommand
    {
        // 送受信データのオフセット値
        protected const byte PKT_START_ESC = 0x1B;
        protected const int ESC_OFFSET = 0;

        protected const byte PKT_END_CR = 0x0D;

        // 送信用コマンド定数
        protected const byte CMD_LED_SGLSET = 0x01;
        protected const byte CMD_BZR_SGLSET = 0x02;
        protected const byte CMD_STS_READ = 0x03;
        protected const byte CMD_PTN_SET = 0x04;
        protected const byte CMD_PTN_READ = 0x05;
        protected const byte CMD_PTN_DO = 0x06;
        protected const byte CMD_CONF_SET = 0x07;
        protected const byte CMD_CONF_READ = 0x08;
        protected const byte CMD_RESET = 0x09;
        protected const byte CMD_EEP_ACS = 0x0a;
        protected const byte CMD_ERR_CONF_SET = 0x0b;
        protected const byte CMD_ERR_CONF_READ = 0x0c;
        protected const byte CMD_CONNECT_CHECK = 0x0d;
        protected const byte CMD_UNKNOW = 0xff;

        // 送受信データのオフセット値（その２）
        protected const int CMD_OFFSET = 1;
        /// <summary>
        /// These offsets fix the header layout: index 0 is ESC, 1 the command, 2 and 3 the size,
        /// and data starts at index 4 (RPY_OFFSET).
        /// </summary>
        protected const int CMD_SIZE = 1;
        protected const int DATASIZE_OFFSET = 2;
        protected const int DATASIZE_SIZE = 2;

        // 受信結果用定数
        protected const byte RSP_RPY_ACK = 0x06;
        protected const byte RSP_RPY_NAK = 0x15;

        #region DataOffset
        /// <summary>
        /// The smallest possible reply: ESC, command, two size bytes, checksum and CR, with no
        /// data.
        /// </summary>
        protected const int RSP_MIN_SIZE = 6;
        protected const int RPY_OFFSET = 4;
        #endregion DataOffset

        #region パラメータに与える値定数
        // CONF_KND1_Set用
        public const byte CNF_KND1_LED     = 0x00;
        public const byte CNF_KND1_BUZ     = 0x01;
        public const byte CNF_KND1_ALLDEF  = 0x02;

        // CONF_KND2_Set用
        public const byte CNF_KND2_RLED = 0x00;
        public const byte CNF_KND2_GLED = 0x01;
        public const byte CNF_KND2_BLED = 0x02;
        public const byte CNF_KND2_BUZ_T_LOW = 0x00;
        public const byte CNF_KND2_BUZ_T_HIGH = 0x01;
        public const byte CNF_KND2_BUZ_HT_V_SMALL = 0x02;
        public const byte CNF_KND2_BUZ_HT_V_MED = 0x03;
        public const byte CNF_KND2_BUZ_HT_V_BIG = 0x04;
        public const byte CNF_KND2_BUZ_LT_V_SMALL = 0x05;
        public const byte CNF_KND2_BUZ_LT_V_MED = 0x06;
        public const byte CNF_KND2_BUZ_LT_V_BIG = 0x07;
        public const byte CNF_KND2_DEF = 0x00;

        public const byte CNF_PARAM_DEF = 0x00;

        public const byte PTN_NO_0 = 0x00;
        public const byte PTN_NO_1 = 0x01;
        public const byte PTN_NO_2 = 0x02;
        public const byte PTN_NO_3 = 0x03;
        public const byte PTN_NO_4 = 0x04;
        public const byte PTN_NO_5 = 0x05;
        public const byte PTN_NO_6 = 0x06;
        public const byte PTN_NO_7 = 0x07;

        public const byte EPROM_CLEAR = 0x00;
        public const byte EPROM_READ = 0x01;
        public const byte EPROM_WRITE = 0x02;

        protected const byte CONNECT_CHECK = 0x00;
        #endregion

        #region 受信用定数（パラメータに与える値）
        protected const byte ERR_CNF_READ = 0x00;
        #endregion

        // デバッグメッセージ用
        protected string _ErrMessage;

        /// <summary>
        /// Returns the message kept in _ErrMessage, which the derived constructors shown set to an
        /// empty string.
        /// </summary>
        public string GetLastErrMsg()
        {
            return _ErrMessage;
        }

        /// <summary>
        /// デバイスに送信する電文を作る（派生class用）
        /// </summary>
        /// <returns></returns>
        protected abstract byte[] MakeSendCMD();

        /// <summary>
        /// デバイスに送信する電文を作る
        /// </summary>
        /// <returns></returns>
        internal byte[] MakeSendCommand()
        {
            return MakeSendCMD();
        }

        /// <summary>
        /// レスポンスを解析する
        /// </summary>
        /// <param name="response"></param>
        public void CheckResponse(byte[] response)
        {
            // Format must be checked first, because the parameter check reads index 4 and relies
            // on the length having already been matched against the size field.
            CheckResponse_DataFormat(response);
            // If the default check fails, the exception carries ERROR_USBCOM_RES_NACK; derived
            // classes can override this check to inspect more of the reply.
            CheckResponse_ParameterValues(response);
        }

        private void CheckResponse_DataFormat(byte[] response)
        {
            if (response.Length < RSP_MIN_SIZE) throw new TLCfgException("受信データ(レスポンス)の解析エラー。電文のデータサイズが不整合。", TLCfgErrDefine.ERROR_USBCOM_RES_FORMAT);
            if (response[ESC_OFFSET] != PKT_START_ESC) throw new TLCfgException("受信データ(レスポンス)の解析エラー。ESCに0x1B以外が設定されている。", TLCfgErrDefine.ERROR_USBCOM_RES_FORMAT);

            // The size field is big-endian, so bytes 00 01 give 1, and a one-byte reply must then
            // be 4 + 1 + 2 = 7 bytes long.
            int iDataLen = (response[DATASIZE_OFFSET] * 256) + response[DATASIZE_OFFSET + 1];
            int iResLen = RPY_OFFSET + iDataLen + 2;  // Data部＋チェックサム値＋CRの長さ

            if (response.Length != iResLen) throw new TLCfgException("受信データ(レスポンス)の解析エラー。電文のデータサイズが不整合。", TLCfgErrDefine.ERROR_USBCOM_RES_FORMAT);

            // チェックサム値　調査対象は、コマンドからチェックサム値の直前までの値である。
            byte[] bCheckTarget = new byte[response.Length - 3];
            // Copies Length - 3 bytes, starting at the command byte and stopping before the
            // checksum, so ESC, checksum and CR are left out.
            Array.Copy(response, CMD_OFFSET, bCheckTarget, 0, bCheckTarget.Length);
            // The expected checksum sits second to last, just before CR.
            if (CreateCheckSum(bCheckTarget, bCheckTarget.Length) != response[response.Length - 2]) throw new TLCfgException("受信データ(レスポンス)の解析エラー。チェックサム値が不整合。", TLCfgErrDefine.ERROR_USBCOM_RES_FORMAT);

            if (response[response.Length - 1] != PKT_END_CR) throw new TLCfgException("受信データ(レスポンス)の解析エラー。CRに0x0D以外が設定されている。", TLCfgErrDefine.ERROR_USBCOM_RES_FORMAT);
        }

        /// <summary>
        /// レスポンスの内容をチェックする
        /// </summary>
        /// <param name="response"></param>
        protected virtual void CheckResponse_ParameterValues(byte[] response)
        {
            //応答電文を解析する。
            //1.レスポンス結果（ACK/NAK）の確認を実施する。
            if (response[RPY_OFFSET] != RSP_RPY_ACK ) throw new TLCfgException("受信データ(レスポンス)の解析エラー。デバイスからのレスポンス結果が失敗で返ってきた。", TLCfgErrDefine.ERROR_USBCOM_RES_NACK);
        }


        /// <summary>
        /// レスポンスの内容を調査する必要のあるクラスかチェックする。
        /// </summary>
        /// <returns></returns>
        internal virtual bool hasResponse()
        {
            // デフォルトはレスポンスがあるため、派生元でfalseを返すようにしている。
            return true;
        }


        #region 派生class用ヘルパー

        /// <summary>
        /// A hook for derived classes that keep data from a reply; the base version does nothing
        /// with it.
        /// </summary>
        public virtual void SetResponse(byte[] response)
        {
            //何もしない。
        }

        protected byte CreateCheckSum(byte[] bBuff, int iLen)
        {
            // The byte cast makes the sum wrap modulo 256, so 0xFF + 0x02 yields 0x01.
            byte bResult = 0;
            for (int i = 0; i < iLen; i ++)
            {
                bResult = (byte)(bResult + bBuff[i]);
            }

            return bResult;
        }

        protected byte[] convByteOrder(ushort ushValue)
        {
            // On a little-endian host GetBytes(5) returns 05 00; swapping the bytes gives 00 05,
            // the big-endian order the size field uses.
            byte[] bValue = System.BitConverter.GetBytes(ushValue);
            byte bSave = bValue[0];
            bValue[0] = bValue[1];
            bValue[1] = bSave;
            return bValue;
        }
        #endregion
    }
}
