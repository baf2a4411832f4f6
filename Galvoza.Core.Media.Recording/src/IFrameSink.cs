/*
 * Receiver contract: implementers get each media frame through OnFrame.
 */
namespace Galvoza.Core.Media.Recording
{
	public interface IFrameSink
	{
		void OnFrame(MediaFrame frm);
	}
}
