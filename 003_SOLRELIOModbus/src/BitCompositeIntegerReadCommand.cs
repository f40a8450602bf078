using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Collections;

using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Util;
using SOLRELIO.Configuration;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Builds one integer from configured bit expressions: each child of the item definition is an
    /// Or expression whose boolean result becomes one bit of the value, in child order.
    /// </summary>
    public class BitCompositeIntegerReadCommand : CompositeIntegerReadCommand
    {
         /// <summary>
        /// Initializes a new instance of the <see cref="BitCompositeIntegerReadCommand"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public BitCompositeIntegerReadCommand(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        /// <summary>
        /// Gets the modbus item collection.
        /// </summary>
        /// <param name="itemsToRead">The items to read.</param>
        /// <returns></returns>
        public override ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // The collection is a shared field and is rebuilt on every call, so earlier request
            // parameters never carry over.
            _ReadCommandParameters.Clear();

            foreach (Item Item in itemsToRead)
            {
                //Get the ConfigurationElement
                ModbusCommandDefinition CompositeIntegerDataItemDef = _DataSource.ModbusConfiguration.GetDataItemDefinition(Item.Name);

                if (CompositeIntegerDataItemDef == null)
                {
                    Log.Debug(string.Format("BitCompositeIntegerReadCommand::GetModbusItemCollection. ModbusCommandDefinition is not found for {0} ",
                        Item.Name));
                    // An item with no definition is skipped rather than failing the whole batch,
                    // so the returned collection can hold fewer registers than items requested.
                    continue;
                }

                //For each bit item definition
                foreach (IConfigurationElement ce in CompositeIntegerDataItemDef.Children )
                {
                    // Every child must be an OrExprDefinition; any other element type throws
                    // InvalidCastException here, which nothing in this method catches.
                    OrExprDefinition orExprn = ( OrExprDefinition)ce;
                    ExpressionDefinition exprn = (ExpressionDefinition)orExprn ;
                    // Only collects the registers the expressions refer to; no value is evaluated
                    // at this stage.
                    ParseExprnAndAddModbusItem(exprn);
                }
            }

            return _ReadCommandParameters;
        }

        /// <summary>
        /// Read data device
        /// </summary>
        /// <param name="context"></param>
        /// <param name="itemsToRead"></param>
        /// <param name="values"></param>
        /// <param name="diagnosticInfoCollection"></param>
        /// <returns></returns>
        public override StatusCode Read(
            OperationContext context,
            ItemCollection itemsToRead,
            out ItemValueResultCollection values,
            out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode ret = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            foreach (Item Item in itemsToRead)
            {
                ItemValueResult IVR = null;
                // Starts as Bad so that an item which throws still reports a failing diagnostic.
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                try
                {
                    // A definition of another type yields null through "as", and the call below
                    // then throws NullReferenceException, which the ConfigurationException handler
                    // does not catch.
                    BitCompositeIntegerCommandDefinition cdef = _DataSource.ModbusConfiguration.GetDataItemDefinition(Item.Name) as BitCompositeIntegerCommandDefinition;
                
                    IVR = this.GetItemValueResult(cdef);
                    diagnosticInfo.StatusCode = IVR.StatusCode;
                    if (StatusCode.IsError(IVR.StatusCode))
                    {
                        // The overall result keeps the last error status seen, so later items
                        // overwrite earlier errors.
                        ret = IVR.StatusCode;
                    }
                }
                catch (ConfigurationException ex)
                {
                    diagnosticInfo = ex.DiagnosticInfo;
                    IVR = new ItemValueResult()
                    {
                        StatusCode = StatusCode.Bad,
                        Name = Item.Name
                    };
                    Log.Error("Exception occured while reading BitCompositeIntegerReadCommand", ex);
                }
                finally
                {
                    // The finally block always adds one value and one diagnostic per item, keeping
                    // both collections aligned with itemsToRead.
                    values.Add(IVR);
                    diagnosticInfoCollection.Add(diagnosticInfo);
                }
            }

            return ret;
        }

        /// <summary>
        /// Gets the item value result of the composite integer.
        /// </summary>
        /// <param name="compositeIntDataItemDef">The composite integer definition.</param>
        /// <returns></returns>
        private ItemValueResult GetItemValueResult(BitCompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult IVR = null;

            // The bit list is replaced on each read, so bits from an earlier read never accumulate
            // on the shared definition.
            compositeIntDataItemDef.BitItemDefinitions = new List<BitItemDefinition>();

            //For each bit item definition, evaluate the expression 
            //and build the BitItem definitions
            foreach (IConfigurationElement ce in compositeIntDataItemDef.Children)
            {
                OrExprDefinition orExprn = (OrExprDefinition)ce;
                ExpressionDefinition exprn = (ExpressionDefinition)orExprn;

                IVR = RunExpression(exprn);

                // A failed expression yields a null Value; the whole item is then reported as Bad
                // rather than packing the remaining bits into shifted positions.
                if (IVR == null || IVR.Value == null)
                {
                    return new ItemValueResult()
                    {
                        StatusCode = StatusCode.Bad,
                        Name = compositeIntDataItemDef.Name
                    };
                }
                if (IVR != null && IVR.Value != null)
                {
                    BitItemDefinition bdef = new BitItemDefinition();
                    bdef.Name = orExprn.Name;
                    bdef.Value =  IVR.Value.ToString();

                    compositeIntDataItemDef.BitItemDefinitions.Add(bdef);
                }
            }

            //Evaluate the overall composite integer value
            IVR = GetCompositeDataItemValueResult(compositeIntDataItemDef);

            //Evaluate Mask value
            if (compositeIntDataItemDef.MaskValue > 0 &&
                IVR.Value != null )
            {
                // The mask is applied only when positive; zero or a negative mask leaves the value
                // unmasked. For example, 0x1F5 with mask 0xFF gives 0xF5.
                int value = Convert.ToInt32(IVR.Value);
                IVR.Value = value & compositeIntDataItemDef.MaskValue;
            }

            return IVR;
        }

        /// <summary>
        /// Gets the item value result.
        /// </summary>
        /// <param name="compositeIntDataItemDef">The composite integer definition.</param>
        /// <returns></returns>
        private  ItemValueResult GetCompositeDataItemValueResult(BitCompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult IVR;
            ItemValueResult ret = new ItemValueResult()
                {
                    Timestamp = DateTime.Now, 
                    TimestampSpecified = true,
                    QualitySpecified = false,
                    Name = compositeIntDataItemDef.Name,
                    StatusCode = StatusCode.Good 
                };

            IVR = ret;

            // The byte count covers whole bytes: 10 bits need 2 bytes, and the unused high bits
            // stay zero.
            int bitItemDefCount = compositeIntDataItemDef.BitItemDefinitions.Count;
            //Get the total bytes
            //0-8 bytes - 1 byte
            //9-16 bytes - 2 bytes
            //17-24 - 3 bytes
            //25 - 32 - 4 bytes
            int bytesCount = GetBytesCount(bitItemDefCount);
            byte[] retArray = new byte[bytesCount];

            int count = 0;
            bool[] bitArr = new bool[bitItemDefCount];
            foreach (BitItemDefinition BID in compositeIntDataItemDef.BitItemDefinitions)
            {
                if (!string.IsNullOrEmpty(BID.Value))
                {
                    // Bits are packed in list order, so the first definition becomes bit 0.
                    bitArr[count] = Convert.ToBoolean(BID.Value);
                    count++;
                }
            }

            {
                // BitArray places element 0 in the least significant bit of byte 0.
                BitArray arr = new BitArray(bitArr);
                // Copy the values into array
                arr.CopyTo(retArray, 0);
                // I want to be able to read it as 7 6 5 4 3 2 1 0 15 14 13 ...
                if (retArray.Length > 1)
                    retArray = retArray.Reverse().ToArray();

                // The bytes are reversed so the most significant byte comes first. For example,
                // bits 0 and 9 set give {0x01, 0x02}, which becomes {0x02, 0x01} before host
                // conversion.
                IVR.Value = GetHostValue(retArray, compositeIntDataItemDef.DeviceToHostConverter);
                return IVR;
            }
        }


        /// <summary>
        /// Builds the expression.
        /// </summary>
        /// <param name="elementDefinition">The expression definition.</param>
        /// <returns></returns>
        protected virtual Expression BuildExpression(ExpressionDefinition elementDefinition)
        {
            // An unrecognised definition type returns null, and that null later makes lambda
            // creation fail inside RunExpression.
            Expression expression = null;

            if (elementDefinition is BitEqualExpressionDefinition)
            {
                expression = CreateBitEqualExpression(elementDefinition as BitEqualExpressionDefinition);
            }
            else if (elementDefinition is AndExprDefinition)
            {
                expression = CreateAndExpression(elementDefinition as AndExprDefinition);
            }
            else if (elementDefinition is OrExprDefinition)
            {
                expression = CreateOrExpression(elementDefinition as OrExprDefinition);
            }
            else if (elementDefinition is NotExprDefinition)
            {
                expression = CreateNotExpression(elementDefinition as NotExprDefinition);
            }

            return expression;
        }


        /// <summary>
        /// Creates the and expression.
        /// </summary>
        /// <param name="andExprn">The and exprn.</param>
        /// <returns></returns>
        private Expression CreateAndExpression(AndExprDefinition andExprn)
        {
            Expression exprn = null;

            if (!IsValidExpression(andExprn))
            {
                return exprn;
            }

            // A bitwise And on two booleans evaluates both operands without short-circuiting; the
            // result is the same as a logical And.
            exprn = Expression.And(BuildExpression(andExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                                                   BuildExpression(andExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            //The Child <Exprn> elements can have more than two
            //so build the full tree.
            if (andExprn.Children.Count > 2)
            {
                // Extra children are folded in from the left, so a, b, c becomes ((a & b) & c).
                for (int i = 2; i < andExprn.Children.Count; i++)
                {
                    exprn = Expression.And(exprn,BuildExpression(andExprn.Children.ElementAtOrDefault(i) as ExpressionDefinition));
                }
            }

            return exprn;
        }

        /// <summary>
        /// Creates the or expression.
        /// </summary>
        /// <param name="orExprn">The or exprn.</param>
        /// <returns></returns>
        private Expression CreateOrExpression(OrExprDefinition orExprn)
        {
            Expression exprn = null;

            if (!IsValidExpression(orExprn))
            {
                return exprn;
            }

            exprn = Expression.Or(BuildExpression(orExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                                                       BuildExpression(orExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            //The Child <Exprn> elements can have more than two
            //so build the full tree.
            if (orExprn.Children.Count > 2)
            {
                for (int i = 2; i < orExprn.Children.Count; i++)
                {
                    exprn = Expression.Or(exprn,BuildExpression(orExprn.Children.ElementAtOrDefault(i) as ExpressionDefinition));
                }
            }


            return exprn;
        }

        /// <summary>
        /// Creates the not expression.
        /// </summary>
        /// <param name="notExprn">The not exprn.</param>
        /// <returns></returns>
        private Expression CreateNotExpression(NotExprDefinition notExprn)
        {
            //NotExprn can be only one.
            if (notExprn.Children.Count < 1 ||
                notExprn.Children.Count > 1 )
            {
                // This throws a plain Exception, not a ConfigurationException, so it is caught by
                // RunExpression and does not reach Read's handler.
                throw new Exception(string.Format("LogicalExpressionReadCommand::CreateNotExpression: ExpressionDefinition {0}, should have only one parameter", notExprn.Name));
            }

            return Expression.Not(BuildExpression(notExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition));
        }


        /// <summary>
        /// Creates the bit equal expression.
        /// </summary>
        /// <param name="bitEqualExprn">The bit equal exprn.</param>
        /// <returns></returns>
        private Expression CreateBitEqualExpression(BitEqualExpressionDefinition bitEqualExprn)
        {
            // The register value is read while the tree is being built and stored as a constant,
            // so the compiled lambda holds a snapshot of the data.
            bool actualValue = GetBitValue(bitEqualExprn);
            if (bitEqualExprn.PreCondition == null)
            {
                return Expression.Constant(actualValue);
            }
            // With a PreCondition the bit is compared against it, so "false" inverts the test; a
            // string that is not true or false throws FormatException.
            return Expression.Equal(Expression.Constant(actualValue),
                                         Expression.Constant(Convert.ToBoolean(bitEqualExprn.PreCondition)));
        }

        private bool GetBitValue(BitEqualExpressionDefinition bitExprn)
        {
            bool ret = false;
            ModbusItemValueResult iVR = _modbusItemResultCollection.Where(I => I.Tag.Name == bitExprn.Register).FirstOrDefault();

            if (iVR == null ||
                iVR.Value == null)
            {
                //Error
                throw new Exception(string.Format("LogicalExpressionReadCommand::GetBitValue: Failed to read register {0} ", bitExprn.Register));
            }

            byte[] retArray = iVR.Value as byte[];
            // The register bytes are reversed so that bit index 0 is the least significant bit of
            // the last received byte, which is the low byte of a big-endian register.
            BitArray arr = new BitArray(retArray.Reverse().ToArray());

            // An Index outside the array's bit length throws ArgumentOutOfRangeException.
            ret = arr.Get(bitExprn.Index);
            return ret;
        }

        /// <summary>
        /// Determines whether [is valid expression] [the specified exprn].
        /// </summary>
        /// <param name="exprn">The exprn.</param>
        /// <returns></returns>
        private bool IsValidExpression(ExpressionDefinition exprn)
        {
            // And and Or need at least two operands; this check throws instead of returning false,
            // so the false branches in the callers are never taken.
            if (exprn.Children.Count < 2)
                throw new Exception(string.Format("LogicalExpressionReadCommand::IsValidExpression: ExpressionDefinition {0}, should have atleast two parameters", exprn.Name));

            return true;

        }

        /// <summary>
        /// Parses the exprn and add if modbus item was found.
        /// </summary>
        /// <param name="elementDefinition">The element definition.</param>
        protected virtual void ParseExprnAndAddModbusItem(ExpressionDefinition elementDefinition)
        {
            // The children of a child that is not a comparison are visited directly, so that
            // child's own type is never checked itself.
            if (elementDefinition is ComparisionExpressionDefinition )
            {
                AddModbusItem(elementDefinition as ComparisionExpressionDefinition);
            }

            //Parse the children elements iteratively
            //Big assumption - The type of children element are same that is <And> or <Or> or <Not>
            //if it is not the case then there will be lot of confusion
            elementDefinition.Children.ToList().ForEach(C =>
                {
                    if (C is ComparisionExpressionDefinition)
                    {
                        AddModbusItem(C as ComparisionExpressionDefinition);
                    }
                    else
                    {
                        C.Children.ToList().ForEach(E =>
                            ParseExprnAndAddModbusItem(E as ExpressionDefinition));
                    }
                });

        }

        /// <summary>
        /// Adds the modbus item.
        /// </summary>
        /// <param name="bitExpression">The bit expression.</param>
        protected void AddModbusItem(ComparisionExpressionDefinition bitExpression)
        {
            ModbusItem commonFormatModbusItem = null;
            ModbusCommandDefinition modbusPresentItemDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(bitExpression.Register);

            if (modbusPresentItemDefinition != null)
            {
                commonFormatModbusItem = new ModbusItem(modbusPresentItemDefinition);
            }
            else
            {
                Log.Error(string.Format("LogicalExpressionReadCommand::AddModbusItem: ModbusDataItemDefinition is not found for {0}", bitExpression.Register));
                return;
            }
            
            //Add modbus item to collection hash
            if (_ReadCommandParameters.Find(p => (p.Tag == commonFormatModbusItem.Tag)) == null)
            {
                _ReadCommandParameters.Add(commonFormatModbusItem);
            }
        }

        /// <summary>
        /// Runs the expression.
        /// </summary>
        /// <param name="expressionDefinition">The expression definition.</param>
        protected virtual ItemValueResult RunExpression(ExpressionDefinition expressionDefinition)
        {
            //Create a wrapper
            ItemValueResult ret = new ItemValueResult()
            {
                StatusCode = StatusCode.Bad
            };

            // Any failure while building, compiling or running the expression leaves the status as
            // Bad with a null Value, which makes the caller report the whole item as Bad.
            try
            {
                Expression validationExpression = BuildExpression(expressionDefinition);

                // The lambda needs a bool-typed body; a null body throws, and that is caught
                // below.
                Expression<Func<bool>> lambda = Expression.Lambda<Func<bool>>(validationExpression);

                // Compile the lambda to executable code
                Func<bool> compiledExpression = lambda.Compile();

                // Execute it
                ret.Value = compiledExpression();

                //set the default values
                ret.StatusCode = StatusCode.Good;
                ret.Timestamp = System.DateTime.Now;
                ret.TimestampSpecified = true;
                ret.QualitySpecified = false;
            }
            catch (Exception ex)
            {
                Log.Error("Exception occured in RunExpression", ex);
            }
            return ret;
        }
    }
}
