/*
 * Writes the first Len bytes of a buffer to the trace as two-digit hex under a prefix, then raises
 * OnBytes with the whole buffer.
 */
using System.Diagnostics;

namespace Sydevia.ParkMaster.Common.Auxilliary
{
	public delegate void ByteEventHandler(object sender, string prefix, byte[] buffer);

	public class wLog
	{
		public event ByteEventHandler OnBytes;

		public string WriteBytes(string prefix, byte[] buffer, int Len, bool isNewLn)
		{
			string text = "";
			// Any exception is swallowed, so the caller gets whatever hex text was built before
			// it, e.g. "0A FF " for bytes 10 and 255.
			try
			{
				for (int i = 0; i < Len; i++)
				{
					text = text + buffer[i].ToString("X").PadLeft(2, '0') + " ";
				}
				Trace.WriteLine(text, prefix);
				if (OnBytes != null)
				{
					OnBytes(this, prefix, buffer);
				}
			}
			catch
			{
			}
			return text;
		}
	}
}
