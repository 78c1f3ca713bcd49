/*
 * Keeps each child's BindingContext in step with this bindable container of visual elements, so
 * items declared as content inherit the parent's data.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace PelvoTia
{
    [ContentProperty("Children")]
    class BindableList : BindableObject, IEnumerable<VisualElement>, IViewContainer<VisualElement>
    {
        public IList<VisualElement> Children { get; private set; }

        public IEnumerator<VisualElement> GetEnumerator()
        {
            return Children.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Children.GetEnumerator();
        }

        public BindableList()
        {
            var children = new ObservableCollection<VisualElement>();
            children.CollectionChanged += Children_CollectionChanged;
            Children = children;
        }

        /// <summary>
        /// Copies the list's context onto only the first newly added item; removals and resets
        /// carry no new items and return early.
        /// </summary>
        void Children_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null || e.NewItems.Count == 0)
                return;
            ((BindableObject)e.NewItems[0]).BindingContext = this.BindingContext;
        }

        /// <summary>
        /// Pushes a new context down to every child currently held.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var i in Children)
            {
                i.BindingContext = this.BindingContext;
            }
        }
    }

}
