/*
 * Evaluates an arithmetic expression typed into an editor and writes the result into a source
 * linker. The constructor turns the space-separated expression once into postfix order with a
 * shunting-yard pass, driven by the precedence and associativity in the operator table. Any token
 * that is not a number, operator or parenthesis is kept as a variable name. Setup registers the
 * linkers whose Id matches such a name, possibly several per name. Execute then runs the postfix
 * list on an operand stack, expanding each variable into one operand per matching linker, converts
 * the single remaining operand to the source element's type and refreshes the source. A malformed
 * expression, an unknown variable or a failing operator gives a null result.
 */
using Obberio.Models.EditorElements;
using Obberio.Rendering.Converters;
using Obberio.Rendering.ModelLinkers;
using Peak.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using UIUtilities.Editors.Models;
using Obberio.Rendering.Properties;

namespace Obberio.Rendering.TargetsOperations
{
    /// <summary>
    /// Holds three pieces of state: the postfix form of the expression, the set of linkers that
    /// feed its variables, and the Source linker that receives the result. Setup must have run for
    /// every variable linker before Execute can give a complete result.
    /// </summary>
    public class ArithmeticResolver : IResolver
    {
        #region Constnats

        /// <summary>
        /// Holds the token spellings and the shared operator table. The entries suffixed FR, ES and
        /// PT are aliases bound to the same delegates as the unsuffixed ones, so each alias behaves
        /// exactly like its base token.
        /// </summary>
        private static class Constants
        {
            /// <summary>
            /// Built once by the static constructor and read-only afterwards. Preprocess reads only
            /// precedence and associativity from it, while Compute reads the delegates. Keys are
            /// compared case-sensitively, so "+M" (AddMonth) and "+m" (AddMinute) are different
            /// operators.
            /// </summary>
            public static ReadOnlyDictionary<string, OperatorInformation> Operators { get; private set; }
            /// <summary>
            /// The digitless rounding spellings double as prefixes: Compute detects every rounding
            /// alias with StartsWith on these six strings, so "rounddown4" is caught through
            /// RoundDown. The trailing digit is the decimal count passed to FloatOperand.RoundDown
            /// or RoundUp, from 0 to 6.
            /// </summary>
            public const string RoundDown = "rounddown";

            public const string RoundUp = "roundup";

            public const string RoundDown1 = "rounddown1";

            public const string RoundUp1 = "roundup1";

            public const string RoundDown2 = "rounddown2";

            public const string RoundUp2 = "roundup2";

            public const string RoundDown3 = "rounddown3";

            public const string RoundUp3 = "roundup3";

            public const string RoundDown4 = "rounddown4";

            public const string RoundUp4 = "roundup4";

            public const string RoundDown5 = "rounddown5";

            public const string RoundUp5 = "roundup5";

            public const string RoundDown6 = "rounddown6";

            public const string RoundUp6 = "roundup6";

            public const string RoundDownFR = "arrondiinf";

            public const string RoundUpFR = "arrondisup";

            public const string RoundDown1FR = "arrondiinf1";

            public const string RoundUp1FR = "arrondisup1";

            public const string RoundDown2FR = "arrondiinf2";

            public const string RoundUp2FR = "arrondisup2";

            public const string RoundDown3FR = "arrondiinf3";

            public const string RoundUp3FR = "arrondisup3";

            public const string RoundDown4FR = "arrondiinf4";

            public const string RoundUp4FR = "arrondisup4";

            public const string RoundDown5FR = "arrondiinf5";

            public const string RoundUp5FR = "arrondisup5";

            public const string RoundDown6FR = "arrondiinf6";

            public const string RoundUp6FR = "arrondisup6";

            public const string RoundDownES = "redondearmenos";

            public const string RoundUpES = "redondearmas";

            public const string RoundDown1ES = "redondearmenos1";

            public const string RoundUp1ES = "redondearmas1";

            public const string RoundDown2ES = "redondearmenos2";

            public const string RoundUp2ES = "redondearmas2";

            public const string RoundDown3ES = "redondearmenos3";

            public const string RoundUp3ES = "redondearmas3";

            public const string RoundDown4ES = "redondearmenos4";

            public const string RoundUp4ES = "redondearmas4";

            public const string RoundDown5ES = "redondearmenos5";

            public const string RoundUp5ES = "redondearmas5";

            public const string RoundDown6ES = "redondearmenos6";

            public const string RoundUp6ES = "redondearmas6";
            /// <summary>
            /// Aggregate spellings. Compute lists each of them explicitly to send it to the
            /// multi-operand path, so a new aggregate alias needs an entry here, in the table and
            /// in that list.
            /// </summary>
            public const string StandardDeviation = "sd";

            public const string StandardDeviationFR = "et";

            public const string StandardDeviationES = "de";

            public const string StandardDeviationPT = "dp";

            public const string Min = "min";

            public const string Max = "max";

            public const string Median = "med";

            public const string Mode = "mode";

            public const string ModeES = "moda";

