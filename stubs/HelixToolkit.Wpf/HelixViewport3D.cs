// Stand-in for HelixToolkit.Wpf (a 3D viewport library that is not served): a plain control around a real WPF
// Viewport3D, with the members DorleVan Builder uses. It draws what WPF draws; no view cube, no coordinate system,
// no mouse camera control.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]

namespace HelixToolkit.Wpf
{
    /// <summary>A viewport control: its children are the 3D visuals of a WPF Viewport3D.</summary>
    [ContentProperty(nameof(Children))]
    public class HelixViewport3D : ContentControl
    {
        private readonly Viewport3D _viewport = new();

        public HelixViewport3D()
        {
            _viewport.Camera = new PerspectiveCamera(new Point3D(10, -10, 10), new Vector3D(-1, 1, -1), new Vector3D(0, 0, 1), 45);
            Content = _viewport;
            Background = Brushes.Transparent;
        }

        public Visual3DCollection Children => _viewport.Children;

        public ProjectionCamera Camera
        {
            get => (ProjectionCamera)_viewport.Camera;
            set => _viewport.Camera = value;
        }

        public bool ShowViewCube { get; set; }

        public bool ShowCoordinateSystem { get; set; }

        public void ZoomExtents() => ZoomExtents(0);

        /// <summary>Moves the camera along its look direction so the bounds of all visuals fill the view.</summary>
        public void ZoomExtents(double animationTime)
        {
            var bounds = Rect3D.Empty;
            foreach (var visual in _viewport.Children)
                bounds.Union(VisualTreeHelper.GetDescendantBounds(visual));
            if (bounds.IsEmpty)
                return;

            var center = new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);
            double radius = new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ).Length / 2;
            var look = Camera.LookDirection;
            look.Normalize();
            switch (Camera)
            {
                case PerspectiveCamera p:
                    double distance = radius / Math.Sin(p.FieldOfView * Math.PI / 360);
                    p.Position = center - look * distance;
                    p.LookDirection = look * distance;
                    break;
                case OrthographicCamera o:
                    o.Position = center - look * (radius * 2);
                    o.LookDirection = look * (radius * 2);
                    o.Width = radius * 2;
                    break;
            }
        }
    }

    /// <summary>An ambient light and two directional lights.</summary>
    public class DefaultLights : ModelVisual3D
    {
        public DefaultLights()
        {
            var lights = new Model3DGroup();
            lights.Children.Add(new AmbientLight(Color.FromRgb(64, 64, 64)));
            lights.Children.Add(new DirectionalLight(Color.FromRgb(192, 192, 192), new Vector3D(-1, -1, -2)));
            lights.Children.Add(new DirectionalLight(Color.FromRgb(96, 96, 96), new Vector3D(1, 1, 1)));
            Content = lights;
        }
    }

    /// <summary>A text label at a point of the 3D scene.</summary>
    public class BillboardTextItem
    {
        public string Text { get; set; } = "";

        public Point3D Position { get; set; }
    }
}
