/*
 * Binds one table cell, addressed by table id, row id and column id, to an editor. Reads prefer
 * the translation for the current language over the base cell. Writes always go to the base cell,
 * and a null write deletes both the cell and its translations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obberio.Models;
using static Obberio.Models.Data;
using Obberio.Models.Document;
using Obberio.Models.EditorElements;
using Obberio.Rendering.Converters;
using UIUtilities.Editors.Models;
using UIUtilities.ModelLinkers;

namespace Obberio.Rendering.ModelLinkers
{
	public class CellLinker<T> : Linker<T>
	{
		public CellLinker(FormModel model, IEditorElement editorElement, string tableId, Guid rowId, string columnId) : base(model, editorElement, rowId.ToString())
		{
			this.TableId = tableId;
			this.ColumnId = columnId;
			// The row is resolved once here, so later reads and writes use this row object;
			// IsTargetValid checks whether the table still contains a row with its id.
			this.Row = this.Model.Data.Tables[tableId][rowId];
			// Reading SerializedValue loads and caches Value and records the initial value. The
			// converted text is then written back, so the stored cell holds the normalized combo
			// form.
			if (editorElement is Combo && this.SerializedValue != null)
				this.Row[columnId] = this.SerializedValue;
		}

		private string ColumnId { get; set; }

		public string TableId { get; private set; }

		public override string Id => this.ColumnId;

		private Row Row { get; set; }

		public override bool IsTargetValid
		{
			get
			{
				return this.Model.Data.Tables.TryGetValue(this.TableId, out Table table) && table.Rows.Any(row => row.Id == this.Row.Id);
			}
		}
		
		public override Dictionary<string, string> TranslatedValues
		{
			get
			{
				this.Row.CellsTranslations.TryGetValue(this.ColumnId, out var translatedValues);
				// When no translations exist, a new empty dictionary is returned and not stored,
				// so additions to it are lost unless the property is assigned.
				return translatedValues ?? new Dictionary<string, string>();
			}
			set
			{
				this.Row.CellsTranslations[this.ColumnId] = value;
			}
		}

		protected override List<AiDiscussion> AiDiscussionList
		{
			get
			{
				if (!this.Row.AiDiscussionsByCellId.TryGetValue(this.Id, out var discussions))
					return null;

				return discussions;
			}

			set
			{
				// Null or empty lists remove the entry, so HasAiDiscussion becomes false instead
				// of reporting an empty list.
				if(value == null || !value.Any())
				{
					this.Row.AiDiscussionsByCellId.Remove(this.Id);
					return;
				}

				this.Row.AiDiscussionsByCellId[this.Id] = value;
			}
		}

		protected override string GetStringValue()
		{
			if (this.Language != null && this.TranslatedValues.TryGetValue(this.Language, out string translatedValues))
				return translatedValues;

			this.Row.Cells.TryGetValue(this.ColumnId, out string value);
			return value;
		}

		public bool CanTranslate()
		{
			// Editable cells and the null or default language are always translatable; a read-only
			// cell is translatable only when a translation for the language exists.
			if (Lexicon.IsNullOrDefaultLanguage(this.Language) || !this.EditorElement.ReadOnly)
				return true;

			return this.Row.CellsTranslations != null && this.TranslatedValues.TryGetValue(this.Language, out _);
		}

		protected override void SetStringValue(string value)
		{
			if (value == null)
			{
				this.Row.Cells.Remove(this.ColumnId);
				// Stores a null entry for the column; the getter then reports an empty dictionary.
				this.TranslatedValues = null;
				return;
			}

			this.Row[this.ColumnId] = value;
		}

		public override Target GetTarget()
		{
			return new Target { Id = this.ColumnId, RowId = this.Row.Id, TableId = this.TableId };
		}
	}
}
