// Stand-in for the DirectShow interop library (namespace DShowNET). DirectShow is a Windows
// renderer and is not rebuilt here: this holds only the members RecorderTest's preview rendering
// calls, which runs only for a plug-in that hands out a graph. Nothing here renders.
using System;

namespace DShowNET
{
	public enum PinDirection
	{
		Input,
		Output
	}

	public interface IBaseFilter
	{
	}

	public interface IPin
	{
	}

	public interface IGraphBuilder
	{
		int FindFilterByName(string pName, out IBaseFilter ppFilter);
		int Render(IPin ppinOut);
	}

	public interface IMediaControl
	{
		int Run();
	}

	public class DsUtils
	{
		/// <summary>
		/// No pin can be found without DirectShow: answers E_NOTIMPL and leaves ppPin as it was.
		/// </summary>
		public static int FindPin(IBaseFilter filter, PinDirection direction, string pinName, ref IPin ppPin)
		{
			return unchecked((int) 0x80004001);
		}
	}
}
