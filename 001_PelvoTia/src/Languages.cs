namespace PelvoTia {
    using System;
    using System.Reflection;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Languages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Stays null until Culture is assigned; lookups then use the thread's CurrentUICulture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Languages() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class. Its base name is the
        ///   manifest name of the embedded Languages.resx, the one Localization.Translate reads.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PelvoTia.Languages", typeof(Languages).GetTypeInfo().Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Acoustic signal.
        /// </summary>
        public static string AcousticSignal {
            get {
                return ResourceManager.GetString("AcousticSignal", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Automatic.
        /// </summary>
        public static string Automatic {
            get {
                return ResourceManager.GetString("Automatic", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The connection to the device failed..
        /// </summary>
        public static string CommunicationErrorMessage {
            get {
                return ResourceManager.GetString("CommunicationErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to could not be read..
        /// </summary>
        public static string CouldNotBeRead {
            get {
                return ResourceManager.GetString("CouldNotBeRead", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Details.
        /// </summary>
        public static string Details {
            get {
                return ResourceManager.GetString("Details", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Diastole.
        /// </summary>
        public static string Diastole {
            get {
                return ResourceManager.GetString("Diastole", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Disabled.
        /// </summary>
        public static string Disabled {
            get {
                return ResourceManager.GetString("Disabled", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Envelope.
        /// </summary>
        public static string Eval_EnvFit {
            get {
                return ResourceManager.GetString("Eval_EnvFit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Equivalence point.
        /// </summary>
        public static string Eval_EquivalencePoint {
            get {
                return ResourceManager.GetString("Eval_EquivalencePoint", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exponential functions.
        /// </summary>
        public static string Eval_Exp {
            get {
                return ResourceManager.GetString("Eval_Exp", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Exponential function.
        /// </summary>
        public static string Eval_ExpFit {
            get {
                return ResourceManager.GetString("Eval_ExpFit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Hyperbolas.
        /// </summary>
        public static string Eval_Hyperbola {
            get {
                return ResourceManager.GetString("Eval_Hyperbola", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Hyperbola 1/x.
        /// </summary>
        public static string Eval_Hyperbola1Fit {
            get {
                return ResourceManager.GetString("Eval_Hyperbola1Fit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Hyperbola 1/x².
        /// </summary>
        public static string Eval_Hyperbola2Fit {
            get {
                return ResourceManager.GetString("Eval_Hyperbola2Fit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Integrals.
        /// </summary>
        public static string Eval_Integrals {
            get {
                return ResourceManager.GetString("Eval_Integrals", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Straight lines.
        /// </summary>
        public static string Eval_Lines {
            get {
                return ResourceManager.GetString("Eval_Lines", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Line through origin.
        /// </summary>
        public static string Eval_OLineFit {
            get {
                return ResourceManager.GetString("Eval_OLineFit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Parabola through origin.
        /// </summary>
        public static string Eval_OParabolaFit {
            get {
                return ResourceManager.GetString("Eval_OParabolaFit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Area to the origin.
        /// </summary>
        public static string Eval_OriginIntegral {
            get {
                return ResourceManager.GetString("Eval_OriginIntegral", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Parabolas.
        /// </summary>
        public static string Eval_Parabolas {
            get {
                return ResourceManager.GetString("Eval_Parabolas", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Peak area.
        /// </summary>
        public static string Eval_PeakIntegral {
            get {
                return ResourceManager.GetString("Eval_PeakIntegral", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Systole and diastole.
        /// </summary>
        public static string Eval_SystoleDiastole {
            get {
                return ResourceManager.GetString("Eval_SystoleDiastole", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Tangent.
        /// </summary>
        public static string Eval_Tangent {
            get {
                return ResourceManager.GetString("Eval_Tangent", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Area under the curve.
        /// </summary>
        public static string Eval_XIntegral {
            get {
                return ResourceManager.GetString("Eval_XIntegral", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Best-fit straight line.
        /// </summary>
        public static string Eval_YLineFit {
            get {
                return ResourceManager.GetString("Eval_YLineFit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mean value.
        /// </summary>
        public static string Eval_YMeanValue {
            get {
                return ResourceManager.GetString("Eval_YMeanValue", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Parabola.
        /// </summary>
        public static string Eval_YParabolaFit {
            get {
                return ResourceManager.GetString("Eval_YParabolaFit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Evaluation.
        /// </summary>
        public static string Evaluation {
            get {
                return ResourceManager.GetString("Evaluation", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Factor.
        /// </summary>
        public static string Factor {
            get {
                return ResourceManager.GetString("Factor", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Factor and offset.
        /// </summary>
        public static string FactorAndOffset {
            get {
                return ResourceManager.GetString("FactorAndOffset", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Falling.
        /// </summary>
        public static string Falling {
            get {
                return ResourceManager.GetString("Falling", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to files imported.
        /// </summary>
        public static string FilesImported {
            get {
                return ResourceManager.GetString("FilesImported", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The server refused access to this folder..
        /// </summary>
        public static string HttpForbidden {
            get {
                return ResourceManager.GetString("HttpForbidden", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The folder was not found on the server..
        /// </summary>
        public static string HttpNotFound {
            get {
                return ResourceManager.GetString("HttpNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The server is not available at the moment..
        /// </summary>
        public static string HttpServiceUnavailable {
            get {
                return ResourceManager.GetString("HttpServiceUnavailable", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The user name or the password is wrong..
        /// </summary>
        public static string HttpUnauthorized {
            get {
                return ResourceManager.GetString("HttpUnauthorized", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to This file format is not supported..
        /// </summary>
        public static string IncompatibleFileFormat {
            get {
                return ResourceManager.GetString("IncompatibleFileFormat", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Info.
        /// </summary>
        public static string Info {
            get {
                return ResourceManager.GetString("Info", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Input.
        /// </summary>
        public static string Input {
            get {
                return ResourceManager.GetString("Input", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Load.
        /// </summary>
        public static string Load {
            get {
                return ResourceManager.GetString("Load", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Load error.
        /// </summary>
        public static string LoadError {
            get {
                return ResourceManager.GetString("LoadError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Manual.
        /// </summary>
        public static string Manual {
            get {
                return ResourceManager.GetString("Manual", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Measured values.
        /// </summary>
        public static string MeasuredValues {
            get {
                return ResourceManager.GetString("MeasuredValues", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to AC.
        /// </summary>
        public static string Measurement_AC {
            get {
                return ResourceManager.GetString("Measurement_AC", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mean value.
        /// </summary>
        public static string Measurement_Mean {
            get {
                return ResourceManager.GetString("Measurement_Mean", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Instantaneous value.
        /// </summary>
        public static string Measurement_Normal {
            get {
                return ResourceManager.GetString("Measurement_Normal", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Peak value.
        /// </summary>
        public static string Measurement_Peak {
            get {
                return ResourceManager.GetString("Measurement_Peak", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to RMS value.
        /// </summary>
        public static string Measurement_Rms {
            get {
                return ResourceManager.GetString("Measurement_Rms", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Off.
        /// </summary>
        public static string Off {
            get {
                return ResourceManager.GetString("Off", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Offset.
        /// </summary>
        public static string Offset {
            get {
                return ResourceManager.GetString("Offset", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Other device type.
        /// </summary>
        public static string OtherCassyType {
            get {
                return ResourceManager.GetString("OtherCassyType", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The file was recorded with another device type. Disconnect the device and load the file?.
        /// </summary>
        public static string OtherCassyTypeInFileQuestion {
            get {
                return ResourceManager.GetString("OtherCassyTypeInFileQuestion", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Repeating.
        /// </summary>
        public static string Repeating {
            get {
                return ResourceManager.GetString("Repeating", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rising.
        /// </summary>
        public static string Rising {
            get {
                return ResourceManager.GetString("Rising", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The file could not be saved..
        /// </summary>
        public static string SaveError {
            get {
                return ResourceManager.GetString("SaveError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to smartphone.
        /// </summary>
        public static string Smartphone {
            get {
                return ResourceManager.GetString("Smartphone", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Sorry.
        /// </summary>
        public static string Sorry {
            get {
                return ResourceManager.GetString("Sorry", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Systole.
        /// </summary>
        public static string Systole {
            get {
                return ResourceManager.GetString("Systole", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to tablet.
        /// </summary>
        public static string TabletComputer {
            get {
                return ResourceManager.GetString("TabletComputer", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Target value (factor).
        /// </summary>
        public static string TargetValueFactor {
            get {
                return ResourceManager.GetString("TargetValueFactor", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Target value (offset).
        /// </summary>
        public static string TargetValueOffset {
            get {
                return ResourceManager.GetString("TargetValueOffset", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Trigger.
        /// </summary>
        public static string Trigger {
            get {
                return ResourceManager.GetString("Trigger", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Two target values.
        /// </summary>
        public static string TwoTargetValues {
            get {
                return ResourceManager.GetString("TwoTargetValues", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to values.
        /// </summary>
        public static string Values {
            get {
                return ResourceManager.GetString("Values", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Version.
        /// </summary>
        public static string Version {
            get {
                return ResourceManager.GetString("Version", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Voltage pulse.
        /// </summary>
        public static string VoltagePulse {
            get {
                return ResourceManager.GetString("VoltagePulse", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The server could not be reached..
        /// </summary>
        public static string WebConnectFailure {
            get {
                return ResourceManager.GetString("WebConnectFailure", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to An unknown WebDAV error occurred..
        /// </summary>
        public static string WebDavUnknownError {
            get {
                return ResourceManager.GetString("WebDavUnknownError", resourceCulture);
            }
        }
    }
}
