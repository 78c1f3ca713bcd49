using WELVAVEX.Api;
using WELVAVEX.Communication;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PelvoTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceCell : ViewCell
    {
        public DeviceCell()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// True only when the cell sits directly in a CommandListView, is bound to a DeviceNode and
        /// the list's RequestedCASSY equals the node's CASSYType cast to CASSYTypes; every other
        /// case, including an exception in the comparison, yields false.
        /// </summary>
        public Boolean IsValidCASSY
        {
            get
            {
                if (Parent is CommandListView)
                {
                    if (BindingContext is DeviceNode)
                    {
                        CommandListView lv = (CommandListView)Parent;
                        DeviceNode node = (DeviceNode)BindingContext;
                        try
                        {
                            // The node stores its type as an int, so it is cast to CASSYTypes
                            // before being compared with the list's request.
                            if (lv.RequestedCASSY == (CASSYTypes)node.CASSYType)
                            {
                                return true;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Not simply the negation of IsValidCASSY: with no request (None) both are false, so a
        /// cell is flagged invalid only when a specific type was requested and this node differs,
        /// e.g. request X and node Y gives true.
        /// </summary>
        public Boolean IsInvalidCASSY
        {
            get
            {
                if (Parent is CommandListView)
                {
                    if (BindingContext is DeviceNode)
                    {
                        CommandListView lv = (CommandListView)Parent;
                        DeviceNode node = (DeviceNode)BindingContext;
                        try
                        {
                            // Checking None first keeps every cell unflagged while the list asks
                            // for no particular type.
                            if ((lv.RequestedCASSY == CASSYTypes.None)
                                || (lv.RequestedCASSY == (CASSYTypes)node.CASSYType))
                            {
                                return false;
                            }
                            else
                            {
                                return true;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Label text built from the node's type and name; depends only on BindingContext, so it is
        /// refreshed on rebinding but not on list changes.
        /// </summary>
        public String NameAndType
        {
            get
            {
                if (BindingContext is DeviceNode)
                {
                    DeviceNode node = (DeviceNode)BindingContext;
                    return CASSYTypeName.TypeAndNameToString((CASSYTypes)node.CASSYType, node.Name);
                }
                else
                {
                    // Fallback label while the cell is not yet bound to a DeviceNode.
                    return "??";
                }
            }
        }
        public Boolean IsWLANConfigCASSY
        {
            get
            {
                if (BindingContext is DeviceNode)
                {
                    DeviceNode node = (DeviceNode)BindingContext;                    
                    // Unknown types are grouped with WiFiAdapter and PowerAnalyser, so
                    // unidentified devices also count as WLAN-configurable.
                    return ((node.CASSYType == (int)CASSYTypes.WiFiAdapter) || (node.CASSYType == (int)CASSYTypes.PowerAnalyser) || (node.CASSYType == (int)CASSYTypes.Unknown));
                }
                return false;
            }
        }

        /// <summary>
        /// Rebinding can change both the requested-type match and the label text, so all four
        /// bound properties are raised again here, including IsWLANConfigCASSY.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            OnPropertyChanged(nameof(IsValidCASSY));
            OnPropertyChanged(nameof(IsInvalidCASSY));
            OnPropertyChanged(nameof(NameAndType));
            OnPropertyChanged(nameof(IsWLANConfigCASSY));
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent != null)
            {
                // Subscribing to the new parent lets the cell react when the list's RequestedCASSY
                // changes after the cell was created.
                Parent.PropertyChanged += Parent_PropertyChanged;
            }
        }

        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the two match flags depend on the parent, so NameAndType and IsWLANConfigCASSY
            // are not raised here.
            if (e.PropertyName == nameof(CommandListView.RequestedCASSY))
            {
                OnPropertyChanged(nameof(DeviceCell.IsValidCASSY));
                OnPropertyChanged(nameof(DeviceCell.IsInvalidCASSY));
            }
        }
    }
}
