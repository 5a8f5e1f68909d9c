/*
 * Turns strings into bytes with UTF-8 on the listed Windows, macOS, iOS and Android runtimes, and
 * with the runtime's default encoding on any other platform.
 */
using System.Text;
using UnityEngine;

namespace SC.Utils
{
	public static class StringExtensions
	{
		public static string GetUtf8(this string data)
		{
			byte[] bytes = null;

			switch (Application.platform)
			{
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
				case RuntimePlatform.IPhonePlayer:
				case RuntimePlatform.Android:
					bytes = Encoding.UTF8.GetBytes(data);
					break;
				default:
					bytes = Encoding.Default.GetBytes(data);
					break;
			}

			// The bytes are always decoded as UTF-8. On the listed platforms this gives back an
			// equal string; elsewhere the result depends on what the default encoding produced.
			return Encoding.UTF8.GetString(bytes);
		}

		public static byte[] GetUtf8Bytes(this string data)
		{
			byte[] bytes = null;

			switch (Application.platform)
			{
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
				case RuntimePlatform.IPhonePlayer:
				case RuntimePlatform.Android:
					bytes = Encoding.UTF8.GetBytes(data);
					break;
				default:
					bytes = Encoding.Default.GetBytes(data);
					break;
			}

			return bytes;
		}
	}
}
