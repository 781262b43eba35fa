using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using System.Collections.ObjectModel;

namespace raldalia {
	/// <summary>
	/// Logic to show playlist
	/// </summary>
	public partial class PlayList : Window {
		/// <summary>
		/// CloseWindow command
		/// </summary>
		public static readonly RoutedUICommand CloseWindow = new RoutedUICommand();

		/// <summary>
		/// OpenItem command
		/// </summary>
		public static readonly RoutedUICommand OpenItem = new RoutedUICommand();

		/// <summary>
		/// DeleteItem command
		/// </summary>
		public static readonly RoutedUICommand DeleteItem = new RoutedUICommand();

		/// <summary>
		/// DeleteSelectedItem command
		/// </summary>
		public static readonly RoutedUICommand DeleteSelectedItem = new RoutedUICommand();

		/// <summary>
		/// music file infomation
		/// </summary>
		private MusicFileInfoList _fileinfo;
		
		/// <summary>
		/// Filter value
		/// </summary>
		public string Filter { 
			get { 
				return _filterstring; 
			} 
			// Refresh reruns OnFilter; dragging is allowed only while the filter is empty.
			set { 
				_filterstring = value;
				CollectionViewSource.GetDefaultView(_fileitems.ItemsSource).Refresh();
				if (_filterstring == "")
					_fileitems.Draggable = true;
				else
					_fileitems.Draggable = false;
			}
		}
		
		/// <summary>
		/// play record
		/// </summary>
		public ObservableCollection<MusicFileInfo> Record {
			get { return _fileinfo.Record; }
		}
		
		/// <summary>
		/// OpenHandler definition
		/// </summary>
		public delegate void OpenHandler(String filename);

		/// <summary>
		/// OpenHandler object
		/// </summary>
		public event OpenHandler OnOpen;

		/// <summary>
		/// Filter string value
		/// </summary>
		private string _filterstring = "";

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="fileinfo">music file info list object</param>
		public PlayList(MusicFileInfoList fileinfo)
		{
			_fileinfo = fileinfo;
			// Set before InitializeComponent so bindings resolve on first load.
			this.DataContext = this;			
			InitializeComponent();
			// The commands are static and shared by every PlayList, so gestures are added only
			// once, on the first window.
			if (DeleteSelectedItem.InputGestures.Count == 0) {
				DeleteSelectedItem.InputGestures.Add(new KeyGesture(Key.Delete));
				CloseWindow.InputGestures.Add(new KeyGesture(Key.Escape));
			}
		}

		/// <summary>
		/// OpenItem command executed logic
		/// </summary>
		private void ExecOpenItem(object sender, ExecutedRoutedEventArgs e)
		{
			if (OnOpen != null) {
				// The parameter must be a MusicFileInfo; anything else gives null.
				MusicFileInfo info = e.Parameter as MusicFileInfo;
				OnOpen(info.FileName);
			}
		}

		/// <summary>
		/// DeleteItem command executed logic
		/// </summary>
		private void ExecDeleteItem(object sender, ExecutedRoutedEventArgs e)
		{
			MusicFileInfo info = e.Parameter as MusicFileInfo;
			_fileitems.RemoveItem(info);
		}

		/// <summary>
		/// DeleteSelectedItem command executed logic
		/// </summary>
		private void ExecDeleteSelectedItem(object sender, ExecutedRoutedEventArgs e)
		{
			_fileitems.RemoveSelectedItem();
		}

		/// <summary>
		/// double click logic
		/// </summary>
		public void OnDoubleClickItem(object sender, MouseButtonEventArgs e) {
			if (OnOpen != null) {
				// Does nothing when no item is selected.
				MusicFileInfo info = _fileitems.SelectedItem as MusicFileInfo;
				if (info != null)
					OnOpen(info.FileName);
			}
		}

		/// <summary>
		/// CloseWindow command executed logic
		/// </summary>
		private void ExecCloseWindow(object sender, ExecutedRoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Filter logic
		/// </summary>
		private void OnFilter(object sender, FilterEventArgs e) {
			MusicFileInfo info = e.Item as MusicFileInfo;
			// An empty filter leaves Accepted as passed in, true by default in
			// CollectionViewSource. Matching ignores case, on title or file name.
			if (Filter == "")
				return;
			if (info.Title.ToUpper().Contains(Filter.ToUpper())) {
				e.Accepted = true;
				return;
			}
			if (info.FileName.ToUpper().Contains(Filter.ToUpper())) {
				e.Accepted = true;
				return;
			}
			e.Accepted = false;
		}

	}
}
