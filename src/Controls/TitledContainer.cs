/*
 * A content control with a title text and a corner radius as dependency properties, for a style
 * keyed to this type to show around its content. Setting DefaultStyleKey in the constructor makes
 * WPF look up the TitledContainer style instead of the ContentControl one.
 */
namespace NORRIRA.Equipment.SocialNetwork.App.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Control that contains title and container
    /// </summary>
    public class TitledContainer : ContentControl
    {
        public static readonly DependencyProperty TitleTextProperty =
            DependencyProperty.Register(
                "TitleText",
                typeof(string),
                typeof(TitledContainer));
        /// <summary>
        /// This is registered apart from the one in RoundedCornerContainer, so each owner has its
        /// own CornerRadius property, and both default to zero on every corner.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(
                "CornerRadius",
                typeof(CornerRadius),
                typeof(TitledContainer));

        public TitledContainer()
        {
            this.DefaultStyleKey = typeof(TitledContainer);
        }

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public string TitleText
        {
            get { return (string)GetValue(TitleTextProperty); }
            set { SetValue(TitleTextProperty, value); }
        }
    }
}
