// Stand-in for the missing Syncfusion library: only the members this program calls.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Syncfusion.Windows.Diagram
{
    /// <summary>
    /// A box on the diagram at OffsetX/OffsetY, showing its Content in a frame, with ports on its
    /// edges that connectors start and end at.
    /// </summary>
    public class Node : ContentControl
    {
        private double offsetX;
        private double offsetY;

        public Node()
        {
            Width = 120;
            Height = 50;
            BorderBrush = Brushes.DimGray;
            BorderThickness = new Thickness(1);
            Background = Brushes.White;
            Template = CreateTemplate();
            Ports = new ObservableCollection<ConnectionPort>();
            Ports.CollectionChanged += (s, e) => OnLayoutChanged();
        }

        /// <summary>
        /// Left edge on the diagram.
        /// </summary>
        public double OffsetX
        {
            get { return offsetX; }
            set
            {
                offsetX = value;
                OnLayoutChanged();
            }
        }

        /// <summary>
        /// Top edge on the diagram.
        /// </summary>
        public double OffsetY
        {
            get { return offsetY; }
            set
            {
                offsetY = value;
                OnLayoutChanged();
            }
        }

        public ObservableCollection<ConnectionPort> Ports { get; }

        /// <summary>
        /// Raised when the node moves, is resized or its ports change; the view redraws then.
        /// </summary>
        internal event EventHandler LayoutChanged;

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == WidthProperty || e.Property == HeightProperty)
            {
                OnLayoutChanged();
            }
        }

        private void OnLayoutChanged()
        {
            LayoutChanged?.Invoke(this, EventArgs.Empty);
        }

        private static ControlTemplate CreateTemplate()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(3));
            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetValue(MarginProperty, new Thickness(2));
            border.AppendChild(presenter);
            return new ControlTemplate(typeof(Node)) { VisualTree = border };
        }
    }

    /// <summary>
    /// A point on a node's edge where connectors attach. Left and Top are fractions (0..1) of the
    /// node's width and height. Connectors are drawn from out-ports to in-ports.
    /// </summary>
    public class ConnectionPort
    {
        public ConnectionPort(Node node, double left, double top, bool isOutPort)
        {
            Node = node ?? throw new ArgumentNullException(nameof(node));
            Left = left;
            Top = top;
            IsOutPort = isOutPort;
        }

        public Node Node { get; }

        public double Left { get; }

        public double Top { get; }

        public bool IsOutPort { get; }

        /// <summary>
        /// What the port stands for (set by the program); shown nowhere.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Shown as the port's tool tip.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Brush the port is drawn with.
        /// </summary>
        public Brush Fill { get; set; } = Brushes.SteelBlue;

        /// <summary>
        /// Position on the diagram.
        /// </summary>
        public Point Position
        {
            get { return new Point(Node.OffsetX + Left * Node.Width, Node.OffsetY + Top * Node.Height); }
        }
    }
}
