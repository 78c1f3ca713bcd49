/*
 * Clears a view's Disable flag once the view's Text changes. Setting either attached property in
 * markup runs the shared change handler, which marks AttachBehavior true and subscribes to the
 * view's PropertyChanged. From then on, any Text change writes Disable back to false. When added
 * as an ordinary behavior instance, the same subscription is made in OnAttachedTo and dropped in
 * OnDetachingFrom.
 */
using Xamarin.Forms;
using System.ComponentModel;

namespace PelvoTia
{
    public class DisableBehavior : Behavior<View>
    {
        public static readonly BindableProperty AttachBehaviorProperty =
          BindableProperty.CreateAttached("AttachBehavior", typeof(bool), typeof(DisableBehavior), false, propertyChanged: OnAttachBehaviorChanged);

        public static readonly BindableProperty DisableProperty =
          BindableProperty.CreateAttached("Disable", typeof(bool), typeof(DisableBehavior), false, propertyChanged: OnAttachBehaviorChanged);

        public DisableBehavior() { }

        protected override void OnAttachedTo(View view)
        {
            base.OnAttachedTo(view);
            view.PropertyChanged += view_PropertyChanged;
        }

        protected override void OnDetachingFrom(View view)
        {
            base.OnDetachingFrom(view);
            view.PropertyChanged -= view_PropertyChanged;
        }

        public static bool GetAttachBehavior(BindableObject view)
        {
            return (bool)view.GetValue(AttachBehaviorProperty);
        }

        public static void SetAttachBehavior(BindableObject view, bool value)
        {
            view.SetValue(AttachBehaviorProperty, value);
        }

        public static bool GetDisable(BindableObject view)
        {
            return (bool)view.GetValue(DisableProperty);
        }

        public static void SetDisable(BindableObject view, bool value)
        {
            view.SetValue(DisableProperty, value);
        }

        /// <summary>
        /// The handler is removed before it is added, so it is hooked only once per view by this
        /// path.
        /// </summary>
        private static void OnAttachBehaviorChanged(BindableObject view, object oldValue, object newValue)
        {
            // Setting AttachBehavior here changes it from false to true, which re-enters this
            // handler once; that inner pass finds it true and only re-hooks.
            if (!GetAttachBehavior(view))
            {
                SetAttachBehavior(view, true);
            }
            view.PropertyChanged -= view_PropertyChanged;
            view.PropertyChanged += view_PropertyChanged;
        }

        private static void view_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Text changes count; when Disable was true, clearing it also re-enters the
            // change handler, which re-hooks this same handler.
            if (e.PropertyName == "Text")
                SetDisable((BindableObject) sender, false);
        }
    }
}
