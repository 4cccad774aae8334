/*
 * Groups Windows message and virtual-key code constants under one type, so message-handling code
 * can compare incoming values against named numbers.
 */
namespace torneTec.Visualization.Instruments.XChart
{
    public struct WM_MESSAGE
    {
        #region Mouse messages

        /// <summary>
        /// The FIRST and LAST constants bound the mouse and keyboard message ranges, so a check of
        /// first &lt;= msg &lt;= last covers every value between them. WM_MOUSEFIRST equals
        /// WM_MOUSEMOVE.
        /// </summary>
        public const int WM_MOUSEFIRST       = 0x0200;
        public const int WM_MOUSEMOVE        = 0x0200;
        public const int WM_LBUTTONDOWN      = 0x0201;
        public const int WM_LBUTTONUP        = 0x0202;
        public const int WM_LBUTTONDBLCLK    = 0x0203;
        public const int WM_RBUTTONDOWN      = 0x0204;
        public const int WM_RBUTTONUP        = 0x0205;
        public const int WM_RBUTTONDBLCLK    = 0x0206;
        public const int WM_MBUTTONDOWN      = 0x0207;
        public const int WM_MBUTTONUP        = 0x0208;
        public const int WM_MBUTTONDBLCLK    = 0x0209;
        public const int WM_XBUTTONDOWN      = 0x020B;
        public const int WM_XBUTTONUP        = 0x020C;
        public const int WM_XBUTTONDBLCLK    = 0x020D;
        public const int WM_MOUSEHWHEEL      = 0x020E;
        public const int WM_MOUSELAST        = 0x020E;

        #endregion

        #region key events

        public const int WM_KEYDOWN   = 0x100;
        public const int WM_KEYFIRST  = 0x0100;
        public const int WM_KEYLAST   = 0x0108;
        public const int WM_KEYUP     = 0x0101;

        /// <summary>
        /// These are virtual-key codes, compared against key message parameters rather than message
        /// IDs. VK_DELETE is uint while the others are int.
        /// </summary>
        public const int VK_CONTROL = 0x11;
        public const uint VK_DELETE = 0x2E; //DEL key
        #endregion
    }
}
