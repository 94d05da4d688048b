using Peak.Tools;
using Obberio.Models.EditorElements;
using Obberio.Rendering.Converters;
using Obberio.Rendering.ModelLinkers;
using Obberio.Rendering.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

using UICombo = UIUtilities.Editors.Models.ComboModel;
using UIDateTimeNA = UIUtilities.Editors.Models.DateTimeNA;
using UITimeSpanNA = UIUtilities.Editors.Models.TimeSpanNA;

namespace Obberio.Rendering.TargetsOperations
{
	/// <summary>
	/// Validity Resolver
	/// </summary>
	public class ValidityResolver : IResolver
	{

		/// <summary>
		/// Validity Resolver Constructor
		/// </summary>
		/// <param name="source">Source linker + editor that will deal with the new state</param>
		/// <param name="editor">Editor containing the validation</param>
		/// <exception cref="ArgumentNullException">If any of the parameters is null</exception>
		public ValidityResolver(ILinker source, IValidityEditor editor)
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
			PreprocessedValidation = Preprocess(editor.Validation);
			Source = source;

		}

		/// <summary>
		/// Takes equatcion and makes it RPN (Reverse Polish Notation) for resolving
		/// </summary>
		/// <param name="equation">Equation</param>
		/// <returns>Equation as a list of variables</returns>
		private static List<string> Preprocess(string equation)
		{
			var tokens = equation.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			var postfix = new List<string>();
			var stack = new Stack<string>();
			foreach (var tok in tokens)
			{
				if (Constants.Separators.Contains(tok))
				{
					continue;
				}
				if (tok == Constants.LeftParenthesis)
				{
					stack.Push(tok);
				}
				else if (tok == Constants.RightParenthesis)
				{
					while (stack.Count > 0 && stack.Peek() != Constants.LeftParenthesis)
					{
						postfix.Add(stack.Pop());
					}
					if (stack.Count == 0)
					{
						return null;
					}
					else
					{
						stack.Pop();
					}
				}
				else
				{
					postfix.Add(tok);
				}
			}
			return postfix;
		}

		/// <summary>
		/// List if variables preprocessed
		/// </summary>
		private List<string> PreprocessedValidation
		{
			get;
			set;
		}

		/// <summary>
		/// Contains all variable Ids with Linkers
		/// </summary>
		private HashSet<ILinker> VariableLinkers
		{
			get;
			set;
		}

		/// <summary>
		/// Source Linker + Editor
		/// </summary>
		private ILinker Source
		{
			get;
			set;
		}

