/*
 * Evaluates Boolean items that are defined as trees of AND, OR and NOT over single bits of device
 * registers. The work happens in two phases that share state with the base ReadCommand. First,
 * GetReadCommandParameters walks each item's tree and collects every register it refers to, with
 * no duplicates. The caller reads those registers and passes the raw bytes in through
 * SetReadResult. Read then rebuilds each tree as a LINQ expression, with the bit values fetched as
 * constants. It compiles and runs that expression, and any failure becomes a Bad status for that
 * item.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using SOLRELIO.Common;
using SOLRELIO.Data;
using System.Collections;
using DataItemValueResult = SOLRELIO.Data.ItemValueResult;
using DataItemValueResultCollection = SOLRELIO.Data.ItemValueResultCollection;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The base class owns the register parameter collection and the stored raw results. This class
    /// overrides both parameter collection and the collection Read, so the single-item Read in the
    /// base also routes here.
    /// </summary>
    public class LogicalExpressionReadCommand : ReadCommand, IReadCommand
    {
        /// <summary>
        /// Creates class instance of LogicalExpressionReadCommand for resolving :LogicalExpressionCommand for read   
        /// </summary>
        /// <param name="datasource">DataSource Class Instance</param>
        public LogicalExpressionReadCommand(IModbusDataSource datasource)
            : base(datasource)
        {
        }

        /// <summary>
        /// Computes the modbus parameters required to resolve :LogicalExpressionCommand for read 
        /// </summary>
        /// <param name="itemsToRead"></param>
        /// <returns></returns>
        public override ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
             // Clearing reuses the base collection so registers from an earlier call don't linger;
             // the same instance is returned.
             _ReadCommandParameters.Clear();
            foreach (Item item in itemsToRead)
            {
                try
                {
                    // Only the first child of the item's definition is used as the tree root; any
                    // further children are ignored.
                    LogicalExpressionCommandDefinition logicalExprnDefn = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name) as LogicalExpressionCommandDefinition;
                    if (logicalExprnDefn != null)
                    {
                        //Parse The expression and extract bit expressions. Fill ModbusItemCollection by calling AddModbusItem
                        ExpressionDefinition exprn = logicalExprnDefn.Children.ElementAtOrDefault(0) as ExpressionDefinition;
                        // Registers are collected here, not the item itself, because the item's
                        // value is computed from those registers' bits.
                        ParseExprnAndAddModbusItem(exprn);
                    }
                    else
                    {
                        // Items whose definition is not a logical expression add no registers;
                        // they are only logged.
                        Log.Error(string.Format("LogicalExpressionReadCommand::GetModbusItemCollection: ModbusCompositeBoolDataItemDefinition is not found for {0}", item.Name));
                    }
                    
                }
                catch (ConfigurationException confEx)
                {
                    // Only ConfigurationException is caught, so one badly configured item still
                    // lets later items contribute registers; other exceptions propagate.
                    Log.Error("Error while Configuring in LogicalExpressionReadCommand", confEx);
                }
               
            }
            return _ReadCommandParameters;
        }
        /// <summary>
        /// Resloves the logicalexpression command parmeters
        /// </summary>
        /// <param name="context"></param>
        /// <param name="itemsToRead"></param>
        /// <param name="values"></param>
        /// <param name="diagnosticInfoCollection"></param>
        /// <returns></returns>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out DataItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // The returned status is Good unless some item's diagnostic is not Good.
            StatusCode statusCode = StatusCode.Good;
            
            values = new DataItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);
            foreach (Item item in itemsToRead)
            {
                DataItemValueResult tempItemValueResult = null;
                DiagnosticInfo diagInfo = new DiagnosticInfo();
                // Bad is the default so that an item which fails before RunExpression returns is
                // reported as Bad.
                diagInfo.StatusCode = StatusCode.Bad;
                try
                {
                    LogicalExpressionCommandDefinition logicalExprnDefn = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name) as LogicalExpressionCommandDefinition;
                    ExpressionDefinition exprn = logicalExprnDefn.Children.ElementAtOrDefault(0) as ExpressionDefinition;
                    // RunExpression catches its own errors and returns a Bad result, so a missing
                    // register shows up as a Bad value rather than an exception here.
                    tempItemValueResult = RunExpression(exprn);
                    tempItemValueResult.Name = item.Name;;
                    diagInfo.StatusCode = tempItemValueResult.StatusCode;
                }
                catch(ConfigurationException ce)
                {
                    Log.Error("Exception occured while calculating LogicalExpressionCommandDefinition", ce);
                    // In this case tempItemValueResult stays null, so a null entry is added to
                    // values.
                    diagInfo = ce.DiagnosticInfo;
                }

                finally
                {
                    // Adding in finally gives exactly one value and one diagnostic per item, in
                    // input order, so positions stay aligned even when an item fails.
                    values.Add(tempItemValueResult);
                    diagnosticInfoCollection.Add(diagInfo);
                    // A null diagnostic also counts as failure; one failed item makes the whole
                    // call Bad while the other values are still returned.
                    if (diagInfo == null || !StatusCode.IsGood(diagInfo.StatusCode))
                        statusCode = StatusCode.Bad;
                }    
            }
            return statusCode;
        }

        protected virtual DataItemValueResult RunExpression(ExpressionDefinition expressionDefinition)
        {
            // The result starts as Bad, so any failure while building or running the expression
            // leaves it Bad with no value.
            DataItemValueResult result = new DataItemValueResult { StatusCode = (StatusCode)StatusCode.Bad.Code};
            try
            {
                //Create and  Execute the Expression
                Expression exp = BuildExpression(expressionDefinition);
                // The lambda takes no parameters because every bit value was already embedded as a
                // constant while building; compiling and invoking only evaluates the logic, e.g.
                // And(true, Not(false)) gives true.
                var lambda = Expression.Lambda<Func<bool>>(exp);
                Func<bool> func = lambda.Compile();
                result.Value = func();
                result.StatusCode = (StatusCode)StatusCode.Good.Code;
                result.Timestamp = DateTime.Now;
                result.TimestampSpecified = true;
                result.QualitySpecified = false;
            }
            catch (Exception ex)
            {
                // A missing register, a wrong operand count and a null subtree all end up here,
                // and each leaves the result Bad.
                Log.Error("Error Captured in RunExpression", ex);
            }

            return result;
        }

        protected bool IsValidExpression(ExpressionDefinition exprn)
        {
             // AND and OR need at least two operands; with fewer, this throws, and RunExpression
             // catches it.
             if (exprn.Children.Count() < 2)
            {
                throw new Exception(string.Format("LogicalExpressionReadCommand::IsValidExpression: ExpressionDefinition {0}, should have atleast two parameters",exprn.Name));
            }
            return true;
        }

        /// <summary>
        /// Operands are folded left to right: a, b, c become And(And(a, b), c).
        /// </summary>
        private Expression CreateAndExpression(AndExprDefinition andExprn)
        {
            Expression exp = null;

            if(IsValidExpression(andExprn) == false)
            { return exp;};

            //1. Create the expression for the first two parameters (Assuming that all have at least two parameters)
            exp = Expression.And(BuildExpression(andExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(andExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));

            //2. Now create the 'AND' expression for rest of the parameters, if any
            if (andExprn.Children.Count() > 2)
            {
                for (int i = 2; i < andExprn.Children.Count(); i++)
                {
                    exp = Expression.And(exp, BuildExpression(andExprn.Children.ElementAtOrDefault(i) as ExpressionDefinition));
                }
            }
            
            return exp;
        }

        /// <summary>
        /// The same left fold with Or: a, b, c become Or(Or(a, b), c).
        /// </summary>
        private Expression CreateOrExpression(OrExprDefinition orExprn)
        {
            Expression exp = null;

            if (IsValidExpression(orExprn) == false)
            { return exp; };

            //1. Create the expression for the first two parameters (Assuming that all have at least two parameters)
            exp = Expression.Or(BuildExpression(orExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(orExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));

            //2. Now create the 'OR' expression for rest of the parameters, if any
            if (orExprn.Children.Count() > 2)
            {
                for (int i = 2; i < orExprn.Children.Count(); i++)
                {
                    exp = Expression.Or(exp, BuildExpression(orExprn.Children.ElementAtOrDefault(i) as ExpressionDefinition));
                }
            }

            return exp;
        }
        
        private Expression CreateNotExpression(NotExprDefinition notExprn)
        {
            //The NOT expression must have exactly one parameter
            if ((notExprn.Children.Count() < 1) || (notExprn.Children.Count() > 1))
            {
                // NOT takes exactly one operand; zero or several throw, and RunExpression catches
                // it.
                throw new Exception(string.Format("LogicalExpressionReadCommand::CreateNotExpression: ExpressionDefinition {0}, should have only one parameter", notExprn.Name));
            }

            //Create the NOT expression for the single expression only (Assuming there is only one parameter)
            return Expression.Not(BuildExpression(notExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition));
        }

        private Expression CreateBitEqualExpression(BitEqualExpressionDefinition bitEqualExprn)
        {
            // The register bit is read now, while the tree is built, not when the compiled
            // function runs.
            bool bitValuefromResult = GetBitValue(bitEqualExprn);
            if (bitEqualExprn.PreCondition == null)
            {
                // With no precondition the expression is simply the bit's value.
                return System.Linq.Expressions.Expression.Constant(bitValuefromResult);
            }
            // With a precondition the node is true when the bit equals it; e.g. bit false and a
            // precondition converting to false gives Equal(false, false), which is true, so this
            // inverts the bit.
            return System.Linq.Expressions.Expression.Equal(System.Linq.Expressions.Expression.Constant(bitValuefromResult), System.Linq.Expressions.Expression.Constant(Convert.ToBoolean(bitEqualExprn.PreCondition)));
        }
        
        #region "Protected methods that can be overriden to create specialized expression evaluation"
        /// <summary>
        /// Nodes are dispatched by runtime type. Any other type, or null, yields null, which the
        /// And, Or, Not and Lambda factories reject with ArgumentNullException, ending in
        /// RunExpression's catch.
        /// </summary>
        protected virtual Expression BuildExpression(ExpressionDefinition elementDefinition)
        {
            Expression expn = null;

            if ( elementDefinition is BitEqualExpressionDefinition)
            {
                expn = CreateBitEqualExpression(elementDefinition as BitEqualExpressionDefinition);
            }
            else if (elementDefinition is AndExprDefinition)
            {
                expn = CreateAndExpression(elementDefinition as AndExprDefinition);
            }
            else if (elementDefinition is OrExprDefinition)
            {
                expn = CreateOrExpression(elementDefinition as OrExprDefinition);
            }
            else if (elementDefinition is NotExprDefinition)
            {
                expn = CreateNotExpression(elementDefinition as NotExprDefinition);
            }

            return expn;
        }

        /// <summary>
        /// Parses the LogicalExpression,recursively add register to the list in order to construct modbus parameters
        /// </summary>
        /// <param name="elementDefinition"></param>
        protected virtual void ParseExprnAndAddModbusItem(ExpressionDefinition elementDefinition)
        {
            // The root itself may be a comparison node, for example a tree that is a single bit
            // test.
            if(elementDefinition is ComparisionExpressionDefinition) 
            {
                AddModbusItem(elementDefinition as ComparisionExpressionDefinition);
            }

            // Direct children that are comparisons are added. Any other child is not added itself;
            // only its own children are recursed into. For example, in And(Or(b1, b2), b3), b3 is
            // added directly and b1 and b2 are added by recursion.
            elementDefinition.Children.ToList().ForEach(C =>
            {
                if (C is ComparisionExpressionDefinition)
                {
                    AddModbusItem(C as ComparisionExpressionDefinition);
                }
                else
                {
                    // Trying to fetch the immediate child of ExpressionDefination only.
                    C.Children.ToList().ForEach(E => ParseExprnAndAddModbusItem(E as ExpressionDefinition));
                }
            });
        }

        /// <summary>
        /// Add's modbusItem to modbusItemCollection of ReadCommandParameter
        /// </summary>
        /// <param name="bitExpression"></param>
        /// <returns></returns>
        protected void AddModbusItem(ComparisionExpressionDefinition bitExpression)
        {
            
            ModbusItem modbusItem = null;
            // A comparison's Register names its own data item definition. If that definition is
            // missing, nothing is added, and GetBitValue later throws for that register.
            ModbusCommandDefinition tag = _DataSource.ModbusConfiguration.GetDataItemDefinition(bitExpression.Register);
            if (tag != null)
            {
                modbusItem = new ModbusItem(tag);

            }
            else
            {
                Log.Error(string.Format("LogicalExpressionReadCommand::AddModbusItem: ModbusDataItemDefinition is not found for {0}", bitExpression.Register));
                return;
            }

            //Add this item to Read Collection
            if (_ReadCommandParameters.Find(p => (p.Tag == modbusItem.Tag)) == null)
            {
                // Entries are deduplicated by Tag, so several bits from one register cause only
                // one read.
                _ReadCommandParameters.Add(modbusItem);
            }


        }
        #endregion
        /// <summary>
        /// Gets the bit value for Byte array register
        /// </summary>
        /// <param name="bitExprn"></param>
        /// <returns></returns>
        private bool GetBitValue(BitEqualExpressionDefinition bitExprn)
        {
            bool status = false;
            

            //Calculate the Ones and Zero's value

            ModbusItemValueResult register = _modbusItemResultCollection.Where(I => I.Tag.Name == bitExprn.Register).FirstOrDefault();
            // The register must be among the results stored through SetReadResult; if it is absent
            // or has a null value, this throws, and the item becomes Bad.
            if (register == null || register.Value == null)
            {
                throw new Exception(string.Format("LogicalExpressionReadCommand::GetBitValue: Failed to read register {0} " , bitExprn.Register));
            }
            Byte[] value = register.Value as Byte[];
            // Reversing first makes index 0 the least significant bit of the last byte, so the
            // bytes read as a big-endian number. For example, 0x01, 0x80 reverse to 0x80, 0x01,
            // giving index 0 = 0, index 7 = 1 and index 8 = 1.
            BitArray bits = new BitArray(value.Reverse().ToArray());
            // An index at or past the bit count (8 per byte) throws ArgumentOutOfRangeException.
            status = bits.Get(bitExprn.Index);
            return status;
        }
    }
}
