/*
 * A list of DiagnosticInfo entries; the int constructor presets its capacity.
 */
using System.Collections.Generic;

namespace SOLRELIO.Common
{
	public class DiagnosticInfoCollection : List<DiagnosticInfo>
	{
		public DiagnosticInfoCollection()
		{
		}

		public DiagnosticInfoCollection(int capacity) : base(capacity)
		{
		}
	}
}
