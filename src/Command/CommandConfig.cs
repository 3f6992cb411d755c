/*
 * Holds the fixed protocol values shared by the device commands: parameter names sent by name,
 * hexadecimal format strings for rendering values, data lengths, and status codes compared against
 * replies. Command classes look these names up through their own parameter dictionaries, so
 * editing a name here changes the text sent to the device. The fields are static readonly rather
 * than const, so they are read at run time. The same file also defines a reversible string cipher.
 * It XORs each UTF-16 character with a repeating key character and stores every result as two
 * big-endian bytes, and Decrypt undoes the same steps.
 */
namespace BRIVETEC.Command
{
    using System;

    /// <summary>
    /// コマンド分類クラスです。
    /// </summary>
    internal static class CommandConfig
    {
        //
        //  共通設定
        //

        /// <summary>通信状態OK</summary>
        public static readonly string CommunicationStatusOK = "00";

        //
        //  #S-mode設定
        //

        /// <summary>診断モード変更パラメータ値</summary>
        public static readonly string DiagnosticModeChangeParamName = "diagnostic_mode";

        /// <summary>診断モード変更パラメータ値長</summary>
        public static readonly string DiagnosticModeChangeParamLength = "X3";

        /// <summary>全てのエラー出力を無効化する診断モードの番号</summary>
        public static readonly int DiagnosticModeAllErrorDisable = 0x100;

        /// <summary>全てのエラー出力を有効化する診断モードの番号</summary>
        public static readonly int DiagnosticModeAllErrorEnable = 0;

        /// <summary>開発者モード変更パラメータ名</summary>
        public static readonly string DeveloperModeChangeParamName = "developer_mode";

        /// <summary>開発者モード変更パラメータ長</summary>
        public static readonly string DeveloperModeChangeParamLength = "X3";

        /// <summary>PD素子調整設定</summary>
        public static readonly int DeveloperModeCalcEnableValue = 9;

        /// <summary>PD素子調整設定無効</summary>
        public static readonly int DeveloperModeCalcDisableValue = 0;

        /// <summary>PD素子調整のチャンネル指定パラメータ名</summary>
        public static readonly string ContamiChannelSetParamName = "reserved_4";

        /// <summary>PD素子調整のチャンネル指定パラメータ長</summary>
        public static readonly string ContamiChannelSetParamLength = "X5";

        /// <summary>PD素子調整のD/A値指定パラメータ名</summary>
        public static readonly string DAValueSetParamName = "reserved_5";

        /// <summary>PD素子調整のD/A値指定パラメータ長</summary>
        public static readonly string DAValueSetParamLength = "X5";

        /// <summary>PD素子調整設定開始と終了のパラメータ名</summary>
        public static readonly string ContamiAdjustingFlagSetParamName = "s_reserved_02";

        /// <summary>PD素子調整設定開始と終了のパラメータ長</summary>
        public static readonly string ContamiAdjustingFlagSetParamLength = "X5";

        /// <summary>PD素子調整設定開始で送る値</summary>
        public static readonly int ContamiAdjustingStartValue = 1;

        /// <summary>PD素子調整設定終了で送る値</summary>
        public static readonly int ContamiAdjustingEndValue = 0;

        /// <summary>PD素子検査異常判定閾値 Low</summary>
        public static readonly string ContamiThresholdLowName = "reserved_1";

        /// <summary>PD素子検査異常判定閾値 High</summary>
        public static readonly string ContamiThresholdHighName = "reserved_2";

        /// <summary>PD素子検査異常判定閾値 DA値指定パラメータ長</summary>
        public static readonly string ContamiThresholdParamsLength = "X5";

        /// <summary>汎用設定3u2(PD素子調整設定値) </summary>
        public static readonly string Reserved3ParamName = "reserved_3";

        /// <summary>汎用設定3u2(PD素子調整設定値) 指定パラメータ長</summary>
        public static readonly string Reserved3ParamLength = "X5";

        //
        //  #SR設定
        //

        /// <summary>シリアルナンバーパラメータ名</summary>
        public static readonly string SerialNumberParamName = "serial_number";

        /// <summary>シリアルナンバーパラメータ長</summary>
        public static readonly int SerialNumberParamLength = 7;

        /// <summary>診断モードパラメータ名</summary>
        public static readonly string DiagnosticModeParamName = "diagnostic_mode";

        /// <summary>診断モードパラメータ長</summary>
        public static readonly int DiagnosticModeParamLength = 3;

