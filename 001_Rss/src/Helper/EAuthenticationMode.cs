namespace Rss.Helper
{
	/// <summary>
	/// 代理验证模式
	/// </summary>
	public enum EAuthenticationMode
	{
		/// <summary>
		/// 无验证
		/// </summary>
		None = 0,
		/// <summary>
		/// 系统默认
		/// </summary>
		Default = 1,
		/// <summary>
		/// 自定义
		/// </summary>
		Custom = 2,
		/// <summary>
		/// 使用全局设置
		/// </summary>
		UseGlobalSetting = 3,
	}
}
