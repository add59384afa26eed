/*
 * Defines three view states, Live, Wait and None, valued 0 to 2.
 */
using System.Windows.Forms;

namespace ScrollZoomWindow
{
    public enum ViewState
    {
        Live, Wait, None
    }
}
