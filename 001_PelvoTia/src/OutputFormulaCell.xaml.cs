/*
 * Presents an IOutputFormula's parser value as a bindable boolean State, writing 1 or 0 back. The
 * cell follows the quantity's ValueChanged event, so bindings are notified of outside edits. It
 * moves that subscription when the quantity is replaced and drops it when the cell leaves its
 * parent.
 */
using WELVAVEX.Api.IOs;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutputFormulaCell : QuantitySetting<IOutputFormula>
    {
        public OutputFormulaCell()
        {
            InitializeComponent();
        }

        public bool State
        {
            get
            {
                // Any nonzero value reads as true, so a stored 2 shows as on.
                return (Quantity != null) && (Quantity.Parser.Value != 0);
            }
            set
            {
                // With no quantity, setting does nothing and raises no notification.
                if (Quantity != null)
                {
                    Quantity.Parser.Value = value ? 1 : 0;
                    OnPropertyChanged(nameof(State));
                }
            }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            if (Parent == null && Quantity != null)
            {
                Quantity.ValueChanged -= OutputFormulaCell_ValueChanged;
            }
        }

        protected override void OnQuantityChanged(IOutputFormula oldValue, IOutputFormula newValue)
        {
            if (oldValue != null)
                oldValue.ValueChanged -= OutputFormulaCell_ValueChanged;

            if (newValue != null)
                newValue.ValueChanged += OutputFormulaCell_ValueChanged;

            // Raised even for a null new value, so bindings re-read State as false.
            OnPropertyChanged(nameof(State));
        }

        void OutputFormulaCell_ValueChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(State));
        }
    }
}
