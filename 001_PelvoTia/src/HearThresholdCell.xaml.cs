/*
 * A Xamarin.Forms cell that exposes an IHearThreshold quantity's two integer values and its ear
 * selection as bindable properties. While Quantity is null, the getters return 0 or false and the
 * setters ignore writes. When a non-null quantity is assigned, OnQuantityChanged raises change
 * notifications for all four properties so bound controls refresh.
 */
using WELVAVEX.Api.IOs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class HearThresholdCell : QuantitySetting<IHearThreshold>
  {
    public HearThresholdCell()
    {
      InitializeComponent();
    }

    public int AValue
    {
      get { return Quantity == null ? 0 : Quantity.AValue; }
      set
      {
        // Equal values are skipped, so PropertyChanged is raised only for real changes.
        if (Quantity != null && value != Quantity.AValue)
        {
          Quantity.AValue = value;
          OnPropertyChanged(nameof(AValue));
        }
      }
    }

    public int FValue
    {
      get { return Quantity == null ? 0 : Quantity.FValue; }
      set
      {
        if (Quantity != null && value != Quantity.FValue)
        {
          Quantity.FValue = value;
          OnPropertyChanged(nameof(FValue));
        }
      }
    }

    public bool LeftEar
    {
      // Left is on for both Left and Both, so this is derived from Ears rather than stored.
      get { return Quantity != null && (Quantity.Ears == Ears.Left || Quantity.Ears == Ears.Both); }
      set
      {
        // Comparing against the derived getter means setting true while Ears is already Both or
        // Left does nothing.
        if (Quantity != null && value != LeftEar)
        {
          Quantity.Ears = Quantity.Ears.SetLeftEar(value);
        }
      }
    }

    public bool RightEar
    {
      get { return Quantity != null && (Quantity.Ears == Ears.Right || Quantity.Ears == Ears.Both); }
      set
      {
        if (Quantity != null && value != RightEar)
        {
          Quantity.Ears = Quantity.Ears.SetRightEar(value);
        }
      }
    }

    protected override void OnQuantityChanged(IHearThreshold oldValue, IHearThreshold newValue)
    {
      // A null quantity raises no notifications.
      if (newValue != null)
      {
        OnPropertyChanged(nameof(LeftEar));
        OnPropertyChanged(nameof(RightEar));
        OnPropertyChanged(nameof(AValue));
        OnPropertyChanged(nameof(FValue));
      }
    }
  }
}
