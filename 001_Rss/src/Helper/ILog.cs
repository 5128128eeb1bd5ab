/*
 * Named logger handed out by LogManager.GetLogger. Each level method asks the shared LogManager
 * whether that level is enabled and, if so, writes one line tagged with the level and this
 * logger's name.
 */
namespace Rss.Helper
{
	public class ILog
	{
		#region members

		private string _loggerName;

		#endregion

		public ILog(string loggerName)
		{
			_loggerName = loggerName;
		}

		protected void LogMessage(string msg, string str)
		{
			// Calling Warn("x") on a logger named "IOHelper" writes "WARN IOHelper - x";
			// LogManager then adds the time and thread id.
			LogManager.Instance.WriteToLog(msg + " " + _loggerName + " - " + str);
		}

		/// <summary>
		/// Debug level message
		/// </summary>
		/// <param name="str"></param>
		public void Debug(string str)
		{
			if (LogManager.Instance.ShouldLog(LogLevel.Debug))
			{
				LogMessage("DEBUG", str);
			}
		}

		/// <summary>
		/// Info level message
		/// </summary>
		/// <param name="str"></param>
		public void Info(string str)
		{
			if (LogManager.Instance.ShouldLog(LogLevel.Info))
			{
				LogMessage("INFO", str);
			}
		}

		/// <summary>
		/// Warn level message
		/// </summary>
		/// <param name="str"></param>
		public void Warn(string str)
		{
			if (LogManager.Instance.ShouldLog(LogLevel.Warn))
			{
				LogMessage("WARN", str);
			}
		}

		/// <summary>
		/// Error level message
		/// </summary>
		/// <param name="str"></param>
		public void Error(string str)
		{
			if (LogManager.Instance.ShouldLog(LogLevel.Error))
			{
				LogMessage("ERROR", str);
			}
		}

		/// <summary>
		/// Fatal level message
		/// </summary>
		/// <param name="str"></param>
		public void Fatal(string str)
		{
			if (LogManager.Instance.ShouldLog(LogLevel.Fatal))
			{
				LogMessage("FATAL", str);
			}
		}
	}
}
