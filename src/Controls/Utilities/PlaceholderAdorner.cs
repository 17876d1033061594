/*
 * Adorner that draws a watermark TextBox over an element, optionally with an image to its right.
 * It holds one ContentPresenter as its only visual child and sizes it to the adorned control's
 * rendered size. A binding makes it follow that element's visibility.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;

namespace CloudConnector.Controls.Utilities
{
    public class PlaceholderAdorner : Adorner
    {
        readonly ContentPresenter contentPresenter;
       
        public PlaceholderAdorner(UIElement adornedElement, TextBox watermark,Image optionalImage)
            : base(adornedElement)
        {
            // Lets mouse input pass through the overlay to the control underneath.
            IsHitTestVisible = false;

            contentPresenter = new ContentPresenter();

            if (optionalImage == null)
                contentPresenter.Content = watermark;
            else
            {
               
                var grid = new System.Windows.Controls.Grid();
                grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
                // The image gets a fixed column 20 units wide, and the watermark takes the
                // remaining width.
                grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition() { Width = new GridLength(20) });

                grid.Children.Add(watermark);
                grid.Children.Add(optionalImage);
                System.Windows.Controls.Grid.SetColumn(watermark, 0);
                System.Windows.Controls.Grid.SetColumn(optionalImage, 1);

                optionalImage.VerticalAlignment = VerticalAlignment.Center;
                contentPresenter.Content = grid;
            }

            // Hides the overlay whenever the adorned element's IsVisible is false.
            Binding binding = new Binding("IsVisible") { Source = adornedElement, Converter = new BooleanToVisibilityConverter() };

            SetBinding(UIElement.VisibilityProperty, binding);
        }

        protected override int VisualChildrenCount { get { return 1; } }

        Control Control { get { return (Control)AdornedElement; } }

        protected override Visual GetVisualChild(int index)
        {
            return contentPresenter;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Measures against the control's RenderSize rather than the constraint. The adorned
            // element must therefore be a Control, or the cast throws.
            contentPresenter.Measure(Control.RenderSize);
            return Control.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            contentPresenter.Arrange(new Rect(finalSize)); return finalSize;
        }
    }
}
