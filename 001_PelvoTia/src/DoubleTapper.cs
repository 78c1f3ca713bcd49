/*
 * Tells single taps from double taps on one handler. The first tap sets a waiting flag and waits
 * the given milliseconds. A second tap during that wait clears the flag and fires the double-tap
 * handler at once. The single-tap handler runs after the wait only if the flag is still set.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace PelvoTia
{
    public class DoubleTapper
    {
        private EventHandler doubleTapped;

        private int ms;

        private EventHandler singleTapped;

        private bool waitSingleTapped;

        public DoubleTapper(EventHandler singleTapped, EventHandler doubleTapped, int ms)
        {
            this.singleTapped = singleTapped;
            this.doubleTapped = doubleTapped;
            this.ms = ms;
        }

        public async void TappedAsync(object sender, EventArgs e)
        {
            if (!this.waitSingleTapped)
            {
                this.waitSingleTapped = true;
                // Clamping at zero keeps a negative interval from reaching Task.Delay, where -1
                // would wait forever.
                await Task.Delay(Math.Max(this.ms, 0));

                if (this.waitSingleTapped)
                {
                    this.singleTapped(sender, e);
                }

                this.waitSingleTapped = false;
            }
            else
            {
                this.waitSingleTapped = false;
                this.doubleTapped(sender, e);
            }
        }
    }
}
