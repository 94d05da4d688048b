/*
 * Stacks form fields with a divider after each one and another above the first, and shows or hides
 * fields by id while keeping their dividers in step. Children alternate as top separator, field 0,
 * separator 0, field 1, separator 1, and so on. CollapseField and ExpandField rely on that order,
 * so adding children any other way breaks their index arithmetic. When every field is hidden, the
 * top separator and the whole panel collapse. Render and Translate pass through to each field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Peak.Tools;
using UIUtilities.Editors;

namespace UIUtilities.Fields;

public class FormFields : StackPanel, IDisposable
{
    public FormFields()
    {
        Fields = [];
        // Fields are not generated with margin, so align them with the divider lines
        Margin = new(28, 0, 34, 0);
        ClipToBounds = true;
    }
    
    public List<IField> Fields { get; }
    
    public static class Constants
    {
        public static readonly Color SeparatorColor = Color.FromArgb(25, 0, 0, 0);
    }
    
    public IEditorBuilder<TEditor> Add<TEditor>(string id, string caption, Dictionary<string, string>? translatedCaptions, bool isHidden, float editorMinimumWidth, Action<double, Action>? addVerticalScollOffset)
        where TEditor : class, IEditor, new()
    {
        // The top separator is added only with the first field, which keeps it at Children[0].
        if (Fields.Count == 0)
        {
            AddSeparator();
        }
        var field = new Field<TEditor>(addVerticalScollOffset);
        field.Id = id;
        field.EditorMinimumWidth = editorMinimumWidth;
        field.Caption = caption;
        field.IsHidden = isHidden;
        field.TranslatedCaptions = translatedCaptions;
        Children.Add(field);
        AddSeparator();
        // A hidden field also collapses the separator right after it, so no stray divider remains.
        if (field.IsHidden)
        {
            field.Visibility = Visibility.Collapsed;
            Children[Children.IndexOf(field) + 1].Visibility = Visibility.Collapsed;
        }
        Fields.Add(field);
        
        SetTopSeparatorVisibility();
        return field;
    }

    private void SetTopSeparatorVisibility()
    {
        if (Fields.Any(f => !f.IsHidden))
        {
            Children[0].Visibility = Visibility.Visible;
            Visibility = Visibility.Visible;
        }
        else
        {
            Children[0].Visibility = Visibility.Collapsed;
            Visibility = Visibility.Collapsed;
        }
    }

    public void CollapseField(string targetId)
    {
        // An unknown id changes nothing. Field i sits at child 2i + 1 and its separator at 2i + 2,
        // so for the second field, index 1, children 3 and 4 are collapsed.
        var index = Fields.IndexOf(f => f.Id == targetId);
        if (index == -1)
        {
            return;
        }
        Fields[index].IsHidden = true;
        Children[index * 2 + 1].Visibility = Visibility.Collapsed;
        Children[index * 2 + 2].Visibility = Visibility.Collapsed;
        SetTopSeparatorVisibility();
    }

    public void ExpandField(string targetId)
    {
        var index = Fields.IndexOf(f => f.Id == targetId);
        if (index == -1)
        {
            return;
        }
        Fields[index].IsHidden = false;
        Children[index * 2 + 1].Visibility = Visibility.Visible;
        Children[index * 2 + 2].Visibility = Visibility.Visible;
        SetTopSeparatorVisibility();
    }

    public void Render(string? language = null)
    {
        var viewContentWidth = (float)(UIConstants.GetFormViewWidth() - 68);
        foreach (var field in Fields)
        {
            field.Render(viewContentWidth, language);
        }
    }

    public void Translate(string? language = null, bool shouldValidateMissingTranslation = false, Dictionary<string,Dictionary<string,string>>? fieldLinkerTranslations = null)
    {
        foreach (var field in Fields)
        {
            field.Translate(language, shouldValidateMissingTranslation, fieldLinkerTranslations);
        }
    }

    private void AddSeparator()
    {
        var separator = new Separator
        {
            Background = new SolidColorBrush(Constants.SeparatorColor),
            Margin = new()
        };
        Children.Add(separator);
    }

    public void Dispose()
    {
        // Only the fields are disposed and the list emptied; the panel's Children, separators
        // included, stay in place.
        Fields.ForEach(f =>
        {
            f.Dispose();
        });
        Fields.Clear();
    }
}
