/*
 * Stores a value indirectly: the model slot for the target holds a key that GetMd5 computes from
 * the text's UTF-8 bytes, and the text itself lives in the model's Signatures dictionary under
 * that key. The wrapped linker supplies only the id and the target.
 */
using System.Collections.Generic;
using System.Text;
using Peak.Tools;
using Obberio.Models;
using Obberio.Models.EditorElements;
using UIUtilities.ModelLinkers;

namespace Obberio.Rendering.ModelLinkers
{
	public class CachedSignatureLinker<T> : Linker<T>
	{
		public CachedSignatureLinker(FormModel model, IEditorElement editorElement, Linker<T> linker) : base(model, editorElement)
		{
			this.Linker = linker;
			this.Target = linker.GetTarget();
		}

		private Linker<T> Linker { get; }
		
		private Target Target { get; }

		public override string Id => this.Linker.Id;

		protected override List<AiDiscussion> AiDiscussionList { get; set; }

		/// <summary>
		/// Static, so callers can store a value without a linker instance; identical texts map to
		/// one shared Signatures entry.
		/// </summary>
		public static void SetSerializedValueToModel(FormModel model, Target target, string serializedValue)
		{
			if (string.IsNullOrEmpty(serializedValue))
			{
				// Null or empty text clears the target slot but leaves any earlier Signatures
				// entry in place.
				model.Data[target] = null;
			}
			else
			{
				string md5String = Encoding.UTF8.GetBytes(serializedValue).GetMd5();
				model.Data.Signatures[md5String] = serializedValue;
				model.Data[target] = md5String;
			}
		}

		protected override string GetStringValue()
		{
			string md5 = Model.Data[this.Target];
			// Returns null when the slot is empty or its key has no Signatures entry.
			if(string.IsNullOrEmpty(md5) || !Model.Data.Signatures.TryGetValue(md5, out string value))
			{
				return null;
			}

			return value;
		}

		protected override void SetStringValue(string value)
		{
			SetSerializedValueToModel(this.Model, this.Target, value);
		}

		public override Target GetTarget()
		{
			return this.Linker.GetTarget();
		}
	}
}
