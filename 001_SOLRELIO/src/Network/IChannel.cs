using System;
using System.Collections.Generic;
using SOLRELIO.Common;
using SOLRELIO.DataAccess;

namespace SOLRELIO.Network
{
	/// <summary>
	/// A link to devices, shared by the data sources that request it, that carries queries.
	/// </summary>
	public interface IChannel
	{
		string Name { get; set; }

		NamedProperties ConnectionProperties { get; }

		void Initialize(NamedProperties connectionProperties);

		StatusCode Connect(out DiagnosticInfo diagnosticInfo);

		void RequestChannel(IDataSource dataSource);

		void ReleaseChannel(IDataSource dataSource);

		IAsyncResult ExecuteQuery(IChannelQuery query);

		IChannelResponse ExecuteQuerySync(IChannelQuery query);

		List<IOBuffer> GetChannelTrafficData(int position, int count);

		void Shutdown();
	}
}
