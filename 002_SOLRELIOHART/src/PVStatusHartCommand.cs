using System;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;

namespace SOLRELIO.HART
{
	public class PVStatusHartCommand : HartCommand
	{
		//number of item commands that can be read with 33:  the maximum number of commands that can be sent
		//with 33 minus 1 (one for status byte parameter)
		private const int _MAXITEMCMD33CANREAD = 4;
		private HartParameterCollection _Extension = new HartParameterCollection();

		public PVStatusHartCommand( ) {}

		public PVStatusHartCommand( IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel ) : base( dataSource, tag, config, channel ) 
		{
		}

		/// <summary>
		/// Sends request to read the specified PV and/or status item values.  
		/// </summary>
		/// <param name="context"></param>
		/// <param name="itemsToRead"></param>
		/// <param name="values"></param>
		/// <param name="diagnosticInfo"></param>
		/// <returns> StatusCode </returns>
		public override StatusCode Read( OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
		{
			Util.Guard.ArgumentNotNull( context, "context" );
			Util.Guard.CollectionNotNullOrEmpty( itemsToRead, "itemsToRead" );

			StatusCode statusCode = StatusCode.Good;
			values         = new ItemValueResultCollection();
			diagnosticInfo = null;

			//get item information
			HartParameterCollection itemExtension = new HartParameterCollection();
			foreach (Item item in itemsToRead)
			{
			  ItemValueResult result = new ItemValueResult( new ItemIdentifier(item.Name) );
			  values.Add(result);

			  //Some tags can be read with multiple extended commands so first check to see if
			  //the tag has been added already
			  HartParameter extParam = itemExtension.Find( item.Name );
			  if (extParam != null)
			  {
				//no tags to add
			  }
			  else
			  {
				//Users could choose to read one variable item and a group of
				//other variables.
				//Example: There are more than 4 commands for relative/Ordinary variable
				//value item.
				//Commands 33, 13 can read a max of 4 items per request.
				//If the relative variable value item ("_rel_variable_x_") and other
				//variable items are requested,
				//The algorithm will not handle requesting commands as intended when
				//the relative variable value item is contained in the first position
				//of the item collection, when more than four items are returned.
				//5 tags per extended command
				int indexOfParam = 0;
				 // A name that is not found gives -1, and -1 / 5 * 5 is 0 in integer division, so
				 // the first group is used.
				 indexOfParam = _Tag.ExtendedReply.FindIndex( delegate( HartParameterTag paramTag ) 
						{return item.Name == paramTag.Name;});
				  // Rounds down to the start of the group of five, so index 7 gives 5 and entries
				  // 5 to 9 are added.
				  int i = indexOfParam / 5 * 5;
				//add extended tag params to the list of items to read
				for(int j = i; j < i + 5; j++)
				{
				  HartParameterTag tag =_Tag.ExtendedReply[j];
				  HartParameter hartParam = new HartParameter(tag.Name, tag.Length, tag.DataType);
				  hartParam.Value = tag.Value;
                  itemExtension.Add(hartParam);
				}
			  }
			}

			//read item
			int index = 0;
			while (index < itemExtension.Count)
			{
			    //clear the request and response collections
			    _Request.Parameters = new HartParameterCollection();
			    _Response.Parameters = new HartParameterCollection();

				//add index to request and response collections
				int extCount = 0;
				//create a parameter for the status byte and add it
				HartParameterTag extParam = new HartParameterTag();
				// The response layout starts with the one-byte device status, ahead of the item
				// groups.
				extParam.Name = "DevStatus";
				extParam.DataType = "Byte";
				extParam.Length = 1;
				HartParameter hParam = new HartParameter(extParam);
				_Response.Parameters.Add(hParam);
				//process until we've gone through our entire item list or hit the maximum number
				//of items that can be read with 33.
				while (index < itemExtension.Count && extCount < _MAXITEMCMD33CANREAD)
				{
					// Only the first parameter of a group goes in the request, and all five are
					// expected back in the response.
					_Request.Parameters.Add(itemExtension[index]);
					_Response.Parameters.Add(itemExtension[index]);
					_Response.Parameters.Add(itemExtension[index+1]);
					_Response.Parameters.Add(itemExtension[index+2]);
					_Response.Parameters.Add(itemExtension[index+3]);
					_Response.Parameters.Add(itemExtension[index+4]);
					index += 5;
                    extCount++;
				}

				//pack request and capture response
         byte[] req = Pack();
         ChannelQuery query = new ChannelQuery();
         query.Context  = new OperationContext();
         query.Context.Priority = 1;
         query.Data     = req;
         AsyncQueryResult result = _Channel.ExecuteQuery(query) as AsyncQueryResult;

         // Query for the result
         while (!result.IsCompleted)
         {
            // Blocks the calling thread until the channel marks the query complete, checking every
            // 50 ms.
            Thread.Sleep(50);
         }

         // Each batch overwrites statusCode, so the return value reflects only the last batch
         // sent.
         if (result.Response.Data == null || Unpack(result.Response.Data) == false )
             statusCode = StatusCode.Bad;
         else
             statusCode = StatusCode.Good;

			//unpack response
			//unpack the status byte and on
				int valueIndex = 0;
				foreach(HartParameter hartParam in _Response.Parameters)
				{
				  // Only parameters whose names match a requested item are copied back. The rest
				  // of each group is unpacked and dropped.
				  if (values.Contains(hartParam.Name))
				  {
					ItemValueResult valueResult = ((ItemValueResult)values[hartParam.Name]);
					//parameter contains device status byte
					if (valueIndex % 5 == 0 && _Response.Parameters[valueIndex].Length == 1)
					{
					  int statusByte = Convert.ToInt32(hartParam.Value);
					  //0xC0 = binary 11000000 first 2 bits of status byte
					  statusByte = statusByte & 0xC0;
					  //move bits so we go 11000000 -> 00000011 = 3
					  statusByte = statusByte >> 6;
					  //assign value
					  valueResult.Value      = statusByte;
					  valueResult.StatusCode = result.Response.StatusCode;
					}
					else
					{
					  valueResult.Value      = hartParam.Value;
					  valueResult.StatusCode = result.Response.StatusCode;
					}
				  }
				  valueIndex ++;
				}
			}
			return statusCode;
		}

		/// <summary>
		/// This command is not supported.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="itemsToWrite"></param>
		/// <param name="results"></param>
		/// <param name="diagnosticInfo"></param>
		/// <returns></returns>
		public override SOLRELIO.Common.StatusCode Write (SOLRELIO.Common.OperationContext context, ItemValueCollection itemsToWrite, out SOLRELIO.Data.ItemResultCollection results, out SOLRELIO.Common.DiagnosticInfoCollection diagnosticInfo )
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// This command is not supported.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="itemToWrite"></param>
		/// <param name="result"></param>
		/// <param name="diagnosticInfo"></param>
		/// <returns></returns>
		public override SOLRELIO.Common.StatusCode Write (SOLRELIO.Common.OperationContext context, ItemValue itemToWrite, out SOLRELIO.Data.ItemResult result, out SOLRELIO.Common.DiagnosticInfo diagnosticInfo )
		{
			throw new NotSupportedException();
		}
	}
}
