/*
 * Base class for value converters that can be written directly in XAML as markup extensions.
 * ProvideValue returns the instance itself, so it serves as its own binding converter, and
 * subclasses supply only Convert.
 */
namespace AmpMonitor.Design.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Markup;

    public abstract class ConverterExtension : MarkupExtension, IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way by default; subclasses override this to allow two-way bindings.
            throw new NotSupportedException("This converter supports only one-way conversion.");
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
