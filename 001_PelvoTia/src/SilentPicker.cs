/*
 * Wraps one inner picker and syncs its selection with a two-way bindable SelectedIndex, while
 * letting its items be rebuilt without echoing selection changes. Callers fill Items and then call
 * Update, which copies them into the inner picker under the shared ignore flag. After Update, iOS
 * and Android copy the inner index back only when the picker loses focus; UWP copies it on every
 * selection change.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace PelvoTia {

    public class SilentPicker : ContentView {

        private Picker picker;
        /// <summary>
        /// True only while Update runs, so neither handler copies an index during the rebuild.
        /// </summary>
        private bool ignore;
        /// <summary>
        /// Edits reach the inner picker only on the next Update call.
        /// </summary>
        private List<string> items = new List<string>();

        public SilentPicker() {
            picker = new SimplePicker();
            this.Content = picker;
            picker.SelectedIndexChanged += picker_SelectedIndexChanged;
        }


        public void Update(int? newIndex = null) {
            ignore = true;
            // Keeps the bound index unless newIndex is given; Update(2) selects the third item
            // after the rebuild.
            int index = this.SelectedIndex;
            if (newIndex != null) {
                index = (int)newIndex;
            }
            // Both handlers are detached before one is re-attached below, so repeated Update calls
            // do not stack subscriptions.
            picker.SelectedIndexChanged -= picker_SelectedIndexChanged;
            picker.Unfocused -= picker_SelectedIndexChanged;
            picker.Items.Clear();
            foreach (string item in items) {
                picker.Items.Add(item);
            }
            picker.SelectedIndex = index;
            switch (Device.RuntimePlatform) {
                case Device.iOS:
                    picker.Unfocused += picker_SelectedIndexChanged;
                    break;
                case Device.Android:
                    picker.Unfocused += picker_SelectedIndexChanged;
                    break;
                case Device.UWP:
                    picker.SelectedIndexChanged += picker_SelectedIndexChanged;
                    break;
            }
            // The inner title follows this view's Title.
            picker.SetBinding(Picker.TitleProperty, new Binding("Title", source: this));
            ignore = false;
        }

        public IList<string> Items { get { return items; } }

        public static readonly BindableProperty SelectedIndexProperty =
        BindableProperty.Create("SelectedIndex", typeof(int), typeof(SilentPicker), -1, BindingMode.TwoWay, propertyChanged: OnSelectedIndexChanged);
        public static readonly BindableProperty TitleProperty =
        BindableProperty.Create("Title", typeof(string), typeof(SilentPicker), null, BindingMode.OneWay);

        public string Title {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public int SelectedIndex {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        private static void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue) {
            ((SilentPicker)bindable).OnSelectedIndexChanged((int)oldValue, (int)newValue);
        }

        void OnSelectedIndexChanged(int oldValue, int newValue) {
            if (!ignore) {
                // Pushes a bound change down to the inner picker.
                picker.SelectedIndex = newValue;
            }
        }

        void picker_SelectedIndexChanged(object sender, EventArgs e) {
            if (!ignore) {
                this.SelectedIndex = picker.SelectedIndex;
            }
        }
    }
}
