/*
 * Plain holder for one enumerated device's index and descriptive strings.
 */
using System;

namespace ExtIO_RTLSDR_u8
{
	public class RtlDeviceInfo
	{
		public int Index;
		public string Name;
		public string product;
		public string vendor;
		public string serial;
	}
}
