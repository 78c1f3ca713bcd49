// An example of the driver library (004_WELVAVEXApi) for a caller of its own, with the jobs the app does not reach:
//   ApiExample CLASS [NAME]   opens the CASSY announced under NAME (or the first found) as the Api class CLASS
//                             (e.g. XRay, PowerCASSY, MicroCASSYVoltage, MicroCASSYCurrent) and prints its inputs'
//                             values from a few scans
//   ApiExample --import FILE  loads a file of the old text format and prints its devices, inputs and quantities
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WELVAVEX.Api;
using WELVAVEX.Api.IOs;
using WELVAVEX.Communication;

namespace ApiExample
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: ApiExample CLASS [NAME] | ApiExample --import FILE");
                return 2;
            }
            try
            {
                if (args[0] == "--import")
                    Import(args[1]);
                else
                    await Measure(args[0], args.Length > 1 ? args[1] : null);
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
        }

        private static async Task Measure(string className, string name)
        {
            var cassy = (CASSY)Activator.CreateInstance(typeof(CASSY).Assembly.GetType("WELVAVEX.Api." + className, true));
            // The platform and the device search as the program starts them (MainActivity, App.OnStart).
            Xamarin.Forms.Forms.Init(new Android.Content.Context(), null);
            var netio = new NetworkIO();
            netio.StartDeviceSearch();
            DeviceManager.Instance.AddSubIO(netio);
            DeviceNode node;
            while ((node = DeviceManager.Instance.Tree.Iter().FirstOrDefault(n => n.IsNetworkDev && (name == null || n.Name == name))) == null)
                await Task.Delay(100);
            await DeviceManager.Instance.OpenAsync(node, 5000);
            cassy.Node = node;
            Console.WriteLine(node.Name + ": a device of type " + cassy.CASSYType + ", opened as " + cassy.Text);
            var cassys = new CASSYs();
            cassys.Insert(cassy);
            foreach (CASSYIO input in cassys.CASSYIOs)
                foreach (CASSYQuantity quantity in input)
                    quantity.Selected = true;
            for (int scan = 0; scan < 3; scan++)
            {
                await cassys.CASSYIOs.Scan(ScanMode.ConvertAll);
                foreach (CASSYIO input in cassys.CASSYIOs)
                    Console.WriteLine(input.GetType().Name + " " + input + ": " + string.Join(", ", input.SelectedQuantities.Select(q => q.SymbolValueUnitString)));
                // The X-ray unit's own quantities are its settings; the high voltage it measures is read on input A.
                if (cassy is XRay xray)
                    Console.WriteLine("mean voltage: " + xray.MeanVoltage.ToString("0.0") + " kV");
                await Task.Delay(500);
            }
            await DeviceManager.Instance.CloseAsync(node);
            netio.StopDeviceSearch();
        }

        private static void Import(string file)
        {
            CASSYs cassys;
            // File version 3 and a mean time of 0.1 s, which a caller takes from its own header; no calculated quantities.
            using (var reader = new AnsiStreamReader(File.OpenRead(file)))
                cassys = new CASSYs(reader, TextWriter.Null, 3, 0.1, null, new Collection<AnsiMcaSettings>());
            Console.WriteLine(file + ": " + cassys.Count + " device(s)");
            foreach (CASSY cassy in cassys)
            {
                Console.WriteLine(cassy.Text + ", mean time " + cassy.MeanTime + " s");
                foreach (CASSYIO input in cassys.CASSYIOs.Where(io => io.CASSY == cassy && io.SelectedQuantities.Count > 0))
                    foreach (CASSYQuantity quantity in input.SelectedQuantities)
                        Console.WriteLine("  " + input.GetType().Name + " " + input + ": " + quantity.Symbol + (quantity is IOutputFormula output ? " = " + output.Parser.Formula
                            : ", " + quantity.Measurement + ", " + quantity.Range.Min + " .. " + quantity.Range.Max + " " + quantity.Unit));
            }
        }
    }
}
