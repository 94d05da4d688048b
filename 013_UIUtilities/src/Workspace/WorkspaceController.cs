using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UIUtilities.Optimization;
using Peak.Tools;

namespace UIUtilities.Workspace
{
    public class WorkspaceController<TItem, TModel> : Grid, IDisposable where TItem : class, IWorkspaceItem<TModel>, ICyclable<TModel>, new()
                                                   where TModel : IWorkspaceModel
    {
        private string _preferredLanguage;

        public WorkspaceController()
        {
            Sections = new List<Section<TItem, TModel>>();

            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            SectionContainer = new Grid();
            this.AddChild(SectionContainer, 1, 0);

            Menu = new WorkspaceMenu();
            this.AddChild(Menu, 0, 0, 1, 1, 1);

            Loaded += (_, _) => NavigatedTo.Execute();
        }

        public event Action NavigatedTo;

        public event Action SearchModeBeginning;

        public event Action SearchModeEnded;

        public Section<TItem, TModel> CurrentSection { get; private set; }

        public string PreferredLanguage
        {
            get => _preferredLanguage;
            set
            {
                _preferredLanguage = value;
                Sections.ForEach(s => s.PreferredLanguage = value);
            }
        }

        private List<Section<TItem, TModel>> Sections { get; }

        private Grid SectionContainer { get; }

        private WorkspaceMenu Menu { get; }

        public Section<TItem, TModel> AddSection(string id)
        {
            var section = new Section<TItem, TModel>(id) { PreferredLanguage = PreferredLanguage };

            section.DefaultMenuTitleChanged += () => RefreshMenuTitle(section, animated: true);
            section.ItemMenuTitleChanged += () => RefreshMenuTitle(section, animated: true);
            section.NeedToSwitchMenu += (animated, _) => SwitchMenu(section, animated);
            section.SearchModeBeginning += () => SearchModeBeginning.Execute();
            section.SearchModeEnded += () => SearchModeEnded.Execute();

            Sections.Add(section);

            if (CurrentSection == null)
            {
                ShowSection(section);
            }

            return section;
        }

        public void NavigateTo(string sectionId)
        {
            var section = Sections.First(s => s.Id == sectionId);
            if (section != CurrentSection)
            {
                ShowSection(section);
            }

            NavigatedTo.Execute();
        }

        private void ShowSection(Section<TItem, TModel> section)
        {
            SectionContainer.Children.Clear();
            SectionContainer.AddChild(section);
            CurrentSection = section;

            SwitchMenu(section, animated: false);
        }

        private void SwitchMenu(Section<TItem, TModel> section, bool animated)
        {
            if (section != CurrentSection)
            {
                return;
            }

            Menu.SetMenuItemContainer(section.ItemIsOpened ? section.FormMenuItemContainer : section.DefaultMenuItemContainer);
            RefreshMenuTitle(section, animated);
        }

        private void RefreshMenuTitle(Section<TItem, TModel> section, bool animated)
        {
            if (section != CurrentSection)
            {
                return;
            }

            if (section.ItemIsOpened)
            {
                Menu.SetMenuTitleAndIcon(section.ItemMenuTitle, animated, section.ItemMenuTitleIcon);
            }
            else
            {
                Menu.SetMenuTitleAndIcon(section.DefaultMenuTitle, animated);
            }
        }

        public void Dispose()
        {
            Sections.ForEach(s => s.SafeDispose());
            Sections.Clear();
            CurrentSection = null;
        }
    }
}
