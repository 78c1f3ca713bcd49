/*
 * Trigger action that asks its target view to switch to the view named in View, doing nothing when
 * no name is set.
 */
using System;
using Xamarin.Forms;

namespace PelvoTia
{
    public class ToggleToAction : TriggerAction<View>
    {
        public ToggleToAction()
        {
            View = null;
        }

        public string View { get; set; }

        protected override void Invoke(View visual)
        {
            // Attaching it to a view lacking IToggleCommand fails on the first trigger.
            if (!(visual is IToggleCommand))
            {
                throw new ArgumentException("View must implement IToggleCommand");
            }
            if (View != null)
            {
                (visual as IToggleCommand).ToggleTo(View);
            }
        }
    }
}
