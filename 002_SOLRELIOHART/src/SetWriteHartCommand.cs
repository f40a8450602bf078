using System;
using System.Collections.Generic;
using System.Linq;

using SOLRELIO;
using SOLRELIO.Network;
using SOLRELIO.Util;
using SOLRELIO.Common;
using SOLRELIO.Data;


namespace SOLRELIO.HART
{
  /// <summary>
  /// Writes values by grouping items by the index code in their extended reply tag and sending one
  /// command per group.
  /// </summary>
  public class SetWriteHartCommand : HartCommand
  {
    /// <summary>
    /// Name of the request parameter that receives the group's index code.
    /// </summary>
    readonly string Index_Code_To_Read = "IndexCodeToRead";

    public SetWriteHartCommand()
      : base()
    {
    }

    public SetWriteHartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
      : base(dataSource, tag, config, channel)
    {
    }

    /// <summary>
    /// Returns the status of the last command executed, or Good when no group was formed. The
    /// diagnostic output is always null.
    /// </summary>
    public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
    {
      StatusCode rc = StatusCode.Good;

      results = new ItemResultCollection();
      int prevIndex = -1;
      diagnosticInfo = null;

      foreach (ItemValue iv in itemsToWrite)
      {
        ItemResult result = new ItemResult(new ItemIdentifier(iv.Name));
        results.Add(result);
      }

      Dictionary<int, HartParameterTagCollection> indices = new Dictionary<int, HartParameterTagCollection>();
      HartParameterTagCollection commonTags = new HartParameterTagCollection();

      foreach (ItemValue iv in itemsToWrite)
      {
        ItemValueResult ivres = new ItemValueResult();
        ivres.Name = iv.Name;

        // Extended reply tags take precedence. Only names absent there fall back to the plain
        // reply (the common tags), and names found in neither are skipped.
        HartParameterTag paramTag = _Tag.ExtendedReply.Find(iv.Name);
        if (paramTag == null)
        {
          HartParameterTag commonTag = _Tag.Reply.Find(iv.Name);
          if (commonTag != null)
          {
            commonTags.Add(commonTag);
            continue;
          }
        }

        if (paramTag == null)
          continue;

        // A null or non-numeric tag value leaves the index code at 0, since TryParse writes 0 on
        // failure.
        int indexCode = 0;
        if (paramTag.Value != null)
        {
          int.TryParse(paramTag.Value.ToString(), out indexCode);
        }

        if (!indices.ContainsKey(indexCode))
        {
          indices[indexCode] = new HartParameterTagCollection();
          // Despite its name, this records the first index group created, which then also carries
          // all common tags.
          if (prevIndex == -1)
            prevIndex = indexCode;
        }
        indices[indexCode].Add(paramTag);
      }

      if (commonTags.Count > 0)
      {
        if (prevIndex == -1)
        {
          // There are no ER-only tags: 
          // simply add all common tags to the first request sent to the device
          indices[0] = commonTags;
        }
        else
        {
          foreach (HartParameterTag handTaggedCommonTag in commonTags)
          {
            HartParameterTag paramTag = handTaggedCommonTag;
            indices[prevIndex].Add(paramTag);
          }
        }
      }


      Dictionary<string, string> reqParamNames = new Dictionary<string, string>();
      Dictionary<string, string> reverseReqParamNames = new Dictionary<string, string>();
      ItemCollection itemsToRead = new ItemCollection();

      // One request/response cycle per index group. Dictionary key order is not guaranteed, so
      // groups may go out in any order.
      foreach (int index in indices.Keys)
      {
        bool readExtReplyParamUsingCommonTag = false;
        string storeLastParamName = string.Empty;
        reqParamNames.Clear();
        reverseReqParamNames.Clear();
        itemsToRead.Clear();

        _Request.Parameters = GetWriteParameterCollection();

        foreach (HartParameterTag paramTag in _Tag.ExtendedRequest)
        {
          int indexCode = 0;
          if (paramTag.Value != null)
          {
            int.TryParse(paramTag.Value.ToString(), out indexCode);
          }

          if (index == indexCode)
          {
            HartParameterTagCollection tags = indices[index];

            HartParameterTag commonTag =
              tags.Where(tag => tag.Name == paramTag.Name).FirstOrDefault();
            bool useCommonTag = (commonTag != null);

            if (useCommonTag)
            {
              // Extended request tags sharing a Group within one index make Dictionary.Add throw.
              reqParamNames.Add(paramTag.Group, paramTag.Name);
              reverseReqParamNames.Add(paramTag.Name, paramTag.Group);

              if (!indices[index].Contains(paramTag.Name))
              {
                // The item is not in the list of in/out tags returned in the extended reply
                // data already, so it must be read in a separate data acquisition cycle
                itemsToRead.Add(new Item(paramTag.Name));
                readExtReplyParamUsingCommonTag = true;
              }
              else
              {
                // The item is in the list of in/out tags returned in the extended reply
                // data already, which is the same as the list of parameters in the extended
                // request. The item will be read in the same acquisition cycle as the
                // in/our tags in the list BUT we still need to account for the fact that
                // the request needs to be populated with all parameters in order to issue
                // correct request
                storeLastParamName = paramTag.Name;
              }
            }
          }
        }

        // Request parameter names match extended request groups. Any request parameter without a
        // mapped group is read back so its current value is resent unchanged.
        foreach (HartParameterTag paramTag in _Tag.Request)
        {
          if (!reqParamNames.ContainsKey(paramTag.Name))
          {
            itemsToRead.Add(new Item(paramTag.Name));
          }
        }

        // Request parameters are only filled when something is read and that read succeeds. The
        // command is skipped for this group when that read fails.
        if (itemsToRead.Count > 0)
        {
          ItemValueResultCollection values;
          DiagnosticInfoCollection diagInfo;

          if (!readExtReplyParamUsingCommonTag && !string.IsNullOrEmpty(storeLastParamName))
          {
            // If all the parameters in the extended request are also in the list of inputs in the extended replies
            // then an exception is throw when PopulateExtendedResponseObject is called.  The reply message requires
            // the number of bytes returned in the response increments even if the data values are never sent 
            // in the extended response
            itemsToRead.Add(new Item(storeLastParamName));
          }

          StatusCode acquireStatus = _HartDataSource.Read(new OperationContext(), itemsToRead, out values, out diagInfo);
          if (StatusCode.IsGood(acquireStatus.Code))
          {
            // Value precedence: group index, then the caller's value, then the value just read,
            // else 0.
            foreach (HartParameter hartParam in _Request.Parameters)
            {
              string requestParamName = hartParam.Name;
              if (reqParamNames.ContainsKey(requestParamName))
              {
                requestParamName = reqParamNames[requestParamName];
              }

              if (requestParamName == Index_Code_To_Read)
              {
                hartParam.Value = index;
              }
              else if (itemsToWrite.Contains(requestParamName))
              {
                hartParam.Value = itemsToWrite[requestParamName].Value;
              }
              else if (values.Contains(requestParamName))
              {
                hartParam.Value = values[requestParamName].Value;
              }
              else
              {
                hartParam.Value = 0;
              }
            }
          }
          else
          {
            rc = acquireStatus;
            continue;
          }
        }
        // Reset before each execution so replies from one group don't carry into the next.
        _Response.Parameters = GetReadParameterCollection();
        rc = ExecuteCommand();
      }
      return rc;
    }
  }
}
