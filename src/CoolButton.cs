/*
 * A Control subclass with an empty constructor and an empty handler for paint event arguments,
 * adding no behaviour of its own.
 */
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Media;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Program
{
    class CoolButton : Control
    {
        public CoolButton()
        { }
        void CoolRadioButton_Paint(object sender, PaintEventArgs e)
        {

        }

    }
}
