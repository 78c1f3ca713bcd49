/*
 * Offers five fixed interruptor widths in millimetres in a picker and links the picker's position
 * to the bound quantity's width. WidthIndex converts between a list position and the quantity's
 * value. When the quantity changes, a change notice for WidthIndex lets the picker update its
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WELVAVEX.Api;
using WELVAVEX.Api.IOs;

namespace PelvoTia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InterruptorWidthCell : QuantitySetting<IInterruptorWidth>
	{
        /// <summary>
        /// Positions here match the picker items, so an index means the same width in both.
        /// </summary>
        readonly List<double> interuptorWidths = new List<double>{ 4, 5, 5.6, 10, 20 };
        public InterruptorWidthCell()
        {
            InitializeComponent();

            foreach (var interruptorWidth in interuptorWidths)
            {
                // With "0.#", 5.6 shows as "5.6" and 10 shows as "10".
                var interruptorString = string.Format(CultureInfo.CurrentCulture, "{0:0.#} {1}", interruptorWidth, Units.Milli + Units.Meter);
                measurementPicker.Items.Add(interruptorString);
            }
        }

        public int WidthIndex
        {
            get
            {
                if (Quantity != null)
                {
                    // IndexOf needs an exact double match, so any other width gives -1.
                    return interuptorWidths.IndexOf(Quantity.InterruptorWidth);
                }
                return -1;
            }

            set
            {
                if ((value != WidthIndex) && (Quantity != null))
                {
                    Quantity.InterruptorWidth = interuptorWidths[value];
                }
            }
        }

        protected override void OnQuantityChanged(IInterruptorWidth oldValue, IInterruptorWidth newValue)
        {
            OnPropertyChanged(nameof(WidthIndex));
        }
    }
}