		/// <summary>
		/// Validity Resolver Setup
		/// </summary>
		public bool Setup(ILinker linker)
		{
			if (PreprocessedValidation != null && PreprocessedValidation.Contains(linker.Id) &&
			    linker is not EmptyTargetLinker<string>)
			{
				VariableLinkers.Add(linker);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Removes a linker from the link
		/// </summary>
		/// <param name="linker">The linker</param>
		/// <returns>True - if the linker is in the stack, Otherwise - false</returns>
		public bool RemoveLinker(ILinker linker)
		{
			return VariableLinkers.Remove(linker);
		}

		/// <summary>
		/// Execute the resolver
		/// </summary>
		public void Execute(Stack<string> linkerStack)
		{
			bool? validation = true;
			int nullCount = 0;
			foreach (string variable in PreprocessedValidation)
			{
				var val = ResolveValidation(variable);
				// If any validation is false the result should be false
				if (val == false)
				{
					validation = false;
					break;
				}
				// Keep track if all validations are null
				else if (val == null)
				{
					nullCount++;
				}
			}
			// if all validations are null the result should be null
			if (nullCount == PreprocessedValidation.Count)
			{
				validation = null;
			}
			string newValue;
			if (validation != null)
			{
				newValue = validation.Value ? ((State) Source.EditorElement).Choices.Values[0].Key :
					((State) Source.EditorElement).Choices.Values[1].Key;
			}
			else
			{
				newValue = ((State) Source.EditorElement).Choices.Values[2].Key;
			}

			Source.SerializedValue = newValue;
			Source.RefreshValue(linkerStack, false, false);
		}

		/// <summary>
		/// Will resolve the resolver without updating anyone
		/// linkerStack will be null when running SelfResolve, but it is here so that we have the base methods
		/// </summary>
		public void SelfResolve(Stack<string> linkerStack)
		{

		}

		/// <summary>
		/// Resolves a validation step
		/// </summary>
		/// <param name="variable">Variable to check</param>
		/// <returns>Null if it cannot be determined a valid value - Or a boolean value telling us if the validation passed</returns>
		private bool? ResolveValidation(string variable)
		{
			var linkers = VariableLinkers.Where(e => e.Id == variable).ToList();
			if (linkers.Count == 0)
			{
				return null;
			}

			bool validationFailed = false;
			int nullCount = 0;

			foreach (var linker in linkers)
			{

				validationFailed |= !linker.Validate();
				if (validationFailed)
				{
					return false;
				}

				bool isNullOrNa = false;

				if (linker.EditorElement is Numeric)
				{
					isNullOrNa = new FloatOperand(ConverterManager.Convert<float?>(linker.SerializedValue, null)).IsNullOrNa;
				}
				else if (linker.EditorElement is Result)
				{
					isNullOrNa = new TextOperand(ConverterManager.Convert<string>(linker.SerializedValue)).IsNullOrNa;
				}
				else if (linker.EditorElement is Date || linker.EditorElement is Time || linker.EditorElement is DateAndTime ||
				         linker.EditorElement is JulianDate)
				{
					isNullOrNa = new DateTimeOperand(ConverterManager.Convert<UIDateTimeNA>(linker.SerializedValue, null),
						linker.EditorElement.GetType()).IsNullOrNa;
				}
				else if (linker.EditorElement is TimeDifference)
				{
					isNullOrNa = new DateTimeOperand(ConverterManager.Convert<UITimeSpanNA>(linker.SerializedValue, null)).IsNullOrNa;
				}
				else if (linker.EditorElement is Signature || linker.EditorElement is Image ||
				         linker.EditorElement is ListCombo)
				{
					isNullOrNa = linker.SerializedValue == null;
				}
				else if (linker.EditorElement is Text)
				{
					isNullOrNa = IsNullOrNaString(linker.SerializedValue);
				}
				else if (linker.EditorElement is Check)
				{ }
				else if (linker.EditorElement is Combo)
				{
					var comboModel = ConverterManager.Convert<UICombo>(linker.SerializedValue, null);
					isNullOrNa = comboModel == null || comboModel.IsNa;
				}
				else if (linker.EditorElement is State)
				{

					isNullOrNa = linker.SerializedValue == null;
					if (!isNullOrNa)
					{

						var choice = ((State) linker.EditorElement).Choices.Values.FirstOrDefault(c => c.Key == linker.SerializedValue)
							.Value;
						isNullOrNa = IsNullOrNaString(choice);
					}
				}
				if (isNullOrNa)
				{
					nullCount++;
				}
			}
			if (nullCount == linkers.Count)
			{
				return null;
			}
			return true;
		}

		/// <summary>
		/// Checks if string is null or na
		/// </summary>
		/// <param name="value">Value to check</param>
		/// <returns>Bool result</returns>
		private bool IsNullOrNaString(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return true;
			}
			string[] naStrings = new[]
			{
				Resources.Na, Resources.NaWithSeparator, Resources.NotApplicable.ToLower(),
			};
			string escapedValue = value.ToLower().RemoveAccents();
			return naStrings.Any(i => escapedValue == i);
		}

		/// <summary>
		/// Constants
		/// </summary>
		private static class Constants
		{

			/// <summary>
			/// (
			/// </summary>
			public const string LeftParenthesis = "(";

			/// <summary>
			/// )
			/// </summary>
			public const string RightParenthesis = ")";

			/// <summary>
			/// Separators acceptable for the validations
			/// </summary>
			public static readonly string[] Separators = new[]
			{
				",", ";", ":", "+", "&"
			};
		}

	}
}
