/*
 * A panel that shrinks each child to fit when the height it is given is below the child's
 * MinHeight, instead of clipping the child. Measure passes the whole available size to every child
 * and reports the desired size of the last child. Arrange lays each child at full width and at
 * least its MinHeight, then adds a uniform scale and a horizontal shift that centres the shrunken
 * child.
 */
namespace NORRIRA.Equipment.SocialNetwork.App.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Control that can auto scale content
    /// </summary>
    public class ScaleViewer : Panel
    {
        public ScaleViewer()
        {
            this.DefaultStyleKey = typeof(ScaleViewer);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // With no children, the available size is returned unchanged.
            Size resultSize = availableSize;
            // The foreach casts every child to Panel, so a child of any other element type throws
            // here.
            foreach (Panel child in this.Children)
            {
                child.Measure(availableSize);
                resultSize = child.DesiredSize;
            }
            return resultSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (Panel child in this.Children)
            {
                child.Arrange(new Rect(0, 0, finalSize.Width, Math.Max(finalSize.Height, child.MinHeight)));
                if (finalSize.Height < child.MinHeight)
                {
                    // For example, with a final size of 300x200 and MinHeight 400, the child is
                    // arranged at 300x400, the scale is 0.5 and it draws at 150x200. The shift X
                    // is 0.5*(300-150)=75, which centres it.
                    double scale = finalSize.Height / child.MinHeight;
                    TransformGroup transform = new TransformGroup();
                    transform.Children.Add(
                        new ScaleTransform()
                        {
                            ScaleY = scale,
                            ScaleX = scale
                        });
                    transform.Children.Add(
                        new TranslateTransform()
                        {
                            X = 0.5 * (finalSize.Width - (scale * finalSize.Width))
                        });
                    child.RenderTransform = transform;
                }
                else
                {
                    // Clearing the transform undoes any scaling left from an earlier, shorter
                    // arrange pass.
                    child.RenderTransform = null;
                }
            }
            return finalSize;
        }
    }
}
