/*
 * Evaluates arithmetic and comparison formulas defined in the Modbus configuration and returns
 * each result as an item value. Read looks up each requested item's definition, takes its first
 * child expression and passes it to RunExpression. RunExpression calls BuildExpression to turn the
 * definition tree into a LINQ expression tree, then compiles it as a parameterless function and
 * invokes it. BuildExpression hands each node to a Create method, and the operator methods call
 * BuildExpression again for their children. Operand nodes pull bytes through GetValue from
 * _modbusItemResultCollection, so that collection must already hold the register reads the formula
 * names.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;

namespace SOLRELIO.Modbus
{
    public class ArithmeticExpressionReadCommand : LogicalExpressionReadCommand
    {
        public ArithmeticExpressionReadCommand(IModbusDataSource datasource)
            : base(datasource)
        {
        }

        /// <summary>
        /// Each item handled adds one value and one diagnostic, in request order, because both adds
        /// sit in the finally block. The returned code starts Good and is replaced only when an
        /// item's expression run reports an error status, so with several failing items the last
        /// one's status is returned. A ConfigurationException marks its item Bad but leaves the
        /// returned code as it was.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode code = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            values = new ItemValueResultCollection();
            foreach (var item in itemsToRead)
            {
                ItemValueResult result = null;
                var diagnosticInfo = new DiagnosticInfo { StatusCode = StatusCode.Bad.Code };
                try
                {
                    var configResult = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name);
                    var exprnDefn = configResult as LogicalExpressionCommandDefinition;
                    // Only the first child of the definition is evaluated; it is the root of the
                    // tree that RunExpression builds.
                    var expressionDefinition = exprnDefn.Children.ElementAtOrDefault(0) as ExpressionDefinition;
                    // RunExpression catches its own build and run errors and returns them as a Bad
                    // result instead of throwing.
                    result = RunExpression(expressionDefinition);
                    result.Name = item.Name;
                    diagnosticInfo.StatusCode = result.StatusCode;
                    if (StatusCode.IsError(result.StatusCode))
                        code = result.StatusCode;
                }
                catch (ConfigurationException ce)
                {
                    diagnosticInfo = ce.DiagnosticInfo;
                    result = new ItemValueResult { StatusCode = StatusCode.Bad.Code, Name = item.Name };
                    Log.Error("Problem Reading value in itemsToRead as set as Configuration", ce);
                }
                finally
                {
                    values.Add(result);
                    diagnosticInfoCollection.Add(diagnosticInfo);
                }
            }
            return code;
        }

        #region Operators Methods

        /// <summary>
        /// Create Addprime expression allows two or more expressions to be used as operands  
        /// </summary>

        private Expression CreateAddExpression(AddExprDefinition addExprDefinition)
        {
            // Returns null when IsValidExpression rejects the node, and that null makes the
            // enclosing build throw, so RunExpression reports Bad. Children fold left: operands 2,
            // 3 and 4 give ((2 + 3) + 4) = 9. Operand and constant nodes yield doubles while
            // comparison nodes yield bool, and Expression.Add throws when given a bool operand.
            Expression addExpression = null;
            if (!IsValidExpression(addExprDefinition)) return addExpression;

            addExpression = Expression.Add(
                BuildExpression(addExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                BuildExpression(addExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));

            if (addExprDefinition.Children.Count > 2)
            {
                for (int index = 2; index < addExprDefinition.Children.Count; index++)
                {
                    addExpression = Expression.Add(addExpression, BuildExpression(addExprDefinition.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }
            return addExpression;
        }

        /// <summary>
        /// Create Subtract Expression laws two or more expressions as operand  
        /// </summary>

        private Expression CreateSubtractExpression(SubtractExprDefinition subtractExpression)
        {
            // This is a left fold, so order matters: children 10, 3 and 2 give ((10 - 3) - 2) = 5,
            // not 10 - (3 - 2) = 9. A rejected node returns null as in CreateAddExpression.
            Expression subtractExpr = null;
            if (!IsValidExpression(subtractExpression)) return subtractExpr;

            subtractExpr = Expression.Subtract(
                BuildExpression(subtractExpression.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                BuildExpression(subtractExpression.Children.ElementAtOrDefault(1) as ExpressionDefinition));

            if (subtractExpression.Children.Count > 2)
            {
                for (int index = 2; index < subtractExpression.Children.Count; index++)
                {
                    subtractExpr = Expression.Subtract(subtractExpr, BuildExpression(subtractExpression.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }
            return subtractExpr;
        }
        /// <summary>
        /// Create Multiply Expression allows two or more expressions as operands
        /// </summary>

        private Expression CreateMultiplyExpression(MultiplyExprDefinition multiplyExprn)
        {
            // This is a left fold like the other operators: children 2, 3 and 4 give ((2 * 3) * 4)
            // = 24.
            Expression multiplyExpr = null;
            if (!IsValidExpression(multiplyExprn)) return multiplyExpr;

            multiplyExpr = Expression.Multiply(
                BuildExpression(multiplyExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                BuildExpression(multiplyExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (multiplyExprn.Children.Count > 2)
            {
                for (int index = 2; index < multiplyExprn.Children.Count; index++)
                {
                    multiplyExpr = Expression.Multiply(multiplyExpr, BuildExpression(multiplyExprn.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }
            return multiplyExpr;
        }

        /// <summary>
        /// Create Divide Expression allows two or more expressions as denominators
        /// </summary>

        private Expression CreateDivideExpression(DivideExprDefinition divideExprn)
        {
            // Every child after the first divides the running quotient: 100, 5 and 2 give ((100 /
            // 5) / 2) = 10. The operands are doubles, so a zero divisor gives Infinity, or NaN for
            // 0 / 0, instead of an exception; RunExpression reports a NaN result as 0.
            Expression divideExpr = null;
            if (!IsValidExpression(divideExprn)) return divideExpr;

            divideExpr = Expression.Divide(
                              BuildExpression(divideExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                              BuildExpression(divideExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (divideExprn.Children.Count > 2)
            {
                for (int index = 2; index < divideExprn.Children.Count; index++)
                {
                    divideExpr = Expression.Divide(divideExpr, BuildExpression(divideExprn.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }
            return divideExpr;
        }

        #endregion

        #region Operand and Constant expressions

        /// <summary>
        /// Create Operand Expression is leaf expression. Provides the data for the expression. 
        /// </summary>
        /// <param name="operandExprn"></param>
        /// <returns>Expression</returns>
        private Expression CreateOperandExpression(OperandExpressionDefinition operandExprn)
        {
            // The register value is read while the tree is being built and is embedded as a
            // constant. As a result the compiled function has no parameters, and each run rebuilds
            // the tree from the current register data. A null value becomes an exception, which
            // RunExpression catches and reports as Bad.
            Expression operandExpr = null;
            var value = GetValue(operandExprn);
            if (value == null)
            {
                throw new Exception(string.Format("ArithmeticExpressionReadCommand::CreateOperandExpression: OperandExpressionDefinition {0} value is null", operandExprn.Register));
            }
            var valued = Convert.ToDouble(value);
            operandExpr = Expression.Constant(valued);
            return operandExpr;
        }

        /// <summary>
        /// Create Constant Expression serves a constant value. Provides the data for the expression.
        /// </summary>
        /// <param name="constExprn"></param>
        /// <returns>Expression</returns>
        private Expression CreateConstantExpression(ConstantExprDefinition constExprn)
        {
            // A missing constant aborts the whole formula rather than being treated as zero.
            if (constExprn.ConstantValue == null)
            {
                throw new Exception(string.Format("ArithmeticExpressionReadCommand::BuildExpression: CreateConstantExpression {0} value is null", constExprn.Name));
            }
            var cvalue = Convert.ToDouble(constExprn.ConstantValue);
            return Expression.Constant(cvalue);
        }
        #endregion

        #region Comparison Operators
        /// <summary>
        /// Create Greater Than Expression checks whether first operand is greater than the second operand
        /// </summary>
        /// <param name="greaterThanExprn"></param>
        /// <returns>Expression</returns>
        private Expression CreateGreaterThanExpression(GreaterThanExprDefinition greaterThanExprn)
        {
            // With children a, b and c the result is (a > b) && (b > c), so 5, 3, 1 is true and 5,
            // 3, 4 is false. Each middle child is built twice, once as the right side of one pair
            // and once as the left side of the next, so its operand bytes are looked up twice.
            Expression greaterthanExpr = null;
            if (!IsValidExpression(greaterThanExprn)) return greaterthanExpr;
            // Extra children chain from left to right, each requiring the previous operand to be
            // greater than the next one.
            greaterthanExpr = Expression.GreaterThan(
                BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));

            if (greaterThanExprn.Children.Count > 2)
            {
                for (int index = 2; index < greaterThanExprn.Children.Count; index++)
                {
                    greaterthanExpr = Expression.AndAlso(greaterthanExpr, Expression.GreaterThan(BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(index - 1) as ExpressionDefinition), BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(index) as ExpressionDefinition)));
                }
            }
            return greaterthanExpr;
        }

        /// <summary>
        /// Create GreaterThanorEqualto Expression checks whether first operand is greater than or
        /// equal to second operand
        /// </summary>
        /// <param name="greaterThanorEqualtoExprn"></param>
        /// <returns>Expression</returns>
        private Expression CreateGreaterThanorEqualtoExprDefinition(GreaterThanorEqualtoExprDefinition greaterThanorEqualtoExprn)
        {
            // This uses the same pairwise chain with >=. The children 5, 5, 2 give true because 5
            // >= 5 and 5 >= 2, while 5, 6, 2 gives false at the first pair.
            Expression greaterthanorequalExpr = null;
            if (!IsValidExpression(greaterThanorEqualtoExprn)) return greaterthanorequalExpr;

            // Extra children chain from left to right, each requiring the previous operand to be
            // greater than or equal to the next one.
            greaterthanorequalExpr = Expression.GreaterThanOrEqual(
                        BuildExpression(greaterThanorEqualtoExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                        BuildExpression(greaterThanorEqualtoExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));

            if (greaterThanorEqualtoExprn.Children.Count > 2)
            {
                for (int index = 2; index < greaterThanorEqualtoExprn.Children.Count; index++)
                {
                    greaterthanorequalExpr = Expression.AndAlso(greaterthanorequalExpr, Expression.GreaterThanOrEqual(BuildExpression(greaterThanorEqualtoExprn.Children.ElementAtOrDefault(index - 1) as ExpressionDefinition), BuildExpression(greaterThanorEqualtoExprn.Children.ElementAtOrDefault(index) as ExpressionDefinition)));
                }
            }
            return greaterthanorequalExpr;
        }

        #endregion
        #region Expression Build and Run

        /// <summary>
        /// Build Expression takes meta or intermediate xml expression nodes to linq expressions and       
        /// compose complex expressions
        /// </summary>
        /// <param name="exprn"></param>
        /// <returns>Expression</returns>
        protected override Expression BuildExpression(ExpressionDefinition exprn)
        {
            // A node of any type not listed below yields null. That null makes the enclosing
            // operator or RunExpression throw, and the item ends up Bad.
            Expression expr = null;
            //Operand and Constant expression types serve data for expression they are
            //the only expression types which are leaf type   
            if (exprn is OperandExpressionDefinition)
                expr = CreateOperandExpression(exprn as OperandExpressionDefinition);
            else if (exprn is ConstantExprDefinition)
                expr = CreateConstantExpression(exprn as ConstantExprDefinition);

            //Compose complex Arithmetic,Logical,Comparison expression types 
            else if (exprn is AddExprDefinition)
                expr = CreateAddExpression(exprn as AddExprDefinition);
            else if (exprn is SubtractExprDefinition)
                expr = CreateSubtractExpression(exprn as SubtractExprDefinition);
            else if (exprn is MultiplyExprDefinition)
                expr = CreateMultiplyExpression(exprn as MultiplyExprDefinition);
            else if (exprn is DivideExprDefinition)
                expr = CreateDivideExpression(exprn as DivideExprDefinition);
            else if (exprn is GreaterThanExprDefinition)
                expr = CreateGreaterThanExpression(exprn as GreaterThanExprDefinition);
            else if (exprn is GreaterThanorEqualtoExprDefinition)
                expr = CreateGreaterThanorEqualtoExprDefinition(exprn as GreaterThanorEqualtoExprDefinition);

            return expr;
        }

        /// <summary>
        /// Run Expression feeds the expression with data from device block 
        /// </summary>

        protected override ItemValueResult RunExpression(ExpressionDefinition expressionDefinition)
        {
            // Timestamp is local time taken before evaluation; the status stays Good unless
            // building, compiling or invoking throws.
            var value = new ItemValueResult
            {
                StatusCode = StatusCode.Good.Code,
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false
            };

            try
            {
                var exprnTreeObj = BuildExpression(expressionDefinition);
                //Build complete expression and get the result
                exprnTreeObj = Expression.Convert(exprnTreeObj, typeof(object));
                // The conversion to object above lets one Func<object> return either the double of
                // an arithmetic formula or the bool of a comparison. The tree is compiled again on
                // every call because operand values are baked in as constants.
                var lambdaObj = Expression.Lambda<Func<object>>(exprnTreeObj);
                var expressionObj = lambdaObj.Compile();
                value.Value = expressionObj.Invoke();

                // A NaN result, such as 0 / 0 from a divide, is replaced by the int 0 rather than
                // the double 0.0, so callers see a different boxed type in that case.
                if (value.Value != null)
                    if (value.Value.ToString() == "NaN")
                        value.Value = 0;
            }
            catch (Exception e)
            {
                Log.Error("Problem in Build or Run Expression :", e);
                // Value is not assigned on this path; only the status marks the failure.
                value.StatusCode = StatusCode.Bad.Code;
            }
            return value;
        }

        private object GetValue(OperandExpressionDefinition operandExprn)
        {
            object returnValue = null;

            // Takes the first cached read whose tag name equals the operand's register name.
            // Missing data or a value that is not byte[] throws, which RunExpression reports as
            // Bad.
            ModbusItemValueResult result = _modbusItemResultCollection.Where(I => I.Tag.Name == operandExprn.Register).FirstOrDefault();
            if (result == null || result.Value == null || !(result.Value is byte[]))
            {
                throw new Exception(string.Format("ArithmeticExpressionReadCommand::GetValue: Failed to read register {0} ", operandExprn.Register));
            }
            //get input array based on length
            byte[] arrInput = operandExprn.Length < 2 ? (result.Value as byte[]).Reverse().ToArray() : (result.Value as byte[]);
            byte[] arrOutput = new byte[operandExprn.Length];
            int sourceOffsetByes = 0;
            // Index only chooses between offset 0 and offset 1; every nonzero Index gives offset
            // 1.
            if (operandExprn.Index != 0)
            {
                sourceOffsetByes = 1;
            }
            // Throws ArgumentException when the array holds fewer than offset + Length bytes,
            // which also ends in a Bad result.
            Buffer.BlockCopy(arrInput, sourceOffsetByes, arrOutput, 0, operandExprn.Length);

            returnValue = GetHostValue(arrOutput, operandExprn.Type);
            return returnValue;
        }
        #endregion
    }
}
