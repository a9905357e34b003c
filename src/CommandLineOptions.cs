/*
 * Holds the parsed command-line settings. The parser fills the log path, the verbose flag and up
 * to two positional values, and Program then assigns source and output from those values. Setting
 * source to an existing directory turns on isDirectory, which the output setter reads, so source
 * has to be set first. GetUsage builds the help text and records that help was shown.
 */
using System.Collections.Generic;
using CommandLine;
using CommandLine.Text;
using System.IO;

namespace wav2mp3
{
    class CommandLineOptions
    {
        /// <summary>
        /// 來源檔
        /// </summary>
        public string source 	
		{
			get { return _source; }	
			set 
			{ 
				// isDirectory is only ever set to true here and never back to false.
				if(Directory.Exists(value))
				{
					_source = value;
					isDirectory = true;
				}
				else
					_source = value;
			} 
		}
        /// <summary>
        /// 輸出檔路徑
        /// </summary>
        public string output
        {
            get
            {
                return _output;
            }
            set
            {
                if (isDirectory)
                {
                    // An empty output in directory mode falls back to the source folder itself.
                    if (value == "")
                        _output = source;
                    else
                    {
                        // A folder that can't be created stops the run before any conversion.
                        try
                        {
                            Directory.CreateDirectory(value);
                        }
                        catch
                        {
                            Util.log("無法建立輸出目錄" + value);
                            System.Environment.Exit(1);
                        }

                        _output = value;
                    }
                }
                else
                    _output = value;
            }
        }
        /// <summary>
        /// 記錄檔路徑
        /// </summary>
        [Option("l", "log", HelpText = "記錄檔路徑")]
        public string logFile = "";

        /// <summary>
        /// 逾時秒數
        /// </summary>
        public int timeout = 60;

        /// <summary>
        /// 顯示轉置過程
        /// </summary>
        [Option("v", "verbose", HelpText = "轉置過程顯示於命令列視窗")]
        public bool verbose = false;

        /// <summary>
        /// 壓縮格式
        /// </summary>
        public string compression = "None";

        /// <summary>
        /// At most two positional values are taken: Main reads the first as the source path and the
        /// optional second as the output path.
        /// </summary>
        [ValueList(typeof(List<string>), MaximumElements = 2)]
        public IList<string> Items = null;

        [HelpOption("h", "help", HelpText = "顯示說明")]
        public string GetUsage()
        {
            // showHelp lets Main tell a -h request apart from a parse error, and Main exits with
            // code 0 when it is set.
            showHelp = true;
            var help = new HelpText(Program._headingInfo)
            {
                AdditionalNewLineAfterOption = true
            };
            help.AddPreOptionsLine(" ");
            help.AddPreOptionsLine("  使用方式: wav2mp3 -l C:\\wav2mp3.log C:\\wavfile.wav C:\\mp3file.mp3");
            help.AddPreOptionsLine("            wav2mp3 -l C:\\wav2mp3.log C:\\wavfile.wav");
            help.AddPreOptionsLine("            wav2mp3 -l C:\\wav2mp3.log -v C:\\wavfile.wav");

            help.AddOptions(this);
            return help;
        }

        public bool showHelp = false;

        private string _source = "";
        private string _output = "";
        private string _quality = "";

        /// <summary>
        /// Set only by the source setter. TransformManager reads it to choose between scanning a
        /// folder tree for .wav files and converting the single source file.
        /// </summary>
        public bool isDirectory = false;
    }
}
