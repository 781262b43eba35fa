/*
 * Scroll viewer that does not scroll on Ctrl+wheel and skips its own left-button-down handling.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace PrilaLor
{
    /// <summary>
    /// Ctrl+ホイールと左マウスダウンを処理しないスクロールビュー
    /// </summary>
    public class ScrollViewerWithoutMouseEvent : ScrollViewer
    {
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // The match is exact, so Ctrl with Shift or Alt still scrolls.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                //何もしない
            }
            else
            {
                base.OnMouseWheel(e);
            }
        }

        /// <summary>
        /// 左マウスダウン代理
        /// </summary>
        /// <param name="e">マウスイベント</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Base is not called and the event stays unhandled, so it keeps bubbling to parent
            // elements.
            e.Handled = false;
        }

    }

}
