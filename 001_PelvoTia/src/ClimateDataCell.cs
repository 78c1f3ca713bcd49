using System;
using Xamarin.Forms;

namespace PelvoTia
{
    public static class PointExtensions
    {
        /// <summary>
        /// Rise over run between the two points, e.g. (0,1) and (2,5) give 4/2 = 2; when both X
        /// values match it returns 1 instead of dividing by zero.
        /// </summary>
        public static double GetSlope(this Point p1, Point p2)
        {
            if (p2.X == p1.X)
            {
                return 1;
            }
            return (p2.Y - p1.Y) / (p2.X - p1.X);
        }

        /// <summary>
        /// Y-intercept of the line through both points, from p1 and the slope: for (0,1) and (2,5)
        /// it is 1 - 0*2 = 1.
        /// </summary>
        public static double GetOffset(this Point p1, Point p2)
        {
            return p1.Y - p1.X * p1.GetSlope(p2);
        }
    }

    public partial class ClimateDataCell : QuantitySetting<WELVAVEX.Api.IOs.IClimateData>
    {
        public ClimateDataCell()
        {
            InitializeComponent();
            this.PropertyChanged += ClimateDataCell_PropertyChanged;
        }

        void ClimateDataCell_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Backing store for C1 to C4 at indices 0 to 3; OnQuantityChanged replaces the whole
        /// array.
        /// </summary>
        double[] climateData = new double[4];

        public double C1
        {
            get { return climateData[0]; }
            // Only a changed value pushes the full array to Quantity and raises the notification.
            set { if (value != climateData[0]) { climateData[0] = value; SetClimateData(); OnPropertyChanged("C1"); } }
        }

        public double C2
        {
            get { return climateData[1]; }
            set { if (value != climateData[1]) { climateData[1] = value; SetClimateData(); OnPropertyChanged("C2"); } }
        }

        public double C3
        {
            get { return climateData[2]; }
            set { if (value != climateData[2]) { climateData[2] = value; SetClimateData(); OnPropertyChanged("C3"); } }
        }

        public double C4
        {
            get { return climateData[3]; }
            set { if (value != climateData[3]) { climateData[3] = value; SetClimateData(); OnPropertyChanged("C4"); } }
        }

        /// <summary>
        /// Hands the shared array to Quantity on a background task; being async void, setters don't
        /// wait for it.
        /// </summary>
        async void SetClimateData()
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                Quantity.SetClimateData(climateData);
            });
        }

        protected override void OnQuantityChanged(WELVAVEX.Api.IOs.IClimateData oldValue, WELVAVEX.Api.IOs.IClimateData newValue)
        {
            // A null quantity keeps the previous values, while a new one reloads all four and
            // notifies each property.
            if (newValue != null)
            {
                climateData = Quantity.GetClimateData();
                OnPropertyChanged("C1");
                OnPropertyChanged("C2");
                OnPropertyChanged("C3");
                OnPropertyChanged("C4");
            }
        }
    }
}
