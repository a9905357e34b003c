using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Timers;
using System.Threading;
using NAudio.Wave;
using NAudio.Lame;


namespace wav2mp3
{
    /// <summary>
    /// Converts the files one at a time, each on a new thread, with a repeating timer enforcing the
    /// per-file timeout. _currentFileIndex is read and advanced by both the worker and timer
    /// threads, under _indexLock.
    /// </summary>
    class TransformManager
    {

        private String[] _allFiles = new string[0];
        private CommandLineOptions _opt;
        private int _currentFileIndex = 0;
        private bool _done = false;                 //全部檔案轉置完成
        private bool _allDone = false;    
        
        private String _sourceFile = "";
        private String _outputFile = "";


        private int _timerStartIndex = 0;

        private object _indexLock = new object();

        System.Timers.Timer timer;      //for Timeout

        System.Threading.Thread t;

        private List<string> fileDeleteErrorList = new List<string>();

        public TransformManager(CommandLineOptions opt)
        {
            _opt = opt;
        }

        public bool Done
        {
            get { return _done; }
        }

        public bool AllDone
        {
            get { return _allDone; }
        }



        public void performTransform()
        {
            init();

            // The file list is built only when it is still empty.
            if (_allFiles.Length == 0)
            {
                if (_opt.isDirectory)
                    processDirectory(_opt.source);
                else
                    _allFiles = new string[] { _opt.source };
            }

            if (_allFiles.Length != 0)
                executeThread();
            else
            {
                if (_opt.verbose)
                {
                    Util.log("無檔案");
                }
                _done = true;
                timer.Enabled = true;
            }
        }


        private void executeThread()
        {

            // The timer is stopped while the next file is set up, so a tick meant for the previous
            // file does not count against it.
            timer.Enabled = false;

            _sourceFile = _allFiles[_currentFileIndex];

            if (_opt.isDirectory)
            {
                if (_opt.output == "")
                    _outputFile = Util.getOutputFileName(_sourceFile);
                else
                {
                    // Mirrors the subfolder layout by removing the source root from the file's
                    // folder. For example, source C:\in, file C:\in\a\x.wav and output C:\out give
                    // folder C:\out\ + \a.
                    string outputDir = _opt.output + Path.DirectorySeparatorChar + Util.getSourceFileDir(_sourceFile).Replace(_opt.source, "");

                    if (!Directory.Exists(outputDir))
                        Directory.CreateDirectory(outputDir);

                    _outputFile = Util.getOutputFileName(outputDir + Path.DirectorySeparatorChar + Path.GetFileName(_sourceFile));
                }
            }
            else
                _outputFile = _opt.output == "" ? Util.getOutputFileName(_sourceFile) : _opt.output;

            Util.log("=============================================");
            Util.log("開始轉置：" + _sourceFile + " => " + _outputFile);

            // Records which file this timer run covers, before its worker can move the index on.
            // timer_Elapsed treats a file as timed out only while the index has not moved on.
            _timerStartIndex = _currentFileIndex;

            t = new System.Threading.Thread(new System.Threading.ThreadStart(WaveToMP3));
            // A worker past its timeout is not stopped, and must not keep the program running.
            t.IsBackground = true;

            t.Start();

            timer.Enabled = true;

            if (_opt.verbose)
                Util.log("timer_Enabled" + System.DateTime.Now.ToString("mm:ss"));
        }

        /// <summary>
        /// Runs on the worker thread. Any exception deletes the partial output, and the next file
        /// is started either way, unless the timer has already failed this file.
        /// </summary>
        public void WaveToMP3()
        {
            int fileIndex = _currentFileIndex;
            Exception error = null;
            try
            {
                using (var reader = new AudioFileReader(_sourceFile))
                using (var writer = new LameMP3FileWriter(_outputFile, reader.WaveFormat, 128))
                {
                    reader.CopyTo(writer);
                }
            }
            catch (Exception err)
            {
                error = err;
            }

            // One lock for the delete and the next file, so a timer tick can't fail this file in
            // between.
            lock (_indexLock)
                if (fileIndex == _currentFileIndex && !_done)
                {
                    if (error != null)
                    {
                        Util.log(error.Message);
                        fileDeleteError();
                    }
                    ready();
                }
        }

        /// <summary>
        /// Starts the next file from the calling thread. After the last file it only sets _done,
        /// and finalize then waits for the next timer tick.
        /// </summary>
        private void ready()
        {
            if (_opt.verbose)
            {
                Util.log("檔案【" + _allFiles[_currentFileIndex] + "】轉置完成，進度： " + (_currentFileIndex + 1) + "/" + _allFiles.Length);
                Util.log(" ");
            }

            if (_currentFileIndex < _allFiles.Length - 1)
            {
                if (_opt.verbose)
                    Util.log("準備下一個檔案");

                _currentFileIndex++;

                executeThread();
            }
            else
                _done = true;
        }

        private void init()
        {
            if (timer != null)
            {
                timer.Close();
                timer.Dispose();
            }

            // Converts seconds to milliseconds, so 60 becomes 60000.
            timer = new System.Timers.Timer(_opt.timeout * 1000);
            // The timer must keep ticking so that a tick after _done can call finalize.
            timer.AutoReset = true;
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
        }

        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (_opt.verbose)
                Util.log("timer_Elapsed" + System.DateTime.Now.ToString("mm:ss"));

            lock (_indexLock)
            {
                if (_done)
                {
                    finalize();
                }
                else 
                {
                    // An unchanged index means the current file ran past the timeout. Its thread is
                    // not stopped; the output is deleted and the next file, if any, is started.
                    if (_currentFileIndex == _timerStartIndex)
                    {
                        Util.log("檔案【" + _allFiles[_currentFileIndex] + "】轉置失敗");
                        fileDeleteError();
                        if (_currentFileIndex < _allFiles.Length - 1)
                        {
                            _currentFileIndex++;
                            executeThread();
                        }
                        else
                            _done = true;
                    }
                }
            }
        }

        private void finalize()
        {
            timer.Enabled = false;
            timer.Close();
            timer.Dispose();

            Util.log(" ");
            Util.log("所有轉置工作完成");

            _allDone = true;
        }

        //找出目錄中的檔案
        private void processDirectory(string srcDir)
        {
            // Takes only the .wav files in this folder; subfolders are covered by the recursion
            // below.
            string[] _candidateFiles = System.IO.Directory.GetFiles(srcDir, "*.wav");

            _allFiles = _allFiles.Concat(_candidateFiles).ToArray();

            string[] subdirs = System.IO.Directory.GetDirectories(srcDir);

            foreach (string subDir in subdirs)
                processDirectory(subDir);
        }

        /// <summary>
        /// Deletes the current output file. A failure is logged rather than thrown.
        /// </summary>
        public void fileDeleteError()
        {
            try
            {
                if (System.IO.File.Exists(_outputFile))
                {
                    System.IO.File.Delete(_outputFile);
                }
            }
            catch (Exception err)
            {
                Util.log(err.Message);
            }

            if (_opt.verbose)
                Util.log("已刪除轉置失敗檔案" + _outputFile);

            Util.log("轉置失敗檔案刪除完成");
        }
    }
}
