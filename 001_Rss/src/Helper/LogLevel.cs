namespace Rss.Helper
{
	/// <summary>
	/// 错误日志等级
	/// </summary>
	public enum LogLevel
	{
		/// <summary>
		/// 不记录
		/// </summary>
		None = 0,
		/// <summary>
		/// Debug
		/// </summary>
		Debug = 1,
		/// <summary>
		/// 信息
		/// </summary>
		Info = 2,
		/// <summary>
		/// 警告
		/// </summary>
		Warn = 3,
		/// <summary>
		/// 错误
		/// </summary>
		Error = 4,
		/// <summary>
		/// 致命错误
		/// </summary>
		Fatal = 5
	}
}
