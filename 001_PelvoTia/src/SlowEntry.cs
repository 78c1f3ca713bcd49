/*
 * An Entry that passes typed Text to its two-way SlowText binding only when focus leaves or return
 * is pressed, while any SlowText change is copied straight into Text.
 */
using System;
using Xamarin.Forms;

namespace PelvoTia
{
    public class SlowEntry : Entry
    {
        public static readonly BindableProperty SlowTextProperty = BindableProperty.Create("SlowText", typeof(string), typeof(SlowEntry), null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnSlowTextChanged);
        public SlowEntry()
        {
            Unfocused += SlowEntry_Unfocused;
            // Completed reuses the unfocus handler, so pressing return commits without leaving the
            // field.
            Completed += SlowEntry_Unfocused;
        }

        public string SlowText
        {
            get { return (string)GetValue(SlowTextProperty); }
            set { SetValue(SlowTextProperty, value); }
        }

        /// <summary>
        /// Setting Text does not touch SlowText, so a commit that writes back the same text stops
        /// here.
        /// </summary>
        static void OnSlowTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SlowEntry)bindable).Text = (string)newValue;
        }

        void SlowEntry_Unfocused(object sender, EventArgs e)
        {
            SlowText = Text;
        }
    }
}
