using Xamarin.Forms;

// The renderers of the app's own views; ZoomableScaleView is drawn by the ScaleView renderer.
[assembly: ExportRenderer(typeof(PelvoTia.FormattedButton), typeof(PelvoTia.Droid.Renderer.FormattedButtonRenderer))]
[assembly: ExportRenderer(typeof(PelvoTia.FormattedLabel), typeof(PelvoTia.Droid.Renderer.FormattedLabelRenderer))]
[assembly: ExportRenderer(typeof(PelvoTia.ScaleView), typeof(PelvoTia.Droid.Renderer.ScaleViewRenderer))]
[assembly: ExportRenderer(typeof(PelvoTia.ScaleTicksView), typeof(PelvoTia.Droid.ScaleTicksRenderer))]
[assembly: ExportRenderer(typeof(PelvoTia.TriangleView), typeof(PelvoTia.Droid.TriangleRenderer))]
[assembly: ExportRenderer(typeof(PelvoTia.Panel), typeof(PelvoTia.Droid.PanelRenderer))]

// The platform services the app gets through DependencyService.
[assembly: Dependency(typeof(PelvoTia.Droid.Sharing))]
[assembly: Dependency(typeof(PelvoTia.Droid.Version))]
[assembly: Dependency(typeof(PelvoTia.Droid.Localize))]
[assembly: Dependency(typeof(PelvoTia.Droid.KeyboardStateListener))]
[assembly: Dependency(typeof(PelvoTia.Droid.FileCreator))]
[assembly: Dependency(typeof(PelvoTia.Droid.Natives))]
