// Stand-in for an external capture program, which drives a TV tuner that can't be had here.
// Usage: CaptureStub.exe CHANNEL [FILENAME]. With a file name it writes the channel into that
// file, a line at a time, until it is killed; with none (preview) it only runs until it is killed.
using System;
using System.IO;
using System.Threading;

namespace CaptureStub
{
	public class CaptureStub
	{
		public static void Main(string[] args)
		{
			string channel = args.Length > 0 ? args[0] : string.Empty;
			Console.WriteLine("CaptureStub: channel " + channel);
			StreamWriter writer = null;
			if (args.Length > 1)
				writer = new StreamWriter(args[1], false);
			while (true)
			{
				if (writer != null)
				{
					writer.WriteLine(channel);
					writer.Flush();
				}
				Thread.Sleep(200);
			}
		}
	}
}
