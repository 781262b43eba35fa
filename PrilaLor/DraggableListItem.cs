/*
 * List box item that raises OnClick with itself on every left mouse press, then runs the base
 * ListBoxItem handling.
 */
using System.Security;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace PrilaLor
{
    public class DraggableListItem : ListBoxItem
    {
		public delegate void ClickHandler(DraggableListItem item);
		public event ClickHandler OnClick;


		/// <summary>
		/// 左マウスダウン
		/// </summary>
		/// <param name="e">マウスイベント</param>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{

			this.OnClick(this);
			base.OnMouseLeftButtonDown(e);
			// Cleared after the base call so the press keeps routing to ancestor elements.
			e.Handled = false;

		}


    }

}
