/*
 * Draws a progress ring as an arc of an ellipse sized to the control. The Value dependency
 * property, clamped by CoerceValue, sets how far the arc sweeps clockwise from the top. Because
 * Value is registered with AffectsRender, each change causes a re-render that rebuilds the arc in
 * DefiningGeometry.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace NorsaTo.Controls
{
    /// <summary>
    /// Represents a custom circular progress control.
    /// </summary>
    public class CircularProgress : Shape
    {
        private static FrameworkPropertyMetadata valueMetadata;
        public static readonly DependencyProperty ValueProperty;

        static CircularProgress()
        {
            // Override metadata when dependency properties are inherited.
            valueMetadata = new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, null, CoerceValue);
            // Coercion runs on every set, so Value reads back clamped even when a caller assigns a
            // number outside the range.
            ValueProperty = DependencyProperty.Register("Value", typeof(Double), typeof(CircularProgress), valueMetadata);
            StrokeProperty.OverrideMetadata(typeof(CircularProgress), new FrameworkPropertyMetadata());
            FillProperty.OverrideMetadata(typeof(CircularProgress), new FrameworkPropertyMetadata(Brushes.Transparent));
            // The default ring thickness is 6, and DefiningGeometry subtracts the thickness from
            // the render size so the stroke stays inside the control's bounds.
            StrokeThicknessProperty.OverrideMetadata(typeof(CircularProgress), new FrameworkPropertyMetadata(6.0));
        }

        /// <summary>
        /// Gets or sets the value of the progress track.
        /// </summary>
        public Double Value
        {
            get { return (Double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Forces the value to be between 0 and 100.
        /// </summary>
        private static Object CoerceValue(DependencyObject depObj, Object baseVal)
        {
            // The upper bound is 99.999 rather than 100 because at 100 the end point would equal
            // the start point, and an arc whose ends coincide draws nothing.
            return Math.Max(Math.Min((Double)baseVal, 99.999), 0);
        }

        /// <summary>
        /// Defines the Geometry for the circle.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                var startAngle = 90D;
                // Angles run counterclockwise from the positive x axis, so 90 is the top. For
                // Value 25, endAngle is 0 and the arc ends at the rightmost point, a quarter turn
                // clockwise from the top.
                var endAngle = 90D - (Value / 100D) * 360D;
                var width = Math.Max(0d, RenderSize.Width - StrokeThickness);
                var height = Math.Max(0d, RenderSize.Height - StrokeThickness);
                var startX = (width / 2d) * Math.Cos(startAngle * Math.PI / 180d);
                var startY = (height / 2d) * Math.Sin(startAngle * Math.PI / 180d);
                var endX = (width / 2d) * Math.Cos(endAngle * Math.PI / 180d);
                var endY = (height / 2d) * Math.Sin(endAngle * Math.PI / 180d);
                var streamGeometry = new StreamGeometry();

                using (var geometryContext = streamGeometry.Open())
                {
                    geometryContext.BeginFigure(new Point((RenderSize.Width / 2d) + startX, (RenderSize.Height / 2d) - startY), true, false);
                    // The y offsets are subtracted from the center because screen y grows
                    // downward. The large-arc flag turns on once the sweep passes 180 degrees,
                    // which means Value above 50.
                    geometryContext.ArcTo(new Point((RenderSize.Width / 2d) + endX, (RenderSize.Height / 2d) - endY), new Size(width / 2d, height / 2d), 0d, (startAngle - endAngle > 180), SweepDirection.Clockwise, true, false);
                }

                return streamGeometry;
            }
        }
    }
}
