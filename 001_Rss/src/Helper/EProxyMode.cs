namespace Rss.Helper
{
	/// <summary>
	/// 代理模式
	/// </summary>
	public enum EProxyMode
	{
		/// <summary>
		/// 无代理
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
