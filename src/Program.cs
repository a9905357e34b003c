/*
 * Entry point that parses the arguments and exits on a parse error or a help request. It then
 * checks the compression value, prepares the log file and resolves the source and output paths
 * before handing them to TransformManager. The conversion runs on other threads, so Main only
 * waits, polling AllDone until the timer reports that every file has finished or timed out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommandLine;
using CommandLine.Text;
using System.IO;
using System.Threading;
using NAudio.Wave;
using NAudio.Lame;
namespace wav2mp3
{
    class Program
    {
        public static readonly HeadingInfo _headingInfo = new HeadingInfo("  wav2mp3 -將WAV格式檔案轉置為MP3格式檔案,版本:1.0.0.1", "");

        private static void Main(string[] args)
        {
            CommandLineOptions _opt = new CommandLineOptions();

            ICommandLineParser parser = new CommandLineParser(
                    new CommandLineParserSettings(Console.Error));

            if (!parser.ParseArguments(args, _opt))
            {
                if (!_opt.showHelp) //非 -h,參數有誤時，才印出說明
                    Console.Write(_opt.GetUsage());

                Environment.Exit(1);
            }

            //先輸出說明
            if (_opt.showHelp)
                Environment.Exit(0);

            if (_opt.timeout < 15)
            {
                Console.Write("逾時秒數不得低於15");
            }

            string[] compressions = new string[] { "None", "LZW" };

            //格式檢查
            if (!compressions.Contains(_opt.compression))
            {
                Console.Write("不符合壓縮格式");
                Environment.Exit(0);
            }

            // Set before any Util.log call, so every later log line also goes to the file.
            Util.logFile = _opt.logFile;

            if (Util.logFile != "")
            {
                try
                {
                    // File.Create empties an existing log, so each run starts a fresh one. A path
                    // that can't be created ends the run with code 1.
                    FileStream f = File.Create(Util.logFile);
                    f.Close();
                }
                catch
                {
                    Console.Write("無法寫入記錄檔" + Util.logFile);
                    Environment.Exit(1);
                }
            }

            //來源檔＆輸出檔
            if (_opt.Items.Count < 1)
            {
                Util.log("未指定來源檔案");
                Console.Write(_opt.GetUsage());
                Environment.Exit(1);
            }
            else
            {
                // The source setter receives the full path, and a directory also turns on
                // isDirectory.
                if (File.Exists(_opt.Items[0]))
                    _opt.source = new FileInfo(_opt.Items[0]).FullName;

                if (Directory.Exists(_opt.Items[0]))
                    _opt.source = new DirectoryInfo(_opt.Items[0]).FullName;

                // Neither test matched, so source still holds its initial empty string.
                if (_opt.source == "")
                {
                    Util.log("指定來源檔案或目錄不存在");
                    Console.Write(_opt.GetUsage());

                    Environment.Exit(1);
                }


                // Output is assigned after source because its setter reads isDirectory.
                if (_opt.Items.Count > 1)
                    _opt.output = _opt.Items[1];
                else
                    _opt.output = "";
            }

            if (_opt.verbose)
                Console.WriteLine("記錄檔：" + _opt.logFile);

            TransformManager t = new TransformManager(_opt);
            t.performTransform();

            // AllDone is set on the timer thread in finalize. The workers are background threads
            // and don't keep the process alive on their own.
            while (!t.AllDone)
            {
                Thread.Sleep(250);
            }
        }
    }
}
