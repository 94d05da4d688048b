using System;
using UIUtilities.ModelLinkers;

namespace UIUtilities.Editors
{
	public interface IMediaData
	{
		public string? ErrorMessage { get; set; }
	}

	/// <summary>
	/// An editor of one form value, built by a column or a field for one row.
	/// </summary>
	public partial interface IEditor : IResponder, IDisposable
	{
		event Action ValueChanged;
		event Action Disposing;
		string Id { get; set; }
		string RowId { get; set; }
		string Caption { get; set; }
		bool ReadOnly { get; set; }
		string Placeholder { get; set; }
		string TranslatedLanguage { get; set; }
		IModelLinker ModelLinker { get; set; }
		string ShownValue { get; }
		Action<bool> RowFocusUpdated { get; set; }
		bool HasValue();
		void RefreshUI(bool animated = true);
		void RefreshValueInUI(bool animated = true);
	}

	public interface IEditor<T> : IEditor
	{
		T Value { get; set; }
	}

	public interface IEditorFactory
	{
		IEditor CreateEditor(string rowId);
	}

	public interface IEditorBuilder<TEditor>
	{
		event Action<TEditor> EditorBuilt;
	}

	/// <summary>
	/// Gives editors access to the stored attachments (images, videos, pdf) of the form being filled.
	/// </summary>
	public interface IAttachmentManager
	{
		byte[] Get(string id, out string errorMessage);
		string Write(byte[] bytes, string format, IModelLinker modelLinker, string path, string customId = default);
		void Delete(string id);
		string GetLocalFormAttachmentFolderPath();
		string GetDraftAttachmentFolderPath();
		System.Threading.Tasks.Task<(string attachmentPath, string errorMessage)> GetRemoteFormAttachmentPathAsync(string id);
		LibVLCSharp.Shared.LibVLC GetLibVlcInstance();
	}

	public interface IAutoincrementManager
	{
		string Get(string keyName, out string errorMessage);
	}
}
