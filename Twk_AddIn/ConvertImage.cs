using System.Drawing;
using System.Windows.Forms;

namespace Twk_AddIn
{
    /// <summary>
    /// 图片转换为 Office 按钮使用的 stdole 图片
    /// </summary>
    internal class ConvertImage : AxHost
    {
        private ConvertImage() : base("59EE46BA-677D-4d20-BF10-8D8067CB8B33")
        {
        }

        /// <summary>
        /// The COM picture of the image, or null where the runtime has no COM (Mono): the button
        /// then has its caption only.
        /// </summary>
        public static stdole.Picture Convert(Image image)
        {
            try
            {
                return (stdole.Picture)GetIPictureDispFromPicture(image);
            }
            catch (System.NotImplementedException)
            {
                return null;
            }
        }
    }
}
