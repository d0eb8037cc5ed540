/*
 * Shows an optional header followed by the bound items, all inside one inner ItemsControl. The
 * constructor wraps ItemsSource in a CollectionContainer that is bound back to this control, puts
 * it in a CompositeCollection, and hands that collection to the ItemsControl. Later ItemsSource
 * changes therefore flow through the binding without resetting the inner items source. While a
 * header exists it always sits at index 0 of the composite collection. The header handlers insert,
 * replace or remove that slot and tie a FrameworkElement header's DataContext to this control's
 * own.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrideDor.Views.Real_time
{
    public partial class RealtimePanelList : UserControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(object), typeof(RealtimePanelList), new PropertyMetadata(OnHeaderChanged));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(nameof(ItemTemplate), typeof(DataTemplate), typeof(RealtimePanelList));
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(RealtimePanelList));

        private readonly CompositeCollection _compositeCollection;

        public RealtimePanelList()
        {
            InitializeComponent();

            var itemsSourceCollectionContainer = new CollectionContainer();
            BindingOperations.SetBinding(itemsSourceCollectionContainer, CollectionContainer.CollectionProperty, new Binding { Source = this, Path = new PropertyPath(ItemsSourceProperty) });
            _compositeCollection = new CompositeCollection
            {
                itemsSourceCollectionContainer
            };

            // Runs the same slot logic as a property change, with the previous header treated as
            // absent.
            OnHeaderChanged(null, Header);

            _itemsControl.ItemsSource = _compositeCollection;
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var myUsercontrol = (RealtimePanelList)d;
            myUsercontrol.OnHeaderChanged(e.OldValue, e.NewValue);
        }

        private void OnHeaderChanged(object oldHeader, object newHeader)
        {
            if (newHeader is FrameworkElement frameworkHeader)
            {
                frameworkHeader.SetBinding(DataContextProperty, new Binding { Source = this, Path = new PropertyPath(DataContextProperty) });
            }
            // Index 0 belongs to the header only while it is non-null. For example, setting a
            // header inserts it at 0, and then setting null removes index 0, leaving only the
            // items container.
            if (oldHeader == null)
            {
                if (newHeader != null)
                {
                    _compositeCollection.Insert(0, newHeader);
                }
            }
            else
            {
                if (newHeader != null)
                {
                    _compositeCollection[0] = newHeader;
                }
                else
                {
                    _compositeCollection.RemoveAt(0);
                }
            }

            // The old header's DataContext binding is cleared so that it no longer follows this
            // control once it leaves the list.
            if (oldHeader is FrameworkElement frameworkOldHeader)
            {
                frameworkOldHeader.ClearValue(DataContextProperty);
            }
        }
    }
}
