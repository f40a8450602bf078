/*
 * Reads variables whose value is a state chosen by boolean expressions over Modbus registers that
 * were read beforehand. GetReadCommandParameters walks each item's states and, through the base
 * parser, collects the registers their first expressions reference. Once those registers are in
 * _modbusItemResultCollection, Read evaluates each state's expression in order and reports the
 * first true state's value. BuildExpression extends the base builder with constants, register
 * operands, greater-than chains and register status checks, each turned into LINQ expression
 * constants from the current results.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    public class VariableReadStateCommand : LogicalExpressionReadCommand
    {
        public VariableReadStateCommand(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        #region Method overrides
        public override ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // The shared parameter collection is rebuilt on every call, and the field itself is
            // returned.
            _ReadCommandParameters.Clear();
            foreach (Data.Item dataItem in itemsToRead)
            {
                try
                {
                    VariableReadStateCommandDefinition compositeBoolDefn = _DataSource.ModbusConfiguration.GetDataItemDefinition(dataItem.Name) as VariableReadStateCommandDefinition;
                    if (compositeBoolDefn != null)
                    {
                        // Only the first child expression of each state is parsed, which is the
                        // one Read evaluates.
                        foreach (Configuration.IConfigurationElement statedefinition in compositeBoolDefn.Children)
                        {
                            Common.StateItemDefinition sid = statedefinition as Common.StateItemDefinition;
                            ParseExprnAndAddModbusItem(sid.Children.ElementAt(0) as ExpressionDefinition);
                        }
                    }
                    else
                    {
                        // An item with no matching definition is logged and skipped. A
                        // ConfigurationException for one item is logged, and the loop moves on to
                        // the next.
                        Log.Error(String.Format("LogicalExpressionReadCommand::GetModbusItemCollection: ModbusCompositeBoolDataItemDefinition is not found for {0}", dataItem.Name));
                    }
                }
                catch (ConfigurationException ex)
                {
                    Log.Error("Configuration Exception in GetReadCommandParameters", ex);
                }
            }
            return _ReadCommandParameters;
        }

        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {

            // The returned status is Good unless some item's diagnostic is not Good.
            StatusCode statusCode = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);

            foreach (Data.Item dataItem in itemsToRead)
            {
                ItemValueResult itemResult = null;
                // Each item's diagnostic starts as Bad and takes the expression result's status
                // only when some state matches.
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo() { StatusCode = Common.StatusCode.Bad };
                try
                {
                    VariableReadStateCommandDefinition compositeBoolDefn = _DataSource.ModbusConfiguration.GetDataItemDefinition(dataItem.Name) as VariableReadStateCommandDefinition;
                    if (compositeBoolDefn != null)
                    {
                        foreach (Configuration.IConfigurationElement statedefinition in compositeBoolDefn.Children)
                        {
                            Common.StateItemDefinition sid = statedefinition as Common.StateItemDefinition;
                            if (sid.Children.Count > 0)
                            {
                                // States are tried in configuration order, and the first whose
                                // expression yields a value converting to true supplies its Value
                                // and ends the search. When none matches, itemResult holds the
                                // last state's result and the diagnostic stays Bad.
                                itemResult = RunExpression(sid.Children.ElementAt(0) as ExpressionDefinition);

                                if (itemResult.Value != null && Convert.ToBoolean(itemResult.Value) == true)
                                {
                                    itemResult.Value = sid.Value;
                                    diagnosticInfo.StatusCode = itemResult.StatusCode;
                                    break;
                                }
                            }
                        }
                        itemResult.Name = dataItem.Name;
                    }
                    else
                    {
                        Log.Error(String.Format("VariableReadStateCommand::Read: VariableReadStateCommandDefinition is not defined for {0}", dataItem.Name));
                    }
                }
                catch (ConfigurationException ce)
                {
                    Log.Error("Configuration Exception while Read:VariableReadStateCommand", ce);
                    if (itemResult != null)
                    {
                        // ce.DiagnosticInfo replaces the Bad default; it may be null, which the
                        // check below treats as Bad.
                        itemResult.StatusCode = (StatusCode)ce.StatusCode;
                    }
                    diagnosticInfo = ce.DiagnosticInfo;
                }
                catch (Exception ex)
                {
                    Log.Error("Exception Captured", ex);
                }
                finally
                {
                    // One value and one diagnostic are added for every requested item, even when
                    // the result is null, so the two collections stay aligned by index.
                    diagnosticInfoCollection.Add(diagnosticInfo);
                    values.Add(itemResult);
                    if (diagnosticInfo == null || !StatusCode.IsGood(diagnosticInfo.StatusCode))
                        statusCode = StatusCode.Bad;
                }
            }
            return statusCode;
        }
        #endregion

        #region CreateExpressions

        private Expression CreateVariableStatusExpression(VariableReadStatusExpressionDefinition statusExprn)
        {
            // The register's read status and the configured Status are compared as strings, so the
            // configured text must match the status's string form. A register with no result
            // compares as Bad_NotFound.
            object variableStatus = GetVaribleReadStatus(statusExprn);

            if (variableStatus == null)
                throw new Exception(String.Format("VariableReadStateCommand::CreateCompareExpression: ComparisionExpressionDefinition {0} value is null", statusExprn.Register));

            return Expression.Equal(Expression.Constant(Convert.ToString(variableStatus)), Expression.Constant(Convert.ToString(statusExprn.Status)));
        }

        private Expression CreateConstantExpression(ConstantExprDefinition constExprn)
        {
            if (constExprn.ConstantValue == null)
                throw new Exception(String.Format("VariableReadStateCommand::CreateConstantExpression: ConstantExprDefinition {0} value is null", constExprn.Name));

            // Constants and operands both become doubles, so comparisons between them here are
            // double against double.
            double constVal = Convert.ToDouble(constExprn.ConstantValue);
            return Expression.Constant(constVal);
        }

        private Expression CreateOperandExpression(OperandExpressionDefinition operandExprn)
        {
            // The register value is baked in as a constant, so the expression reflects the results
            // present when it is built.
            object operand = GetValue(operandExprn);

            if (operand == null)
                throw new Exception(String.Format("VariableReadStateCommand::CreateOperandExpression: OperandExpressionDefinition {0} value is null", operandExprn.Register));

            double operandValue = Convert.ToDouble(operand);
            return Expression.Constant(operandValue);
        }

        private Expression CreateGreaterThanExpression(GreaterThanExprDefinition greaterThanExprn)
        {
            Expression exprn = null;
            if (!IsValidExpression(greaterThanExprn))
            {
                return exprn;
            }
            // Extra children chain from left to right, each requiring the previous operand to be
            // greater than the next one.
            exprn = Expression.GreaterThan(BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));

            // Children 10, 5 and 2 build (10 > 5) && (5 > 2), which is true; each middle child is
            // built twice, once on each side.
            if (greaterThanExprn.Children.Count > 2)
            {
                for (int i = 2; i < greaterThanExprn.Children.Count; i++)
                {
                    exprn = Expression.AndAlso(exprn, Expression.GreaterThan(BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(i - 1) as ExpressionDefinition), BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(i) as ExpressionDefinition)));
                }
            }
            return exprn;
        }

        private Expression CreateGreaterThanorEqualtoExprDefinition(GreaterThanorEqualtoExprDefinition greaterThanorEqualtoExprn)
        {
            Expression exprn = null;
            if (!IsValidExpression(greaterThanorEqualtoExprn))
            {
                return exprn;
            }
            // Compares child 0 with child 1 using >=. Null is returned above when
            // IsValidExpression rejects the definition.
            exprn = Expression.GreaterThanOrEqual(BuildExpression(greaterThanorEqualtoExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(greaterThanorEqualtoExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));

            if (greaterThanorEqualtoExprn.Children.Count > 2)
            {
                for (int i = 2; i < greaterThanorEqualtoExprn.Children.Count; i++)
                {
                    exprn = Expression.GreaterThanOrEqual(exprn, BuildExpression(greaterThanorEqualtoExprn.Children.ElementAtOrDefault(i) as ExpressionDefinition));
                }
            }
            return exprn;
        }

        protected override Expression BuildExpression(ExpressionDefinition exprn)
        {
            // The base builder gets first choice. The types below are tried only when it returns
            // null, and any other type leaves the result null.
            Expression expression = base.BuildExpression(exprn);
            if (expression == null)
            {
                if (exprn is ConstantExprDefinition)
                {
                    expression = CreateConstantExpression(exprn as ConstantExprDefinition);
                }
                else if (exprn is GreaterThanExprDefinition)
                {
                    expression = CreateGreaterThanExpression(exprn as GreaterThanExprDefinition);
                }
                else if (exprn is OperandExpressionDefinition)
                {
                    expression = CreateOperandExpression(exprn as OperandExpressionDefinition);
                }
                else if (exprn is VariableReadStatusExpressionDefinition)
                {
                    expression = CreateVariableStatusExpression(exprn as VariableReadStatusExpressionDefinition);
                }
            }
            return expression;
        }


        #endregion


        #region GetStatus


        private object GetValue(ComparisionExpressionDefinition operandExprn)
        {
            object value = null;
            // The first result whose tag name equals the register is used. A missing result, a
            // null value or a value that is not a byte array throws.
            ModbusItemValueResult modbusItemValueResult = _modbusItemResultCollection.Where(I => I.Tag.Name == operandExprn.Register).FirstOrDefault();
            if (modbusItemValueResult == null || modbusItemValueResult.Value == null || !(modbusItemValueResult.Value is byte[]))
            {
                throw new Exception(string.Format("VariableReadStateCommand::GetValue: Failed to read register {0} ", operandExprn.Register));
            }
            // Lengths under 2 reverse the bytes before copying. Index selects offset 0 when it is
            // 0 and offset 1 otherwise: for register bytes {0x12, 0x34} and Length 1, Index 0
            // yields {0x34} and Index 1 yields {0x12}.
            byte[] registerValue = (operandExprn.Length < 2) ? (modbusItemValueResult.Value as byte[]).Reverse().ToArray() : modbusItemValueResult.Value as byte[];
            byte[] regValue = new byte[operandExprn.Length];
            int indexVal = (operandExprn.Index == 0) ? 0 : 1;
            Buffer.BlockCopy(registerValue, indexVal, regValue, 0, operandExprn.Length);
            // The extracted bytes are turned into a host value according to the operand's Type.
            value = GetHostValue(regValue, operandExprn.Type);
            return value;
        }


        private StatusCode GetVaribleReadStatus(VariableReadStatusExpressionDefinition operandExprn)
        {
            // Bad_NotFound is returned when no result exists for the register; otherwise the
            // status recorded by its read is returned.
            StatusCode statusCode = StatusCode.Bad_NotFound;
            ModbusItemValueResult modbusItemValueResult = _modbusItemResultCollection.Where(I => I.Tag.Name == operandExprn.Register).FirstOrDefault();
            if (modbusItemValueResult != null)
            {
                statusCode = modbusItemValueResult.StatusCode;
            }
            return statusCode;
        }
        #endregion

    }
}
