using System.Xml;
using System.Runtime.InteropServices;

namespace Rss.Helper
{
	/// <summary>
	/// Xml序列化接口
	/// </summary>
	[ComVisible(false)]
	public interface IXmlSerialize
	{
		/// <summary>
		/// 转换为Xml对象
		/// </summary>
		/// <returns></returns>
		XmlDocument ToXml();
		/// <summary>
		/// 从Xml对象加载
		/// </summary>
		/// <param name="doc"></param>
		void FromXml(XmlDocument doc);
	}
}
