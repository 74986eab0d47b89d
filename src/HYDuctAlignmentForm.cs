/*
 * A fixed-size dialog collects an alignment mode, an angle and an offset distance. Its three
 * properties return these in the units the command passes on. Controls are laid out two per row in
 * tab order, and the OK and Cancel buttons set the dialog result.
 */
using System;
using System.Windows.Forms;

namespace WelviVio.HVAC
{
    /// <summary>
    /// 相邻矩形风管对齐设置对话框
    /// </summary>
    public class HYDuctAlignmentForm : Form
    {
        private readonly ComboBox cmbModel = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox cmbAngle = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// The range is ±100000 mm with one decimal place, and negative values are accepted.
        /// </summary>
        private readonly NumericUpDown numDistance = new NumericUpDown { Minimum = -100000, Maximum = 100000, DecimalPlaces = 1 };

        /// <summary>
        /// 构造对话框
        /// </summary>
        public HYDuctAlignmentForm()
        {
            Text = "相邻矩形风管对齐";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(260, 150);
            cmbModel.Items.AddRange(new object[] { "顶底齐", "中心齐" });
            cmbModel.SelectedIndex = 0;
            // The angles are stored as boxed ints, which Angle unboxes with an int cast. Default
            // index 1 selects 45.
            cmbAngle.Items.AddRange(new object[] { 30, 45, 60, 90 });
            cmbAngle.SelectedIndex = 1;
            Button btnOk = new Button { Text = "确定", DialogResult = DialogResult.OK };
            Button btnCancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel };
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            Control[] rows = { new Label { Text = "对齐方式" }, cmbModel, new Label { Text = "角度" }, cmbAngle, new Label { Text = "偏移距离(mm)" }, numDistance, btnOk, btnCancel };
            for (int i = 0; i < rows.Length; i++)
            {
                // Even indices go to the left column at x=10 and odd ones to x=130, and each pair
                // shares a row 32 pixels further down. For example, index 5, the distance box,
                // lands at (130, 74).
                rows[i].SetBounds(10 + i % 2 * 120, 10 + i / 2 * 32, 110, 24);
                rows[i].TabIndex = i;
                Controls.Add(rows[i]);
            }
        }

        /// <summary>
        /// 对齐方式：顶底齐|中心齐
        /// </summary>
        public string Model => (string)cmbModel.SelectedItem;

        /// <summary>
        /// 角度（弧度），90度时恰为Math.PI / 2
        /// </summary>
        public double Angle => (int)cmbAngle.SelectedItem * Math.PI / 180;

        /// <summary>
        /// 偏移距离（英尺）
        /// </summary>
        public double Distance => (double)numDistance.Value / 304.8;
    }
}
