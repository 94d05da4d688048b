/*
 * Binds a form-level field, keyed by field id, to an editor through the model's Fields,
 * FieldsTranslations and AiDiscussionsByFieldId dictionaries. Reads take the translation for the
 * current language first and fall back to the base field. Writes always go to the base field.
 */
using System.Collections.Generic;
using System.Linq;
using Obberio.Models;
using Obberio.Models.EditorElements;
using Obberio.Rendering.Converters;

namespace Obberio.Rendering.ModelLinkers
{
	public class FieldLinker<T> : Linker<T>
	{
		public FieldLinker(FormModel model, IEditorElement editorElement, string fieldId) : base(model, editorElement)
		{
			this.FieldId = fieldId;
		}

		private string FieldId { get; set; }

		public override string Id => this.FieldId;

		public override Dictionary<string, string> TranslatedValues
		{
			get
			{
				this.Model.Data.FieldsTranslations.TryGetValue(this.FieldId, out var translatedValues);
				// A missing entry yields a new empty dictionary that is not stored, so changes to
				// it are lost unless the property is assigned.
				return translatedValues ?? new Dictionary<string, string>();
			}
			set
			{
				this.Model.Data.FieldsTranslations[this.FieldId] = value;
			}
		}

		protected override List<AiDiscussion> AiDiscussionList 
		{
			get
			{
				if (!this.Model.Data.AiDiscussionsByFieldId.TryGetValue(this.FieldId, out var discussions))
					return null;

				return discussions;
			}

			set
			{
				// Null or empty lists remove the entry, so HasAiDiscussion becomes false.
				if (value == null || !value.Any())
				{
					this.Model.Data.AiDiscussionsByFieldId.Remove(this.FieldId);
					return;
				}

				this.Model.Data.AiDiscussionsByFieldId[this.FieldId] = value;
			}
		}

		protected override string GetStringValue()
		{
			if (this.Language != null && this.TranslatedValues.TryGetValue(this.Language, out string translatedValues))
				return translatedValues;

			this.Model.Data.Fields.TryGetValue(this.FieldId, out string value);
			return value;
		}

		public bool CanTranslate()
		{
			// Unlike CellLinker, only a null language counts as untranslated here; a read-only
			// field with any other language needs a stored translation.
			if (this.Language == null || !this.EditorElement.ReadOnly)
				return true;

			return this.Model.Data.FieldsTranslations != null 
				&& this.Model.Data.FieldsTranslations.TryGetValue(this.FieldId, out var values)
				&& values != null
				&& values.TryGetValue(this.Language, out _);
		}

		protected override void SetStringValue(string value)
		{
			if (value == null)
			{
				this.Model.Data.Fields.Remove(this.FieldId);
				// Stores null under the field id; the getter then reports an empty dictionary.
				this.TranslatedValues = null;
				return;
			}

			this.Model.Data.Fields[this.FieldId] = value;
		}

		public override Target GetTarget()
		{
			return new Target { Id = this.FieldId };
		}
	}
}
