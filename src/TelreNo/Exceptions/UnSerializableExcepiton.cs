/*
 * Exception whose message names the given type and asks for that type to be marked Serializable.
 */
using System;

namespace TelreNo.Exceptions
{
	/// <summary>
    /// 类型未标记为可序列化时，在序列化时抛出此类型异常
    /// </summary>
	public class UnSerializableExcepiton : Exception
	{
		public UnSerializableExcepiton(Type type)
			: base(string.Format("类型{0}未标记为可序列化,无法进行序列化存储。请对类型标记为Serializable。", type))
		{ }
	}
}
