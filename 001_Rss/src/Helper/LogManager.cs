/*
 * Process-wide file logger behind ILog: ShouldLog filters by the configured level, and WriteToLog
 * appends timestamped lines under a lock. When the file passes the size limit, it is closed and
 * renamed with a timestamp suffix, and renamed files beyond the history count are deleted before a
 * fresh file is opened. Configure must run before the first write, because the directory and file
 * name come from it. Any logging failure is written to LogExceptions.txt instead of being thrown.
 */
using System;
using System.IO;

namespace Rss.Helper
{
	public class LogManager
	{
		#region members

		/// <summary>
		/// Size limit in bytes, checked against the file length before each write, so a file can
		/// exceed it by one line.
		/// </summary>
		private int _logFileSize;
		/// <summary>
		/// How many rotated files matching the log name are kept after each rollover.
		/// </summary>
		private int _logHistoryFiles;
		private string _fileDirectory;
		private string _fileName;

		private LogLevel _logLevel;

		private StreamWriter _currentLogFile;

		#endregion

		#region public functions

		/// <summary>
		/// Configure the logger
		/// </summary>
		public void Configure(LogLevel logLevel, int fileSize, int historyFiles, string fileDirectory, string fileName)
		{
			_logLevel = logLevel;
			_logFileSize = fileSize;
			_logHistoryFiles = historyFiles;
			_fileDirectory = fileDirectory;
			_fileName = fileName;
		}

		/// <summary>
		/// Whether to log the message or not
		/// </summary>
		public bool ShouldLog(LogLevel msgLogLevel)
		{
			// Levels rank Debug, Info, Warn, Error, Fatal, and a message passes when the
			// configured level is the same or lower. With Warn configured, Warn, Error and Fatal
			// pass, while Debug and Info are dropped.
			switch (msgLogLevel)
			{
				case LogLevel.Debug:
					return _logLevel == LogLevel.Debug;
				
				case LogLevel.Info:
					return _logLevel == LogLevel.Info || _logLevel == LogLevel.Debug;
				
				case LogLevel.Warn:
					return _logLevel == LogLevel.Warn || _logLevel == LogLevel.Info || _logLevel == LogLevel.Debug;
				
				case LogLevel.Error:
					return _logLevel == LogLevel.Error || _logLevel == LogLevel.Warn || _logLevel == LogLevel.Info || _logLevel == LogLevel.Debug;
				
				case LogLevel.Fatal:
					return (_logLevel == LogLevel.Fatal || _logLevel == LogLevel.Error || _logLevel == LogLevel.Warn || _logLevel == LogLevel.Info || _logLevel == LogLevel.Debug);
			}

			// should not get here
			return false;
		}

		#endregion

		#region static functions

		public static LogManager Instance
		{
			get {return _logManager;}
		}

		#endregion

		#region private/protected functions and ctor

		protected LogManager()
		{
			_currentLogFile = null;
		}

		protected void OpenLogFile()
		{
			if (_currentLogFile != null)
			{
				_currentLogFile.Close();
				_currentLogFile = null;

				// rename existing log file
				string fileName = Path.Combine(_fileDirectory, _fileName);
				string fileNameNew = Path.Combine(_fileDirectory, _fileName) + "." + DateTime.Now.ToString("dd.MM.yyyy-HH.mm.ss");
				File.Move(fileName, fileNameNew);

				// handle log history-files
				TruncateLogFilesHistory();
			}

			// Append continues an existing file after a restart, and ReadWrite sharing lets others
			// open the log while it is being written.
			FileStream fileStream = new FileStream(Path.Combine(_fileDirectory, _fileName), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
			_currentLogFile = new StreamWriter(fileStream);
		}

		protected void HandleException(Exception ex)
		{
			try
			{
				// Any failure while recording the exception is swallowed, so logging never throws
				// into its caller.
				StreamWriter sw = new StreamWriter(Path.Combine(_fileDirectory, "LogExceptions.txt"), true);
				sw.WriteLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString());
				sw.WriteLine(ex.ToString());
				sw.Close();
			}
			catch
			{
			}
		}

		public void WriteToLog(string str)
		{
			lock(this)
			{
				try
				{
					FileInfo fileInfo = new FileInfo(Path.Combine(_fileDirectory, _fileName));

					if (_currentLogFile == null)
					{
						OpenLogFile();
					}
					else if (fileInfo.Length > _logFileSize)
					{
						OpenLogFile();
					}

					_currentLogFile.Write(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " ");
					// The thread id separates interleaved lines when several threads log.
					_currentLogFile.Write("[" + AppDomain.GetCurrentThreadId().ToString() + "] ");
					_currentLogFile.WriteLine(str);

					_currentLogFile.Flush();
				}
				catch(Exception ex)
				{
					HandleException(ex);
				}
			}
		}

		/// <summary>
		/// Truncates old log files, and leaves only the specified amount of log files.
		/// Note: function should be called from synchonirized code.
		/// </summary>
		protected void TruncateLogFilesHistory()
		{
			try
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(_fileDirectory);
				FileInfo[] logFiles = directoryInfo.GetFiles(_fileName + "*");

				if (logFiles == null)
				{
					return;
				}

				if (logFiles.Length > _logHistoryFiles)
				{
					// Sorted oldest first, so the loop deletes the oldest files: with 7 matching
					// files and a history of 5, the first 2 are removed.
					Array.Sort(logFiles, new FileInfoComparer());
				
					for (int ind = 0; ind < logFiles.Length - _logHistoryFiles; ind ++)
					{
						FileInfo fi = logFiles[ind];
						fi.Delete();
					}
				}
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}
		}
		#endregion

		#region utility functions

		public static ILog GetLogger(string loggerName)
		{
			return new ILog(loggerName);
		}
		#endregion

		#region members
		private static LogManager _logManager = new LogManager();

		#endregion
	}
}