        /// <summary>CRCパラメータ長 FWCRC</summary>
        public static readonly int FirmwareCRCLength = 5;

        /// <summary>CRCパラメータ種類一覧 main_program_crcfixed_setting_crclevel_correction_crcdist_correction_crcapd_correction_crccontami_table_crcuser_setting_crcarea_crcfpga_crc</summary>
        public static readonly string MainProgramCRCName = "main_program_crc";

        /// <summary>固定設定CRC</summary>
        public static readonly string FixedSettingCRCName = "fixed_setting_crc";

        /// <summary>水平補正CRC</summary>
        public static readonly string LevelCorrectionCRCName = "level_correction_crc";

        /// <summary>垂直補正CRC</summary>
        public static readonly string DistCorrectionCRCName = "dist_correction_crc";

        /// <summary>距離APD補正CRC</summary>
        public static readonly string APDCorrectionCRCName = "apd_correction_crc";

        /// <summary>PD素子劣化検知用テーブルCRC</summary>
        public static readonly string ContamiTableCRCName = "contami_table_crc";

        /// <summary>ユーザ設定CRC</summary>
        public static readonly string UserSettingCRCName = "user_setting_crc";

        /// <summary>エリア設定CRC</summary>
        public static readonly string AreaCRCName = "area_crc";

        /// <summary>FPGA CRC</summary>
        public static readonly string FPGACRCName = "fpga_crc";

        /// <summary>パスワードパラメータ名</summary>
        public static readonly string UserPasswordName = "user_password";

        /// <summary>パスワードパラメータ長</summary>
        public static readonly int UserPasswordLength = 8;

        /// <summary>ファームバージョンパラメータ名</summary>
        public static readonly string FirmwareParamName = "firmware_version";

        //
        //  #CW
        //

        /// <summary>PD素子検査用劣化判定データ   </summary>
        public static readonly string ContamiTableParam = "10";

        //
        //  #CR・#CW共通設定
        //

        /// <summary>PDしきい値データ長</summary>
        public static readonly int SafetyCRContamiValueLength = 0x4;

        /// <summary>補正データ長</summary>
        public static readonly int SafetyCWCorrectionDataLength = 0x1000;

        /// <summary>フラッシュROMへのデータ書き込み完了</summary>
        public static readonly string FlashWriteComplete = "00";

        /// <summary>フラッシュROMへのデータ書き込み確定</summary>
        public static readonly string FlashWriteConfirm = "01";

        /// <summary>フラッシュROMへのデータ書き込み破棄</summary>
        public static readonly string FlashWriteDiscard = "02";

        /// <summary>フラッシュROMへのデータ書き込み完了(再起動なし)</summary>
        public static readonly string FlashWriteEndWithoutReboot = "03";

        /// <summary>安全ロックアウト判定すのしきい値</summary>
        public static readonly int SafetyARLockoutValue = 1;

        // 334: マスタースレーブ機能の有効/無効
        // 335: スレーブパラメータ出力の有効/無効

        /// <summary>マスタースレーブ機能有効</summary>
        public static readonly string MasterSlaveFunctionEnable = "01";

        /// <summary>マスタースレーブ機能無効</summary>
        public static readonly string MasterSlaveFunctionDisable = "00";

        /// <summary>スレーブパラメータ出力有効</summary>
        public static readonly string SlaveOutputSettingEnable = "01";

        /// <summary>スレーブパラメータ出力無効</summary>
        public static readonly string SlaveOutputSettingDisable = "00";
    }
}

namespace BRIVETEC
{
    /// <summary>
    /// URG暗号変換クラスです。
    /// </summary>
    public static class NordeniaEncryption
    {
        /// <summary>
        /// The key is applied cyclically: character i is XORed with key character i modulo the key
        /// length. Encrypt and Decrypt must therefore share this key and both start counting at
        /// index 0.
        /// </summary>
        private static readonly string EncryptionKey = "Mykey";

        /// <summary>
        /// 平文を暗号化して、バイト配列として返します。
        /// </summary>
        /// <param name="planeStringList">平文リストを指定します。</param>
        /// <returns>暗号化されたバイト配列を返します。</returns>
        public static byte[] Encrypt(System.Collections.Generic.List<string> planeStringList)
        {
            // The list is converted to an array and passed on, so the list and array overloads
            // return identical bytes for the same strings. A null list throws before any
            // encryption.
            return Encrypt(planeStringList.ToArray());
        }