            public const string Range = "range";

            public const string RangeFR = "gamme";

            public const string RangeES = "rango";

            public const string RangePT = "faixa";

            public const string Average = "avg";

            public const string AverageFR = "moy";

            public const string AverageES = "media";

            public const string Sum = "sum";

            public const string SumFR = "somme";

            public const string SumES = "suma";

            public const string SumPT = "soma";

            public const string Count = "count";

            public const string CountFR = "compte";

            public const string CountES = "cuenta";

            public const string CountPT = "counta";

            /// <summary>
            /// Binary arithmetic tokens. A token that parses as a float is taken as a number first,
            /// so "-5" is a negative literal and not a subtraction.
            /// </summary>
            public const string Power = "^";

            public const string Add = "+";

            public const string Subtraction = "-";

            public const string Multiplication = "*";

            public const string Division = "/";

            /// <summary>
            /// Date shifting tokens. The left operand must be a DateTimeOperand and the right a
            /// FloatOperand amount. The Subtract forms negate the amount and call the same Add
            /// methods.
            /// </summary>
            public const string AddYear = "+y";

            public const string AddMonth = "+M";

            public const string AddDay = "+d";

            public const string AddHour = "+h";

            public const string AddMinute = "+m";

            public const string AddSecond = "+s";

            public const string SubtractYear = "-y";

            public const string SubtractMonth = "-M";

            public const string SubtractDay = "-d";

            public const string SubtractHour = "-h";

            public const string SubtractMinute = "-m";

            public const string SubtractSecond = "-s";

            /// <summary>
            /// Parentheses only steer Preprocess; they never reach the postfix list and are not
            /// keys of the operator table.
            /// </summary>
            public const string LeftParenthesis = "(";

            public const string RightParenthesis = ")";

