using System.Diagnostics;

namespace Sydevia.ParkMaster.Common.Auxilliary
{
	public delegate void ByteEventHandler(object sender, string prefix, byte[] buffer);

	public class wLog
	{
		private ByteEventHandler d;

		public event ByteEventHandler OnBytes
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				d = (ByteEventHandler)System.Delegate.Combine(d, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				d = (ByteEventHandler)System.Delegate.Remove(d, value);
			}
		}

		public string WriteBytes(string prefix, byte[] buffer, int Len, bool isNewLn)
		{
			string text = "";
			try
			{
				for (int i = 0; i < Len; i++)
				{
					text = text + buffer[i].ToString("X").PadLeft(2, '0') + " ";
				}
				Trace.WriteLine(text, prefix);
				if (d != null)
				{
					d(this, prefix, buffer);
				}
			}
			catch
			{
			}
			return text;
		}
	}
}
