/*
 * Sequential layout with 8-byte packing keeps fields in declared order for native interop.
 */
using System.Runtime.InteropServices;

namespace Steamworks
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct CallbackMsg_t
	{
		public int m_hSteamUser;

		public int m_iCallback;

		public nint m_pubParam;

		public int m_cubParam;
	}
}
