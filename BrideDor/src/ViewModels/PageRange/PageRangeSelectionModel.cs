/*
 * Holds a page range for a view. MaxPages also resets ToPage to the same count, and FromPage is
 * clamped to ToPage, with a result of 0 stored as 1.
 */
using System;
using GalaSoft.MvvmLight;

namespace BrideDor.ViewModels.PageRange
{
	public class PageRangeSelectionModel : ViewModelBase
	{
		private int _fromPage = 1;

		private int _maxPages;

		private int _toPage;

		private bool _userChoosedToCheckAll;

		public int FromPage
		{
			get { return _fromPage; }
			set
			{
				if (_fromPage == value)
				{
					return;
				}

				// The equality check uses the raw value, but the clamp uses ToPage. With ToPage
				// 10, setting 15 stores 10; while ToPage is still 0, any positive value stores 1.
				var min = Math.Min(value, ToPage);

				_fromPage = (min == 0 ? 1 : min);

				// AND relay changes to view
				RaisePropertyChanged("FromPage");
			}
		}

		public int ToPage
		{
			get { return _toPage; }
			set
			{
				if (_toPage == value)
				{
					return;
				}

				_toPage = value;

				// AND relay changes to view
				RaisePropertyChanged("ToPage");
			}
		}

		public int MaxPages
		{
			get { return _maxPages; }
			set
			{
				if (_maxPages == value)
				{
					return;
				}

				_maxPages = value;

				// AND relay changes to view
				RaisePropertyChanged("MaxPages");
				// Every new maximum selects up to the last page, and FromPage is not re-clamped
				// here.
				ToPage = _maxPages;
			}
		}

		public bool UserChoosedToCheckAll
		{
			get { return _userChoosedToCheckAll; }

			set
			{
				if (_userChoosedToCheckAll == value)
				{
					return;
				}

				_userChoosedToCheckAll = value;

				// AND relay changes to view
				RaisePropertyChanged("UserChoosedToCheckAll");
			}
		}
	}
}
