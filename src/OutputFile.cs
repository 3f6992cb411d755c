/*
 * Collects contamination adjustment results per channel and a timestamped detail log, then writes
 * them as a CSV file and a log file, optionally encrypted. AddCSVData stores values into Low and
 * High sets of four string arrays, and AddDetailLog appends log lines. SetOutputInfo fixes both
 * file names from the folder, serial number and start time. OutputAllFiles renders both texts
 * through CreateOutputData and writes each enabled file, and CheckCreationOutputFile can test the
 * paths beforehand. RefreshValues clears all of this, so SetOutputInfo has to be called again
 * after it.
 */
namespace BRIVETEC
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Four parallel arrays indexed by channel; an entry that is never set stays null and appears
    /// as an empty CSV cell.
    /// </summary>
    public struct ContamiResultValues
    {
        /// <summary>
        /// 調整前値
        /// </summary>
        public string[] preAdjust;
        /// <summary>
        /// 最終値
        /// </summary>
        public string[] final;
        /// <summary>
        /// コンタミ値
        /// </summary>
        public string[] calcContami;
        /// <summary>
        /// コンタミ確認値
        /// </summary>
        public string[] checkContami;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="size">コンタミ値数</param>
        public ContamiResultValues(int size)
        {
            this.preAdjust = new string[size];
            this.final = new string[size];
            this.calcContami = new string[size];
            this.checkContami = new string[size];
        }
    }

    /// <summary>
    /// Pairs the low-output and high-output result sets, each sized to the same channel count.
    /// </summary>
    public struct CSVValues
    {
        /// <summary>
        /// 低出力側(制御DA1)
        /// </summary>
        public ContamiResultValues Low;
        /// <summary>
        /// 高出力側(制御DA2)
        /// </summary>
        public ContamiResultValues High;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="size">コンタミ値数</param>
        public CSVValues(int size)
        {
            this.Low = new ContamiResultValues(size);
            this.High = new ContamiResultValues(size);
        }
    }


    /// <summary>
    /// 出力用のファイルクラス
    /// </summary>
    internal class OutputFile
    {
        /// <summary>
        /// CSVファイルの各行のヘッダ
        /// </summary>
        private readonly string[] Headers =
            new string[]
            {
                "L0", "L1", "L2", "L3", "L4", "L5", "L6", "L7",
                "H0", "H1", "H2", "H3", "H4", "H5", "H6", "H7"
            };

        /// <summary>
        /// Length of every result array; CreateOutputData reads Config.MaxContamiChannel entries,
        /// so this must be at least that count or indexing throws.
        /// </summary>
        private int channelSize;
        private CSVValues csvData;
        private List<string> detailLogList;

        private string csvFilePath;
        private string detailLogFilePath;
        private string currentSerialNumber;

        /// <summary>
        /// 全ファイル出力完了したかどうかを表す値を取得する
        /// </summary>
        public bool IsFileOutputCompleted { get; private set; }

        /// <summary>
        /// クラスを初期化する
        /// </summary>
        public OutputFile(int contamiChannelSize)
        {
            this.channelSize = contamiChannelSize;
            // Uses the same reset as RefreshValues, so a new instance starts in the same state as
            // a refreshed one.
            this.RefreshValues();
        }

        #region 外部公開メソッド

        /// <summary>
        /// クラスの値を更新する
        /// </summary>
        public void RefreshValues()
        {            
            // New arrays replace the old ones, discarding every value added since the last
            // refresh.
            this.csvData = new CSVValues(this.channelSize);            
            this.detailLogList = new List<string>();

            this.csvFilePath = string.Empty;
            this.detailLogFilePath = string.Empty;
            this.currentSerialNumber = string.Empty;

            IsFileOutputCompleted = false;
        }

        /// <summary>
        /// ファイル出力に関する情報をセットする。
        /// </summary>
        /// <param name="outputFolderWithoutLastBackslash">出力先情報</param>
        /// <param name="serialNumber">シリアル番号</param>
        /// <param name="adjustStartTime">開始時間</param>
        public void SetOutputInfo(string outputFolderWithoutLastBackslash, string serialNumber, DateTime adjustStartTime)
        {
            // The path is the folder, a backslash, the serial number, an underscore, the start
            // time as yyyyMMdd_HHmmss, then ".csv"; a folder ending in a backslash gives a doubled
            // separator.
            this.csvFilePath = outputFolderWithoutLastBackslash + @"\" + serialNumber + "_" + adjustStartTime.ToString("yyyyMMdd_HHmmss") + ".csv";
            // Uses the same stem as the CSV with "_detail.log" appended, so both files of one run
            // share a prefix.
            this.detailLogFilePath = outputFolderWithoutLastBackslash + @"\" + serialNumber + "_" + adjustStartTime.ToString("yyyyMMdd_HHmmss") + "_detail.log";
            this.currentSerialNumber = serialNumber;
        }

        /// <summary>
        /// CSVファイル出力用データを追加する。
        /// </summary>
        /// <param name="type">値に対応するパラメータのタイプ</param>
        /// <param name="DAType">コンタミの値であれば、Low or Highの値</param>
        /// <param name="innerChannel">チャンネルによる内部配列の値番号</param>
        /// <param name="value">追加する値</param>
        public void AddCSVData(ParameterType type, DASelectType DAType, int innerChannel, int value)
        {
            // The parameter type selects one of the four arrays and DAType selects Low or High;
            // any other value throws InvalidOperationException, and an innerChannel outside
            // 0..channelSize-1 throws IndexOutOfRangeException.
            switch (type)
            {
                case ParameterType.PreAdjustValue:
                    if (DAType == DASelectType.Low)
                    {
                        this.csvData.Low.preAdjust[innerChannel] = value.ToString();
                    }
                    else if (DAType == DASelectType.High)
                    {
                        this.csvData.High.preAdjust[innerChannel] = value.ToString();
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }
                    break;
                case ParameterType.FinalValue:
                    if (DAType == DASelectType.Low)
                    {
                        this.csvData.Low.final[innerChannel] = value.ToString();
                    }
                    else if (DAType == DASelectType.High)
                    {
                        this.csvData.High.final[innerChannel] = value.ToString();
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }
                    break;
                case ParameterType.CalcContamiValue:
                    if (DAType == DASelectType.Low)
                    {
                        this.csvData.Low.calcContami[innerChannel] = value.ToString();
                    }
                    else if (DAType == DASelectType.High)
                    {
                        this.csvData.High.calcContami[innerChannel] = value.ToString();
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }
                    break;
                case ParameterType.CheckContamiValue:
                    if (DAType == DASelectType.Low)
                    {
                        this.csvData.Low.checkContami[innerChannel] = value.ToString();
                    }
                    else if (DAType == DASelectType.High)
                    {
                        this.csvData.High.checkContami[innerChannel] = value.ToString();
                    }
                    else
                    {
                        throw new InvalidOperationException();
                    }
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// 詳細ログを追加する
        /// </summary>
        /// <param name="level">ログレベル（スキップ対象あり）</param>
        /// <param name="messages">対応する詳細ログのメッセージ</param>
        public void AddDetailLog(NoticeLevel level, ShowMessages messages)
        {
            switch (level)
            {
                case NoticeLevel.Info:
                case NoticeLevel.Error:
                case NoticeLevel.DialogNG:
                case NoticeLevel.DialogOK:
                    // Only these four levels are kept. Each entry stores the message's Detail text
                    // with the local time of adding, to hundredths of a second.
                    this.detailLogList.Add("[" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ff") + "] : " + messages.Detail);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 結果ファイルを出力する。
        /// </summary>
        /// <returns>出力完了状態</returns>
        public bool OutputAllFiles()
        {
            // Both texts are built even when one of the files is disabled.
            OutputFileData outputData = this.CreateOutputData();

            if (Config.CSVFileOutputEnable)
            {
                // The CSV is written first; if it fails, the log file is not attempted and
                // IsFileOutputCompleted stays false.
                bool isSuccessed = this.OutputRawData(csvFilePath, outputData.CSVBytes);

                if (!isSuccessed)
                {
                    return false;
                }
            }

            if (Config.DetailLogFileOutputEnable)
            {
                bool isSuccessed = this.OutputRawData(detailLogFilePath, outputData.DetailLogBytes);

                if (!isSuccessed)
                {
                    return false;
                }
            }

            // Set only after every enabled file was written; with both outputs disabled it becomes
            // true without anything being written.
            this.IsFileOutputCompleted = true;

            return true;
        }

        /// <summary>
        /// ファイル出力用データを作成する。
        /// </summary>
        /// <returns>出力用データ</returns>
        private OutputFileData CreateOutputData()
        {
            var outputData = new OutputFileData();

            //CSV用データ作成
            string csvText = " SerialNumber : " + currentSerialNumber + Environment.NewLine + Environment.NewLine;

            // The header row begins with a comma, leaving the first cell empty above the row
            // labels, then lists the 16 channel names.
            string header = string.Empty;

            foreach (var item in this.Headers)
            {
                header += "," + item;
            }

            csvText += header;
            csvText += Environment.NewLine;

            var preAdjustLowValue = "PreAdjustValue";
            // High parts start empty and are appended after the Low part of the same row, so each
            // row holds the label, the Low values, then the High values.
            var preAdjustHighValue = string.Empty;
            var finalLowValue = "FinalValue(Not Offset)";
            var finalHighValue = string.Empty;
            var calcContamiLowValue = "CalculatedAdjustValue";
            var checkContamiLowValue = "CheckedAdjustValue";
            var checkContamiHighValue = string.Empty;

            // Reads Config.MaxContamiChannel entries from each array; when that is 8, each row
            // lines up with the eight L and eight H header names.
            for(int i = 0; i < Config.MaxContamiChannel; i++)
            {
                preAdjustLowValue += "," + this.csvData.Low.preAdjust[i];
                preAdjustHighValue += "," + this.csvData.High.preAdjust[i];
                finalLowValue += "," + this.csvData.Low.final[i];
                finalHighValue += "," + this.csvData.High.final[i];
                calcContamiLowValue += "," + this.csvData.Low.calcContami[i];                
                checkContamiLowValue += "," + this.csvData.Low.checkContami[i];
                checkContamiHighValue += "," + this.csvData.High.checkContami[i];
            }

            csvText += preAdjustLowValue + preAdjustHighValue + Environment.NewLine;
            csvText += finalLowValue + finalHighValue + Environment.NewLine;
            // This row carries only Low values, since no High string is built for the calculated
            // values.
            csvText += calcContamiLowValue + Environment.NewLine;
            csvText += checkContamiLowValue + checkContamiHighValue + Environment.NewLine;

            //詳細ログ用データ作成
            string logText = "SerialNumber : " + currentSerialNumber + Environment.NewLine + Environment.NewLine;

            foreach (var message in this.detailLogList)
            {
                logText += message + Environment.NewLine;
            }

            // When FileEncryptEnable is set, each whole text goes through the encryption helper
            // instead of plain UTF-8 encoding.
            if (Config.FileEncryptEnable)
            {
                outputData.CSVBytes = NordeniaEncryption.Encrypt(csvText);
                outputData.DetailLogBytes = NordeniaEncryption.Encrypt(logText);
            }
            else
            {
                outputData.CSVBytes = Encoding.UTF8.GetBytes(csvText);
                outputData.DetailLogBytes = Encoding.UTF8.GetBytes(logText);
            }

            return outputData;
        }

        /// <summary>
        /// ファイルを出力する。
        /// </summary>
        /// <param name="outputFilePath">出力するファイルのパス</param>
        /// <param name="outputRawData">出力するデータ</param>
        /// <returns>出力成功・失敗状態</returns>
        public bool OutputRawData(string outputFilePath, byte[] outputRawData)
        {
            try
            {
                // Overwrites any existing file. Every exception is turned into false, including
                // the one for an empty path when SetOutputInfo was never called.
                File.WriteAllBytes(outputFilePath, outputRawData);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks that the enabled files can be created by creating each one empty and closing the
        /// handle at once. An existing file at the path is truncated, and any exception yields
        /// false.
        /// </summary>
        public bool CheckCreationOutputFile()
        {
            try
            {
                if (Config.CSVFileOutputEnable)
                {
                    File.Create(this.csvFilePath).Close();
                }

                if (Config.DetailLogFileOutputEnable)
                {
                    File.Create(this.detailLogFilePath).Close();
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
