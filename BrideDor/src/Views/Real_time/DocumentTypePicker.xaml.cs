/*
 * Code-behind for a picker that selects a document type from groups of types listed in list boxes.
 * It exposes a dropdown height that can never fall below the default. Clicks on a group item
 * select that item only when the config flag for the Windows app is set. Clicks on a type pass the
 * chosen view model to the picker's data context, which must be a DocumentTypesViewModel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelmeFen;
using MelmeFen.SDK;
using BrideDor.Utils;
using BrideDor.ViewModels;
using BrideDor.ViewModels.DocumentType;
using BrideDor.ViewModels.Help;

namespace BrideDor.Views.Real_time {
	/// <summary>
	/// Interaction logic for DocumentTypePicker.xaml
	/// </summary>
	public partial class DocumentTypePicker {
		private const double DefaultMaxDropDownHeight = 504;

		public static readonly DependencyProperty MaxDropDownHeightProperty =
			DependencyProperty.Register("MaxDropDownHeight", typeof(double), typeof(DocumentTypePicker), new FrameworkPropertyMetadata(DefaultMaxDropDownHeight)
            {
                CoerceValueCallback = CoerceMaxDropDownHeight
            });

		public double MaxDropDownHeight {
			get => (double)GetValue(MaxDropDownHeightProperty);
			set => SetValue(MaxDropDownHeightProperty, value);
		}

		/// <summary>
		/// Math.Max makes the default a floor: a requested 300 becomes 504, while 600 stays 600.
		/// </summary>
		private static object CoerceMaxDropDownHeight(DependencyObject d, object baseValue)
		{
            return Math.Max((double)baseValue, DefaultMaxDropDownHeight);
		}

		public DocumentTypePicker()
        {
            InitializeComponent();
		}

		private void OnDocumentGroupSelected(object sender, MouseButtonEventArgs e) {
			if (PritenoConfig.IsWindowsApp) {
				((ListBoxItem) sender).IsSelected = true;
			}
		}

		/// <summary>
		/// The sender's content must be a DocumentTypeViewModel; the choice itself is made by the
		/// data context.
		/// </summary>
		private void OnDocumentTypeSelected(object sender, MouseButtonEventArgs e) {
			DocumentTypeViewModel item = (sender as ListBoxItem).Content as DocumentTypeViewModel;
			(DataContext as DocumentTypesViewModel).SelectDocumentType(item);
		}

	}

}
