/*
 * Supplies the shared part of every node in the solution tree: its position (model, parent,
 * hierarchy, item id, path), expansion, highlight and a three-state check box. Ticking a node
 * pushes the value down to its filter-matching children and recomputes each ancestor from its own
 * matching children. Every tick or highlight made through the public setters calls the owning
 * model's OnSelectedProjectItemsChanged so that the selection and action flags are recomputed.
 * Subclasses supply the children through AllChildren and may narrow MatchesFilter.
 */
using Jalrovel.Reegenerator.Wrappers;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
    using Microsoft.VisualStudio.Shell;
    using System.Windows.Media.Imaging;

    internal class TreeViewModelBase : INotifyPropertyChanged
    {
        #region Ctor

        public TreeViewModelBase(RenderersManagerModel model, TreeViewHierarchyModel parent, IVsHierarchy inner, UInt32 itemId, String hierarchyPath, Boolean isExpanded = false)
        {
            this.Model = model;
            this.Parent = parent;
            this.Inner = inner;
            this.ItemId = itemId;
            this.HierarchyPath = hierarchyPath;
            this.isExpanded = isExpanded;
        }

        #endregion

        #region Managers

        public RenderersManagerModel Model { get; private set; }
        public TreeViewHierarchyModel Parent { get; private set; }
        public IVsHierarchy Inner { get; private set; }
        public UInt32 ItemId { get; private set; }
        public String HierarchyPath { get; private set; }

        #endregion

        #region FullName

        String fullName;

        /// <summary>
        /// Read lazily from the hierarchy's save-name property; while the call fails or returns a
        /// non-string, null is returned and the lookup is tried again on the next read.
        /// </summary>
        public String FullName
        {
            get
            {
                if (this.fullName == null)
                {
                    try
                    {
                        Object fullName;
                        if (ErrorHandler.Succeeded(this.Inner.GetProperty(this.ItemId, (int)__VSHPROPID.VSHPROPID_SaveName, out fullName)))
                        {
                            this.fullName = fullName as String;
                        }
                    }
                    catch { }
                }
                return this.fullName;
            }
        }

        #endregion

        #region IsExpanded

        Boolean isExpanded;

        public Boolean IsExpanded
        {
            get
            {
                return this.isExpanded;
            }
            set
            {
                this.isExpanded = value;
                this.OnPropertyChanged("IsExpanded");
            }
        }

        #endregion

        #region MatchesFilter

        public virtual Boolean MatchesFilter { get { return true; } }

        #endregion

        #region IsSelected

        protected Boolean isSelected;

        /// <summary>
        /// Besides notifying its own binding, every assignment makes the model rebuild its
        /// selection, since highlighted items are used when nothing is ticked.
        /// </summary>
        public virtual Boolean IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                this.isSelected = value;
                this.OnPropertyChanged("IsSelected");
                this.Model.OnSelectedProjectItemsChanged();
            }
        }

        #endregion

        #region IsChecked

        Boolean? isChecked = false;

        public Boolean? IsChecked
        {
            get
            {
                return this.isChecked;
            }
            // A null from the UI, such as clicking an indeterminate box, is stored as false; the
            // change is propagated both ways and the model's selection is rebuilt.
            set
            {
                this.SetIsChecked(value ?? false, true, true, true);
                this.Model.OnSelectedProjectItemsChanged();
            }
        }
        
        /// <summary>
        /// Recursion is split by direction: children are called with propagateUp false and parents
        /// with propagateDown false, so a change travels outward once and never turns back to
        /// overwrite siblings. An indeterminate (null) value is never pushed down.
        /// </summary>
        internal void SetIsChecked(Boolean? isChecked, Boolean notify, Boolean propagateUp, Boolean propagateDown)
        {
            this.isChecked = isChecked;
            if (propagateDown && isChecked != null)
            {
                foreach (var child in this.AllChildrenMatching)
                {
                    child.SetIsChecked(isChecked, notify, false, true);
                }
            }

            if (propagateUp && Parent != null)
            {
                // The parent is recomputed from all of its matching children, not just from this
                // node's new value.
                var parentIsChecked = GetChecked(Parent.AllChildrenMatching);
                this.Parent.SetIsChecked(parentIsChecked, notify, true, false);
            }

            if (notify)
            {
                this.OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Combines child states: [true, true] gives true, [false, false] gives false, [true,
        /// false] gives null, and any null child gives null at once. An empty list gives true,
        /// because allChecked is never cleared.
        /// </summary>
        protected static Boolean? GetChecked(IEnumerable<TreeViewModelBase> items)
        {
            Boolean? allChecked = true;
            Boolean? noneChecked = true;

            foreach (var i in items)
            {
                if (i.IsChecked.HasValue)
                {
                    if (i.IsChecked.Value)
                    {
                        noneChecked = false;
                    }
                    else
                    {
                        allChecked = false;
                    }
                }
                else
                {
                    allChecked = noneChecked = null;
                    break;
                }
            }

            return allChecked == true ? true : (noneChecked == true ? false : (Boolean?)null);
        }

        public IEnumerable<TreeViewModelBase> AllChildrenMatching
        {
            get
            {
                return this.AllChildren.Where(c => c.MatchesFilter);
            }
        }

        /// <summary>
        /// The base node has no children; subclasses that hold children override this.
        /// </summary>
        public virtual IEnumerable<TreeViewModelBase> AllChildren
        {
            get
            {
                yield break;
            }
        }

        #endregion

        #region SolutionExplorerIcon

        /// <summary>
        /// Bitmaps are converted and cached per hierarchy and item id by the model's GetImage.
        /// </summary>
        public BitmapImage SolutionExplorerIcon
        {
            get
            {
                return this.Model.GetImage(this.Inner, this.ItemId);
            }
        }

        #endregion

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
