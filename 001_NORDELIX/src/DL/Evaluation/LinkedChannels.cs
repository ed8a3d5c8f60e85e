/*
 * Maps channels of another logger to positions in this logger's channel list and copies their
 * values into a measurement record.
 */
using System.Collections.Generic;

namespace NORDELIX.DL.Evaluation
{
	public class LinkedChannelInfo
	{
		public ID SourceID;
		public ID DestID;
		public int DestIndex;
	}
	
	public class LinkedChannelsInfo
	{
		public LoggerID ID;
		public List<LinkedChannelInfo> Channels = new List<LinkedChannelInfo>();
		public void AddChannel(ID sourceid, ID destid, int destindex)
		{
			for (int i = 0; i < Channels.Count; i++)
			{
				if (Channels[i].Equals(sourceid))
				{
					return;
				}
			}
			Channels.Add(new LinkedChannelInfo(){SourceID = sourceid, DestID = destid, DestIndex = destindex});
		}
		/// <summary>
		/// Source slots are the one-based channel number minus 1, and destination slots are the
		/// stored Channels positions. For example, number 4 with DestIndex 12 copies slot 3 into
		/// slot 12, state before value. Returns destmeasrec itself.
		/// </summary>
		public MeasRecord InsertTo(MeasRecord sourcemeasrec, MeasRecord destmeasrec)
		{
			for (int i = 0; i < Channels.Count; i++)
			{
				var srcindex = Channels[i].SourceID.Number - 1;
				var destindex = Channels[i].DestIndex;
				destmeasrec.SetValState(destindex, sourcemeasrec.GetValState(srcindex));
				destmeasrec.SetVal(destindex, sourcemeasrec.GetVal(srcindex));
			}
			return destmeasrec;
		}
	}
}
