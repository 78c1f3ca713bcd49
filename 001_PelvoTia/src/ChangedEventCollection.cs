/*
 * Keeps a Changed subscription on every item while it is in the collection and re-raises each
 * item's event through the collection's own Changed event, passing the item as sender. Insert,
 * replace, remove and clear each attach or detach the handler around the base call, so replaced or
 * removed items stop reporting.
 */
using PelvoTia;
using System;
using Xamarin.Forms;
using WELVAVEX.Components;

namespace PelvoTia
{
    public class ChangedEventCollection<TItem> : EventCollection<TItem> where TItem : class, IChangedItem
    {
        public event EventHandler<ChangedEventArgs> Changed;

        protected override void InsertItem(int index, TItem item)
        {
            base.InsertItem(index, item);
            ((IChangedItem)item).Changed += OnChanged;
        }

        /// <summary>
        /// Unhooks the item while Items[index] still refers to it, before the base call removes it.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            ((IChangedItem)Items[index]).Changed -= OnChanged;
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, TItem item)
        {
            ((IChangedItem)Items[index]).Changed -= OnChanged;
            base.SetItem(index, item);
            ((IChangedItem)item).Changed += OnChanged;
        }

        protected override void ClearItems()
        {
            foreach (TItem t in Items)
            {
                ((IChangedItem)t).Changed -= OnChanged;
            }
            base.ClearItems();
        }

        protected virtual void OnChanged(object sender, ChangedEventArgs e)
        {
            // Reading the event into a local keeps the null check and the call on the same
            // delegate, even if a handler is removed in between.
            var changed = Changed;
            if (changed != null) changed(sender, e);
        }
    }

    public class ChangedEventArgs : EventArgs
    {
        private ChangedEvent changed;
        public ChangedEvent Changed { get { return changed; } }

        public ChangedEventArgs(ChangedEvent changed)
        {
            this.changed = changed;
        }
    }
}
