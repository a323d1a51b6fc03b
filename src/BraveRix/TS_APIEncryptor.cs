using System;
using System.Text;

namespace BraveRix
{
	/// <summary>
	/// The saga server's payload format: a text travels as the Base64 of its UTF-8 bytes, escaped to
	/// ride in a URL query. No cipher is applied.
	/// </summary>
	public static class TS_APIEncryptor
	{
		public static string Encrypt(string text)
		{
			return Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(text)));
		}

		public static string Decrypt(string text)
		{
			return Encoding.UTF8.GetString(Convert.FromBase64String(Uri.UnescapeDataString(text)));
		}
	}
}
