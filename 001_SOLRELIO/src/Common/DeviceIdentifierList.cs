/*
 * A plain list of device identities, created empty by its constructor.
 */
using System.Collections.Generic;

namespace SOLRELIO.Common
{
	public class DeviceIdentifierList : List<DeviceIdentity>
	{
		public DeviceIdentifierList()
		{
		}
	}
}
