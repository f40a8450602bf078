using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
  /// <summary>
    /// Handles commands that use both the AM_PLUSID and the AMGROUP indexes
    /// </summary>
    public class MultiIndexReadHartCommand : HartCommand
    {
        /// <summary>
        /// Contains a map of which indicators need to be populated with which indexes
        /// </summary>
      private Dictionary<string, string> _RequestParamToIndexMap = new Dictionary<string, string>();
      
      /// <summary>
      /// Contains a map of the parameters that each need indexes when the command is received
      /// </summary>
      private Dictionary<string, HartParameterTag> _ExtentedReplyMap = new Dictionary<string, HartParameterTag>();

       /// <summary>
      /// Initializes a new instance of the <see cref="MultiIndexReadHartCommand" /> class.
      /// </summary>
      /// <param name="dataSource">The data source</param>
      /// <param name="tag">The current tag</param>
      /// <param name="config">The configuration</param>
      /// <param name="channel">The formate channel instance</param>
      public MultiIndexReadHartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
        : base(dataSource, tag, config, channel)
        {
          // The reply parameter set is fixed for this command; the index maps below depend only on
          // the definition.
          _Response.Parameters = GetReadParameterCollection();
          foreach (HartParameterTag p in tag.Reply)
          {
            // Maps a reply parameter to the request parameter that selects its index. A repeated
            // name keeps the last group.
            if (!string.IsNullOrWhiteSpace(p.Group))
            {
              _RequestParamToIndexMap[p.Name] = p.Group;
            }
          }

          foreach (HartParameterTag p in tag.ExtendedReply)
          {
            // A repeated extended-reply name keeps the last definition.
            _ExtentedReplyMap[p.Name] = p;
          }
      }

      /// <summary>
      /// Reads the specified context.
      /// </summary>
      /// <param name="context">The context for the operation</param>
      /// <param name="itemsToRead">The items to read command</param>
      /// <param name="values">The values read</param>
      /// <param name="diagnosticInfo">Any diagnostic value response</param>
      /// <returns>The status code for the operation</returns>
      public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
      {
        Guard.ArgumentNotNull(context, "context");
        Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

        var status = StatusCode.Good;
        values = new ItemValueResultCollection();
        diagnosticInfo = null;

        try
        {
          //group the requested items by index parameter and index value
          Dictionary<string, Dictionary<int, Dictionary<string, string>>> itemIndexMap = new Dictionary<string, Dictionary<int, Dictionary<string, string>>>();

          //load up the extended replies 
          foreach (Item item in itemsToRead)
          {
            // Only extended-reply names add index work. Plain reply names are filled from the
            // first device pass.
            if (_ExtentedReplyMap.ContainsKey(item.Name))
            {
              var parameterTag = _ExtentedReplyMap[item.Name];
              // The extended tag's Value is the index to request. A non-numeric value throws and
              // ends in the catch below.
              int value = Convert.ToInt32(parameterTag.Value);
              // Group names a reply parameter, and that parameter's group names the request
              // parameter. A missing key throws KeyNotFoundException.
              var group = _RequestParamToIndexMap[parameterTag.Group];

              if (!itemIndexMap.ContainsKey(group))
              {
                itemIndexMap[group] = new Dictionary<int, Dictionary<string, string>>();
              }
              
              if (!itemIndexMap[group].ContainsKey(value))
              {
                itemIndexMap[group][value] = new Dictionary<string, string>();
              }
              
              // Example: extended item X has Group R and Value 3, and R's group is Q. That gives
              // itemIndexMap[Q][3][R] = X.
              itemIndexMap[group][value][parameterTag.Group] = parameterTag.Name;
            }
          }

          //after packing all the extended replies
          // Only request parameters without a fixed value can consume index values; other entries
          // would never be emptied.
          var indexableRequestNames = new HashSet<string>();
          foreach (HartParameterTag requestTag in _Tag.Request)
          {
            if (requestTag.Value == null)
            {
              indexableRequestNames.Add(requestTag.Name);
            }
          }
          foreach (var key in itemIndexMap.Keys.ToList())
          {
            if (!indexableRequestNames.Contains(key))
            {
              itemIndexMap.Remove(key);
            }
          }

          bool build = true;
          // Each pass is one device transaction that consumes one index value per request
          // parameter. At least one pass always runs, even with no extended items.
          while (true)
          {
            var itemToIndexMap = new Dictionary<string, string>();

            _Request = new HartCommandRequest();

            foreach (HartParameterTag tag in _Tag.Request)
            {
              HartParameter replyItem = null;

              // A fixed value in the definition takes precedence over any pending index.
              if (tag.Value != null)
              {
                replyItem = new HartParameter(tag.Name, tag.Length, tag.DataType, tag.Value);
              }
              else if (itemIndexMap.ContainsKey(tag.Name))
              {
                // Dictionary key order is not defined, so index values may be requested in any
                // order.
                var value = itemIndexMap[tag.Name].Keys.First();

                replyItem = new HartParameter(tag.Name, tag.Length, tag.DataType, value);

                foreach (var item in itemIndexMap[tag.Name][value])
                {
                  itemToIndexMap[item.Key] = item.Value;
                }

                // Removing the consumed value makes the next pass take the next one. Removing the
                // emptied entry lets the loop end.
                itemIndexMap[tag.Name].Remove(value);
                if(itemIndexMap[tag.Name].Count == 0)
                {
                  itemIndexMap.Remove(tag.Name);
                }
              }
              else if (tag.IsCacheable)
              {
                replyItem = new HartParameter(tag.Name, tag.Length, tag.DataType);
                replyItem.Value = _HartDataSource.GetIndexItemValue(tag.Name);
              }
              else if( tag != null && tag.UseModbusOverHart )
              {
                replyItem = new HartParameter(tag.Name, tag.Length, tag.DataType, 0);

                StatusCode writeStatus = StatusCode.Good;
                VariableDefinition configVar = _Configuration.GetDataItemDefinition(tag.Name);

                if( configVar != null )
                {
                  ItemResult writeResults;
                  DiagnosticInfo writeDiagnosticInfo = new DiagnosticInfo( (int)StatusCode.Good);
                  // Data type and starting address are written in that order before
                  // ModbusDataValue is read. If either write fails, its status is returned.
                  writeStatus = _HartDataSource.Write(context,
                                        new ItemValue( "ModbusOverHartDataType", GetDataTypeValue( configVar.DataType)), out writeResults, out writeDiagnosticInfo);
                  if( StatusCode.IsGood( writeStatus ) )
                    writeStatus = _HartDataSource.Write(context,
                                        new ItemValue( "ModbusOverHartStartingAddress", configVar.Value), out writeResults, out writeDiagnosticInfo);
                  if( !StatusCode.IsGood( writeStatus ) )
                    return writeStatus;

                  ItemValueResult readResults = null;
                  DiagnosticInfo readDiagnosticInfo = null;
                  writeStatus = _HartDataSource.Read( context, new Item( "ModbusDataValue" ), out readResults, out readDiagnosticInfo );
                  if( !StatusCode.IsGood( writeStatus ) )
                    return writeStatus;
                  // A value outside Int16 range throws into the catch below.
                  replyItem.Value = Convert.ToInt16( readResults.Value );

                }
              }
              else
              {
                replyItem = new HartParameter(tag.Name, tag.Length, tag.DataType, 0);
              }

              _Request.Parameters.Add(replyItem);
            }

            status = ExecuteCommand();

            // A failed pass adds nothing and ends the loop, and its status is returned.
            if (StatusCode.IsGood(status))
            {
              foreach (HartParameter parameter in _Response.Parameters)
              {
                var hartParameter = _Tag.Reply.Find(parameter.Name);

                ItemValueResult valueResult = null;


                // An indexed reply value is reported under the extended item name that asked for
                // that index.
                if (!string.IsNullOrWhiteSpace(hartParameter.Group) && itemToIndexMap.ContainsKey(parameter.Name))
                {
                  valueResult = new ItemValueResult();
                  valueResult.Name = itemToIndexMap[parameter.Name];
                  valueResult.Value = parameter.Value;
                  valueResult.StatusCode = status;
                }
                else if (build)
                {
                  valueResult = new ItemValueResult();
                  valueResult.Name = parameter.Name;
                  valueResult.Value = parameter.Value;
                  valueResult.StatusCode = status;
                }

                // Only requested names are returned. The first value for a name wins.
                if (valueResult != null && itemsToRead.Contains(valueResult.Name) && !values.Contains(valueResult.Name))
                {
                  values.Add(valueResult);
                }
              }
            }
            else
            {
              break;
            }

            build = false;
            
            if(itemIndexMap.Count == 0)
            {
              break;
            }
          }
        }
        catch (Exception ex)
        {
          // After an exception, the values read so far are returned with a Bad status.
          Log.Error("Exception while reading data", ex);
          status = StatusCode.Bad;
        }
        return status;
      }

      /// <summary>
      /// This will determine what the data type should be returned to read given the type required from the configuration file.
      /// </summary>
      /// <param name="DataType">Type of the data from the configuration file.</param>
      /// <returns>Integer value for the Hart command we need to send.    The expectation is that those integer values are specified in the Hart Conformance test.</returns>
      private int GetDataTypeValue( string DataType )
      {
        // Any type not listed below maps to 2, the same as int16. A null DataType throws.
        int convertedValue = 2;
        switch(DataType.ToLower())
        {
          case "int16":
          case "uint16":
            {
              convertedValue = 2;
              break;
            }
          case "int32":
          case "uint32":
            {
              convertedValue = 3;
              break;
            }
          case "float":
            {
              convertedValue = 4;
              break;
            }
          case "bool":
            {
              convertedValue = 1;
              break;
            }
        }

        return convertedValue;
      }
    }
}
