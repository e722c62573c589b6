/*
 * A text box with two extra dependency properties, a label text and a label width, that a style
 * keyed to this type can bind beside the input. The constructor sets DefaultStyleKey to this type,
 * so WPF looks up a style for LabeledTextBox instead of reusing the plain TextBox style.
 */
namespace NORRIRA.Equipment.SocialNetwork.App.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Control that contains label and text box
    /// </summary>
    public class LabeledTextBox : TextBox
    {
        public static readonly DependencyProperty LabelTextProperty =
            DependencyProperty.Register(
                "LabelText",
                typeof(string),
                typeof(LabeledTextBox));
        /// <summary>
        /// It is registered with no metadata, so an unset LabelWidth reads 0.0.
        /// </summary>
        public static readonly DependencyProperty LabelWidthProperty =
            DependencyProperty.Register(
                "LabelWidth",
                typeof(double),
                typeof(LabeledTextBox));

        public LabeledTextBox()
        {
            this.DefaultStyleKey = typeof(LabeledTextBox);
        }

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        /// <summary>
        /// LengthConverter lets XAML give the width as a length string with a unit, so "2in"
        /// becomes 192 device-independent pixels, not only a bare number.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(LengthConverter))]
        public double LabelWidth
        {
            get { return (double)GetValue(LabelWidthProperty); }
            set { SetValue(LabelWidthProperty, value); }
        }
    }
}
