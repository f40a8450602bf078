/*
 * Reads items from a device by grouping them by an index code and sending one read command per
 * distinct index. Each requested item is looked up first in the extended reply tags, whose fixed
 * value or cached index value picks its group. Items found only in the default reply tags join the
 * first group seen, or form group 0 when no indexed group exists. For each group, the request
 * carries the index code and the response is rebuilt from GetReadParameterCollection. Each item
 * then takes its value from the response parameter named by its Group or its own name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Network;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    public class SetReadHartCommand : HartCommand
    {

        /// <summary>
        /// Tag name of the parameter that carries the index code sent with each read.
        /// </summary>
        private readonly string Index_Code_To_Read = "IndexCodeToRead";

        public SetReadHartCommand() : base() { }

        public SetReadHartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel) 
        {
        
        }

        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");
            StatusCode result = StatusCode.Good;
            // 设置值返回
            values = new ItemValueResultCollection();
            diagnosticInfo = null;

            // 要反馈的用户流水号所在的索引
            int userCodeWithRevisionNoIndex = -1;
            // Default reply tags matched by requested items; they have no index of their own and
            // are attached to a group after the loop.
            HartParameterTagCollection replyParameterWithRevisionNo = new HartParameterTagCollection();
            try
            {
                // 注意先将数据添充进去，容易导致应答参数序列与参数序列不一致的
                Dictionary<int, HartParameterTagCollection> replyCollection = new Dictionary<int, HartParameterTagCollection>();
                // Every requested item gets a result entry up front, so an item that matches no
                // tag is still returned, with no value set.
                foreach (Item item in itemsToRead)
                {
                    // 将要读的项填充到返回的值集合中
                    ItemValueResult value = new ItemValueResult();
                    value.Name = item.Name;
                    values.Add(value);
                    // 寻找每个需要读取的项（从数据库中取）所在的应答序列
                    HartParameterTag rp = _Tag.ExtendedReply.Find(item.Name);
                    if (rp == null)
                    {
                        HartParameterTag defaultParameter = _Tag.Reply.Find(item.Name);
                        // 如果默认的装置中找到，并且从请求信息中可以获取到，而扩展特征表中没有找到
                        // eg: RecordSum,人性化的增加一个该项的请求，以提高处理的及时性
                        if (defaultParameter != null)
                        {
                            replyParameterWithRevisionNo.Add(defaultParameter);
                            continue;
                        }
                        // Items found in neither the extended nor the default reply tags are
                        // skipped without a request.
                        continue;
                    }

                    // The index defaults to 0: a non-numeric fixed value leaves TryParse at 0, and
                    // so does a tag that is neither fixed nor cacheable.
                    int index = 0;
                    // 从数据库中读取，当数据库中获取多个的时候，不应该多读（提高效率），所以插入时接近最优提前放好
                    // 索引号会在extendedParameter中被缓存，建议不要缓存这个参数的名称
                    if (rp.Value != null)
                    {
                        Int32.TryParse(rp.Value.ToString(), out index);
                    }
                    else if (rp.IsCacheable)
                    {
                        // Convert.ToInt32 returns 0 when the cached value is null.
                        index = Convert.ToInt32(_HartDataSource.GetIndexItemValue(rp.Name));
                    }
                    // For example, items A (index 3), B (index 5) and C (index 3) give groups
                    // 3:{A,C} and 5:{B}, and 3 becomes the first-seen index.
                    if (!replyCollection.ContainsKey(index))
                    {
                        HartParameterTagCollection newCollection = new HartParameterTagCollection();
                        newCollection.Add(rp);
                        replyCollection[index] = newCollection;
                        if (userCodeWithRevisionNoIndex == -1)
                            userCodeWithRevisionNoIndex = index;
                        continue;
                    }
                    replyCollection[index].Add(rp);
                }

                // 有时候会反馈流水号，每次得多请求一次，这个索引要设置正确！
                if (replyParameterWithRevisionNo.Count > 0)
                {
                    // The first-seen index stays -1 only when no group was created, so index 0 is
                    // free and this assignment adds a group rather than replacing one.
                    if (userCodeWithRevisionNoIndex == -1)
                    {
                        // 没有读取命令的索引包含要匹配的参数！
                        replyCollection[0] = replyParameterWithRevisionNo;
                    }
                    else
                    {
                        // 包含的话就进行归类，方便接下来获取数据
                        foreach (HartParameterTag rpt in replyParameterWithRevisionNo)
                        {
                            replyCollection[userCodeWithRevisionNoIndex].Add(rpt);
                        }
                    }
                }

                // One command is sent per group, and result is overwritten each time, so without
                // an exception the returned status is that of the last group sent.
                foreach (int key in replyCollection.Keys)
                {
                    // 赋值读取相应的数据
                    _Request.Parameters = new HartParameterCollection();
                    HartParameterTag hpt = _Tag.Reply.Find(Index_Code_To_Read);
                    HartParameter indexCode = new HartParameter(hpt.Name, hpt.Length, hpt.DataType);
                    // The group key becomes the value of the index code request parameter.
                    indexCode.Value = key;
                    _Request.Parameters.Add(indexCode);

                    // Response parameters are rebuilt for each command, so one group's reply
                    // values do not carry over into the next.
                    _Response.Parameters = GetReadParameterCollection();
                    result = ExecuteCommand();

                    // 处理返回值,可能会序列越界
                    foreach (HartParameterTag rp in replyCollection[key])
                    {
                        // Tags that share a Group read the same response parameter; without a
                        // Group, the tag's own name is used.
                        string groupKeyName = rp.Group;
                        if (string.IsNullOrEmpty(groupKeyName))
                            groupKeyName = rp.Name;
                        HartParameter rps = _Response.Parameters.Find(groupKeyName) as HartParameter;
                        if (rps != null)
                        {
                            // Each item gets the value and status of its own group's command; an
                            // item whose response parameter is missing keeps its empty entry.
                            if (values.Contains(rp.Name))
                            {
                                values[rp.Name].Value = rps.Value;
                                values[rp.Name].StatusCode = result;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { 
                // Values filled before the exception remain in the collection; only the returned
                // status becomes Bad.
                result = StatusCode.Bad;
            }
            return result;
        }

        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            throw new NotImplementedException();
        }

        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            throw new NotImplementedException();
        }
    }
}
