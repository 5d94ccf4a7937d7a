/*
 * A form that shows a bitmap as its background, sized to fit it, under a given caption.
 */
using System.Drawing;
using System.Windows.Forms;

namespace renvofen.micaps3
{
    /// <summary>
    /// 显示风廓线图像的窗口
    /// </summary>
    public class AutoShow : Form
    {
        public void loadbmp(Bitmap bmp)
        {
            BackgroundImage = bmp;
            ClientSize = bmp.Size;
        }

        public void setcaption(string caption)
        {
            Text = caption;
        }
    }
}
