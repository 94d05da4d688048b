/*
 * Finds time-difference editors whose arithmetic names exactly two operands, and sets WithTime
 * when both operands are date-and-time editors or both are time editors. For a field editor, both
 * operands are looked up among the top-level elements. For a table column editor, operands are
 * looked up in the table's own columns; if only one is a column, the other comes from the
 * top-level elements. The return value reports whether any editor was changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Obberio.Models.VisualElements;
using Peak.Tools;

using Obberio.Models.EditorElements;

public static class ModelsHelper
{
	public static bool FixWithTime(IList<IVisualElement> visualElements)
	{
		// The pattern matches runs of word characters that end in a digit, so "F1 - F2" yields
		// ["F1", "F2"]; any other number of matches skips the editor.
		string pattern = @"(\w*\d+)";
		bool changed=false;

		foreach(var visualElement in visualElements)
		{
			if (visualElement is VisualField visualField)
			{
				if(visualField.EditorElement is TimeDifference ed)
				{
					if (!ed.Arithmetic.IsNullOrEmpty())
					{
						var resultsString = Regex.Matches(ed.Arithmetic, pattern).OfType<Match>().Select(m => m.Value).ToArray();

						if (resultsString.Length == 2)
						{
							var u = visualElements.FirstOrDefault(c => c.Id == resultsString[0]) as VisualField;

							if(u!=null)
							{
								var v = visualElements.FirstOrDefault(c => c.Id == resultsString[1]) as VisualField;

								if(v!=null)
								{
									// Mixed kinds, such as a date-and-time field minus a time
									// field, leave WithTime unchanged.
									if((u.EditorElement is DateAndTime && v.EditorElement is DateAndTime) || (u.EditorElement is Time && v.EditorElement is Time))
									{
										if (!ed.WithTime)
										{
											ed.WithTime = true;
											changed = true;
										}
									}
								}
							}
						}
					}
				}
			}
			if (visualElement is VisualTable visualTable)
			{
				foreach (var visualColumn in visualTable.Columns.Values)
				{
					if (visualColumn.EditorElement is TimeDifference ed)
					{
						if (!ed.Arithmetic.IsNullOrEmpty())
						{
							var resultsString = Regex.Matches(ed.Arithmetic, pattern).OfType<Match>().Select(m => m.Value).ToArray();

							if (resultsString.Length == 2)
							{

								// Collects the table columns whose Id is one of the two operands:
								// one match means a column/field pair, and two matches mean both
								// operands are columns.
								var arrNext = visualTable.Columns.Where(c => resultsString.Contains(c.Value.Id)).Select(c => c.Value).ToArray();

								// For a column/field pair, the field is the first top-level
								// element whose Id matches either operand.
								if (arrNext.Length == 1 && visualElements.FirstOrDefault(c => c.Id == resultsString[0] || c.Id == resultsString[1]) is VisualField visualSeconds)
								{
									if ((visualSeconds.EditorElement is DateAndTime && arrNext[0].EditorElement is DateAndTime) || (visualSeconds.EditorElement is Time && arrNext[0].EditorElement is Time))
									{
									}
									else continue;
								}
								else if (arrNext.Length != 2)
									continue;
								else if (!(arrNext[0].EditorElement is DateAndTime) || !(arrNext[1].EditorElement is DateAndTime))
									if(!(arrNext[0].EditorElement is Time) || !(arrNext[1].EditorElement is Time))
									    continue;

								// Only a flag that was not already set counts as a change, so
								// running this again on fixed data returns false.
								if(!ed.WithTime)
								{
									ed.WithTime = true;
									changed = true;
								}
							}
						}
					}
				}
			}
		}

		return changed;
	}
}
