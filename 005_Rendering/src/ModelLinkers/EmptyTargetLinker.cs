/*
 * A placeholder linker with no editor element: it always reads null, discards writes, and reports
 * a target carrying only the given id.
 */
using System.Collections.Generic;
using Obberio.Models;
using UIUtilities.ModelLinkers;

namespace Obberio.Rendering.ModelLinkers
{
	public class EmptyTargetLinker<T> : Linker<T>
	{
		public EmptyTargetLinker(FormModel model, string targetId) : base(model, null)
		{
			this.TargetId = targetId;
		}

		private string TargetId { get; set; }

		public override string Id => this.TargetId;

		/// <summary>
		/// An auto-property, so discussions stay in this instance and never reach the model.
		/// </summary>
		protected override List<AiDiscussion> AiDiscussionList { get; set; }

		protected override string GetStringValue()
		{
			return null;
		}

		protected override void SetStringValue(string value)
		{
		}

		public override Target GetTarget()
		{
			return new Target { Id = this.TargetId };
		}
	}
}