            #region Constructors
            /// <summary>
            /// Precedence levels, highest first: 6 rounding, 5 aggregates, 4 power, 3 multiply and
            /// divide, 2 add and subtract, 1 date shifts. Because date shifts bind loosest, "d +d 2
            /// + 1" becomes "d 2 1 + +d", which adds three days to d.
            /// </summary>
            static Constants()
            {
                // Rounding binds tighter than any binary operator: "rounddown2 x * 3" becomes "x
                // rounddown2 3 *", so x is rounded before the multiplication. Power is
                // right-associative: "2 ^ 3 ^ 2" becomes "2 3 2 ^ ^", which is 2 ^ 9 = 512.
                Operators = new ReadOnlyDictionary<string, OperatorInformation>(new Dictionary<string, OperatorInformation>
                {
                    { RoundDown, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundDown(value, 0)) },
                    { RoundUp, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundUp(value, 0)) },
                    { RoundDown1, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundDown(value, 1)) },
                    { RoundUp1, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundUp(value, 1)) },
                    { RoundDown2, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundDown(value, 2)) },
                    { RoundUp2, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundUp(value, 2)) },
                    { RoundDown3, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundDown(value, 3)) },
                    { RoundUp3, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundUp(value, 3)) },
                    { RoundDown4, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundDown(value, 4)) },
                    { RoundUp4, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundUp(value, 4)) },
                    { RoundDown5, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundDown(value, 5)) },
                    { RoundUp5, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundUp(value, 5)) },
                    { RoundDown6, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundDown(value, 6)) },
                    { RoundUp6, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundUp(value, 6)) },

                    { RoundDownFR, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundDown(value, 0)) },
                    { RoundUpFR, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundUp(value, 0)) },
                    { RoundDown1FR, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundDown(value, 1)) },
                    { RoundUp1FR, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundUp(value, 1)) },
                    { RoundDown2FR, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundDown(value, 2)) },
                    { RoundUp2FR, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundUp(value, 2)) },
                    { RoundDown3FR, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundDown(value, 3)) },
                    { RoundUp3FR, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundUp(value, 3)) },
                    { RoundDown4FR, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundDown(value, 4)) },
                    { RoundUp4FR, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundUp(value, 4)) },
                    { RoundDown5FR, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundDown(value, 5)) },
                    { RoundUp5FR, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundUp(value, 5)) },
                    { RoundDown6FR, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundDown(value, 6)) },
                    { RoundUp6FR, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundUp(value, 6)) },

                    { RoundDownES, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundDown(value, 0)) },
                    { RoundUpES, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundUp(value, 0)) },
                    { RoundDown1ES, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundDown(value, 1)) },
                    { RoundUp1ES, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundUp(value, 1)) },
                    { RoundDown2ES, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundDown(value, 2)) },
                    { RoundUp2ES, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundUp(value, 2)) },
                    { RoundDown3ES, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundDown(value, 3)) },
                    { RoundUp3ES, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundUp(value, 3)) },
                    { RoundDown4ES, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundDown(value, 4)) },
                    { RoundUp4ES, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundUp(value, 4)) },
                    { RoundDown5ES, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundDown(value, 5)) },
                    { RoundUp5ES, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundUp(value, 5)) },
                    { RoundDown6ES, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundDown(value, 6)) },
                    { RoundUp6ES, new OperatorInformation(6, Associability.Right, (value) =>  FloatOperand.RoundUp(value, 6)) },

                    { Count, new OperatorInformation(5, Associability.Right, NullOrNaOperand.Count) },
                    { CountFR, new OperatorInformation(5, Associability.Right, NullOrNaOperand.Count) },
                    { CountES, new OperatorInformation(5, Associability.Right, NullOrNaOperand.Count) },
                    { CountPT, new OperatorInformation(5, Associability.Right, NullOrNaOperand.Count) },
                    { StandardDeviation, new OperatorInformation(5, Associability.Right, (values) => FloatOperand.StandardDeviation(values.Cast<FloatOperand>())) },
                    { StandardDeviationFR, new OperatorInformation(5, Associability.Right, (values) => FloatOperand.StandardDeviation(values.Cast<FloatOperand>())) },
                    { StandardDeviationES, new OperatorInformation(5, Associability.Right, (values) => FloatOperand.StandardDeviation(values.Cast<FloatOperand>())) },
                    { StandardDeviationPT, new OperatorInformation(5, Associability.Right, (values) => FloatOperand.StandardDeviation(values.Cast<FloatOperand>())) },
                    { Min, new OperatorInformation(5, Associability.Right, (values) => FloatOperand.Min(values.Cast<FloatOperand>())) },
                    { Max, new OperatorInformation(5, Associability.Right, (values) => FloatOperand.Max(values.Cast<FloatOperand>())) },
                    { Median, new OperatorInformation(5, Associability.Right, (values) => FloatOperand.Median(values.Cast<FloatOperand>())) },
                    { Mode, new OperatorInformation(5, Associability.Right, (values) => FloatOperand.Mode(values.Cast<FloatOperand>())) },
                    { ModeES, new OperatorInformation(5, Associability.Right, (values) => FloatOperand.Mode(values.Cast<FloatOperand>())) },
                    { Range, new OperatorInformation(5, Associability.Right, (values) => FloatOperand.Range(values.Cast<FloatOperand>())) },
                    { RangeFR, new OperatorInformation(5, Associability.Right, (values) => FloatOperand.Range(values.Cast<FloatOperand>())) },
                    { RangeES, new OperatorInformation(5, Associability.Right, (values) => FloatOperand.Range(values.Cast<FloatOperand>())) },
                    { RangePT, new OperatorInformation(5, Associability.Right, (values) => FloatOperand.Range(values.Cast<FloatOperand>())) },
                    { Average, new OperatorInformation(5, Associability.Right, (values) => FloatOperand.Avg(values.Cast<FloatOperand>())) },
                    { AverageFR, new OperatorInformation(5, Associability.Right, (values) => FloatOperand.Avg(values.Cast<FloatOperand>())) },
                    { AverageES, new OperatorInformation(5, Associability.Right, (values) => FloatOperand.Avg(values.Cast<FloatOperand>())) },
                    { Sum, new OperatorInformation(5, Associability.Right, (values) => FloatOperand.Sum(values.Cast<FloatOperand>())) },
                    { SumFR, new OperatorInformation(5, Associability.Right, (values) => FloatOperand.Sum(values.Cast<FloatOperand>())) },
                    { SumES, new OperatorInformation(5, Associability.Right, (values) => FloatOperand.Sum(values.Cast<FloatOperand>())) },
                    { SumPT, new OperatorInformation(5, Associability.Right, (values) => FloatOperand.Sum(values.Cast<FloatOperand>())) },
                    { Power, new OperatorInformation(4, Associability.Right, (value1, value2) => FloatOperand.Pow((FloatOperand)value1, (FloatOperand)value2)) },
                    { Multiplication, new OperatorInformation(3, Associability.Left, (value1, value2) => (FloatOperand) value1 *  (FloatOperand) value2) },
                    { Division, new OperatorInformation(3, Associability.Left, (value1, value2) => (FloatOperand) value1 / (FloatOperand) value2) },
                    { Add, new OperatorInformation(2, Associability.Left, (value1, value2) => (FloatOperand) value1 + (FloatOperand) value2) },
                    { Subtraction, new OperatorInformation(2, Associability.Left, (value1, value2) =>
                    {
                        // Subtraction accepts either two numbers or two date operands. Any other
                        // pairing pushes a null operand instead of throwing.
                        if (value1 is FloatOperand float1 && value2 is FloatOperand float2)
                        {
                            return float1 - float2;
                        }
                        else if (value1 is DateTimeOperand date1 && value2 is DateTimeOperand date2)
                        {
                            // The operands arrive as (left, right) because ResolveOperation pops
                            // the right one first, so this is the left date minus the right date.
                            return date1.Subtract(date2);
                        }
                        else
                        {
                            return null;
                        }
                    }) },
                    { AddYear, new OperatorInformation(1, Associability.Left, (value1, value2) => ((DateTimeOperand)value1).AddYears((FloatOperand)value2)) },
                    { AddMonth, new OperatorInformation(1, Associability.Left, (value1, value2) => ((DateTimeOperand)value1).AddMonths((FloatOperand)value2)) },
                    { AddDay, new OperatorInformation(1, Associability.Left, (value1, value2) => ((DateTimeOperand)value1).AddDays((FloatOperand)value2)) },
                    { AddHour, new OperatorInformation(1, Associability.Left, (value1, value2) => ((DateTimeOperand)value1).AddHours((FloatOperand)value2)) },
                    { AddMinute, new OperatorInformation(1, Associability.Left, (value1, value2) => ((DateTimeOperand)value1).AddMinutes((FloatOperand)value2)) },
                    { AddSecond, new OperatorInformation(1, Associability.Left, (value1, value2) => ((DateTimeOperand)value1).AddSeconds((FloatOperand)value2)) },
                    { SubtractYear, new OperatorInformation(1, Associability.Left, (value1, value2) => ((DateTimeOperand)value1).AddYears(-(FloatOperand)value2)) },
                    { SubtractMonth, new OperatorInformation(1, Associability.Left, (value1, value2) => ((DateTimeOperand)value1).AddMonths(-(FloatOperand)value2)) },
                    { SubtractDay, new OperatorInformation(1, Associability.Left, (value1, value2) => ((DateTimeOperand)value1).AddDays(-(FloatOperand)value2)) },
                    { SubtractHour, new OperatorInformation(1, Associability.Left, (value1, value2) => ((DateTimeOperand)value1).AddHours(-(FloatOperand)value2)) },
                    { SubtractMinute, new OperatorInformation(1, Associability.Left, (value1, value2) => ((DateTimeOperand)value1).AddMinutes(-(FloatOperand)value2)) },
                    { SubtractSecond, new OperatorInformation(1, Associability.Left, (value1, value2) => ((DateTimeOperand)value1).AddSeconds(-(FloatOperand)value2)) }
                });
            }
            #endregion
        }
        /// <summary>
        /// Describes one operator: its priority and associativity, used by Preprocess, and the
        /// delegate that Compute calls. Each public constructor sets exactly one of the three
        /// delegates and leaves the other two null. Compute picks the delegate from the token name,
        /// not from which one is set, so an operator sent down the wrong path fails with a caught
        /// NullReferenceException and a null result.
        /// </summary>
        private class OperatorInformation
        {
            public OperatorInformation(int precedence, Associability associability, Func<IEnumerable<IOperand>, IOperand> executeMutliple) : this(precedence, associability, null, null, executeMutliple) { }
            public OperatorInformation(int precedence, Associability associability, Func<IOperand, IOperand> executeSingle) : this(precedence, associability, executeSingle, null, null) { }
            public OperatorInformation(int precedence, Associability associability, Func<IOperand, IOperand, IOperand> execute) : this(precedence, associability, null, execute, null) { }
            /// <summary>
            /// All three public constructors chain into this one, passing null for the delegates
            /// they do not use.
            /// </summary>
            private OperatorInformation(int precedence, Associability associability, Func<IOperand, IOperand> executeSingle, Func<IOperand, IOperand, IOperand> execute, Func<IEnumerable<IOperand>, IOperand> executeMultiple)
            {
                Precedence = precedence;
                Associability = associability;
                ExecuteSingle = executeSingle;
                Execute = execute;
                ExecuteMultiple = executeMultiple;
            }

            /// <summary>
            /// Higher numbers bind tighter; the levels in use are listed in the Constants static
            /// constructor.
            /// </summary>
            public int Precedence { get; }
            /// <summary>
            /// Decides ties in Preprocess. At equal precedence, a left-associative token first pops
            /// the stacked operator, while a right-associative token is stacked on top of it.
            /// </summary>
            public Associability Associability { get; }
            /// <summary>
            /// One-operand delegate, used by the rounding functions through ResolveSingleOperation.
            /// </summary>
            public Func<IOperand, IOperand> ExecuteSingle { get; }
            /// <summary>
            /// Two-operand delegate, called with (left, right) by ResolveOperation.
            /// </summary>
            public Func<IOperand, IOperand, IOperand> Execute { get; }
            /// <summary>
            /// Aggregate delegate. It receives the values produced by the most recently resolved
            /// variable, in their original push order.
            /// </summary>
            public Func<IEnumerable<IOperand>, IOperand> ExecuteMultiple { get; }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Both arguments are required. The expression is preprocessed once here, so later changes
        /// to editor.Arithmetic are not seen by this instance. A null editor.Arithmetic makes the
        /// Split in Preprocess throw from this constructor.
        /// </summary>
        public ArithmeticResolver(ILinker source, IArithmeticEditor editor)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (editor == null)
            {
                throw new ArgumentNullException(nameof(editor));
            }

            VariableLinkers = new HashSet<ILinker>();
            // A null result marks the expression as malformed. Setup then accepts no linker and
            // Compute returns null.
            PreprocessedArithmetic = Preprocess(editor.Arithmetic);
            Source = source;
            IgnoreNA = editor.IgnoreNA;
        }
        #endregion

        #region Private properties 

        /// <summary>
        /// The preprocessed arithmetic
        /// </summary>
        /// <remarks>
        /// Used to cache the preprocess result, to avoid some computation
        /// </remarks>
        private List<string> PreprocessedArithmetic { get; set; }

        /// <summary>
        /// Linkers bound to variable tokens. Several linkers may share one Id, which makes that
        /// variable multi-valued for the aggregates.
        /// </summary>
        private HashSet<ILinker> VariableLinkers { get; set; }

        /// <summary>
        /// Linker that receives the computed value in SaveValue and is then refreshed.
        /// </summary>
        private ILinker Source { get; set; }

        /// <summary>
        /// When set, numeric variables that are null or NA enter the computation as 0. The flag is
        /// also passed on to date operands.
        /// </summary>
        private bool IgnoreNA { get; set; }
        #endregion

        #region Private methods

        /// <summary>
        /// Preprocesses the input equation from a user friendly string representation to a formatted version
        /// </summary>
        /// <param name="equation">The string equation to preprocess</param>
        /// <returns>The preprocessed equation, see below for more details</returns>
        /// <remarks>
        /// <para>Returns a list with each element of the equation.</para>
        /// <para>
        /// This method was inspired by the Shunting Yard algorithm
        /// </para>
        /// </remarks>
        private static List<string> Preprocess(string equation)
        {
            // Only spaces separate tokens, so "a+b" is a single variable token. Operators,
            // parentheses and operands must each be space-delimited.
            string[] input = equation.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Output in evaluation order. The stack holds pending operators and open parentheses.
            List<string> postfix = new List<string>();
            Stack<string> stack = new Stack<string>();

            // Example: "( a + b ) * 2" yields "a b + 2 *". The "+" waits above "(", is flushed by
            // ")", and "*" is flushed at the end.
            foreach (string token in input)
            {
                // If the token is a value, add it to output
                if (float.TryParse(token.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                {
                    // The raw token is stored, comma included. Compute parses it again with the
                    // same comma-to-period replacement, so "1,5" evaluates as 1.5.
                    postfix.Add(token);
                    continue;
                }

                // If the token is an operator
                if (Constants.Operators.ContainsKey(token))
                {
                    // If this operator has a lower precedence than the item on the stack or is equal but left associative
                    while (stack.Count > 0 && Constants.Operators.ContainsKey(stack.Peek())
                        && ((Constants.Operators[token].Associability == Associability.Left
                                && Constants.Operators[token].Precedence <= Constants.Operators[stack.Peek()].Precedence)
                            || Constants.Operators[token].Associability == Associability.Right
                                && Constants.Operators[token].Precedence < Constants.Operators[stack.Peek()].Precedence))
                    {
                        // Pop that item and add it to output
                        postfix.Add(stack.Pop());
                    }

                    // Push this operator to the stack for later comparison
                    stack.Push(token);
                    // Operators are never popped past a "(", because the loop requires the stacked
                    // token to be an operator key. This keeps a bracketed group together.
                    continue;
                }

                // Left bracket we push on the stack for later comparison for how we add elements
                if (token == Constants.LeftParenthesis)
                {
                    // The "(" stays on the stack as a barrier until its matching ")" arrives.
                    stack.Push(token);
                    continue;
                }

                // Right bracket, we pop items until we find the left one
                if (token == Constants.RightParenthesis)
                {
                    // Flushes every operator that was stacked since the matching "(".
                    while (stack.Count > 0 && stack.Peek() != Constants.LeftParenthesis)
                    {
                        postfix.Add(stack.Pop());
                    }

                    // If the stack is empty, we have a bracketing error
                    if (stack.Count == 0)
                    {
                        // Example: "a + b )" pops everything without meeting a "(", so the whole
                        // expression is rejected.
                        return null;
                    }

                    // Remove left bracket from stack, we don't want it to be on the postfix expression
                    stack.Pop();
                    continue;
                }

                // Finally, it is a variable
                postfix.Add(token);
            }

            // The stack still have elements, add them to the ouput
            while (stack.Count > 0)
            {
                // Remaining operators are emitted top first, so the loosest pending operator lands
                // last and is applied last.
                string operatorToken = stack.Pop();

                // Could not find matching bracket so equation is invalid
                if (operatorToken == Constants.LeftParenthesis)
                {
                    // Example: "( a + b" leaves an unmatched "(" on the stack, which rejects the
                    // expression.
                    return null;
                }

                postfix.Add(operatorToken);
            }

            // An empty equation yields an empty list. Compute rejects it later because no single
            // result remains.
            return postfix;
        }

        #endregion

        #region IResolver methods

        /// <summary>
        /// Accepts a linker only when its Id equals one of the variable tokens exactly, case
        /// included, and returns true in that case. If the expression failed to preprocess, nothing
        /// is accepted.
        /// </summary>
        public bool Setup(ILinker linker)
        {
            if (PreprocessedArithmetic != null && PreprocessedArithmetic.Contains(linker.Id))
            {
                // A linker already in the set is not added again. Distinct linkers that share an
                // Id are all kept and each contributes one value.
                VariableLinkers.Add(linker);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Detaches a variable source; returns false when the linker was not registered.
        /// </summary>
        public bool RemoveLinker(ILinker linker)
        {
            return VariableLinkers.Remove(linker);
        }

        /// <summary>
        /// Compute always runs before SaveValue, so Source is refreshed even when the result is
        /// null.
        /// </summary>
        public void Execute(Stack<string> linkerStack)
        {
            SaveValue(Compute(), linkerStack);
        }

        /// <summary>
        /// Does nothing; this resolver only produces output through Execute.
        /// </summary>
        public void SelfResolve(Stack<string> linkerStack) { }

        /// <summary>
        /// Runs the postfix list on a stack. Example: "a b + 2 *" with a = 1 and b = 2 pushes 1 and
        /// 2, "+" leaves 3, 2 is pushed, and "*" leaves 6.
        /// </summary>
        private IOperand Compute()
        {
            // The expression was rejected by Preprocess.
            if (PreprocessedArithmetic == null)
            {
                return null;
            }

            // Stack of elements that need to be executed
            Stack<IOperand> operandStack = new Stack<IOperand>();

            // Count, used for variables that return multiple values (arithmetic result iteration)
            int operandStackToUseCount = 0;

            // For each element
            foreach (string token in PreprocessedArithmetic)
            {
                // If it is a value
                if (float.TryParse(token.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                {
                    // Add it in the stack
                    operandStack.Push(new FloatOperand(value));
                    continue;
                }

                // If it is an operator
                if (Constants.Operators.ContainsKey(token))
                {
                    // Aggregates consume as many operands as the last resolved variable produced,
                    // tracked in operandStackToUseCount. Example: "sum x" becomes "x sum". With
                    // three linkers named x holding 1, 2 and 3, three values are pushed and the
                    // count becomes 3, so sum pops all three and pushes 6. The count is 0 until a
                    // variable is read and is not reset after use.
                    if (token == Constants.Sum
                        || token == Constants.SumFR
                        || token == Constants.SumES
                        || token == Constants.SumPT
                        || token == Constants.Average
                        || token == Constants.AverageFR
                        || token == Constants.AverageES
                        || token == Constants.Count
                        || token == Constants.CountFR
                        || token == Constants.CountES
                        || token == Constants.CountPT
                        || token == Constants.StandardDeviation
                        || token == Constants.StandardDeviationFR
                        || token == Constants.StandardDeviationES
                        || token == Constants.StandardDeviationPT
                        || token == Constants.Range
                        || token == Constants.RangeFR
                        || token == Constants.RangeES
                        || token == Constants.RangePT
                        || token == Constants.Mode
                        || token == Constants.ModeES
                        || token == Constants.Median
                        || token == Constants.Min
                        || token == Constants.Max
                        )
                    {
                        // A failing aggregate aborts the whole computation.
                        if (!ResolveOperation(token, operandStack, operandStackToUseCount))
                        {
                            return null;
                        }

                        continue;
                    }

                    // Every rounding key begins with one of these six prefixes, and no other key
                    // does, so StartsWith catches all rounding aliases.
                    if (token.StartsWith(Constants.RoundDown)
                        || token.StartsWith(Constants.RoundUp)
                        || token.StartsWith(Constants.RoundDownFR)
                        || token.StartsWith(Constants.RoundUpFR)
                        || token.StartsWith(Constants.RoundDownES)
                        || token.StartsWith(Constants.RoundUpES)
                    )
                    {
                        // Rounding takes only the topmost operand. After a multi-valued variable,
                        // only that variable's last pushed value is rounded.
                        if (!ResolveSingleOperation(token, operandStack))
                        {
                            return null;
                        }

                        continue;
                    }

                    // All remaining operators take two operands: arithmetic, power, subtraction
                    // and date shifts.
                    if (!ResolveOperation(token, operandStack))
                    {
                        return null;
                    }

                    continue;
                }

                // Otherwise, it is a variable
                IReadOnlyCollection<IOperand> variableResult = ResolveVariable(token);

                // Store the number of result
                if ((operandStackToUseCount = variableResult.Count) <= 0)
                {
                    // A variable with no registered linker, or whose linkers all have element
                    // types that ResolveVariable skips, yields no values and aborts with null. The
                    // assignment also records the value count for a following aggregate.
                    return null;
                }

                // Add all results on the stack
                variableResult.ForEach(v =>
                {
                    // With IgnoreNA, a null or NA number becomes 0. It still occupies a slot on
                    // the stack, so an aggregate still counts it among the values it pops.
                    if (v is FloatOperand && v.IsNullOrNa && IgnoreNA)
                    {
                        operandStack.Push(new FloatOperand(0));
                        return;
                    }

                    // Other operand kinds, and NA numbers when IgnoreNA is off, are pushed
                    // unchanged.
                    operandStack.Push(v);
                    return;
                });
            }

            // If there is more than 1 element, we have an issue
            if (operandStack.Count != 1)
            {
                // Leftover operands mean operators are missing, as in "a b" or a multi-valued
                // variable that no aggregate consumed. An empty stack also lands here.
                return null;
            }

            // Peek because the value could be needed in the parent branch
            return operandStack.Peek();
        }

        /// <summary>
        /// Converts the result to what the source element stores. A result of the wrong operand
        /// kind becomes null through the "as" cast before Convert is called. For element types not
        /// listed here, SerializedValue is left as it was, but RefreshValue still runs.
        /// </summary>
        private void SaveValue(IOperand resultOperand, Stack<string> linkerStack)
        {
            if (Source.EditorElement is Numeric)
            {
                // Numeric elements take the float value of a FloatOperand.
                Source.SerializedValue = ((resultOperand as FloatOperand)?.Value).Convert<float?>();
            }
            else if (Source.EditorElement is Result)
            {
                // Result elements take the text of a TextOperand.
                Source.SerializedValue = ((resultOperand as TextOperand)?.Value).Convert<string>();
            }
            else if (Source.EditorElement is Models.EditorElements.Date
                || Source.EditorElement is DateAndTime
                || Source.EditorElement is Time
                || Source.EditorElement is JulianDate
                )
            {
                // All four date-like elements take the DateTimeNA value of a DateTimeOperand.
                Source.SerializedValue = ((resultOperand as DateTimeOperand)?.Value).Convert<DateTimeNA>();
            }
            else if (Source.EditorElement is TimeDifference)
            {
                // TimeDifference takes the TimeSpan part of a DateTimeOperand, such as one
                // produced by date subtraction.
                Source.SerializedValue = ((resultOperand as DateTimeOperand)?.TimeSpan).Convert<TimeSpanNA>();
            }

            // Passes linkerStack on with both flags false, whatever branch was taken above.
            Source.RefreshValue(linkerStack, false, false);
        }

        /// <summary>
        /// Used only for rounding. It pops one operand and pushes the function's result, and
        /// returns false when the stack is empty or the delegate throws.
        /// </summary>
        private bool ResolveSingleOperation(string operatorSymbol, Stack<IOperand> operandStack)
        {
            if (operandStack.Count < 1)
            {
                return false;
            }

            IOperand right = operandStack.Pop();

            try
            {
                // Any exception from the delegate, such as an invalid cast of a non-number,
                // becomes false, which makes Compute return null. The popped operand is not
                // restored, since Compute stops anyway.
                operandStack.Push(Constants.Operators[operatorSymbol].ExecuteSingle(right));
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Binary path. Example: "8 - 3 - 2" becomes "8 3 - 2 -"; the first "-" pops 3 as right and
        /// 8 as left and pushes 5, and the second pushes 3.
        /// </summary>
        private bool ResolveOperation(string operatorSymbol, Stack<IOperand> operandStack)
        {
            if (operandStack.Count < 2)
            {
                return false;
            }

            // The right operand is on top because it was pushed last, so it must be popped before
            // the left one.
            var right = operandStack.Pop();
            var left = operandStack.Pop();

            try
            {
                // A null delegate, from an operator that belongs to another path, throws here and
                // is caught below.
                operandStack.Push(Constants.Operators[operatorSymbol].Execute(left, right));
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Aggregate path. It needs at least operandStackToUseCount operands. With a count of 0 it
        /// pops nothing and hands an empty collection to the delegate.
        /// </summary>
        private bool ResolveOperation(string operatorSymbol, Stack<IOperand> operandStack, int operandStackToUseCount)
        {
            if (operandStack.Count < operandStackToUseCount)
            {
                return false;
            }

            // Stack of operand to use for aggregate functions
            var operandStackToUse = new Stack<IOperand>();

            // For each number of elements on the result stack of a variable, pop it from the main stack
            for (int i = 0; i < operandStackToUseCount; i++)
            {
                // Moving values from the main stack onto a second stack restores their original
                // order. Values pushed as 1, 2, 3 are popped as 3, 2, 1 and then enumerate as 1,
                // 2, 3, because a Stack enumerates from the top.
                operandStackToUse.Push(operandStack.Pop());
            }

            try
            {
                // Apart from count, every aggregate casts its values to FloatOperand. Values of
                // any other operand kind make the cast fail, and that exception is caught below.
                operandStack.Push(Constants.Operators[operatorSymbol].ExecuteMultiple(operandStackToUse));
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reudces a variable to its underlying value(s)
        /// </summary>
        /// <param name="variable">The variable to reduce</param>
        /// <returns>The value(s)</returns>
        private IReadOnlyCollection<IOperand> ResolveVariable(string variable)
        {
            // Collects every registered linker whose Id matches the token. Each one contributes at
            // most one operand, in the set's enumeration order.
            List<ILinker> linkers = VariableLinkers.Where(e => e.Id == variable).ToList();

            var result = new List<IOperand>();

            // If we don't have the variable, return an empty list
            if (linkers.Count == 0)
            {
                // An empty result makes Compute return null.
                return result;
            }

            // For each linker, we return a value
            foreach (var linker in linkers)
            {
                if (linker.EditorElement is global::Obberio.Models.EditorElements.Numeric)
                {
                    // Numeric elements become FloatOperand values built from a nullable float.
                    result.Add(new FloatOperand(linker.SerializedValue.Convert<float?>()));
                }
                else if (linker.EditorElement is Result)
                {
                    result.Add(new TextOperand(linker.SerializedValue.Convert<string>()));
                }
                else if (linker.EditorElement is global::Obberio.Models.EditorElements.Date || linker.EditorElement is JulianDate)
                {
                    // Date and JulianDate pass false as the third argument, while Time and
                    // DateAndTime below pass true. The element's runtime type and IgnoreNA are
                    // passed along in both cases.
                    result.Add(new DateTimeOperand(linker.SerializedValue.Convert<DateTimeNA>(), linker.EditorElement.GetType(), false, IgnoreNA));
                }
                else if (linker.EditorElement is global::Obberio.Models.EditorElements.Time || linker.EditorElement is DateAndTime)
                {
                    result.Add(new DateTimeOperand(linker.SerializedValue.Convert<DateTimeNA>(), linker.EditorElement.GetType(), true, IgnoreNA));
                }
                else if (linker.EditorElement is TimeDifference)
                {
                    // TimeDifference values are wrapped as a TimeSpanNA.
                    result.Add(new DateTimeOperand(linker.SerializedValue.Convert<TimeSpanNA>()));
                }
                else if (linker.EditorElement is global::Obberio.Models.EditorElements.Signature || linker.EditorElement is global::Obberio.Models.EditorElements.Image || linker.EditorElement is ListCombo)
                {
                    // Signature, image and list-combo values only record whether they are missing,
                    // here when the stored value is null. NullOrNaOperand values are only accepted
                    // by count, which does not cast to FloatOperand.
                    result.Add(new NullOrNaOperand(linker.SerializedValue == null));
                }
                else if (linker.EditorElement is Text)
                {
                    // Text counts as missing when it is empty or equals an NA spelling.
                    result.Add(new NullOrNaOperand(IsNullOrNaString(linker.SerializedValue)));
                }
                else if (linker.EditorElement is global::Obberio.Models.EditorElements.Check)
                {
                    // An unchecked check box counts as missing.
                    result.Add(new NullOrNaOperand(linker.SerializedValue.Convert<bool>() == false));
                }
                else if (linker.EditorElement is Combo)
                {
                    ComboModel comboValue = linker.SerializedValue.Convert<ComboModel>();

                    // A combo counts as missing when nothing is selected or the selection is
                    // flagged IsNa.
                    result.Add(new NullOrNaOperand(comboValue == null || comboValue.IsNa));
                }
                else if (linker.EditorElement is State)
                {
                    // A state with a null stored value counts as missing. Otherwise, the label of
                    // the choice whose Key equals the stored value is tested for an NA spelling.
                    bool isNullOrNa = linker.SerializedValue == null;

                    if (!isNullOrNa)
                    {
                        string label = ((State)linker.EditorElement).Choices.Values.FirstOrDefault(c => c.Key == linker.SerializedValue).Value;
                        isNullOrNa = IsNullOrNaString(label);
                    }

                    result.Add(new NullOrNaOperand(isNullOrNa));
                }
            }

            // Elements of any other type add nothing, so the result can be shorter than the list
            // of matching linkers.
            return result;
        }

        /// <summary>
        /// True for null, empty, or a value that matches one of three resource spellings once it is
        /// lowercased and stripped of accents.
        /// </summary>
        private bool IsNullOrNaString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            // Only NotApplicable is lowercased here; the other two resources are compared as
            // stored.
            var naValues = new[] { Resources.Na, Resources.NaWithSeparator, Resources.NotApplicable.ToLower() };
            // ToLower follows the current culture, so the comparison can differ between cultures.
            var escapedValue = value.ToLower().RemoveAccents();
            return naValues.Any(i => escapedValue == i);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Checks if the token to compare is an operator or parentheses
        /// </summary>
        /// <param name="toCompare">The element to compare</param>
        /// <returns>True if it is an operator or parentheses, false otherwise</returns>
        public static bool IsOperatorOrParentheses(string toCompare)
        {
            // Lets callers tell variable tokens apart from syntax. Null, number literals and
            // variable names all give false.
            return toCompare != null && (Constants.Operators.ContainsKey(toCompare) || toCompare == Constants.LeftParenthesis || toCompare == Constants.RightParenthesis);
        }

        #endregion
    }
}