        /// <summary>
        /// 平文を暗号化して、バイト配列として返します。
        /// </summary>
        /// <param name="planeStringList">平文リストを指定します。すべての末尾に改行文字を付加します。</param>
        /// <returns>暗号化されたバイト配列を返します。</returns>
        public static byte[] EncryptAddNewLine(System.Collections.Generic.List<string> planeStringList)
        {
            // This delegates to the array overload, which appends a newline after every entry,
            // including the last.
            return EncryptAddNewLine(planeStringList.ToArray());
        }

        /// <summary>
        /// 平文を暗号化して、バイト配列として返します。
        /// </summary>
        /// <param name="planeStrings">平文配列を指定します。</param>
        /// <returns>暗号化されたバイト配列を返します。</returns>
        public static byte[] Encrypt(string[] planeStrings)
        {
            // Pieces are joined with no separator, so {"ab","c"} and {"a","bc"} encrypt to the
            // same bytes. An empty array yields an empty string and so an empty byte array.
            string combainedString = string.Empty;

            foreach (string planeString in planeStrings)
            {
                // The whole joined string is encrypted in one pass, so the key position carries on
                // across piece boundaries instead of restarting for each piece.
                combainedString += planeString;
            }

            return NordeniaEncryption.Encrypt(combainedString);
        }

        /// <summary>
        /// 平文を暗号化して、バイト配列として返します。
        /// </summary>
        /// <param name="planeStrings">平文配列を指定します。それぞれの末尾に改行文字を付与します。</param>
        /// <returns>暗号化されたバイト配列を返します。</returns>
        public static byte[] EncryptAddNewLine(string[] planeStrings)
        {
            string combainedString = string.Empty;

            foreach (string planeString in planeStrings)
            {
                combainedString += planeString;
                // Environment.NewLine is "\r\n" on Windows. There, each entry gains two
                // characters, which means four extra output bytes. Two entries "a" and "b" become
                // "a\r\nb\r\n", 6 characters and 12 bytes.
                combainedString += System.Environment.NewLine;
            }

            // The joined text with its newlines goes through the single-string Encrypt.
            return NordeniaEncryption.Encrypt(combainedString);
        }

        /// <summary>
        /// 平文を暗号化して、バイト配列として返します。
        /// </summary>
        /// <param name="planeString">平文を指定します。</param>
        /// <returns>暗号化されたバイト配列を返します。</returns>
        public static byte[] Encrypt(string planeString)
        {
            // Each UTF-16 character becomes two bytes, so a 3-character input produces 6 bytes. A
            // null string throws when Length is read.
            byte[] encrypted = new byte[planeString.Length * 2];

            for (int i = 0; i < planeString.Length; ++i)
            {
                // XORing two chars gives an int, and casting back to char keeps all 16 bits. For
                // example, a character 0x3042 XORed with a key character 0x0041 gives 0x3003.
                char c = (char)(planeString[i] ^ EncryptionKey[i % EncryptionKey.Length]);

                // The high byte is written first, then the low byte: 0x3003 becomes 0x30 followed
                // by 0x03.
                encrypted[i * 2] = (byte)((c & 0xFF00) >> 8);
                encrypted[i * 2 + 1] = (byte)(c & 0xFF);
            }

            // The output length is always exactly twice the input length.
            return encrypted;
        }

        /// <summary>
        /// 暗号文を平文にして返します。
        /// </summary>
        /// <param name="encryptedArray">暗号化されたバイト配列を指定します。</param>
        /// <returns>暗号文を平文に変換し、返します。</returns>
        public static string Decrypt(byte[] encryptedArray)
        {
            string dec = string.Empty;

            // Integer division drops a trailing odd byte, so a 7-byte array decodes 3 characters
            // and ignores the last byte.
            for (int i = 0; i < encryptedArray.Length / 2; ++i)
            {
                // This rebuilds the big-endian pair written by Encrypt. Each byte is promoted to
                // int before the shift, so the high byte is not lost: 0x30 and 0x03 give 0x3003.
                int c = (encryptedArray[i * 2] << 8) | encryptedArray[i * 2 + 1];
                // XOR is its own inverse, so applying the same key character at the same index
                // restores the original character. Decrypting Encrypt's output returns the joined
                // text, including any added newlines.
                dec += (char)(c ^ EncryptionKey[i % EncryptionKey.Length]);
            }

            return dec;
        }
    }
}
