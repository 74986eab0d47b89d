using System.Windows.Forms;

namespace WelviVio.Controls
{
    /// <summary>
    /// 提示框
    /// </summary>
    public class HYMessageBox
    {
        /// <summary>
        /// 显示提示信息
        /// </summary>
        public static DialogResult Show(string text) => MessageBox.Show(text, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }
}
