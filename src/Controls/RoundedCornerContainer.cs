/*
 * A content control with one CornerRadius dependency property. DefaultStyleKey points WPF at a
 * style keyed to RoundedCornerContainer, because ContentControl does not use the radius itself.
 */
namespace NORRIRA.Equipment.SocialNetwork.App.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Control that has rounded corner container
    /// </summary>
    public class RoundedCornerContainer : ContentControl
    {
        /// <summary>
        /// It is registered with no metadata, so an unset radius is zero on all four corners.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(
                "CornerRadius",
                typeof(CornerRadius),
                typeof(RoundedCornerContainer));

        public RoundedCornerContainer()
        {
            this.DefaultStyleKey = typeof(RoundedCornerContainer);
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }
}
