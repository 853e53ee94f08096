/*
 * A report sent to the server that carries a group plus its previous and current phase and level.
 */
using Melvezo;

// ReSharper disable InconsistentNaming

namespace MT.Protocol
{
	[SSE.ToServer]
	public class PhotoStudioProgressed : PostReportReq
	{
		public int Group;
		public int PrevPhase;
		public int PrevLevel;
		public int Phase;
		public int Level;
	}
}
